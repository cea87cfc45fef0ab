/*
 * Horizontal wrapping modes: wrap or overflow.
 */
namespace UIFramework
{
	[System.Serializable]
	public enum UIHorizontalWrap
	{
		Wrap,
		Overflow
	}
}
