/*
 * Maps the trainer's scene names to code that builds them and loads the first scene; the phone and
 * tablet scenes are built in code on two canvases. Build fills a ZalrofenShell step by step:
 * canvases, world, camera and anchor plane first, then the app startup script, splash, mode
 * select, simulation panel, step bar, end screen, anchors and input helpers. The finished shell
 * then goes to the pre-op and intra-op builders, and login is built last. Their step managers,
 * test cards and object lists are handed back to the app. The shared helpers make objects with
 * states whose visibility follows HidingStates and that start in their first state, and they fill
 * a script's empty public references with placeholders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using IxroDor.Core;
using IxroDor.Zalrofen;
using TMPro;
using UIFramework;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace IxroDor.Player
{
    // What every area of a Zalrofen scene builds on: the device, the world and its camera, the canvases, the app shell.
    public class ZalrofenShell
    {
        /// <summary>
        /// Picks the reference resolution and the orientation manager's starting mode, and tells
        /// the pre-op area whether to build tablet keypads.
        /// </summary>
        public DeviceModeId Device;
        public Transform World;
        public Camera Camera;
        public Collider AnchorPlane;
        public CanvasScaler Scaler;
        /// <summary>
        /// The simulation panel, under which the step bar, anchors and area screens are built.
        /// </summary>
        public Transform Simulation;
        /// <summary>
        /// Parent of every script object the builders add.
        /// </summary>
        public Transform Managers;
        public AppStartup App;
        public StepManagerUI StepBar;
        public EndScreen EndScreen;
        public AnchorDragger Anchors;
        public MakoSimulationManager SimulationManager;
        public InteractionsIn3D Interactions;
        public SwipeManager Swipes;
        public HighlightSelectedModels Highlights;
        public HighlightQuadAnimator Flash;
        /// <summary>
        /// Collected while the areas are built; Build copies these into arrays for the app, so
        /// objects added after that copy are not seen by the app.
        /// </summary>
        public readonly List<GameObject> PreOpObjects = new List<GameObject>();
        public readonly List<GameObject> IntraOpObjects = new List<GameObject>();
    }

    // Zalrofen's scenes as the Unity scene files hold them. "Boot" picks the device's scene: "MainScene" (phone),
    // "S8Scene" (tall phone) or "TestIpadVersion" (tablet, with the tablet keypads and cards), which hold the app
    // shell (splash, mode select, step bar, end screen, login), the pre-op and intra-op areas (ZalrofenPreOp,
    // ZalrofenIntraOp) and the knee (ZalrofenModel). "Launcher" hosts the trainer in a mode (option --mode N).
    public static class ZalrofenScene
    {
        /// <summary>
        /// Also the scene Launcher loads when it makes the app singleton.
        /// </summary>
        public const string BootScene = "Boot";

        // The states a switchable object the scripts only look up may be put in; it starts in the first.
        static readonly string[] AnyStates = { "Normal", "Disabled", "Dimmed", "Hidden", "Visible", "Hiding", "HiddenLeft", "Left", "Right", "Coronal", "Transverse", "Saggital", "1", "2", "3", "4", "5" };
        /// <summary>
        /// Switched makes an object hidden in these states and visible in any other state name.
        /// </summary>
        static readonly string[] HidingStates = { "Hidden", "Hiding", "HiddenLeft", "ScaleDown", "Off" };
        /// <summary>
        /// Used for every Press button and for the implant size boxes.
        /// </summary>
        public static readonly string[] ButtonStates = { "Normal", "Disabled", "Hidden" };

        public static void Start(Session session)
        {
            // The sign-in address comes from the "signin" option and falls back to a local
            // default.
            ZalrofenLogin.SignInAddress = session.Options.TryGetValue("signin", out string signIn) ? signIn : "http://127.0.0.1:5080";
            // Only the boot scene runs the tablet check; the two phone scenes build the same phone
            // layout.
            PlayerLoop.Scenes[BootScene] = () => new GameObject("BootApp").AddComponent<BootApp>().CheckForTabletVersionAtBoot = true;
            PlayerLoop.Scenes["MainScene"] = () => Build(DeviceModeId.Phone);
            PlayerLoop.Scenes["S8Scene"] = () => Build(DeviceModeId.Phone);
            PlayerLoop.Scenes["TestIpadVersion"] = () => Build(DeviceModeId.Tablet);
            // The mode option defaults to 0 and is cast to int.
            PlayerLoop.Scenes[AppSingleton.LauncherScene] = () => Launcher((int)session.Option("mode", 0));
            // The app starts in portrait, as its player settings ask, and turns to landscape only for a mode on a tablet.
            Screen.orientation = ScreenOrientation.Portrait;
            // With a "mode" option the launcher scene is loaded first, otherwise the boot scene.
            PlayerLoop.LoadSceneNow(session.Options.ContainsKey("mode") ? AppSingleton.LauncherScene : BootScene);
        }

        // The host app: it starts the trainer in the mode asked for, and shows itself when the trainer is left.
        static void Launcher(int mode)
        {
            // On the first visit the singleton is made with the mode and the boot scene is loaded.
            // When a singleton exists, only the launcher text is shown.
            if (AppSingleton.Instance == null)
            {
                new GameObject("AppSingleton").AddComponent<AppSingleton>().ZalrofenMode = mode;
                SceneManager.LoadScene(BootScene);
            }
            // The text is built on every load of this scene, even one that goes straight on to the
            // boot scene.
            Kit.Text("Launcher", Kit.Canvas("LauncherCanvas", new Vector2(1080f, 1920f)).transform, "Launcher");
        }

        static void Build(DeviceModeId device)
        {
            // For example, a tablet gets 1536 by 2048 on both canvases, and a phone gets 1080 by
            // 1920.
            Vector2 reference = device == DeviceModeId.Tablet ? new Vector2(1536f, 2048f) : new Vector2(1080f, 1920f);
            GameObject main = Kit.Canvas("MainCanvas", reference);
            GameObject screens = Kit.Canvas("ScreensCanvas", reference);
            var s = new ZalrofenShell { Device = device, Managers = new GameObject("Zalrofen").transform, World = new GameObject("World").transform };
            s.Scaler = main.GetComponent<CanvasScaler>();
            // The fix-up script gets the scalers of both canvases.
            S8DetectAndFix s8 = s.Managers.gameObject.AddComponent<S8DetectAndFix>();
            s8._MainCanvasScaler = s.Scaler;
            s8._ScreensCanvasScaler = screens.GetComponent<CanvasScaler>();
            s.Camera = ZalrofenModel.WorldCamera(s.World);
            s.AnchorPlane = ZalrofenModel.AnchorPlane(s.World);

            AppStartup app = s.App = Add<AppStartup>(s.Managers, "AppStartup");
            app.ScalerRef = s.Scaler;
            // The orientation manager starts in the device's mode. Its landscape UI is on the main
            // canvas and its portrait UI on the screens canvas.
            DeviceScreenManager orientation = app.DeviceOrientationManagerRef = Add<DeviceScreenManager>(s.Managers, "DeviceScreenManager");
            orientation.DefaultStartingMode = device;
            orientation.LandscapeUI = Stretch(Kit.Ui("LandscapeUI", main.transform));
            orientation.PortaitUI = Stretch(Kit.Ui("PortaitUI", screens.transform));

            app.SplashScreen = Stretch(Kit.Ui("SplashScreen", screens.transform));
            // The splash starts inactive.
            app.SplashScreen.SetActive(false);
            // The splash button fills the splash screen and starts Visible; tapping it calls the
            // app.
            GameObject splash = app.SplashScreenStateManager = Switched(Stretch(Kit.Button("Splash", app.SplashScreen.transform, app.OnClickSplashScreen).gameObject), "Visible", "Hiding");
            Kit.Transition(splash, "Hiding", "Visible", 0.5f);
            splash.AddComponent<UIEventManager>();
            // The app is called when the splash's transition completes.
            splash.AddComponent<UIEventTriggerTransitionCompleted>().Actions.AddListener(app.OnSplashScreenIsNowCompletelyVisibleTransition);
            Tmp("SplashText", splash.transform, "IxroDor Zalrofen | Tap to start");

            // The mode select starts in ScaleDown, a hiding state, so it is hidden until the app
            // moves it.
            GameObject select = app.SelectModeScreen = Panel("SelectMode", screens.transform, "ScaleDown", "Visible", "Hiding", "Hidden");
            UITransformation slide = Kit.Owner<UITransformation>(select);
            // The left and right margins are zeroed in both hiding states.
            foreach (string state in new[] { "Hiding", "Hidden" })
            {
                Kit.Set(slide.GetState(state).MarginLeft, 0f);
                Kit.Set(slide.GetState(state).MarginRight, 0f);
            }
            app.ScreenWidthSizeUIToAdjust = new[] { select };
            GameObject modes = Stretch(Kit.Ui("ModeList", select.transform));
            app.AllScrollContentRectInTheApp = new[] { (RectTransform)modes.transform };
            Tmp("SelectTitle", modes.transform, "Select a mode");
            // The buttons run pre-op tutorial, pre-op test, intra-op tutorial, intra-op test; this
            // is not the order of StepManagerPerMode below.
            Press("EnhancedPlanningTutorial", modes.transform, app.ActivatePreOp, "'Enhanced planning' - Tutorial");
            Press("EnhancedPlanningTest", modes.transform, app.ActivatePreOpTestMode, "'Enhanced planning' - Test");
            Press("DynamicJointBalancingTutorial", modes.transform, app.ActivateIntraOp, "'Dynamic joint balancing' - Tutorial");
            Press("DynamicJointBalancingTest", modes.transform, app.ActivateIntraOpTestMode, "'Dynamic joint balancing' - Test");
            Press("OverviewVideo", modes.transform, app.PlayOverviewVideo, "Overview video");
            Press("BackToSplash", modes.transform, app.HideModeMenuAndShowSplash, "Back");

            // The simulation panel starts hidden in ScaleDown and shows in ScaleUp.
            GameObject simulation = Panel("Simulation", main.transform, "ScaleDown", "ScaleUp");
            s.Simulation = simulation.transform;
            app.ScreenEffectRef = Add<ScreenScaleInEffect>(s.Managers, "ScreenScaleInEffect");
            app.ScreenEffectRef.ScaledScreen = simulation;
            app.SimulationRef = s.SimulationManager = Add<MakoSimulationManager>(s.Managers, "MakoSimulationManager");
            // StepBar needs s.App and s.Simulation, since its Exit button binds s.App's method
            // when it is made.
            app.StepManagerUIRef = s.StepBar = StepBar(s);
            s.EndScreen = EndScreen(s, screens.transform);
            // Anchors needs the scaler, camera, anchor plane and simulation panel set above.
            app.AnchorManagementRef = s.Anchors = Anchors(s);
            s.Interactions = Add<InteractionsIn3D>(s.Managers, "InteractionsIn3D");
            s.Interactions.WorldCamera = s.Camera;
            s.Swipes = Add<SwipeManager>(s.Managers, "SwipeManager");
            s.Highlights = Add<HighlightSelectedModels>(s.Managers, "HighlightSelectedModels");
            s.Flash = Add<HighlightQuadAnimator>(s.Managers, "HighlightQuadAnimator");

            // The area builders read the step bar, swipes, highlights, flash, anchors and
            // interactions, so these calls must follow them. Pre-op is built before intra-op.
            BaseStepManager[] preOp = ZalrofenPreOp.Build(s);
            BaseStepManager[] intraOp = ZalrofenIntraOp.Build(s);
            // The order is pre-op tutorial, intra-op tutorial, pre-op test, intra-op test.
            app.StepManagerPerMode = new[] { preOp[0], intraOp[0], preOp[1], intraOp[1] };
            // These casts rely on each area builder returning its test manager at index 1 and its
            // tutorial at index 0.
            app.PreopTestCardUIRef = ((PreOpTestStepManager)preOp[1]).TestCardUIRef;
            app.IntraopTestCardUIRef = ((IntraOpTestStepManager)intraOp[1]).TestCardUIRef;
            app.ViewScroller = ((PreOpStepManager)preOp[0]).PreOpViewScrollerRef;
            // These are copies, made after both areas have added their objects.
            app.PreOpObjects = s.PreOpObjects.ToArray();
            app.IntraOpObjects = s.IntraOpObjects.ToArray();
            PrepareImportedModel[] models = { preOp[0].ModelDataRef, intraOp[0].ModelDataRef };
            // Femur colliders from both models are gathered into one array; a body without a
            // Collider adds a null entry.
            s.Interactions.FemurColliders = models.SelectMany(m => ZalrofenModel.Find(m, "FemurBody")).Select(g => g.GetComponent<Collider>()).ToArray();
            s.Interactions.TibiaColliders = models.SelectMany(m => ZalrofenModel.Find(m, "TibiaBody")).Select(g => g.GetComponent<Collider>()).ToArray();

            // The rotate-device prompt starts Hidden.
            orientation.RotateDeviceUI = Panel("RotateDevice", main.transform, "Hidden", "Visible", "Hiding");
            Tmp("RotateDeviceText", orientation.RotateDeviceUI.transform, "Rotate your device");
            app.LoginRegisterRootUI = ZalrofenLogin.Build(s, select.transform, screens.transform);
        }

        static StepManagerUI StepBar(ZalrofenShell s)
        {
            StepManagerUI bar = Add<StepManagerUI>(s.Managers, "StepManagerUI");
            // The step bar fills the simulation panel, and its root is made before the area
            // screens are added there.
            GameObject root = Stretch(Kit.Ui("StepBar", s.Simulation));
            bar.TitleText = Tmp("Title", root.transform, "");
            bar.Textbox = Panel("Textbox", root.transform, "Hidden", "Visible");
            bar.InstructionText = Tmp("Instruction", bar.Textbox.transform, "");
            bar.NextButton = Press("NextStep", root.transform, bar.OnNext, "NEXT");
            bar.PreviousButton = Press("PreviousStep", root.transform, bar.OnPrevious, "PREVIOUS");
            // Both button places are made, but Finish and Reset go only into the pre-op place.
            bar.PreopResetAndFinishPlace = Kit.Ui("PreopResetAndFinishPlace", root.transform).transform;
            bar.IntraopResetAndFinishPlace = Kit.Ui("IntraopResetAndFinishPlace", root.transform).transform;
            bar.FinishButton = Press("Finish", bar.PreopResetAndFinishPlace, bar.OnFinish, "FINISH");
            bar.ResetButton = Press("Reset", bar.PreopResetAndFinishPlace, bar.OnReset, "RESET");
            Press("Exit", root.transform, s.App.HideCurrentModeAndShowSelect, "EXIT");
            // The input blocker fills the simulation panel and starts inactive.
            bar.BlockAllInputUIRef = Stretch(Kit.Ui("BlockAllInput", s.Simulation));
            bar.BlockAllInputUIRef.SetActive(false);
            return bar;
        }

        static EndScreen EndScreen(ZalrofenShell s, Transform screens)
        {
            EndScreen end = Add<EndScreen>(s.Managers, "EndScreen");
            end.AppStartupRef = s.App;
            // The end screen starts Hidden on the screens canvas.
            end.RootUI = Panel("EndScreen", screens, "Hidden", "Visible");
            Tmp("EndText", end.RootUI.transform, "Well done! You have finished the tutorial.");
            Press("TakeTheTest", end.RootUI.transform, end.OnTakeTest, "TAKE THE TEST");
            Press("BackToMenu", end.RootUI.transform, end.OnExit, "BACK TO MENU");
            return end;
        }

        // The 2D anchors (femur, then tibia, each coronal, transverse, saggital) and the target, placed from the
        // top left of the simulation canvas as the dragger places them; each passes its drags to the dragger.
        static AnchorDragger Anchors(ZalrofenShell s)
        {
            AnchorDragger dragger = Add<AnchorDragger>(s.Managers, "AnchorDragger");
            dragger.ScalerRef = s.Scaler;
            dragger.AnchorRendererCamera = s.Camera;
            dragger.AnchorPlaneRaycast = s.AnchorPlane;
            GameObject layer = Stretch(Kit.Ui("Anchors", s.Simulation));
            // The target is a 60 by 60 box anchored top left, with a state child that starts Off,
            // a hiding state.
            dragger.AnchorTarget = TopLeft(Kit.Ui("AnchorTarget", layer.transform, 60f, 60f));
            Switched(Kit.Ui("TargetState", dragger.AnchorTarget.transform), "Off", "On");
            var anchors = new List<GameObject>();
            // The anchors are made femur first, each in coronal, transverse, saggital order, so an
            // anchor's index is bone times 3 plus view; for example, tibia transverse is 1 × 3 + 1
            // = 4.
            foreach (string bone in new[] { "Femur", "Tibia" })
            {
                foreach (string view in new[] { "Coronal", "Transverse", "Saggital" })
                {
                    GameObject anchor = TopLeft(Kit.Ui("Anchor" + bone + view, layer.transform, 60f, 60f));
                    // The Image gives the anchor a graphic for the UI raycaster, so the
                    // EventTrigger can receive its drags.
                    anchor.AddComponent<Image>();
                    EventTrigger trigger = anchor.AddComponent<EventTrigger>();
                    Wire(trigger, EventTriggerType.BeginDrag, dragger.OnBeginDrag);
                    Wire(trigger, EventTriggerType.Drag, dragger.OnDrag);
                    Wire(trigger, EventTriggerType.EndDrag, dragger.OnEndDrag);
                    anchors.Add(anchor);
                }
            }
            dragger.AnchorsPerBonePerView = anchors.ToArray();
            return dragger;
        }

        static void Wire(EventTrigger trigger, EventTriggerType id, Action<BaseEventData> handler)
        {
            var entry = new EventTrigger.Entry { eventID = id };
            // Each entry wraps the handler in a lambda and adds it to the trigger.
            entry.callback.AddListener(data => handler(data));
            trigger.triggers.Add(entry);
        }

        public static T Add<T>(Transform parent, string name) where T : MonoBehaviour
        {
            var go = new GameObject(name);
            // worldPositionStays false keeps the new object at its local defaults under the
            // parent.
            go.transform.SetParent(parent, false);
            return go.AddComponent<T>();
        }

        public static GameObject Stretch(GameObject go)
        {
            // The cast throws if the object has no RectTransform. With the anchors at the corners
            // and a zero sizeDelta, the object takes the parent's full size and keeps its
            // anchoredPosition.
            var rect = (RectTransform)go.transform;
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.sizeDelta = Vector2.zero;
            return go;
        }

        static GameObject TopLeft(GameObject go)
        {
            var rect = (RectTransform)go.transform;
            // Both anchors sit at the parent's top left corner, and the size is left as it was.
            rect.anchorMin = new Vector2(0f, 1f);
            rect.anchorMax = new Vector2(0f, 1f);
            return go;
        }

        // An object put in states by the scripts; it shows in all but the hiding ones, and starts in the first.
        public static GameObject Switched(GameObject go, params string[] states)
        {
            UIStateManager manager = Kit.States(go, states);
            Kit.Add<UITransitionManager>(go);
            UIAppearence look = Kit.Owner<UIAppearence>(go);
            // The default state takes the first state's visibility. For example, "Hidden",
            // "Visible" starts hidden by default and shows in Visible.
            look.DefaultState.Visibility.Value = HidingStates.Contains(states[0]) ? UIVisibility.Hidden : UIVisibility.Visible;
            foreach (string state in states.Skip(1))
            {
                Kit.Set(look.GetState(state).Visibility, HidingStates.Contains(state) ? UIVisibility.Hidden : UIVisibility.Visible);
            }
            // An empty states list makes states[0] throw.
            manager.SetActiveState(states[0], true, false);
            return go;
        }

        public static GameObject Panel(string name, Transform parent, params string[] states)
        {
            return Switched(Stretch(Kit.Ui(name, parent)), states);
        }

        // A button with a label (its first child, a UI text), in the button states.
        public static GameObject Press(string name, Transform parent, Action onClick, string label = null)
        {
            GameObject go = Kit.Button(name, parent, onClick).gameObject;
            // Without a label no text child is made, and the label is made before the button
            // states are set.
            if (label != null)
            {
                Label(name + "Label", go.transform, label);
            }
            return Switched(go, ButtonStates);
        }

        public static GameObject Label(string name, Transform parent, string text)
        {
            GameObject go = Kit.Ui(name, parent);
            // The label text has a single "Normal" state.
            Kit.States(go, "Normal");
            Kit.Owner<UIText>(go).DefaultState.Text.Value = text;
            return go;
        }

        public static TextMeshProUGUI Tmp(string name, Transform parent, string text)
        {
            TextMeshProUGUI tmp = Kit.Ui(name, parent).AddComponent<TextMeshProUGUI>();
            tmp.text = text;
            return tmp;
        }

        // The references a script still lacks, made as the scene file holds them: an object of the field's name under
        // the parent (a switchable object, a text, an animator, an image box), and empty lists.
        public static void Complete(MonoBehaviour script, Transform parent)
        {
            foreach (FieldInfo field in script.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                object value = field.GetValue(script);
                // Unity objects are checked with Unity's != so destroyed objects count as missing;
                // other values are checked for plain null.
                if (value is UnityEngine.Object o ? o != null : value != null)
                {
                    continue;
                }
                Type type = field.FieldType;
                if (type == typeof(GameObject))
                {
                    // A missing GameObject becomes a child of that name in AnyStates, starting in
                    // "Normal" and so visible.
                    field.SetValue(script, Switched(Kit.Ui(field.Name, parent), AnyStates));
                }
                else if (type == typeof(TextMeshProUGUI))
                {
                    field.SetValue(script, Tmp(field.Name, parent, ""));
                }
                else if (type == typeof(Animator))
                {
                    field.SetValue(script, Kit.Ui(field.Name, parent).AddComponent<Animator>());
                }
                else if (type == typeof(UIImage))
                {
                    field.SetValue(script, Box(field.Name, parent).GetComponent<UIImage>());
                }
                else if (type.IsArray && typeof(UnityEngine.Object).IsAssignableFrom(type.GetElementType()))
                {
                    // Arrays of Unity objects become empty arrays, and fields of other types stay
                    // null.
                    field.SetValue(script, Array.CreateInstance(type.GetElementType(), 0));
                }
            }
        }

        // A box with a background image in the states a box of numbers takes.
        public static GameObject Box(string name, Transform parent)
        {
            GameObject go = Kit.Ui(name, parent);
            // The Image is added before the states are set, and the box starts in "Normal".
            go.AddComponent<Image>();
            Switched(go, AnyStates);
            Kit.Owner<UIImage>(go);
            return go;
        }

        // Scriptable data kept as JSON in Resources, filled as the asset would be.
        public static T Asset<T>(string name) where T : ScriptableObject
        {
            // Each call makes a new instance, so two calls with the same name give two separate
            // assets.
            T asset = ScriptableObject.CreateInstance<T>();
            asset.name = name;
            // A missing resource makes Resources.Load return null and .text throw.
            JsonUtility.FromJsonOverwrite(Resources.Load<TextAsset>(name).text, asset);
            return asset;
        }
    }
}
