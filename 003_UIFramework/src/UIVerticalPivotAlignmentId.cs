/*
 * Vertical pivot position: top, middle, bottom, or custom.
 */
namespace UIFramework
{
	[System.Serializable]
	public enum UIVerticalPivotAlignmentId
	{
		Top,
		Middle,
		Bottom,
		Custom
	}
}
