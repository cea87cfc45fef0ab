/*
 * Builds the PKA trainer's scene in code and chooses how to open it. Start registers a builder for
 * the PKA scene and one for the launcher scene, then loads one of them. Build creates the camera
 * and canvas, then the workspace, tray, learn mode and test mode, in that order, and writes each
 * component's serialized private fields through the reflective Set. The static buttons map links
 * the sections: every button made by the local Button helper is filed under its name. The learn
 * mode's step list, read from JSON, looks its buttons up there, so each named button must exist
 * before that lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using IxroDor.Pka;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace IxroDor.Player
{
    // The PKA trainer's scene as its scene file holds it (objects, components, references and button wiring; no art),
    // and the launcher scene that hosts it. The data (implant settings, tutorial slides and steps, popups) comes from
    // Resources/Pka. Options: --learn or --test start through the launcher in that mode; without, the PKA opens alone.
    public static class PkaScene
    {
        /// <summary>
        /// One entry of Pka/InteractiveTutorial: a step's id and the names of its buttons. Each
        /// name must be a key in buttons, or the lookup in Build throws KeyNotFoundException.
        /// </summary>
        [Serializable]
        class StepButtons
        {
            public int _id = 0;
            public string[] buttons = null;
        }

        [Serializable]
        class InteractiveSteps
        {
            public StepButtons[] _steps = null;
        }

        /// <summary>
        /// Shape of Pka/Messages. Entry 0 of learnMore gets no popup. Entry 0 of test is the
        /// visible intro, and the later entries are hidden hints.
        /// </summary>
        [Serializable]
        class Messages
        {
            public string[] learnMore = null;
            public string scrollable = null;
            public string[] test = null;
        }

        /// <summary>
        /// Filled by Button and read when the step buttons are resolved. A repeated name keeps only
        /// the latest button. Build clears it first, so entries from an earlier build are not kept.
        /// </summary>
        static readonly Dictionary<string, Button> buttons = new Dictionary<string, Button>();

        /// <summary>
        /// With --learn, PkaSim gets false; with --test alone, it gets true. If both are given,
        /// learn wins.
        /// </summary>
        public static void Start(Session session)
        {
            PlayerLoop.Scenes[AppSingleton.PkaScene] = Build;
            // The launcher scene's builder only creates the AppSingleton object. PkaSim is called
            // on that singleton once the launcher scene has loaded.
            PlayerLoop.Scenes[AppSingleton.LauncherScene] = () => new GameObject("AppSingleton").AddComponent<AppSingleton>();
            bool learn = session.Options.ContainsKey("learn");
            if (learn || session.Options.ContainsKey("test"))
            {
                PlayerLoop.LoadSceneNow(AppSingleton.LauncherScene);
                AppSingleton.Instance.PkaSim(!learn);
            }
            else
            {
                PlayerLoop.LoadSceneNow(AppSingleton.PkaScene);
            }
        }

        // Sets a serialized field, as the scene file does, on a component or a boxed struct.
        static void Set(object target, string field, object value)
        {
            Type type = target.GetType();
            while (type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) == null)
            {
                type = type.BaseType;
            }
            type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).SetValue(target, value);
        }

        /// <summary>
        /// The asset name is also the resource path under Pka/. If that text asset is missing,
        /// Resources.Load returns null and reading .text throws.
        /// </summary>
        static T Asset<T>(string name) where T : ScriptableObject
        {
            T asset = ScriptableObject.CreateInstance<T>();
            asset.name = name;
            JsonUtility.FromJsonOverwrite(Resources.Load<TextAsset>("Pka/" + name).text, asset);
            return asset;
        }

        /// <summary>
        /// anchoredPosition is measured from the parent's centre, since new RectTransforms anchor
        /// there. Rotation is in degrees about z.
        /// </summary>
        static RectTransform Rect(string name, Transform parent, float x, float y, float width, float height, float rotation = 0f)
        {
            var rect = (RectTransform)Kit.Ui(name, parent, width, height).transform;
            rect.anchoredPosition = new Vector2(x, y);
            rect.localRotation = Quaternion.Euler(0, 0, rotation);
            return rect;
        }

        static Image Image(string name, Transform parent, float x, float y, float width, float height, float rotation = 0f)
        {
            return Rect(name, parent, x, y, width, height, rotation).gameObject.AddComponent<Image>();
        }

        static Text Text(string name, Transform parent, float x, float y, string text = "")
        {
            Text label = Kit.Text(name, parent, text);
            label.rectTransform.anchoredPosition = new Vector2(x, y);
            return label;
        }

        /// <summary>
        /// Filed under its name so that step entries in the tutorial JSON can refer to it, as in
        /// "Up" or "Tray Button".
        /// </summary>
        static Button Button(string name, Transform parent, float x, float y, Action onClick)
        {
            Button button = Kit.Button(name, parent, onClick);
            ((RectTransform)button.transform).anchoredPosition = new Vector2(x, y);
            buttons[name] = button;
            return button;
        }

        static GameObject Hidden(GameObject go)
        {
            go.SetActive(false);
            return go;
        }

        // A bone with its implant (a pivot child at the implant's own origin), its cut under the implant's underside
        // and its pivot marker on the implant's pivot.
        static Implant Bone(Transform bones, string name, float y, RectTransform[] parts, float implantY, float rotation, Vector2 size, Vector2 pivot)
        {
            // The bone is 400 by 800, centred at height y inside the bones container.
            RectTransform bone = Rect(name, bones, 0, y, 400, 800);
            bone.gameObject.AddComponent<Image>();
            RectTransform implantRect = Image(name + " Implant", bone, 0, implantY, size.x, size.y, rotation).rectTransform;
            // Changing the pivot keeps anchoredPosition, so the pivot point stays at (0, implantY)
            // and the rect moves around it. For the femur, a pivot y of −8/3 and a height of 30
            // put the rect 80 to 110 units above its pivot.
            implantRect.pivot = pivot;
            Implant implant = implantRect.gameObject.AddComponent<Implant>();
            implant.RectTrans = implantRect;
            RectTransform implantPivot = Rect(name + " Pivot", implantRect, 0, 0, 10, 10);
            // localPosition zero puts the child on the implant's pivot point. anchoredPosition
            // zero would put it at the rect's centre instead, which for the femur is 95 units
            // away.
            implantPivot.localPosition = Vector3.zero;
            Set(implant, "_pivot", implantPivot);
            RectTransform cut = Rect(name + " Cut", bone, 0, 0, size.x, 0);
            // rect.yMin is the underside relative to the pivot: −20 for the centred 40-high tibia,
            // +80 for the femur. It is rotated with the implant and added to its position.
            cut.localPosition = implantRect.localPosition + implantRect.localRotation * new Vector3(0, implantRect.rect.yMin, 0);
            cut.localRotation = implantRect.localRotation;
            // Same anchoredPosition as the implant, so the centred 30 by 30 marker sits over the
            // implant's pivot point.
            Image markerImage = Image(name + "Marker", bone, 0, implantY, 30, 30);
            PivotMarker marker = markerImage.gameObject.AddComponent<PivotMarker>();
            marker.RectTrans = markerImage.rectTransform;
            Set(marker, "_implant", implant);
            var drag = new EventTrigger.Entry { eventID = EventTriggerType.Drag };
            // Every drag event calls the marker's OnDrag, and the event data is dropped.
            drag.callback.AddListener(data => marker.OnDrag());
            markerImage.gameObject.AddComponent<EventTrigger>().triggers.Add(drag);
            // Results come out through parts: index 0 is the bone and index 1 is the cut, so the
            // caller passes an array of at least two.
            parts[0] = bone;
            parts[1] = cut;
            return implant;
        }

        /// <summary>
        /// Order matters: buttons is cleared first, and every button named in the tutorial JSON is
        /// created before the step lookup near the end.
        /// </summary>
        static void Build()
        {
            buttons.Clear();
            var installer = new GameObject("MainInstaller").AddComponent<MainInstaller>();
            var camera = new GameObject("Main Camera", typeof(Camera)).GetComponent<Camera>();
            camera.tag = "MainCamera";
            camera.orthographic = true;
            // The orthographic camera at z −10 and a plane distance of 10 put the canvas plane at
            // z 0. The 1920 by 1080 reference resolution sets the layout units used below.
            camera.transform.position = new Vector3(0, 0, -10);
            GameObject canvas = Kit.Canvas("Canvas", new Vector2(1920, 1080));
            canvas.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceCamera;
            canvas.GetComponent<Canvas>().worldCamera = camera;
            canvas.GetComponent<Canvas>().planeDistance = 10;
            Transform root = canvas.transform;

            // Workspace: the bones (the femur waiting off screen), the slope readout and the implant controls.
            GameObject workspace = Kit.Ui("Workspace", root, 1920, 1080);
            var view = workspace.AddComponent<WorkspaceView>();
            var transitions = workspace.AddComponent<BoneTransitions>();
            var control = workspace.AddComponent<WorkspaceController>();
            var references = workspace.AddComponent<WorkspaceReferences>();
            RectTransform bones = Rect("Bones", workspace.transform, 0, -140, 600, 800);
            var tibiaParts = new RectTransform[2];
            var femurParts = new RectTransform[2];
            Implant tibia = Bone(bones, "Tibia", 0, tibiaParts, 0, 5, new Vector2(240, 40), new Vector2(0.5f, 0.5f));
            // The femur bone starts 800 units above the tibia, its implant 133 up and turned 148°,
            // with the pivot below the implant as traced in Bone.
            Implant femur = Bone(bones, "Femur", 800, femurParts, 133, 148, new Vector2(160, 30), new Vector2(0.5f, -8f / 3f));
            // The flexion axis sits at the femur implant's pivot height, 133, and 2 units right of
            // the bone's centre.
            RectTransform flexionAxis = Rect("Flexion Axis", femurParts[0], 2, 133, 10, 10);
            femurParts[0].gameObject.SetActive(false);
            Set(transitions, "_bones", bones.gameObject);
            Set(transitions, "_tibiaRectTransform", tibiaParts[0]);
            Set(transitions, "_femurRectTransform", femurParts[0]);
            Set(references, "_tibiaImplant", tibia);
            Set(references, "_femurImplant", femur);
            Set(references, "_tibiaImplantSettings", Asset<ImplantSettings>("TibiaImplantSettings"));
            Set(references, "_femurImplantSettings", Asset<ImplantSettings>("FemurImplantSettings"));
            Set(references, "_tibiaMarker", tibiaParts[0].GetComponentInChildren<PivotMarker>());
            // The femur bone was just deactivated, so its marker is found only with
            // includeInactive set to true. The tibia is active and needs no flag.
            Set(references, "_femurMarker", femurParts[0].GetComponentInChildren<PivotMarker>(true));
            Set(control, "_workspaceReferences", references);
            Set(view, "_slopeTitle", Text("Slope Title", workspace.transform, -700, 300));
            Set(view, "_slopeAngleText", Text("Slope Angle", workspace.transform, -700, 250));
            Set(view, "_switchButtonTibiaActive", new Sprite { name = "Switch Tibia" });
            Set(view, "_switchButtonFemurActive", new Sprite { name = "Switch Femur" });
            Transform controls = Rect("Workspace Buttons", workspace.transform, 700, 100, 300, 500);
            references.WorkspaceButtons = controls.gameObject;
            Button("Up", controls, 0, 120, view.TranslateUpButton_OnPress);
            Button("Down", controls, 0, -120, view.TranslateDownButton_OnPress);
            Button("Left", controls, -120, 0, view.TranslateLeftButton_OnPress);
            Button("Right", controls, 120, 0, view.TranslateRightButton_OnPress);
            Button("Rotate Left", controls, -120, 120, view.RotateLeftButton_OnPress);
            Button("Rotate Right", controls, 120, 120, view.RotateRightButton_OnPress);
            Image switchImage = null;
            // switchImage is declared first so that the lambda captures the variable. Button
            // returns before any click, so the variable is set by the time the lambda runs.
            switchImage = Button("Switch", controls, 0, -240, () => view.SwitchButton_OnPress(switchImage)).GetComponent<Image>();
            switchImage.gameObject.tag = "Switch Button";

            // Tray: the graph (its model, points, bars and marker), the readouts and their buttons; closed at start.
            RectTransform trayRect = Rect("Tray", root, 0, -26, 1920, 400);
            // The anchors are moved to bottom-centre while anchoredPosition (0, −26) is kept. The
            // 400-high tray is therefore centred 26 units below the canvas's bottom edge, and only
            // its top 174 units lie above it.
            trayRect.anchorMin = trayRect.anchorMax = new Vector2(0.5f, 0);
            var tray = trayRect.gameObject.AddComponent<TrayController>();
            var trayView = trayRect.gameObject.AddComponent<TrayView>();
            Button trayButton = Button("Tray Button", trayRect, 0, 170, trayView.TrayButton_OnPress);
            RectTransform graph = Rect("Graph", trayRect, 0, -20, 800, 300);
            var graphHelper = graph.gameObject.AddComponent<GraphHelper>();
            var points = graph.gameObject.AddComponent<GraphPoints>();
            var graphView = graph.gameObject.AddComponent<GraphView>();
            // Five zero-height bars at x −300, −150, 0, 150 and 300. These must stay in step with
            // _firstBarX and _barSpacing given to the graph marker below.
            var bars = Enumerable.Range(0, 5).Select(i => Image("Bar " + i, graph, -300 + 150 * i, 0, 40, 0).rectTransform).ToArray();
            foreach (RectTransform bar in bars)
            {
                Kit.Text("Label", bar);
            }
            // The graph marker starts over the first bar, at x −300.
            GameObject marker = Image("Graph Marker", graph, -300, -130, 20, 20).gameObject;
            var graphMarker = marker.AddComponent<GraphMarker>();
            GameObject guideline = Image("Red Guideline", graph, 0, 15, 800, 2).gameObject;
            Set(graphHelper, "_graphPoints", points);
            Set(graphHelper, "_tibiaImplant", tibia);
            Set(graphHelper, "_femurImplant", femur);
            Set(graphHelper, "_tibiaCut", tibiaParts[1]);
            Set(graphHelper, "_femurCut", femurParts[1]);
            Set(graphHelper, "_flexionAxis", flexionAxis);
            Set(graphView, "_graphPoints", points);
            Set(graphView, "_bars", bars);
            Set(graphView, "_pixelsPerUnit", 5f);
            Set(graphMarker, "_graphPoints", points);
            Set(graphMarker, "_firstBarX", -300f);
            Set(graphMarker, "_barSpacing", 150f);
            Set(tray, "_trayButton", trayButton);
            Set(tray, "_graphMarker", graphMarker);
            Set(tray, "_graphHelper", graphHelper);
            Set(trayView, "_graphHelper", graphHelper);
            Set(trayView, "_workspaceReferences", references);
            Set(trayView, "_trayController", tray);
            trayView.ProudText = Text("ProudText", trayRect, -800, 100);
            trayView.MaxTipDistanceText = Text("MaxTipDistanceText", trayRect, -800, 0);
            trayView.OperativeSideText = Text("OperativeSideText", trayRect, -800, -100);
            trayView.FlexionText = Text("FlexionText", trayRect, 600, 100);
            trayView.LooseTightText = Text("LooseTightText", trayRect, 600, 0);
            trayView.LooseText = Text("LooseText", trayRect, 600, -100);
            Button("Proud Up", trayRect, -600, 100, trayView.ProudnessIncreaseButton_OnPress);
            Button("Proud Down", trayRect, -600, 0, trayView.ProudnessDecreaseButton_OnPress);
            Button("Flexion Previous", trayRect, 450, 100, trayView.FlexionDecreaseButton_OnPress);
            Button("Flexion Next", trayRect, 750, 100, trayView.FlexionIncreaseButton_OnPress);
            Button("Recenter", trayRect, -600, -100, trayView.RecenterAnchorButton_OnPress);
            Button("Undo", trayRect, 800, -100, trayView.UndoButton_OnPress);

            Button("Close", root, 880, 460, installer.CloseButton);
            // Loaded once and shared by the learn-more popups, the scrollable popup and the test
            // intro.
            var messages = JsonUtility.FromJson<Messages>(Resources.Load<TextAsset>("Pka/Messages").text);

            // Learn mode: slides 1..3, then the interactive steps 4..21 over a blocker that only the cloned buttons pierce.
            GameObject learn = Hidden(Kit.Ui("Learn Mode", root, 1920, 1080));
            learn.AddComponent<Image>();
            var learnView = learn.AddComponent<LearnModeView>();
            var learnControl = learn.AddComponent<LearnModeController>();
            GameObject popupsObject = Kit.Ui("Popups", learn.transform, 1000, 600);
            var popups = popupsObject.AddComponent<LearnMorePopups>();
            // Index 0 maps to null, so each popup's list index equals its message index.
            popups.Popups = messages.learnMore.Select((text, i) => i == 0 ? null : Hidden(Text("Popup " + i, popupsObject.transform, 0, 0, text).gameObject)).ToList();
            Button("Popups Close", popupsObject.transform, 450, 250, () => popupsObject.SetActive(false));
            Hidden(popupsObject);

            GameObject slides = Hidden(Kit.Ui("Slide Tutorial", learn.transform, 1920, 1080));
            var slideView = slides.AddComponent<SlideTutorialView>();
            Set(slideView, "_controller", learnControl);
            Image slideImage = Image("Slide Image", slides.transform, 0, 150, 600, 300);
            GameObject slideMessageObject = Kit.Ui("Slide Message", slides.transform, 1000, 300);
            var slideMessage = slideMessageObject.AddComponent<SlideTutorialMessage>();
            GameObject slideContinue = Kit.Ui("Slide Continue Panel", slides.transform, 300, 100);
            // Positioned relative to its own panel, not the slides.
            Button("Slide Continue", slideContinue.transform, 0, -250, slideView.ContinueButton_OnClick);
            Button slideLearnMore = Button("Slide Learn More", slideMessageObject.transform, 0, -100, slideView.LearnMore_OnClick);
            Kit.Text("Label", slideLearnMore.transform);
            GameObject scrollable = Hidden(Text("Scrollable Popup", slides.transform, 0, 0, messages.scrollable).gameObject);
            Button("Scrollable Close", scrollable.transform, 450, 250, () => scrollable.SetActive(false));
            Button("Scrollable", slideMessageObject.transform, 300, -100, slideMessage.ScrollablePopupButton_OnPress);
            Button("Slide Close", slideMessageObject.transform, 450, 120, slideMessage.Close_OnPress);
            Set(slideMessage, "_text", Text("Slide Text", slideMessageObject.transform, 0, 0));
            Set(slideMessage, "_learnMore", slideLearnMore.gameObject);
            Set(slideMessage, "_continuePanel", slideContinue);
            Set(slideMessage, "_scrollablePopup", scrollable);
            Button("Slide Previous", slides.transform, -800, -450, slideView.PreviousButton_OnClick);
            Button("Slide Next", slides.transform, 800, -450, slideView.NextButton_OnClick);

            GameObject stepMessageObject = Hidden(Kit.Ui("Step Message", learn.transform, 800, 200));
            ((RectTransform)stepMessageObject.transform).anchoredPosition = new Vector2(0, 380);
            var stepMessage = stepMessageObject.AddComponent<InteractiveTutorialMessage>();
            GameObject continuePanel = Hidden(Kit.Ui("Continue Panel", learn.transform, 300, 100));
            Button("Continue", continuePanel.transform, 0, 250, learnView.ContinueButton_OnPress);
            Button stepLearnMore = Button("Step Learn More", stepMessageObject.transform, 0, -80, learnView.LeanMoreTutorialPopup);
            Kit.Text("Label", stepLearnMore.transform);
            Button("Step Close", stepMessageObject.transform, 380, 80, stepMessage.Close_OnPress);
            Set(stepMessage, "_text", Text("Step Text", stepMessageObject.transform, 0, 0));
            Set(stepMessage, "_learnMore", stepLearnMore.gameObject);
            Set(stepMessage, "_continuePanel", continuePanel);
            Button("Step Previous", learn.transform, -800, -250, learnView.StepButtonPrevious_OnPress);
            Button("Step Next", learn.transform, 800, -250, learnView.StepButtonNext_OnPress);
            Button("Info", learn.transform, 800, 380, learnControl.InfoButton_OnPress);
            // An empty full-screen container that is handed to the learn controller.
            Transform cloned = Kit.Ui("Cloned Buttons", learn.transform, 1920, 1080).transform;
            var indicator = Hidden(Image("Circle Indicator", learn.transform, 0, 0, 120, 120).gameObject).AddComponent<CircleIndicator>();
            var thumbsUp = Hidden(Image("Thumbs Up", learn.transform, 0, 0, 200, 200).gameObject).AddComponent<ThumbsUp>();
            // An empty clip with only a name and a one-second length.
            Set(thumbsUp, "_animationClip", new AnimationClip { name = "ThumbsUp", length = 1f });
            GameObject completeObject = Hidden(Kit.Ui("Learn Complete", learn.transform, 800, 400));
            var complete = completeObject.AddComponent<LearnModeComplete>();
            Kit.Text("Learn Complete Text", completeObject.transform, "You have completed the tutorial.");
            Button("Start Test", completeObject.transform, -150, -150, installer.StartTestMode);
            Button("Exit", completeObject.transform, 150, -150, installer.CloseButton);

            // Read after every named button has been created, because each step's names are
            // resolved against buttons just below.
            var steps = JsonUtility.FromJson<InteractiveSteps>(Resources.Load<TextAsset>("Pka/InteractiveTutorial").text);
            Set(learnView, "control", learnControl);
            learnView._slideTutorial = slides;
            Set(learnView, "_uiButtons", steps._steps.Select(s =>
            {
                // The entry is held as object so that Set writes into the same instance that is
                // cast back on return. A struct kept in a typed local would be boxed again on each
                // call, and the write would be lost.
                object entry = new LearnModeView.UIButtons { ID = s._id };
                Set(entry, "_buttons", s.buttons.Select(name => buttons[name]).ToList());
                return (LearnModeView.UIButtons)entry;
            }).ToList());
            Set(learnControl, "workspaceControl", control);
            Set(learnControl, "_trayController", tray);
            Set(learnControl, "_continuePanel", continuePanel);
            Set(learnControl, "_interactiveTutorialMessage", stepMessage);
            Set(learnControl, "_slideTutorialMessage", slideMessage);
            Set(learnControl, "_slideTutorialImage", slideImage);
            Set(learnControl, "_interactiveTutorialContainer", Asset<InteractiveTutorialContainer>("InteractiveTutorial"));
            Set(learnControl, "_slideTutorialContainer", Asset<SlideTutorialContainer>("SlideTutorial"));
            Set(learnControl, "_indicator", indicator);
            Set(learnControl, "_thumbsUp", thumbsUp);
            Set(learnControl, "_clonedButtonsParent", cloned);
            Set(learnControl, "_tibia", tibiaParts[0]);
            Set(learnControl, "_femur", femurParts[0]);
            Set(learnControl, "_learnModeComplete", complete);
            Set(learnControl, "_learnMorePopups", popups);
            Set(learnControl, "_graphHelper", graphHelper);

            // Test mode: the intro and hints, Done and Hint, the score panel (ten rows) and the results.
            GameObject test = Kit.Ui("Test Mode", root, 1920, 1080);
            var testControl = test.AddComponent<TestModeControl>();
            GameObject introObject = Kit.Ui("Test Intro", test.transform, 1000, 400);
            var intro = introObject.AddComponent<IntroMessages>();
            // Message 0 becomes the visible intro; each later message becomes a hidden hint.
            Set(intro, "_slides", messages.test.Select((text, i) => i == 0 ? Text("Intro", introObject.transform, 0, 0, text).gameObject : Hidden(Text("Hint " + i, introObject.transform, 0, 0, text).gameObject)).ToList());
            Button("Intro Close", introObject.transform, 450, 150, () => introObject.SetActive(false));
            Button done = Button("Done", test.transform, 800, -250, testControl.DoneButton_Pressed);
            Button hint = Button("Hint", test.transform, 800, -150, testControl.HintButton_Pressed);
            GameObject scoreObject = Kit.Ui("Score", test.transform, 1200, 900);
            var score = scoreObject.AddComponent<TestModeScore>();
            score.Title = Text("Score Title", scoreObject.transform, 0, 400);
            string[] fixedTitles = { "Tibial Proudness :", "Posterior Slope :", "Hints :" };
            // Ten rows spaced 70 units apart: row 0 at y 330, row 9 at −300.
            var rows = Enumerable.Range(0, 10).Select(i => Rect("Row " + i, scoreObject.transform, 0, 330 - 70 * i, 1000, 60)).ToArray();
            // Rows 0 to 6 get empty titles. Rows 7 to 9 take the fixed titles: for example, i 8
            // gives fixedTitles[1], "Posterior Slope :".
            score.RowTitles = rows.Select((row, i) => Text("Title", row, -300, 0, i < 7 ? "" : fixedTitles[i - 7])).ToArray();
            // The tick and the fail mark share one spot in each row, and both are created visible.
            score.Ticks = rows.Select(row => Text("Tick", row, 300, 0, "✓").gameObject).ToArray();
            score.Fails = rows.Select(row => Text("Fail", row, 300, 0, "✗").gameObject).ToArray();
            score.Scores = rows.Select(row => Text("Value", row, 100, 0)).ToArray();
            // The score panel's own handler runs before the results panel is shown.
            Button("Score Continue", scoreObject.transform, 0, -420, () =>
            {
                score.ContinueButton_OnPress();
                testControl.ShowResultsPanel();
            });
            GameObject results = Kit.Ui("Results", test.transform, 800, 400);
            Set(testControl, "_workspaceControl", control);
            Set(testControl, "_graphHelper", graphHelper);
            Set(testControl, "testModeIntro", intro);
            Set(testControl, "scorePanel", score);
            Set(testControl, "resultsPanel", results);
            Set(testControl, "resultsTitle", Text("Results Title", results.transform, 0, 100));
            Set(testControl, "resultsDetail", Text("Results Detail", results.transform, 0, 0));
            Button("Results Close", results.transform, 0, -150, installer.CloseButton);
            // These are public members, so they are assigned directly rather than through Set.
            testControl.DoneButton = done.gameObject;
            testControl.HintButton = hint.gameObject;
            testControl.GraphRedGuideline = guideline;
        }
    }
}
