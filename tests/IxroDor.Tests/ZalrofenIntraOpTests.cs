/*
 * Drives the Zalrofen app through a Session as a user would, with clicks, drags and waits, and
 * then checks UI states and texts against the tutorial's step data, the CustomMeasurements table
 * and the measurement singletons. Start and StartTest open a phone or tablet sized session past
 * the splash screen. Run sends the commands one by one and checks PlayerLoop for errors after
 * each. Any, State and Text read scene objects by name. Control and Act turn a tutorial step into
 * the control to use and the command that uses it, and both WalkTutorial and the tutorial theory
 * rely on them. The last tests call JointMeasurements and BaseOpUI directly, one of them through
 * reflection.
 */
using System;
using System.IO;
using System.Linq;
using IxroDor.Player;
using IxroDor.Zalrofen;
using UIFramework;
using UnityEngine;
using Xunit;

namespace IxroDor.Tests
{
    // Dynamic joint balancing driven through the scenes as a user does: the tutorial's steps and the test's moves and cards.
    public class ZalrofenIntraOpTests
    {
        /// <summary>
        /// Both sizes are portrait, with the height above the width. After Splash the session is
        /// left on the screen the tests start from.
        /// </summary>
        static Session Start(bool tablet)
        {
            // Index 0 is passed as the width, 1 as the height and 2 as the dpi, so the tablet is
            // 1536x2048 at 264 dpi and the phone 1080x1920 at 440 dpi.
            string[] screen = tablet ? new[] { "1536", "2048", "264" } : new[] { "1080", "1920", "440" };
            var s = new Session("zalrofen", "--width", screen[0], "--height", screen[1], "--dpi", screen[2]);
            Run(s, "click Splash");
            return s;
        }

        static Session StartTest()
        {
            Session s = Start(false);
            // The two second wait comes before SkipTutorial, so the test's tutorial pages are
            // shown before they are skipped. Callers then start on the step card and close it with
            // CloseCard.
            Run(s, "click DynamicJointBalancingTest", "wait 2", "click SkipTutorial");
            return s;
        }

        static void Run(Session s, params string[] commands)
        {
            // Errors are checked after every command, not once at the end, so a failure points to
            // the first command that logged an error. Any earlier error left in PlayerLoop.Errors
            // also fails here.
            foreach (string command in commands)
            {
                s.Run(command);
                Assert.Empty(PlayerLoop.Errors);
            }
        }

        static GameObject Any(string name)
        {
            // Objects that are active in the hierarchy sort first, so the visible one of several
            // same-named objects wins. OrderBy is stable, so found order decides among equals.
            // First throws when no object has the name.
            return PlayerLoop.AllObjects(true).Where(g => g.name == name).OrderBy(g => !g.activeInHierarchy).First();
        }

        static string State(string name)
        {
            // Gives the name of the active state, such as "Normal", "Disabled", "Visible" or a
            // page number, which the tests compare as plain strings.
            return Any(name).GetComponent<UIStateManager>().ActiveState;
        }

        static string Text(string name)
        {
            return Any(name).GetComponent<TMPro.TMP_Text>().text;
        }

        static float Angle(float degrees)
        {
            // Maps Unity's 0 to 360 Euler angles onto -180 to 180, so 357 becomes -3 and 270
            // becomes -90. Exactly 180 stays 180.
            return degrees > 180f ? degrees - 360f : degrees;
        }

        // The control a tutorial step asks for, as the phone or the tablet has it, and how often.
        static string Control(StepData.SingleStep step, bool tablet)
        {
            // A rotation step is recognised from the DPad value's name. Its first word picks the
            // bone and its last word the side.
            string name = step.DPad.ToString();
            bool saggital = tablet && step.View == StepData.StepView.Sagittal;
            if (name.Contains("Rot"))
            {
                string bone = name.StartsWith("Bottom") ? "Bottom" : "Top";
                string side = name.EndsWith("Left") ? "Left" : "Right";
                // A tablet in the sagittal view uses differently named buttons, with Top mapped to
                // Femur and Bottom to Tibia. A name starting with Bottom, containing Rot and
                // ending in Left gives ButtonKeypadBottomRotateLeft on a phone and
                // IPAD_ButtonKeypadSaggitalTibiaRotateLeft there.
                return saggital ? "IPAD_ButtonKeypadSaggital" + (bone == "Top" ? "Femur" : "Tibia") + "Rotate" + side : "ButtonKeypad" + bone + "Rotate" + side;
            }
            // The order of the checks matters. Capture comes first. A draggable anchor wins over
            // any other DPad value, including None. None gives null, which means the step needs no
            // action. A move name starting with Bottom loses those six letters, so BottomDown
            // becomes ButtonBottomMoveDown, while Up becomes ButtonTopMoveUp.
            return step.DPad == StepData.DPadId.Capture ? "ButtonCapture" : step.canDragAnchor ? "AnchorFemurCoronal"
                : step.DPad == StepData.DPadId.None ? null : "Button" + (name.StartsWith("Bottom") ? "BottomMove" + name.Substring(6) : "TopMove" + name);
        }

        static string Act(string control)
        {
            // Only the femoral anchor is dragged, always onto AnchorTarget. Every other control is
            // clicked.
            return control == "AnchorFemurCoronal" ? "drag AnchorFemurCoronal AnchorTarget" : "click " + control;
        }

        // Walks the tutorial from its first step to the end screen doing what each step asks.
        internal static void WalkTutorial(Session s)
        {
            // Reads the device mode from DeviceScreenManager rather than taking it as an argument.
            foreach (StepData.SingleStep step in Any("IntraOpStepManager").GetComponent<IntraOpStepManager>().StepDataRef.Steps)
            {
                string control = Control(step, DeviceScreenManager.DeviceMode == DeviceModeId.Tablet);
                // Math.Max makes a step with zero taps act once. A null control skips the taps but
                // still presses Next.
                for (int tap = 0; control != null && tap < Math.Max(step.Taps, 1); tap++)
                {
                    Run(s, Act(control), "wait 1");
                }
                Run(s, "click ButtonNext", "wait 2");
            }
        }

        // Resection depths and gaps of the sub-view shown, and the captured gaps, as a row of the CustomMeasurements table.
        static void AssertBoxes(string[] row, bool flexion)
        {
            // Extension reads columns 3, 4, 11 and 12 of the row, and flexion reads 5, 6, 13 and
            // 14. Columns 1 and 2 go to the bottom boxes in both poses. "mm" is stripped from the
            // box texts before they are compared.
            Assert.Equal(new[] { row[flexion ? 5 : 3], row[flexion ? 6 : 4], row[1], row[2], row[flexion ? 13 : 11], row[flexion ? 14 : 12] },
                new[] { "LeftMidTop", "RightMidTop", "LeftMidBottom", "RightMidBottom", "LeftMidMid", "RightMidMid" }.Select(b => Text(b).Replace("mm", "")));
            string[] captured = { "CapturedTextValueTopLeft", "CapturedTextValueTopRight", "CapturedTextValueBottomLeft", "CapturedTextValueBottomRight" };
            // Columns 7 to 10 match the captured boxes in the order top left, top right, bottom
            // left, bottom right. A box is checked only while it is active.
            for (int i = 0; i < 4; i++)
            {
                if (Any(captured[i]).activeSelf)
                {
                    Assert.Equal(row[7 + i] + "mm", Text(captured[i]));
                }
            }
        }

        /// <summary>
        /// Runs once at phone size and once at tablet size.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Tutorial_EachStepPosesTheKneeCountsItsActionsAndShowsTheTablesNumbers(bool tablet)
        {
            Session s = Start(tablet);
            Run(s, "click DynamicJointBalancingTutorial", "wait 2");
            IntraOpStepManager manager = Any("IntraOpStepManager").GetComponent<IntraOpStepManager>();
            IntraopTestCardUI card = Any("IntraOp").GetComponent<IntraopTestCardUI>();
            // The table is read from the build output. Each row is split on commas, and its first
            // column is the step id it belongs to.
            string[][] table = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Resources", "CustomMeasurements.csv")).Select(l => l.Split(',')).ToArray();
            Transform knee = manager.ModelDataRef.RootViews[0].transform.GetChild(0);
            Transform femurImplant = manager.ModelDataRef.MoveImplantFemur[0].transform;
            // implantAtStart is refreshed at each actionable step until Previous has been tried.
            // wentBack makes sure that check happens only once.
            Vector3 implantAtStart = Vector3.zero;
            bool wentBack = false;
            for (int i = 0; i < manager.StepDataRef.Steps.Count; i++)
            {
                StepData.SingleStep step = manager.StepDataRef.Steps[i];
                string[][] rows = table.Where(r => r[0] == step.id.ToString()).ToArray();
                // A step counts as flexion from 45° up, which picks the table columns and the
                // expected knee pose.
                bool flexion = step.flxAngle >= 45f;
                Assert.Equal(step.Textbox, Text("Instruction"));
                // Each rotation is compared to one decimal place of the angle between the expected
                // and actual rotation.
                Assert.Equal(0f, Quaternion.Angle(Quaternion.Euler(step.flxAngle, 0f, 0f), knee.Find("LegVarus/LegFlex").localRotation), 1);
                Assert.Equal(0f, Quaternion.Angle(Quaternion.Euler(0f, 0f, step.varusAngle), knee.Find("LegVarus").localRotation), 1);
                Assert.Equal(flexion ? -90f : 0f, Angle(knee.localEulerAngles.x), 1);
                Assert.Equal(step.varusAngle, Angle(Any("BottomBottomLine").transform.localEulerAngles.z), 1);
                Assert.Equal(Mathf.Abs(step.flxAngle) + "°", Text("LimbFlexion"));
                Assert.Equal(Mathf.Abs(step.varusAngle) + "°", Text("LimbVarus"));
                // A positive varus angle is labelled valgus. The shown number is always the
                // absolute value.
                Assert.Equal(step.varusAngle > 0 ? "Limb valgus" : "Limb varus", Text("LimbVarusName"));
                // rows[0] holds the numbers before any action on the step.
                AssertBoxes(rows[0], flexion);
                bool coronal = step.View == StepData.StepView.Coronal;
                Assert.Equal(coronal && !flexion, Any("TopBoneLine").activeSelf);
                if (!tablet)
                {
                    Assert.Equal(coronal ? ViewModeId.Coronal : ViewModeId.Saggital, manager.ViewScrollerRef.ActiveView);
                }
                if (coronal)
                {
                    Assert.True(Any("WhiteRectangle4").activeSelf);
                    // The rectangle's top left corner stands on the medial distal marker (posterior in flexion), as the camera sees it.
                    GameObject marker = manager.ModelDataRef.RecursiveFindNames(new[] { flexion ? "whiteRect_medial_posterior_marker_geo" : "whiteRect_medial_distal_marker_geo" }, knee.gameObject)[0];
                    Vector2 corner = UIHelpers.GetCanvasPointFrom3d(manager.IntraOpUIRef.CanvasScalerRef, manager.IntraOpUIRef.WorldRenderCamera, marker);
                    Assert.Equal(corner, ((RectTransform)Any("WhiteRectangle4").transform).anchoredPosition);
                }
                if (tablet)
                {
                    // The ranges card is picked by step id: 34 and up uses index 2, 27 to 33 uses
                    // 1, and lower ids use 0. Step 28, for example, reads TestRangesPerStep[1].
                    IntraopTestCardUI.TestRanges knee_ = card.TestRangesPerStep[step.id >= 34 ? 2 : step.id >= 27 ? 1 : 0];
                    Assert.Equal("Flexion = " + knee_.FlexionCharacteristic + "°", Text("LearnCard_Flexion"));
                    Assert.Equal(knee_.AlignmentCharacteristic + "° Varus", Text("LearnCard_Alignment"));
                }

                string control = Control(step, tablet);
                // Next starts enabled only on a step with nothing to do. Previous is disabled only
                // on the first step.
                Assert.Equal(control == null ? "Normal" : "Disabled", State("ButtonNext"));
                Assert.Equal(i > 0 ? "Normal" : "Disabled", State("ButtonPrevious"));
                if (control == null)
                {
                    Run(s, "click ButtonNext", "wait 2");
                    continue;
                }
                bool drag = control == "AnchorFemurCoronal";
                // A drag step shows its target in the On state. Any other step shows its control
                // as Normal.
                Assert.Equal(drag ? "On" : "Normal", State(drag ? "TargetState" : control));
                if (!wentBack)
                {
                    implantAtStart = femurImplant.position;
                }
                // tap counts from 1 so that rows[tap] is the table row after that tap. Next must
                // stay disabled before every tap and is only checked enabled after the last one.
                for (int tap = 1; tap <= Math.Max(step.Taps, 1); tap++)
                {
                    Assert.Equal("Disabled", State("ButtonNext"));
                    Run(s, Act(control), "wait 1");
                    if (step.DPad == StepData.DPadId.Capture)
                    {
                        // Capturing in flexion fills the bottom captured boxes and in extension
                        // the top ones, each with the current mid gaps.
                        string side = flexion ? "Bottom" : "Top";
                        Assert.Equal(new[] { Text("LeftMidMid"), Text("RightMidMid") }, new[] { Text("CapturedTextValue" + side + "Left"), Text("CapturedTextValue" + side + "Right") });
                    }
                    else if (rows.Length > 1)
                    {
                        // A forward or back move shows the other pose's numbers, which it changes.
                        AssertBoxes(rows[tap], flexion ^ (step.DPad == StepData.DPadId.Left || step.DPad == StepData.DPadId.Right));
                    }
                }
                Assert.Equal("Normal", State("ButtonNext"));
                // This happens only once, at step 28, after its actions have moved the femoral
                // implant.
                if (step.id == 28 && !wentBack)
                {
                    // Previous brings the previous step back, with the implants as they were when it started.
                    Assert.NotEqual(implantAtStart, femurImplant.position);
                    Run(s, "click ButtonPrevious", "wait 2");
                    Assert.Equal(manager.StepDataRef.Steps[i - 1].Textbox, Text("Instruction"));
                    Assert.Equal(implantAtStart, femurImplant.position);
                    wentBack = true;
                    // i -= 2 together with the loop's i++ lands on step i - 1, which is then
                    // checked and done again.
                    i -= 2;
                    continue;
                }
                Run(s, "click ButtonNext", "wait 2");
            }
            // Reaching the end screen means every step was passed.
            Assert.Equal("Visible", State("EndScreen"));
            // The tibial component was turned 1° into valgus, the femoral one only about its other axes.
            Assert.Equal(new[] { "1°", "Planned valgus" }, new[] { Text("PlanedVarus"), Text("PlanedVarusName") });
        }

        [Fact]
        public void Test_PagesResetMovesBoneViewCaptureAndFinishScoreTheStep()
        {
            Session s = Start(false);
            Run(s, "click DynamicJointBalancingTest", "wait 2");
            // TextOf is static and reads a text by name without Any.
            Assert.StartsWith("The test", Session.TextOf("TestModeTutorialPages"));
            Assert.Equal("Disabled", State("PreviousTutorialPage"));
            // Two pages forward, one back and two forward make a net of three, ending on the page
            // whose state is "4".
            Run(s, "click NextTutorialPage", "click NextTutorialPage", "click PreviousTutorialPage", "click NextTutorialPage", "click NextTutorialPage");
            Assert.Equal("4", State("TestModeTutorialPages"));
            Assert.Equal("START", Session.TextOf("NextTutorialPageLabel"));
            Assert.Equal("Hidden", State("Finish"));
            // Start opens the first test step card and shows Finish.
            Run(s, "click NextTutorialPage");
            Assert.Equal("Test step 1 of 3", Text("CardTitle"));
            Assert.Equal("Normal", State("Finish"));
            Run(s, "click CloseCard");

            // The random start: the femoral component 2 mm up and 1 mm back, the gaps captured before, 3° of varus.
            string[] boxes = { "LeftMidTop", "RightMidTop", "LeftMidMid", "RightMidMid", "CapturedTextValueBottomLeft", "CapturedTextValueBottomRight", "LimbVarus" };
            // The order of the values follows boxes: four gaps, the two bottom captured values,
            // then the varus.
            string[] start = { "11mm", "10mm", "0mm", "2mm", "-3mm", "-1mm", "3°" };
            Assert.Equal(start, boxes.Select(Text));
            Assert.True(Any("LeftMidMid").activeInHierarchy);
            // Two top up clicks and one bottom down click raise each of the four gaps by 1 mm.
            Run(s, "click ButtonTopMoveUp", "click ButtonTopMoveUp", "click ButtonBottomMoveDown");
            Assert.Equal(new[] { "12mm", "11mm", "1mm", "3mm" }, boxes.Take(4).Select(Text));
            // Reset restores all seven values, including the captured gaps and the varus.
            Run(s, "click Reset");
            Assert.Equal(start, boxes.Select(Text));

            // Forward four times opens the flexion gaps (shown while moving), which flexion then shows and capture keeps.
            Run(s, "click ButtonTopMoveLeft", "click ButtonTopMoveLeft", "click ButtonTopMoveLeft", "click ButtonTopMoveLeft");
            Assert.Equal(new[] { "-1mm", "1mm" }, new[] { Text("LeftMidMid"), Text("RightMidMid") });
            // The three second waits let the knee bend or straighten before its numbers are read.
            Run(s, "click ButtonChangeView", "wait 3");
            Assert.Equal(new[] { "90°", "10mm", "9mm", "-1mm", "1mm" }, new[] { "LimbFlexion", "LeftMidTop", "RightMidTop", "LeftMidMid", "RightMidMid" }.Select(Text));
            Assert.Equal("Normal", State("ButtonChangeViewReverse"));
            Run(s, "click ButtonCapture", "wait 1");
            Assert.Equal(new[] { "-1mm", "1mm" }, new[] { Text("CapturedTextValueBottomLeft"), Text("CapturedTextValueBottomRight") });
            Assert.Equal("Normal", State("ButtonCapture"));
            Run(s, "click ButtonChangeViewReverse", "wait 3");
            // Back in extension, the numbers are those from before the forward moves, so the moves
            // changed only the flexion gaps.
            Assert.Equal(new[] { "0°", "11mm", "0mm", "2mm" }, new[] { "LimbFlexion", "LeftMidTop", "LeftMidMid", "RightMidMid" }.Select(Text));

            Run(s, "click Finish");
            Assert.Equal("Test step 1: PASS", Text("CardTitle"));
            Assert.Contains("Captured flexion -1mm / 1mm: PASS", Text("CardText"));
            // ShowStepCard opens the card of the next step, step 2, after step 1 has been scored.
            Run(s, "click CloseCard", "click ShowStepCard");
            Assert.Equal("Test step 2 of 3", Text("CardTitle"));
            Run(s, "click ExitTest", "wait 1");
            Assert.Equal("Visible", State("SelectMode"));
            Assert.Equal("Hidden", State("IntraopTestCard"));
        }

        [Fact]
        public void Tablet_SubmitScoresTheStepAndPutsFinishAndResetAway()
        {
            // The bare start is a 13.8 inch screen, a tablet, which the app holds in portrait until a mode starts.
            var s = new Session("zalrofen");
            Run(s, "click Splash", "click DynamicJointBalancingTest", "wait 2", "click SkipTutorial");
            Assert.Equal("TestIpadVersion", s.Scene);
            Assert.Equal("SUBMIT", Session.TextOf("FinishLabel"));
            Run(s, "click Finish");
            Assert.Equal("Test step 1: FAIL", Text("CardTitle"));
            Assert.Contains("Captured flexion -3mm / -1mm: FAIL", Text("CardText"));
            // After Submit only the card stays visible. Finish and Reset are hidden.
            Assert.Equal(new[] { "Visible", "Hidden", "Hidden" }, new[] { "IntraopTestCard", "Finish", "Reset" }.Select(State));
        }

        [Fact]
        public void TestMoves_ChangeEachGapByWhatTheyChangeTheCutsUnderIt()
        {
            Session s = StartTest();
            Run(s, "click CloseCard");
            FlexionExtensionMeasurements gaps = FlexionExtensionMeasurements.Instance;
            JointMeasurements cuts = JointMeasurements.Instance;
            // now gives the four gaps in the order extension medial, extension lateral, flexion
            // medial, flexion lateral. under gives the matching sums of femoral and tibial cuts in
            // the same order.
            Func<float[]> now = () => new[] { gaps.ExtensionMedial, gaps.ExtensionLateral, gaps.FlexionMedial, gaps.FlexionLateral };
            Func<float[]> under = () => new[] { cuts.FemurRDDistalMedial + cuts.TibialRDMedial, cuts.FemurRDDistalLateral + cuts.TibialRDLateral,
                cuts.FemurRDPosteriorMedial + cuts.TibialRDMedial, cuts.FemurRDPosteriorLateral + cuts.TibialRDLateral };

            // A gap is the bone cut off less the components (9 mm each), and 3° of varus closes the medial side by 20 mm x tan 3°.
            float opening = 20f * Mathf.Tan(3f * Mathf.Deg2Rad);
            // Even indices are medial and lose the opening, odd indices are lateral and gain it.
            // Each gap is its cut sum less 18 mm, then shifted by that amount.
            float[] expected = under().Select((cut, i) => cut - 18f + (i % 2 == 0 ? -opening : opening)).ToArray();
            Assert.Equal(expected, now(), new FloatComparer());

            foreach (string control in new[] { "ButtonTopMoveUp", "ButtonBottomMoveDown", "ButtonTopMoveRight", "ButtonKeypadTopRotateLeft", "ButtonKeypadBottomRotateRight", "ButtonKeypadBottomRotateLeft" })
            {
                float[] gapsBefore = now(), cutsBefore = under();
                Run(s, "click " + control);
                float[] moved = under().Select((cut, i) => cut - cutsBefore[i]).ToArray();
                // Each control must change at least one cut sum by more than 0.1 mm, so no control
                // passes by changing nothing.
                Assert.Contains(moved, d => Mathf.Abs(d) > 0.1f);
                // Every gap must change by exactly its cut change, within the comparer's 0.01.
                Assert.Equal(moved, now().Select((gap, i) => gap - gapsBefore[i]), new FloatComparer());
            }

            // Bending the knee works the gaps out afresh from the cuts: they stay where the moves put them.
            float[] kept = now();
            Run(s, "click ButtonChangeView", "wait 3", "click ButtonChangeViewReverse", "wait 3");
            Assert.Equal(kept, now(), new FloatComparer());
        }

        [Fact]
        public void EndCard_FailsWhatLeavesItsStepsRanges_CapturedAndFinalApart()
        {
            Session s = StartTest();
            // Four forward moves open the flexion gaps but leave the captured flexion values as
            // they were.
            Run(s, "click CloseCard", "click ButtonTopMoveLeft", "click ButtonTopMoveLeft", "click ButtonTopMoveLeft", "click ButtonTopMoveLeft", "click Finish");
            Assert.Equal("Test step 1: FAIL", Text("CardTitle"));
            // The card lists captured and final gaps as separate lines with separate verdicts.
            Assert.Equal(new[] { "Captured extension 0mm / 2mm: PASS", "Captured flexion -3mm / -1mm: FAIL", "Extension 0mm / 2mm: PASS", "Flexion -1mm / 1mm: PASS", "Planned valgus 0°: PASS" },
                Text("CardText").Split('\n'));

            // Three degrees of tibial valgus are more than the second step's one degree of valgus.
            Run(s, "click CloseCard");
            // Six clicks give 3° here, which makes half a degree per click.
            for (int i = 0; i < 6; i++)
            {
                Run(s, "click ButtonKeypadBottomRotateRight");
            }
            Assert.Equal("3°", Text("PlanedVarus"));
            Run(s, "click Finish");
            Assert.Equal("Test step 2: FAIL", Text("CardTitle"));
            Assert.EndsWith("Planned valgus 3°: FAIL", Text("CardText"));

            // Past the last step the card scores against the last step's ranges.
            Run(s, "click Finish", "click Finish");
            Assert.StartsWith("Test step 3: ", Text("CardTitle"));
        }

        [Fact]
        public void Test_ResetWhileTheFlexionCounterRunsShowsTheExtendedKnee()
        {
            Session s = StartTest();
            // The second bend is cut short after 1.3 seconds, while its angle is still counting.
            Run(s, "click CloseCard", "click ButtonChangeView", "wait 3", "click Reset", "wait 0.2", "click ButtonChangeView", "wait 1.3");
            // The knee is bent and its angle still counts up when Reset straightens it: the older count stops.
            Run(s, "click Reset", "wait 4");
            Assert.Equal("0°", Text("LimbFlexion"));
        }

        [Fact]
        public void MeasurementsTable_EndingInANewLineIsRead()
        {
            // A Guid in the folder name keeps runs from sharing files.
            string folder = Path.Combine(Path.GetTempPath(), "ixrodor-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            string[] first = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Resources", "CustomMeasurements.csv"))[0].Split(',');
            // Writes only the table's first row, ending in a newline, which is the case under
            // test.
            File.WriteAllText(Path.Combine(folder, "CustomMeasurements.csv"), string.Join(",", first) + "\n");
            // Inserted at index 0 so that Init finds this file before the bundled one. The folder
            // is removed right after Init so that later reads use the bundled table again.
            Resources.Folders.Insert(0, folder);
            var m = new JointMeasurements { CustomStepId = int.Parse(first[0]) };
            m.Init();
            Resources.Folders.Remove(folder);
            m.SetCustomValuesForStepAndAction(true);
            // Column 1 of the row is expected to land in CustomTibialRDMedial.
            Assert.Equal(float.Parse(first[1]), m.CustomTibialRDMedial);
        }

        [Fact]
        public void DistanceHelpers_MeasureAlongTheNormal()
        {
            BaseOpUI ui = new GameObject("Ui").AddComponent<BaseOpUI>();
            // The private method is found by name and by the runtime types of the arguments, here
            // all Vector3, and invoked on ui.
            Func<string, object[], float> call = (name, args) => (float)typeof(BaseOpUI).GetMethod(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
                null, args.Select(a => a.GetType()).ToArray(), null).Invoke(ui, args);
            // The plane through (2, 1, 0) facing up: a point at height 3 stands 2 over it, a plane at height 5 stands 4 over it.
            Assert.Equal(2f, call("GetDistanceBetweenPlaneAndPoint", new object[] { new Vector3(2f, 1f, 0f), Vector3.up, new Vector3(1f, 3f, 2f) }), 4);
            Assert.Equal(4f, call("GetDistanceBetween2Planes", new object[] { new Vector3(2f, 1f, 0f), Vector3.up, new Vector3(0f, 5f, 3f), Vector3.up }), 4);
        }

        [Fact]
        public void TibialRotation_PositiveIsInternalByEveryCheck()
        {
            JointMeasurements m = new JointMeasurements();
            // A positive tibial rotation must read as internal in both the label and
            // IsValueExternal. Only a negative one counts as external.
            Assert.Equal("Internal", m.GetExternalInternal(3f, BoneType.Tibia));
            Assert.False(m.IsValueExternal(3f, BoneType.Tibia));
            Assert.True(m.IsValueExternal(-3f, BoneType.Tibia));
        }

        /// <summary>
        /// Compares floats within 0.01. GetHashCode returns 0 for every value, because values that
        /// are equal within the tolerance still need the same hash, which leaves the decision to
        /// Equals.
        /// </summary>
        class FloatComparer : System.Collections.Generic.IEqualityComparer<float>
        {
            public bool Equals(float a, float b) { return Mathf.Abs(a - b) < 0.01f; }
            public int GetHashCode(float value) { return 0; }
        }
    }
}
