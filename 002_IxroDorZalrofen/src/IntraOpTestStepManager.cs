/*
 * Runs the intra-op test mode: a four-page tutorial, a randomized starting pose for the bones and
 * implants, switching between the coronal and transverse/sagittal views by swipe or method call,
 * implant size changes, and the finish/submit flow that shows an end card. Most state is shared
 * through inherited references, mainly IntraOpUIRef, whose CurrentTestStep and
 * BestUpdatedValueForFlxAngle are read and written across these methods. The tutorial page is not
 * stored here; it is the numeric active-state name of the tutorial UI state manager. SetDefault
 * sets up the layout, opens tutorial page 1 and ends by calling Reset. Leaving the last tutorial
 * page starts test step 0, and Finish then advances the step and shows the end card.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using IxroDor;
using UIFramework;


namespace IxroDor.Zalrofen
{
    /// <summary>
    /// Members used here without a declaration, such as IntraOpUIRef, ViewScrollerRef,
    /// AnchorManagementRef, ModelDataRef, StepManagerUI and AppStartupRef, are inherited from
    /// BaseIntraOpStepManager.
    /// </summary>
    public class IntraOpTestStepManager : BaseIntraOpStepManager
    {

        /// <summary>
        /// Read only in GetActiveViewAndBoneBeingManipulated, to find which bone is highlighted in
        /// the active view.
        /// </summary>
        public HighlightSelectedModels PreOpSelectModelRef;
        public HighlightQuadAnimator FlashRef;
        /// <summary>
        /// Its Mode decides whether swipes are handled; swipes in any mode other than
        /// IntraOpTestMode are ignored.
        /// </summary>
        public MakoSimulationManager SimulationRef;
        public SwipeManager SwipeManagerRef;
        /// <summary>
        /// Shows the tutorial card and the end card; its TestRangesToUse supplies the randomized
        /// alignment and implant values read by Reset and by the bone-angle view change.
        /// </summary>
        public IntraopTestCardUI TestCardUIRef;


        int testvalue;

        /// <summary>
        /// Stores the model position and rotation once at startup and subscribes to the static
        /// swipe event. The matching unsubscribe in OnDestroy keeps the static event from calling a
        /// destroyed manager.
        /// </summary>
        private void Awake()
        {
            StoreModelPositionRotation();
            SwipeManager.OnSwipeDetected += SwipeManager_OnSwipeDetected;

        }

        private void OnDestroy()
        {
            SwipeManager.OnSwipeDetected -= SwipeManager_OnSwipeDetected;
        }

        /// <summary>
        /// Returns early on tablets, outside test mode, while the view scroller is moving, or in
        /// the frame right after an anchor drag, so an anchor drag is not also handled as a swipe.
        /// Any leftward swipe (left, down-left, up-left) moves Coronal to Transverse, and any
        /// rightward one moves Transverse back to Coronal; every other direction and view pair does
        /// nothing.
        /// </summary>
        void SwipeManager_OnSwipeDetected(Swipe swipeDirection, Vector2 swipeVelocity) {

            if (DeviceScreenManager.DeviceMode == DeviceModeId.Tablet)
            {
                return;
            }

            if (SimulationRef.Mode != OperationMode.IntraOpTestMode)
                return;

            if (ViewScrollerRef.IsScrolling)
                return;

            if (AnchorDragger.HadAnchorDragLastFrame)
                return;

            switch (swipeDirection)
            {
                case Swipe.Left:
                case Swipe.DownLeft:
                case Swipe.UpLeft:

                    if (ViewScrollerRef.ActiveView == ViewModeId.Coronal)
                        StartCoroutine(ChangeStepView(ViewModeId.Transverse));
                    break;
            }
            // The two direction sets don't overlap, so at most one of the two switches acts on a
            // given swipe.
            switch (swipeDirection)
            {
                case Swipe.Right:
                case Swipe.DownRight:
                case Swipe.UpRight:

                    if (ViewScrollerRef.ActiveView == ViewModeId.Transverse)
                        StartCoroutine(ChangeStepView(ViewModeId.Coronal));
                    break;
            }
        }

        /// <summary>
        /// Leaves the mode the same way a tablet Finish does once the button no longer reads
        /// SUBMIT.
        /// </summary>
        public void OnSubmitResultsAndExit()
        {
            AppStartupRef.HideCurrentModeAndShowSelect();
        }

        /// <summary>
        /// On phones each call increments CurrentTestStep and shows the end card for the new step.
        /// On tablets the finish button's label picks the branch, and SetDefault sets that label to
        /// SUBMIT.
        /// </summary>
        public override void Finish()
        {


            if (DeviceScreenManager.DeviceMode == DeviceModeId.Phone)
            {
                IntraOpUIRef.CurrentTestStep++;
                TestCardUIRef.ShowEndCard(IntraOpUIRef.CurrentTestStep);
                return;
            }
            else
            {
                // tablet
                string text = StepManagerUI.FinishButton.transform.GetChild(0).GetComponent<UIText>().GetActiveState().Text.Value;

                // While the label is SUBMIT the step advances and the finish and reset buttons are
                // hidden; any other label exits to mode selection.
                if (text == "SUBMIT")
                {
                    IntraOpUIRef.CurrentTestStep++;

                    StepManagerUI.FinishButton.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Hidden");
                    StepManagerUI.ResetButton.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Hidden");

                    TestCardUIRef.ShowEndCard(IntraOpUIRef.CurrentTestStep);

                    return;
                }
                else
                {
                    AppStartupRef.HideCurrentModeAndShowSelect();
                }
            }
        }

        /// <summary>
        /// Logs the skip only when the app singleton exists. It then forces the tutorial state to
        /// "4", so the following OnNextTutorialScreen reads page 4 and closes the tutorial instead
        /// of moving to a page 5.
        /// </summary>
        public void OnSkipTutorialScreen()
        {
            if (AppSingleton.Instance != null)
            {
                AppSingleton.Instance.AnalyticEvent("tap", "skip_tutorial");
            }
            
            IntraOpUIRef.TestModeUIStateManager.GetComponent<UIStateManager>().SetActiveState("4", true, true);
            OnNextTutorialScreen();
        }

        /// <summary>
        /// Tutorial pages are the states "1" to "4" of the tutorial UI state manager. Page 4 labels
        /// the next button START and every other page labels it NEXT. Page 1 disables the previous
        /// button and every other page enables it.
        /// </summary>
        void GoToTutorialPage(int pageIndex)
        {
            IntraOpUIRef.TestModeUIStateManager.GetComponent<UIStateManager>().SetActiveStateIfNotActive(pageIndex.ToString());

            if (pageIndex == 4)
            {
                IntraOpUIRef.NextTutorialTestScreenButton.transform.GetChild(0).GetComponent<UIText>().GetActiveState().Text.Value = "START";
            }
            else
            {
                IntraOpUIRef.NextTutorialTestScreenButton.transform.GetChild(0).GetComponent<UIText>().GetActiveState().Text.Value = "NEXT";
            }

            if (pageIndex == 1)
            {
                IntraOpUIRef.PreviousTutorialTestScreenButton.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Disabled");
            }
            else
            {
                IntraOpUIRef.PreviousTutorialTestScreenButton.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Normal");
            }
        }

        public void OnNextTutorialScreen()
        {
            // The page number is parsed from the active state's name, so that name must be a
            // numeric string, or int.Parse throws.
            int goToIndex = int.Parse(IntraOpUIRef.TestModeUIStateManager.GetComponent<UIStateManager>().ActiveState);
    
            // On page 4 the finish and reset buttons become Normal, the tutorial UI is
            // deactivated, and test step 0 begins with its card shown as a tutorial.
            if (goToIndex == 4) // last tutorial page
            {
                StepManagerUI.FinishButton.GetComponent<UIStateManager>().SetActiveState("Normal", true, true);
                StepManagerUI.ResetButton.GetComponent<UIStateManager>().SetActiveState("Normal", true, true);
        
                IntraOpUIRef.TestModeTutorialUI.SetActive(false);
        
                IntraOpUIRef.CurrentTestStep = 0;
                TestCardUIRef.ShowCardStepAsTutorial(0);
                return;
            }
            else
            {
                // Any page before the last moves one on, e.g. 2 becomes 3.
                goToIndex++;
            }
    
            GoToTutorialPage(goToIndex);
        }

        /// <summary>
        /// Steps back one page, but not below 1. From page 1 it computes 0, clamps back to 1, and
        /// re-applies page 1.
        /// </summary>
        public void OnPreviousTutorialScreen()
        {
            int goToIndex = int.Parse(IntraOpUIRef.TestModeUIStateManager.GetComponent<UIStateManager>().ActiveState);
            goToIndex--;

            if (goToIndex < 1)
            {
                goToIndex = 1;
            }

            GoToTutorialPage(goToIndex);
        }

        /// <summary>
        /// Puts test mode into its starting layout. The base defaults run first, so every setting
        /// after them takes precedence. The tutorial opens on page 1, bone clicking is turned off,
        /// femur anchors are shown and draggable, control buttons are reset, and the implant sizes
        /// are set. Reset runs last to apply the randomized pose.
        /// </summary>
        public override void SetDefault()
        {
            base.SetDefault();
            IntraOpUIRef.StopAllHighlightAnimations();

            if (IntraOpUIRef.RootIntraOpUI != null)
            {
                // The intra-op UI root is given a top margin of 0 and a bottom margin of 100, but
                // only when that root exists.
                IntraOpUIRef.RootIntraOpUI.GetComponent<UITransformation>().GetActiveState().MarginTop.Value = 0;
                IntraOpUIRef.RootIntraOpUI.GetComponent<UITransformation>().GetActiveState().MarginBottom.Value = 100;
            }
            IntraOpUIRef.SetDefault();
            IntraOpUIRef.BringCardUp.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Normal");


            int goToScreen = 1;

            IntraOpUIRef.TestModeTutorialUI.SetActive(true);
            GoToTutorialPage(goToScreen);



            IntraOpUIRef.PasteValuesUI.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Normal");

            StepManagerUI.ShowText("In this mode you can adjust the implants without any restrictions.");




            // Femur and tibia stay unclickable in this mode; adjustments go through anchors and
            // buttons instead.
            Interactions3DRef.CanClickFemur = false;
            Interactions3DRef.CanClickTibia = false;

            // Femur anchors are shown in both the coronal and sagittal views; the tibia is aligned
            // to the femur anchor later, in Reset and after each drag.
            AnchorManagementRef.ShowAnchor(AnchorDragger.AnchorId.Femur, ViewModeId.Coronal, false);
            AnchorManagementRef.ShowAnchor(AnchorDragger.AnchorId.Femur, ViewModeId.Saggital, false);
            AnchorManagementRef.CanDragAnchor = true;


            HelperSetAnchorToViewBone(ViewModeId.Coronal);


            StepManagerUI.HideTextbox();

            IntraOpUIRef.ViewButtons.SetActive(true);

            FlexionExtensionMeasurements.Instance.Clear();

            // Phones set the size boxes' visibility directly, while tablets switch their UI state
            // to Normal.
            if (DeviceScreenManager.DeviceMode == DeviceModeId.Phone)
            {
                IntraOpUIRef.FemurImplantSizeBox.GetComponent<UIAppearence>().GetActiveState().Visibility.Value = UIVisibility.Visible;
                IntraOpUIRef.TibiaImplantSizeBox.GetComponent<UIAppearence>().GetActiveState().Visibility.Value = UIVisibility.Visible;
            }
            else
            {
                IntraOpUIRef.FemurImplantSizeBox.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Normal");
                IntraOpUIRef.TibiaImplantSizeBox.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Normal");
            }


            IntraOpUIRef.ButtonBottomMoveDown.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Normal");
            IntraOpUIRef.ButtonBottomMoveUp.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Normal");
            IntraOpUIRef.ButtonKeypadBottomRotateLeft.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Normal");
            IntraOpUIRef.ButtonKeypadBottomRotateRight.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Normal");
            IntraOpUIRef.ButtonKeypadTopRotateLeft.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Normal");
            IntraOpUIRef.ButtonKeypadTopRotateRight.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Normal");
            IntraOpUIRef.ButtonTopMoveDown.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Normal");
            IntraOpUIRef.ButtonTopMoveLeft.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Normal");
            IntraOpUIRef.ButtonTopMoveRight.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Normal");
            IntraOpUIRef.ButtonTopMoveUp.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Normal");


            // The SUBMIT label set here is the text Finish checks to decide whether to submit or
            // exit.
            if (DeviceScreenManager.DeviceMode == DeviceModeId.Tablet)
            {
                StepManagerUI.FinishButton.transform.GetChild(0).GetComponent<UIText>().GetActiveState().Text.Value = "SUBMIT";
                IntraOpUIRef.IPAD_ButtonKeypadSaggitalFemurRotateLeft.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Normal");
                IntraOpUIRef.IPAD_ButtonKeypadSaggitalFemurRotateRight.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Normal");
                IntraOpUIRef.IPAD_ButtonKeypadSaggitalTibiaRotateLeft.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Normal");
                IntraOpUIRef.IPAD_ButtonKeypadSaggitalTibiaRotateRight.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Normal");

                IntraOpUIRef.TabletLearnCardUI.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Hidden");
                IntraOpUIRef.TestCardUIRef.RootUI.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Visible");

            }


            // The capture button starts Disabled and is moved to Normal when an OnCapturePose
            // action arrives. The reverse view button starts Disabled, the opposite of the forward
            // one.
            IntraOpUIRef.ButtonCapture.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Disabled");
            IntraOpUIRef.ButtonChangeView.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Normal");
            IntraOpUIRef.ButtonChangeViewReverse.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Disabled");

            // Femur size 3 and tibia size 4 differ by one, which stays within the one-size gap
            // that OnStepActionPerformed enforces.
            IntraOpUIRef.SetFemurImplantSize(3);
            IntraOpUIRef.SetTibiaImplantSize(4);

            Reset();
        }

        /// <summary>
        /// Reachable from the component's context menu in the Unity editor.
        /// </summary>
        [ContextMenu("TEST VARUS")]
        public void TestAngle()
        {
            // With int arguments Random.Range excludes the upper bound, so the value is a whole
            // number from -10 to 9, stored as a float.
            float varusValgus = UnityEngine.Random.Range(-10, 10);
            IntraOpUIRef.UpdateTextBoxes();
            // Animates from the previous flex and varus/valgus angles to the current best flex
            // angle and the random varus/valgus value.
            StartCoroutine(ApplyViewBoneAnimation(false, IntraOpUIRef.BestUpdatedValueForFlxAngle, HelperPreviousFlexAngle, varusValgus, HelperPreviousVarusValgusAngle));
        }

        /// <summary>
        /// In the active view the femur is checked before the tibia, so if both are highlighted the
        /// femur is reported. If neither is highlighted, or the view is some other value, the
        /// result is None.
        /// </summary>
        public override ImplantViewEditorModeId GetActiveViewAndBoneBeingManipulated()
        {
            switch (ViewScrollerRef.ActiveView)
            {
                case ViewModeId.Coronal:
                    if (PreOpSelectModelRef.IsHighlighted(BoneType.Femur, ViewModeId.Coronal))
                        return ImplantViewEditorModeId.FemurTopBoneCoronal;
                    else if (PreOpSelectModelRef.IsHighlighted(BoneType.Tibia, ViewModeId.Coronal))
                        return ImplantViewEditorModeId.TibiaBottomBoneCoronal;
                    break;
                case ViewModeId.Transverse:
                    if (PreOpSelectModelRef.IsHighlighted(BoneType.Femur, ViewModeId.Transverse))
                        return ImplantViewEditorModeId.FemurTopBoneTransverse;
                    else if (PreOpSelectModelRef.IsHighlighted(BoneType.Tibia, ViewModeId.Transverse))
                        return ImplantViewEditorModeId.TibiaBottomBoneTransverse;
                    break;
                case ViewModeId.Saggital:
                    if (PreOpSelectModelRef.IsHighlighted(BoneType.Femur, ViewModeId.Saggital))
                        return ImplantViewEditorModeId.FemurTopBoneSaggital;
                    else if (PreOpSelectModelRef.IsHighlighted(BoneType.Tibia, ViewModeId.Saggital))
                        return ImplantViewEditorModeId.TibiaBottomBoneSaggital;
                    break;
            }

            return ImplantViewEditorModeId.None;
        }

        public override void OnStepActionPerformed(OpStepActionId id, object data)
        {
            switch (id)
            {
                case OpStepActionId.IncreasedFemurImplantSize:
                case OpStepActionId.DecreasedFemurImplantSize:

                    // data must hold a boxed int for the cast to succeed. The femur size is kept
                    // within one of the tibia size and then clamped to 1..ImplantSizes. For
                    // example, with tibia 4, a requested 6 becomes 5 and a requested 2 becomes 3.
                    int femurIndexValue = (int)data;
                    int tibiaIndexValue = ModelDataRef.GetActiveTibiaImplantIndex().Value;

                    if (femurIndexValue > tibiaIndexValue + 1)
                    {
                        femurIndexValue = tibiaIndexValue + 1;
                    }

                    if (femurIndexValue < tibiaIndexValue - 1)
                    {
                        femurIndexValue = tibiaIndexValue - 1;
                    }

                    femurIndexValue = Mathf.Clamp(femurIndexValue, 1, PrepareImportedModel.ImplantSizes);

                    IntraOpUIRef.SetFemurImplantSize(femurIndexValue);
                    break;
                case OpStepActionId.IncreasedTibiaImplantSize:
                case OpStepActionId.DecreasedTibiaImplantSize:

                    // Mirrors the femur case, with the femur size as the reference. For example,
                    // with femur 1, a requested tibia 3 becomes 2, while a requested 0 first
                    // becomes 0 from the lower limit and then 1 from the clamp.
                    int femurIndexValueX = ModelDataRef.GetActiveFemurImplantIndex().Value;
                    int tibiaIndexValueX = (int)data;

                    if (tibiaIndexValueX > femurIndexValueX + 1)
                    {
                        tibiaIndexValueX = femurIndexValueX + 1;
                    }

                    if (tibiaIndexValueX < femurIndexValueX - 1)
                    {
                        tibiaIndexValueX = femurIndexValueX - 1;
                    }

                    tibiaIndexValueX = Mathf.Clamp(tibiaIndexValueX, 1, PrepareImportedModel.ImplantSizes);

                    IntraOpUIRef.SetTibiaImplantSize(tibiaIndexValueX);
                    break;
                // After either kind of drag, the tibia anchors are aligned to the femur's coronal
                // anchor position before the anchor is fitted to the active view's bone.
                case OpStepActionId.DragedAnchorToAnchorTarget:
                case OpStepActionId.DraggedAnchorToAnotherPoint:
                    AnchorManagementRef.SetAllTibiaToBeSameAsFemurBasedOnCoronalAncorPosition();
                    HelperSetAnchorToViewBone(ViewScrollerRef.ActiveView);
                    break;
                case OpStepActionId.OnCapturePose:
                    IntraOpUIRef.ButtonCapture.GetComponent<UITransitionManager>().TransitionTo("Normal");
                    break;
                case OpStepActionId.ChangeBoneAngleView:
                    // Requests are ignored while a bone animation is already running.
                    if (!IsDoingAnimation)
                    {
                        // Outside the flexion subview the forward view button is turned off and
                        // the reverse one on; inside it the reverse. Phones show the inactive
                        // button as Disabled and tablets hide it.
                        if (!IntraOpUIRef.IsAngleFlexionSubView)
                        {
                            if (DeviceScreenManager.DeviceMode == DeviceModeId.Phone)
                            {
                                IntraOpUIRef.ButtonChangeView.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Disabled");
                                IntraOpUIRef.ButtonChangeViewReverse.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Normal");
                            }
                            else
                            {
                                IntraOpUIRef.ButtonChangeView.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Hidden");
                                IntraOpUIRef.ButtonChangeViewReverse.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Normal");
                            }
                        }
                        else
                        {
                            if (DeviceScreenManager.DeviceMode == DeviceModeId.Phone)
                            {
                                IntraOpUIRef.ButtonChangeView.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Normal");
                                IntraOpUIRef.ButtonChangeViewReverse.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Disabled");
                            }
                            else
                            {
                                IntraOpUIRef.ButtonChangeView.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Normal");
                                IntraOpUIRef.ButtonChangeViewReverse.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Hidden");
                            }
                        }


                        // The varus/valgus target always comes from the test ranges. The flex
                        // target is FlexionPoseAngle, unless IsAngleFlexionSubView is true, in
                        // which case it is MinFlxAngle.
                        float varusValgus = 0;
                        float flex = FlexionPoseAngle;

                       
                        varusValgus = IntraOpUIRef.TestCardUIRef.TestRangesToUse.RandomAlignmentExtension;

                        if (IntraOpUIRef.IsAngleFlexionSubView)
                        {
                            flex = IntraOpUIRef.MinFlxAngle;
                        }

                        // The new flex is stored before UpdateTextBoxes, and the animation then
                        // runs from the previous helper angles to these targets.
                        IntraOpUIRef.BestUpdatedValueForFlxAngle = flex;
                        IntraOpUIRef.UpdateTextBoxes();
                        StartCoroutine(ApplyViewBoneAnimation(false, flex, HelperPreviousFlexAngle, varusValgus, HelperPreviousVarusValgusAngle));
                    }
                    break;
            }
        }



        /// <summary>
        /// Keyboard shortcuts that set the varus pose on every root view: D sets toVarus to
        /// normalized time 0 and A sets it to 1. D returns early, so when both keys go down in the
        /// same frame only D is applied.
        /// </summary>
        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.D))
            {
                for (int i = 0; i < ModelDataRef.RootViews.Length; i++)
                {
                    GameObject modelRootObj = ModelDataRef.RootViews[i].transform.GetChild(0).gameObject;

                    AnimationState extFlexAnimation = modelRootObj.GetComponent<Animation>()["extFlex"];
                    AnimationState toVarusAnim = modelRootObj.GetComponent<Animation>()["toVarus"];

                    // With extFlex on layer 0 and toVarus on layer 1, PlayMode.StopSameLayer stops
                    // only other layer-1 animations, so extFlex keeps blending underneath.
                    extFlexAnimation.layer = 0;
                    toVarusAnim.layer = 1;


                    extFlexAnimation.time = 0;
                    toVarusAnim.time = 0;
                    toVarusAnim.normalizedTime = 0;
                    toVarusAnim.speed = 0; //we will drive this value directly

                    //varus, just trigger it
                    modelRootObj.GetComponent<Animation>().Play("toVarus", PlayMode.StopSameLayer);

                    // The blue line angle is given the same normalized time, 0 here and 1 in the A
                    // branch.
                    SetBlueLineAngle(toVarusAnim.normalizedTime);
                }
                return;
            }


            if (Input.GetKeyDown(KeyCode.A))
            {
                for (int i = 0; i < ModelDataRef.RootViews.Length; i++)
                {
                    GameObject modelRootObj = ModelDataRef.RootViews[i].transform.GetChild(0).gameObject;

                    AnimationState extFlexAnimation = modelRootObj.GetComponent<Animation>()["extFlex"];
                    AnimationState toVarusAnim = modelRootObj.GetComponent<Animation>()["toVarus"];

                    extFlexAnimation.layer = 0;
                    toVarusAnim.layer = 1;


                    extFlexAnimation.time = 0;
                    toVarusAnim.time = 0;
                    toVarusAnim.normalizedTime = 1;
                    toVarusAnim.speed = 0; //we will drive this value directly

                    //varus, just trigger it
                    modelRootObj.GetComponent<Animation>().Play("toVarus", PlayMode.StopSameLayer);

                    SetBlueLineAngle(toVarusAnim.normalizedTime);
                }
            }
        }
        

        #region changing view
        // view methods

        public void SetToCoronalView()
        {
            // Starts the coroutine, so the view actually changes over later frames, after this
            // method has returned.
            StartCoroutine(ChangeStepView(ViewModeId.Coronal));
        }

        public void SetToTransverseView()
        {
            StartCoroutine(ChangeStepView(ViewModeId.Transverse));
        }

        public void SetToSaggitalView()
        {
            StartCoroutine(ChangeStepView(ViewModeId.Saggital));
        }

        /// <summary>
        /// In test mode anchors are hidden during the scroll. A sagittal target updates the blue
        /// lines before scrolling as well as after. Transverse and sagittal share scroll index 1
        /// and the Saggital visual state, while coronal uses index 0. The coroutine yields each
        /// frame until the scroller stops, then resets the limb background, refreshes the blue
        /// lines and re-shows the femur anchors.
        /// </summary>
        IEnumerator ChangeStepView(ViewModeId view)
        {
            if (AppStartupRef.ActiveMode == OperationMode.IntraOpTestMode)
            {
                AnchorManagementRef.HideAllAnchorsAndTargets();
            }

            if (view == ViewModeId.Saggital)
            {
                SetStraightBlueLinesVisibility(IntraOpUIRef.BestUpdatedValueForFlxAngle, view);
            }

            switch (view)
            {
                case ViewModeId.Coronal:
                    IntraOpUIRef.ActiveViewForTestModeVisual.GetComponent<UITransitionManager>().TransitionTo("Coronal");

                    ViewScrollerRef.ScrollToViewIndex(0);

                    while (ViewScrollerRef.IsScrolling) { yield return null; }
                    break;
                case ViewModeId.Transverse:
                case ViewModeId.Saggital:
                    IntraOpUIRef.ActiveViewForTestModeVisual.GetComponent<UITransitionManager>().TransitionTo("Saggital");

                    ViewScrollerRef.ScrollToViewIndex(1);

                    while (ViewScrollerRef.IsScrolling) { yield return null; }
                    break;
            }

            IntraOpUIRef.ApplyLimbFlextionBgColour(-999);
            SetStraightBlueLinesVisibility(IntraOpUIRef.BestUpdatedValueForFlxAngle, view);


            if (AppStartupRef.ActiveMode == OperationMode.IntraOpTestMode)
            {
                AnchorManagementRef.ShowAnchor(AnchorDragger.AnchorId.Femur, ViewModeId.Coronal, false);
                AnchorManagementRef.ShowAnchor(AnchorDragger.AnchorId.Femur, ViewModeId.Saggital, false);
            }

            // The anchor is fitted to whatever view the scroller reports as active after
            // scrolling, not directly to the requested view.
            HelperSetAnchorToViewBone(ViewScrollerRef.ActiveView);
        }

        #endregion


        /// <summary>
        /// Delegates to Next, which has an empty body in this class.
        /// </summary>
        public void Begin()
        {
            Next();
        }

        void resetImplants()
        {
            IntraOpUIRef.RestoreSnapshotState(IntraOpUIRef.DefaultValuesAtStartOfApp, false);
        }

        /// <summary>
        /// Rebuilds the randomized test pose. The best flex angle is set to MinFlxAngle and the
        /// limb varus to the test range's extension alignment. The app's default snapshot is then
        /// restored before the random implant positions are applied, so those positions are not
        /// overwritten by the snapshot.
        /// </summary>
        public override void Reset()
        {
            //reset the start flex
            IntraOpUIRef.BestUpdatedValueForFlxAngle = IntraOpUIRef.MinFlxAngle;
            IntraOpUIRef.BestUpdatedLimpVarus = TestCardUIRef.TestRangesToUse.RandomAlignmentExtension;

            IntraOpUIRef.RestoreSnapshotState(IntraOpUIRef.DefaultValuesAtStartOfApp, false);

            FlexionExtensionMeasurements.Instance.Clear();

            // The capture box starts from the medial/lateral extension and flexion values of the
            // current test ranges.
            IntraOpUIRef.SetStartingValuesForCaptureBox(TestCardUIRef.TestRangesToUse.RandomAlignment_Extension_M, TestCardUIRef.TestRangesToUse.RandomAlignment_Extension_L,
                TestCardUIRef.TestRangesToUse.RandomAlignment_Flexion_M, TestCardUIRef.TestRangesToUse.RandomAlignment_Flexion_L);


            //reset the animation
            for (int i = 0; i < ModelDataRef.RootViews.Length; i++)
            {
                // Stops any running animation on each root view's first child, so the pose reset
                // below starts from a still model.
                ModelDataRef.RootViews[i].transform.GetChild(0).gameObject.GetComponent<Animation>().Stop();
            }


            //Random
            IntraOpUIRef.SetImplantPositionsOfFemurCoronalAndSaggitalTo(IntraOpUIRef.TestCardUIRef.TestRangesToUse.RandomImplantPositionY, IntraOpUIRef.TestCardUIRef.TestRangesToUse.RandomImplantPositionZ);

            // Flexion/extension is measured immediately. The model is then reset to MinFlxAngle
            // and the test range's extension alignment, the same values stored in IntraOpUIRef at
            // the top of Reset.
            MeasureFlexionExtensionInstantly();
            ResetModelPositionRotation(IntraOpUIRef.MinFlxAngle, TestCardUIRef.TestRangesToUse.RandomAlignmentExtension);

            AnchorManagementRef.SetAllTibiaToBeSameAsFemurBasedOnCoronalAncorPosition();

            // The blue lines are refreshed for an angle of 0 in the active view, and the text
            // boxes are updated after CSG is applied.
            SetStraightBlueLinesVisibility(0, ViewScrollerRef.ActiveView);

            ApplyCSG();

            IntraOpUIRef.UpdateTextBoxes();
            HelperSetAnchorToViewBone(ViewScrollerRef.ActiveView);

        }

        /// <summary>
        /// Next and Previous are overridden with empty bodies, so calling either one on this
        /// manager does nothing.
        /// </summary>
        public override void Next()
        {
        }

        public override void Previous()
        {
        }

        void OnStepActionCompleted()
        {
        }
    }
}
