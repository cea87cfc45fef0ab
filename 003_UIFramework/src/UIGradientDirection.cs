/*
 * Direction along which a gradient runs: vertical or horizontal.
 */
namespace UIFramework
{
	public enum UIGradientDirection
	{
		Vertical,
		Horizontal
	}
}
