/*
 * Drives the pre-op planning screen. It binds the three views' implant roots from ModelData, then
 * turns each phone or tablet keypad press into a rotation or a move applied to all views of one
 * bone. After each press it reports the action to the step manager, reruns the cut check and
 * refreshes the measurement boxes. Snapshots record and restore each view's implant and anchor
 * transforms plus both implant sizes, and the snapshot taken in Awake is what SetDefault returns
 * to. Update refreshes the boxes once whenever the view in front changes. Size boxes, UI boxes and
 * highlighters are switched through named states, animated on UITransitionManager or at once on
 * UIStateManager.
 */
using TMPro;
using UIFramework;
using UnityEngine;

namespace IxroDor.Zalrofen
{
    /// <summary>
    /// The pre-op planning screen: the three views' implants, the keypads that move them, the implant sizes and the
    /// measurement boxes of the bone being planned.
    /// </summary>
    public class PreOpUI : BaseOpUI
    {
        /// <summary>
        /// Each value is used three ways: as the child index of that key in a tablet keypad, as the
        /// key id read back from a pressed key's sibling index, and as the index into the action
        /// and move arrays in OnKeypad. The order here, the keypads' child order and those arrays
        /// must therefore match.
        /// </summary>
        public enum KeypadElementId
        {
            Up,
            Down,
            Left,
            Right,
            RotLeft,
            RotRight,
        }

        #region Phone keypad
        public GameObject ButtonMoveUp;
        public GameObject ButtonMoveDown;
        public GameObject ButtonMoveLeft;
        public GameObject ButtonMoveRight;
        public GameObject ButtonRotLeft;
        public GameObject ButtonRotRight;
        #endregion

        #region Tablet keypads, one per bone and view; their children are in the order of KeypadElementId
        /// <summary>
        /// OnTabletKeypad finds the keypad of a pressed key by looking its parent up in
        /// TabletKeypads, so each key must be a direct child of one of these objects.
        /// </summary>
        public GameObject IPAD_Femur_CoronalKeypad;
        public GameObject IPAD_Femur_TransverseKeypad;
        public GameObject IPAD_Femur_SaggitalKeypad;
        public GameObject IPAD_Tibia_CoronalKeypad;
        public GameObject IPAD_Tibia_TransverseKeypad;
        public GameObject IPAD_Tibia_SaggitalKeypad;
        #endregion

        #region Implant size ui
        /// <summary>
        /// The size methods switch these boxes between the Normal, Hidden and Disabled states.
        /// </summary>
        public GameObject FemurImplantSizeBox;
        public GameObject TibiaImplantSizeBox;
        public GameObject ButtonFemurSizePlus;
        public GameObject ButtonFemurSizeMinus;
        public GameObject ButtonTibiaSizePlus;
        public GameObject ButtonTibiaSizeMinus;
        #endregion

        #region Measurement boxes
        public TextMeshProUGUI FemurAngle;
        public TextMeshProUGUI FemurAngleName;
        public TextMeshProUGUI FemurRDLeft;
        public TextMeshProUGUI FemurRDRight;
        public TextMeshProUGUI TibiaAngle;
        public TextMeshProUGUI TibiaAngleName;
        public TextMeshProUGUI TibiaRDLeft;
        public TextMeshProUGUI TibiaRDRight;
        /// <summary>
        /// All boxes in an array are moved together to Normal or Dimmed, so each needs a
        /// UITransitionManager.
        /// </summary>
        public GameObject[] FemurUIBoxes;
        public GameObject[] TibiaUIBoxes;
        #endregion

        #region Highlight animators
        public Animator DPadHighlighter;
        public Animator[] DPadHighlighters;
        public Animator HighlighterForVarusTop;
        public Animator HighlighterForVarusBottom;
        public Animator FemurResectLeft;
        public Animator FemurResectRight;
        public Animator TibiaResectLeft;
        public Animator TibiaResectRight;
        public Animator FemurSizeAnimator;
        public Animator TibiaSizeAnimator;
        #endregion

        #region Testmode UI stuff
        public GameObject TestModeTutorialUI;
        public GameObject TestModeUIStateManager;
        public GameObject NextTutorialTestScreenButton;
        public GameObject PreviousTutorialTestScreenButton;

        public GameObject TestCardRootUI;
        public PreopTestCardUI TestCardUIRef;
        #endregion

        /// <summary>
        /// Filled in Awake from the scene's starting transforms and size texts; SetDefault restores
        /// it.
        /// </summary>
        public SnapshotStepData DefaultValuesAtStartOfApp;

        /// <summary>
        /// The view the measurement boxes were last filled for. Update compares it with the view in
        /// front so the boxes are refreshed only when the view changes.
        /// </summary>
        ViewModeId viewShown;

        /// <summary>
        /// The root assignments must come before the snapshot, because StoreStepsnashotValues reads
        /// those roots. Index 0, 1 and 2 of ModelData's implant arrays are taken as the coronal,
        /// transverse and saggital views.
        /// </summary>
        void Awake()
        {
            CoronalViewRootFemurImplant = ModelData.MoveImplantFemur[0];
            CoronalViewRootTibiaImplant = ModelData.MoveImplantTibia[0];

            TransverseViewRootFemurImplant = ModelData.MoveImplantFemur[1];
            TransverseViewRootTibiaImplant = ModelData.MoveImplantTibia[1];

            SaggitalViewRootFemurImplant = ModelData.MoveImplantFemur[2];
            SaggitalViewRootTibiaImplant = ModelData.MoveImplantTibia[2];

            DefaultValuesAtStartOfApp = new SnapshotStepData();
            StoreStepsnashotValues(DefaultValuesAtStartOfApp);
        }

        /// <summary>
        /// Returns the screen to its start. The implants and sizes come back from the Awake
        /// snapshot, the view buttons and test tutorial are hidden, the test card is hidden at
        /// once, the test-mode view marker is set to Coronal and every highlight is stopped.
        /// </summary>
        public void SetDefault()
        {
            RestoreSnapshotState(DefaultValuesAtStartOfApp);

            ViewButtons.SetActive(false);
            TestModeTutorialUI.SetActive(false);
            TestCardRootUI.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Hidden", true);
            ActiveViewForTestModeVisual.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Coronal", true);

            StopAllHighlightAnimations();
        }

        /// <summary>
        /// The boxes follow the view in front.
        /// </summary>
        void Update()
        {
            // UpdateTextBoxes sets viewShown to the view in front, so this runs once per change.
            // It is skipped while there is no step manager.
            if (ViewScroller.ActiveView != viewShown && StepManagerRef != null)
            {
                UpdateTextBoxes();
            }
        }

        /// <summary>
        /// Looks a key up by its position among the keypad's children: for example, RotLeft is
        /// child 4.
        /// </summary>
        public GameObject GetKeypadObject(GameObject keypad, KeypadElementId element)
        {
            return keypad.transform.GetChild((int)element).gameObject;
        }

        /// <summary>
        /// The tablet keypads in the order of ImplantViewEditorModeId (femur coronal, transverse, saggital, then tibia).
        /// </summary>
        GameObject[] TabletKeypads
        {
            get
            {
                // A new array is built on each read. A keypad's index in it runs from 0 for the
                // femur coronal keypad to 5 for the tibia saggital keypad.
                return new GameObject[] { IPAD_Femur_CoronalKeypad, IPAD_Femur_TransverseKeypad, IPAD_Femur_SaggitalKeypad, IPAD_Tibia_CoronalKeypad, IPAD_Tibia_TransverseKeypad, IPAD_Tibia_SaggitalKeypad };
            }
        }

        #region Keypad handlers
        // The phone keypad works on the bone and view being edited now.
        public void OnKeypadUp()
        {
            // The step manager supplies the editor mode. If it reports None, OnKeypad does
            // nothing.
            OnKeypad(StepManagerRef.GetActiveViewAndBoneBeingManipulated(), KeypadElementId.Up);
        }

        public void OnKeypadDown()
        {
            OnKeypad(StepManagerRef.GetActiveViewAndBoneBeingManipulated(), KeypadElementId.Down);
        }

        public void OnKeypadLeft()
        {
            OnKeypad(StepManagerRef.GetActiveViewAndBoneBeingManipulated(), KeypadElementId.Left);
        }

        public void OnKeypadRight()
        {
            OnKeypad(StepManagerRef.GetActiveViewAndBoneBeingManipulated(), KeypadElementId.Right);
        }

        public void OnKeypadRotationLeft()
        {
            OnKeypad(StepManagerRef.GetActiveViewAndBoneBeingManipulated(), KeypadElementId.RotLeft);
        }

        public void OnKeypadRotationRight()
        {
            OnKeypad(StepManagerRef.GetActiveViewAndBoneBeingManipulated(), KeypadElementId.RotRight);
        }

        /// <summary>
        /// A key of a tablet keypad, which works on the bone and view of its keypad.
        /// </summary>
        public void OnTabletKeypad(GameObject key)
        {
            // IndexOf compares the key's parent with each keypad, and it returns -1 for a key that
            // is not under one of them.
            int keypad = System.Array.IndexOf(TabletKeypads, key.transform.parent.gameObject);
            // The +1 shifts the 0-based keypad index onto the editor mode values: the tibia
            // transverse keypad at index 4 gives mode 5, and a key outside the keypads gives mode
            // 0. The key's sibling index is taken as its KeypadElementId.
            OnKeypad((ImplantViewEditorModeId)(keypad + 1), (KeypadElementId)key.transform.GetSiblingIndex());
        }

        /// <summary>
        /// Rotates the implant in the plane of the view (varus/valgus in coronal, rotation in transverse, flexion or
        /// slope in saggital) about the anchor of that view, or moves it along the screen, in every view alike.
        /// </summary>
        void OnKeypad(ImplantViewEditorModeId editing, KeypadElementId key)
        {
            // When no bone and view are being edited, nothing is moved, reported or measured.
            if (editing == ImplantViewEditorModeId.None)
                return;

            // Modes from TibiaBottomBoneCoronal upward belong to the tibia, and all lower modes to
            // the femur.
            BoneType bone = editing >= ImplantViewEditorModeId.TibiaBottomBoneCoronal ? BoneType.Tibia : BoneType.Femur;
            // The modes run coronal, transverse, saggital for each bone, so (mode - 1) % 3 gives
            // the view. For example, mode 5 (tibia transverse) gives 4 % 3 = 1, the transverse
            // slot of ModelData's implant arrays and of turnLeft.
            int view = ((int)editing - 1) % 3;
            // Both arrays are indexed by the key's value. moves holds only the four directions, so
            // it is read only for Up through Right.
            OpStepActionId[] actions = { OpStepActionId.MoveUp, OpStepActionId.MoveDown, OpStepActionId.MoveLeft, OpStepActionId.MoveRight, OpStepActionId.RotationLeft, OpStepActionId.RotationRight };
            Vector3[] moves = { Vector3.up, Vector3.down, Vector3.left, Vector3.right };

            if (key == KeypadElementId.RotLeft || key == KeypadElementId.RotRight)
            {
                // Each view turns about its own local axis: a left turn is -amount about z in
                // coronal, +amount about y in transverse and +amount about x in saggital, and
                // RotRight uses the negated vector. With an amount of 2, RotRight in transverse
                // gives the turn (0, -2, 0) and the axis (0, -1, 0).
                Vector3[] turnLeft = { new Vector3(0f, 0f, -RotationAmountPerKeypadStroke), new Vector3(0f, RotationAmountPerKeypadStroke, 0f), new Vector3(RotationAmountPerKeypadStroke, 0f, 0f) };
                Vector3 turn = key == KeypadElementId.RotLeft ? turnLeft[view] : -turnLeft[view];
                // The rotation is applied between these two calls. The anchor positions are saved
                // and copied from the edited mode's bone first, then restored once every view has
                // been turned.
                StepManagerRef.AnchorManagementRef.TemporarySaveAllAnchorPositionsAndCopyFromBone(editing);
                ApplyRotationOnAllModelViews(turn, turn.normalized, bone);
                StepManagerRef.AnchorManagementRef.RestoreAnchorPositions();
            }
            else
            {
                // the move on screen, in the implant's own space in the view it is seen in, is the same move in every view
                GameObject implant = bone == BoneType.Femur ? ModelData.MoveImplantFemur[view] : ModelData.MoveImplantTibia[view];
                // The screen direction is scaled by MovementAmountPerKeypadStroke times 100 in
                // world units, then converted into the parent's local space, which also divides
                // out the parent's scale. For example, an amount of 0.001 with Right gives a world
                // move of (0.1, 0, 0).
                ApplyPositionOnAllModelViews(implant.transform.parent.InverseTransformVector(moves[(int)key] * MovementAmountPerKeypadStroke * 100f), bone);
            }

            // The action is reported first, and then the cut is rechecked and the boxes are
            // remeasured. Both of those later steps read the implants as just moved, so they must
            // come after the move.
            StepManagerRef.OnStepActionPerformed(actions[(int)key]);
            StepManagerRef.ApplyCSG();
            UpdateTextBoxes();
        }
        #endregion

        /// <summary>
        /// Every key of the tablet keypads and the size buttons can be pressed again.
        /// </summary>
        public void ResetTabletStuffForRetry()
        {
            // Every key is set back to Normal at once, so each child of each tablet keypad needs a
            // UIStateManager.
            GameObject[] keypads = TabletKeypads;
            for (int i = 0; i < keypads.Length; i++)
            {
                for (int j = 0; j < keypads[i].transform.childCount; j++)
                {
                    keypads[i].transform.GetChild(j).GetComponent<UIStateManager>().SetActiveStateIfNotActive("Normal", true);
                }
            }
            ButtonFemurSizePlus.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Normal", true);
            ButtonFemurSizeMinus.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Normal", true);
            ButtonTibiaSizePlus.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Normal", true);
            ButtonTibiaSizeMinus.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Normal", true);
        }

        public void StopAllHighlightAnimations()
        {
            StopHighlightAnimation(DPadHighlighter);
            for (int i = 0; i < DPadHighlighters.Length; i++)
            {
                StopHighlightAnimation(DPadHighlighters[i]);
            }
            StopHighlightAnimation(HighlighterForVarusTop);
            StopHighlightAnimation(HighlighterForVarusBottom);
            StopHighlightAnimation(FemurResectLeft);
            StopHighlightAnimation(FemurResectRight);
            StopHighlightAnimation(TibiaResectLeft);
            StopHighlightAnimation(TibiaResectRight);
            StopHighlightAnimation(FemurSizeAnimator);
            StopHighlightAnimation(TibiaSizeAnimator);
        }

        public void HighlightUIBoxesForFemur()
        {
            SetStateOfBoxes(FemurUIBoxes, "Normal");
        }

        public void DehighlightUIBoxesForFemur()
        {
            SetStateOfBoxes(FemurUIBoxes, "Dimmed");
        }

        public void HighlightUIBoxesForTibia()
        {
            SetStateOfBoxes(TibiaUIBoxes, "Normal");
        }

        public void DehighlightUIBoxesForTibia()
        {
            SetStateOfBoxes(TibiaUIBoxes, "Dimmed");
        }

        /// <summary>
        /// Transitions each box to the given state; the callers pass Normal to highlight and Dimmed
        /// to dim.
        /// </summary>
        void SetStateOfBoxes(GameObject[] boxes, string state)
        {
            for (int i = 0; i < boxes.Length; i++)
            {
                boxes[i].GetComponent<UITransitionManager>().TransitionTo(state);
            }
        }

        /// <summary>
        /// Shows a size box, animated or at once; it may stay disabled.
        /// </summary>
        public void ShowFemurImplantSize(bool animate, bool onlyDisable = false)
        {
            // With onlyDisable the box goes to Disabled rather than Normal, so this call can also
            // disable a box that stays in view.
            SetStateOfSizeBox(FemurImplantSizeBox, onlyDisable ? "Disabled" : "Normal", animate);
        }

        public void ShowTibiaImplantSize(bool animate, bool onlyDisable = false)
        {
            SetStateOfSizeBox(TibiaImplantSizeBox, onlyDisable ? "Disabled" : "Normal", animate);
        }

        /// <summary>
        /// Hides a size box, or (the tablet, where it stays in place) only disables it.
        /// </summary>
        public void HideFemurImplantSize(bool animate, bool onlyDisable = false)
        {
            SetStateOfSizeBox(FemurImplantSizeBox, onlyDisable ? "Disabled" : "Hidden", animate);
        }

        public void HideTibiaImplantSize(bool animate, bool onlyDisable = false)
        {
            SetStateOfSizeBox(TibiaImplantSizeBox, onlyDisable ? "Disabled" : "Hidden", animate);
        }

        void SetStateOfSizeBox(GameObject box, string state, bool animate)
        {
            // Animated changes go through UITransitionManager. Otherwise UIStateManager switches
            // the state at once.
            if (animate)
            {
                box.GetComponent<UITransitionManager>().TransitionTo(state);
            }
            else
            {
                box.GetComponent<UIStateManager>().SetActiveStateIfNotActive(state, true);
            }
        }

        /// <summary>
        /// Records the local rotation and position of each of the six view implants and of each
        /// one's parent anchor, 24 transform values in all. It also stores both sizes parsed from
        /// the size texts, which must hold whole numbers or int.Parse throws a FormatException.
        /// </summary>
        public void StoreStepsnashotValues(SnapshotStepData snapshot)
        {
            snapshot.AnchorCoronalViewRootFemurImplantRotation = CoronalViewRootFemurImplant.transform.parent.localRotation;
            snapshot.AnchorTransverseViewRootFemurImplantRotation = TransverseViewRootFemurImplant.transform.parent.localRotation;
            snapshot.AnchorSaggitalViewRootFemurImplantRotation = SaggitalViewRootFemurImplant.transform.parent.localRotation;
            snapshot.AnchorCoronalViewRootTibiaImplantRotation = CoronalViewRootTibiaImplant.transform.parent.localRotation;
            snapshot.AnchorTransverseViewRootTibiaImplantRotation = TransverseViewRootTibiaImplant.transform.parent.localRotation;
            snapshot.AnchorSaggitalViewRootTibiaImplantRotation = SaggitalViewRootTibiaImplant.transform.parent.localRotation;
            snapshot.AnchorCoronalViewRootFemurImplantPosition = CoronalViewRootFemurImplant.transform.parent.localPosition;
            snapshot.AnchorTransverseViewRootFemurImplantPosition = TransverseViewRootFemurImplant.transform.parent.localPosition;
            snapshot.AnchorSaggitalViewRootFemurImplantPosition = SaggitalViewRootFemurImplant.transform.parent.localPosition;
            snapshot.AnchorCoronalViewRootTibiaImplantPosition = CoronalViewRootTibiaImplant.transform.parent.localPosition;
            snapshot.AnchorTransverseViewRootTibiaImplantPosition = TransverseViewRootTibiaImplant.transform.parent.localPosition;
            snapshot.AnchorSaggitalViewRootTibiaImplantPosition = SaggitalViewRootTibiaImplant.transform.parent.localPosition;
            snapshot.CoronalViewRootFemurImplantRotation = CoronalViewRootFemurImplant.transform.localRotation;
            snapshot.TransverseViewRootFemurImplantRotation = TransverseViewRootFemurImplant.transform.localRotation;
            snapshot.SaggitalViewRootFemurImplantRotation = SaggitalViewRootFemurImplant.transform.localRotation;
            snapshot.CoronalViewRootTibiaImplantRotation = CoronalViewRootTibiaImplant.transform.localRotation;
            snapshot.TransverseViewRootTibiaImplantRotation = TransverseViewRootTibiaImplant.transform.localRotation;
            snapshot.SaggitalViewRootTibiaImplantRotation = SaggitalViewRootTibiaImplant.transform.localRotation;
            snapshot.CoronalViewRootFemurImplantPosition = CoronalViewRootFemurImplant.transform.localPosition;
            snapshot.TransverseViewRootFemurImplantPosition = TransverseViewRootFemurImplant.transform.localPosition;
            snapshot.SaggitalViewRootFemurImplantPosition = SaggitalViewRootFemurImplant.transform.localPosition;
            snapshot.CoronalViewRootTibiaImplantPosition = CoronalViewRootTibiaImplant.transform.localPosition;
            snapshot.TransverseViewRootTibiaImplantPosition = TransverseViewRootTibiaImplant.transform.localPosition;
            snapshot.SaggitalViewRootTibiaImplantPosition = SaggitalViewRootTibiaImplant.transform.localPosition;
            snapshot.TibiaSize = int.Parse(TibiaImplantSize.text);
            snapshot.FemurSize = int.Parse(FemurImplantSize.text);
        }

        /// <summary>
        /// Writes back exactly the values StoreStepsnashotValues read, anchors and implants alike,
        /// then sets both sizes through the size setters. A store followed by a restore therefore
        /// returns the implants to the plan of that moment.
        /// </summary>
        public void RestoreSnapshotState(SnapshotStepData snapshot)
        {
            CoronalViewRootFemurImplant.transform.parent.localRotation = snapshot.AnchorCoronalViewRootFemurImplantRotation;
            TransverseViewRootFemurImplant.transform.parent.localRotation = snapshot.AnchorTransverseViewRootFemurImplantRotation;
            SaggitalViewRootFemurImplant.transform.parent.localRotation = snapshot.AnchorSaggitalViewRootFemurImplantRotation;
            CoronalViewRootTibiaImplant.transform.parent.localRotation = snapshot.AnchorCoronalViewRootTibiaImplantRotation;
            TransverseViewRootTibiaImplant.transform.parent.localRotation = snapshot.AnchorTransverseViewRootTibiaImplantRotation;
            SaggitalViewRootTibiaImplant.transform.parent.localRotation = snapshot.AnchorSaggitalViewRootTibiaImplantRotation;
            CoronalViewRootFemurImplant.transform.parent.localPosition = snapshot.AnchorCoronalViewRootFemurImplantPosition;
            TransverseViewRootFemurImplant.transform.parent.localPosition = snapshot.AnchorTransverseViewRootFemurImplantPosition;
            SaggitalViewRootFemurImplant.transform.parent.localPosition = snapshot.AnchorSaggitalViewRootFemurImplantPosition;
            CoronalViewRootTibiaImplant.transform.parent.localPosition = snapshot.AnchorCoronalViewRootTibiaImplantPosition;
            TransverseViewRootTibiaImplant.transform.parent.localPosition = snapshot.AnchorTransverseViewRootTibiaImplantPosition;
            SaggitalViewRootTibiaImplant.transform.parent.localPosition = snapshot.AnchorSaggitalViewRootTibiaImplantPosition;
            CoronalViewRootFemurImplant.transform.localRotation = snapshot.CoronalViewRootFemurImplantRotation;
            TransverseViewRootFemurImplant.transform.localRotation = snapshot.TransverseViewRootFemurImplantRotation;
            SaggitalViewRootFemurImplant.transform.localRotation = snapshot.SaggitalViewRootFemurImplantRotation;
            CoronalViewRootTibiaImplant.transform.localRotation = snapshot.CoronalViewRootTibiaImplantRotation;
            TransverseViewRootTibiaImplant.transform.localRotation = snapshot.TransverseViewRootTibiaImplantRotation;
            SaggitalViewRootTibiaImplant.transform.localRotation = snapshot.SaggitalViewRootTibiaImplantRotation;
            CoronalViewRootFemurImplant.transform.localPosition = snapshot.CoronalViewRootFemurImplantPosition;
            TransverseViewRootFemurImplant.transform.localPosition = snapshot.TransverseViewRootFemurImplantPosition;
            SaggitalViewRootFemurImplant.transform.localPosition = snapshot.SaggitalViewRootFemurImplantPosition;
            CoronalViewRootTibiaImplant.transform.localPosition = snapshot.CoronalViewRootTibiaImplantPosition;
            TransverseViewRootTibiaImplant.transform.localPosition = snapshot.TransverseViewRootTibiaImplantPosition;
            SaggitalViewRootTibiaImplant.transform.localPosition = snapshot.SaggitalViewRootTibiaImplantPosition;
            SetTibiaImplantSize(snapshot.TibiaSize);
            SetFemurImplantSize(snapshot.FemurSize);
        }

        /// <summary>
        /// The measurement boxes of the view in front: femur and tibia angle of that view, resection depths in mm,
        /// both to the nearest half.
        /// </summary>
        public override void UpdateTextBoxes()
        {
            // Every value is measured and rounded before any box reads it, so all boxes show
            // results from the same pass.
            JointMeasurements m = JointMeasurements.Instance;
            // Recorded first so Update treats this view as shown and does not refresh again.
            viewShown = ViewScroller.ActiveView;
            m.MeasureDistances(this, 0f);
            m.RoundUpToPreop();

            // The coronal values are the defaults: varus/valgus angles and distal femoral depths.
            // The transverse view swaps in rotations, and the saggital view swaps in flexion and
            // slope.
            float femurAngle = m.FemurVarusValgus;
            float tibiaAngle = m.TibialVarusValgus;
            string femurName = m.GetVarusValgus(femurAngle, BoneType.Femur);
            string tibiaName = m.GetVarusValgus(tibiaAngle, BoneType.Tibia);
            float femurLeft = m.FemurRDDistalMedial;
            float femurRight = m.FemurRDDistalLateral;
            if (ViewScroller.ActiveView == ViewModeId.Transverse)
            {
                femurAngle = m.FemurInternalExternalRotation;
                tibiaAngle = m.TibialExternalInternalRotation;
                femurName = m.GetExternalInternal(femurAngle, BoneType.Femur);
                tibiaName = m.GetExternalInternal(tibiaAngle, BoneType.Tibia);
            }
            else if (ViewScroller.ActiveView == ViewModeId.Saggital)
            {
                femurAngle = m.FemurFlexionExtensionRotation;
                tibiaAngle = m.TibialPosteriorAnteriorSlope;
                femurName = m.GetFlexionExtension(femurAngle);
                tibiaName = m.GetSlope(tibiaAngle);
            }
            // Both the transverse and saggital views show the posterior femoral depths. The tibial
            // depths are the same in every view.
            if (ViewScroller.ActiveView != ViewModeId.Coronal)
            {
                femurLeft = m.FemurRDPosteriorMedial;
                femurRight = m.FemurRDPosteriorLateral;
            }

            // Angles are shown without their sign, and the name text carries the direction. For
            // example, a femur angle of -1.5 shows 1.5 next to the name GetVarusValgus returns for
            // -1.5.
            SetNiceNumber(FemurAngle, Mathf.Abs(femurAngle));
            FemurAngleName.text = femurName;
            SetNiceNumber(TibiaAngle, Mathf.Abs(tibiaAngle));
            TibiaAngleName.text = tibiaName;
            SetNiceNumber(FemurRDLeft, femurLeft, "mm");
            SetNiceNumber(FemurRDRight, femurRight, "mm");
            SetNiceNumber(TibiaRDLeft, m.TibialRDMedial, "mm");
            SetNiceNumber(TibiaRDRight, m.TibialRDLateral, "mm");
            // Only the four depth boxes are colored, each by its own value.
            HelperSetColorForUIBox(femurLeft, FemurRDLeft);
            HelperSetColorForUIBox(femurRight, FemurRDRight);
            HelperSetColorForUIBox(m.TibialRDMedial, TibiaRDLeft);
            HelperSetColorForUIBox(m.TibialRDLateral, TibiaRDRight);
        }
    }
}
