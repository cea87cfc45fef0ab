namespace UIFramework
{
	/// <summary>
	/// Stored values follow member order, so add new styles at the end.
	/// </summary>
	[System.Serializable]
	public enum UIFontStyle
	{
		Normal, // Normal text
		Bold, // Bold text
		Italic, // Italic text
		BoldAndItalic, // Bold and Italic
	}
}
