namespace UIFramework
{
	/// <summary>
	///    Sprite render type.
	/// </summary>
	public enum UISpriteType
	{
		/// <summary>
		/// Member order gives stored values 0 to 3; append new render types only.
		/// </summary>
		Simple,
		Sliced,
		Tiled,
		Filled
	}
}
