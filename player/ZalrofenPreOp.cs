/*
 * Builds the pre-op planning area in code: a "PreOp" root under the shell's managers, the knee
 * model and view scroller, the planning screen with its implant-size, angle and rotation-deviation
 * boxes, the movement controls for the device, the test tutorial and the test card. Build first
 * wires the PreOpUI script by hand and then lets Complete create every public reference still
 * empty, so explicit wiring has to come before that call. The tutorial and test step managers then
 * get their own references plus the shared ones from Common, including the cut objects that Cuts
 * makes once for both. The area's objects are added to the shell's PreOpObjects list, and the
 * managers come back tutorial first and test second, the order ZalrofenScene.Build indexes them
 * by.
 */
using System.Linq;
using IxroDor.Zalrofen;
using UIFramework;
using UnityEngine;
using static IxroDor.Player.ZalrofenScene;

namespace IxroDor.Player
{
    // The pre-op ('Enhanced planning') area of a Zalrofen scene: three knees (coronal, transverse, saggital), the
    // planning screen (PreOpUI), its test cards, and the tutorial and test step managers.
    public static class ZalrofenPreOp
    {
        public static BaseStepManager[] Build(ZalrofenShell s)
        {
            // Parenting with worldPositionStays false gives the root the managers' local frame
            // instead of keeping a world pose.
            Transform managers = new GameObject("PreOp").transform;
            managers.SetParent(s.Managers, false);
            // The model hangs under this area's root, and its RootViews are added to PreOpObjects
            // at the end, so the area's objects are listed together.
            PrepareImportedModel model = ZalrofenModel.Knees(managers.gameObject, s.World, false, Vector3.zero, new Vector3(90f, 0f, 0f), new Vector3(0f, 90f, 0f));
            // The views are given in the order coronal, transverse, saggital, the same order used
            // for the anchors and for the ActiveViewForTestModeVisual states.
            WorldViewScroller scroller = ZalrofenModel.Scroller(managers.gameObject, s.Camera, ViewModeId.Coronal, ViewModeId.Transverse, ViewModeId.Saggital);
            // This replaces whatever highlights the shell held with this model's femur highlights
            // followed by its tibia highlights.
            s.Highlights.Highlights = ZalrofenModel.Find(model, "FemurHighlight").Concat(ZalrofenModel.Find(model, "TibiaHighlight")).ToArray();
            // Each flash quad is switched off and given a new Animator by Flashes.
            s.Flash.FemurQuads = Flashes(model, "FemurFlash");
            s.Flash.TibiaQuads = Flashes(model, "TibiaFlash");
            // The screen's root fills the simulation panel.
            GameObject ui = Stretch(Kit.Ui("PreOpUI", s.Simulation));

            PreOpUI preop = managers.gameObject.AddComponent<PreOpUI>();
            preop.ViewScroller = scroller;
            preop.SimulationManagerRef = s.SimulationManager;
            preop.ModelData = model;
            preop.FemurRotationLimits = Asset<LimitationData>("FemurRotationLimits");
            preop.TibiaRotationLimits = Asset<LimitationData>("TibiaRotationLimits");
            preop.MovementAmountPerKeypadStroke = 0.00005f;
            // The size boxes take the button states, so they can be disabled or hidden like a
            // button.
            preop.FemurImplantSizeBox = Panel("FemurImplantSizeBox", ui.transform, ButtonStates);
            preop.FemurImplantSize = Tmp("FemurImplantSize", preop.FemurImplantSizeBox.transform, "4");
            preop.ButtonFemurSizeMinus = Press("ButtonFemurSizeMinus", preop.FemurImplantSizeBox.transform, preop.OnChangeFemurImplantSizeDown, "-");
            preop.ButtonFemurSizePlus = Press("ButtonFemurSizePlus", preop.FemurImplantSizeBox.transform, preop.OnChangeFemurImplantSizeUp, "+");
            preop.TibiaImplantSizeBox = Panel("TibiaImplantSizeBox", ui.transform, ButtonStates);
            preop.TibiaImplantSize = Tmp("TibiaImplantSize", preop.TibiaImplantSizeBox.transform, "4");
            preop.ButtonTibiaSizeMinus = Press("ButtonTibiaSizeMinus", preop.TibiaImplantSizeBox.transform, preop.OnChangeTibiaImplantSizeDown, "-");
            preop.ButtonTibiaSizePlus = Press("ButtonTibiaSizePlus", preop.TibiaImplantSizeBox.transform, preop.OnChangeTibiaImplantSizeUp, "+");
            // GetField finds these four texts by name, so renaming one of them in PreOpUI makes
            // GetField return null and SetValue throw. Each text goes into its own box named after
            // it plus "Box".
            foreach (string name in new[] { "FemurRDLeft", "FemurRDRight", "TibiaRDLeft", "TibiaRDRight" })
            {
                typeof(PreOpUI).GetField(name).SetValue(preop, Tmp(name, Box(name + "Box", ui.transform).transform, "0"));
            }
            // Index 0 is the angle box, and the other two entries are the boxes the loop above
            // made, found through the parents of the left and right texts, so this line needs the
            // loop to have run.
            preop.FemurUIBoxes = new[] { Box("FemurAngleBox", ui.transform), preop.FemurRDLeft.transform.parent.gameObject, preop.FemurRDRight.transform.parent.gameObject };
            preop.TibiaUIBoxes = new[] { Box("TibiaAngleBox", ui.transform), preop.TibiaRDLeft.transform.parent.gameObject, preop.TibiaRDRight.transform.parent.gameObject };
            preop.FemurAngle = Tmp("FemurAngle", preop.FemurUIBoxes[0].transform, "0");
            preop.TibiaAngle = Tmp("TibiaAngle", preop.TibiaUIBoxes[0].transform, "0");
            // A tablet gets six keypads, one per bone and view. Any other device gets six single
            // buttons wired straight to the script's keypad handlers.
            if (s.Device == DeviceModeId.Tablet)
            {
                preop.IPAD_Femur_CoronalKeypad = Keypad("IPAD_Femur_CoronalKeypad", ui.transform, preop);
                preop.IPAD_Femur_TransverseKeypad = Keypad("IPAD_Femur_TransverseKeypad", ui.transform, preop);
                preop.IPAD_Femur_SaggitalKeypad = Keypad("IPAD_Femur_SaggitalKeypad", ui.transform, preop);
                preop.IPAD_Tibia_CoronalKeypad = Keypad("IPAD_Tibia_CoronalKeypad", ui.transform, preop);
                preop.IPAD_Tibia_TransverseKeypad = Keypad("IPAD_Tibia_TransverseKeypad", ui.transform, preop);
                preop.IPAD_Tibia_SaggitalKeypad = Keypad("IPAD_Tibia_SaggitalKeypad", ui.transform, preop);
            }
            else
            {
                preop.ButtonMoveUp = Press("ButtonMoveUp", ui.transform, preop.OnKeypadUp);
                preop.ButtonMoveDown = Press("ButtonMoveDown", ui.transform, preop.OnKeypadDown);
                preop.ButtonMoveLeft = Press("ButtonMoveLeft", ui.transform, preop.OnKeypadLeft);
                preop.ButtonMoveRight = Press("ButtonMoveRight", ui.transform, preop.OnKeypadRight);
                preop.ButtonRotLeft = Press("ButtonRotLeft", ui.transform, preop.OnKeypadRotationLeft);
                preop.ButtonRotRight = Press("ButtonRotRight", ui.transform, preop.OnKeypadRotationRight);
            }

            // Both managers sit under the area root beside the PreOpUI script.
            PreOpStepManager tutorial = Add<PreOpStepManager>(managers, "PreOpStepManager");
            PreOpTestStepManager test = Add<PreOpTestStepManager>(managers, "PreOpTestStepManager");
            preop.TestModeTutorialUI = Stretch(Kit.Ui("TestModeTutorialUI", ui.transform));
            // The tutorial pages are states "1" to "5", and the panel starts on "1".
            preop.TestModeUIStateManager = Panel("TestModeTutorialPages", preop.TestModeTutorialUI.transform, "1", "2", "3", "4", "5");
            // The tutorial and view buttons call the test manager, not PreOpUI, and they need the
            // test manager made above before this line.
            preop.NextTutorialTestScreenButton = Press("NextTutorialPage", preop.TestModeTutorialUI.transform, test.OnNextTutorialScreen, "NEXT");
            preop.PreviousTutorialTestScreenButton = Press("PreviousTutorialPage", preop.TestModeTutorialUI.transform, test.OnPreviousTutorialScreen, "BACK");
            Press("SkipTutorial", preop.TestModeTutorialUI.transform, test.OnSkipTutorialScreen, "SKIP");
            preop.ViewButtons = Stretch(Kit.Ui("ViewButtons", ui.transform));
            Press("CoronalView", preop.ViewButtons.transform, test.SetToCoronalView, "Coronal");
            Press("TransverseView", preop.ViewButtons.transform, test.SetToTransverseView, "Transverse");
            Press("SaggitalView", preop.ViewButtons.transform, test.SetToSaggitalView, "Saggital");
            preop.ActiveViewForTestModeVisual = Panel("ActiveViewForTestModeVisual", ui.transform, "Coronal", "Transverse", "Saggital");
            // The card of what to achieve stays beside the views through the test; the results come up over them.
            PreopTestCardUI card = preop.TestCardUIRef = managers.gameObject.AddComponent<PreopTestCardUI>();
            // The JSON overwrites only the fields it names, and it runs before the references
            // below are set. A missing resource makes Resources.Load return null and .text throw.
            JsonUtility.FromJsonOverwrite(Resources.Load<TextAsset>("PreopTestTargets").text, card);
            card.StepManagerRef = test;
            // The card root and the what-to-achieve card both start Hidden, their first state.
            card.RootUI = Panel("TestCard", ui.transform, "Hidden", "Visible");
            card.WhatToAchieveCardUI = Panel("WhatToAchieveCard", card.RootUI.transform, "Hidden", "Visible", "HiddenLeft");
            card.WhatToAchieveText = Tmp("WhatToAchieve", card.WhatToAchieveCardUI.transform, "");
            // The results and what-went-wrong cards sit under their own root held by PreOpUI, not
            // under card.RootUI, so the two groups can be shown apart.
            preop.TestCardRootUI = Panel("TestCardRootUI", ui.transform, "Hidden", "Visible");
            card.ResultsUI = Panel("ResultsCard", preop.TestCardRootUI.transform, "Hidden", "Visible");
            card.ScoreText = Tmp("Score", card.ResultsUI.transform, "");
            card.ResultsText = Tmp("Results", card.ResultsUI.transform, "");
            card.WhatWentWrongUI = Panel("WhatWentWrongCard", preop.TestCardRootUI.transform, "Hidden", "Visible");
            card.WhatWentWrongText = Tmp("WhatWentWrong", card.WhatWentWrongUI.transform, "");
            // These two buttons swap the results card and the what-went-wrong card through Show,
            // hiding the one being left.
            Press("ShowWhatWentWrong", card.ResultsUI.transform, () => Show(card.WhatWentWrongUI, card.ResultsUI), "WHAT WENT WRONG");
            Press("BackToResults", card.WhatWentWrongUI.transform, () => Show(card.ResultsUI, card.WhatWentWrongUI), "BACK");
            Press("SubmitAndExit", preop.TestCardRootUI.transform, test.OnSubmitResultsAndExit, "EXIT");
            // Complete fills only the public fields still null after the wiring above, creating
            // placeholders under the screen root, so any reference assigned after this line would
            // not stop a placeholder being made.
            Complete(preop, ui.transform);

            tutorial.PreOpViewScrollerRef = scroller;
            tutorial.PreOpSelectModelRef = s.Highlights;
            tutorial.FlashRef = s.Flash;
            // Only the tutorial takes the step bar's next and previous buttons; the test manager
            // gets the swipes and the card instead.
            tutorial.NextStepButtonRef = s.StepBar.NextButton;
            tutorial.PreviousStepButtonRef = s.StepBar.PreviousButton;
            tutorial.PreopUIRef = preop;
            tutorial.SimulationRef = s.SimulationManager;
            tutorial.StepDataRef = Asset<StepData>("PreOpSteps");
            test.PreOpViewScrollerRef = scroller;
            test.PreOpSelectModelRef = s.Highlights;
            test.FlashRef = s.Flash;
            test.PreopUIRef = preop;
            test.SimulationRef = s.SimulationManager;
            test.SwipeManagerRef = s.Swipes;
            test.TestCardUIRef = card;
            // One cut per view is made once and shared by both managers.
            PlaneCSG[] csg = Cuts(managers, model);
            foreach (BaseStepManager manager in new BaseStepManager[] { tutorial, test })
            {
                Common(manager, s, model, csg);
            }
            // These lists are copied into the app's pre-op objects once both areas are built.
            s.PreOpObjects.Add(managers.gameObject);
            s.PreOpObjects.Add(ui);
            s.PreOpObjects.AddRange(model.RootViews);
            // The order matters: the caller takes index 0 as the tutorial and index 1 as the test.
            return new BaseStepManager[] { tutorial, test };
        }

        // What every step manager refers to.
        public static void Common(BaseStepManager manager, ZalrofenShell s, PrepareImportedModel model, PlaneCSG[] csg)
        {
            // Each manager gets a new OverhangingTest of its own on its own object, while the csg
            // array and the shell's objects are shared.
            manager.ModelDataRef = model;
            manager.OverhangTestRef = manager.gameObject.AddComponent<OverhangingTest>();
            manager.Interactions3DRef = s.Interactions;
            manager.AnchorManagementRef = s.Anchors;
            manager.AppStartupRef = s.App;
            manager.StepManagerUI = s.StepBar;
            manager.EndScreenUI = s.EndScreen;
            manager.CSG = csg;
        }

        // The femoral cut of every view, against the anterior cortex.
        public static PlaneCSG[] Cuts(Transform managers, PrepareImportedModel model)
        {
            // Planes and cortex markers are paired by index, so Find has to return them in the
            // same view order. A cortex array shorter than the plane array throws
            // IndexOutOfRangeException.
            GameObject[] planes = ZalrofenModel.Find(model, "anterior_plane_geo");
            GameObject[] cortex = ZalrofenModel.Find(model, "anterior_cortex_marker_geo");
            // Select is lazy, but ToArray runs it at once, so every PlaneCSG object exists when
            // Cuts returns. They are named PlaneCSG0, PlaneCSG1 and so on.
            return planes.Select((plane, i) =>
            {
                PlaneCSG cut = Add<PlaneCSG>(managers, "PlaneCSG" + i);
                cut.CutPlane = plane.transform;
                cut.CortexMarker = cortex[i].transform;
                return cut;
            }).ToArray();
        }

        static Animator[] Flashes(PrepareImportedModel model, string name)
        {
            // The quads are returned in Find's order, each switched off and given a new Animator.
            return ZalrofenModel.Find(model, name).Select(quad =>
            {
                quad.SetActive(false);
                return quad.AddComponent<Animator>();
            }).ToArray();
        }

        // A tablet keypad: its keys in the order of PreOpUI.KeypadElementId.
        static GameObject Keypad(string name, Transform parent, PreOpUI preop)
        {
            GameObject keypad = Kit.Ui(name, parent);
            // Enum.GetNames gives the names in the order of their values, so the keys are made in
            // that order.
            foreach (string key in System.Enum.GetNames(typeof(PreOpUI.KeypadElementId)))
            {
                GameObject button = Press(key, keypad.transform, null);
                // The lambda captures this iteration's button, which tells OnTabletKeypad which
                // key was pressed.
                button.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => preop.OnTabletKeypad(button));
            }
            return keypad;
        }

        // One card comes up in place of another, as the card's buttons are wired to their transitions.
        static void Show(GameObject card, GameObject instead)
        {
            // Both objects need a UITransitionManager, which Switched adds to every panel.
            card.GetComponent<UITransitionManager>().TransitionTo("Visible");
            instead.GetComponent<UITransitionManager>().TransitionTo("Hidden");
        }
    }
}
