/*
 * Brush kinds; SolidColor shares the value 0 with None, so the two compare equal.
 */
namespace UIFramework
{
	public enum UIBrushId
	{
		None,
		SolidColor = None,
		Sprite,
		Texture
	}
}
