/*
 * Sorting layouts: none, vertical, horizontal, or grid.
 */
namespace UIFramework
{
	[System.Serializable]
	public enum UISortingId
	{
		None,
		Vertical,
		Horizontal,
		Grid
	}
}
