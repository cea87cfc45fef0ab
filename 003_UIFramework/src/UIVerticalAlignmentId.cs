namespace UIFramework
{	
	/// <summary>
	///    Vertical alignment of a control
	/// </summary>
	[System.Serializable]
	public enum UIVerticalAlignmentId
	{
		Top,
		Middle,
		Bottom,
		Stretch,
		Custom
	}
}
