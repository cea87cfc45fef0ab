/*
 * Horizontal pivot position: left, middle, right, or custom.
 */
namespace UIFramework
{
	[System.Serializable]
	public enum UIHorizontaPivotAlignmentId
	{
		Left,
		Middle,
		Right,
		Custom
	}
}
