/*
 * Horizontal alignment of a control, including stretch and custom placement.
 */
namespace UIFramework
{
	[System.Serializable]
	public enum UIHorizontaAlignmentId
	{
		Left,
		Middle,
		Right,
		Stretch,
		Custom
	}
}
