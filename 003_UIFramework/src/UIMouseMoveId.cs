/*
 * Two mouse-movement filters in the same order: either, moved, or not moved.
 */
namespace UIFramework
{
	public enum UIMouseMoveId
	{
		Either,
		HasMoved,
		Stationary,
	}

	public enum UIMouseMoveStatus
	{
		Either,
		HasMoved,
		HasNotMoved,
	}
}
