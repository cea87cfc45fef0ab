/*
 * Drives the PKA trainer through a Session by issuing text commands ("click", "drag", "wait") and
 * reads the results back from UI text, RectTransform positions, image state, the gap graph and
 * logged analytics events. Each test reseeds UnityEngine.Random, clears the event list and builds
 * a new session before anything else, so seed and options decide the starting placement and angle
 * set. T, Any and R look objects up by name, and Gaps turns the graph into millimetres. Dispose
 * fails any test that left an entry in PlayerLoop.Errors.
 */
using System;
using System.Linq;
using IxroDor.Pka;
using IxroDor.Player;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace IxroDor.Tests
{
    // The PKA trainer driven as a user drives it. Random seed 3 starts the test on angle set 1 (0, 20, 45, 90, 110):
    // the tibial implant as placed, the femoral one 3 mm down and 2 degrees in extension.
    public class PkaTests : IDisposable
    {
        /// <summary>
        /// Replaced in every test by Start; a test that runs commands before calling Start has no
        /// session.
        /// </summary>
        Session session;

        /// <summary>
        /// The seed is set and the event list emptied before the Session is built, so whatever the
        /// session does while starting sees both.
        /// </summary>
        void Start(int seed, params string[] options)
        {
            UnityEngine.Random.InitState(seed);
            AnalyticsUnity.Events.Clear();
            session = new Session("pka", options);
        }

        void Run(params string[] commands)
        {
            foreach (string command in commands)
            {
                session.Run(command);
            }
        }

        /// <summary>
        /// Builds one "click" command per press, so Press("Up", 3) runs "click Up" three times in
        /// order.
        /// </summary>
        void Press(string button, int times)
        {
            Run(Enumerable.Repeat("click " + button, times).ToArray());
        }

        static string T(string name)
        {
            return Session.TextOf(name);
        }

        /// <summary>
        /// Searches every object, inactive ones included, so tests can assert that something is
        /// hidden; First throws when no object has the name.
        /// </summary>
        static GameObject Any(string name)
        {
            return PlayerLoop.AllObjects(true).First(g => g.name == name);
        }

        /// <summary>
        /// The cast throws if the named object has a plain Transform rather than a RectTransform.
        /// </summary>
        static RectTransform R(string name)
        {
            return (RectTransform)Any(name).transform;
        }

        // The gap in mm at every angle of the active set, as the score reads it.
        static float[] Gaps()
        {
            // Takes whichever GraphPoints is found first, so the session must have exactly the one
            // graph these tests read.
            var points = UnityEngine.Object.FindObjectOfType<GraphPoints>();
            // In-set slots 0 to 4 are mapped to angle indices and any -1 is dropped, so a
            // four-angle set yields four gaps and a five-angle set five.
            return Enumerable.Range(0, 5).Select(points.GetAngleIndexFromInSetIndex).Where(i => i != -1).Select(i => points.GetDistance(i) * GraphHelper.BarScaleMM).ToArray();
        }

        /// <summary>
        /// xUnit builds a new instance for each test and disposes it afterwards, so this check runs
        /// once after every test.
        /// </summary>
        public void Dispose()
        {
            Assert.Empty(PlayerLoop.Errors);
        }

        [Fact]
        public void Rotate_TurnsTheImplantAboutThePivotMarker_AndUpdatesTheSlopeOrFlexion()
        {
            Start(3);
            Assert.Equal("Posterior\nSlope", T("Slope Title"));
            // The slope starts at 5.0°, and one Rotate Left adds a degree to give 6.0°.
            Run("click Rotate Left");
            Assert.Equal("6.0°", T("Slope Angle"));
            // After the marker is dragged off centre, two Rotate Right presses take 6.0° down to
            // 4.0°. Turning about that off-centre pivot also lifts the implant's centre by about
            // 3.5 units.
            Run("drag TibiaMarker 1060 400", "click Rotate Right", "click Rotate Right");
            Assert.Equal("4.0°", T("Slope Angle"));
            Assert.Equal(3.5f, R("Tibia Implant").anchoredPosition.y, 1);

            Run("click Switch", "wait 1");
            Assert.Equal("Extension", T("Slope Title"));
            Assert.Equal("2.0°", T("Slope Angle"));
            // On the femur each Rotate Right takes a degree off extension: 2 → 1 → 0 → 1, where
            // the title changes from Extension to Flexion.
            Press("Rotate Right", 3);
            Assert.Equal("Flexion", T("Slope Title"));
            Assert.Equal("1.0°", T("Slope Angle"));
        }

        [Fact]
        public void Translate_MovesImplantAndMarker_AndIsRefusedPastTheBorders()
        {
            Start(3);
            // Up moves 5 units a press, so six presses reach the 30 border and the seventh is
            // refused. The marker moves with the implant.
            Press("Up", 7);
            Assert.Equal(new Vector2(0, 30), R("Tibia Implant").anchoredPosition);
            Assert.Equal(new Vector2(0, 30), R("TibiaMarker").anchoredPosition);
            Assert.Equal("6.0 mm", T("ProudText"));
            // Undo lands on 25 rather than 30, which shows that the refused seventh press left
            // nothing to undo.
            Run("click Undo");
            Assert.Equal(25f, R("Tibia Implant").anchoredPosition.y);
            // From (0, 25): Left stops at -30 after six presses, Down at -30 after eleven and
            // Right at 30 after twelve. The extra presses test that each border holds.
            Press("Left", 7);
            Press("Down", 13);
            Press("Right", 13);
            Assert.Equal(new Vector2(30, -30), R("Tibia Implant").anchoredPosition);
        }

        [Fact]
        public void Switch_LocksTheButtons_SlidesAndFadesTheBones_ThenUnlocksAndChangesTheSprite()
        {
            Start(3);
            Image femurImplant = Any("Femur Implant").GetComponent<Image>();
            Run("click Switch");
            // While the switch animation runs, the controls are locked and a click throws.
            Assert.Throws<InvalidOperationException>(() => session.Run("click Up"));
            Assert.InRange(R("Femur").anchoredPosition.y, 1f, 599f);
            Assert.InRange(femurImplant.color.a, 0.01f, 0.99f);

            Run("wait 1");
            Assert.False(Any("Tibia").activeSelf);
            Assert.Equal(0f, R("Femur").anchoredPosition.y, 0);
            Assert.True(femurImplant.color.a > 0.99f);
            Assert.True(Any("Tibia Implant").GetComponent<Image>().color.a < 0.01f);
            Assert.Equal("Switch Femur", Any("Switch").GetComponent<Image>().sprite.name);
            // At the end of the switch, the proud reading is the femur's, 2.6 mm with seed 3.
            Assert.Equal("2.6 mm", T("ProudText"));

            Run("click Switch", "wait 1");
            Assert.True(Any("Tibia").activeSelf);
            Assert.Equal("Switch Tibia", Any("Switch").GetComponent<Image>().sprite.name);
            Assert.Equal("Posterior\nSlope", T("Slope Title"));
            Assert.Equal("0.0 mm", T("ProudText"));
        }

        [Fact]
        public void Proudness_MovesTheImplantAlongItsAxis_AndUpdatesProudAndTipDistance()
        {
            // Seed 0 with --learn starts with the implant flush, so both readings are 0.0 mm.
            Start(0, "--learn");
            Assert.Equal("0.0 mm", T("ProudText"));
            Assert.Equal("0.0 mm", T("MaxTipDistanceText"));
            // Each proud press moves 0.1 mm along the implant axis. Three up gives 0.3, and five
            // down from there gives -0.2, whose tip distance reads as its magnitude, 0.2.
            Press("Proud Up", 3);
            Assert.Equal("0.3 mm", T("ProudText"));
            Assert.Equal("0.3 mm", T("MaxTipDistanceText"));
            Press("Proud Down", 5);
            Assert.Equal("-0.2 mm", T("ProudText"));
            Assert.Equal("0.2 mm", T("MaxTipDistanceText"));
            // Moving along the axis leaves the slope at its starting 5.0°.
            Assert.Equal("5.0°", T("Slope Angle"));
        }

        [Fact]
        public void UndoRecenterAndDrag_RestorePlacement_AndKeepThePivotWithinItsLimits()
        {
            Start(3);
            // Undo takes back only the last action, so the slope returns while the earlier Up
            // still holds the implant at 5.
            Run("click Up", "click Rotate Left", "click Undo");
            Assert.Equal("5.0°", T("Slope Angle"));
            Assert.Equal(5f, R("Tibia Implant").anchoredPosition.y);
            // The second Undo removes the Up. The third finds nothing left, and the implant stays
            // at 0 with no error.
            Run("click Undo", "click Undo");
            Assert.Equal(0f, R("Tibia Implant").anchoredPosition.y);

            // A drag inside the limits puts the marker exactly under the pointer. The z of 10 is
            // its depth from the camera.
            Run("drag TibiaMarker 1060 300");
            Assert.Equal(new Vector3(1060, 300, 10), Camera.main.WorldToScreenPoint(R("TibiaMarker").position), new Tolerance());
            // Drags beyond the limits stop the marker at the world positions asserted here, not at
            // the pointer.
            Run("drag TibiaMarker 1060 900");
            Assert.Equal(new Vector3(0.926f, 0f, 0f), R("TibiaMarker").position, new Tolerance());
            Run("drag TibiaMarker 100 300");
            Assert.Equal(new Vector3(-1.741f, -2.222f, 0f), R("TibiaMarker").position, new Tolerance());

            Run("click Recenter");
            Assert.Equal(R("Tibia Pivot").position, R("TibiaMarker").position, new Tolerance());
        }

        [Fact]
        public void Tray_OpensAndCloses_AndTheMarkerReadsTheGapAtEachAngleOfTheSet()
        {
            Start(3);
            // The tray needs half a second to open, so the wait comes before its position is read.
            Run("click Tray Button", "wait 0.5");
            Assert.Equal(200f, R("Tray").anchoredPosition.y);
            Assert.Equal("0°", T("FlexionText"));
            Assert.Equal("Tight", T("LooseTightText"));
            Assert.Equal("-2.5 mm at 0°", T("LooseText"));
            Assert.Equal("0°", T("Bar 0/Label"));
            // A negative gap draws its bar downward: its centre sits at minus half its height,
            // -31.1 = -62.2 / 2. The positive gap at 110° puts Bar 4 above the line.
            Assert.Equal(-31.1f, R("Bar 0").anchoredPosition.y, 1);
            Assert.Equal(62.2f, R("Bar 0").sizeDelta.y, 1);
            Assert.True(R("Bar 4").anchoredPosition.y > 0);
            // Five presses from 0° stop on 110°, the set's fifth and last angle, rather than
            // wrapping.
            Press("Flexion Next", 5);
            Assert.Equal("110°", T("FlexionText"));
            Assert.Equal("Loose", T("LooseTightText"));
            Assert.Equal("2.1 mm at 110°", T("LooseText"));
            // Down moves the tibia, then one Previous steps back from 110° to 90°.
            Run("click Down", "click Flexion Previous");
            Assert.Equal("2.1 mm at 90°", T("LooseText"));
            // From 90° three presses reach 0°, and the other two hold there.
            Press("Flexion Previous", 5);
            Assert.Equal("0°", T("FlexionText"));
            Run("click Tray Button", "wait 0.5");
            Assert.Equal(-26f, R("Tray").anchoredPosition.y);
        }

        [Fact]
        public void LearnSlides_StepThroughPopupsAndLeaveFromTheFirst()
        {
            Start(0, "--learn");
            Assert.StartsWith("Welcome", T("Slide Text"));
            Run("click Slide Next");
            Assert.StartsWith("The tibial implant goes first", T("Slide Text"));
            Run("click Slide Learn More");
            Assert.StartsWith("The tibial implant sits", T("Popup 2"));
            Run("click Popups Close", "click Scrollable");
            Assert.StartsWith("Guidelines", T("Scrollable Popup"));
            Run("click Scrollable Close", "click Slide Close");
            Assert.False(Any("Slide Message").activeSelf);
            // Slide Previous after closing the message shows the message again on the previous
            // slide.
            Run("click Slide Previous");
            Assert.StartsWith("Welcome", T("Slide Text"));
            // Previous on the first slide leaves for the launcher and logs EndLearnPhase, the only
            // event in this run.
            Run("click Slide Previous");
            Assert.Equal("Launcher", session.Scene);
            Assert.Equal(new[] { "EndLearnPhase" }, AnalyticsUnity.Events);
        }

        [Fact]
        public void InteractiveTutorial_RunsItsStepsWithClonedButtons_ToTheCompletionPanel()
        {
            Start(0, "--learn");
            // Three Slide Next presses reach the first interactive step. The tutorial works
            // through "(Clone)" copies of the buttons.
            Press("Slide Next", 3);
            Assert.StartsWith("Try the controls on the tibial", T("Step Text"));
            Assert.Equal("120°", T("FlexionText"));
            Run("click Step Close");
            // After three clicks on the cloned Up, the indicator moves to the Switch button.
            Press("Up(Clone)", 3);
            Assert.Equal(R("Switch").position, R("Circle Indicator").position);
            Run("click Switch(Clone)", "wait 1");
            Assert.StartsWith("This is the femur", T("Step Text"));
            // Once its step is passed, the cloned Up is destroyed. The real Rotate Left still
            // works on the femur.
            Assert.Null(GameObject.Find("Up(Clone)"));
            Run("click Rotate Left");
            Assert.Equal("1.0°", T("Slope Angle"));

            Run("click Step Next", "click Step Previous");
            Assert.StartsWith("This is the femur", T("Step Text"));
            Run("click Step Next");
            Assert.Equal("Switch back to the tibia.", T("Step Text"));
            Run("click Step Close");
            // Clones are parented under "Cloned Buttons", which Session.Find reaches.
            Assert.Equal("Cloned Buttons", Session.Find("Switch(Clone)").transform.parent.name);
            Assert.True(Any("Circle Indicator").activeSelf);
            Run("click Switch(Clone)", "wait 1");
            // The thumbs-up shows right after the switch. The next step's text appears one second
            // later.
            Assert.True(Any("Thumbs Up").activeSelf);
            Run("wait 1");
            Assert.Equal("Open the tray below the workspace.", T("Step Text"));
            // Info reopens the current step's text without advancing it.
            Run("click Step Close", "click Info");
            Assert.Equal("Open the tray below the workspace.", T("Step Text"));

            // Eleven Step Next presses skip ahead through the steps to one where the flexion
            // marker starts at 0°.
            Press("Step Next", 11);
            Assert.Equal("0°", T("FlexionText"));
            // The cloned Previous button is removed once clicked, and the indicator then points at
            // Next.
            Run("click Step Close", "click Flexion Previous(Clone)");
            Assert.Null(GameObject.Find("Flexion Previous(Clone)"));
            Assert.Equal(R("Flexion Next").position, R("Circle Indicator").position);
            Run("click Flexion Next(Clone)");
            Assert.StartsWith("Raise the femoral", T("Step Text"));
            // The completion panel needs 1.2 s after the last step closes.
            Run("click Step Next", "click Continue", "click Step Close", "wait 1.2");
            Assert.True(Any("Learn Complete").activeSelf);

            // Start Test changes scene to Pka and turns on test mode in the app singleton.
            Run("click Start Test");
            Assert.Equal("Pka", session.Scene);
            Assert.True(Any("Test Mode").activeSelf);
            Assert.True(AppSingleton.Instance.PkaTestMode);
        }

        [Fact]
        public void TestMode_ScoresEveryRow_CountsHints_AndShowsTheResult()
        {
            // With --test, an intro panel covers the scene until Intro Close.
            Start(3, "--test");
            Assert.StartsWith("Test:", T("Intro"));
            // Done with nothing moved scores seed 3's own placement. Each row title comes from
            // angle set 1.
            Run("click Intro Close", "click Done");
            Assert.Equal(new[] { "0 º", "20 º", "45 º", "90 º", "110 º" }, Enumerable.Range(0, 5).Select(i => T("Row " + i + "/Title")));
            Assert.Equal("Plan was not in accordance with recommended guidelines.", T("Score Title"));
            Assert.Equal("-2.5 mm", T("Row 0/Value"));
            Assert.False(Any("Row 0").transform.Find("Tick").gameObject.activeSelf);
            Run("click Score Continue");
            // A failing plan scores 0%.
            Assert.Equal("You scored 0% on Phase 6", T("Results Detail"));

            // Hints are requested four times. Only the first hint's text is checked.
            Press("Hint", 4);
            Assert.StartsWith("Hint: read the gap", T("Hint 1"));
            Run("click Switch", "wait 1");
            Press("Up", 3);
            Press("Rotate Right", 2);
            // Three Up presses and two Rotate Right on the femur give a plan that passes. Rows 0
            // to 8 tick, and row 9 shows 3.
            Run("click Done");
            Assert.Equal("Plan was in accordance with recommended guidelines.", T("Score Title"));
            Assert.All(Enumerable.Range(0, 9), i => Assert.True(Any("Row " + i).transform.Find("Tick").gameObject.activeSelf));
            Assert.Equal("3", T("Row 9/Value"));
            Run("click Score Continue");
            Assert.Equal("Congratulations!", T("Results Title"));
            Assert.Equal("You scored 85% on Phase 6", T("Results Detail"));
            Run("click Results Close");
            Assert.Equal("Launcher", session.Scene);
            // One event is logged per scored result, 0 then 85, and a third, EndTestPhase 0 False,
            // when the results are closed.
            Assert.Equal(new[] { "EndTestPhase 0 True", "EndTestPhase 85 True", "EndTestPhase 0 False" }, AnalyticsUnity.Events);
        }

        [Fact]
        public void Gap_FollowsBothImplants_TibiaShiftsEveryAngle_FemurShiftsExtensionAboveFlexion()
        {
            Start(3);
            float[] start = Gaps();
            // Moving the tibia down opens every gap by 1 mm.
            Run("click Down");
            Assert.All(Gaps().Zip(start, (now, before) => now - before), d => Assert.InRange(d, 0.99f, 1.01f));

            // Undo after switching to the femur leaves the tibia at -5, where Down put it.
            Run("click Switch", "wait 1", "click Undo");
            Assert.Equal(-5f, R("Tibia Implant").anchoredPosition.y);
            float[] tibiaMoved = Gaps();
            // Three degrees of rotation about the femur's starting pivot leave all gaps within
            // 0.01 mm.
            Press("Rotate Left", 3);
            Assert.Equal(tibiaMoved, Gaps(), new FloatTolerance());
            // Raising the femur opens the 0° gap by 1 mm. The 90° gap changes by between -0.2 and
            // 0 mm.
            Run("click Up");
            Assert.InRange(Gaps()[0] - tibiaMoved[0], 0.99f, 1.01f);
            Assert.InRange(Gaps()[3] - tibiaMoved[3], -0.2f, 0f);
            float[] femurMoved = Gaps();
            // Rotating after the pivot marker is dragged off its start does change the gaps.
            Run("drag FemurMarker 1060 500", "click Rotate Left");
            Assert.NotEqual(femurMoved, Gaps(), new FloatTolerance());
        }

        [Fact]
        public void FourAngleSet_HidesTheFifthScoreRow_AndTheMarkerStopsAtItsLastAngle()
        {
            // Seed 0 without --learn starts on the four-angle set 10°, 30°, 60°, 90°.
            Start(0);
            Run("click Intro Close", "click Tray Button", "wait 0.5");
            // Three presses reach 90°, the last angle, and the other two hold there.
            Press("Flexion Next", 5);
            Assert.Equal("90°", T("FlexionText"));
            Run("click Done");
            Assert.Equal(new[] { "10 º", "30 º", "60 º", "90 º" }, Enumerable.Range(0, 4).Select(i => T("Row " + i + "/Title")));
            Assert.False(Any("Row 4").activeSelf);

            var graphHelper = UnityEngine.Object.FindObjectOfType<GraphHelper>();
            // Changing the set in code: one Next from the current slot gives 120° in set 0 and 90°
            // in set 2.
            graphHelper.SetAngleSet(0);
            Run("click Flexion Next");
            Assert.Equal("120°", T("FlexionText"));
            graphHelper.SetAngleSet(2);
            Run("click Flexion Next");
            Assert.Equal("90°", T("FlexionText"));
        }

        [Fact]
        public void TestMode_FemurFlexionPastTenDegrees_PassesUpToTwelve()
        {
            Start(3, "--test");
            Run("click Intro Close", "click Switch", "wait 1");
            // Thirteen presses take 2° of extension through zero to 11° of flexion, which the row
            // ticks as passing.
            Press("Rotate Right", 13);
            Run("click Done");
            Assert.Equal("Flexion :", T("Row 6/Title"));
            Assert.Equal("11.0 °", T("Row 6/Value"));
            Assert.True(Any("Row 6").transform.Find("Tick").gameObject.activeSelf);
        }

        [Fact]
        public void StepPrevious_OnTheFirstStep_ReturnsToSlide3()
        {
            Start(0, "--learn");
            Press("Slide Next", 3);
            // Previous on the first step goes back to the last slide, and Next returns to that
            // step.
            Run("click Step Previous");
            Assert.StartsWith("The graph in the tray", T("Slide Text"));
            Run("click Slide Next");
            Assert.StartsWith("Try the controls on the tibial", T("Step Text"));
        }

        class FloatTolerance : System.Collections.Generic.IEqualityComparer<float[]>
        {
            public bool Equals(float[] a, float[] b)
            {
                // Pairs are compared within 0.01. Zip stops at the shorter array.
                return a.Zip(b, (x, y) => Math.Abs(x - y)).All(d => d < 0.01f);
            }

            public int GetHashCode(float[] v)
            {
                // Every array gives the same hash, so Equals alone decides.
                return 0;
            }
        }

        class Tolerance : System.Collections.Generic.IEqualityComparer<Vector3>
        {
            public bool Equals(Vector3 a, Vector3 b)
            {
                // Two vectors match if they are less than 0.01 apart.
                return Vector3.Distance(a, b) < 0.01f;
            }

            public int GetHashCode(Vector3 v)
            {
                // Constant hash, so Equals alone decides.
                return 0;
            }
        }
    }
}
