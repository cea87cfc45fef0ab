/*
 * Event actions with explicit numeric values, so each stored id stays tied to the same action even
 * if the members are reordered.
 */
namespace UIFramework
{
	[System.Serializable]
    public enum UIEventActionId
    {
        None = 0,
        TransitionToState = 1,
        PlaySound = 2,
        OpenLink = 3,
        Function = 4,
        LoadScene = 5,
        LoadSceneAsync = 6,
        LoadLevelAdditive = 7,
        LoadLevelAdditiveAsync = 8,
        StartMovingControlOnScreen = 9,
        StopMovingControlOnScreen = 10,
        ExitApplication = 11
    }
}
