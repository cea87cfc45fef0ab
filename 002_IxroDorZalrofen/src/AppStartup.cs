/*
 * Runs the app's top-level screen flow: a splash screen, a mode-selection screen and four
 * operation modes, each driven by its own step manager. Button handlers and splash callbacks start
 * coroutines that, on tablets, cover the screen with a rotate-device overlay, request an
 * orientation and wait for the screen size to change before calling ActivateOperationMode.
 * ActivateOperationMode picks the step manager and title, switches between the pre-op and intra-op
 * object sets, and resets anchors, scroll content and the view. Two private fields record what
 * should happen once the splash is fully visible, and
 * OnSplashScreenIsNowCompletelyVisibleTransition reads and clears them. When AppSingleton.Instance
 * exists, the mode comes from it, and returning to the splash unloads instead.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UIFramework;
using UnityEngine.Networking;
using IxroDor.Core;

namespace IxroDor.Zalrofen
{
    /// <summary>
    /// The numeric values matter because DelayedStart casts an integer from AppSingleton into this
    /// enum, and they do not match the StepManagerPerMode indices used in ActivateOperationMode.
    /// </summary>
    public enum OperationMode
    {
        InterOp = 0,
        PreOp = 1,
        PreOpTestMode = 2,
        IntraOpTestMode = 3
    }

    public class AppStartup : MonoBehaviour
    {
        [Header("Splash Video")]
        public GameObject SplashScreen;
        public GameObject SplashScreenStateManager;

        [Header("Preop Intraop Sets")]
        public GameObject[] PreOpObjects;
        public GameObject[] IntraOpObjects;

        [Header("Simulation Reference")]
        public MakoSimulationManager SimulationRef;
        public WorldViewScroller ViewScroller;

        [Header("Select Mode Screen")]
        public GameObject SelectModeScreen;


        [Header("Step Management")]
        public StepManagerUI StepManagerUIRef;

        [Header("Anchors")]
        public AnchorDragger AnchorManagementRef;
        public ScreenScaleInEffect ScreenEffectRef;

        [Header("Screen UI size swap configration")]
        public GameObject[] ScreenWidthSizeUIToAdjust;

        [Header("Canvas Scaler ref")]
        public CanvasScaler ScalerRef;
        /// <summary>
        /// Indexed by ActivateOperationMode as 0 PreOp, 1 InterOp, 2 PreOpTestMode and 3
        /// IntraOpTestMode, so it needs at least four entries in that order.
        /// </summary>
        public BaseStepManager[] StepManagerPerMode;

        public PreopTestCardUI PreopTestCardUIRef;
        public IntraopTestCardUI IntraopTestCardUIRef;

        public OperationMode ActiveMode;

        public RectTransform[] AllScrollContentRectInTheApp;

        [Header("Login mode")]
        public GameObject LoginRegisterRootUI;


        public DeviceScreenManager DeviceOrientationManagerRef;

        /// <summary>
        /// Set by HideCurrentModeAndShowNewMode. When it is non-null, the splash-completed callback
        /// re-enters this mode and then clears it.
        /// </summary>
        private OperationMode? ActivateModeOnSplashCompleted;
        /// <summary>
        /// Set by HideCurrentModeAndShowSelect. It is checked before ActivateModeOnSplashCompleted
        /// in the splash-completed callback, so it wins when both are set.
        /// </summary>
        private bool ActivateSelectOnSplashCompleted;

        /// <summary>
        /// Only y is zeroed and x is kept, which scrolls every listed content rect back to its top.
        /// </summary>
        public void ResetScrollContent()
        {
            for (int i = 0; i < AllScrollContentRectInTheApp.Length; i++)
            {
                Vector2 pos = AllScrollContentRectInTheApp[i].anchoredPosition;
                pos.y = 0;
                AllScrollContentRectInTheApp[i].anchoredPosition = pos;
            }
        }

        private void Awake()
        {
            BaseOpUI.GetRoundedToNearestInteger(-0.2f);
            BaseOpUI.GetRoundedToNearestInteger(-0.9f);
            BaseOpUI.GetRoundedToNearestInteger(-1.2f);

            // The screen width expressed in canvas reference units, plus 2. For a reference height
            // of 1920 on a 1080x2160 screen: 1920/2160*1080 = 960, plus 2 = 962. The division is
            // floating point because referenceResolution.y is a float.
            float extraPadding = ((ScalerRef.referenceResolution.y / Screen.height) * Screen.width) + 2;

            // Both the "Hiding" and "Hidden" states get margins of -extraPadding and
            // +extraPadding, so these elements' off-screen offsets follow the actual device width
            // instead of a fixed value.
            for (int i = 0; i < ScreenWidthSizeUIToAdjust.Length; i++)
            {
                UITransformationState startPos = ScreenWidthSizeUIToAdjust[i].GetComponent<UITransformation>().GetState("Hiding");
                startPos.MarginLeft.Value = -extraPadding;
                startPos.MarginRight.Value = extraPadding;

                UITransformationState endPos = ScreenWidthSizeUIToAdjust[i].GetComponent<UITransformation>().GetState("Hidden");
                endPos.MarginLeft.Value = -extraPadding;
                endPos.MarginRight.Value = extraPadding;
            }

            // The select-mode screen starts in its ScaleDown state before the splash or any mode
            // is shown.
            SelectModeScreen.GetComponent<UIStateManager>().SetActiveStateIfNotActive("ScaleDown", true);
        }



        /// <summary>
        /// With an AppSingleton the mode is chosen outside this scene, so DelayedStart runs after
        /// 0.3 seconds and the splash is not enabled. Otherwise the splash is shown and waits for
        /// input.
        /// </summary>
        void Start()
        {
            if (AppSingleton.Instance != null)
            {
                //wait for tight connection 
                Invoke(nameof(DelayedStart), 0.3f);
            }
            else
            {
                SplashScreen.gameObject.SetActive(true);
            }

            // These AndroidJavaClass and AndroidJavaObject wrappers hold JNI references, so each
            // one is disposed once the intent has been read.
            AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            var currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            var intent = currentActivity.Call<AndroidJavaObject>("getIntent");

            var hasExtra = intent.Call<bool>("hasExtra", "arguments");
            if (hasExtra == true)
            {
                var extras = intent.Call<AndroidJavaObject>("getExtras");

                var arguments = extras.Call<string>("getString", "arguments");

                extras.Dispose();
            }

            intent.Dispose();
            currentActivity.Dispose();
            unityPlayer.Dispose();
        }

        /// <summary>
        /// Requires AppSingleton.Instance to be non-null. It launches the mode cast from
        /// ZalrofenMode, hides the splash and moves the select screen to Hidden.
        /// </summary>
        public void DelayedStart()
        {
            StartCoroutine(DetectDeviceModeAndLaunchSimulationMode((OperationMode)AppSingleton.Instance.ZalrofenMode));
            SplashScreenStateManager.GetComponent<UITransitionManager>().TransitionTo("Hiding");
            SelectModeScreen.GetComponent<UITransitionManager>().TransitionTo("Hidden");
        }

        public void BackToSplashScreen()
        {
            StartCoroutine(DetectDeviceModeAndLaunchSplashScreen());
        }

        public void ResetToSplashScreen()
        {
            OnSplashScreenIsNowCompletelyVisibleTransition();
        }

        public void HideModeMenuAndShowSplash()
        {
            print("HideModeMenuAndShowSplash");
            SplashScreenStateManager.GetComponent<UITransitionManager>().TransitionTo("Visible");

            //hide lower half of intraop mode
            SelectModeScreen.GetComponent<UITransitionManager>().TransitionTo("ScaleDown");
        }


        /// <summary>
        /// With an AppSingleton present it only unloads and returns, skipping all resets. Otherwise
        /// it clears scroll positions, test cards and the end screen, then takes one branch: show
        /// the select screen, re-enter a pending mode, or just keep the select screen scaled down.
        /// </summary>
        public void OnSplashScreenIsNowCompletelyVisibleTransition()
        {
            Debug.Log("OnSplashScreenIsNowCompletelyVisibleTransition");

            if (AppSingleton.Instance != null)
            {
                AppSingleton.Instance.UnloadZalrofen();
                return;
            }

            ResetScrollContent();

            PreopTestCardUIRef.ResetVisiblities();
            IntraopTestCardUIRef.ResetVisiblities();

            if (StepManagerUIRef.StepManagerRef != null)
                StepManagerUIRef.StepManagerRef.EndScreenUI.SetDefault();


            if (ActivateSelectOnSplashCompleted == true)
            {
                ActivateSelectOnSplashCompleted = false;
                SelectModeScreen.GetComponent<UIStateManager>().SetActiveStateIfNotActive("ScaleDown", true);
                SplashScreenStateManager.GetComponent<UITransitionManager>().TransitionTo("Hiding");


                //if simple file load
                if (AppSingleton.Instance != null)
                {
                    ActivateOperationMode((OperationMode)AppSingleton.Instance.ZalrofenMode);

                }
                else
                {
                    //if its a normal request the Select mode should be visible
                    SelectModeScreen.GetComponent<UITransitionManager>().TransitionTo("Visible");
                }

            }
            else if (ActivateModeOnSplashCompleted != null)
            {
                SelectModeScreen.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Hidden", true);
                ActivateOperationMode(ActivateModeOnSplashCompleted.Value, true);

                ActivateModeOnSplashCompleted = null;
            }
            else
            {
                SelectModeScreen.GetComponent<UIStateManager>().SetActiveStateIfNotActive("ScaleDown", true);
            }
        }

        /// <summary>
        /// A mode matching no case leaves StepManagerRef unchanged and the title empty. The step
        /// manager must be chosen first, because the anchor manager, the title and SetDefault below
        /// all use it.
        /// </summary>
        public void ActivateOperationMode(OperationMode mode, bool isReenteringAppMode = false)
        {
            ActiveMode = mode;

            string title = string.Empty;

            switch (mode)
            {
                case OperationMode.InterOp:
                    StepManagerUIRef.StepManagerRef = StepManagerPerMode[1];
                    title = "'Dynamic joint balancing' - Tutorial";
                    break;
                case OperationMode.IntraOpTestMode:
                    StepManagerUIRef.StepManagerRef = StepManagerPerMode[3];
                    title = "'Dynamic joint balancing' - Test";
                    break;
                case OperationMode.PreOp:
                    StepManagerUIRef.StepManagerRef = StepManagerPerMode[0];
                    title = "'Enhanced planning' - Tutorial";
                    break;
                case OperationMode.PreOpTestMode:
                    StepManagerUIRef.StepManagerRef = StepManagerPerMode[2];
                    title = "'Enhanced planning' - Test";
                    break;
                default:
                    break;
            }

            ResetScrollContent();

            //hide current menu
            if (isReenteringAppMode)
            {
                SplashScreenStateManager.GetComponent<UITransitionManager>().TransitionTo("Hiding");
            }
            else if (DeviceScreenManager.DeviceMode == DeviceModeId.Phone)
            {
                SelectModeScreen.GetComponent<UITransitionManager>().TransitionTo("Hiding");
            }

            ScreenEffectRef.ScaleUp();

            StepManagerUIRef.SetTitle(title);

            SimulationRef.Mode = mode;

            // Pre-op objects are the default. Only InterOp and IntraOpTestMode switch to the
            // intra-op set and move the reset and finish controls into intra-op mode on phones.
            bool preopState = true;
            bool intraopState = false;

            if (mode == OperationMode.InterOp || mode == OperationMode.IntraOpTestMode)
            {
                intraopState = true;
                preopState = false;

                if (DeviceScreenManager.DeviceMode == DeviceModeId.Phone)
                    StepManagerUIRef.PutResetAndFinishInIntraopMode();
            }
            else
            {
                if (DeviceScreenManager.DeviceMode == DeviceModeId.Phone)
                    StepManagerUIRef.PutResetAndFinishInPreopMode();
            }


            // Each object in one set is enabled and each in the other is disabled, so only one set
            // stays visible.
            for (int i = 0; i < PreOpObjects.Length; i++)
                PreOpObjects[i].SetActive(preopState);

            for (int i = 0; i < IntraOpObjects.Length; i++)
                IntraOpObjects[i].SetActive(intraopState);


            //Remove anchors set in last session
            AnchorManagementRef.HideAllAnchorsAndTargets();


            // The anchor manager is pointed at the same step manager chosen by the switch, after
            // the previous session's anchors have been cleared.
            AnchorManagementRef.StepManagerRef = StepManagerUIRef.StepManagerRef;

            ViewScroller.SetToDefault();
            // Relies on StepManagerRef having been set by this call or an earlier one.
            StepManagerUIRef.StepManagerRef.SetDefault();


            // On tablets the pre-op test starts as soon as its mode is entered.
            if (DeviceScreenManager.DeviceMode == DeviceModeId.Tablet && mode == OperationMode.PreOpTestMode)
                PreopTestCardUIRef.StartTest();

        }

        public void ActivatePreOpTestMode()
        {
            StartCoroutine(DetectDeviceModeAndLaunchSimulationMode(OperationMode.PreOpTestMode));
        }

        public void ActivateIntraOpTestMode()
        {
            StartCoroutine(DetectDeviceModeAndLaunchSimulationMode(OperationMode.IntraOpTestMode));
        }

        public void ActivatePreOp()
        {
            StartCoroutine(DetectDeviceModeAndLaunchSimulationMode(OperationMode.PreOp));
        }

        public void ActivateIntraOp()
        {
            StartCoroutine(DetectDeviceModeAndLaunchSimulationMode(OperationMode.InterOp));
        }

        /// <summary>
        /// Phones show the splash at once. Tablets fade in the rotate overlay and wait for it to
        /// finish, then wait three frames and record the width. After requesting portrait, the loop
        /// exits only when Screen.width differs from the recorded value. One more frame and 0.1
        /// seconds pass before the splash is shown.
        /// </summary>
        IEnumerator DetectDeviceModeAndLaunchSplashScreen()
        {
            SplashScreen.SetActive(true);
            ScreenEffectRef.ScaleDown();

            switch (DeviceScreenManager.DeviceMode)
            {
                case DeviceModeId.Phone:
                    SplashScreenStateManager.GetComponent<UITransitionManager>().TransitionTo("Visible");
                    break;
                case DeviceModeId.Tablet:
                    DeviceOrientationManagerRef.RotateDeviceUI.GetComponent<UITransitionManager>().TransitionTo("Visible");

                    while (!DeviceOrientationManagerRef.RotateDeviceUI.GetComponent<UITransitionManager>().IsFinished)
                    {
                        yield return null;
                    }


                    yield return null;
                    yield return null;
                    yield return null;

                    int screenWidth = Screen.width;

                    DeviceOrientationManagerRef.WaitForPortaitMode();

                    yield return null;

                    while (screenWidth == Screen.width)
                    {
                        yield return null;
                    }

                    yield return null;
                    yield return new WaitForSeconds(0.1f);

                    SplashScreenStateManager.GetComponent<UITransitionManager>().TransitionTo("Visible");

                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// On tablets the rotate overlay is made visible at once, and the select screen hides
        /// before the width and height are recorded. After landscape is requested, it waits until
        /// either dimension changes; for example, 1536x2048 becoming 2048x1536 ends the loop. The
        /// mode is activated a frame later, and the overlay hides one frame after that.
        /// </summary>
        IEnumerator DetectDeviceModeAndLaunchSimulationMode(OperationMode id)
        {
            switch (DeviceScreenManager.DeviceMode)
            {
                case DeviceModeId.Phone:
                    ActivateOperationMode(id);
                    break;
                case DeviceModeId.Tablet:

                    DeviceOrientationManagerRef.RotateDeviceUI.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Visible", true);
                    UITransitionManager transitioner = SelectModeScreen.GetComponent<UITransitionManager>();
                    transitioner.TransitionTo("Hiding");

                    while (!transitioner.IsFinished)
                    {
                        yield return null;
                    }

                    int widthBeforeSwitch = Screen.width;
                    int heightBeforeSwitch = Screen.height;

                    yield return null;

                    DeviceOrientationManagerRef.WaitForLandscapeMode();

                    while (widthBeforeSwitch == Screen.width && heightBeforeSwitch == Screen.height)
                    {
                        yield return null;
                    }

                    yield return null;
                    ActivateOperationMode(id);
                    yield return null;

                    DeviceOrientationManagerRef.RotateDeviceUI.GetComponent<UITransitionManager>().TransitionTo("Hiding");
                    break;
                default:
                    break;
            }
        }


        /// <summary>
        /// Taps are ignored while the splash is mid-transition or not in its Visible state, so a
        /// second tap cannot restart the transition.
        /// </summary>
        public void OnClickSplashScreen()
        {
            if (SplashScreenStateManager.GetComponent<UITransitionManager>().IsInTransition())
                return;

            if (SplashScreenStateManager.GetComponent<UIStateManager>().IsStateActive("Visible")==false)
                return;

            SplashScreenStateManager.GetComponent<UITransitionManager>().TransitionTo("Hiding");
            SelectModeScreen.GetComponent<UITransitionManager>().TransitionTo("Visible");
        }

        /// <summary>
        /// On phones the new mode is recorded as pending, the select flag is cleared and the mode
        /// is launched directly. Tablets switch behind the rotate overlay instead.
        /// </summary>
        public void HideCurrentModeAndShowNewMode(OperationMode newMode)
        {
            if (DeviceScreenManager.DeviceMode == DeviceModeId.Phone)
            {
                ActivateModeOnSplashCompleted = newMode;
                ActivateSelectOnSplashCompleted = false;


                ResetScreensOnLearnToTest();

                StartCoroutine(DetectDeviceModeAndLaunchSimulationMode(newMode));
            }
            else
            {
                StartCoroutine(FadeToBlackAndChangeOperationMode(newMode));
            }
        }

        /// <summary>
        /// The overlay fully covers the screen before the reset and activation, and it hides one
        /// frame later. No orientation change is awaited here.
        /// </summary>
        IEnumerator FadeToBlackAndChangeOperationMode(OperationMode id)
        {
            DeviceOrientationManagerRef.RotateDeviceUI.GetComponent<UITransitionManager>().TransitionTo("Visible");

            while (!DeviceOrientationManagerRef.RotateDeviceUI.GetComponent<UITransitionManager>().IsFinished)
            {
                yield return null;
            }


            ResetScreensOnLearnToTest();
            ActivateOperationMode(id);
            yield return null;

            DeviceOrientationManagerRef.RotateDeviceUI.GetComponent<UITransitionManager>().TransitionTo("Hiding");
        }

        /// <summary>
        /// Performs the same resets as the splash-completed callback, except the select-screen
        /// handling.
        /// </summary>
        void ResetScreensOnLearnToTest()
        {
            ResetScrollContent();

            PreopTestCardUIRef.ResetVisiblities();
            IntraopTestCardUIRef.ResetVisiblities();

            if (StepManagerUIRef.StepManagerRef != null)
                StepManagerUIRef.StepManagerRef.EndScreenUI.SetDefault();
        }

        /// <summary>
        /// Clearing the pending mode and setting the select flag makes the splash-completed
        /// callback show the select screen instead of re-entering a mode.
        /// </summary>
        public void HideCurrentModeAndShowSelect()
        {
            //reset this to make sure play screen script does what its supposed to do
            ActivateModeOnSplashCompleted = null;
            ActivateSelectOnSplashCompleted = true;

            //hide everything and show select, select will come after the height 0 screen anymation
            StartCoroutine(DetectDeviceModeAndLaunchSplashScreen());
        }

        public void PlayOverviewVideo()
        {

            // Plays the bundled movie full screen on black, and any input stops it.
            Handheld.PlayFullScreenMovie("test.mp4", Color.black, FullScreenMovieControlMode.CancelOnInput);
        }
    }
}
