using UIFramework;
using UnityEngine;

namespace IxroDor.Zalrofen
{
    /// <summary>
    /// The cards of the pre-op test: what to achieve (with the random plan the test starts from), the results and
    /// what went wrong.
    /// </summary>
    public class PreopTestCardUI : MonoBehaviour
    {
        public PreOpTestStepManager StepManagerRef;

        public GameObject RootUI;
        public GameObject WhatToAchieveCardUI;
        public GameObject ResultsUI;
        public GameObject WhatWentWrongUI;

        public void ResetVisiblities()
        {
            RootUI.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Hidden", true);
            WhatToAchieveCardUI.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Hidden", true);
            ResultsUI.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Hidden", true);
            WhatWentWrongUI.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Hidden", true);
        }

        /// <summary>
        /// The tablet keeps the card beside the views through the test.
        /// </summary>
        public void StartTest()
        {
            RootUI.GetComponent<UITransitionManager>().TransitionTo("Visible");
        }

        public void ShowWhatToAchieveCard()
        {
            WhatToAchieveCardUI.GetComponent<UITransitionManager>().TransitionTo("Visible");
            SetTheRandomStartingValuesOnImplant();
        }

        public void SetTheRandomStartingValuesOnImplant()
        {
            Vector3 anglesFemur = Vector3.zero, anglesTibia = Vector3.zero, positionFemur = Vector3.zero, positionTibia = Vector3.zero;
            int femurSize = 4, tibiaSize = 4;
            StepManagerRef.CreateRandomImplantPositionsAndAngles(ref anglesFemur, ref anglesTibia, ref positionFemur, ref positionTibia, ref femurSize, ref tibiaSize);
            StepManagerRef.SetRandomImplantPositionsAndAngles(anglesFemur, anglesTibia, positionFemur, positionTibia, femurSize, tibiaSize);
        }

        /// <summary>
        /// Scoring the final plan is written with the pre-op test; here the results card comes up.
        /// </summary>
        public void SetAllValues()
        {
            RootUI.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Visible", true);
        }
    }
}
