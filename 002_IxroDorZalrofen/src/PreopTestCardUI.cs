/*
 * Runs the pre-op test's cards. ShowWhatToAchieveCard lists every target and then has the step
 * manager draw a random starting plan. That plan is kept in the start fields, so
 * SetTheRandomStartingValuesOnImplant can put the same plan back later. SetAllValues scores the
 * plan currently on the implants. Both card texts come from Compare, which measures the plan
 * through JointMeasurements and the pre-op screen, rounds it as the boxes do, and builds twelve
 * results: six angles, three resection depth pairs, two sizes and the anterior cut.
 */
using System;
using System.Collections.Generic;
using System.Text;
using TMPro;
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
        /// <summary>
        /// What the final plan must hold: angles in degrees, resection depths in mm, implant sizes.
        /// </summary>
        [Serializable]
        public class TargetRanges
        {
            /// <summary>
            /// Each pair of fields gives the two ends of a range. Compare passes the varus/valgus
            /// and rotation pairs to the measurement's own range checks, and passes flexion, slope
            /// and depths to InRange, which includes both ends.
            /// </summary>
            public float FemurMinValgus;
            public float FemurMaxVarus;
            public float TibiaMinValgus;
            public float TibiaMaxVarus;
            public float FemurMinInternal;
            public float FemurMaxExternal;
            public float TibiaMinInternal;
            public float TibiaMaxExternal;
            public float FemurMinFlexion;
            public float FemurMaxFlexion;
            public float TibiaMinSlope;
            public float TibiaMaxSlope;
            public float FemurMinDistalRD;
            public float FemurMaxDistalRD;
            public float FemurMinPosteriorRD;
            public float FemurMaxPosteriorRD;
            public float TibiaMinRD;
            public float TibiaMaxRD;
            /// <summary>
            /// A size passes only if it matches exactly.
            /// </summary>
            public int FemurSize;
            public int TibiaSize;
        }

        /// <summary>
        /// One scored line of a card; Value and Target are already formatted text.
        /// </summary>
        class Result
        {
            public string Name;
            public string Value;
            public string Target;
            public bool Passed;
        }

        public PreOpTestStepManager StepManagerRef;
        public TargetRanges Targets;

        public GameObject RootUI;
        public GameObject WhatToAchieveCardUI;
        public GameObject ResultsUI;
        public GameObject WhatWentWrongUI;

        public TextMeshProUGUI WhatToAchieveText;
        public TextMeshProUGUI ScoreText;
        public TextMeshProUGUI ResultsText;
        public TextMeshProUGUI WhatWentWrongText;

        /// <summary>
        /// CreateRandomImplantPositionsAndAngles sets these, and
        /// SetTheRandomStartingValuesOnImplant reads them again. The starting plan therefore stays
        /// the same until the next what-to-achieve card draws a new one.
        /// </summary>
        Vector3 startAnglesFemur, startAnglesTibia, startPositionFemur, startPositionTibia;
        int startFemurSize, startTibiaSize;

        /// <summary>
        /// Hides the root and all three cards at once, without transitions.
        /// </summary>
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
            // Only the root is shown; each card keeps its own state.
            RootUI.GetComponent<UITransitionManager>().TransitionTo("Visible");
        }

        /// <summary>
        /// The test begins: a new random plan to start from, and the card of what to make of it.
        /// </summary>
        public void ShowWhatToAchieveCard()
        {
            var lines = new StringBuilder();
            // The card lists only names and targets, so the plan Compare measures here does not
            // affect the text. The random plan is drawn afterwards.
            foreach (Result result in Compare())
            {
                lines.AppendLine(result.Name + ": " + result.Target);
            }
            WhatToAchieveText.text = lines.ToString().TrimEnd();
            RootUI.GetComponent<UITransitionManager>().TransitionTo("Visible");
            WhatToAchieveCardUI.GetComponent<UITransitionManager>().TransitionTo("Visible");

            // The ref fields receive the new random plan, which the next call then puts on the
            // implants.
            StepManagerRef.CreateRandomImplantPositionsAndAngles(ref startAnglesFemur, ref startAnglesTibia, ref startPositionFemur, ref startPositionTibia, ref startFemurSize, ref startTibiaSize);
            SetTheRandomStartingValuesOnImplant();
        }

        /// <summary>
        /// Puts the test's starting plan on the implants (which stand at their defaults).
        /// </summary>
        public void SetTheRandomStartingValuesOnImplant()
        {
            StepManagerRef.SetRandomImplantPositionsAndAngles(startAnglesFemur, startAnglesTibia, startPositionFemur, startPositionTibia, startFemurSize, startTibiaSize);
        }

        /// <summary>
        /// Scores the final plan: each value against its target, the score, and what went wrong.
        /// </summary>
        public void SetAllValues()
        {
            // For example, 10 passing results out of 12 give the score text "10 of 12 correct" and
            // two lines of what went wrong.
            List<Result> results = Compare();
            var lines = new StringBuilder();
            var wrong = new StringBuilder();
            int passed = 0;
            foreach (Result result in results)
            {
                lines.AppendLine(result.Name + ": " + result.Value + (result.Passed ? " PASS" : " FAIL"));
                if (result.Passed)
                {
                    passed++;
                }
                else
                {
                    wrong.AppendLine(result.Name + " is " + result.Value + "; the target is " + result.Target + ".");
                }
            }
            ScoreText.text = passed + " of " + results.Count + " correct";
            ResultsText.text = lines.ToString().TrimEnd();
            // The wrong list is empty exactly when every result passed. In that case a fixed
            // sentence replaces it.
            WhatWentWrongText.text = passed == results.Count ? "Nothing: every value is on target." : wrong.ToString().TrimEnd();
        }

        /// <summary>
        /// The plan as the measurement boxes show it (to the nearest half), against the targets.
        /// </summary>
        List<Result> Compare()
        {
            PreOpUI ui = StepManagerRef.PreopUIRef;
            JointMeasurements m = JointMeasurements.Instance;
            m.MeasureDistances(ui, 0f);
            m.RoundUpToPreop();
            TargetRanges t = Targets;

            // A single notching cut fails the anterior cut result. With no cuts at all, the result
            // counts as clear.
            bool notching = false;
            for (int i = 0; i < StepManagerRef.CSG.Length; i++)
            {
                notching |= StepManagerRef.CSG[i].IsNotching;
            }
            // Both sizes are read from the screen's size texts, which must parse as whole numbers.
            int femurSize = int.Parse(ui.FemurImplantSize.text);
            int tibiaSize = int.Parse(ui.TibiaImplantSize.text);

            // Binding the bone type into a lambda lets Angle take a single label function for each
            // result.
            Func<float, string> varusValgusFemur = v => m.GetVarusValgus(v, BoneType.Femur);
            Func<float, string> varusValgusTibia = v => m.GetVarusValgus(v, BoneType.Tibia);
            Func<float, string> rotationFemur = v => m.GetExternalInternal(v, BoneType.Femur);
            Func<float, string> rotationTibia = v => m.GetExternalInternal(v, BoneType.Tibia);
            // For the angles, passing is decided by the bool handed in. The from and to values
            // only shape the target text.
            return new List<Result>
            {
                Angle("Femoral varus/valgus", m.FemurVarusValgus, varusValgusFemur, -t.FemurMinValgus, t.FemurMaxVarus, m.IsValueInValgusVarusRange(m.FemurVarusValgus, t.FemurMinValgus, t.FemurMaxVarus, BoneType.Femur)),
                Angle("Tibial varus/valgus", m.TibialVarusValgus, varusValgusTibia, t.TibiaMinValgus, -t.TibiaMaxVarus, m.IsValueInValgusVarusRange(m.TibialVarusValgus, t.TibiaMinValgus, t.TibiaMaxVarus, BoneType.Tibia)),
                Angle("Femoral rotation", m.FemurInternalExternalRotation, rotationFemur, t.FemurMinInternal, -t.FemurMaxExternal, m.IsValueInExternalInternalRange(m.FemurInternalExternalRotation, t.FemurMinInternal, t.FemurMaxExternal, BoneType.Femur)),
                Angle("Tibial rotation", m.TibialExternalInternalRotation, rotationTibia, t.TibiaMinInternal, -t.TibiaMaxExternal, m.IsValueInExternalInternalRange(m.TibialExternalInternalRotation, t.TibiaMinInternal, t.TibiaMaxExternal, BoneType.Tibia)),
                Angle("Femoral flexion", m.FemurFlexionExtensionRotation, m.GetFlexionExtension, t.FemurMinFlexion, t.FemurMaxFlexion, InRange(m.FemurFlexionExtensionRotation, t.FemurMinFlexion, t.FemurMaxFlexion)),
                Angle("Tibial slope", m.TibialPosteriorAnteriorSlope, m.GetSlope, t.TibiaMinSlope, t.TibiaMaxSlope, InRange(m.TibialPosteriorAnteriorSlope, t.TibiaMinSlope, t.TibiaMaxSlope)),
                Depths("Distal femoral resection", m.FemurRDDistalMedial, m.FemurRDDistalLateral, t.FemurMinDistalRD, t.FemurMaxDistalRD),
                Depths("Posterior femoral resection", m.FemurRDPosteriorMedial, m.FemurRDPosteriorLateral, t.FemurMinPosteriorRD, t.FemurMaxPosteriorRD),
                Depths("Tibial resection", m.TibialRDMedial, m.TibialRDLateral, t.TibiaMinRD, t.TibiaMaxRD),
                new Result { Name = "Femoral size", Value = femurSize.ToString(), Target = t.FemurSize.ToString(), Passed = femurSize == t.FemurSize },
                new Result { Name = "Tibial size", Value = tibiaSize.ToString(), Target = t.TibiaSize.ToString(), Passed = tibiaSize == t.TibiaSize },
                new Result { Name = "Anterior femoral cut", Value = notching ? "notching" : "clear", Target = "clear of the anterior cortex", Passed = !notching },
            };
        }

        /// <summary>
        /// Both ends count: with min 8 and max 10, the values 8 and 10 both pass.
        /// </summary>
        static bool InRange(float value, float min, float max)
        {
            return value >= min && value <= max;
        }

        // An angle is shown as its size and its name (e.g. 1.5° Varus); its range from one end to the other.
        static Result Angle(string name, float value, Func<float, string> label, float from, float to, bool passed)
        {
            // The angle is shown to one decimal without its sign, and the label carries the
            // direction: show(-1.5) reads 1.5° followed by label(-1.5).
            Func<float, string> show = v => string.Format("{0:0.0}° {1}", Mathf.Abs(v), label(v));
            return new Result { Name = name, Value = show(value), Target = show(from) + " to " + show(to), Passed = passed };
        }

        static Result Depths(string name, float medial, float lateral, float min, float max)
        {
            // Both sides must fall within the range: with a target of 8 to 10, medial 9.5 and
            // lateral 10.5 fail.
            return new Result
            {
                Name = name,
                Value = string.Format("{0:0.0}mm medial, {1:0.0}mm lateral", medial, lateral),
                Target = string.Format("{0:0.0}mm to {1:0.0}mm", min, max),
                Passed = InRange(medial, min, max) && InRange(lateral, min, max),
            };
        }
    }
}
