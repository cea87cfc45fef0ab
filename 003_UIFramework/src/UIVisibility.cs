namespace UIFramework
{	
	/// <summary>
	///    Visibility options for a control
	/// </summary>
	public enum UIVisibility
	{
		Visible,
		Hidden,		
		HiddenController = Hidden,
	}
}
