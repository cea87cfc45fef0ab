/*
 * Grid options: the axis to sort by, and whether columns or rows fit their size or cap the item
 * count.
 */
namespace UIFramework
{
	[System.Serializable]
	public enum UIGridSortById
	{
		Column,
		Row
	}
	[System.Serializable]
	public enum UIGridColumnRowSortingType
	{
		FitSize,
		LimitToMaximumItems
	}
	[System.Serializable]
	public enum UIGridSortingId
	{		
		Column,
		Row
	}
}
