/*
 * Runs the pre-op test mode step. SetDefault resets the implants, highlights, anchors and buttons
 * and opens a tutorial pager. The pager stores its current page as the numeric state name of a
 * UIStateManager, and the Next, Previous and Skip handlers move through it; leaving the last page
 * shows the test card and the Finish and Reset buttons. Swipes, arrow keys and the SetTo*View
 * buttons all move between the Coronal, Transverse and Saggital views through the ChangeStepView
 * coroutine. Size changes keep the femur and tibia implants within one size of each other. Phone
 * mode works on one bone at a time, while tablet mode highlights and anchors both bones together.
 */
using System.Collections;
using System.Collections.Generic;
using UIFramework;
using UnityEngine;

namespace IxroDor.Zalrofen
{
    /// <summary>
    /// Step manager for test mode. The inherited members StepManagerUI, Interactions3DRef,
    /// AnchorManagementRef, ModelDataRef and AppStartupRef are used throughout, so they must be set
    /// before SetDefault runs.
    /// </summary>
    public class PreOpTestStepManager : BaseStepManager {
        public WorldViewScroller PreOpViewScrollerRef;
        public HighlightSelectedModels PreOpSelectModelRef;
        public HighlightQuadAnimator FlashRef;
        public PreOpUI PreopUIRef;
        public MakoSimulationManager SimulationRef;
        public SwipeManager SwipeManagerRef;
        public PreopTestCardUI TestCardUIRef;

        public List<SnapshotStepData> StepHistory = new List<SnapshotStepData>();

        private void Awake()
        {
            // SwipeManager.OnSwipeDetected is static, so this subscription outlives the component
            // unless OnDestroy removes it. A new delegate built from the same target and method
            // compares equal, so the removal matches this subscription.
            SwipeManager.OnSwipeDetected += new SwipeManager.OnSwipeDetectedHandler(SwipeManager_OnSwipeDetected);
        }

        private void OnDestroy()
        {
            SwipeManager.OnSwipeDetected -= new SwipeManager.OnSwipeDetectedHandler(SwipeManager_OnSwipeDetected);
        }
        /// <summary>
        /// Per-direction and per-size-change counters for one step. Each one starts at zero.
        /// </summary>
        class StepInteractionData
        {
            public int TimesRotatedRightCounter = 0;
            public int TimesRotatedLeftCounter = 0;
            public int TimesMovedUp = 0;
            public int TimesMovedDown = 0;
            public int TimesMovedLeft = 0;
            public int TimesMovedRight = 0;
            public int TimesFemurSizeUp = 0;
            public int TimesTibiaSizeUp = 0;
            public int TimesFemurSizeDown = 0;
            public int TimesTibiaSizeDown = 0;
        }

        /// <summary>
        /// Ignores swipes on tablets, outside PreOpTestMode, while the view is already scrolling,
        /// and right after an anchor drag, so a drag is not also read as a swipe. A left swipe
        /// moves Coronal to Transverse to Saggital, and a right swipe moves the other way. A swipe
        /// past either end does nothing; for example, a left swipe while on Saggital matches no
        /// branch.
        /// </summary>
        void SwipeManager_OnSwipeDetected(Swipe swipeDirection, Vector2 swipeVelocity)
        {
            if (DeviceScreenManager.DeviceMode == DeviceModeId.Tablet) 
            {
                return;
            }

            if (SimulationRef.Mode != OperationMode.PreOpTestMode) 
            {
                return;
            }

            if (PreOpViewScrollerRef.IsScrolling) 
            {
                return;
            }

            if (AnchorDragger.HadAnchorDragLastFrame) 
            {
                return;
            }

            //On iOS simulator, trackpad can cause left to LeftDown
            if (swipeDirection == Swipe.Left || swipeDirection == Swipe.DownLeft || swipeDirection == Swipe.UpLeft) 
            {
                if (PreOpViewScrollerRef.ActiveView == ViewModeId.Coronal) 
                {
                    StartCoroutine(ChangeStepView(ViewModeId.Transverse));
                }
                else if (PreOpViewScrollerRef.ActiveView == ViewModeId.Transverse) 
                {
                    StartCoroutine(ChangeStepView(ViewModeId.Saggital));
                }
            }

            // Not an else-if, but a swipe direction can match only one of the two groups, so at
            // most one coroutine starts.
            if (swipeDirection == Swipe.Right || swipeDirection == Swipe.DownRight || swipeDirection == Swipe.UpRight) 
            {
                if (PreOpViewScrollerRef.ActiveView == ViewModeId.Saggital) 
                {
                    StartCoroutine(ChangeStepView(ViewModeId.Transverse));
                }
                else if (PreOpViewScrollerRef.ActiveView == ViewModeId.Transverse) 
                {
                    StartCoroutine(ChangeStepView(ViewModeId.Coronal));
                }
            }
        }

        /// <summary>
        /// Leaves test mode and returns to the mode selection screen without any other bookkeeping.
        /// </summary>
        public void OnSubmitResultsAndExit() 
        {
            AppStartupRef.HideCurrentModeAndShowSelect();
        }

        public void OnRetryTest() 
        {

        }

        /// <summary>
        /// On phones, this fills the test card values, slides the goal card out and shows the
        /// results card. On tablets, the finish button label decides the outcome: "SUBMIT" shows
        /// the results, and any other label leaves the mode.
        /// </summary>
        public override void Finish()
        {
            if (DeviceScreenManager.DeviceMode == DeviceModeId.Phone) 
            {
                TestCardUIRef.SetAllValues();
                TestCardUIRef.WhatToAchieveCardUI.GetComponent<UIStateManager>().SetActiveStateIfNotActive("HiddenLeft",true);
                PreopUIRef.TestCardUIRef.ResultsUI.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Visible",true);
                PreopUIRef.TestCardUIRef.WhatWentWrongUI.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Hidden",true);
                PreopUIRef.TestCardRootUI.GetComponent<UITransitionManager>().TransitionTo("Visible");
                return;
            }
            else
            {
                //Otherwise, if it's the last step, finish. Otherwise, move forward.
                string submitText = StepManagerUI.FinishButton.transform.GetChild(0).GetComponent<UIText>().GetActiveState().Text.Value;
                // The check compares the exact text displayed on the button's first child.
                // SetDefault sets this text to "SUBMIT" on tablets, so renaming the label in
                // either place breaks this branch.
                if (submitText == "SUBMIT")
                {
                    //Hide the submit button!
                    StepManagerUI.FinishButton.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Hidden",true);
                    StepManagerUI.ResetButton.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Hidden",true);
                    PreopUIRef.TestCardUIRef.RootUI.GetComponent<UITransitionManager>().TransitionTo("Hidden");
                    TestCardUIRef.SetAllValues();
                    PreopUIRef.TestCardUIRef.ResultsUI.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Visible",true);
                    PreopUIRef.TestCardRootUI.GetComponent<UITransitionManager>().TransitionTo("Visible");

                    return;
                }

                AppStartupRef.HideCurrentModeAndShowSelect();
            }
        }

        /// <summary>
        /// Jumps to the last tutorial page and then calls OnNextTutorialScreen. That call sees the
        /// last index and closes the tutorial, so skipping goes straight to the goal card. The page
        /// buttons are not relabelled, because the tutorial is hidden right away.
        /// </summary>
        public void OnSkipTutorialScreen() 
        {
            //Analytics
            if (AppSingleton.Instance != null) { AppSingleton.Instance.AnalyticEvent("tap","skip_tutorial"); }

            // The last page is 5 on phones and 3 on tablets. The same pair of values appears in
            // GoToTutorialPage and OnNextTutorialScreen and must stay in step with them.
            int index = 5; //Max index for Phone
            if (DeviceScreenManager.DeviceMode == DeviceModeId.Tablet) 
            {
                index = 3;
            }
            PreopUIRef.TestModeUIStateManager.GetComponent<UIStateManager>().SetActiveStateIfNotActive(index.ToString(),true);
            OnNextTutorialScreen();
        }

        /// <summary>
        /// Selects tutorial page pageIndex by using its decimal string as the state name, so states
        /// must be named "1", "2" and so on. The Next button reads "START" on the last page and
        /// "NEXT" otherwise. The Previous button is disabled only on page 1.
        /// </summary>
        void GoToTutorialPage(int pageIndex) 
        {
            PreopUIRef.TestModeUIStateManager.GetComponent<UIStateManager>().SetActiveStateIfNotActive(pageIndex.ToString(),true);

            int maxIndex = 5; //Max index for Phone
            if (DeviceScreenManager.DeviceMode == DeviceModeId.Tablet) 
            {
                maxIndex = 3;
            }

            if (pageIndex == maxIndex)
            {
                PreopUIRef.NextTutorialTestScreenButton.transform.GetChild(0).GetComponent<UIText>().GetActiveState().Text.Value = "START";
            }
            else 
            {
                PreopUIRef.NextTutorialTestScreenButton.transform.GetChild(0).GetComponent<UIText>().GetActiveState().Text.Value = "NEXT";
            }

            if (pageIndex == 1) 
            {
                PreopUIRef.PreviousTutorialTestScreenButton.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Disabled",true);
            }
            else 
            {
                PreopUIRef.PreviousTutorialTestScreenButton.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Normal",true);
            }
        }

        /// <summary>
        /// Reads the current page back from the state name with Int32.Parse, which throws if the
        /// active state is not a whole number. For example, on a phone at state "2" this shows page
        /// 3, and at state "5" it closes the tutorial instead.
        /// </summary>
        public void OnNextTutorialScreen() 
        {
            int index = System.Int32.Parse(PreopUIRef.TestModeUIStateManager.GetComponent<UIStateManager>().ActiveState);

            int maxIndex = 5; //Max index for Phone
            if (DeviceScreenManager.DeviceMode == DeviceModeId.Tablet) 
            {
                maxIndex = 3;
            }

            if (index == maxIndex) 
            {
                PreopUIRef.TestModeTutorialUI.SetActive(false);
                
                // Closing the tutorial hands off to the goal card. Finish and Reset, hidden by
                // SetDefault, are forced back to Normal with animation.
                TestCardUIRef.ShowWhatToAchieveCard();

                //Finish and Reset Buttons
                StepManagerUI.FinishButton.GetComponent<UIStateManager>().SetActiveState("Normal",true, true); //True - Force SetActiveState. True - Show Animation
                StepManagerUI.ResetButton.GetComponent<UIStateManager>().SetActiveState("Normal",true, true); //True - Force SetActiveState. True - Show Animation

                return;
            }
            index++;
            GoToTutorialPage(index);
        }

        /// <summary>
        /// Steps back one page and stops at 1. For example, state "1" gives 0, which is raised to
        /// 1, so page 1 is shown again.
        /// </summary>
        public void OnPreviousTutorialScreen() 
        {
            int index = System.Int32.Parse(PreopUIRef.TestModeUIStateManager.GetComponent<UIStateManager>().ActiveState);
            index--;
            if (index < 1) 
            {
                index = 1;
            }

            GoToTutorialPage(index);
        }

        /// <summary>
        /// Prepares a fresh test run. It clears custom joint values and registers this manager with
        /// the UI and the 3D interactions. It hides all four step buttons until the tutorial ends,
        /// sets highlights and anchors for the device, returns to tutorial page 1 and sets both
        /// implants to size 4. It then rebuilds the geometry with ApplyCSG and refreshes the value
        /// text boxes.
        /// </summary>
        public override void SetDefault()
        {
            JointMeasurements.Instance.ClearCustomValues();
            PreopUIRef.StepManagerRef = this;
            Interactions3DRef.StepManagerRef = this;
            if (DeviceScreenManager.DeviceMode == DeviceModeId.Tablet) 
            {
                PreopUIRef.ResetTabletStuffForRetry();
            }

            // Finish and Reset stay hidden here and reappear only when OnNextTutorialScreen leaves
            // the last tutorial page.
            StepManagerUI.NextButton.GetComponent<UIStateManager>().SetActiveState("Hidden",true,true); //True - Force SetActiveState. True - Show Animation
            StepManagerUI.PreviousButton.GetComponent<UIStateManager>().SetActiveState("Hidden",true,true); //True - Force SetActiveState. True - Show Animation
            StepManagerUI.FinishButton.GetComponent<UIStateManager>().SetActiveState("Hidden",true,true); //True - Force SetActiveState. True - Show Animation
            StepManagerUI.ResetButton.GetComponent<UIStateManager>().SetActiveState("Hidden",true,true); //True - Force SetActiveState. True - Show Animation

            // Phone starts with only the femur highlighted in all three views. Tablet highlights
            // both bones and sets the finish label that Finish checks for.
            if (DeviceScreenManager.DeviceMode == DeviceModeId.Phone) 
            {
                PreOpSelectModelRef.SetFemurCoronalHighlightedAndAllOthersDehighlighted();
                PreOpSelectModelRef.SetHighlightStatus(BoneType.Femur, ViewModeId.Transverse, true);
                PreOpSelectModelRef.SetHighlightStatus(BoneType.Femur, ViewModeId.Saggital, true);
            }
            else 
            {
                StepManagerUI.FinishButton.transform.GetChild(0).GetComponent<UIText>().GetActiveState().Text.Value = "SUBMIT";

                PreOpSelectModelRef.SetHighlightStatus(BoneType.Femur, ViewModeId.Coronal, true);
                PreOpSelectModelRef.SetHighlightStatus(BoneType.Femur, ViewModeId.Transverse, true);
                PreOpSelectModelRef.SetHighlightStatus(BoneType.Femur, ViewModeId.Saggital, true);
                PreOpSelectModelRef.SetHighlightStatus(BoneType.Tibia, ViewModeId.Coronal, true);
                PreOpSelectModelRef.SetHighlightStatus(BoneType.Tibia, ViewModeId.Transverse, true);
                PreOpSelectModelRef.SetHighlightStatus(BoneType.Tibia, ViewModeId.Saggital, true);
            }

            PreopUIRef.SetDefault();
            PreopUIRef.ViewButtons.SetActive(true);
            PreopUIRef.TestModeTutorialUI.SetActive(true);

            StepManagerUI.ShowText("In this mode you can adjust the implants without any restrictions.");

            // Both bones are clickable at the start. ChangeStepView turns clicking off for the
            // length of each view change.
            Interactions3DRef.CanClickFemur = true;
            Interactions3DRef.CanClickTibia = true;

            if (DeviceScreenManager.DeviceMode == DeviceModeId.Phone) 
            {
                PreopUIRef.HighlightUIBoxesForFemur();
                PreopUIRef.DehighlightUIBoxesForTibia();
            }
            else
            { 
                PreopUIRef.HighlightUIBoxesForFemur();
                PreopUIRef.HighlightUIBoxesForTibia();
            }

            AnchorManagementRef.CanDragAnchor = true;

                //Always start off with Coronal view for this Step
            HelperSetAnchorToViewBone(ViewModeId.Coronal);
            StepManagerUI.HideTextbox();

            GoToTutorialPage(1);

            //Init UI
            if (PreopUIRef.ButtonMoveUp != null) 
            { 
                PreopUIRef.ButtonMoveUp.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Normal");
            }
            if (PreopUIRef.ButtonMoveDown != null) 
            { 
                PreopUIRef.ButtonMoveDown.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Normal");
            }
            if (PreopUIRef.ButtonMoveLeft != null) 
            {
                PreopUIRef.ButtonMoveLeft.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Normal");
            }
            if (PreopUIRef.ButtonMoveRight != null)
            { 
                PreopUIRef.ButtonMoveRight.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Normal");
            }
            if (PreopUIRef.ButtonRotLeft != null)
            { 
                PreopUIRef.ButtonRotLeft.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Normal");
            }
            if (PreopUIRef.ButtonRotRight != null)
            { 
                PreopUIRef.ButtonRotRight.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Normal");
            }

            PreopUIRef.ShowFemurImplantSize(true, false);
            PreopUIRef.ShowTibiaImplantSize(true, false);

            PreopUIRef.ButtonFemurSizePlus.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Normal");
            PreopUIRef.ButtonFemurSizeMinus.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Normal");
            PreopUIRef.ButtonTibiaSizePlus.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Normal");
            PreopUIRef.ButtonTibiaSizeMinus.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Normal");

            // Both start at 4, which already meets the rule in OnStepActionPerformed that the two
            // sizes differ by at most one.
            PreopUIRef.SetFemurImplantSize(4);
            PreopUIRef.SetTibiaImplantSize(4);

            // Femur anchors are shown on every device. Tibia anchors are shown here only on
            // tablets; on phones they appear when the tibia is clicked.
            AnchorManagementRef.ShowAnchor(AnchorDragger.AnchorId.Femur, ViewModeId.Coronal);
            AnchorManagementRef.ShowAnchor(AnchorDragger.AnchorId.Femur, ViewModeId.Transverse);
            AnchorManagementRef.ShowAnchor(AnchorDragger.AnchorId.Femur, ViewModeId.Saggital);
            if (DeviceScreenManager.DeviceMode == DeviceModeId.Tablet) 
            {
                AnchorManagementRef.ShowAnchor(AnchorDragger.AnchorId.Tibia, ViewModeId.Coronal);
                AnchorManagementRef.ShowAnchor(AnchorDragger.AnchorId.Tibia, ViewModeId.Transverse);
                AnchorManagementRef.ShowAnchor(AnchorDragger.AnchorId.Tibia, ViewModeId.Saggital);
            }

            // ApplyCSG runs after the sizes and anchors are set, and the text boxes are refreshed
            // after it so they show the new state.
            ApplyCSG();
            PreopUIRef.UpdateTextBoxes();

        }

        /// <summary>
        /// Returns the femur ID for the active view if the highlighted bone is a femur in any view.
        /// Otherwise it returns the tibia ID for the active view, including when nothing is
        /// highlighted. For example, TibiaBottomBoneTransverse highlighted while on Coronal falls
        /// to the last branch and returns TibiaBottomBoneCoronal. None comes back only when the
        /// active view is none of the three.
        /// </summary>
        public override ImplantViewEditorModeId GetActiveViewAndBoneBeingManipulated() 
        {
            ImplantViewEditorModeId? currentlyHighlighted = PreOpSelectModelRef.GetHighlightedBone();
            bool femurHighlighted = false;
            if (currentlyHighlighted != null) 
            {
                if (currentlyHighlighted == ImplantViewEditorModeId.FemurTopBoneCoronal || currentlyHighlighted == ImplantViewEditorModeId.FemurTopBoneSaggital || currentlyHighlighted == ImplantViewEditorModeId.FemurTopBoneTransverse) 
                {
                    femurHighlighted = true;
                }
            }

            if (PreOpViewScrollerRef.ActiveView == ViewModeId.Coronal) 
            {
                if (femurHighlighted) 
                {
                    return (ImplantViewEditorModeId.FemurTopBoneCoronal);
                }
                else if (currentlyHighlighted == ImplantViewEditorModeId.TibiaBottomBoneCoronal || currentlyHighlighted == ImplantViewEditorModeId.TibiaBottomBoneSaggital) 
                {
                    return (ImplantViewEditorModeId.TibiaBottomBoneCoronal);
                }
                else 
                {
                    return (ImplantViewEditorModeId.TibiaBottomBoneCoronal);
                }
            }
            else if (PreOpViewScrollerRef.ActiveView == ViewModeId.Transverse) 
            {
                if (femurHighlighted) 
                {
                    return (ImplantViewEditorModeId.FemurTopBoneTransverse);
                }
                else if (currentlyHighlighted == ImplantViewEditorModeId.TibiaBottomBoneCoronal || currentlyHighlighted == ImplantViewEditorModeId.TibiaBottomBoneSaggital || currentlyHighlighted == ImplantViewEditorModeId.TibiaBottomBoneTransverse) 
                {
                    return (ImplantViewEditorModeId.TibiaBottomBoneTransverse);
                }
                else 
                {
                    return (ImplantViewEditorModeId.TibiaBottomBoneTransverse);
                }
            }
            else if (PreOpViewScrollerRef.ActiveView == ViewModeId.Saggital) 
            {
                if (femurHighlighted) 
                {
                    return (ImplantViewEditorModeId.FemurTopBoneSaggital);
                }
                else if (currentlyHighlighted == ImplantViewEditorModeId.TibiaBottomBoneCoronal || currentlyHighlighted == ImplantViewEditorModeId.TibiaBottomBoneSaggital || currentlyHighlighted == ImplantViewEditorModeId.TibiaBottomBoneTransverse) 
                {
                    return (ImplantViewEditorModeId.TibiaBottomBoneSaggital);
                }
                else 
                {
                    return (ImplantViewEditorModeId.TibiaBottomBoneSaggital);
                }
            }

            return(ImplantViewEditorModeId.None);
        }

        /// <summary>
        /// Fills the six ref outputs with a random starting pose. The integer Random.Range excludes
        /// its upper bound, so each angle is a whole value from -3 to 3, femurSize is 3 to 6, and
        /// the tibia offset is -1 to 1. The float Random.Range includes both bounds. For example,
        /// femurSize 6 with offset +1 gives tibiaSize 7.
        /// </summary>
        public void CreateRandomImplantPositionsAndAngles(
            ref Vector3 rndAnglesFemur, 
            ref Vector3 rndAnglesTibia, 
            ref Vector3 rndPositionFemur, 
            ref Vector3 rndPositionTibia,
            ref int femurSize,
            ref int tibiaSize) 
        {
            rndAnglesFemur = new Vector3(Random.Range(-3, 4), Random.Range(-3, 4), Random.Range(-3, 4));
            rndAnglesTibia = new Vector3(Random.Range(-3, 4), Random.Range(-3, 4), Random.Range(-3, 4));

            float xMin = -0.0001f, xMax = 0.0002f;
            float yMin = -0.00035f, yMax = 0.00008f;
            float zMin = -0.0008f, zMax = 0.0008f;

            rndPositionFemur = new Vector3(Random.Range(xMin, xMax), Random.Range(yMin, yMax), Random.Range(zMin, zMax));

            // The x and y ranges are set again to the same values as for the femur; only the z
            // range narrows below.
            xMin = -0.0001f; xMax = 0.0002f;
            yMin = -0.00035f; yMax = 0.00008f;

            //Reduced Z position range so less likely to hit tibia
            zMin = -0.00037f; zMax = 0.00037f;
            rndPositionTibia = new Vector3(Random.Range(xMin, xMax), Random.Range(yMin, yMax), Random.Range(zMin, zMax));

            //Initially they are a match for size
            femurSize = Random.Range(3, 7);

            //Then it can be somewhat of a match for size, or different size
            tibiaSize = Random.Range(-1, 2) + femurSize;            
        }

        /// <summary>
        /// Applies a pose from CreateRandomImplantPositionsAndAngles. Positions are set before
        /// rotations in all views, and then the sizes. Like SetDefault, it ends with ApplyCSG and
        /// then refreshes the text boxes.
        /// </summary>
        public void SetRandomImplantPositionsAndAngles(
            Vector3 rndAnglesFemur, 
            Vector3 rndAnglesTibia, 
            Vector3 rndPositionFemur, 
            Vector3 rndPositionTibia,
            int femurSize,
            int tibiaSize) 
        {
            PreopUIRef.ApplyPositionOnAllModelViews(rndPositionFemur, BoneType.Femur);
            PreopUIRef.ApplyPositionOnAllModelViews(rndPositionTibia, BoneType.Tibia);

            PreopUIRef.ApplyRotationOnAllModelViews(rndAnglesFemur, Vector3.one, BoneType.Femur);
            PreopUIRef.ApplyRotationOnAllModelViews(rndAnglesTibia, Vector3.one, BoneType.Tibia);

            //For FemTibChall visual
            PreopUIRef.SetFemurImplantSize(femurSize);
            PreopUIRef.SetTibiaImplantSize(tibiaSize);

            ApplyCSG();
            PreopUIRef.UpdateTextBoxes();
        }

        /// <summary>
        /// Handles actions reported by the UI and the 3D view. For the four size actions, data must
        /// be a boxed int holding the requested size, or the cast throws. The other bone's index is
        /// read through .Value, which throws if no implant is active. Anchor drags re-snap the
        /// anchors to the active view. Bone clicks change the focus only on phones.
        /// </summary>
        public override void OnStepActionPerformed(OpStepActionId id, object data)
        { 
            switch (id)
            {
                case OpStepActionId.IncreasedFemurImplantSize:
                case OpStepActionId.DecreasedFemurImplantSize:
                
                    int newSizeFemur = (int)data;
                    
                    //Restrict to within one of each other in size
                    int adjustTibiaIndex = ModelDataRef.GetActiveTibiaImplantIndex().Value;
                    // Moves the request to within one of the tibia size. For example, tibia 4 with
                    // a requested femur 6 gives 5, and with a requested femur 2 gives 3.
                    if (newSizeFemur > adjustTibiaIndex + 1) 
                    {
                        newSizeFemur = adjustTibiaIndex + 1;
                    }
                    if (newSizeFemur < adjustTibiaIndex - 1) 
                    {
                        newSizeFemur = adjustTibiaIndex - 1;
                    }
                    // The overall clamp to 1..ImplantSizes runs last, so it wins over the
                    // neighbour rule. For example, tibia 1 with a request of 0 passes the
                    // neighbour check, since 0 is at least 0, and is then raised to 1.
                    newSizeFemur = Mathf.Clamp(newSizeFemur, 1, PrepareImportedModel.ImplantSizes);
                    
                    PreopUIRef.SetFemurImplantSize(newSizeFemur);
                    break;

                case OpStepActionId.IncreasedTibiaImplantSize:
                case OpStepActionId.DecreasedTibiaImplantSize:
                
                    // Mirrors the femur case with the two bones swapped, so whichever bone is
                    // resized is held against the other's current size.
                    int adjustFemurIndex = ModelDataRef.GetActiveFemurImplantIndex().Value;
                    int newSizeTibia = (int)data;
                    
                    //Restrict to within one of each other in size
                    if (newSizeTibia > adjustFemurIndex + 1) 
                    {
                        newSizeTibia = adjustFemurIndex + 1;
                    }
                    if (newSizeTibia < adjustFemurIndex - 1) 
                    {
                        newSizeTibia = adjustFemurIndex - 1;
                    }
                    newSizeTibia = Mathf.Clamp(newSizeTibia, 1, PrepareImportedModel.ImplantSizes);
                    
                    PreopUIRef.SetTibiaImplantSize(newSizeTibia);
                    break;

                case OpStepActionId.DragedAnchorToAnchorTarget:
                    HelperSetAnchorToViewBone(PreOpViewScrollerRef.ActiveView);
                    break;

                case OpStepActionId.DraggedAnchorToAnotherPoint:
                    HelperSetAnchorToViewBone(PreOpViewScrollerRef.ActiveView);
                    break;

                // On phones, this makes the femur the single working bone. It highlights the femur
                // in every view, dims the tibia, swaps the visible anchors and re-snaps them to
                // the active view. Tablets keep both bones active, so nothing changes there.
                case OpStepActionId.ClickedFemur:
                    if (DeviceScreenManager.DeviceMode == DeviceModeId.Phone) 
                    {
                        PreOpSelectModelRef.SetHighlightStatus(BoneType.Femur, ViewModeId.Coronal, true);
                        PreOpSelectModelRef.SetHighlightStatus(BoneType.Femur, ViewModeId.Transverse, true);
                        PreOpSelectModelRef.SetHighlightStatus(BoneType.Femur, ViewModeId.Saggital, true);
                    
                        PreOpSelectModelRef.SetHighlightStatus(BoneType.Tibia, ViewModeId.Coronal, false);
                        PreOpSelectModelRef.SetHighlightStatus(BoneType.Tibia, ViewModeId.Transverse, false);
                        PreOpSelectModelRef.SetHighlightStatus(BoneType.Tibia, ViewModeId.Saggital, false);
                    }

                    if (DeviceScreenManager.DeviceMode == DeviceModeId.Phone) 
                    {
                        PreopUIRef.HighlightUIBoxesForFemur();
                        PreopUIRef.DehighlightUIBoxesForTibia();
                        AnchorManagementRef.HideAnchor(AnchorDragger.AnchorId.Tibia, ViewModeId.Coronal);
                        AnchorManagementRef.HideAnchor(AnchorDragger.AnchorId.Tibia, ViewModeId.Transverse);
                        AnchorManagementRef.HideAnchor(AnchorDragger.AnchorId.Tibia, ViewModeId.Saggital);
                        AnchorManagementRef.ShowAnchor(AnchorDragger.AnchorId.Femur, ViewModeId.Coronal);
                        AnchorManagementRef.ShowAnchor(AnchorDragger.AnchorId.Femur, ViewModeId.Transverse);
                        AnchorManagementRef.ShowAnchor(AnchorDragger.AnchorId.Femur, ViewModeId.Saggital);
                        HelperSetAnchorToViewBone(PreOpViewScrollerRef.ActiveView);
                    }
                    break;

                // The phone tibia case mirrors the femur case: highlights, UI boxes and anchors
                // move from the femur to the tibia.
                case OpStepActionId.ClickedTibia:
                    if (DeviceScreenManager.DeviceMode == DeviceModeId.Phone) 
                    {
                        PreOpSelectModelRef.SetHighlightStatus(BoneType.Femur, ViewModeId.Coronal, false);
                        PreOpSelectModelRef.SetHighlightStatus(BoneType.Femur, ViewModeId.Transverse, false);
                        PreOpSelectModelRef.SetHighlightStatus(BoneType.Femur, ViewModeId.Saggital, false);

                        PreOpSelectModelRef.SetHighlightStatus(BoneType.Tibia, ViewModeId.Coronal, true);
                        PreOpSelectModelRef.SetHighlightStatus(BoneType.Tibia, ViewModeId.Transverse, true);
                        PreOpSelectModelRef.SetHighlightStatus(BoneType.Tibia, ViewModeId.Saggital, true);
                    }

                    if (DeviceScreenManager.DeviceMode == DeviceModeId.Phone) 
                    {
                        PreopUIRef.HighlightUIBoxesForTibia();
                        PreopUIRef.DehighlightUIBoxesForFemur();
                        AnchorManagementRef.HideAnchor(AnchorDragger.AnchorId.Femur, ViewModeId.Coronal);
                        AnchorManagementRef.HideAnchor(AnchorDragger.AnchorId.Femur, ViewModeId.Transverse);
                        AnchorManagementRef.HideAnchor(AnchorDragger.AnchorId.Femur, ViewModeId.Saggital);
                        AnchorManagementRef.ShowAnchor(AnchorDragger.AnchorId.Tibia, ViewModeId.Coronal);
                        AnchorManagementRef.ShowAnchor(AnchorDragger.AnchorId.Tibia, ViewModeId.Transverse);
                        AnchorManagementRef.ShowAnchor(AnchorDragger.AnchorId.Tibia, ViewModeId.Saggital);
                        HelperSetAnchorToViewBone(PreOpViewScrollerRef.ActiveView);
                    }
                    break;
            }
            
        }

        //This handles pressing right and left keys to go left and right in the stages
        void Update() 
        {
            if (Input.GetKeyDown(KeyCode.RightArrow)) 
            {
                if (PreOpViewScrollerRef.ActiveView == ViewModeId.Coronal) 
                {
                    StartCoroutine(ChangeStepView(ViewModeId.Transverse));
                }
                else if (PreOpViewScrollerRef.ActiveView == ViewModeId.Transverse) 
                {
                    StartCoroutine(ChangeStepView(ViewModeId.Saggital));
                }
            }
            else if (Input.GetKeyDown(KeyCode.LeftArrow)) 
            {
                if (PreOpViewScrollerRef.ActiveView == ViewModeId.Saggital) 
                {
                    StartCoroutine(ChangeStepView(ViewModeId.Transverse));
                }
                else if (PreOpViewScrollerRef.ActiveView == ViewModeId.Transverse) 
                {
                    StartCoroutine(ChangeStepView(ViewModeId.Coronal));
                }
            }
        }

        /// <summary>
        /// Starts a change only when the view differs and no scroll is running, so repeated taps do
        /// not stack coroutines. The Transverse and Saggital versions below follow the same rule.
        /// </summary>
        public void SetToCoronalView() 
        {
            if (PreOpViewScrollerRef.ActiveView != ViewModeId.Coronal) 
            {
                if (!PreOpViewScrollerRef.IsScrolling) 
                {
                    StartCoroutine(ChangeStepView(ViewModeId.Coronal));
                }
            }
        }

        public void SetToTransverseView() 
        {
            if (PreOpViewScrollerRef.ActiveView != ViewModeId.Transverse) 
            {
                if (!PreOpViewScrollerRef.IsScrolling) 
                {
                    StartCoroutine(ChangeStepView(ViewModeId.Transverse));
                }
            }
        }

        public void SetToSaggitalView() 
        {
            if (PreOpViewScrollerRef.ActiveView != ViewModeId.Saggital) 
            {
                if (!PreOpViewScrollerRef.IsScrolling) 
                {
                    StartCoroutine(ChangeStepView(ViewModeId.Saggital));
                }
            }
        }

        /// <summary>
        /// Blocks bone clicks while the 3D view scrolls. It starts the matching UI transition and
        /// asks the scroller for index 0, 1 or 2 (Coronal, Transverse, Saggital). It yields one
        /// frame at a time until IsScrolling is false, then re-snaps the anchors and allows clicks
        /// again. A view outside the three skips the wait but still re-enables clicks.
        /// </summary>
        IEnumerator ChangeStepView(ViewModeId view) 
        {
            //Disable interactions
            Interactions3DRef.CanClickFemur = false;
            Interactions3DRef.CanClickTibia = false;

            switch (view) 
            {
                case ViewModeId.Coronal:
                    //Animate UI
                    PreopUIRef.ActiveViewForTestModeVisual.GetComponent<UITransitionManager>().TransitionTo("Coronal");
                    //Tell the 3D to rotate
                    PreOpViewScrollerRef.ScrollToViewIndex(0);
                    while (PreOpViewScrollerRef.IsScrolling) 
                    {
                        yield return null;
                    }
                    break;

                case ViewModeId.Transverse:
                    //Animate UI
                    PreopUIRef.ActiveViewForTestModeVisual.GetComponent<UITransitionManager>().TransitionTo("Transverse");
                    //Tell the 3D to rotate
                    PreOpViewScrollerRef.ScrollToViewIndex(1);
                    while (PreOpViewScrollerRef.IsScrolling) 
                    {
                        yield return null;
                    }
                    break;

                case ViewModeId.Saggital:
                    //Animate UI
                    PreopUIRef.ActiveViewForTestModeVisual.GetComponent<UITransitionManager>().TransitionTo("Saggital");
                    //Tell the 3D to rotate
                    PreOpViewScrollerRef.ScrollToViewIndex(2);
                    while (PreOpViewScrollerRef.IsScrolling) 
                    {
                        yield return null;
                    }
                    break;
            }

            // Reads ActiveView after the scroll ends, not the requested view, so the anchors
            // follow where the scroller actually stopped.
            HelperSetAnchorToViewBone(PreOpViewScrollerRef.ActiveView);

            //Enable interactions
            Interactions3DRef.CanClickFemur = true;
            Interactions3DRef.CanClickTibia = true;
        }

        /// <summary>
        /// Public entry point that only delegates to Next.
        /// </summary>
        public void Begin() 
        {
            Next();
        }

        /// <summary>
        /// Restores the snapshot saved at app start, then lets the test card place the random
        /// starting implant values. It re-snaps the anchors to the active view and shows Finish and
        /// Reset again, which Finish may have hidden on tablets.
        /// </summary>
        public override void Reset()
        {
            //Restore saved states
            PreopUIRef.RestoreSnapshotState(PreopUIRef.DefaultValuesAtStartOfApp);
            TestCardUIRef.SetTheRandomStartingValuesOnImplant();
            HelperSetAnchorToViewBone(PreOpViewScrollerRef.ActiveView);

            //Turn on finish buttons
            StepManagerUI.FinishButton.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Normal");
            StepManagerUI.ResetButton.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Normal");
        }

        public override void Next()
        {

        }

        public override void Previous()
        {
        }

        /// <summary>
        /// Collects the parent GameObject of each tibia move-implant object, in array order, as the
        /// anchor per view. This gives one entry per element, or an empty array when there are
        /// none.
        /// </summary>
        public override GameObject[] GetAnchorsForTibia() 
        {
            List<GameObject> viewsList = new List<GameObject>();
            for (int i = 0; i < ModelDataRef.MoveImplantTibia.Length; i++) 
            {
                viewsList.Add(ModelDataRef.MoveImplantTibia[i].transform.parent.gameObject);
            }
            return(viewsList.ToArray());
        }

        /// <summary>
        /// Femur counterpart of GetAnchorsForTibia, built the same way from MoveImplantFemur.
        /// </summary>
        public override GameObject[] GetAnchorsForFemur() 
        {
            List<GameObject> viewsList = new List<GameObject>();
            for (int i = 0; i < ModelDataRef.MoveImplantFemur.Length; i++) 
            {
                viewsList.Add(ModelDataRef.MoveImplantFemur[i].transform.parent.gameObject);
            }
            return(viewsList.ToArray());
        }

        void OnStepActionCompleted()
        {
        }
    }
}
