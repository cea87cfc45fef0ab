/*
 * Where a state variable takes its value from: its own field, another variable, a style resource,
 * or a script.
 */
namespace UIFramework
{
	[System.Serializable]
	public enum UIDataBindId
	{
		None,
		Variable,
		Resource,
		Script
	}
}
