namespace UIFramework
{
	/// <summary>
	///    Marks what the inspector may hide
	/// </summary>
	public interface IHideableComponent
	{
	}
}
