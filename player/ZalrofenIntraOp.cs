/*
 * Builds the intra-op balancing area of a Zalrofen scene in code and wires the buttons to the
 * handlers of `IntraOpUI`, `IntraOpStepManager` and `IntraOpTestStepManager`. `Build` makes a
 * two-view animated knee and a camera scroller. It then builds the balancing canvas and the test
 * card, and sets the references both step managers read. Both managers get the same cut planes
 * through `ZalrofenPreOp.Common`. Every object this area creates is listed in the shell's
 * `IntraOpObjects`. The managers come back tutorial first, then test.
 */
using System;
using IxroDor.Zalrofen;
using TMPro;
using UIFramework;
using UnityEngine;
using static IxroDor.Player.ZalrofenScene;

namespace IxroDor.Player
{
    // The intra-op ('Dynamic joint balancing') area of a Zalrofen scene: two bending knees (coronal, saggital), the
    // balancing screen (IntraOpUI) with its keypads, boxes and white rectangle, the test card, and the tutorial
    // and test step managers.
    public static class ZalrofenIntraOp
    {
        /// <summary>
        /// Returns the tutorial and test managers. All components are added to one "IntraOp" holder
        /// under the shell's managers.
        /// </summary>
        public static BaseStepManager[] Build(ZalrofenShell s)
        {
            Transform managers = new GameObject("IntraOp").transform;
            managers.SetParent(s.Managers, false);
            // Two view turns give two knee copies. View 0 is unturned at x = 0, and view 1 is
            // turned 90° about Y at x = `ViewSpacing`.
            PrepareImportedModel model = ZalrofenModel.Knees(managers.gameObject, s.World, true, Vector3.zero, new Vector3(0f, 90f, 0f));
            // The scroller gives view i the camera position at index i. Coronal therefore looks at
            // the unturned knee and Saggital at the turned one, so this view order must match the
            // turn order on the line above.
            WorldViewScroller scroller = ZalrofenModel.Scroller(managers.gameObject, s.Camera, ViewModeId.Coronal, ViewModeId.Saggital);
            GameObject ui = Stretch(Kit.Ui("IntraOpUI", s.Simulation));
            IntraOpStepManager tutorial = Add<IntraOpStepManager>(managers, "IntraOpStepManager");
            IntraOpTestStepManager test = Add<IntraOpTestStepManager>(managers, "IntraOpTestStepManager");

            // `IntraOpUI` lives on the holder, not on the canvas. The canvas is only handed to it
            // as `RootIntraOpUI`.
            IntraOpUI intraop = managers.gameObject.AddComponent<IntraOpUI>();
            intraop.ViewScroller = scroller;
            intraop.SimulationManagerRef = s.SimulationManager;
            intraop.ModelData = model;
            intraop.FemurRotationLimits = Asset<LimitationData>("FemurRotationLimits");
            intraop.TibiaRotationLimits = Asset<LimitationData>("TibiaRotationLimits");
            // The distance one keypad press moves an implant.
            intraop.MovementAmountPerKeypadStroke = 0.00005f;
            intraop.CanvasScalerRef = s.Scaler;
            intraop.WorldRenderCamera = s.Camera;
            intraop.AnchorManagementRef = s.Anchors;
            intraop.RootIntraOpUI = ui;
            Kit.States(ui, "Normal");
            Kit.Owner<UITransformation>(ui);

            intraop.FemurImplantSizeBox = Panel("FemurImplantSizeBox", ui.transform, ButtonStates);
            // The size texts start at "3" for the femur and "4" for the tibia. The plus and minus
            // buttons sit inside the same box as their text.
            intraop.FemurImplantSize = Tmp("FemurImplantSize", intraop.FemurImplantSizeBox.transform, "3");
            intraop.ButtonFemurSizeMinus = Press("ButtonFemurSizeMinus", intraop.FemurImplantSizeBox.transform, intraop.OnChangeFemurImplantSizeDown, "-");
            intraop.ButtonFemurSizePlus = Press("ButtonFemurSizePlus", intraop.FemurImplantSizeBox.transform, intraop.OnChangeFemurImplantSizeUp, "+");
            intraop.TibiaImplantSizeBox = Panel("TibiaImplantSizeBox", ui.transform, ButtonStates);
            intraop.TibiaImplantSize = Tmp("TibiaImplantSize", intraop.TibiaImplantSizeBox.transform, "4");
            intraop.ButtonTibiaSizeMinus = Press("ButtonTibiaSizeMinus", intraop.TibiaImplantSizeBox.transform, intraop.OnChangeTibiaImplantSizeDown, "-");
            intraop.ButtonTibiaSizePlus = Press("ButtonTibiaSizePlus", intraop.TibiaImplantSizeBox.transform, intraop.OnChangeTibiaImplantSizeUp, "+");

            // The top boxes: each text's box fades as a layer, and its last child is the highlight animator.
            intraop.LimbFlexion = TopBox("LimbFlexion", ui.transform, out intraop.LimbFlexionName, "Limb flexion");
            // Only the flexion box gets a background image. The parent of the returned text is the
            // box `TopBox` made, and the UI reaches that image as `LimbFlexionBoxBg`.
            intraop.LimbFlexion.transform.parent.gameObject.AddComponent<UnityEngine.UI.Image>();
            intraop.LimbFlexionBoxBg = Kit.Owner<UIImage>(intraop.LimbFlexion.transform.parent.gameObject);
            intraop.LimbVarus = TopBox("LimbVarus", ui.transform, out intraop.LimbVarusName, "Limb varus");
            intraop.PlanedVarus = TopBox("PlanedVarus", ui.transform, out intraop.PlanedVarusName, "Planned varus");
            intraop.CapturePoseTopLabel = Tmp("CapturePoseTopLabel", ui.transform, "Extension").gameObject;
            intraop.CapturePoseBottomLabel = Tmp("CapturePoseBottomLabel", ui.transform, "Flexion").gameObject;
            // The white rectangle's lines and corners stand on a layer over the whole canvas, placed from its bottom left.
            GameObject rectangle = Stretch(Kit.Ui("WhiteRectangle", s.Simulation));
            // There are eight pieces, named WhiteRectangle0 to WhiteRectangle7. They are handed
            // over in this order as `RectangleLinesTopToRight`.
            var lines = new GameObject[8];
            for (int i = 0; i < lines.Length; i++)
            {
                lines[i] = Kit.Ui("WhiteRectangle" + i, rectangle.transform);
                ((RectTransform)lines[i].transform).anchorMin = ((RectTransform)lines[i].transform).anchorMax = Vector2.zero;
            }
            intraop.RectangleLinesTopToRight = lines;
            intraop.BottomBottomLine = Kit.Ui("BottomBottomLine", ui.transform);
            Kit.States(intraop.BottomBottomLine, "Normal");
            Kit.Owner<UITransformation>(intraop.BottomBottomLine);

            // Each name here must equal a public `IntraOpUI` field, because `Button` stores the
            // new button through that field's name.
            Button(intraop, ui, "ButtonTopMoveUp", intraop.OnKeypadTop_ArrowTop);
            Button(intraop, ui, "ButtonTopMoveDown", intraop.OnKeypadTop_ArrowBottom);
            Button(intraop, ui, "ButtonTopMoveLeft", intraop.OnKeypadTopLeft);
            Button(intraop, ui, "ButtonTopMoveRight", intraop.OnKeypadTopRight);
            Button(intraop, ui, "ButtonBottomMoveUp", intraop.OnKeypadBottom_ArrowTop);
            Button(intraop, ui, "ButtonBottomMoveDown", intraop.OnKeypadBottom_ArrowBottom);
            Button(intraop, ui, "ButtonKeypadTopRotateLeft", intraop.OnKeypadTopRotationLeft);
            Button(intraop, ui, "ButtonKeypadTopRotateRight", intraop.OnKeypadTopRotationRight);
            Button(intraop, ui, "ButtonKeypadBottomRotateLeft", intraop.OnKeypadBottomLeft);
            Button(intraop, ui, "ButtonKeypadBottomRotateRight", intraop.OnKeypadBottomRight);
            Button(intraop, ui, "IPAD_ButtonKeypadSaggitalFemurRotateLeft", intraop.OnKeypadTopRotationLeft_SaggitalView);
            Button(intraop, ui, "IPAD_ButtonKeypadSaggitalFemurRotateRight", intraop.OnKeypadTopRotationRight_SaggitalView);
            Button(intraop, ui, "IPAD_ButtonKeypadSaggitalTibiaRotateLeft", intraop.OnKeypadBottomLeft_SaggitalView);
            Button(intraop, ui, "IPAD_ButtonKeypadSaggitalTibiaRotateRight", intraop.OnKeypadBottomRight_SaggitalView);
            Button(intraop, ui, "ButtonCapture", intraop.OnCapturePose);
            // Both change-view buttons call the same handler.
            Button(intraop, ui, "ButtonChangeView", intraop.OnChangeBoneView);
            Button(intraop, ui, "ButtonChangeViewReverse", intraop.OnChangeBoneView);
            // The Next and Previous buttons on the balancing screen drive the tutorial manager.
            // The paging buttons of the test's tutorial overlay drive the test manager.
            intraop.ButtonNext = Press("ButtonNext", ui.transform, tutorial.Next, "NEXT");
            intraop.ButtonPrevious = Press("ButtonPrevious", ui.transform, tutorial.Previous, "PREVIOUS");

            intraop.TestModeTutorialUI = Stretch(Kit.Ui("TestModeTutorialUI", ui.transform));
            // The overlay starts inactive.
            intraop.TestModeTutorialUI.SetActive(false);
            // The page panel's states "1" to "4" hold one page each, and `Pages` fills them.
            intraop.TestModeUIStateManager = Panel("TestModeTutorialPages", intraop.TestModeTutorialUI.transform, "1", "2", "3", "4");
            Pages(intraop.TestModeUIStateManager, "The test: balance the knee's gaps with no step to follow.",
                "The keypads move and turn the femoral (top) and tibial (bottom) components; the boxes show the cuts and gaps.",
                "Change view bends the knee between extension and flexion; capture keeps the gaps of the pose.",
                "The card tells what each test step asks for. Finish scores the step.");
            intraop.NextTutorialTestScreenButton = Press("NextTutorialPage", intraop.TestModeTutorialUI.transform, test.OnNextTutorialScreen, "NEXT");
            intraop.PreviousTutorialTestScreenButton = Press("PreviousTutorialPage", intraop.TestModeTutorialUI.transform, test.OnPreviousTutorialScreen, "BACK");
            Press("SkipTutorial", intraop.TestModeTutorialUI.transform, test.OnSkipTutorialScreen, "SKIP");
            intraop.ViewButtons = Stretch(Kit.Ui("ViewButtons", ui.transform));
            Press("CoronalView", intraop.ViewButtons.transform, test.SetToCoronalView, "Coronal");
            Press("SaggitalView", intraop.ViewButtons.transform, test.SetToSaggitalView, "Saggital");
            IntraopTestCardUI card = intraop.TestCardUIRef = managers.gameObject.AddComponent<IntraopTestCardUI>();
            // The ranges are read from the IntraopTestRanges text asset into the card's serialized
            // fields. The references below are assigned afterwards, so the load cannot replace
            // them.
            JsonUtility.FromJsonOverwrite(Resources.Load<TextAsset>("IntraopTestRanges").text, card);
            card.IntraOpUIRef = intraop;
            // The card panel switches between Hidden and Visible. CLOSE hides it, EXIT submits the
            // test results, and the CARD button on the main canvas brings it back.
            card.RootUI = Panel("IntraopTestCard", ui.transform, "Hidden", "Visible");
            card.CardTitle = Tmp("CardTitle", card.RootUI.transform, "");
            card.CardText = Tmp("CardText", card.RootUI.transform, "");
            Press("CloseCard", card.RootUI.transform, card.HideCard, "CLOSE");
            Press("ExitTest", card.RootUI.transform, test.OnSubmitResultsAndExit, "EXIT");
            intraop.BringCardUp = Press("ShowStepCard", ui.transform, intraop.OnShowCurrentStepCard, "CARD");
            Complete(intraop, ui.transform);

            tutorial.IntraOpUIRef = intraop;
            tutorial.ViewScrollerRef = scroller;
            tutorial.SimulationRef = s.SimulationManager;
            // The tutorial gets an `Animator` on the shared holder.
            tutorial.AnimationController = managers.gameObject.AddComponent<Animator>();
            tutorial.StepDataRef = Asset<StepData>("IntraOpSteps");
            test.IntraOpUIRef = intraop;
            test.ViewScrollerRef = scroller;
            test.SimulationRef = s.SimulationManager;
            test.SwipeManagerRef = s.Swipes;
            test.PreOpSelectModelRef = s.Highlights;
            test.FlashRef = s.Flash;
            test.TestCardUIRef = card;
            // The cut planes are built once and passed to both managers, so the tutorial and the
            // test share the same `PlaneCSG` objects.
            PlaneCSG[] csg = ZalrofenPreOp.Cuts(managers, model);
            foreach (BaseStepManager manager in new BaseStepManager[] { tutorial, test })
            {
                ZalrofenPreOp.Common(manager, s, model, csg);
            }
            s.IntraOpObjects.Add(managers.gameObject);
            s.IntraOpObjects.Add(ui);
            s.IntraOpObjects.Add(rectangle);
            // Each knee view root is listed here too. These roots are parented to the world, not
            // to the holder.
            s.IntraOpObjects.AddRange(model.RootViews);
            return new BaseStepManager[] { tutorial, test };
        }

        /// <summary>
        /// Creates a button named after an `IntraOpUI` field and stores it in that field by
        /// reflection. If no public field has that name, `GetField` returns null and the `SetValue`
        /// call throws.
        /// </summary>
        static void Button(IntraOpUI intraop, GameObject ui, string name, Action onClick)
        {
            typeof(IntraOpUI).GetField(name).SetValue(intraop, Press(name, ui.transform, onClick));
        }

        // The text of each tutorial page, one page a state.
        static void Pages(GameObject pages, params string[] texts)
        {
            UIText text = Kit.Owner<UIText>(pages);
            text.DefaultState.Text.Value = texts[0];
            for (int i = 1; i < texts.Length; i++)
            {
                Kit.Set(text.GetState((i + 1).ToString()).Text, texts[i]);
            }
        }

        // A top box: its value and name texts, and the highlight animator as its last child.
        static TextMeshProUGUI TopBox(string name, Transform parent, out TextMeshProUGUI label, string text)
        {
            GameObject box = Switched(Kit.Ui(name + "Box", parent), "Normal");
            // The value text is a direct child of the box. That is what lets a caller reach the
            // box through the text's parent.
            TextMeshProUGUI value = Tmp(name, box.transform, "0°");
            label = Tmp(name + "Name", box.transform, text);
            Kit.Ui(name + "Highlight", box.transform).AddComponent<Animator>();
            return value;
        }
    }
}
