/*
 * Runs the intraop planning screen for the femur and tibia implants. Keypad handlers move or
 * rotate the implant models, then report the action to StepManagerRef, rebuild the CSG, remeasure
 * through the shared JointMeasurements and FlexionExtensionMeasurements instances, and refresh the
 * display. Awake wraps each of the four coronal and sagittal implant roots in a new anchor parent,
 * and snapshots save and restore both levels. UpdateTextBoxes is the common refresh: it fills the
 * gap, capture and angle boxes, runs the animated limb flexion and varus counters, and shows the
 * readouts only while the counted flexion is in range. Update redraws a marker rectangle every
 * frame.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Xml.Serialization;
using UIFramework;

namespace IxroDor.Zalrofen
{
    /// <summary>
    /// Every handler that changes geometry ends with the same tail: report the step action,
    /// ApplyCSG, set custom values, MeasureDistances, apply corrections, UpdateTextBoxes, then
    /// increment CustomSubStepId. New handlers should keep that order so the measurements and boxes
    /// reflect the change just made.
    /// </summary>
    public class IntraOpUI : BaseOpUI
    {
        /// <summary>
        /// Used together with WorldRenderCamera by UIHelpers.GetCanvasPointFrom3d to turn the 3D
        /// rectangle markers into canvas coordinates on every frame.
        /// </summary>
        public CanvasScaler CanvasScalerRef;
        public Camera WorldRenderCamera;

        public GameObject RootIntraOpUI;
        public GameObject TabletLearnCardUI;
        /// <summary>
        /// The learn card labels are rewritten in UpdateTextBoxes only on tablets in InterOp mode,
        /// from one of the first three TestRangesPerStep entries.
        /// </summary>
        public TextMeshProUGUI LearnCard_Extension;
        public TextMeshProUGUI LearnCard_Flexion;
        public TextMeshProUGUI LearnCard_Alignment;
        
        // NOTE: Array for chaning the ui based on view changes! (for the saggital view)
        public GameObject[] HiddenForSaggitalOnlyUI;
        /// <summary>
        /// Counterpart of HiddenForSaggitalOnlyUI. SetDefault hides these, and OnUIBoxesOutOfScreen
        /// shows them in every view other than Coronal, VirtualFront included.
        /// </summary>
        public GameObject[] VisibleForSaggitalOnlyUI;
    
        /// <summary>
        /// Each needs a UITransitionManager with a "Left" or "Right" state, which
        /// PlayUIBoxesAnimationLeftRight triggers.
        /// </summary>
        public GameObject LeftUIAnimator;
        public GameObject RightUIAnimator;


        #region Textboxes at top

        /// <summary>
        /// Last clamped value the flexion counter displayed. The next UpdateTextBoxes animates from
        /// here instead of parsing the label, because the label shows only the absolute value and
        /// would lose the extension sign.
        /// </summary>
        private float currentTextboxLimbFlexionAngle = 0f;
        /// <summary>
        /// Handles of the running counter coroutines. UpdateTextBoxes stops them before starting
        /// new ones, so two counters never write the same label at once.
        /// </summary>
        private Coroutine limbFlexionCounter;
        private Coroutine limbVarusCounter;
        public TextMeshProUGUI LimbFlexion;
        public TextMeshProUGUI LimbFlexionName;
        /// <summary>
        /// Recoloured by ApplyLimbFlextionBgColour: dark grey when the flexion value is 0 or more,
        /// white when it is negative (extension).
        /// </summary>
        public UIImage LimbFlexionBoxBg;
        /// <summary>
        /// Looked up on every access as the last child under the flexion text's parent.
        /// GetComponent yields null if that child carries no Animator, so the box's child order
        /// matters.
        /// </summary>
        public Animator LimpFlexionAnimator { get
            {
                return LimbFlexion.transform.parent.GetChild(LimbFlexion.transform.parent.childCount-1).GetComponent<Animator>();
            } }

        /// <summary>
        /// UpdateTextBoxes parses this label back into a number, so only values written in the
        /// counter's format, such as "5°", may be put here.
        /// </summary>
        public TextMeshProUGUI LimbVarus;
        /// <summary>
        /// Shows the rounded magnitude of femur varus/valgus minus tibial varus/valgus.
        /// PlanedVarusName says varus when that difference is positive.
        /// </summary>
        public TextMeshProUGUI PlanedVarus;
        public TextMeshProUGUI LimbVarusName;
        public TextMeshProUGUI PlanedVarusName;

        /// <summary>
        /// Capture boxes. The top pair holds the captured extension gaps (medial left, lateral
        /// right) and the bottom pair the flexion gaps. Whether a box is active is what marks a
        /// capture as existing, for snapshots and for the refresh alike.
        /// </summary>
        public TextMeshProUGUI CapturedTextValueTopLeft;
        public TextMeshProUGUI CapturedTextValueTopRight;

        public TextMeshProUGUI CapturedTextValueBottomLeft;
        public TextMeshProUGUI CapturedTextValueBottomRight;

        /// <summary>
        /// Angle readouts: the top pair shows a femur angle and the bottom pair a tibia angle. The
        /// value is always shown unsigned, and the direction word comes from the JointMeasurements
        /// name helpers.
        /// </summary>
        public TextMeshProUGUI CapturedValueNameTop;
        public TextMeshProUGUI CapturedValueNameBottom;
        public TextMeshProUGUI CapturedValueTop;
        public TextMeshProUGUI CapturedValueBottom;
        /// <summary>
        /// Uses the same last-child lookup as LimpFlexionAnimator, here for the limb varus box.
        /// </summary>
        public Animator LimbVarusAnimator 
            { get {

                    return LimbVarus.transform.parent.GetChild(LimbVarus.transform.parent.childCount - 1).GetComponent<Animator>();
                }
                }
        /// <summary>
        /// Uses the same last-child lookup, here for the planned varus box.
        /// </summary>
        public Animator PlanedVarusAnimator
            { get {

                    return PlanedVarus.transform.parent.GetChild(PlanedVarus.transform.parent.childCount - 1).GetComponent<Animator>();
                }
                }
        #endregion

        #region Midabdle textVariables
        /// <summary>
        /// Gap readouts in mm. The top row holds femur distances (distal in extension, posterior in
        /// the flexion sub view), the middle row the flexion or extension gap, and the bottom row
        /// tibia distances. The left column is medial and the right column lateral.
        /// </summary>
        public TextMeshProUGUI LeftMidTop; // Femure (or both if confused in saggital plane);
        public TextMeshProUGUI LeftMidMid;
        public TextMeshProUGUI LeftMidBottom; // both

        public TextMeshProUGUI RightMidTop;
        public TextMeshProUGUI RightMidMid;
        public TextMeshProUGUI RightMidBottom;
        #endregion

        #region Smaller UIBoxes
        /// <summary>
        /// Tablet sagittal angle boxes. UpdateTextBoxes fills them on every tablet refresh when
        /// DeviceOrientationManagerRef exists, whatever view is active.
        /// </summary>
        public TextMeshProUGUI IPAD_Saggital_CapturedValueNameTop;
        public TextMeshProUGUI IPAD_Saggital_CapturedValueNameBottom;
        public TextMeshProUGUI IPAD_Saggital_CapturedValueTop;
        public TextMeshProUGUI IPAD_Saggital_CapturedValueBottom;
        #endregion



        #region ToggableButtonGuis

        /// <summary>
        /// The buttons below are switched through UITransitionManager or UIStateManager state names
        /// such as "Disabled", "Normal" and "Hidden", so each object needs the matching component
        /// and states.
        /// </summary>
        public GameObject CaptureValuesPopup;
        public GameObject ButtonTopMoveLeft;
        public GameObject ButtonTopMoveRight;
        public GameObject ButtonTopMoveUp;
        public GameObject ButtonTopMoveDown;
        public GameObject ButtonBottomMoveUp;
        public GameObject ButtonBottomMoveDown;

        public GameObject ButtonKeypadTopRotateLeft;
        public GameObject ButtonKeypadTopRotateRight;
        public GameObject ButtonKeypadBottomRotateLeft;
        public GameObject ButtonKeypadBottomRotateRight;

        // NOTE: IDP = FEMUR
        public GameObject IPAD_ButtonKeypadSaggitalFemurRotateLeft;
        public GameObject IPAD_ButtonKeypadSaggitalFemurRotateRight;

        // NOTE: IDP = TIBIA
        public GameObject IPAD_ButtonKeypadSaggitalTibiaRotateLeft;
        public GameObject IPAD_ButtonKeypadSaggitalTibiaRotateRight;


        public GameObject ButtonChangeView;
        public GameObject ButtonChangeViewReverse;

        public GameObject ButtonNext;
        public GameObject ButtonPrevious;
        public GameObject ButtonCapture;

        #endregion


        #region WhiteRect

        public GameObject TopBoneLine;
        public GameObject BottomBottomLine;

        /// <summary>
        /// Indices 0 to 3 are the four edge bars and 4 to 7 the corner markers placed by
        /// UpdateWhiteRectangle, so the array needs at least eight entries. SetRectangleVisiblityTo
        /// toggles every entry.
        /// </summary>
        public GameObject[] RectangleLinesTopToRight;

        /// <summary>
        /// Gate that is ANDed into SetRectangleVisiblityTo. updateTextBoxVisible sets it to
        /// limbFlexionInRange, so the rectangle cannot be shown while the limb flexion is out of
        /// range.
        /// </summary>
        private bool rectangleVisibleOverride = false;
        #endregion

        #region Testmode UI stuff
        public GameObject TestModeTutorialUI;
        public GameObject TestModeUIStateManager;
        public GameObject NextTutorialTestScreenButton;
        public GameObject PreviousTutorialTestScreenButton;

        public GameObject TestCardRootUI;
        /// <summary>
        /// Supplies TestRangesToUse and TestRangesPerStep for the varus target and the learn card,
        /// and shows the current step card.
        /// </summary>
        public IntraopTestCardUI TestCardUIRef;
        #endregion

        /// <summary>
        /// Reset to 0 by SetDefault.
        /// </summary>
        public int CurrentTestStep = 0;

        /// <summary>
        /// Taken at the end of Awake, after the anchors exist, and restored by SetDefault. It holds
        /// transforms and sizes only, not captured gap values.
        /// </summary>
        public SnapshotStepData DefaultValuesAtStartOfApp;

        public GameObject PasteValuesUI;
        /// <summary>
        /// Selects flexion (posterior markers and measurements) or extension (distal) in the
        /// coronal view. Most handlers and UpdateTextBoxes branch on it, and onKeypadArrow flips it
        /// for the length of a left/right press.
        /// </summary>
        public bool IsAngleFlexionSubView = false;

        #region Implant size ui

        public GameObject NotchingOverhangErrorUI;

        public GameObject ButtonFemurSizePlus;
        public GameObject ButtonFemurSizeMinus;

        public GameObject ButtonTibiaSizePlus;
        public GameObject ButtonTibiaSizeMinus;

        public GameObject FemurImplantSizeBox;
        public GameObject TibiaImplantSizeBox;
        #endregion

        #region Min ranges (which normaly are 0, but may change for some hidden intraop steps)
        /// <summary>
        /// Reset to 0 by SetDefault.
        /// </summary>
        public float MinFlxAngle;
        #endregion

        #region Best updated values for certain inter tests
        // for interop steps 20-24 (flexion stablety step add this value to the measure valgus / varus)
        public float BestUpdatedValueForFlxAngle;
        /// <summary>
        /// Passed to JointMeasurements.MeasureDistances on every measurement this class triggers.
        /// </summary>
        public float BestUpdatedLimpVarus = 0f;
        #endregion


        public AnchorDragger AnchorManagementRef;

        /// <summary>
        /// Both need a TextMeshProUGUI. On capture, the label of the sub view being captured is
        /// tinted and the other one is reset to white.
        /// </summary>
        public GameObject CapturePoseTopLabel;
        public GameObject CapturePoseBottomLabel;



        /// <summary>
        /// Must reparent the implant roots before StoreStepsnashotValues reads transform.parent.
        /// Otherwise the snapshot's anchor fields would record the models' original parents instead
        /// of the new anchors.
        /// </summary>
        void Awake()
        {
            // Index 0 holds the coronal view models and index 1 the sagittal ones.
            CoronalViewRootFemurImplant = ModelData.MoveImplantFemur[0];
            CoronalViewRootTibiaImplant = ModelData.MoveImplantTibia[0];

            SaggitalViewRootFemurImplant = ModelData.MoveImplantFemur[1];
            SaggitalViewRootTibiaImplant = ModelData.MoveImplantTibia[1];


            // NOTE: add new anchors after because other things may seek the unity parent for transforms.
            var anchors = new GameObject[4];
            // Same order as the anchors array, so anchors[i] wraps actualModels[i].
            GameObject[] actualModels = new GameObject[] {CoronalViewRootFemurImplant, CoronalViewRootTibiaImplant, SaggitalViewRootFemurImplant, SaggitalViewRootTibiaImplant};
            for(int i = 0; i < 4; i++)
            {
                anchors[i] = new GameObject("Anchor");
                anchors[i].transform.SetParent(actualModels[i].transform.parent);
                // The anchor takes the model's old parent, unit local scale and the model's world
                // pose. SetParent keeps world position by default, so the model does not move on
                // screen when it is put under the anchor.
                anchors[i].transform.localScale = Vector3.one;
                anchors[i].transform.position = actualModels[i].transform.position;
                anchors[i].transform.rotation = actualModels[i].transform.rotation;
                anchors[i].transform.localRotation = actualModels[i].transform.localRotation;

                actualModels[i].transform.SetParent(anchors[i].transform);

            }

            DefaultValuesAtStartOfApp = StoreStepsnashotValues();
        }

        /// <summary>
        /// Returns the screen to its start state. It restores the Awake snapshot, resets the sub
        /// view and the view-dependent UI, hides the capture boxes, and ends with a full
        /// UpdateTextBoxes refresh.
        /// </summary>
        public void SetDefault()
        {
            CurrentTestStep = 0;



            MinFlxAngle = 0f;


            IsAngleFlexionSubView = false;

            // Restores transforms and implant sizes but not capture box visibility, since
            // resetCapturedValues defaults to false. The capture boxes are hidden separately
            // further down.
            RestoreSnapshotState(DefaultValuesAtStartOfApp);
            


            // Copy and paste UI is switched to "Disabled" and the view buttons are hidden until
            // something re-enables them.
            PasteValuesUI.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Disabled", true);

            ViewButtons.SetActive(false);


            ActiveViewForTestModeVisual.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Coronal", true);
            NotchingOverhangErrorUI.SetActive(false);
            ButtonChangeView.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Disabled", true);
            ButtonChangeViewReverse.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Disabled", true);

            // Puts the view-dependent UI into its coronal layout, matching the "Coronal" state set
            // just above.
            for (int i = 0; i < HiddenForSaggitalOnlyUI.Length; i++)
            {
                HiddenForSaggitalOnlyUI[i].SetActive(true);
            }
            for (int i = 0; i < VisibleForSaggitalOnlyUI.Length; i++)
            {
                VisibleForSaggitalOnlyUI[i].SetActive(false);
            }

            // SetRectangleVisiblityTo ANDs this with rectangleVisibleOverride, which is only set
            // to true after this call. The final visibility is decided again by
            // updateTextBoxVisible inside UpdateTextBoxes.
            SetBlueLineVisiblityTo(true);
            SetRectangleVisiblityTo(true);

            // Phones hide the size boxes by changing the visibility of the active appearance
            // state. Other devices switch them to their "Disabled" state.
            if (DeviceScreenManager.DeviceMode == DeviceModeId.Phone)
            {
                FemurImplantSizeBox.GetComponent<UIAppearence>().GetActiveState().Visibility.Value = UIVisibility.HiddenController;
                TibiaImplantSizeBox.GetComponent<UIAppearence>().GetActiveState().Visibility.Value = UIVisibility.HiddenController;
            }
            else
            {
                FemurImplantSizeBox.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Disabled", true);
                TibiaImplantSizeBox.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Disabled", true);
            }

            rectangleVisibleOverride = true;


            // NOTE: Undo step manager bug.
            CapturedTextValueTopLeft.gameObject.SetActive(false);
            // With all four capture boxes inactive, UpdateTextBoxes treats both captures as absent
            // and restores full gap row opacity.
            CapturedTextValueTopRight.gameObject.SetActive(false);
            CapturedTextValueBottomLeft.gameObject.SetActive(false);
            CapturedTextValueBottomRight.gameObject.SetActive(false);


            // NOTE: Force call UI textboxes 
            // -- Pre ref appstartup not set issue ios and background build issue.
            PlanedVarus.text = "";
            PlanedVarusName.text = "Planned Valgus";

            // In IntraOpTestMode the limb varus box is drawn at 60% opacity. Every other mode uses
            // full opacity.
            if(StepManagerRef.AppStartupRef.ActiveMode == OperationMode.IntraOpTestMode)
            {
                LimbVarusName.transform.parent.GetComponent<UIAppearence>().LayerAlpha = 0.6f;
            }
            else
            {
                LimbVarusName.transform.parent.GetComponent<UIAppearence>().LayerAlpha = 1f;
            }

            // Measures the restored geometry, refreshes every box and starts the counters from
            // their current labels.
            UpdateTextBoxes();
        }

        void Update()
        {
            // Redrawn every frame so the rectangle follows the projected markers while the models
            // or the camera move. Each call does six name lookups.
            UpdateWhiteRectangle();
        }

        public void StopAllHighlightAnimations()
        {
            StopHighlightAnimation(LimbVarusAnimator);
            StopHighlightAnimation(LimpFlexionAnimator);
            StopHighlightAnimation(PlanedVarusAnimator);
        }

        public void SetBlueLineVisiblityTo(bool visible)
        {
            TopBoneLine.SetActive(visible);
            BottomBottomLine.SetActive(visible);
        }
        public void SetRectangleVisiblityTo(bool visible)
        {
            // Can hide the rectangle at any time but shows it only while the override is true.
            // Example: override false and visible true leaves all eight elements inactive.
            visible = rectangleVisibleOverride && visible;
            for (int i = 0; i < RectangleLinesTopToRight.Length; i++)
            {
                RectangleLinesTopToRight[i].SetActive(visible);
            }
        }

        public void PlayUIBoxesAnimationLeftRight()
        {
            LeftUIAnimator.GetComponent<UITransitionManager>().TransitionTo("Left");
            RightUIAnimator.GetComponent<UITransitionManager>().TransitionTo("Right");
        }
        /// <summary>
        /// Intended to run once the side boxes have slid off screen, so the coronal and sagittal
        /// layouts swap out of sight. Coronal shows HiddenForSaggitalOnlyUI, and every other view
        /// shows VisibleForSaggitalOnlyUI.
        /// </summary>
        public void OnUIBoxesOutOfScreen()
        {
            // switch to bottom ui boxes
            for (int i = 0; i < HiddenForSaggitalOnlyUI.Length; i++)
            {
                HiddenForSaggitalOnlyUI[i].SetActive(ViewScroller.ActiveView == ViewModeId.Coronal);
            }
            for (int i = 0; i < VisibleForSaggitalOnlyUI.Length; i++)
            {
                VisibleForSaggitalOnlyUI[i].SetActive(ViewScroller.ActiveView != ViewModeId.Coronal);
            }
            UpdateTextBoxes();
        }


        /// <summary>
        /// Shared body of the six translation buttons. It moves the femur (top presses and every
        /// left/right press) or the tibia (bottom presses) by one keypad step, then runs the common
        /// measure-and-refresh tail. top_ is not consulted for MoveLeft and MoveRight.
        /// </summary>
        void onKeypadArrow(bool top_, OpStepActionId direction_)
        {


            // Left/right presses run with IsAngleFlexionSubView inverted and flip it back at the
            // end. SaveCurrentValues, the corrections and UpdateTextBoxes inside this call
            // therefore all see the other sub view.
            bool isLeftOrRight = direction_ == OpStepActionId.MoveLeft || direction_ == OpStepActionId.MoveRight;
            if (isLeftOrRight)
            {

                IsAngleFlexionSubView = !IsAngleFlexionSubView;

            }


            FlexionExtensionMeasurements.Instance.SaveCurrentValues(this);
            Vector3 anchorOffset = Vector3.zero;

            // Each offset has a single non-zero axis equal to MovementAmountPerKeypadStroke × 100.
            // For a stroke of 0.01, every vector is 1 unit long.
            Vector3 horizontalOffset = new Vector3(MovementAmountPerKeypadStroke * 100f, 0f, 0f);
            Vector3 verticalOffset = new Vector3(0f, MovementAmountPerKeypadStroke * 100f, 0f);
            Vector3 depthOffset = new Vector3(0f, 0f, MovementAmountPerKeypadStroke * 100f);

            // reverse if down / left
            switch (direction_)
            {
                // MoveDown, BottomMoveDown and MoveLeft negate all three offsets. MoveUp,
                // MoveRight and BottomMoveUp keep them positive.
                case OpStepActionId.MoveDown:           //coronalTop
                case OpStepActionId.BottomMoveDown:     //coronalBottom
                case OpStepActionId.MoveLeft:       //saggital
                    horizontalOffset = -horizontalOffset;
                    verticalOffset = -verticalOffset;
                    depthOffset = -depthOffset;
                    break;
            }
            if (isLeftOrRight)
            {
                if (IsAngleFlexionSubView)
                {


                    // Negating the already direction-adjusted vectors sends MoveRight (0,0,−h) as
                    // the first argument and (−h,0,0) as the third, while MoveLeft sends (0,0,h)
                    // and (h,0,0). The middle argument stays zero.
                    ApplyFemurWorldAxisOffset(-depthOffset, anchorOffset, -horizontalOffset);
                }
                else
                {
                    ApplyFemurWorldAxisOffset(-depthOffset, anchorOffset, -horizontalOffset); // FOR HORIZONTAL

                }
                

            }
            else if (top_)
            {

                // In the coronal flexion sub view the middle argument is zero, so a top press
                // sends no depth offset there. Every other case passes depthOffset.
                if (ViewScroller.ActiveView == ViewModeId.Coronal && IsAngleFlexionSubView)
                {
                    ApplyFemurWorldAxisOffset(verticalOffset, anchorOffset, verticalOffset);  // NOTE: edge case for the coronal flexion extension axis medial collateral
                }
                else
                {


                    ApplyFemurWorldAxisOffset(verticalOffset, depthOffset, verticalOffset);

                    
                }

            }
            else
            {
                // Bottom presses move the tibia with the depth offset negated relative to the
                // femur top press. Example: BottomMoveUp sends (0,h,0) and (0,0,−h).
                ApplyTibiaWorldAxisOffset(verticalOffset, -depthOffset, verticalOffset); //  BottomVertical


            }

            // Measurement runs only after the move, the step action and the CSG rebuild, so its
            // values reflect this press.
            StepManagerRef.OnStepActionPerformed(direction_);


            StepManagerRef.ApplyCSG();


            // Receives true only in InterOp mode. InterOp then copies the custom values into the
            // gap measurements, and every other mode applies offset corrections against the values
            // saved at the start of this call.
            JointMeasurements.Instance.SetCustomValuesForStepAndAction(StepManagerRef.AppStartupRef.ActiveMode == OperationMode.InterOp);
            JointMeasurements.Instance.MeasureDistances(this, BestUpdatedLimpVarus);

            if (StepManagerRef.AppStartupRef.ActiveMode == OperationMode.InterOp)
            {
                FlexionExtensionMeasurements.Instance.ApplyCustomValues(JointMeasurements.Instance);
            }
            else
            {
                FlexionExtensionMeasurements.Instance.ApplyOffsetCorrections(this);
            }


            UpdateTextBoxes();
            
            // Incremented after the refresh, so the next press on any keypad handler uses the next
            // sub-step id.
            JointMeasurements.Instance.CustomSubStepId++;


            if (isLeftOrRight)
            {
                IsAngleFlexionSubView = !IsAngleFlexionSubView;

            }


        }
        /// <summary>
        /// Thin button wrappers: each fixes the targeted bone through top_ and the direction
        /// through the action id.
        /// </summary>
        public void OnKeypadTop_ArrowTop()
        {
            onKeypadArrow(true, OpStepActionId.MoveUp);
        }
        public void OnKeypadTop_ArrowBottom()
        {
            onKeypadArrow(true, OpStepActionId.MoveDown);
        }
        public void OnKeypadBottom_ArrowTop()
        {
            onKeypadArrow(false, OpStepActionId.BottomMoveUp);
        }
        public void OnKeypadBottom_ArrowBottom() { 
            onKeypadArrow(false, OpStepActionId.BottomMoveDown);

        }

        // NOTE: LEFT MIDDLE BUTTONS
        public void OnKeypadTopRight()
        {
            onKeypadArrow(true, OpStepActionId.MoveRight);
        }

        public void OnKeypadTopLeft()
        {
            onKeypadArrow(true, OpStepActionId.MoveLeft);
        }

        // NOTE: ANGLE FLEXION (coronal femur) MIDDLE LEFT
        public void OnKeypadTopRotationLeft()
        {
            // Rotates the femur one keypad step: about z in Coronal extension, about y in the
            // coronal flexion sub view, and about x in Saggital and VirtualFront. Any other view
            // rotates nothing but still reports RotationLeft and remeasures.
            FlexionExtensionMeasurements.Instance.SaveCurrentValues(this);

            if (ViewScroller.ActiveView == ViewModeId.Coronal)
            {
                // Anchor positions are saved and copied from the bone for the active editor mode
                // before rotating, and RestoreAnchorPositions after the branches puts them back.
                // Any new branch has to keep that bracket.
                StepManagerRef.AnchorManagementRef.TemporarySaveAllAnchorPositionsAndCopyFromBone(ImplantViewEditorModeId.FemurTopBoneCoronal);

                if (IsAngleFlexionSubView == false)
                {

                    // Left in extension turns by −RotationAmountPerKeypadStroke with axis
                    // (0,0,−1). In the flexion sub view it turns by +amount about y with axis
                    // (0,−1,0), so the Euler delta and the axis vector carry opposite signs there.
                    ApplyRotationOnAllModelViews(new Vector3(0, 0f, -RotationAmountPerKeypadStroke), new Vector3(0f, 0f, -1f),BoneType.Femur);
                }
                else
                {
                    ApplyRotationOnAllModelViews(new Vector3(0, RotationAmountPerKeypadStroke, 0), new Vector3(0f, -1f, 0f),BoneType.Femur);

                }
            }
            else if (ViewScroller.ActiveView == ViewModeId.Saggital || ViewScroller.ActiveView == ViewModeId.VirtualFront)
            {
                StepManagerRef.AnchorManagementRef.TemporarySaveAllAnchorPositionsAndCopyFromBone(ImplantViewEditorModeId.FemurTopBoneSaggital);

                // Sagittal and VirtualFront both rotate about x by +amount with axis (1,0,0).
                ApplyRotationOnAllModelViews(new Vector3(RotationAmountPerKeypadStroke, 0, 0), new Vector3(1f, 0f, 0f),BoneType.Femur);

            }
            StepManagerRef.AnchorManagementRef.RestoreAnchorPositions();

            StepManagerRef.OnStepActionPerformed(OpStepActionId.RotationLeft);

            StepManagerRef.ApplyCSG();


            // Same measure-and-refresh tail as onKeypadArrow.
            JointMeasurements.Instance.SetCustomValuesForStepAndAction(StepManagerRef.AppStartupRef.ActiveMode == OperationMode.InterOp);
            JointMeasurements.Instance.MeasureDistances(this, BestUpdatedLimpVarus);

            if (StepManagerRef.AppStartupRef.ActiveMode == OperationMode.InterOp)
            {
                FlexionExtensionMeasurements.Instance.ApplyCustomValues(JointMeasurements.Instance);
            }
            else
            {
                FlexionExtensionMeasurements.Instance.ApplyOffsetCorrections(this);
            }

            UpdateTextBoxes();
            JointMeasurements.Instance.CustomSubStepId++;
        }
        // NOTE: ANGLE FLEXION (coronal femur) MIDDLE RIGHT
        public void OnKeypadTopRotationRight()
        {
            // Mirror of OnKeypadTopRotationLeft, with every Euler delta and axis sign reversed and
            // RotationRight reported.
            FlexionExtensionMeasurements.Instance.SaveCurrentValues(this);

            if (ViewScroller.ActiveView == ViewModeId.Coronal)
            {
                StepManagerRef.AnchorManagementRef.TemporarySaveAllAnchorPositionsAndCopyFromBone(ImplantViewEditorModeId.FemurTopBoneCoronal);

                if (IsAngleFlexionSubView == false)
                {
                   ApplyRotationOnAllModelViews(new Vector3(0, 0f, RotationAmountPerKeypadStroke), new Vector3(0f, 0f, 1f),BoneType.Femur);

                }else
                {

                   ApplyRotationOnAllModelViews(new Vector3(0, -RotationAmountPerKeypadStroke, 0), new Vector3(0f, 1f, 0f),BoneType.Femur);
                }




            }
            else if (ViewScroller.ActiveView == ViewModeId.Saggital || ViewScroller.ActiveView == ViewModeId.VirtualFront)
            {
                StepManagerRef.AnchorManagementRef.TemporarySaveAllAnchorPositionsAndCopyFromBone(ImplantViewEditorModeId.FemurTopBoneSaggital);

                ApplyRotationOnAllModelViews(new Vector3(-RotationAmountPerKeypadStroke, 0, 0), new Vector3(-1f, 0f, 0f),BoneType.Femur);

            }
            StepManagerRef.AnchorManagementRef.RestoreAnchorPositions();


            StepManagerRef.OnStepActionPerformed(OpStepActionId.RotationRight);
            StepManagerRef.ApplyCSG();

            JointMeasurements.Instance.SetCustomValuesForStepAndAction(StepManagerRef.AppStartupRef.ActiveMode == OperationMode.InterOp);
            JointMeasurements.Instance.MeasureDistances(this, BestUpdatedLimpVarus);
            if (StepManagerRef.AppStartupRef.ActiveMode == OperationMode.InterOp)
            {
                FlexionExtensionMeasurements.Instance.ApplyCustomValues(JointMeasurements.Instance);
            }
            else
            {
                FlexionExtensionMeasurements.Instance.ApplyOffsetCorrections(this);
            }

            UpdateTextBoxes();
            JointMeasurements.Instance.CustomSubStepId++;

        }

        // NOTE: SAGGITAL ANGLE VIEW FEMUR MIDDLE LEFT
        public void OnKeypadTopRotationLeft_SaggitalView()
        {
            // Sagittal-only femur rotation for the dedicated tablet buttons. It always rotates
            // about x, whatever ViewScroller reports.
            FlexionExtensionMeasurements.Instance.SaveCurrentValues(this);


            StepManagerRef.AnchorManagementRef.TemporarySaveAllAnchorPositionsAndCopyFromBone(ImplantViewEditorModeId.FemurTopBoneSaggital);
               ApplyRotationOnAllModelViews(new Vector3(RotationAmountPerKeypadStroke, 0, 0), new Vector3(1f, 0f, 0f),BoneType.Femur);

            StepManagerRef.AnchorManagementRef.RestoreAnchorPositions();
            StepManagerRef.OnStepActionPerformed(OpStepActionId.RotationLeft);

            StepManagerRef.ApplyCSG();


            JointMeasurements.Instance.SetCustomValuesForStepAndAction(StepManagerRef.AppStartupRef.ActiveMode == OperationMode.InterOp);
            JointMeasurements.Instance.MeasureDistances(this, BestUpdatedLimpVarus);
            if (StepManagerRef.AppStartupRef.ActiveMode == OperationMode.InterOp)
            {
                FlexionExtensionMeasurements.Instance.ApplyCustomValues(JointMeasurements.Instance);
            }
            else
            {
                FlexionExtensionMeasurements.Instance.ApplyOffsetCorrections(this);
            }
            UpdateTextBoxes();
            JointMeasurements.Instance.CustomSubStepId++;
        }

        // NOTE: SAGGITAL VIEW FEMUR MIDDLE RIGHT
        public void OnKeypadTopRotationRight_SaggitalView()
        {
            // Mirror of the left sagittal femur button: −amount about x with axis (−1,0,0).
            FlexionExtensionMeasurements.Instance.SaveCurrentValues(this);


            StepManagerRef.AnchorManagementRef.TemporarySaveAllAnchorPositionsAndCopyFromBone(ImplantViewEditorModeId.FemurTopBoneSaggital);
                ApplyRotationOnAllModelViews(new Vector3(-RotationAmountPerKeypadStroke, 0, 0), new Vector3(-1f, 0f, 0f),BoneType.Femur);

            StepManagerRef.AnchorManagementRef.RestoreAnchorPositions();
            StepManagerRef.OnStepActionPerformed(OpStepActionId.RotationRight);

            StepManagerRef.ApplyCSG();


            JointMeasurements.Instance.SetCustomValuesForStepAndAction(StepManagerRef.AppStartupRef.ActiveMode == OperationMode.InterOp);
            JointMeasurements.Instance.MeasureDistances(this, BestUpdatedLimpVarus);
            if (StepManagerRef.AppStartupRef.ActiveMode == OperationMode.InterOp)
            {
                FlexionExtensionMeasurements.Instance.ApplyCustomValues(JointMeasurements.Instance);
            }
            else
            {
                FlexionExtensionMeasurements.Instance.ApplyOffsetCorrections(this);
            }
            UpdateTextBoxes();
            JointMeasurements.Instance.CustomSubStepId++;

        }

        // NOTE: SAGGITAL VIEW TIBIA MIDDLE LEFT
        public void OnKeypadBottomLeft_SaggitalView()
        {
            // Tibia counterpart of the sagittal femur buttons. It uses the same x-axis rotation
            // and anchor bracket and is reported as BottomRotationLeft.
            FlexionExtensionMeasurements.Instance.SaveCurrentValues(this);


            StepManagerRef.AnchorManagementRef.TemporarySaveAllAnchorPositionsAndCopyFromBone(ImplantViewEditorModeId.FemurTopBoneSaggital);
                ApplyRotationOnAllModelViews(new Vector3(RotationAmountPerKeypadStroke, 0, 0), new Vector3(1f, 0f, 0f),BoneType.Tibia);

            StepManagerRef.AnchorManagementRef.RestoreAnchorPositions();
            StepManagerRef.OnStepActionPerformed(OpStepActionId.BottomRotationLeft);

            StepManagerRef.ApplyCSG();


            JointMeasurements.Instance.SetCustomValuesForStepAndAction(StepManagerRef.AppStartupRef.ActiveMode == OperationMode.InterOp);
            JointMeasurements.Instance.MeasureDistances(this, BestUpdatedLimpVarus);
            if (StepManagerRef.AppStartupRef.ActiveMode == OperationMode.InterOp)
            {
                FlexionExtensionMeasurements.Instance.ApplyCustomValues(JointMeasurements.Instance);
            }
            else
            {
                FlexionExtensionMeasurements.Instance.ApplyOffsetCorrections(this);
            }
            UpdateTextBoxes();
            JointMeasurements.Instance.CustomSubStepId++;

        }


        // NOTE: SAGGITAL VIEW TIBIA MIDDLE RIGHT
        public void OnKeypadBottomRight_SaggitalView()
        {
            // Mirror of the left sagittal tibia button, reported as BottomRotationRight.
            FlexionExtensionMeasurements.Instance.SaveCurrentValues(this);


            StepManagerRef.AnchorManagementRef.TemporarySaveAllAnchorPositionsAndCopyFromBone(ImplantViewEditorModeId.FemurTopBoneSaggital);
                ApplyRotationOnAllModelViews(new Vector3(-RotationAmountPerKeypadStroke, 0, 0), new Vector3(-1f, 0f, 0f),BoneType.Tibia);

            StepManagerRef.AnchorManagementRef.RestoreAnchorPositions();
            StepManagerRef.OnStepActionPerformed(OpStepActionId.BottomRotationRight);



            StepManagerRef.ApplyCSG();


            JointMeasurements.Instance.SetCustomValuesForStepAndAction(StepManagerRef.AppStartupRef.ActiveMode == OperationMode.InterOp);
            JointMeasurements.Instance.MeasureDistances(this, BestUpdatedLimpVarus);
            if (StepManagerRef.AppStartupRef.ActiveMode == OperationMode.InterOp)
            {
                FlexionExtensionMeasurements.Instance.ApplyCustomValues(JointMeasurements.Instance);
            }
            else
            {
                FlexionExtensionMeasurements.Instance.ApplyOffsetCorrections(this);
            }
            UpdateTextBoxes();
            JointMeasurements.Instance.CustomSubStepId++;
        }

        // NOTE: BOTTOM ANGLE FLEXION (coronal tibia) MIDDLE LEFT
        public void OnKeypadBottomLeft()
        {
            // Tibia rotation saves copies of both flexion and extension instead of calling
            // SaveCurrentValues. Outside InterOp it also applies the tibia adjustment correction
            // after the general one.
            FlexionExtensionMeasurements.Instance.SaveCopiesOfFlexion();
            FlexionExtensionMeasurements.Instance.SaveCopiesOfExtension();

            if (ViewScroller.ActiveView == ViewModeId.Coronal)
            {
                StepManagerRef.AnchorManagementRef.TemporarySaveAllAnchorPositionsAndCopyFromBone(ImplantViewEditorModeId.FemurTopBoneCoronal);
                // Coronal tibia left turns by −amount about z. There is no flexion sub view branch
                // for the tibia.
                ApplyRotationOnAllModelViews(new Vector3(0, 0f, -RotationAmountPerKeypadStroke), new Vector3(0f, 0f, -1f), BoneType.Tibia);
            }
            else if (ViewScroller.ActiveView == ViewModeId.Saggital || ViewScroller.ActiveView == ViewModeId.VirtualFront)
            {
                StepManagerRef.AnchorManagementRef.TemporarySaveAllAnchorPositionsAndCopyFromBone(ImplantViewEditorModeId.FemurTopBoneSaggital);
                    ApplyRotationOnAllModelViews(new Vector3(RotationAmountPerKeypadStroke, 0, 0), new Vector3(1f, 0f, 0f), BoneType.Tibia);

            }

            StepManagerRef.AnchorManagementRef.RestoreAnchorPositions();


            StepManagerRef.OnStepActionPerformed(OpStepActionId.BottomRotationLeft);


            StepManagerRef.ApplyCSG();


            JointMeasurements.Instance.SetCustomValuesForStepAndAction(StepManagerRef.AppStartupRef.ActiveMode == OperationMode.InterOp);
            JointMeasurements.Instance.MeasureDistances(this, BestUpdatedLimpVarus);
            if (StepManagerRef.AppStartupRef.ActiveMode == OperationMode.InterOp)
            {
                FlexionExtensionMeasurements.Instance.ApplyCustomValues(JointMeasurements.Instance);
            }
            else
            {
                // General offset corrections come first, then the tibia adjustment corrections are
                // applied on top of them.
                FlexionExtensionMeasurements.Instance.ApplyOffsetCorrections(this);
                FlexionExtensionMeasurements.Instance.ApplyOffsetCorrectionsForTibiaAdjustments(this);

            }

            UpdateTextBoxes();

            JointMeasurements.Instance.CustomSubStepId++;

        }
        // NOTE: BOTTOM ANGLE FLEXION MIDDLE RIGHT
        public void OnKeypadBottomRight()
        {
            // Mirror of OnKeypadBottomLeft with the signs reversed, reported as
            // BottomRotationRight.
            FlexionExtensionMeasurements.Instance.SaveCopiesOfFlexion();
            FlexionExtensionMeasurements.Instance.SaveCopiesOfExtension();


            if (ViewScroller.ActiveView == ViewModeId.Coronal)
            {
                StepManagerRef.AnchorManagementRef.TemporarySaveAllAnchorPositionsAndCopyFromBone(ImplantViewEditorModeId.FemurTopBoneCoronal);
                ApplyRotationOnAllModelViews(new Vector3(0, 0f, RotationAmountPerKeypadStroke), new Vector3(0f, 0f, 1f), BoneType.Tibia);

            }
            else if (ViewScroller.ActiveView == ViewModeId.Saggital || ViewScroller.ActiveView == ViewModeId.VirtualFront)
            {
                StepManagerRef.AnchorManagementRef.TemporarySaveAllAnchorPositionsAndCopyFromBone(ImplantViewEditorModeId.FemurTopBoneSaggital);
                    ApplyRotationOnAllModelViews(new Vector3(-RotationAmountPerKeypadStroke, 0, 0), new Vector3(-1f, 0f, 0f),BoneType.Tibia);

            }

            StepManagerRef.AnchorManagementRef.RestoreAnchorPositions();
            StepManagerRef.OnStepActionPerformed(OpStepActionId.BottomRotationRight);



            StepManagerRef.ApplyCSG();


            JointMeasurements.Instance.SetCustomValuesForStepAndAction(StepManagerRef.AppStartupRef.ActiveMode == OperationMode.InterOp);
            JointMeasurements.Instance.MeasureDistances(this, BestUpdatedLimpVarus);
            if (StepManagerRef.AppStartupRef.ActiveMode == OperationMode.InterOp)
            {
                FlexionExtensionMeasurements.Instance.ApplyCustomValues(JointMeasurements.Instance);
            }
            else
            {
                FlexionExtensionMeasurements.Instance.ApplyOffsetCorrections(this);
                FlexionExtensionMeasurements.Instance.ApplyOffsetCorrectionsForTibiaAdjustments(this);

            }
            UpdateTextBoxes();

            JointMeasurements.Instance.CustomSubStepId++;
        }

        public void OnCapturePose()
        {
            // The button goes to "Disabled" before the animation starts. OnCapturePose is reported
            // to the step manager only when the coroutine ends, about 0.6 s later.
            ButtonCapture.GetComponent<UITransitionManager>().TransitionTo("Disabled");
            StartCoroutine(DoCaptureValuesAnimation());

        }

        public void OnChangeBoneView()
        {
            // Only reports the action; the step manager's handling of ChangeBoneAngleView decides
            // what changes on screen.
            StepManagerRef.OnStepActionPerformed(OpStepActionId.ChangeBoneAngleView);
        }
        public void OnShowCurrentStepCard()
        {
            TestCardUIRef.ShowCurrentCard();
        }

       


        public void RestoreSnapshotState(SnapshotStepData snapshot, bool resetCapturedValues = false)
        {
            // Writes the anchor (parent) transforms and then each implant root's own local
            // transforms, the same two levels StoreStepsnashotValues reads. Sizes are reapplied
            // last, and the capture boxes change only when resetCapturedValues is true.
            CoronalViewRootFemurImplant.transform.parent.localRotation = snapshot.AnchorCoronalViewRootFemurImplantRotation;
            SaggitalViewRootFemurImplant.transform.parent.localRotation = snapshot.AnchorSaggitalViewRootFemurImplantRotation;

            CoronalViewRootTibiaImplant.transform.parent.localRotation = snapshot.AnchorCoronalViewRootTibiaImplantRotation;
            SaggitalViewRootTibiaImplant.transform.parent.localRotation = snapshot.AnchorSaggitalViewRootTibiaImplantRotation;

            CoronalViewRootFemurImplant.transform.parent.localPosition = snapshot.AnchorCoronalViewRootFemurImplantPosition;
            SaggitalViewRootFemurImplant.transform.parent.localPosition = snapshot.AnchorSaggitalViewRootFemurImplantPosition;

            CoronalViewRootTibiaImplant.transform.parent.localPosition = snapshot.AnchorCoronalViewRootTibiaImplantPosition;
            SaggitalViewRootTibiaImplant.transform.parent.localPosition = snapshot.AnchorSaggitalViewRootTibiaImplantPosition;


            CoronalViewRootFemurImplant.transform.localRotation = snapshot.CoronalViewRootFemurImplantRotation;
            SaggitalViewRootFemurImplant.transform.localRotation = snapshot.SaggitalViewRootFemurImplantRotation;

            CoronalViewRootTibiaImplant.transform.localRotation = snapshot.CoronalViewRootTibiaImplantRotation;
            SaggitalViewRootTibiaImplant.transform.localRotation = snapshot.SaggitalViewRootTibiaImplantRotation;

            CoronalViewRootFemurImplant.transform.localPosition = snapshot.CoronalViewRootFemurImplantPosition;
            SaggitalViewRootFemurImplant.transform.localPosition = snapshot.SaggitalViewRootFemurImplantPosition;

            CoronalViewRootTibiaImplant.transform.localPosition = snapshot.CoronalViewRootTibiaImplantPosition;
            SaggitalViewRootTibiaImplant.transform.localPosition = snapshot.SaggitalViewRootTibiaImplantPosition;

            if (resetCapturedValues)
            {
                // The top boxes follow CapturedExtension and the bottom boxes CapturedFlexion. The
                // captured numbers themselves live in FlexionExtensionMeasurements and are not
                // part of the snapshot.
                CapturedTextValueTopLeft.gameObject.SetActive(snapshot.CapturedExtension);
                CapturedTextValueTopRight.gameObject.SetActive(snapshot.CapturedExtension);
                CapturedTextValueBottomLeft.gameObject.SetActive(snapshot.CapturedFlexion);
                CapturedTextValueBottomRight.gameObject.SetActive(snapshot.CapturedFlexion);
            }


            SetTibiaImplantSize(snapshot.TibiaSize);
            SetFemurImplantSize(snapshot.FemurSize);

        }

   

        public SnapshotStepData StoreStepsnashotValues()
        {

            // Reads every local transform that RestoreSnapshotState writes, so the two methods
            // must stay in step field for field. Capture flags use activeInHierarchy and sample
            // only the left box of each pair. int.Parse throws if a size label is not a plain
            // integer.
            return new SnapshotStepData()
            {
                AnchorCoronalViewRootFemurImplantRotation = CoronalViewRootFemurImplant.transform.parent.localRotation,
                AnchorSaggitalViewRootFemurImplantRotation = SaggitalViewRootFemurImplant.transform.parent.localRotation,
                AnchorCoronalViewRootTibiaImplantRotation = CoronalViewRootTibiaImplant.transform.parent.localRotation,
                AnchorSaggitalViewRootTibiaImplantRotation = SaggitalViewRootTibiaImplant.transform.parent.localRotation,

                AnchorCoronalViewRootFemurImplantPosition = CoronalViewRootFemurImplant.transform.parent.localPosition,
                AnchorSaggitalViewRootFemurImplantPosition = SaggitalViewRootFemurImplant.transform.parent.localPosition,
                AnchorCoronalViewRootTibiaImplantPosition = CoronalViewRootTibiaImplant.transform.parent.localPosition,
                AnchorSaggitalViewRootTibiaImplantPosition = SaggitalViewRootTibiaImplant.transform.parent.localPosition,

                CoronalViewRootFemurImplantRotation = CoronalViewRootFemurImplant.transform.localRotation,
                SaggitalViewRootFemurImplantRotation = SaggitalViewRootFemurImplant.transform.localRotation,
                CoronalViewRootTibiaImplantRotation = CoronalViewRootTibiaImplant.transform.localRotation,
                SaggitalViewRootTibiaImplantRotation = SaggitalViewRootTibiaImplant.transform.localRotation,


                CoronalViewRootFemurImplantPosition = CoronalViewRootFemurImplant.transform.localPosition,
                SaggitalViewRootFemurImplantPosition = SaggitalViewRootFemurImplant.transform.localPosition,
                CoronalViewRootTibiaImplantPosition = CoronalViewRootTibiaImplant.transform.localPosition,
                SaggitalViewRootTibiaImplantPosition = SaggitalViewRootTibiaImplant.transform.localPosition,


                CapturedExtension = CapturedTextValueTopLeft.gameObject.activeInHierarchy,
                CapturedFlexion = CapturedTextValueBottomLeft.gameObject.activeInHierarchy,


                // NOTE: INTRAOP
                TibiaSize = int.Parse(TibiaImplantSize.text),
                FemurSize = int.Parse(FemurImplantSize.text)
            };


        }

        public void UpdateWhiteRectangle()
        {

            // Lookups go by exact object name. All six markers must exist under the first
            // generated model for the projections below.
            GameObject modelRootControllerRef = ModelData.AllGeneratedModels[0];
            GameObject DF = HelperFindGameObjectWithAbsoluteName(modelRootControllerRef, "whiteRect_lateral_distal_marker_geo");
            GameObject DP = HelperFindGameObjectWithAbsoluteName(modelRootControllerRef, "whiteRect_lateral_posterior_marker_geo");
            GameObject MD = HelperFindGameObjectWithAbsoluteName(modelRootControllerRef, "whiteRect_medial_distal_marker_geo");
            GameObject MP = HelperFindGameObjectWithAbsoluteName(modelRootControllerRef, "whiteRect_medial_posterior_marker_geo");


            GameObject RBR = HelperFindGameObjectWithAbsoluteName(modelRootControllerRef, "whiteRect_bottomRight");
            GameObject RBL = HelperFindGameObjectWithAbsoluteName(modelRootControllerRef, "whiteRect_bottomLeft");



            // NOTE: Pos field remains the same, even if the white rect doesnt refresh as the UI animates on later steps!
             Vector2 posFrontFDCanvas = UIHelpers.GetCanvasPointFrom3d(CanvasScalerRef, WorldRenderCamera, DF);
             Vector2 posFrontFPCanvas = UIHelpers.GetCanvasPointFrom3d(CanvasScalerRef, WorldRenderCamera, DP);
             Vector2 posFrontMDCanvas = UIHelpers.GetCanvasPointFrom3d(CanvasScalerRef, WorldRenderCamera, MD);
             Vector2 posFrontMPCanvas = UIHelpers.GetCanvasPointFrom3d(CanvasScalerRef, WorldRenderCamera, MP);

             Vector2 posTibiaBRCanvas = UIHelpers.GetCanvasPointFrom3d(CanvasScalerRef, WorldRenderCamera, RBR);
             Vector2 posTibiaBLCanvas = UIHelpers.GetCanvasPointFrom3d(CanvasScalerRef, WorldRenderCamera, RBL);



             // Corner mapping: top-left is the medial distal marker and top-right the lateral
             // distal one. LB holds the tibia bottomRight marker and RB the bottomLeft one.
             Vector2 LT = posFrontMDCanvas;
             Vector2 RT = posFrontFDCanvas;
             Vector2 RB = posTibiaBLCanvas;
             Vector2 LB = posTibiaBRCanvas;



            // In the flexion sub view the top corners move to the posterior markers, while the
            // tibia corners stay where they are.
            if (IsAngleFlexionSubView)
            {
                LT = posFrontMPCanvas;
                RT = posFrontFPCanvas;
            }

            // Bar thickness in canvas units.
            float fatSize = 8f;


            // Edges run LT→RT, RT→LB, LB→RB and RB→LT, which closes the outline back at LT.
            SetEndOfLineToPointTo(LT, RT, fatSize, RectangleLinesTopToRight[0].GetComponent<RectTransform>());
            SetEndOfLineToPointTo(RT, LB, fatSize, RectangleLinesTopToRight[1].GetComponent<RectTransform>());
            SetEndOfLineToPointTo(LB, RB, fatSize, RectangleLinesTopToRight[2].GetComponent<RectTransform>());
            SetEndOfLineToPointTo(RB, LT, fatSize, RectangleLinesTopToRight[3].GetComponent<RectTransform>());

            // Corner objects 4 to 7 are placed in the order LT, RT, RB, LB.
            RectangleLinesTopToRight[4].GetComponent<RectTransform>().anchoredPosition = LT;
            RectangleLinesTopToRight[5].GetComponent<RectTransform>().anchoredPosition = RT;
            RectangleLinesTopToRight[6].GetComponent<RectTransform>().anchoredPosition = RB;
            RectangleLinesTopToRight[7].GetComponent<RectTransform>().anchoredPosition = LB;


        }

        /// <summary>
        /// Turns a rectangle into a bar from pointA to pointB: width is the distance, height is
        /// fatSize, it is anchored at A and rotated by the direction angle. Example: A=(0,0) and
        /// B=(30,40) give width 50 and angle atan2(40,30) ≈ 53.1°. The bar ends at B only if its
        /// pivot sits at its left middle.
        /// </summary>
        void SetEndOfLineToPointTo(Vector2 pointA, Vector2 pointB, float fatSize, RectTransform imageRectTransform)
        {
            Vector2 pointDifference = pointB - pointA;

            imageRectTransform.sizeDelta = new Vector2(pointDifference.magnitude, fatSize);
            imageRectTransform.anchoredPosition = pointA;

            float angle = Mathf.Atan2(pointDifference.y, pointDifference.x) * Mathf.Rad2Deg;
            imageRectTransform.localRotation = Quaternion.Euler(0, 0, angle);
        }

        /// <summary>
        /// Central refresh called after every change. It remeasures and rounds copies of both
        /// measurement sets, writes the gap, capture, angle, learn card and planned varus boxes,
        /// starts both counters, sets the notching warning, and rebuilds the CSG.
        /// </summary>
        public override void UpdateTextBoxes()
        {

            JointMeasurements.Instance.MeasureDistances(this, BestUpdatedLimpVarus);
            // Display uses the rounded copies, while the singletons keep their unrounded values
            // for later corrections and captures.
            JointMeasurements jointMeasureIntraop = JointMeasurements.Instance.MakeCopyWithRoundedIntraop();
            FlexionExtensionMeasurements feIntraop = FlexionExtensionMeasurements.Instance.MakeCopyWithRoundedIntraop();


            if (IsAngleFlexionSubView) // FLEXION
            {
                // The flexion sub view shows the posterior femur distances. The tibia row is the
                // same in both sub views.
                ShowIntegerStyleNumber(LeftMidTop, jointMeasureIntraop.FemurRDPosteriorMedial, "mm");
                ShowIntegerStyleNumber(RightMidTop, jointMeasureIntraop.FemurRDPosteriorLateral, "mm");

                ShowIntegerStyleNumber(LeftMidBottom, jointMeasureIntraop.TibialRDMedial, "mm");
                ShowIntegerStyleNumber(RightMidBottom, jointMeasureIntraop.TibialRDLateral, "mm");

                // The gap row is written only once a value of that kind has been computed. Until
                // then the boxes keep their previous text.
                if (FlexionExtensionMeasurements.Instance.HasUpdatedFlexionOnce)
                {
                    ShowIntegerStyleNumber(LeftMidMid, feIntraop.FlexionMedial, "mm");
                    ShowIntegerStyleNumber(RightMidMid, feIntraop.FlexionLateral, "mm");
                }
            }
            else //EXTENSION
            {

                ShowIntegerStyleNumber(LeftMidTop, jointMeasureIntraop.FemurRDDistalMedial, "mm");
                ShowIntegerStyleNumber(RightMidTop, jointMeasureIntraop.FemurRDDistalLateral, "mm");

                ShowIntegerStyleNumber(LeftMidBottom, jointMeasureIntraop.TibialRDMedial, "mm");
                ShowIntegerStyleNumber(RightMidBottom, jointMeasureIntraop.TibialRDLateral, "mm");

                if (FlexionExtensionMeasurements.Instance.HasUpdatedExtensionOnce)
                {
                    ShowIntegerStyleNumber(LeftMidMid, feIntraop.ExtensionMedial, "mm");
                    ShowIntegerStyleNumber(RightMidMid, feIntraop.ExtensionLateral, "mm");
                }

            }


         // NOTE: KEEP OVERWRITING CURRENT CAPTURED POSE IF ITS SET / SHOW ON CURRENT VIEW ALWAYS!    


            if (CapturedTextValueTopLeft.gameObject.activeInHierarchy)
            {
                // Taken over both capture blocks, the gap row ends at 0.5 alpha exactly when the
                // capture matching the current sub view exists. Example: in the flexion sub view
                // with only extension captured, the first block sets 0.5 and the second block's
                // else resets it to 1.
                Color originalColour = LeftMidMid.color;
                originalColour.a = 0.5f;
                LeftMidMid.color = originalColour;
                RightMidMid.color = originalColour;

                // Captured values are rewritten on every refresh from the rounded
                // LastSetCaptureBox fields, whichever sub view is active.
                ShowIntegerStyleNumber(CapturedTextValueTopLeft, feIntraop.LastSetCaptureBox_ExtensionM, "mm");
                ShowIntegerStyleNumber(CapturedTextValueTopRight, feIntraop.LastSetCaptureBox_ExtensionL, "mm");
            }else
            {
                if (IsAngleFlexionSubView == false)
                {
                    Color originalColour = LeftMidMid.color;
                    originalColour.a = 1f;
                    LeftMidMid.color = originalColour;
                    RightMidMid.color = originalColour;

                }
            }
            if (CapturedTextValueBottomLeft.gameObject.activeInHierarchy)
            {
                if (IsAngleFlexionSubView)
                {
                    Color originalColour = LeftMidMid.color;
                    originalColour.a = 0.5f;
                    LeftMidMid.color = originalColour;
                    RightMidMid.color = originalColour;
                }
                ShowIntegerStyleNumber(CapturedTextValueBottomLeft, feIntraop.LastSetCaptureBox_FlexionM, "mm");
                ShowIntegerStyleNumber(CapturedTextValueBottomRight, feIntraop.LastSetCaptureBox_FlexionL, "mm");
            }
            else
            {
                if (IsAngleFlexionSubView == true)
                {
                    Color originalColour = LeftMidMid.color;
                    originalColour.a = 1f;
                    LeftMidMid.color = originalColour;
                    RightMidMid.color = originalColour;
                }
            }




            float targetLimbFlexion = 0f;
            float targetLimbVarus = 0f;

            // The varus counter starts from the label itself: the last character (the degree sign)
            // is dropped and the rest parsed, and a "Limb varus" name makes it negative. Example:
            // "5°" with "Limb varus" gives −5. Empty or non-numeric text makes Remove or
            // float.Parse throw.
            float shownLimbVarus = float.Parse(LimbVarus.text.Remove(LimbVarus.text.Length - 1));
            if (LimbVarusName.text == "Limb varus") shownLimbVarus = -shownLimbVarus;

            // Targets come from the active step. Without one, the test card's random alignment and
            // BestUpdatedValueForFlxAngle are used instead.
            if (StepManagerRef.CurrentStepActive != null)
            {
                targetLimbFlexion = StepManagerRef.CurrentStepActive.flxAngle;
                targetLimbVarus = StepManagerRef.CurrentStepActive.varusAngle;
            }
            else
            {
                targetLimbVarus = TestCardUIRef.TestRangesToUse.RandomAlignmentExtension;
                targetLimbFlexion = BestUpdatedValueForFlxAngle;
            }



            // Restarting from the values currently shown lets consecutive refreshes continue
            // smoothly instead of jumping.
            if (limbFlexionCounter != null) StopCoroutine(limbFlexionCounter);
            if (limbVarusCounter != null) StopCoroutine(limbVarusCounter);
            // Flexion counter: white label, and as limb flexion it clamps, colours by range and
            // updates box visibility every frame. The varus counter keeps the label's current
            // alpha and sets the varus/valgus name when it finishes.
            limbFlexionCounter = StartCoroutine(SpeedometerChange(currentTextboxLimbFlexionAngle, targetLimbFlexion, LimbFlexion, Color.white, false, true, false, true));
            limbVarusCounter = StartCoroutine(SpeedometerChange(shownLimbVarus, targetLimbVarus, LimbVarus, new Color(1f, 1f, 1f, LimbVarus.color.a), true, false, false));

            float femurAngle = 0;
            float tibiaAngle = 0;


            // NOTE: ITS ONLY "VARUS" ON CT CORONAL PLANE (angle flexion)!

            // NOTE: this is the right bottom if angle flexion! (with varus value)
          
            if (StepManagerRef.AppStartupRef.DeviceOrientationManagerRef != null && DeviceScreenManager.DeviceMode == DeviceModeId.Tablet)
            {
                // The tablet path fills the coronal boxes and the tablet sagittal boxes at once,
                // independent of the active view. Values are shown as absolute whole numbers, and
                // the sign goes into the name label.
                if (IsAngleFlexionSubView)
                {
                    SetNiceNumberWholeNumber(CapturedValueTop, Math.Abs(jointMeasureIntraop.FemurInternalExternalRotation), true);
                    CapturedValueNameTop.text = jointMeasureIntraop.GetExternalInternal(jointMeasureIntraop.FemurInternalExternalRotation, BoneType.Femur);
                }
                else
                {
                    SetNiceNumberWholeNumber(CapturedValueTop, Math.Abs(jointMeasureIntraop.FemurVarusValgus), true);
                    CapturedValueNameTop.text = jointMeasureIntraop.GetVarusValgus(jointMeasureIntraop.FemurVarusValgus, BoneType.Femur);
                }


                SetNiceNumberWholeNumber(CapturedValueBottom, Math.Abs(jointMeasureIntraop.TibialVarusValgus), true);
                CapturedValueNameBottom.text = jointMeasureIntraop.GetVarusValgus(jointMeasureIntraop.TibialVarusValgus, BoneType.Tibia);

                SetNiceNumberWholeNumber(IPAD_Saggital_CapturedValueTop, Math.Abs(jointMeasureIntraop.FemurFlexionExtensionRotation), true);
                SetNiceNumberWholeNumber(IPAD_Saggital_CapturedValueBottom, Math.Abs(jointMeasureIntraop.TibialPosteriorAnteriorSlope), true);
                IPAD_Saggital_CapturedValueNameTop.text = jointMeasureIntraop.GetFlexionExtension(jointMeasureIntraop.FemurFlexionExtensionRotation);
                IPAD_Saggital_CapturedValueNameBottom.text = jointMeasureIntraop.GetSlope(jointMeasureIntraop.TibialPosteriorAnteriorSlope);




            }
            else
            {
                // Other devices share one pair of boxes, filled for the active view. An unlisted
                // view leaves both angles at 0 and the names unchanged.
                switch (ViewScroller.ActiveView)
                {
                    case ViewModeId.Coronal:
                        femurAngle = jointMeasureIntraop.FemurVarusValgus;
                        tibiaAngle = jointMeasureIntraop.TibialVarusValgus;


                        // The coronal flexion sub view replaces the femur varus/valgus with
                        // internal/external rotation, while the tibia still shows varus/valgus.
                        if (IsAngleFlexionSubView)
                        {
                            femurAngle = jointMeasureIntraop.FemurInternalExternalRotation;

                        }

                        break;

                    case ViewModeId.Saggital:
                    case ViewModeId.VirtualFront:
                        femurAngle = jointMeasureIntraop.FemurFlexionExtensionRotation;
                        tibiaAngle = jointMeasureIntraop.TibialPosteriorAnteriorSlope;
                        break;

                    default:
                    
                        break;
                }

                SetNiceNumberWholeNumber(CapturedValueTop, Math.Abs(femurAngle), true);
                SetNiceNumberWholeNumber(CapturedValueBottom, Math.Abs(tibiaAngle), true);

                switch (ViewScroller.ActiveView)
                {
                   case ViewModeId.Coronal:

                        CapturedValueNameTop.text = jointMeasureIntraop.GetVarusValgus(femurAngle, BoneType.Femur);
                        CapturedValueNameBottom.text = jointMeasureIntraop.GetVarusValgus(tibiaAngle, BoneType.Tibia);

                        if (IsAngleFlexionSubView)
                        {
                            CapturedValueNameTop.text = jointMeasureIntraop.GetExternalInternal(femurAngle, BoneType.Femur);
                        }

                        break;

                    case ViewModeId.Saggital:
                    case ViewModeId.VirtualFront:
                        CapturedValueNameTop.text = jointMeasureIntraop.GetFlexionExtension(femurAngle);
                        CapturedValueNameBottom.text = jointMeasureIntraop.GetSlope(tibiaAngle);
                        break;
                }
            }


            // Learn card stuff
            if (DeviceScreenManager.DeviceMode == DeviceModeId.Tablet && StepManagerRef.AppStartupRef.ActiveMode == OperationMode.InterOp )
            {
                // Index into TestRangesPerStep: 0 before step 27, 1 from step 27, 2 from step 34.
                // Example: step 30 gives 1 and step 40 gives 2. The array therefore needs at least
                // three entries.
                int testRangeIndex = 0;


                if (StepManagerRef != null && StepManagerRef.CurrentStepActive != null)
                {
                    if (StepManagerRef.CurrentStepActive.id >= 27)
                    {
                        testRangeIndex = 1; // Ranges of step 25 are updated at step 27
                    }
                    if (StepManagerRef.CurrentStepActive.id >= 34)
                    {
                        testRangeIndex = 2; // Ranges of step 25 are updated at step 34
                    }
                    print("LearnCard = " + StepManagerRef.CurrentStepActive.id);

                }




                LearnCard_Extension.text = "Extension = " + TestCardUIRef.TestRangesPerStep[testRangeIndex].ExtensionCharacteristic + "°";
                LearnCard_Flexion.text = "Flexion = " + TestCardUIRef.TestRangesPerStep[testRangeIndex].FlexionCharacteristic + "°";
                LearnCard_Alignment.text = TestCardUIRef.TestRangesPerStep[testRangeIndex].AlignmentCharacteristic + "° Varus";
            }



            // The warning is cleared first and set again if any CSG entry reports notching. The
            // loop stops at the first hit.
            NotchingOverhangErrorUI.SetActive(false);
            for (int i = 0; i < StepManagerRef.CSG.Length; i++)
            {
                if(StepManagerRef.CSG[i].IsNotching)
                {
                    NotchingOverhangErrorUI.SetActive(true);
                    break;
                }
            }


            // Planned limb angle is the femur varus/valgus minus the tibial varus/valgus from the
            // rounded copy. Example: 3 and −2 give 5, shown as "5°" under "Planned varus". Zero or
            // negative values read as valgus.
            float central_limbVarusValue = jointMeasureIntraop.FemurVarusValgus - jointMeasureIntraop.TibialVarusValgus;
            PlanedVarus.text = (Mathf.Abs(central_limbVarusValue)).ToString("####0") + "°";
            
            if(central_limbVarusValue > 0)
            {
                PlanedVarusName.text = "Planned varus";
            }else
            {
                PlanedVarusName.text = "Planned valgus";
            }

            // Applies the in-range flag left by the latest flexion counter frame. While the
            // counter runs, it keeps updating visibility itself.
            updateTextBoxVisible(); 

            // The CSG is rebuilt again here, so every caller of UpdateTextBoxes also triggers a
            // rebuild.
            StepManagerRef.ApplyCSG();
        }

        private void updateTextBoxVisible()
        {
            // Shows or hides every measurement readout and the rectangle together according to
            // limbFlexionInRange. The tablet sagittal set is null-checked through its top name
            // field only.
            CapturedValueNameTop.gameObject.SetActive(limbFlexionInRange);
            CapturedValueTop.gameObject.SetActive(limbFlexionInRange);
            CapturedValueNameBottom.gameObject.SetActive(limbFlexionInRange);
            CapturedValueBottom.gameObject.SetActive(limbFlexionInRange);

            if (IPAD_Saggital_CapturedValueNameTop != null)
            {
                IPAD_Saggital_CapturedValueNameTop.gameObject.SetActive(limbFlexionInRange);
                IPAD_Saggital_CapturedValueTop.gameObject.SetActive(limbFlexionInRange);
                IPAD_Saggital_CapturedValueNameBottom.gameObject.SetActive(limbFlexionInRange);
                IPAD_Saggital_CapturedValueBottom.gameObject.SetActive(limbFlexionInRange);
            }

            LeftMidTop.gameObject.SetActive(limbFlexionInRange);
            LeftMidMid.gameObject.SetActive(limbFlexionInRange);
            LeftMidBottom.gameObject.SetActive(limbFlexionInRange);

            RightMidTop.gameObject.SetActive(limbFlexionInRange);
            RightMidMid.gameObject.SetActive(limbFlexionInRange);
            RightMidBottom.gameObject.SetActive(limbFlexionInRange);
            // Setting the override before SetRectangleVisiblityTo makes that call set visibility
            // to the flag itself.
            rectangleVisibleOverride = limbFlexionInRange;

            SetRectangleVisiblityTo(limbFlexionInRange);
        }

        /// <summary>
        /// Starts true so the readouts are visible before the first flexion counter runs. Only
        /// limbFlexionRangeColour changes it.
        /// </summary>
        bool limbFlexionInRange = true;

        IEnumerator SpeedometerChange(float fromValue, float toValue, TextMeshProUGUI guiText, Color colorForLabel, bool isLimbVarusValgus, bool isFlexionExtension, bool applyTextBoxNegativeColorChange, bool isLimbFlexion = false)
        {
            // Counts the label from fromValue toward toValue with accelerating speed: 10 units/s
            // at first, plus 150 units/s each second, clamped at the target. At 60 fps the first
            // frame adds about 12.5 × 0.0167 ≈ 0.21. When the values are equal neither loop runs,
            // so the label and the range flag keep their earlier state.
            float startingSpeed = 10f;
            

            if (fromValue < toValue)
            {
                while (fromValue < toValue)
                {
                    startingSpeed += Time.deltaTime * 150f;
                    fromValue += Time.deltaTime * startingSpeed;

                    if (fromValue > toValue)
                    {
                        fromValue = toValue;
                    }

                    float applyValue = fromValue;
                    // Limb flexion display is clamped to [−3, 360] and drives colour, stored angle
                    // and visibility every frame. The flexion/extension word follows the sign of
                    // the unclamped value.
                    if (isLimbFlexion)
                    {
                        applyValue = Mathf.Clamp(fromValue, -3f, 360f);

                        limbFlexionRangeColour(applyValue,guiText,colorForLabel);
                        currentTextboxLimbFlexionAngle = applyValue;
                        updateTextBoxVisible();

               

                        LimbFlexionName.text = "Limb " + (fromValue >= 0 ? "flexion" : "extension");
                    }

                    // Only the magnitude is shown, rounded by the "####0" format; the sign is
                    // carried by the name label next to it.
                    guiText.text = Mathf.Abs(applyValue).ToString("####0") + "°";
                    yield return null;
                }
            }
            else
            {
                while (fromValue > toValue)
                {
                    startingSpeed += Time.deltaTime * 150f;
                    fromValue -= Time.deltaTime * startingSpeed;
                    if (fromValue < toValue)
                    {
                        fromValue = toValue;
                    }

                    float applyValue = fromValue;
                    if (isLimbFlexion)
                    {
                        applyValue = Mathf.Clamp(fromValue, -3f, 360f);
                        limbFlexionRangeColour(applyValue, guiText, colorForLabel);
                        currentTextboxLimbFlexionAngle = applyValue;
                        updateTextBoxVisible();

                        LimbFlexionName.text = "Limb " + (fromValue >= 0 ? "flexion" : "extension");
                    }
                    guiText.text = Mathf.Abs(applyValue).ToString("####0") + "°";
                    yield return null;
                }
            }

            // The varus name is set once, at the end, from the final value: positive reads as
            // valgus, zero or negative as varus. This is the convention UpdateTextBoxes relies on
            // when it parses the label back.
            if (isLimbVarusValgus)
            {
                if (fromValue > 0)
                {
                    LimbVarusName.text = "Limb valgus";
                }
                else
                {
                    LimbVarusName.text = "Limb varus";
                }
            }

            // Counters that are not flexion/extension take colorForLabel when done. Both calls in
            // this class pass false for applyTextBoxNegativeColorChange.
            if (isFlexionExtension == false)
            {
                guiText.color = colorForLabel;
                if (applyTextBoxNegativeColorChange)
                    HelperSetColorForUIBox(toValue, LimbFlexion, colorForLabel != Color.green);
            }
        }



        void limbFlexionRangeColour(float val, TextMeshProUGUI guiText, Color refColour)
        {



            // In range means −3° to 20° or 85° to 95°, inclusive. In range is green; otherwise
            // white for 0 or more and black below 0. Example: 50 gives white and out of range, 90
            // gives green.
            limbFlexionInRange =  (val >= -3 && val <= 20) ||   (val >= 85 && val <= 95);

            if (limbFlexionInRange == true)
                refColour = Color.green;
            else{
                if(val < 0)
                {
                    refColour = Color.black;
                }else
                {
                    refColour = Color.white;
                }


            }

            ApplyLimbFlextionBgColour(val);
            guiText.color = refColour;

        }
        public void ApplyLimbFlextionBgColour(float val_ = -999)
        {
            // −999 is a sentinel meaning "use the last displayed flexion angle". Values of 0 or
            // more get a dark grey background (34,34,34), negative values white.
            if (val_ == -999f) val_ = currentTextboxLimbFlexionAngle;

            if (val_ >= 0f)
            {
                LimbFlexionBoxBg.ApplyModifiedColor(new Color32(34, 34, 34, 255));
            }else
            {
                LimbFlexionBoxBg.ApplyModifiedColor(Color.white);
            }
        }

       

        bool IsExceptionButton(GameObject[] list, GameObject buttonToTest)
        {
            // Reference comparison over the list. A null list means there are no exceptions.
            if (list == null) return false;

            for (int b = 0; b < list.Length; b++)
            {
                if (list[b] == buttonToTest)
                {
                    return true;
                }
            }

            return false;
        }

        #region Button handlng
        public void DisableAllMainInteractionButtonsExcept(GameObject[] exceptionButtons)
        {
            // Sends each main interaction button to "Disabled" unless it is listed. The four
            // tablet sagittal buttons are touched only in tablet mode, and the change view and
            // size buttons are left alone.
            if (IsExceptionButton(exceptionButtons, ButtonCapture) == false) ButtonCapture.GetComponent<UITransitionManager>().TransitionTo("Disabled");


            if(DeviceScreenManager.DeviceMode == DeviceModeId.Tablet)
            {
                if (IsExceptionButton(exceptionButtons, IPAD_ButtonKeypadSaggitalFemurRotateLeft) == false) IPAD_ButtonKeypadSaggitalFemurRotateLeft.GetComponent<UITransitionManager>().TransitionTo("Disabled");
                if (IsExceptionButton(exceptionButtons, IPAD_ButtonKeypadSaggitalFemurRotateRight) == false) IPAD_ButtonKeypadSaggitalFemurRotateRight.GetComponent<UITransitionManager>().TransitionTo("Disabled");
                if (IsExceptionButton(exceptionButtons, IPAD_ButtonKeypadSaggitalTibiaRotateLeft) == false) IPAD_ButtonKeypadSaggitalTibiaRotateLeft.GetComponent<UITransitionManager>().TransitionTo("Disabled");
                if (IsExceptionButton(exceptionButtons, IPAD_ButtonKeypadSaggitalTibiaRotateRight) == false) IPAD_ButtonKeypadSaggitalTibiaRotateRight.GetComponent<UITransitionManager>().TransitionTo("Disabled");

            }

            if (IsExceptionButton(exceptionButtons, ButtonKeypadTopRotateLeft) == false) ButtonKeypadTopRotateLeft.GetComponent<UITransitionManager>().TransitionTo("Disabled");
            if (IsExceptionButton(exceptionButtons, ButtonKeypadTopRotateRight) == false) ButtonKeypadTopRotateRight.GetComponent<UITransitionManager>().TransitionTo("Disabled");
            if (IsExceptionButton(exceptionButtons, ButtonKeypadBottomRotateLeft) == false) ButtonKeypadBottomRotateLeft.GetComponent<UITransitionManager>().TransitionTo("Disabled");
            if (IsExceptionButton(exceptionButtons, ButtonKeypadBottomRotateRight) == false) ButtonKeypadBottomRotateRight.GetComponent<UITransitionManager>().TransitionTo("Disabled");

            if (IsExceptionButton(exceptionButtons, ButtonTopMoveUp) == false) ButtonTopMoveUp.GetComponent<UITransitionManager>().TransitionTo("Disabled");
            if (IsExceptionButton(exceptionButtons, ButtonTopMoveDown) == false) ButtonTopMoveDown.GetComponent<UITransitionManager>().TransitionTo("Disabled");
            if (IsExceptionButton(exceptionButtons, ButtonBottomMoveUp) == false) ButtonBottomMoveUp.GetComponent<UITransitionManager>().TransitionTo("Disabled");
            if (IsExceptionButton(exceptionButtons, ButtonBottomMoveDown) == false) ButtonBottomMoveDown.GetComponent<UITransitionManager>().TransitionTo("Disabled");

            if (IsExceptionButton(exceptionButtons, ButtonTopMoveRight) == false) ButtonTopMoveRight.GetComponent<UITransitionManager>().TransitionTo("Disabled");
            if (IsExceptionButton(exceptionButtons, ButtonTopMoveLeft) == false) ButtonTopMoveLeft.GetComponent<UITransitionManager>().TransitionTo("Disabled");
        }

        public void ResetTabletStuffForRetry()
        {
            // Prepares the tablet controls for another attempt. The keypad buttons go through
            // DisableButtonGroupExcept with the same list as both arguments; capture is disabled,
            // change view set normal and its reverse hidden, colours reset to white, and the
            // finish and reset buttons set normal.
            List<GameObject> deactivateButtons = new List<GameObject>();
            deactivateButtons.Add(ButtonTopMoveLeft);
            deactivateButtons.Add(ButtonTopMoveRight);
            deactivateButtons.Add(ButtonTopMoveUp);
            deactivateButtons.Add(ButtonTopMoveDown);
            deactivateButtons.Add(ButtonBottomMoveUp);
            deactivateButtons.Add(ButtonBottomMoveDown);

            deactivateButtons.Add(ButtonKeypadTopRotateLeft);
            deactivateButtons.Add(ButtonKeypadTopRotateRight);
            deactivateButtons.Add(ButtonKeypadBottomRotateLeft);
            deactivateButtons.Add(ButtonKeypadBottomRotateRight);

            deactivateButtons.Add(IPAD_ButtonKeypadSaggitalFemurRotateLeft);
            deactivateButtons.Add(IPAD_ButtonKeypadSaggitalFemurRotateRight);

            deactivateButtons.Add(IPAD_ButtonKeypadSaggitalTibiaRotateLeft);
            deactivateButtons.Add(IPAD_ButtonKeypadSaggitalTibiaRotateRight);

            DisableButtonGroupExcept(deactivateButtons.ToArray(), deactivateButtons.ToArray());


            ButtonCapture.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Disabled", true);
            ButtonChangeView.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Normal", true);
            ButtonChangeViewReverse.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Hidden", true);


            // The last two children of each size box are set to "Normal", so those two must stay
            // last in the boxes' child order.
            FemurImplantSizeBox.transform.GetChild(FemurImplantSizeBox.transform.childCount-2).GetComponent<UIStateManager>().SetActiveStateIfNotActive("Normal", true);
            FemurImplantSizeBox.transform.GetChild(FemurImplantSizeBox.transform.childCount - 1).GetComponent<UIStateManager>().SetActiveStateIfNotActive("Normal", true);
            TibiaImplantSizeBox.transform.GetChild(TibiaImplantSizeBox.transform.childCount - 2).GetComponent<UIStateManager>().SetActiveStateIfNotActive("Normal", true);
            TibiaImplantSizeBox.transform.GetChild(TibiaImplantSizeBox.transform.childCount - 1).GetComponent<UIStateManager>().SetActiveStateIfNotActive("Normal", true);


            CapturedValueTop.color = Color.white;
            CapturedValueBottom.color = Color.white;



            if (IPAD_Saggital_CapturedValueTop != null) IPAD_Saggital_CapturedValueTop.color = Color.white;
            if (IPAD_Saggital_CapturedValueBottom != null) IPAD_Saggital_CapturedValueBottom.color = Color.white;

            FemurImplantSize.color = Color.white;
            TibiaImplantSize.color = Color.white;

            CapturedTextValueTopLeft.color = Color.white;
            CapturedTextValueTopRight.color = Color.white;
            CapturedTextValueBottomLeft.color = Color.white;
            CapturedTextValueBottomRight.color = Color.white;

            StepManagerRef.StepManagerUI.FinishButton.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Normal", true);
            StepManagerRef.StepManagerUI.ResetButton.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Normal", true);



        }
        
        public void HighlightExtensionFlexionBoxLabels()
        {
            // Tints the label of the current sub view's capture pair and copies the live gap texts
            // into that pair, without the fly-in animation or the stored values of
            // DoCaptureValuesAnimation. The flexion sub view uses the bottom pair and bottom
            // label.
            var textLeftForExtension = CapturedTextValueTopLeft.gameObject;
            var textRightForExtension = CapturedTextValueTopRight.gameObject;

            var extensionLabel = CapturePoseTopLabel;
            var flexionLabel = CapturePoseBottomLabel;

            if(IsAngleFlexionSubView)
            {
                textLeftForExtension = CapturedTextValueBottomLeft.gameObject;
                textRightForExtension = CapturedTextValueBottomRight.gameObject;

                extensionLabel = CapturePoseBottomLabel;
                flexionLabel = CapturePoseTopLabel;
            }

            // Teal tint: red 0, green 1, blue 209/255.
            extensionLabel.GetComponent<TextMeshProUGUI>().color = new Color(0f, 1, 209f/255f);
            flexionLabel.GetComponent<TextMeshProUGUI>().color = Color.white;

            textLeftForExtension.GetComponent<TextMeshProUGUI>().text = LeftMidMid.text;
            textRightForExtension.GetComponent<TextMeshProUGUI>().text = RightMidMid.text;

        }
        #endregion


        #region Storing captured measurments of peak moment
        IEnumerator DoCaptureValuesAnimation()
        {
            // Captures the current gaps for the active sub view, then animates clones of the gap
            // texts into the capture boxes over 0.6 s before reporting OnCapturePose and
            // refreshing.
            var captureBoxLeft = CapturedTextValueTopLeft.gameObject;
            var captureBoxRight = CapturedTextValueTopRight.gameObject;

            var extensionLabel = CapturePoseTopLabel;
            var flexionLabel = CapturePoseBottomLabel;

            if (IsAngleFlexionSubView)
            {
                captureBoxLeft = CapturedTextValueBottomLeft.gameObject;
                captureBoxRight = CapturedTextValueBottomRight.gameObject;

                extensionLabel = CapturePoseBottomLabel;
                flexionLabel = CapturePoseTopLabel;
            }

            if (IsAngleFlexionSubView)
            {
                // The raw, unrounded medial and lateral gaps are stored; UpdateTextBoxes later
                // displays their rounded copies.
                FlexionExtensionMeasurements.Instance.LastSetCaptureBox_FlexionM = FlexionExtensionMeasurements.Instance.FlexionMedial;
                FlexionExtensionMeasurements.Instance.LastSetCaptureBox_FlexionL = FlexionExtensionMeasurements.Instance.FlexionLateral;
            }
            else
            {
                FlexionExtensionMeasurements.Instance.LastSetCaptureBox_ExtensionM = FlexionExtensionMeasurements.Instance.ExtensionMedial;
                FlexionExtensionMeasurements.Instance.LastSetCaptureBox_ExtensionL = FlexionExtensionMeasurements.Instance.ExtensionLateral;
            }

            // The target boxes stay hidden during the flight so only the clone is seen arriving.
            captureBoxLeft.SetActive(false);
            captureBoxRight.SetActive(false);



            // NOTE: Setup the clone that linearly interpolates towards target
            GameObject leftValueclone = Instantiate(LeftMidMid.gameObject);
            GameObject rightValueclone = Instantiate(RightMidMid.gameObject);

            // Clones start under the gap text's parent with its scale and position, but sized like
            // the capture box they fly to.
            leftValueclone.transform.SetParent(LeftMidMid.transform.parent);
            rightValueclone.transform.SetParent(RightMidMid.transform.parent);

            leftValueclone.transform.localScale = LeftMidMid.transform.localScale;
            rightValueclone.transform.localScale = RightMidMid.transform.localScale;


            leftValueclone.transform.position = LeftMidMid.transform.position;
            rightValueclone.transform.position = RightMidMid.transform.position;
            leftValueclone.transform.localPosition = LeftMidMid.transform.localPosition;
            rightValueclone.transform.localPosition = RightMidMid.transform.localPosition;


            leftValueclone.GetComponent<RectTransform>().sizeDelta = captureBoxLeft.GetComponent<RectTransform>().sizeDelta;
            rightValueclone.GetComponent<RectTransform>().sizeDelta = captureBoxRight.GetComponent<RectTransform>().sizeDelta;


            leftValueclone.GetComponent<RectTransform>().anchoredPosition = LeftMidMid.GetComponent<RectTransform>().anchoredPosition;
            rightValueclone.GetComponent<RectTransform>().anchoredPosition = RightMidMid.GetComponent<RectTransform>().anchoredPosition;
            



            extensionLabel.GetComponent<TextMeshProUGUI>().color = new Color(0f, 1, 209f / 255f);
            flexionLabel.GetComponent<TextMeshProUGUI>().color = Color.white;

            captureBoxLeft.GetComponent<TextMeshProUGUI>().text = LeftMidMid.text;
            captureBoxRight.GetComponent<TextMeshProUGUI>().text = RightMidMid.text;


            // SetParent keeps world position by default. The clone therefore stays put on screen,
            // and its anchoredPosition is re-expressed in the capture box parent's space, giving a
            // valid tween start.
            leftValueclone.transform.SetParent(captureBoxLeft.transform.parent);
            rightValueclone.transform.SetParent(captureBoxRight.transform.parent);

            Vector2 startPositionLeft = leftValueclone.GetComponent<RectTransform>().anchoredPosition;
            Vector2 startPositionRight = rightValueclone.GetComponent<RectTransform>().anchoredPosition;
            Vector2 endPositionLeft = captureBoxLeft.GetComponent<RectTransform>().anchoredPosition;
            Vector2 endPositionRight = captureBoxRight.GetComponent<RectTransform>().anchoredPosition;



            // The tween runs while elapsed time is at most 0.6 s by Time.time. The last frame may
            // stop short of the end point, which goes unseen because the clone is destroyed and
            // the real box appears.
            float timeStarted = Time.time;
            float timeLength = 0.6f;
            while ((Time.time - timeStarted) <= timeLength)
            {
                leftValueclone.GetComponent<RectTransform>().anchoredPosition = UITweening.GetValue(startPositionLeft, endPositionLeft, UITransitionTypeId.Exponential, timeStarted, timeLength);
                rightValueclone.GetComponent<RectTransform>().anchoredPosition = UITweening.GetValue(startPositionRight, endPositionRight, UITransitionTypeId.Exponential, timeStarted, timeLength);

                yield return new WaitForEndOfFrame();
            }

            
            // The step manager is notified only after the animation; then the clones are removed
            // and the real boxes show the captured values.
            StepManagerRef.OnStepActionPerformed(OpStepActionId.OnCapturePose);
            Destroy(leftValueclone);
            Destroy(rightValueclone);
            // Turn on target boxes again
            captureBoxLeft.SetActive(true);
            captureBoxRight.SetActive(true);

            // This refresh writes the stored capture values into the reactivated boxes and dims
            // the gap row.
            UpdateTextBoxes();
            yield break;
        }
        #endregion


        #region Dev tool methods
        /// <summary>
        /// Sets the local y and z of both femur roots and keeps x. The positions are relative to
        /// the anchors Awake created.
        /// </summary>
        [ContextMenu("TEST")]
        public void SetImplantPositionsOfFemurCoronalAndSaggitalTo(float finalY, float finalZ)
        {
            // NOTE: BOTH LOCAL!
            Vector3 femurPosCoronal = CoronalViewRootFemurImplant.transform.localPosition;
              femurPosCoronal.y = finalY;
              femurPosCoronal.z = finalZ;
             CoronalViewRootFemurImplant.transform.localPosition = femurPosCoronal;

            Vector3 femurPosSaggital = SaggitalViewRootFemurImplant.transform.localPosition;
            femurPosSaggital.y = finalY;
            femurPosSaggital.z = finalZ;
            SaggitalViewRootFemurImplant.transform.localPosition = femurPosSaggital;
        }

        #endregion


        public void SetStartingValuesForCaptureBox(float extensionM, float extensionL, float flexionM, float flexionL)
        {
            // Seeds all four stored capture values and shows every capture box. From then on, each
            // UpdateTextBoxes rewrites the boxes from the rounded stored values.
            FlexionExtensionMeasurements.Instance.LastSetCaptureBox_ExtensionM = extensionM;
            FlexionExtensionMeasurements.Instance.LastSetCaptureBox_ExtensionL = extensionL;
            FlexionExtensionMeasurements.Instance.LastSetCaptureBox_FlexionM = flexionM;
            FlexionExtensionMeasurements.Instance.LastSetCaptureBox_FlexionL = flexionL;

            ShowIntegerStyleNumber(CapturedTextValueTopLeft, extensionM, "mm");
            ShowIntegerStyleNumber(CapturedTextValueTopRight, extensionL, "mm");
            ShowIntegerStyleNumber(CapturedTextValueBottomLeft, flexionM, "mm");
            ShowIntegerStyleNumber(CapturedTextValueBottomRight, flexionL, "mm");

            CapturedTextValueTopLeft.gameObject.SetActive(true);
            CapturedTextValueTopRight.gameObject.SetActive(true);
            CapturedTextValueBottomLeft.gameObject.SetActive(true);
            CapturedTextValueBottomRight.gameObject.SetActive(true);
        }
        
    }


}
