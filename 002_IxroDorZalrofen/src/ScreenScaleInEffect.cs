using UIFramework;
using UnityEngine;

namespace IxroDor.Core
{
    /// <summary>
    /// Scales the simulation screen in when a mode starts and down when the app goes back to the splash.
    /// </summary>
    public class ScreenScaleInEffect : MonoBehaviour
    {
        public GameObject ScaledScreen;

        public void ScaleUp()
        {
            ScaledScreen.GetComponent<UITransitionManager>().TransitionTo("ScaleUp");
        }

        public void ScaleDown()
        {
            ScaledScreen.GetComponent<UITransitionManager>().TransitionTo("ScaleDown");
        }
    }
}
