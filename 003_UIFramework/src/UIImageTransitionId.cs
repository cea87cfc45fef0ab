/*
 * Image transition kinds: None, Disolve, or CircleReveal.
 */
namespace UIFramework
{
	public enum UIImageTransitionId
    {
		None,
        Disolve,
        CircleReveal
	}
}
