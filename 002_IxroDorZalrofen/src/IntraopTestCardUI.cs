using System;
using TMPro;
using UIFramework;
using UnityEngine;

namespace IxroDor.Zalrofen
{
    /// <summary>
    /// The card of the intra-op test: what a test step asks for, and at its end the captured and final gaps and the
    /// planned alignment against that step's ranges, each with pass or fail. It also holds the knee the test starts
    /// from and the knee each step (and the tablet learn card) describes.
    /// </summary>
    public class IntraopTestCardUI : MonoBehaviour
    {
        [Serializable]
        public class TestRanges
        {
            /// <summary>
            /// The limb's varus/valgus in extension, degrees (valgus positive).
            /// </summary>
            public float RandomAlignmentExtension;
            /// <summary>
            /// The gaps already captured when the test starts, mm.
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
            /// The knee a step describes: its extension and flexion angles, its varus.
            /// </summary>
            public float ExtensionCharacteristic;
            public float FlexionCharacteristic;
            public float AlignmentCharacteristic;
            /// <summary>
            /// The gaps that pass, captured and final, medial and lateral, in extension and in flexion, mm.
            /// </summary>
            public float MinGap;
            public float MaxGap;
            /// <summary>
            /// The planned alignment that passes: up to this much valgus or varus, degrees.
            /// </summary>
            public float MaxValgus;
            public float MaxVarus;
        }

        public GameObject RootUI;
        public TextMeshProUGUI CardTitle;
        public TextMeshProUGUI CardText;
        public IntraOpUI IntraOpUIRef;

        public TestRanges TestRangesToUse;
        public TestRanges[] TestRangesPerStep;

        public void ResetVisiblities()
        {
            RootUI.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Hidden", true);
        }

        /// <summary>
        /// What the step asks for: the knee it describes and the ranges it passes in.
        /// </summary>
        public void ShowCardStepAsTutorial(int step)
        {
            TestRanges ranges = TestRangesPerStep[step];
            CardTitle.text = "Test step " + (step + 1) + " of " + TestRangesPerStep.Length;
            CardText.text = "Extension = " + ranges.ExtensionCharacteristic + "°, Flexion = " + ranges.FlexionCharacteristic + "°, " + ranges.AlignmentCharacteristic + "° Varus"
                + "\nGaps, captured and final: " + ranges.MinGap + " to " + ranges.MaxGap + "mm"
                + "\nPlanned alignment: up to " + ranges.MaxValgus + "° valgus or " + ranges.MaxVarus + "° varus";
            Show();
        }

        /// <summary>
        /// The card of the step the test is at; once every step has ended, the last results.
        /// </summary>
        public void ShowCurrentCard()
        {
            if (IntraOpUIRef.CurrentTestStep < TestRangesPerStep.Length)
            {
                ShowCardStepAsTutorial(IntraOpUIRef.CurrentTestStep);
                return;
            }
            Show();
        }

        /// <summary>
        /// The results of the test step that ended (steps count from 1 here): the gaps and the planned alignment as the
        /// boxes show them, each against the step's ranges.
        /// </summary>
        public void ShowEndCard(int step)
        {
            int index = Mathf.Min(step, TestRangesPerStep.Length) - 1;
            TestRanges ranges = TestRangesPerStep[index];
            JointMeasurements.Instance.MeasureDistances(IntraOpUIRef, IntraOpUIRef.BestUpdatedLimpVarus);
            JointMeasurements joint = JointMeasurements.Instance.MakeCopyWithRoundedIntraop();
            FlexionExtensionMeasurements gaps = FlexionExtensionMeasurements.Instance.MakeCopyWithRoundedIntraop();

            bool passed = true;
            string text = GapsLine("Captured extension", gaps.LastSetCaptureBox_ExtensionM, gaps.LastSetCaptureBox_ExtensionL, ranges, ref passed)
                + GapsLine("Captured flexion", gaps.LastSetCaptureBox_FlexionM, gaps.LastSetCaptureBox_FlexionL, ranges, ref passed)
                + GapsLine("Extension", gaps.ExtensionMedial, gaps.ExtensionLateral, ranges, ref passed)
                + GapsLine("Flexion", gaps.FlexionMedial, gaps.FlexionLateral, ranges, ref passed);

            float planned = joint.FemurVarusValgus - joint.TibialVarusValgus;
            bool alignment = joint.IsValueInValgusVarusRange(planned, ranges.MaxValgus, ranges.MaxVarus, BoneType.Femur);
            passed &= alignment;
            text += (planned > 0 ? "Planned varus " : "Planned valgus ") + Mathf.Abs(planned) + "°: " + Result(alignment);

            CardTitle.text = "Test step " + (index + 1) + ": " + Result(passed);
            CardText.text = text;
            Show();
        }

        string GapsLine(string name, float medial, float lateral, TestRanges ranges, ref bool passed)
        {
            bool inRange = medial >= ranges.MinGap && medial <= ranges.MaxGap && lateral >= ranges.MinGap && lateral <= ranges.MaxGap;
            passed &= inRange;
            return name + " " + medial + "mm / " + lateral + "mm: " + Result(inRange) + "\n";
        }

        static string Result(bool passed)
        {
            return passed ? "PASS" : "FAIL";
        }

        /// <summary>
        /// The card's close button.
        /// </summary>
        public void HideCard()
        {
            RootUI.GetComponent<UITransitionManager>().TransitionTo("Hidden");
        }

        void Show()
        {
            RootUI.GetComponent<UITransitionManager>().TransitionTo("Visible");
        }
    }
}
