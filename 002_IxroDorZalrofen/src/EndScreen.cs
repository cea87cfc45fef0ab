using UIFramework;
using UnityEngine;

namespace IxroDor.Zalrofen
{
    /// <summary>
    /// Shown when a tutorial passes its last step: take the test of that tutorial, or go back to the mode select.
    /// </summary>
    public class EndScreen : MonoBehaviour
    {
        public AppStartup AppStartupRef;
        public GameObject RootUI;

        public void Show()
        {
            RootUI.GetComponent<UITransitionManager>().TransitionTo("Visible");
        }

        public void SetDefault()
        {
            RootUI.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Hidden", true);
        }

        public void OnTakeTest()
        {
            RootUI.GetComponent<UITransitionManager>().TransitionTo("Hidden");
            if (AppStartupRef.ActiveMode == OperationMode.PreOp)
            {
                AppStartupRef.HideCurrentModeAndShowNewMode(OperationMode.PreOpTestMode);
            }
            else
            {
                AppStartupRef.HideCurrentModeAndShowNewMode(OperationMode.IntraOpTestMode);
            }
        }

        public void OnExit()
        {
            AppStartupRef.HideCurrentModeAndShowSelect();
        }
    }
}
