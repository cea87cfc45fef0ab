using System;
using UIFramework;
using UnityEngine;

namespace IxroDor.Zalrofen
{
    /// <summary>
    /// The cards of the intra-op test, and the knee each test step (and the tablet learn card) starts from.
    /// </summary>
    public class IntraopTestCardUI : MonoBehaviour
    {
        [Serializable]
        public class TestRanges
        {
            /// <summary>
            /// The limb's varus/valgus in extension, degrees.
            /// </summary>
            public float RandomAlignmentExtension;
            /// <summary>
            /// The gaps already captured when the step starts, mm.
            /// </summary>
            public float RandomAlignment_Extension_M;
            public float RandomAlignment_Extension_L;
            public float RandomAlignment_Flexion_M;
            public float RandomAlignment_Flexion_L;
            /// <summary>
            /// Where the femoral component starts (its local y and z).
            /// </summary>
            public float RandomImplantPositionY;
            public float RandomImplantPositionZ;
            /// <summary>
            /// The knee the learn card describes: extension and flexion angles, varus.
            /// </summary>
            public float ExtensionCharacteristic;
            public float FlexionCharacteristic;
            public float AlignmentCharacteristic;
        }

        public GameObject RootUI;
        public TestRanges TestRangesToUse;
        public TestRanges[] TestRangesPerStep;

        public void ResetVisiblities()
        {
            RootUI.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Hidden", true);
        }

        public void ShowCardStepAsTutorial(int step)
        {
            ShowCurrentCard();
        }

        public void ShowCurrentCard()
        {
            RootUI.GetComponent<UITransitionManager>().TransitionTo("Visible");
        }

        /// <summary>
        /// Scoring a test step is written with the intra-op test; here the card of the step that ended comes up.
        /// </summary>
        public void ShowEndCard(int step)
        {
            ShowCurrentCard();
        }
    }
}
