/*
 * Covers boot and navigation in sessions built from a screen size and dpi. It checks which scene
 * and device mode load, the splash, mode select and exits, tablet rotation, the launcher, each
 * mode's setup, anchors, implant sizes and resection depths. The internal static helpers here are
 * also what the login tests import. Assertions read object names, UIStateManager states, TMP texts
 * and Session.TextOf.
 */
using System.IO;
using System.Linq;
using IxroDor.Player;
using IxroDor.Zalrofen;
using UIFramework;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace IxroDor.Tests
{
    // Zalrofen driven through its scenes as a user does: boot, splash, mode select, the four modes, anchors, sizes.
    public class ZalrofenTests
    {
        internal static Session Start(float width, float height, float dpi, params string[] more)
        {
            // Width, height and dpi come first on the command line, followed by any extra
            // arguments such as --prefs, --signin or --mode.
            return new Session("zalrofen", new[] { "--width", width.ToString(), "--height", height.ToString(), "--dpi", dpi.ToString() }.Concat(more).ToArray());
        }

        internal static Session Phone(params string[] more)
        {
            return Start(1080, 1920, 440, more);
        }

        internal static void Run(Session s, params string[] commands)
        {
            foreach (string command in commands)
            {
                s.Run(command);
                // Errors are asserted after each command, so the first command that logs one fails
                // the test.
                Assert.Empty(PlayerLoop.Errors);
            }
        }

        internal static GameObject Any(string name)
        {
            return PlayerLoop.AllObjects(true).First(g => g.name == name);
        }

        internal static string State(string name)
        {
            return Any(name).GetComponent<UIStateManager>().ActiveState;
        }

        internal static string Text(string name)
        {
            // Reads the TMP_Text component directly, so the named object must carry one.
            return Any(name).GetComponent<TMPro.TMP_Text>().text;
        }

        internal static bool Shown(string name)
        {
            // activeInHierarchy, so an object under an inactive parent counts as hidden even when
            // it is active itself.
            return Any(name).activeInHierarchy;
        }

        [Theory]
        [InlineData(1080, 1920, 440, "MainScene", DeviceModeId.Phone, 1920)]
        [InlineData(1080, 2400, 440, "S8Scene", DeviceModeId.Phone, 2701)]
        [InlineData(1080, 2400, 160, "S8Scene", DeviceModeId.Phone, 2701)]
        [InlineData(1536, 2048, 264, "TestIpadVersion", DeviceModeId.Tablet, 2048)]
        public void Boot_LoadsTheScreensSceneAndDeviceMode(int width, int height, int dpi, string scene, DeviceModeId device, float canvasHeight)
        {
            Session s = Start(width, height, dpi);

            // The scene follows the screen size and not the dpi: 1080 by 2400 loads S8Scene at
            // both 440 and 160 dpi.
            Assert.Equal(scene, s.Scene);
            Assert.Equal(device, DeviceScreenManager.DeviceMode);
            Assert.Contains("Tap to start", Session.TextOf("SplashText"));
            Assert.Equal(canvasHeight, Any("MainCanvas").GetComponent<CanvasScaler>().referenceResolution.y);
            Assert.Equal(canvasHeight, Any("ScreensCanvas").GetComponent<CanvasScaler>().referenceResolution.y);
            // SelectMode's Hiding margin is the screen width in canvas units plus 2. On the phone
            // that is 1920/1920*1080+2 = 1082, on the tall phone 2701/2400*1080+2 ≈ 1217.45, and
            // on the tablet 1538. The comparison is to 2 decimal places.
            float padding = canvasHeight / height * width + 2;
            Assert.Equal(-padding, Any("SelectMode").GetComponent<UITransformation>().GetState("Hiding").MarginLeft.Value, 2);
        }

        [Fact]
        public void Splash_TapShowsTheModeSelect_ExitComesBackToIt()
        {
            Session s = Phone();
            Run(s, "click Splash");
            Assert.False(Shown("Splash"));
            Assert.Equal("Visible", State("SelectMode"));

            var log = new StringWriter();
            // Redirects Debug.Output to capture what the video button logs.
            Debug.Output = log;
            Run(s, "click OverviewVideo");
            Assert.Contains("test.mp4", log.ToString());

            Run(s, "click EnhancedPlanningTutorial", "wait 1");
            Assert.Equal("Hiding", State("SelectMode"));
            Assert.Equal("ScaleUp", State("Simulation"));
            // Exit from a mode lands on the mode select, not the splash. Only BackToSplash returns
            // to the splash.
            Run(s, "click Exit", "wait 1");
            Assert.Equal("ScaleDown", State("Simulation"));
            Assert.False(Shown("Splash"));
            Assert.Equal("Visible", State("SelectMode"));

            Run(s, "click BackToSplash", "wait 1");
            Assert.True(Shown("Splash"));
            Assert.Equal("ScaleDown", State("SelectMode"));
        }

        [Fact]
        public void Tablet_TurnsToLandscapeForAModeAndBackToPortraitForTheSelect()
        {
            Session s = Start(1536, 2048, 264);
            Run(s, "click Splash", "click DynamicJointBalancingTutorial", "wait 1");
            // Entering a mode swaps the tablet's width and height into landscape, and Exit swaps
            // them back.
            Assert.Equal(new[] { 2048, 1536 }, new[] { Screen.width, Screen.height });
            Assert.Equal("Hiding", State("RotateDevice"));
            Assert.Equal("'Dynamic joint balancing' - Tutorial", Session.TextOf("Title"));

            Run(s, "click Exit", "wait 1");
            Assert.Equal(new[] { 1536, 2048 }, new[] { Screen.width, Screen.height });
            Assert.Equal("Visible", State("SelectMode"));
            Assert.False(Shown("Splash"));
        }

        [Fact]
        public void EndScreen_TakeTheTestSwitchesFromTheTutorialToItsTest()
        {
            Session s = Phone();
            Run(s, "click Splash", "click DynamicJointBalancingTutorial", "wait 2");
            ZalrofenIntraOpTests.WalkTutorial(s);
            Assert.Equal("Visible", State("EndScreen"));

            // TakeTheTest switches ActiveMode to the intra-op test and starts its tutorial pages
            // at 1.
            Run(s, "click TakeTheTest", "wait 2");
            Assert.Equal("Hidden", State("EndScreen"));
            Assert.Equal("'Dynamic joint balancing' - Test", Session.TextOf("Title"));
            Assert.Equal(OperationMode.IntraOpTestMode, Any("AppStartup").GetComponent<AppStartup>().ActiveMode);
            Assert.Equal("1", State("TestModeTutorialPages"));
        }

        [Fact]
        public void Launcher_StartsTheModeAndTakesTheUserBackWhenLeft()
        {
            // With --mode the app skips the splash and opens that mode directly. Leaving it loads
            // the Launcher scene instead of the mode select.
            Session s = Phone("--mode", "2");
            Run(s, "wait 1");
            Assert.Equal("MainScene", s.Scene);
            Assert.Equal("'Enhanced planning' - Test", Session.TextOf("Title"));
            Assert.False(Shown("Splash"));

            Run(s, "click Exit", "wait 1");
            Assert.Equal("Launcher", s.Scene);
            Assert.Equal("Launcher", Session.TextOf("Launcher"));
        }

        [Theory]
        [InlineData("EnhancedPlanningTutorial", "'Enhanced planning' - Tutorial", "PreOpUI", "Enhanced planning: the coronal view", "NextStep", "Normal")]
        [InlineData("EnhancedPlanningTest", "'Enhanced planning' - Test", "PreOpUI", "In this mode you can adjust", "NextStep", "Hidden")]
        [InlineData("DynamicJointBalancingTutorial", "'Dynamic joint balancing' - Tutorial", "IntraOpUI", "Dynamic joint balancing: the knee", "ButtonNext", "Normal")]
        [InlineData("DynamicJointBalancingTest", "'Dynamic joint balancing' - Test", "IntraOpUI", "In this mode you can adjust", "Finish", "Hidden")]
        public void ModeButton_SetsUpItsMode(string button, string title, string screen, string text, string control, string state)
        {
            Session s = Phone();
            Run(s, "click Splash", "click " + button, "wait 2");

            Assert.Equal(title, Session.TextOf("Title"));
            Assert.True(Shown(screen));
            Assert.False(Shown(screen == "PreOpUI" ? "IntraOpUI" : "PreOpUI"));
            Assert.StartsWith(text, Text("Instruction"));
            // Tutorials open with their next control Normal and tests with it Hidden.
            Assert.Equal(state, State(control));
        }

        [Fact]
        public void AnchorDraggedOntoTheTarget_CompletesTheStepAndMovesThePivot()
        {
            Session s = Phone();
            Run(s, "click Splash", "click EnhancedPlanningTutorial", "wait 1", "click NextStep", "wait 1", "click ButtonFemurSizePlus", "click NextStep", "wait 1");
            Assert.Equal("On", State("TargetState"));

            // A drop away from the target leaves the step unfinished.
            Run(s, "drag AnchorFemurCoronal 300 300");
            Assert.Equal("Disabled", State("NextStep"));

            Run(s, "drag AnchorFemurCoronal AnchorTarget");
            Assert.Equal("Normal", State("NextStep"));
            PreOpStepManager manager = Any("PreOpStepManager").GetComponent<PreOpStepManager>();
            Vector3 pivot = manager.GetAnchorsForFemur()[0].transform.position;
            Vector3 target = manager.ModelDataRef.RecursiveFindNames(new[] { "femur_anchor_target_geo" }, manager.ModelDataRef.RootViews[0])[0].transform.position;
            // Only x and y of the pivot are compared with the target, to 2 decimal places.
            Assert.Equal(target.x, pivot.x, 2);
            Assert.Equal(target.y, pivot.y, 2);
        }

        [Fact]
        public void ImplantSize_ChangesTextAndVariantWithinOneToEightAndOneOfTheOtherBone()
        {
            Session s = Phone();
            Run(s, "click Splash", "click EnhancedPlanningTutorial", "wait 1", "click NextStep", "wait 1");
            Assert.Equal("Disabled", State("NextStep"));
            // One plus takes the femur from 4 to 5 and finishes the size step.
            Run(s, "click ButtonFemurSizePlus");
            Assert.Equal("5", Session.TextOf("FemurImplantSize"));
            Assert.Equal("Normal", State("NextStep"));
            PrepareImportedModel model = Any("PreOpStepManager").GetComponent<PreOpStepManager>().ModelDataRef;
            // Every femur implant must show exactly one of its Size1 to Size8 children, Size5.
            Assert.All(model.MoveImplantFemur, implant => Assert.Equal(new[] { 5 }, Enumerable.Range(1, 8).Where(i => implant.transform.Find("Size" + i).gameObject.activeSelf)));

            Run(s, "click Exit", "wait 1", "click EnhancedPlanningTest", "wait 1", "click ButtonFemurSizePlus", "click ButtonFemurSizePlus");
            Assert.Equal("5", Session.TextOf("FemurImplantSize"));
            Run(s, "click ButtonTibiaSizeMinus");
            Assert.Equal("4", Session.TextOf("TibiaImplantSize"));
            // Starting from femur 5 and tibia 4, the presses run femur 4, 3, tibia 3, femur 2,
            // tibia 2, femur 1, tibia 1. The last femur press at 1 leaves it at 1.
            foreach (string press in new[] { "Femur", "Femur", "Tibia", "Femur", "Tibia", "Femur", "Tibia", "Femur" })
            {
                Run(s, "click Button" + press + "SizeMinus");
            }
            Assert.Equal("1", Session.TextOf("FemurImplantSize"));
            Assert.Equal("1", Session.TextOf("TibiaImplantSize"));
            // The model's active implant indices must match the size texts.
            Assert.Equal(1, model.GetActiveFemurImplantIndex());
            Assert.Equal(1, model.GetActiveTibiaImplantIndex());
        }

        [Fact]
        public void KneeModel_ResectionDepthsFollowTheImplant()
        {
            Session s = Phone();
            Run(s, "click Splash", "click DynamicJointBalancingTest", "wait 2");
            // In the balancing test the depth reads in whole millimetres. Two top moves up add
            // one, from 11 to 12mm.
            Assert.Equal("11mm", Text("LeftMidTop"));
            Assert.False(Shown("NotchingOverhangErrorUI"));

            Run(s, "click ButtonTopMoveUp", "click ButtonTopMoveUp");
            Assert.Equal("12mm", Text("LeftMidTop"));
        }
    }
}
