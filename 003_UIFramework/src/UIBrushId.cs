namespace UIFramework
{
	public enum UIBrushId
	{
		None,
		Sprite,
		Texture
	}
}
