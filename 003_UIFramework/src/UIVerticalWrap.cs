/*
 * Vertical overflow modes: truncate or overflow.
 */
namespace UIFramework
{
	[System.Serializable]
	public enum UIVerticalWrap
	{
		Truncate,
		Overflow
	}
}
