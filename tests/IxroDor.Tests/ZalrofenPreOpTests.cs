/*
 * Runs the Enhanced planning tutorial and test in phone and tablet sessions and checks the plan
 * values the screens show. The tutorial test walks the TutorialSteps table against the step list
 * held by PreOpStepManager. The other tests compare Panel snapshots taken before and after edits,
 * and read the score and feedback after Finish. Unity's Random is seeded where the randomized test
 * start must repeat. Every command goes through Run, which fails the test at the first command
 * that leaves a player error.
 */
using System.Linq;
using IxroDor.Player;
using IxroDor.Zalrofen;
using UIFramework;
using UnityEngine;
using Xunit;

namespace IxroDor.Tests
{
    // 'Enhanced planning' driven through its scenes as a user does: the tutorial step by step, and the test.
    public class ZalrofenPreOpTests
    {
        static Session Phone()
        {
            // Portrait phone at 1080 by 1920. In the touch coordinates below, x 540 is the middle
            // of this width.
            return new Session("zalrofen", "--width", "1080", "--height", "1920", "--dpi", "440");
        }

        static Session Tablet()
        {
            // Portrait tablet at 1536 by 2048, the size the boot test shows loading the tablet
            // device mode, whose keypads are the IPAD_ objects below.
            return new Session("zalrofen", "--width", "1536", "--height", "2048", "--dpi", "264");
        }

        static void Run(Session s, params string[] commands)
        {
            foreach (string command in commands)
            {
                s.Run(command);
                // Errors are checked after every command, so a failure is pinned to the command
                // that caused it, not to the end of the batch.
                Assert.Empty(PlayerLoop.Errors);
            }
        }

        static GameObject Any(string name)
        {
            // Returns the first object whose name matches exactly. First throws when there is
            // none, which fails the test at that lookup.
            return PlayerLoop.AllObjects(true).First(g => g.name == name);
        }

        static string State(string name)
        {
            return Any(name).GetComponent<UIStateManager>().ActiveState;
        }

        static string Text(string name)
        {
            // Reads through Session.TextOf, whereas the Text helper in ZalrofenTests reads the
            // TMP_Text component.
            return Session.TextOf(name);
        }

        static string Panel()
        {
            // Joins the femur and tibia angle, angle name and two resection boxes into one string.
            // Two calls compare equal only when all eight displayed values match.
            return string.Join(" ", new[] { "FemurAngle", "FemurAngleName", "FemurRDLeft", "FemurRDRight", "TibiaAngle", "TibiaAngleName", "TibiaRDLeft", "TibiaRDRight" }.Select(Text));
        }

        // Each step's action as its text asks (a tap on the femur in the sagittal view, on the tibia in the transverse
        // view of a phone), and the measurement boxes once it is done.
        static readonly (string[] Action, string Check, string Shows)[] TutorialSteps =
        {
            (new string[0], "FemurRDLeft", "9.0mm"),
            (new[] { "click ButtonFemurSizePlus" }, "FemurImplantSize", "5"),
            (new[] { "drag AnchorFemurCoronal AnchorTarget" }, "FemurAngle", "0.0°"),
            (new[] { "click ButtonRotLeft", "click ButtonRotLeft" }, "FemurAngle", "1.0°"),
            (new[] { "click ButtonRotRight", "click ButtonRotRight" }, "FemurAngle", "0.0°"),
            (new[] { "click ButtonMoveUp", "click ButtonMoveUp" }, "FemurRDLeft", "10.0mm"),
            (new[] { "click ButtonMoveDown", "click ButtonMoveDown" }, "FemurRDLeft", "9.0mm"),
            (new[] { "click ButtonTibiaSizeMinus" }, "TibiaImplantSize", "3"),
            (new[] { "click ButtonTibiaSizePlus" }, "TibiaImplantSize", "4"),
            (new[] { "click ButtonFemurSizePlus" }, "FemurImplantSize", "6"),
            (new[] { "click ButtonFemurSizeMinus" }, "FemurImplantSize", "5"),
            (new[] { "touch 540 1376" }, "FemurAngleName", "Flexion"),
            (new[] { "click ButtonMoveLeft", "click ButtonMoveLeft" }, "FemurRDLeft", "8.0mm"),
            (new[] { "click ButtonMoveRight", "click ButtonMoveRight" }, "FemurRDLeft", "9.0mm"),
            (new[] { "touch 540 960" }, "TibiaAngleName", "External"),
            (new[] { "click ButtonRotRight", "click ButtonRotRight" }, "TibiaAngle", "1.0°"),
            (new[] { "drag AnchorTibiaCoronal AnchorTarget" }, "TibiaAngleName", "Varus"),
            (new string[0], "TibiaRDLeft", "8.0mm"),
        };

        [Fact]
        public void Tutorial_EveryStepIsDoneAsItsTextAsks_NextOnlyWhenDone_PreviousUndoesTheStep()
        {
            Session s = Phone();
            Run(s, "click Splash", "click EnhancedPlanningTutorial", "wait 1");
            StepData steps = Any("PreOpStepManager").GetComponent<PreOpStepManager>().StepDataRef;
            // The table needs one entry per step in StepData, so adding a tutorial step means
            // adding an entry here.
            Assert.Equal(steps.Steps.Count, TutorialSteps.Length);
            for (int i = 0; i < TutorialSteps.Length; i++)
            {
                Assert.Equal(steps.Steps[i].Textbox, Text("Instruction"));
                // Previous is off only on the first step.
                Assert.Equal(i == 0 ? "Disabled" : "Normal", State("PreviousStep"));
                foreach (string command in TutorialSteps[i].Action)
                {
                    // Next must stay Disabled until the step's last action is done. The first and
                    // last entries have no action, so those steps must be done on arrival.
                    Assert.Equal("Disabled", State("NextStep"));
                    Run(s, command);
                }
                Assert.Equal("Normal", State("NextStep"));
                Assert.Equal(TutorialSteps[i].Shows, Text(TutorialSteps[i].Check));
                // Index 6 is the step that moves the femur back down. Its check is run from its
                // done state.
                if (i == 6)
                {
                    // back to the step before, as it started: the implant one millimetre down again
                    Run(s, "click PreviousStep", "wait 1");
                    Assert.Equal(steps.Steps[5].Textbox, Text("Instruction"));
                    Assert.Equal("Disabled", State("NextStep"));
                    Assert.Equal("9.0mm", Text("FemurRDLeft"));
                    // Redoes step 5, 9.0 to 10.0mm in two half-millimetre moves, then goes on and
                    // redoes step 6, back to 9.0mm. The NextStep below then leaves step 6 as in
                    // the plain walk.
                    Run(s, "click ButtonMoveUp", "click ButtonMoveUp", "click NextStep", "wait 1", "click ButtonMoveDown", "click ButtonMoveDown");
                }
                Run(s, "click NextStep", "wait 1");
            }
            // Next after the last step brings up the end screen.
            Assert.Equal("Visible", State("EndScreen"));
        }

        [Fact]
        public void Test_PagesRandomStartFreeEditingResetFinishAndExit_TabletSubmitScoresToo()
        {
            Session s = Phone();
            // Seeding Unity's Random makes the randomized starting plan the same on every run.
            Random.InitState(1);
            Run(s, "click Splash", "click EnhancedPlanningTest", "wait 1");
            string plan = Panel();
            // Two pages forward and one back must leave the page state at 2, with Finish still
            // hidden while the pages are up.
            Run(s, "click NextTutorialPage", "click NextTutorialPage", "click PreviousTutorialPage");
            Assert.Equal("2", State("TestModeTutorialPages"));
            Assert.Equal("Hidden", State("Finish"));
            Run(s, "click SkipTutorial", "wait 1");
            Assert.False(Any("TestModeTutorialUI").activeSelf);
            Assert.Equal("Visible", State("WhatToAchieveCard"));
            Assert.Contains("Femoral size: 5", Text("WhatToAchieve"));
            Assert.Equal("Normal", State("Reset"));
            // Skipping the pages randomizes the plan, so the panel differs from the one shown
            // behind the pages. start keeps that randomized plan for the Reset check.
            Assert.NotEqual(plan, Panel());
            string start = Panel();

            // TrimEnd strips both m characters, so 9.0mm parses as 9.0. One ButtonMoveUp adds
            // 0.5mm here.
            float distal = float.Parse(Text("FemurRDLeft").TrimEnd('m'));
            Run(s, "click ButtonMoveUp");
            Assert.Equal(distal + 0.5f, float.Parse(Text("FemurRDLeft").TrimEnd('m')));
            // A drag on Simulation switches to the transverse view, where the femur angle is named
            // Internal or External.
            Run(s, "drag Simulation 100 960", "wait 1");
            Assert.Contains(Text("FemurAngleName"), new[] { "Internal", "External" });
            Assert.Equal("Transverse", State("ActiveViewForTestModeVisual"));
            string rotation = Text("FemurAngle") + Text("FemurAngleName");
            Run(s, "click ButtonRotLeft");
            Assert.NotEqual(rotation, Text("FemurAngle") + Text("FemurAngleName"));
            // After the right arrow key the femur angle is named Flexion or Extension instead.
            Run(s, "key RightArrow", "wait 1");
            Assert.Contains(Text("FemurAngleName"), new[] { "Flexion", "Extension" });
            // Reset after edits in several views must restore the randomized start recorded above,
            // not the default plan.
            Run(s, "click ButtonRotLeft", "click CoronalView", "wait 1", "click Reset");
            Assert.Equal(start, Panel());

            Run(s, "click Finish", "wait 1");
            Assert.Equal("Visible", State("ResultsCard"));
            // Twelve values are scored. The results text lists the femoral size as it stands.
            Assert.Matches(@"^\d+ of 12 correct$", Text("Score"));
            Assert.Contains("Femoral size: " + Text("FemurImplantSize"), Text("Results"));
            Run(s, "click ShowWhatWentWrong", "wait 1");
            Assert.Equal("Hidden", State("ResultsCard"));
            Assert.Contains("; the target is ", Any("WhatWentWrong").GetComponent<TMPro.TMP_Text>().text);
            // SubmitAndExit returns to the mode select.
            Run(s, "click SubmitAndExit", "wait 1");
            Assert.Equal("Visible", State("SelectMode"));

            s = Tablet();
            Random.InitState(1);
            // Same seed on the tablet. Here the tutorial pages are paged through instead of
            // skipped before the sagittal view is chosen.
            Run(s, "click Splash", "click EnhancedPlanningTest", "wait 2", "click NextTutorialPage", "click NextTutorialPage", "click NextTutorialPage", "click SaggitalView", "wait 1");
            string slope = Text("TibiaAngle") + Text("TibiaAngleName"), flexion = Text("FemurAngle");
            // Tablet keys are found as parent/child. The tibia sagittal RotLeft must change only
            // the tibial angle and leave the femur angle as it was.
            Run(s, "click IPAD_Tibia_SaggitalKeypad/RotLeft");
            Assert.NotEqual(slope, Text("TibiaAngle") + Text("TibiaAngleName"));
            Assert.Equal(flexion, Text("FemurAngle"));
            // On the tablet Finish is labelled SUBMIT and hides itself once used.
            Assert.Equal("SUBMIT", Any("FinishLabel").GetComponent<UIText>().GetActiveState().Text.Value);
            Run(s, "click Finish", "wait 1");
            Assert.Equal("Hidden", State("Finish"));
            Assert.Equal("Visible", State("ResultsCard"));
            Assert.Matches(@"^\d+ of 12 correct$", Text("Score"));
        }

        [Fact]
        public void Scoring_EachValueAgainstItsRange_EndsIncluded_SignsPerBone_Notching()
        {
            Session s = Phone();
            Run(s, "click Splash", "click EnhancedPlanningTest", "wait 1", "click SkipTutorial", "wait 1");
            PreOpUI ui = Any("PreOp").GetComponent<PreOpUI>();
            // Replaces the random start with the default plan, then calls ApplyCSG. From this plan
            // only the femoral size, 4 against a target of 5, is off, giving 11 of 12.
            ui.RestoreSnapshotState(ui.DefaultValuesAtStartOfApp);
            ui.StepManagerRef.ApplyCSG();
            Run(s, "click Finish", "wait 1");
            Assert.Equal("11 of 12 correct", Text("Score"));
            Assert.Equal("Femoral size is 4; the target is 5.", Any("WhatWentWrong").GetComponent<TMPro.TMP_Text>().text);
            Run(s, "click ButtonFemurSizePlus", "click Finish");
            Assert.Equal("12 of 12 correct", Text("Score"));
            Assert.Equal("Nothing: every value is on target.", Any("WhatWentWrong").GetComponent<TMPro.TMP_Text>().text);

            // Each femur RotLeft is 0.5°. Two reach 1.0° Valgus, which still passes, so the range
            // ends count as inside. A third gives 1.5° and fails.
            Run(s, "click ButtonRotLeft", "click ButtonRotLeft", "click Finish");
            Assert.Contains("Femoral varus/valgus: 1.0° Valgus PASS", Text("Results"));
            Run(s, "click ButtonRotLeft", "click Finish");
            Assert.Contains("Femoral varus/valgus is 1.5° Valgus; the target is 1.0° Valgus to 1.0° Varus.", Any("WhatWentWrong").GetComponent<TMPro.TMP_Text>().text);
            // Ten more half-degree steps would give 6.5°, yet the box must read 6.0°, so femoral
            // rotation stops there.
            for (int i = 0; i < 10; i++)
            {
                Run(s, "click ButtonRotLeft");
            }
            Assert.Equal("6.0°", Text("FemurAngle"));

            // This tap selects the tibia, as the bone-tap test checks. The same RotLeft presses
            // name the tibia Varus where the femur became Valgus.
            Run(s, "touch 540 576", "click ButtonRotLeft", "click ButtonRotLeft", "click Finish");
            Assert.Contains("Tibial varus/valgus: 1.0° Varus PASS", Text("Results"));
            Run(s, "click ButtonRotLeft", "click Finish");
            Assert.Contains("Tibial varus/valgus: 1.5° Varus FAIL", Text("Results"));

            // Back to the femur in the sagittal view. Five moves left must end in notching of the
            // anterior femoral cut.
            Run(s, "touch 540 1376", "click SaggitalView", "wait 1");
            for (int i = 0; i < 5; i++)
            {
                Run(s, "click ButtonMoveLeft");
            }
            Run(s, "click Finish");
            Assert.Contains("Anterior femoral cut: notching FAIL", Text("Results"));
        }

        [Fact]
        public void BoneTaps_ATapNotASwipeSelectsTheBoneTheKeypadMoves()
        {
            Session s = Phone();
            Run(s, "click Splash", "click EnhancedPlanningTest", "wait 1", "click SkipTutorial", "wait 1");
            HighlightSelectedModels highlights = Any("HighlightSelectedModels").GetComponent<HighlightSelectedModels>();
            Run(s, "touch 540 576");
            // The tap selects the tibia, so the keypad moves below must change only the tibia box.
            Assert.Equal(ImplantViewEditorModeId.TibiaBottomBoneCoronal, highlights.GetHighlightedBone());
            string femur = Text("FemurRDLeft"), tibia = Text("TibiaRDLeft");
            Run(s, "click ButtonMoveUp", "click ButtonMoveUp");
            Assert.Equal(femur, Text("FemurRDLeft"));
            Assert.NotEqual(tibia, Text("TibiaRDLeft"));

            // A drag across the femur's tap point must leave the tibia selected. Only the touch at
            // the same point changes the selection.
            Run(s, "drag Simulation 540 1376", "wait 1");
            Assert.Equal(ImplantViewEditorModeId.TibiaBottomBoneCoronal, highlights.GetHighlightedBone());
            Run(s, "touch 540 1376");
            Assert.Equal(ImplantViewEditorModeId.FemurTopBoneCoronal, highlights.GetHighlightedBone());
        }

        [Fact]
        public void TutorialStartedAgain_PreviousGoesBackToTheDefaultPlan_NotTheOneLeftBefore()
        {
            Session s = Phone();
            // The test run leaves a randomized plan behind before the tutorial starts.
            Run(s, "click Splash", "click EnhancedPlanningTest", "wait 1", "click SkipTutorial", "wait 1", "click Exit", "wait 1",
                "click EnhancedPlanningTutorial", "wait 1");
            string plan = Panel();
            // Next then Previous must bring back the tutorial's starting plan, the default one,
            // not the plan the test left.
            Run(s, "click NextStep", "wait 1", "click PreviousStep", "wait 1");
            Assert.Equal(plan, Panel());
        }

        [Fact]
        public void TabletTutorial_OnlyTheStepsKeyOfItsBoneAndViewWorks_UntilItsTapsAreDone()
        {
            Session s = Tablet();
            // Brings the tablet tutorial to the step whose table entry asks for two femur RotLeft
            // presses.
            Run(s, "click Splash", "click EnhancedPlanningTutorial", "wait 2", "click NextStep", "wait 1", "click ButtonFemurSizePlus",
                "click NextStep", "wait 1", "drag AnchorFemurCoronal AnchorTarget", "click NextStep", "wait 1");
            // Of all IPAD_ keypad keys, only the one this step asks for may be Normal.
            Assert.Equal(new[] { "IPAD_Femur_CoronalKeypad/RotLeft" }, PlayerLoop.AllObjects(true)
                .Where(g => g.transform.parent != null && g.transform.parent.name.StartsWith("IPAD_") && g.GetComponent<UIStateManager>().ActiveState == "Normal")
                .Select(g => g.transform.parent.name + "/" + g.name));
            Run(s, "click IPAD_Femur_CoronalKeypad/RotLeft", "click IPAD_Femur_CoronalKeypad/RotLeft");
            Assert.Equal("1.0°", Text("FemurAngle"));
            Assert.Equal("Valgus", Text("FemurAngleName"));
            // After its two presses, 1.0° Valgus, the key turns Disabled and Next is enabled.
            Assert.Equal("Disabled", Session.Find("IPAD_Femur_CoronalKeypad/RotLeft").GetComponent<UIStateManager>().ActiveState);
            Assert.Equal("Normal", State("NextStep"));
        }
    }
}
