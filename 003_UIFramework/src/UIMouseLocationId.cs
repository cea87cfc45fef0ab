/*
 * Where the mouse must be relative to a control: inside, outside, or either.
 */
namespace UIFramework
{
	public enum UIMouseLocationId
	{
		Inside,
		Outside,
		Either
	}
}
