/*
 * Runs a scripted pre-operative tutorial as an ordered list of steps read from StepDataRef, moving
 * forward and back through it and reconfiguring the views, bone highlights, keypads, implant-size
 * controls, flashing and anchors for each step. SetDefault resets the UI and starts at step 0
 * through Begin and Next. Next and Previous move CurrentStepIndex and hand the new and old step to
 * the ChangeStepView coroutine, which applies the new step's settings. OnStepActionPerformed
 * receives user actions, counts them in a per-step StepInteractionData and enables the Next button
 * once a step's required count is reached. Snapshots taken when each step is entered are kept as a
 * stack, so Previous can put the PreOpUI values back to how they were when the earlier step began.
 */
using System.Collections;
using System.Collections.Generic;
using UIFramework;
using UnityEngine;


namespace IxroDor.Zalrofen
{
    /// <summary>
    /// Step manager for the pre-op scene; it reads several members it does not declare here
    /// (StepDataRef, CurrentStepIndex, CurrentStepActive, Interactions3DRef, AnchorManagementRef,
    /// ModelDataRef, StepManagerUI, EndScreenUI) and overrides the base step-manager entry points.
    /// </summary>
    public class PreOpStepManager : BaseStepManager
    {
        /// <summary>
        /// The scroller decides which view is on screen and supplies ActiveView, which both the
        /// anchor snapping and GetActiveViewAndBoneBeingManipulated read; the highlighter and the
        /// flash animator are driven per step by ChangeStepView.
        /// </summary>
        [Header("Model Refs")]
        public WorldViewScroller PreOpViewScrollerRef;
        public HighlightSelectedModels PreOpSelectModelRef;
        public HighlightQuadAnimator FlashRef;

        /// <summary>
        /// These two buttons are the in-step navigation controls whose Normal/Disabled state
        /// ChangeStepView and OnStepActionCompleted manage; they are separate from the
        /// StepManagerUI buttons that SetDefault sets.
        /// </summary>
        [Header("UI Refs")]
        public GameObject NextStepButtonRef;
        public GameObject PreviousStepButtonRef;
        public PreOpUI PreopUIRef;
        public MakoSimulationManager SimulationRef;

        /// <summary>
        /// Tap counters for the current step only; ChangeStepView replaces the instance on every
        /// step change, so counts never carry over from one step to the next.
        /// </summary>
        private StepInteractionData StepInteractions;

        /// <summary>
        /// Snapshot of the PreOpUI values taken when the current step was entered; Next pushes it
        /// onto StepHistory when leaving the step, and both Next and Previous replace it on
        /// arrival.
        /// </summary>
        private SnapshotStepData StepSnapshotAtStart;
        /// <summary>
        /// Used as a stack whose top is the last element, holding one snapshot per step behind the
        /// current one; for example, after moving from step 0 to step 2 it holds the snapshots
        /// taken on entering steps 0 and 1.
        /// </summary>
        public List<SnapshotStepData> StepHistory = new List<SnapshotStepData>();

        /// <summary>
        /// Restarts the whole tutorial: clears the custom joint values, wires this manager into the
        /// UI and 3D interaction objects, resets buttons and implant sizes, then starts step 0. The
        /// order matters because Begin relies on CurrentStepIndex being -1, and the history has to
        /// be cleared only after Begin has pushed any leftover snapshot.
        /// </summary>
        public override void SetDefault() {
            JointMeasurements.Instance.ClearCustomValues();
            // Both back-references are set before any step starts, so actions reported by PreOpUI
            // and the 3D interactions reach this manager's OnStepActionPerformed.
            PreopUIRef.StepManagerRef = this;
            Interactions3DRef.StepManagerRef = this;
            // Only the tablet layout has extra state that needs resetting when the tutorial is
            // retried.
            if(DeviceScreenManager.DeviceMode == DeviceModeId.Tablet)
            {
                PreopUIRef.ResetTabletStuffForRetry();
            }
            // The shared step-manager controls start with Next and Previous in their Normal state
            // and Finish and Reset hidden.
            StepManagerUI.NextButton.GetComponent<UIStateManager>().SetActiveState("Normal",true,true);
            StepManagerUI.PreviousButton.GetComponent<UIStateManager>().SetActiveState("Normal", true, true);
            StepManagerUI.FinishButton.GetComponent<UIStateManager>().SetActiveState("Hidden", true, true);
            StepManagerUI.ResetButton.GetComponent<UIStateManager>().SetActiveState("Hidden", true, true);
            // The in-step buttons start disabled; ChangeStepView then gives them their real state
            // for the first step.
            this.PreviousStepButtonRef.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Disabled", true);
            this.NextStepButtonRef.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Disabled", true);
            PreOpSelectModelRef.SetFemurCoronalHighlightedAndAllOthersDehighlighted();
            //Default is size 4 implant. 
            PreopUIRef.SetFemurImplantSize(4);
            PreopUIRef.SetTibiaImplantSize(4);
            // With -1, the Next call made by Begin increments to 0 and treats the start as having
            // no previous step, so oldStep is null.
            CurrentStepIndex = -1;
            PreopUIRef.SetDefault();
            // Begin runs ChangeStepView for step 0 straight away, up to its first yield, so the
            // step's text and settings are applied before the lines below run.
            Begin();
            StepManagerUI.ShowTextbox();
            ApplyCSG();
            PreopUIRef.UpdateTextBoxes();
            // The counters are reset again after Begin; ChangeStepView already replaced them in
            // its synchronous part, so these counts begin at zero either way.
            StepInteractions = new StepInteractionData();
            // Cleared after Begin on purpose: on a retry, Next pushes the previous run's
            // StepSnapshotAtStart into the history, and clearing here drops it so Previous cannot
            // restore values from the old run.
            StepHistory.Clear();
        }

        public override void Finish()
        {
        }

        /// <summary>
        /// Combines the scroller's currently shown view (not the step's own view) with the current
        /// step's bone, for example Transverse with a Tibia step gives TibiaBottomBoneTransverse.
        /// It needs CurrentStepIndex to point at a real step, so it is only meaningful after
        /// SetDefault has begun the steps.
        /// </summary>
        public override ImplantViewEditorModeId GetActiveViewAndBoneBeingManipulated()
        {
            switch (PreOpViewScrollerRef.ActiveView)
            {
                case ViewModeId.Coronal:
                    {
                        if (StepDataRef.Steps[CurrentStepIndex].Bone == StepData.StepActiveBoneId.Femur)
                        {
                            return ImplantViewEditorModeId.FemurTopBoneCoronal;
                        }
                        else if (StepDataRef.Steps[CurrentStepIndex].Bone == StepData.StepActiveBoneId.Tibia)
                        {
                            return ImplantViewEditorModeId.TibiaBottomBoneCoronal;
                        }
                    }
                    break;

                case ViewModeId.Transverse:
                    {
                        if (StepDataRef.Steps[CurrentStepIndex].Bone == StepData.StepActiveBoneId.Femur)
                        {
                            return ImplantViewEditorModeId.FemurTopBoneTransverse;
                        }
                        else if (StepDataRef.Steps[CurrentStepIndex].Bone == StepData.StepActiveBoneId.Tibia)
                        {
                            return ImplantViewEditorModeId.TibiaBottomBoneTransverse;
                        }
                    }
                    break;

                case ViewModeId.Saggital:
                    {
                        if (StepDataRef.Steps[CurrentStepIndex].Bone == StepData.StepActiveBoneId.Femur)
                        {
                            return ImplantViewEditorModeId.FemurTopBoneSaggital;
                        }
                        else if (StepDataRef.Steps[CurrentStepIndex].Bone == StepData.StepActiveBoneId.Tibia)
                        {
                            return ImplantViewEditorModeId.TibiaBottomBoneSaggital;
                        }
                    }
                    break;
            }
            // Reached when the step's bone is neither Femur nor Tibia (such as None or Both) or
            // the active view is not one of the three cases.
            return ImplantViewEditorModeId.None;
        }

        /// <summary>
        /// Handles one user action for the current step. Clicks and anchor drags complete at once;
        /// size, rotation and move actions are counted and complete only when their count equals
        /// the step's Taps. Completing only enables the Next button; it never advances the step by
        /// itself.
        /// </summary>
        public override void OnStepActionPerformed(OpStepActionId id, object data)
        {
            switch (id) {
                // A single femur click is enough. Turning CanClickFemur off stops repeat clicks,
                // and the femur flash started by the step is stopped. On phone the highlight in
                // the visible view moves from the tibia to the femur.
                case OpStepActionId.ClickedFemur:
                    {
                        Interactions3DRef.CanClickFemur = false;
                        FlashRef.StopFemur();
                        if(DeviceScreenManager.DeviceMode == DeviceModeId.Phone)
                        {
                            PreOpSelectModelRef.SetHighlightStatus(BoneType.Tibia, PreOpViewScrollerRef.ActiveView, false);
                            PreOpSelectModelRef.SetHighlightStatus(BoneType.Femur, PreOpViewScrollerRef.ActiveView, true);
                        }
                        OnStepActionCompleted();
                    }
                    break;
                // The anchor is snapped to the bone of the view now shown and dragging is locked,
                // so it cannot be moved again within this step.
                case OpStepActionId.DragedAnchorToAnchorTarget:
                    {
                        HelperSetAnchorToViewBone(PreOpViewScrollerRef.ActiveView);
                        AnchorManagementRef.CanDragAnchor = false;
                        OnStepActionCompleted();
                    }
                    break;
                case OpStepActionId.DecreasedFemurImplantSize:
                    {
                        // data has to be a boxed int here, because unboxing null throws a
                        // NullReferenceException and a different boxed type throws an
                        // InvalidCastException.
                        int id_value = (int)data;
                        if (id == OpStepActionId.DecreasedFemurImplantSize) {//then this clicked it
                            StepInteractions.TimesFemurSizeDown++;	  	    
                        }
                        // Completion needs an exact match with Taps and a positive Taps. With Taps
                        // = 2, the first tap makes the count 1 and nothing happens; the second
                        // makes it 2, which disables both femur size buttons and enables Next. A
                        // step with Taps = 0 never completes through this counter.
                        if (StepInteractions.TimesFemurSizeDown == StepDataRef.Steps[CurrentStepIndex].Taps && StepDataRef.Steps[CurrentStepIndex].Taps > 0)
                        {
                            // Both plus and minus are disabled, so the size cannot be changed
                            // further in this step once the required taps are done.
                            PreopUIRef.ButtonFemurSizePlus.GetComponent<UITransitionManager>().TransitionTo("Disabled");
                            PreopUIRef.ButtonFemurSizeMinus.GetComponent<UITransitionManager>().TransitionTo("Disabled");
                            OnStepActionCompleted();
                        }
                    }
                    break;
                case OpStepActionId.IncreasedFemurImplantSize:
                    {
                        int id_value = (int)data;
                        if (id == OpStepActionId.IncreasedFemurImplantSize) {//then this clicked it
                            StepInteractions.TimesFemurSizeUp++;
                        }
                        // Same rule as the decrease case but with its own counter, so up and down
                        // taps are counted separately and one direction cannot complete a step
                        // that asks for the other.
                        if (StepInteractions.TimesFemurSizeUp == StepDataRef.Steps[CurrentStepIndex].Taps && StepDataRef.Steps[CurrentStepIndex].Taps > 0)
                        {
                            PreopUIRef.ButtonFemurSizePlus.GetComponent<UITransitionManager>().TransitionTo("Disabled");
                            PreopUIRef.ButtonFemurSizeMinus.GetComponent<UITransitionManager>().TransitionTo("Disabled");
                            OnStepActionCompleted();
                        }
                    }
                    break;
                case OpStepActionId.DecreasedTibiaImplantSize:
                    {
                        int id_value = (int)data;
                        if (id == OpStepActionId.DecreasedTibiaImplantSize) {//then this clicked it
                            StepInteractions.TimesTibiaSizeDown++;
                        }
                        // Tibia counterpart of the femur size rule: an exact match with a positive
                        // Taps disables both tibia size buttons and enables Next.
                        if (StepInteractions.TimesTibiaSizeDown == StepDataRef.Steps[CurrentStepIndex].Taps && StepDataRef.Steps[CurrentStepIndex].Taps > 0)
                        {
                            PreopUIRef.ButtonTibiaSizePlus.GetComponent<UITransitionManager>().TransitionTo("Disabled");
                            PreopUIRef.ButtonTibiaSizeMinus.GetComponent<UITransitionManager>().TransitionTo("Disabled");
                            OnStepActionCompleted();
                        }
                    }
                    break;
                case OpStepActionId.IncreasedTibiaImplantSize:
                    {
                        int id_value = (int)data;
                        if (id == OpStepActionId.IncreasedTibiaImplantSize) {//then this clicked it
                            StepInteractions.TimesTibiaSizeUp++;	 
                        }
                        // Counts only increases of the tibia size; reaching Taps disables both
                        // tibia size buttons and enables Next.
                        if (StepInteractions.TimesTibiaSizeUp == StepDataRef.Steps[CurrentStepIndex].Taps && StepDataRef.Steps[CurrentStepIndex].Taps > 0)
                        {
                            PreopUIRef.ButtonTibiaSizePlus.GetComponent<UITransitionManager>().TransitionTo("Disabled");
                            PreopUIRef.ButtonTibiaSizeMinus.GetComponent<UITransitionManager>().TransitionTo("Disabled");
                            OnStepActionCompleted();
                        }
                    }
                    break;

                // Counted like the size actions; with Taps = 3, the third left rotation disables
                // the rotate-left control and enables Next.
                case OpStepActionId.RotationLeft:
                    {	                    
                        StepInteractions.TimesRotatedLeftCounter++;
                        if (StepInteractions.TimesRotatedLeftCounter == StepDataRef.Steps[CurrentStepIndex].Taps && StepDataRef.Steps[CurrentStepIndex].Taps > 0)
                        {
                            // The phone has one shared set of direction buttons, while the tablet
                            // has one keypad per bone and view, so there the button is looked up
                            // on the keypad that belongs to the current step.
                            if (DeviceScreenManager.DeviceMode == DeviceModeId.Phone)
                            {
                                PreopUIRef.ButtonRotLeft.GetComponent<UITransitionManager>().TransitionTo("Disabled");
                            }
                            else
                            {
                                DisableButtonFromActiveKeypad(PreOpUI.KeypadElementId.RotLeft);
                            }
                            // The counter goes back to zero after completing, so if taps keep
                            // arriving the count starts over and another Taps taps would run this
                            // block again.
                            StepInteractions.TimesRotatedLeftCounter = 0;
                            OnStepActionCompleted();
                        }
                    }
                    break;

                case OpStepActionId.RotationRight:
                    {				   
                        StepInteractions.TimesRotatedRightCounter++;
                        if (StepInteractions.TimesRotatedRightCounter == StepDataRef.Steps[CurrentStepIndex].Taps && StepDataRef.Steps[CurrentStepIndex].Taps > 0)
                        {
                            if (DeviceScreenManager.DeviceMode == DeviceModeId.Phone)
                            {
                                PreopUIRef.ButtonRotRight.GetComponent<UITransitionManager>().TransitionTo("Disabled");
                            }
                            else
                            {
                                DisableButtonFromActiveKeypad(PreOpUI.KeypadElementId.RotRight);
                            }
                            // Reset after completing, as for the left rotation, so the count
                            // starts over from zero.
                            StepInteractions.TimesRotatedRightCounter = 0;
                            OnStepActionCompleted();
                        }
                    }
                    break;

                case OpStepActionId.MoveUp:
                    {				  
                        StepInteractions.TimesMovedUp++;
                        if (StepInteractions.TimesMovedUp == StepDataRef.Steps[CurrentStepIndex].Taps && StepDataRef.Steps[CurrentStepIndex].Taps > 0)
                        {
                            if (DeviceScreenManager.DeviceMode == DeviceModeId.Phone)
                            {
                                PreopUIRef.ButtonMoveUp.GetComponent<UITransitionManager>().TransitionTo("Disabled");
                            }
                            else
                            {
                                DisableButtonFromActiveKeypad(PreOpUI.KeypadElementId.Up);
                            }
                            // Reset after completing, so a later run of Taps upward moves would
                            // reach the match again.
                            StepInteractions.TimesMovedUp = 0;
                            OnStepActionCompleted();
                        }
                    }
                    break;

                case OpStepActionId.MoveDown:
                    {				    
                        // This counter is not reset after completing, so any further taps push it
                        // past Taps, the equality never holds again, and completion fires only
                        // once in this step.
                        StepInteractions.TimesMovedDown++;
                        if (StepInteractions.TimesMovedDown == StepDataRef.Steps[CurrentStepIndex].Taps && StepDataRef.Steps[CurrentStepIndex].Taps > 0)
                        {
                            if (DeviceScreenManager.DeviceMode == DeviceModeId.Phone)
                            {
                                PreopUIRef.ButtonMoveDown.GetComponent<UITransitionManager>().TransitionTo("Disabled");
                            }
                            else
                            {
                                DisableButtonFromActiveKeypad(PreOpUI.KeypadElementId.Down);
                            }
                            OnStepActionCompleted();
                        }
                    }
                    break;

                case OpStepActionId.MoveRight:
                    {
                        // Like the downward move, this counter keeps growing after completion, so
                        // completion fires only on the exact Taps-th tap.
                        StepInteractions.TimesMovedRight++;
                        if (StepInteractions.TimesMovedRight == StepDataRef.Steps[CurrentStepIndex].Taps && StepDataRef.Steps[CurrentStepIndex].Taps > 0)
                        {
                            if (DeviceScreenManager.DeviceMode == DeviceModeId.Phone)
                            {
                                PreopUIRef.ButtonMoveRight.GetComponent<UITransitionManager>().TransitionTo("Disabled");
                            }
                            else
                            {
                                DisableButtonFromActiveKeypad(PreOpUI.KeypadElementId.Right);
                            }
                            OnStepActionCompleted();
                        }
                    }
                    break;

                case OpStepActionId.MoveLeft:
                    {					
                        // Same single-firing rule as the other unreset move counters.
                        StepInteractions.TimesMovedLeft++;
                        if (StepInteractions.TimesMovedLeft == StepDataRef.Steps[CurrentStepIndex].Taps && StepDataRef.Steps[CurrentStepIndex].Taps > 0)
                        {
                            if (DeviceScreenManager.DeviceMode == DeviceModeId.Phone)
                            {
                                PreopUIRef.ButtonMoveLeft.GetComponent<UITransitionManager>().TransitionTo("Disabled");
                            }
                            else
                            {
                                DisableButtonFromActiveKeypad(PreOpUI.KeypadElementId.Left);
                            }
                            OnStepActionCompleted();
                        }
                    }
                    break;

                // Any other action id completes the step on the first report, with no counting.
                default:
                    {
                        OnStepActionCompleted();
                    }
                    break;
            }
        }

        void Update() {
        }

        /// <summary>
        /// Advances from whatever CurrentStepIndex holds; SetDefault sets it to -1 first so that
        /// this lands on step 0.
        /// </summary>
        public void Begin() {
            Next();
        }

        public override void Reset() {
        }

        /// <summary>
        /// Moves to the following step: records the old step, increments the index, stops at the
        /// end screen if there is no step left, otherwise starts the view change and rolls the
        /// snapshot stack forward.
        /// </summary>
        public override void Next() {

            // Stays null only when starting from -1, which tells ChangeStepView there is no
            // previous step.
            StepData.SingleStep oldStep=null;
            if (CurrentStepIndex != -1)
                oldStep = StepDataRef.Steps[CurrentStepIndex];

            CurrentStepIndex++;

            // Running past the last step shows the end screen and puts the index back on the last
            // step. With 5 steps, index 4 becomes 5, the end screen is shown and the index returns
            // to 4. The return skips the view change and the snapshot push, so the history is left
            // unchanged and Previous then moves to step 3.
            if (CurrentStepIndex >= StepDataRef.Steps.Count)
            {
                EndScreenUI.Show();
                CurrentStepIndex = StepDataRef.Steps.Count - 1;
                return;
            }
            
            // After the increment the index is at least 0, so newStep always comes from
            // StepDataRef.Steps here.
            StepData.SingleStep newStep=null;
            if (CurrentStepIndex != -1)
                newStep = StepDataRef.Steps[CurrentStepIndex];

            // StartCoroutine runs ChangeStepView immediately up to its first yield; on phone the
            // rest finishes over later frames while the view scrolls, so the lines below can run
            // before the step is fully applied.
            StartCoroutine(ChangeStepView(newStep, oldStep));

            // The snapshot of the step being left becomes the top of the history; it is null only
            // on the first Next after the component is created.
            if (StepSnapshotAtStart != null)
            {
                StepHistory.Add(StepSnapshotAtStart);
            }
            // The new step's snapshot is taken after the coroutine's synchronous part has run.
            StepSnapshotAtStart = new SnapshotStepData();
            PreopUIRef.StoreStepsnashotValues(StepSnapshotAtStart);

            ApplyCSG();
        }

        /// <summary>
        /// Moves back one step: it restores the PreOpUI values saved when the step it returns to
        /// was entered, then applies that step's settings through ChangeStepView.
        /// </summary>
        public override void Previous()
        {
        
            StepData.SingleStep oldStep = null;
            if (CurrentStepIndex != -1)
                oldStep = StepDataRef.Steps[CurrentStepIndex];

            CurrentStepIndex--;

            // From step 0 the index would become -1, so it is put back to 0 and the method returns
            // without popping a snapshot or changing the view.
            if(CurrentStepIndex < 0)
            {
                CurrentStepIndex = 0;
                return;
            }

            // The top of the history is the snapshot taken when the now-current step was entered.
            // With steps 0, 1 and 2 visited, the history holds the snapshots of 0 and 1; going
            // back to step 1 restores and removes the snapshot of 1, leaving only that of 0.
            if(StepHistory.Count > 0)
            {
                SnapshotStepData snapshot = StepHistory[StepHistory.Count - 1];
                // Restored before the coroutine starts, so the text boxes it refreshes at the end
                // show the restored values.
                PreopUIRef.RestoreSnapshotState(snapshot);          
                StepHistory.RemoveAt(StepHistory.Count - 1);

                Debug.Log("REMOVED HISTORY: "+StepHistory.Count);
            }

            StepData.SingleStep newStep = null;
            if (CurrentStepIndex != -1)
                newStep = StepDataRef.Steps[CurrentStepIndex];

            // Unlike Next, an end-of-list case cannot occur here because the index only decreases.
            StartCoroutine(ChangeStepView(newStep, oldStep));

            // A fresh snapshot of the restored state; if the user then presses Next, this is what
            // gets pushed, keeping the history one entry per step behind.
            StepSnapshotAtStart = new SnapshotStepData();
            PreopUIRef.StoreStepsnashotValues(StepSnapshotAtStart);

            ApplyCSG();
        }

        /// <summary>
        /// Disables one element of the tablet keypad that belongs to the current step, using the
        /// same bone-and-view mapping as ChangeStepView. For a bone other than Femur or Tibia, or a
        /// view not listed, KeypadRef stays null and null is passed to GetKeypadObject.
        /// </summary>
        void DisableButtonFromActiveKeypad(PreOpUI.KeypadElementId id)
        {
            GameObject KeypadRef = null;
            if (CurrentStepActive.Bone == StepData.StepActiveBoneId.Femur)
            {
                if (CurrentStepActive.View == StepData.StepView.Coronal)
                {
                    KeypadRef = PreopUIRef.IPAD_Femur_CoronalKeypad;
                }
                else if (CurrentStepActive.View == StepData.StepView.Transverse)
                {
                    KeypadRef = PreopUIRef.IPAD_Femur_TransverseKeypad;
                }
                else if (CurrentStepActive.View == StepData.StepView.Sagittal)
                {
                    KeypadRef = PreopUIRef.IPAD_Femur_SaggitalKeypad;
                }
            }
            else if (CurrentStepActive.Bone == StepData.StepActiveBoneId.Tibia)
            {
                if (CurrentStepActive.View == StepData.StepView.Coronal)
                {
                    KeypadRef = PreopUIRef.IPAD_Tibia_CoronalKeypad;
                }
                else if (CurrentStepActive.View == StepData.StepView.Transverse)
                {
                    KeypadRef = PreopUIRef.IPAD_Tibia_TransverseKeypad;
                }
                else if (CurrentStepActive.View == StepData.StepView.Sagittal)
                {
                    KeypadRef = PreopUIRef.IPAD_Tibia_SaggitalKeypad;
                }
            }
            // The element is faded to Disabled through its transition manager rather than
            // deactivated.
            PreopUIRef.GetKeypadObject(KeypadRef, id).GetComponent<UITransitionManager>().TransitionTo("Disabled");
        }

        /// <summary>
        /// Applies every setting of newStep to the scene and UI; currentStep is the step being left
        /// and is null for the first step. On phone it waits for the view scroll to finish before
        /// touching highlights, keypads and anchors.
        /// </summary>
        IEnumerator ChangeStepView(StepData.SingleStep newStep, StepData.SingleStep currentStep)
        {
            // The two are compared by reference; passing the same step object for both does
            // nothing at all.
            if (newStep != currentStep)
            {
                // The null-conditional compares a missing view with a real one as different, so
                // the first step always disables both navigation buttons here; the end of this
                // method gives them their state again.
                if (currentStep?.View != newStep?.View)
                {
                    NextStepButtonRef.GetComponent<UITransitionManager>().TransitionTo("Disabled");
                    PreviousStepButtonRef.GetComponent<UITransitionManager>().TransitionTo("Disabled");
                }
                // New counters so that taps made in the previous step cannot count towards this
                // step's Taps.
                StepInteractions = new StepInteractionData(); //reset these values since we changed focus


                // newStep is dereferenced from here on, so it must not be null.
                Debug.Log("STEP: " + newStep.id);


                // Each step decides whether the femur and tibia can be clicked; for example,
                // ClickedFemur needs CanClickFemur on to be reported.
                Interactions3DRef.CanClickFemur = newStep.CanClickFemur;
                Interactions3DRef.CanClickTibia = newStep.CanClickTibia;


                // A step without text still shows a placeholder message instead of keeping the
                // previous step's text.
                if (!string.IsNullOrEmpty(newStep.Textbox))
                {
                    StepManagerUI.ShowText(newStep.Textbox );
                }
                else
                {
                    StepManagerUI.ShowText("This step has no ui text");     
                }

          
                //get the view enum 
                ViewModeId newViewMode = ViewModeId.Coronal;
                // Maps the step's view onto the scroller's view enum; an unknown view is logged
                // and falls back to Coronal.
                switch (newStep.View)
                {
                    case StepData.StepView.Coronal:
                        {
                            newViewMode = ViewModeId.Coronal;
                        }
                        break;
                    case StepData.StepView.Sagittal:
                        {
                            newViewMode = ViewModeId.Saggital;
                        }
                        break;
                    case StepData.StepView.Transverse:
                        {
                            newViewMode = ViewModeId.Transverse;
                        }
                        break;
                    default:
                        {
                            Debug.Log("Unknown View:" + newStep.View);
                        }
                        break;
                }

                //jump to the view we need, phone only
                if (DeviceScreenManager.DeviceMode == DeviceModeId.Phone)
                { 
                    // The numeric value of the ViewModeId is used as the scroller's view index, so
                    // the order of that enum and the scroller's views have to agree.
                    PreOpViewScrollerRef.ScrollToViewIndex((int)newViewMode);
                    // Waits one frame per pass until scrolling ends, so the anchor snap further
                    // down, which reads ActiveView, sees the view that is now shown.
                    while (PreOpViewScrollerRef.IsScrolling)
                    {
                        yield return null;
                    }
                }
                // Sets the 3D highlight for each bone in all three views and the matching UI
                // boxes, according to which bone the step works on.
                switch (newStep.Bone)
                {
                    case StepData.StepActiveBoneId.None:
                        {
                            PreOpSelectModelRef.SetHighlightStatus(BoneType.Femur, ViewModeId.Coronal, false);
                            PreOpSelectModelRef.SetHighlightStatus(BoneType.Femur, ViewModeId.Transverse, false);
                            PreOpSelectModelRef.SetHighlightStatus(BoneType.Femur, ViewModeId.Saggital, false);
                            PreOpSelectModelRef.SetHighlightStatus(BoneType.Tibia, ViewModeId.Coronal, false);
                            PreOpSelectModelRef.SetHighlightStatus(BoneType.Tibia, ViewModeId.Transverse, false);
                            PreOpSelectModelRef.SetHighlightStatus(BoneType.Tibia, ViewModeId.Saggital, false);
                            PreopUIRef.DehighlightUIBoxesForFemur();
                            PreopUIRef.DehighlightUIBoxesForTibia();
                        }
                        break;
                    // Only the femur in the step's own view is highlighted; for a Femur step in
                    // the Sagittal view, femur Coronal and Transverse go off, femur Sagittal goes
                    // on, and all three tibia views go off.
                    case StepData.StepActiveBoneId.Femur:
                        {
                            //need to to some little logic to turn the right highlights on/off
                            if(newStep.View == StepData.StepView.Coronal)
                            {
                                PreOpSelectModelRef.SetHighlightStatus(BoneType.Femur, ViewModeId.Coronal, true);
                            }
                            else
                            {
                                PreOpSelectModelRef.SetHighlightStatus(BoneType.Femur, ViewModeId.Coronal, false);
                            }

                            if (newStep.View == StepData.StepView.Transverse)
                            {
                                PreOpSelectModelRef.SetHighlightStatus(BoneType.Femur, ViewModeId.Transverse, true);
                            }
                            else
                            {
                                PreOpSelectModelRef.SetHighlightStatus(BoneType.Femur, ViewModeId.Transverse, false);
                            }

                            if (newStep.View == StepData.StepView.Sagittal)
                            {
                                PreOpSelectModelRef.SetHighlightStatus(BoneType.Femur, ViewModeId.Saggital, true);
                            }
                            else
                            {
                                PreOpSelectModelRef.SetHighlightStatus(BoneType.Femur, ViewModeId.Saggital, false);
                            }


                            PreOpSelectModelRef.SetHighlightStatus(BoneType.Tibia, ViewModeId.Coronal, false);
                            PreOpSelectModelRef.SetHighlightStatus(BoneType.Tibia, ViewModeId.Transverse, false);
                            PreOpSelectModelRef.SetHighlightStatus(BoneType.Tibia, ViewModeId.Saggital, false);    
                            PreopUIRef.HighlightUIBoxesForFemur();
                            PreopUIRef.DehighlightUIBoxesForTibia();
                        }
                        break;
                    // Mirror of the femur case: the femur is dehighlighted in all views and the
                    // tibia only in the step's own view.
                    case StepData.StepActiveBoneId.Tibia:
                        {
                            PreOpSelectModelRef.SetHighlightStatus(BoneType.Femur, ViewModeId.Coronal, false);
                            PreOpSelectModelRef.SetHighlightStatus(BoneType.Femur, ViewModeId.Transverse, false);
                            PreOpSelectModelRef.SetHighlightStatus(BoneType.Femur, ViewModeId.Saggital, false);
                            //need to to some little logic to turn the right highlights on/off

                            if (newStep.View == StepData.StepView.Coronal)
                            {
                                PreOpSelectModelRef.SetHighlightStatus(BoneType.Tibia, ViewModeId.Coronal, true);
                             }
                            else
                            {
                                PreOpSelectModelRef.SetHighlightStatus(BoneType.Tibia, ViewModeId.Coronal, false);
                            }

                            if (newStep.View == StepData.StepView.Transverse)
                            {
                                PreOpSelectModelRef.SetHighlightStatus(BoneType.Tibia, ViewModeId.Transverse, true);
                            }
                            else
                            {
                                PreOpSelectModelRef.SetHighlightStatus(BoneType.Tibia, ViewModeId.Transverse, false);
                            }

                            if (newStep.View == StepData.StepView.Sagittal)
                            {
                                PreOpSelectModelRef.SetHighlightStatus(BoneType.Tibia, ViewModeId.Saggital, true);
                            }
                            else
                            {
                                PreOpSelectModelRef.SetHighlightStatus(BoneType.Tibia, ViewModeId.Saggital, false);
                            }

                            PreopUIRef.HighlightUIBoxesForTibia();
                            PreopUIRef.DehighlightUIBoxesForFemur();
                            }
                        break;
                    // Both bones are highlighted in all three views, together with both sets of UI
                    // boxes.
                    case StepData.StepActiveBoneId.Both:
                        {
                            PreOpSelectModelRef.SetHighlightStatus(BoneType.Femur, ViewModeId.Coronal, true);
                            PreOpSelectModelRef.SetHighlightStatus(BoneType.Femur, ViewModeId.Transverse, true);
                            PreOpSelectModelRef.SetHighlightStatus(BoneType.Femur, ViewModeId.Saggital, true);
                            PreOpSelectModelRef.SetHighlightStatus(BoneType.Tibia, ViewModeId.Coronal, true);
                            PreOpSelectModelRef.SetHighlightStatus(BoneType.Tibia, ViewModeId.Transverse, true);
                            PreOpSelectModelRef.SetHighlightStatus(BoneType.Tibia, ViewModeId.Saggital, true);
                            PreopUIRef.HighlightUIBoxesForTibia();
                            PreopUIRef.HighlightUIBoxesForFemur();
                        }
                        break;
                    default:
                        {
                            Debug.Log("Unknown bone:" + newStep.Bone);
                        }
                        break;
                }

                // A visible size panel starts with its plus and minus buttons disabled; the DPad
                // switch further down re-enables one of them only when the step asks for that size
                // change.
                if (newStep.femurSizeVisible)
                {
                    PreopUIRef.ShowFemurImplantSize(true);
                    PreopUIRef.ButtonFemurSizePlus.GetComponent<UITransitionManager>().TransitionTo("Disabled");
                    PreopUIRef.ButtonFemurSizeMinus.GetComponent<UITransitionManager>().TransitionTo("Disabled");
                }
                else
                {
                    // The hide call takes different arguments on phone and on tablet; what they
                    // mean is decided inside PreOpUI.
                    if(DeviceScreenManager.DeviceMode == DeviceModeId.Phone)
                    {
                        PreopUIRef.HideFemurImplantSize(true);
                    }
                    else
                    {
                        PreopUIRef.HideFemurImplantSize(false,true);
                    }
                }

                if (newStep.tibiaSizeVisible)
                {
                    PreopUIRef.ShowTibiaImplantSize(true);
                    PreopUIRef.ButtonTibiaSizePlus.GetComponent<UITransitionManager>().TransitionTo("Disabled");
                    PreopUIRef.ButtonTibiaSizeMinus.GetComponent<UITransitionManager>().TransitionTo("Disabled");
                }
                else
                {
                    if (DeviceScreenManager.DeviceMode == DeviceModeId.Phone)
                    {
                        PreopUIRef.HideTibiaImplantSize(true);
                    }
                    else
                    {
                        PreopUIRef.HideTibiaImplantSize(false,true);
                    }
                }

                // Leaves enabled only the direction or rotation button named by the step's DPad
                // and disables the rest; the phone uses one shared button set, the tablet a keypad
                // per bone and view.
                if(DeviceScreenManager.DeviceMode == DeviceModeId.Phone)
                {
                    GameObject[] AllDpads = new GameObject[]
                    {
                        PreopUIRef.ButtonMoveUp,
                        PreopUIRef.ButtonMoveDown,
                        PreopUIRef.ButtonMoveLeft,
                        PreopUIRef.ButtonMoveRight,
                        PreopUIRef.ButtonRotLeft,
                        PreopUIRef.ButtonRotRight,
                    };
                    // DPad values for size changes fall into the default case here, so the
                    // direction buttons keep the state they already had.
                    switch (newStep.DPad)
                    {
                        case StepData.DPadId.None:
                            {
                                // A null exception list means all six buttons are disabled.
                                PreopUIRef.DisableButtonGroupExcept(AllDpads, null);
                            }
                            break;
                        case StepData.DPadId.RotLeft:
                            {
                                PreopUIRef.DisableButtonGroupExcept(AllDpads, new GameObject[]
                                {
                            PreopUIRef.ButtonRotLeft,
                                });
                            }
                            break;
                        case StepData.DPadId.RotRight:
                            {
                                PreopUIRef.DisableButtonGroupExcept(AllDpads, new GameObject[]
                                {
                            PreopUIRef.ButtonRotRight
                                });
                            }
                            break;
                        case StepData.DPadId.Up:
                            {
                                PreopUIRef.DisableButtonGroupExcept(AllDpads, new GameObject[]
                                {
                            PreopUIRef.ButtonMoveUp
                                });
                            }
                            break;
                        case StepData.DPadId.Down:
                            {
                                PreopUIRef.DisableButtonGroupExcept(AllDpads, new GameObject[]
                                {
                            PreopUIRef.ButtonMoveDown
                                });
                            }
                            break;
                        case StepData.DPadId.Left:
                            {
                                PreopUIRef.DisableButtonGroupExcept(AllDpads, new GameObject[]
                                {
                            PreopUIRef.ButtonMoveLeft
                                });
                            }
                            break;
                        case StepData.DPadId.Right:
                            {
                                PreopUIRef.DisableButtonGroupExcept(AllDpads, new GameObject[]
                                {
                            PreopUIRef.ButtonMoveRight
                                });
                            }
                            break;

                        default:
                            break;
                    }
                }else if(DeviceScreenManager.DeviceMode == DeviceModeId.Tablet)
                {

                    // Collects six elements from each of the six tablet keypads, 36 objects in
                    // all, so one call can disable every keypad at once.
                    List<GameObject> AllTabletDpads=new List<GameObject>();
                    GameObject[] KeypadRefs = new GameObject[] {
                        PreopUIRef.IPAD_Femur_CoronalKeypad,
                        PreopUIRef.IPAD_Femur_SaggitalKeypad,
                        PreopUIRef.IPAD_Femur_TransverseKeypad,
                        PreopUIRef.IPAD_Tibia_CoronalKeypad,
                        PreopUIRef.IPAD_Tibia_SaggitalKeypad,
                        PreopUIRef.IPAD_Tibia_TransverseKeypad
                    };

                    // The elements are gathered in a fixed order per keypad; only membership in
                    // this list matters to the disable call below.
                    for(int i = 0; i < KeypadRefs.Length; i++)
                    {
                        AllTabletDpads.Add(PreopUIRef.GetKeypadObject(KeypadRefs[i], PreOpUI.KeypadElementId.Down));
                        AllTabletDpads.Add(PreopUIRef.GetKeypadObject(KeypadRefs[i], PreOpUI.KeypadElementId.Left));
                        AllTabletDpads.Add(PreopUIRef.GetKeypadObject(KeypadRefs[i], PreOpUI.KeypadElementId.Right));
                        AllTabletDpads.Add(PreopUIRef.GetKeypadObject(KeypadRefs[i], PreOpUI.KeypadElementId.RotLeft));
                        AllTabletDpads.Add(PreopUIRef.GetKeypadObject(KeypadRefs[i], PreOpUI.KeypadElementId.RotRight));
                        AllTabletDpads.Add(PreopUIRef.GetKeypadObject(KeypadRefs[i], PreOpUI.KeypadElementId.Up));
                    }

                    // Picks the keypad that matches the step's bone and view; it stays null for a
                    // bone other than Femur or Tibia.
                    GameObject KeypadRef = null;
                    if (newStep.Bone == StepData.StepActiveBoneId.Femur)
                    {
                        if (newStep.View == StepData.StepView.Coronal)
                        {
                            KeypadRef = PreopUIRef.IPAD_Femur_CoronalKeypad;
                        }
                        else if (newStep.View == StepData.StepView.Transverse)
                        {
                            KeypadRef = PreopUIRef.IPAD_Femur_TransverseKeypad;
                        }
                        else if (newStep.View == StepData.StepView.Sagittal)
                        {
                            KeypadRef = PreopUIRef.IPAD_Femur_SaggitalKeypad;
                        }
                    }
                    else if (newStep.Bone == StepData.StepActiveBoneId.Tibia)
                    {
                        if (newStep.View == StepData.StepView.Coronal)
                        {
                            KeypadRef = PreopUIRef.IPAD_Tibia_CoronalKeypad;
                        }
                        else if (newStep.View == StepData.StepView.Transverse)
                        {
                            KeypadRef = PreopUIRef.IPAD_Tibia_TransverseKeypad;
                        }
                        else if (newStep.View == StepData.StepView.Sagittal)
                        {
                            KeypadRef = PreopUIRef.IPAD_Tibia_SaggitalKeypad;
                        }
                    }


                    // None disables all 36 elements; a direction keeps only that element on the
                    // chosen keypad. When no keypad was found, the direction cases change nothing
                    // and the keypads keep their earlier state.
                    switch (newStep.DPad)
                    {
                        case StepData.DPadId.None:
                            {
                                //disable the tablet
                                PreopUIRef.DisableButtonGroupExcept(AllTabletDpads.ToArray(), null);
                            }
                            break;
                        case StepData.DPadId.RotLeft:
                            {
                                // The same pattern repeats for each direction, differing only in
                                // which keypad element is left enabled.
                                if (KeypadRef != null)
                                {
                                    //disable the tablet
                                    PreopUIRef.DisableButtonGroupExcept(AllTabletDpads.ToArray(), new GameObject[]
                                    {
                                        PreopUIRef.GetKeypadObject(KeypadRef, PreOpUI.KeypadElementId.RotLeft)
                                    });
                                }
                            }
                            break;
                        case StepData.DPadId.RotRight:
                            {
                                if (KeypadRef != null)
                                {
                                    //disable the tablet
                                    PreopUIRef.DisableButtonGroupExcept(AllTabletDpads.ToArray(), new GameObject[]
                                    {
                                        PreopUIRef.GetKeypadObject(KeypadRef, PreOpUI.KeypadElementId.RotRight)
                                    });
                                }
                            }
                            break;
                        case StepData.DPadId.Up:
                            {
                                if (KeypadRef != null)
                                {
                                    //disable the tablet
                                    PreopUIRef.DisableButtonGroupExcept(AllTabletDpads.ToArray(), new GameObject[]
                                    {
                                        PreopUIRef.GetKeypadObject(KeypadRef, PreOpUI.KeypadElementId.Up)
                                    });
                                }
                            }
                            break;
                        case StepData.DPadId.Down:
                            {
                                if (KeypadRef != null)
                                {
                                    //disable the tablet
                                    PreopUIRef.DisableButtonGroupExcept(AllTabletDpads.ToArray(), new GameObject[]
                                    {
                                        PreopUIRef.GetKeypadObject(KeypadRef, PreOpUI.KeypadElementId.Down)
                                    });
                                }
                            }
                            break;
                        case StepData.DPadId.Left:
                            {
                                if (KeypadRef != null)
                                {
                                    //disable the tablet
                                    PreopUIRef.DisableButtonGroupExcept(AllTabletDpads.ToArray(), new GameObject[]
                                    {
                                        PreopUIRef.GetKeypadObject(KeypadRef, PreOpUI.KeypadElementId.Left)
                                    });
                                }
                            }
                            break;
                        case StepData.DPadId.Right:
                            {
                                if (KeypadRef != null)
                                {
                                    //disable the tablet
                                    PreopUIRef.DisableButtonGroupExcept(AllTabletDpads.ToArray(), new GameObject[]
                                    {
                                        PreopUIRef.GetKeypadObject(KeypadRef, PreOpUI.KeypadElementId.Right)
                                    });
                                }
                            }
                            break;

                        default:
                            break;
                    }


                }

                // Runs on both devices: the size button named by DPad returns to Normal after the
                // visible-panel code above disabled it. Any other DPad value leaves the size
                // buttons as set above.
                switch (newStep.DPad)
                {
                    case StepData.DPadId.FemurSizeUp:
                        {
                            PreopUIRef.ButtonFemurSizePlus.GetComponent<UITransitionManager>().TransitionTo("Normal");
                        }
                        break;
                    case StepData.DPadId.FemurSizeDown:
                        {
                            PreopUIRef.ButtonFemurSizeMinus.GetComponent<UITransitionManager>().TransitionTo("Normal");
                        }
                        break;

                    case StepData.DPadId.TibiaSizeUp:
                        {
                            PreopUIRef.ButtonTibiaSizePlus.GetComponent<UITransitionManager>().TransitionTo("Normal");
                        }
                        break;

                    case StepData.DPadId.TibiaSizeDown:
                        {
                            PreopUIRef.ButtonTibiaSizeMinus.GetComponent<UITransitionManager>().TransitionTo("Normal");
                        }
                        break;

               
                }

                // Flashing reuses the bone enum. Only the None case calls the stop methods; Femur
                // and Tibia start their own flash, and any other value, such as Both, is just
                // logged.
                switch (newStep.Flashing)
                {
                    case StepData.StepActiveBoneId.None:
                        {
                            FlashRef.StopFemur();
                            FlashRef.StopTibia();
                        }
                        break;
                    case StepData.StepActiveBoneId.Femur:
                        {
                            FlashRef.PlayFemur();
                        }
                        break;
                    case StepData.StepActiveBoneId.Tibia:
                        {
                            FlashRef.PlayTibia();
                        }
                        break;
                    default:
                        {
                            Debug.Log("Unknown Flashing:" + newStep.Flashing);
                        }
                        break;
                }

                // All highlight animations are stopped first and then only the ones the step lists
                // are started; a null or empty list leaves none running.
                PreopUIRef.StopAllHighlightAnimations();
                if (newStep.HighlightUi != null &&  newStep.HighlightUi.Length!=0)
                {
                    for (int i = 0; i < newStep.HighlightUi.Length; i++)
                    {
                        switch (newStep.HighlightUi[i])
                        {
                            case StepData.HighlightUiId.None:
                                {
                                    // None entries are skipped, so a list may contain them without
                                    // effect.
                                    continue;
                                }
                            // The DPad highlight plays on the shared highlighter and on every
                            // entry of DPadHighlighters.
                            case StepData.HighlightUiId.DPad:
                                {
                                    PreopUIRef.PlayHighlightAnimation(PreopUIRef.DPadHighlighter);
                                    for(int j = 0; j < PreopUIRef.DPadHighlighters.Length; j++)
                                    {
                                        PreopUIRef.PlayHighlightAnimation(PreopUIRef.DPadHighlighters[j]);
                                    }
                                }
                                break;
                            case StepData.HighlightUiId.FemurAngle:
                                {
                                    PreopUIRef.PlayHighlightAnimation(PreopUIRef.HighlighterForVarusTop);
                                }
                                break;
                            case StepData.HighlightUiId.FemurResect:
                                {
                                    PreopUIRef.PlayHighlightAnimation(PreopUIRef.FemurResectLeft);
                                    PreopUIRef.PlayHighlightAnimation(PreopUIRef.FemurResectRight);
                                }
                                break;
                            case StepData.HighlightUiId.TibiaAngle:
                                {
                                    PreopUIRef.PlayHighlightAnimation(PreopUIRef.HighlighterForVarusBottom);
                                }
                                break;
                            case StepData.HighlightUiId.TibiaResect:
                                {
                                    PreopUIRef.PlayHighlightAnimation(PreopUIRef.TibiaResectLeft);
                                    PreopUIRef.PlayHighlightAnimation(PreopUIRef.TibiaResectRight);
                                }
                                break;
                            // Besides starting the animation, this shows the size panel, even when
                            // femurSizeVisible was false and the panel was hidden earlier in this
                            // method.
                            case StepData.HighlightUiId.FemurSize:
                                {
                                    PreopUIRef.ShowFemurImplantSize(true);
                                    PreopUIRef.PlayHighlightAnimation(PreopUIRef.FemurSizeAnimator);
                                }
                                break;
                            // Tibia counterpart: the panel is shown regardless of tibiaSizeVisible
                            // so the highlight is visible.
                            case StepData.HighlightUiId.TibiaSize:
                                {
                                    PreopUIRef.ShowTibiaImplantSize(true);
                                    PreopUIRef.PlayHighlightAnimation(PreopUIRef.TibiaSizeAnimator);
                                }
                                break;

                            default:
                                {
                                    Debug.Log("Unknown HighlightUi:" + newStep.HighlightUi[i]);
                                }
                                break;
                        }
                    }
                }

                // Everything is hidden first so anchors and targets from the previous step do not
                // stay on screen.
                AnchorManagementRef.HideAllAnchorsAndTargets();
                // Only Femur and Tibia steps show a bone anchor; the snap afterwards uses the
                // scroller's ActiveView, which on phone is already the new view because of the
                // wait above.
                if (newStep.anchorVisible)
                {
                    if (newStep.Bone == StepData.StepActiveBoneId.Femur)
                    {
                        AnchorManagementRef.ShowAnchor(AnchorDragger.AnchorId.Femur, newViewMode, false);
                    }
                    else if (newStep.Bone == StepData.StepActiveBoneId.Tibia)
                    {
                        AnchorManagementRef.ShowAnchor(AnchorDragger.AnchorId.Tibia, newViewMode, false);
                    }
                    HelperSetAnchorToViewBone(PreOpViewScrollerRef.ActiveView);
                }

                // A draggable step also shows the target anchor for its bone and places it at a
                // named object from the model; dragging is enabled whether or not the target could
                // be placed.
                if (newStep.canDragAnchor)
                {

                    if (newStep.Bone == StepData.StepActiveBoneId.Femur)
                    {
                        AnchorManagementRef.ShowAnchor(AnchorDragger.AnchorId.Target, newViewMode, false);
                        if (!string.IsNullOrEmpty(newStep.femurAnchorRefTarget))
                        {
                            //when target source is defined
                            List<GameObject> resultObjects = ModelDataRef.RecursiveFindNames(new string[] { newStep.femurAnchorRefTarget }, ModelDataRef.RootViews[0]);

                            // The name search runs only under RootViews[0], and only the first
                            // match's world position is used; with no match the target stays
                            // wherever ShowAnchor put it and a message is logged.
                            if (resultObjects.Count > 0)
                            {
                                AnchorManagementRef.SetVisualAnchorFrom3D(resultObjects[0].transform.position, newViewMode, AnchorDragger.AnchorId.Target);
                            }
                            else
                            {
                                Debug.Log("NO ANCHOR TARGET POSITION FOUND");
                            }
                        }
                        else
                        {
                            Debug.Log("NO ANCHOR TARGET POSITION FOUND");
                        }
                    }
                    else if (newStep.Bone == StepData.StepActiveBoneId.Tibia)
                    {
                        AnchorManagementRef.ShowAnchor(AnchorDragger.AnchorId.Target, newViewMode, false);
                        if (!string.IsNullOrEmpty(newStep.tibiaAnchorRefTarget))
                        {
                            //when target source is defined
                            List<GameObject> resultObjects = ModelDataRef.RecursiveFindNames(new string[] { newStep.tibiaAnchorRefTarget }, ModelDataRef.RootViews[0]);

                            // Same lookup for the tibia target name, again using the first match
                            // only.
                            if (resultObjects.Count > 0)
                            {
                                AnchorManagementRef.SetVisualAnchorFrom3D(resultObjects[0].transform.position, newViewMode, AnchorDragger.AnchorId.Target);
                            }
                            else
                            {
                                Debug.Log("NO ANCHOR TARGET POSITION FOUND");
                            }
                        }
                        else
                        {
                            Debug.Log("NO ANCHOR TARGET POSITION FOUND");
                        }
                    }

                    // Set for any bone, including steps whose bone is neither Femur nor Tibia,
                    // where no target was shown.
                    AnchorManagementRef.CanDragAnchor = true;
                }
                else
                {
                    AnchorManagementRef.CanDragAnchor = false;
                }

                //change UI for your step
                if (newStep.Type == StepData.StepType.Action) {
                    // An Action step keeps Next disabled until OnStepActionCompleted enables it,
                    // and a Message step enables it at once; other step types leave it as it was,
                    // which after a view change is Disabled from the top of this method.
                    NextStepButtonRef.GetComponent<UITransitionManager>().TransitionTo("Disabled");
                } else if (newStep.Type == StepData.StepType.Message) {
                    NextStepButtonRef.GetComponent<UITransitionManager>().TransitionTo("Normal");
                }
                // Previous is enabled from the second step on; this runs after the scroll wait, so
                // it reads the index that Next or Previous has already set.
                if(CurrentStepIndex > 0)
                {
                    PreviousStepButtonRef.GetComponent<UITransitionManager>().TransitionTo("Normal");
                }
                else
                {
                    PreviousStepButtonRef.GetComponent<UITransitionManager>().TransitionTo("Disabled");
                }

                // Refreshed last, after all of this step's settings and any restored snapshot
                // values are in place.
                PreopUIRef.UpdateTextBoxes();
            }
        }

        /// <summary>
        /// Returns the parent object of each MoveImplantTibia entry, in the same order; a parent
        /// shared by several entries appears once per entry, and an empty source gives an empty
        /// array.
        /// </summary>
        public override GameObject[] GetAnchorsForTibia()
        {
            List<GameObject> AnchorList = new List<GameObject>();
            for (int i = 0; i < ModelDataRef.MoveImplantTibia.Length; i++)
            {
                AnchorList.Add(ModelDataRef.MoveImplantTibia[i].transform.parent.gameObject);
            }
            return AnchorList.ToArray();
        }

        /// <summary>
        /// Femur counterpart, built the same way from MoveImplantFemur.
        /// </summary>
        public override GameObject[] GetAnchorsForFemur()
        {
            List<GameObject> AnchorList = new List<GameObject>();
            for (int i = 0; i < ModelDataRef.MoveImplantFemur.Length; i++)
            {
                AnchorList.Add(ModelDataRef.MoveImplantFemur[i].transform.parent.gameObject);
            }
            return AnchorList.ToArray();
        }

        /// <summary>
        /// Only re-enables the Next button; the user still has to press it to move on.
        /// </summary>
        void OnStepActionCompleted() {
            NextStepButtonRef.GetComponent<UITransitionManager>().TransitionTo("Normal");
        }


        /// <summary>
        /// Per-step counts of the user actions that OnStepActionPerformed compares with the step's
        /// Taps; a new instance is made on every step change, so all counts begin at zero.
        /// </summary>
        private class StepInteractionData
        {
            /// <summary>
            /// Each counter belongs to one action, so taps in one direction or on one size button
            /// never count towards another action's Taps.
            /// </summary>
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
    }
}
