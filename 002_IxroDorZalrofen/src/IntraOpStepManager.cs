/*
 * Drives a guided, step-by-step training sequence on a bone and implant model. SetDefault resets
 * the UI, the model and the measurements, then calls Next to enter the first step. Next and
 * Previous move CurrentStepIndex through StepDataRef.Steps and keep a stack of UI snapshots in
 * StepHistory so that going back restores earlier values. Both start the ChangeStepView coroutine,
 * which switches the view, enables one d-pad button, plays highlights, applies per-step joint
 * measurements and animates the bones. OnStepActionPerformed counts the user's taps in
 * StepInteractions and, once a count matches the step's Taps, disables that button and enables
 * Next through OnStepActionCompleted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using TMPro;
using IxroDor;
using IxroDor.Zalrofen;
using UIFramework;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static IxroDor.Zalrofen.MakoResultsDataCollector;

namespace IxroDor.Zalrofen
{
    public class IntraOpStepManager : BaseIntraOpStepManager
    {
        public Animator AnimationController;
        public MakoSimulationManager SimulationRef;
        /// <summary>
        /// Stack of UI snapshots, one for each step behind the current one. Next pushes the
        /// snapshot taken when the step being left was entered, and Previous pops the last entry.
        /// StepHistory[0] therefore holds the values captured when step 0 was entered.
        /// </summary>
        public List<SnapshotStepData> StepHistory = new List<SnapshotStepData>();

        /// <summary>
        /// Per-step tap counters. SetDefault replaces them, and ChangeStepView replaces them each
        /// time it enters a different step. The field is null until SetDefault runs, so the
        /// counting cases in OnStepActionPerformed need SetDefault to have been called first.
        /// </summary>
        private StepInteractionData StepInteractions = null;
        /// <summary>
        /// UI values captured when the current step was entered. They go onto StepHistory only when
        /// Next leaves this step, so the history never holds the current step's own snapshot.
        /// </summary>
        private SnapshotStepData StepSnapshotAtStart = null;

        /// <summary>
        /// Stores the model's starting position and rotation before anything can move it, so
        /// SetDefault's reset has a baseline. Also initialises the JointMeasurements singleton that
        /// ChangeStepView relies on for every step.
        /// </summary>
        private void Awake()
        {
            StoreModelPositionRotation();
            JointMeasurements.Instance.Init();
        }

        /// <summary>
        /// Returns the whole sequence to its start and then enters step 0. The order matters. The
        /// index is set to -1 and the history and pending snapshot are cleared before Next runs.
        /// That way Next advances to index 0 with no previous step and pushes nothing from an
        /// earlier run.
        /// </summary>
        public override void SetDefault()
        {
            base.SetDefault();
            

            IntraOpUIRef.StopAllHighlightAnimations();

            // Applies fixed top and bottom margins to the active state of the root UI's
            // transformation. This is skipped when the root UI is not assigned.
            if (IntraOpUIRef.RootIntraOpUI!= null)
            {
                IntraOpUIRef.RootIntraOpUI.GetComponent<UITransformation>().GetActiveState().MarginTop.Value = 140f;
                IntraOpUIRef.RootIntraOpUI.GetComponent<UITransformation>().GetActiveState().MarginBottom.Value = 177f;
            }



            // On tablets the learn card is shown and the test card hidden. Phones keep whatever
            // card state they already have.
            if (DeviceScreenManager.DeviceMode == DeviceModeId.Tablet)
            {
                IntraOpUIRef.TabletLearnCardUI.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Visible",true);
                IntraOpUIRef.TestCardUIRef.RootUI.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Hidden", true);
            }

            // Both navigation buttons start disabled. ChangeStepView re-enables them at the end of
            // the first step according to the step's type and index.
            IntraOpUIRef.ButtonNext.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Disabled", true);
            IntraOpUIRef.ButtonPrevious.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Disabled", true);

            // Stops the Animation on the first child of every root view so no bone animation from
            // a previous run keeps playing into the reset. Each root view is expected to have such
            // a child with an Animation component.
            for (int i = 0; i < ModelDataRef.RootViews.Length; i++)
            {
                ModelDataRef.RootViews[i].transform.GetChild(0).gameObject.GetComponent<Animation>().Stop();
            }


            


            FlexionExtensionMeasurements.Instance.Clear();




            ResetModelPositionRotation(0,0);

            // Minus one marks "no step active". Next increments it to 0 and treats the previous
            // step as null.
            CurrentStepIndex = -1;
            IntraOpUIRef.SetDefault();
            StepManagerUI.ShowTextbox();

            IntraOpUIRef.BringCardUp.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Disabled", true);
            IntraOpUIRef.SetFemurImplantSize(3);
            IntraOpUIRef.SetTibiaImplantSize(4);

            // A fresh tap counter, an empty history and no pending snapshot. Without clearing
            // StepSnapshotAtStart, the first Next would push a stale snapshot from the last run
            // into the new history.
            StepInteractions = new StepInteractionData();
            StepHistory.Clear();
            StepSnapshotAtStart = null;


            // Enters step 0. Because the index is -1, Next passes (step 0, null) to
            // ChangeStepView, which then treats it as the first entry and runs the full setup.
            Next();
            IntraOpUIRef.UpdateTextBoxes();


        }
      
   

        /// <summary>
        /// Reacts to one user action in the current step. Counting cases increment a counter and
        /// compare it with the step's Taps using equality, so completion fires once, on the tap
        /// that reaches the count. Further taps pass it and do not fire again, and a step with Taps
        /// of 0 never completes through counting. For example, with Taps 3 the first two presses
        /// only count, and the third disables the button and enables Next. CurrentStepIndex must
        /// point at a valid step.
        /// </summary>
        public override void OnStepActionPerformed(OpStepActionId id, object data)
        {
        
                switch (id)
                {
                    // A capture completes the step on the first press. The capture button is
                    // disabled so it cannot be pressed twice.
                    case OpStepActionId.OnCapturePose:
                      IntraOpUIRef.ButtonCapture.GetComponent<UITransitionManager>().TransitionTo("Disabled");
                      OnStepActionCompleted();
                      break;


                     case OpStepActionId.BottomMoveDown:

                        // Counts start at zero for each step because ChangeStepView creates a new
                        // StepInteractionData whenever it enters a different step.
                        StepInteractions.TimesBottomMovedDown++;
                        if (StepInteractions.TimesBottomMovedDown == StepDataRef.Steps[CurrentStepIndex].Taps && StepDataRef.Steps[CurrentStepIndex].Taps>0)
                        {
                            IntraOpUIRef.ButtonBottomMoveDown.GetComponent<UITransitionManager>().TransitionTo("Disabled");
                            OnStepActionCompleted();
                        }
                        break;

                     case OpStepActionId.BottomMoveUp:                
                        StepInteractions.TimesBottomMovedUp++;
                        if (StepInteractions.TimesBottomMovedUp == StepDataRef.Steps[CurrentStepIndex].Taps && StepDataRef.Steps[CurrentStepIndex].Taps > 0)
                        {
                            IntraOpUIRef.ButtonBottomMoveUp.GetComponent<UITransitionManager>().TransitionTo("Disabled");
                            OnStepActionCompleted();
                        }
                        break;
                     case OpStepActionId.BottomRotationLeft:
                
                        StepInteractions.TimesRotatedBottomLeftCounter++;
                        if (StepInteractions.TimesRotatedBottomLeftCounter == StepDataRef.Steps[CurrentStepIndex].Taps && StepDataRef.Steps[CurrentStepIndex].Taps > 0)
                        {
                            // On phones the same keypad button serves both views. On tablets a
                            // sagittal step uses separate rotate buttons. This mirrors the DPad
                            // mapping in ChangeStepView, so the button disabled here is the one
                            // that was enabled for the step.
                            if (DeviceScreenManager.DeviceMode == DeviceModeId.Phone)
                            {
                                IntraOpUIRef.ButtonKeypadBottomRotateLeft.GetComponent<UITransitionManager>().TransitionTo("Disabled");
                            }
                            else
                            {
                                // Decides by the active step's View rather than the scroller's
                                // view, matching how ChangeStepView picked the button from
                                // newStep.View.
                                if (CurrentStepActive.View == StepData.StepView.Coronal)
                                {
                                    IntraOpUIRef.ButtonKeypadBottomRotateLeft.GetComponent<UITransitionManager>().TransitionTo("Disabled");
                                }
                                else
                                {
                                    IntraOpUIRef.IPAD_ButtonKeypadSaggitalTibiaRotateLeft.GetComponent<UITransitionManager>().TransitionTo("Disabled");
                                }

                            }
                            OnStepActionCompleted();
                        }
                        break;

                     case OpStepActionId.BottomRotationRight:

                        StepInteractions.TimesRotatedBottomRightCounter++;
                        if (StepInteractions.TimesRotatedBottomRightCounter == StepDataRef.Steps[CurrentStepIndex].Taps && StepDataRef.Steps[CurrentStepIndex].Taps > 0)
                        {
                            if (DeviceScreenManager.DeviceMode == DeviceModeId.Phone)
                            {
                                IntraOpUIRef.ButtonKeypadBottomRotateRight.GetComponent<UITransitionManager>().TransitionTo("Disabled");
                            }
                            else
                            {
                                if (CurrentStepActive.View == StepData.StepView.Coronal)
                                {
                                    IntraOpUIRef.ButtonKeypadBottomRotateRight.GetComponent<UITransitionManager>().TransitionTo("Disabled");
                                }
                                else
                                {
                                    IntraOpUIRef.IPAD_ButtonKeypadSaggitalTibiaRotateRight.GetComponent<UITransitionManager>().TransitionTo("Disabled");
                                }

                            }
                            OnStepActionCompleted();
                        }
                        break;
                     case OpStepActionId.RotationLeft:
                       
                        StepInteractions.TimesRotatedTopLeftCounter++;
                        if (StepInteractions.TimesRotatedTopLeftCounter == StepDataRef.Steps[CurrentStepIndex].Taps && StepDataRef.Steps[CurrentStepIndex].Taps > 0)
                        {
                            if (DeviceScreenManager.DeviceMode == DeviceModeId.Phone)
                            {
                                IntraOpUIRef.ButtonKeypadTopRotateLeft.GetComponent<UITransitionManager>().TransitionTo("Disabled");
                            }
                            else
                            {
                                if (CurrentStepActive.View == StepData.StepView.Coronal)
                                {
                                    IntraOpUIRef.ButtonKeypadTopRotateLeft.GetComponent<UITransitionManager>().TransitionTo("Disabled");
                                }
                                else
                                {
                                    IntraOpUIRef.IPAD_ButtonKeypadSaggitalFemurRotateLeft.GetComponent<UITransitionManager>().TransitionTo("Disabled");
                                }

                            }
                            OnStepActionCompleted();

                        }
                        break;

                     case OpStepActionId.RotationRight:
                   
                        StepInteractions.TimesRotatedTopRightCounter++;
                        if (StepInteractions.TimesRotatedTopRightCounter == StepDataRef.Steps[CurrentStepIndex].Taps && StepDataRef.Steps[CurrentStepIndex].Taps > 0)
                        {
                            if (DeviceScreenManager.DeviceMode == DeviceModeId.Phone)
                            {
                                IntraOpUIRef.ButtonKeypadTopRotateRight.GetComponent<UITransitionManager>().TransitionTo("Disabled");
                            }
                            else
                            {
                                if (CurrentStepActive.View == StepData.StepView.Coronal)
                                {
                                    IntraOpUIRef.ButtonKeypadTopRotateRight.GetComponent<UITransitionManager>().TransitionTo("Disabled");
                                }
                                else
                                {
                                    IntraOpUIRef.IPAD_ButtonKeypadSaggitalFemurRotateRight.GetComponent<UITransitionManager>().TransitionTo("Disabled");
                                }

                            }
                            OnStepActionCompleted();
                        }
                        break;

                     // A view change completes the step on the first action. The capture button is
                     // disabled on phones and hidden on tablets.
                     case OpStepActionId.ChangeBoneAngleView:
                        if (DeviceScreenManager.DeviceMode == DeviceModeId.Phone)
                        {
                            IntraOpUIRef.ButtonCapture.GetComponent<UITransitionManager>().TransitionTo("Disabled");
                        }
                        else
                        {
                            IntraOpUIRef.ButtonCapture.GetComponent<UITransitionManager>().TransitionTo("Hidden");
                        }
                        OnStepActionCompleted();

                        break;

                     case OpStepActionId.MoveUp:

                        StepInteractions.TimesTopMovedUp++;
                        if (StepInteractions.TimesTopMovedUp == StepDataRef.Steps[CurrentStepIndex].Taps && StepDataRef.Steps[CurrentStepIndex].Taps > 0)
                        {
                            IntraOpUIRef.ButtonTopMoveUp.GetComponent<UITransitionManager>().TransitionTo("Disabled");
                            OnStepActionCompleted();
                        }
                        break;

                     case OpStepActionId.MoveDown:
                    
                        StepInteractions.TimesTopMovedDown++;
                        if (StepInteractions.TimesTopMovedDown == StepDataRef.Steps[CurrentStepIndex].Taps && StepDataRef.Steps[CurrentStepIndex].Taps > 0)
                        {
                            IntraOpUIRef.ButtonTopMoveDown.GetComponent<UITransitionManager>().TransitionTo("Disabled");
                            OnStepActionCompleted();
                        }
                        break;

                     // Both drag outcomes are treated alike. Any release, on the target or
                     // elsewhere, copies the femur's coronal anchor position to the tibia,
                     // re-attaches the anchor to the bone in the active view, and completes the
                     // step.
                     case OpStepActionId.DragedAnchorToAnchorTarget:
                         case OpStepActionId.DraggedAnchorToAnotherPoint:
                        AnchorManagementRef.SetAllTibiaToBeSameAsFemurBasedOnCoronalAncorPosition();
                        HelperSetAnchorToViewBone(ViewScrollerRef.ActiveView);
                        OnStepActionCompleted();
                        break;
                     // Any action without its own case completes the step immediately, without
                     // counting.
                     default:
                        OnStepActionCompleted();
                        break;
                }
               
        }

        public override void Reset()
        {
        }

        /// <summary>
        /// Advances one step. Past the last step it shows the end screen and clamps the index back
        /// to the last step, so a later Previous still works. In that case no view change or
        /// snapshot happens.
        /// </summary>
        public override void Next()
        {
            // Captured before the increment so ChangeStepView can compare the step being left with
            // the one being entered. It stays null when entering step 0 from the reset state.
            StepData.SingleStep prevStep = null;
            if (CurrentStepIndex != -1)
            {
                prevStep = StepDataRef.Steps[CurrentStepIndex];
            }

            CurrentStepIndex++;
            // Example with 5 steps: at index 4, the index becomes 5, which is at least Count. The
            // end screen opens and the index returns to 4.
            if ( CurrentStepIndex>= StepDataRef.Steps.Count)
            {
                EndScreenUI.Show();
                CurrentStepIndex = StepDataRef.Steps.Count - 1;
                return;
            }

            StepData.SingleStep nextStep = null;
            if (CurrentStepIndex != -1)
            {
                nextStep = StepDataRef.Steps[CurrentStepIndex];
            }
           // ChangeStepView yields on WaitForEndOfFrame before doing anything. Its body therefore
           // runs after the snapshot below is taken, so the snapshot reflects values before the
           // new step's custom measurements are applied.
           StartCoroutine(ChangeStepView(nextStep, prevStep));
       
            // Pushes the snapshot of the step being left. It is null only on the first Next after
            // SetDefault. Example: after entering step 2, the history holds the snapshots from
            // steps 0 and 1.
            if (StepSnapshotAtStart != null)
            {
                StepHistory.Add(StepSnapshotAtStart);
            }
            // Becomes the pending snapshot for the newly entered step, to be pushed if Next is
            // called again.
            StepSnapshotAtStart = IntraOpUIRef.StoreStepsnashotValues();

            ApplyCSG();
            
          
        }

        /// <summary>
        /// Moves back one step. At step 0 the index drops to -1, is put back to 0, and the method
        /// returns without touching the view, the history or the snapshot.
        /// </summary>
        public override void Previous()
        {
            StepData.SingleStep prevStep = null;
            if (CurrentStepIndex != -1)
            {
                prevStep = StepDataRef.Steps[CurrentStepIndex];
            }

            CurrentStepIndex--;
           
            if (CurrentStepIndex<0)
            {
                CurrentStepIndex = 0;
                return;
            }

            // Pops the snapshot taken when the step now being returned to was entered, and
            // restores those UI values. The current step's pending snapshot is dropped and
            // replaced below, so moving forward again pushes a fresh one.
            if(StepHistory.Count>0)
            {
                SnapshotStepData data = StepHistory[StepHistory.Count-1];
                IntraOpUIRef.RestoreSnapshotState(data);
                StepHistory.RemoveAt(StepHistory.Count-1);
                Debug.Log("REMOVED HISTORY: " + StepHistory.Count.ToString());

            }

           
            StepData.SingleStep nextStep = null;
            if (CurrentStepIndex != -1)
            {
                nextStep = StepDataRef.Steps[CurrentStepIndex];
            }
            StartCoroutine(ChangeStepView(nextStep,prevStep));
            // Taken straight after the restore, and before the coroutine body runs at end of
            // frame. The new pending snapshot therefore matches the restored values.
            StepSnapshotAtStart = IntraOpUIRef.StoreStepsnashotValues();

            ApplyCSG();

        }


        /// <summary>
        /// Maps the active view and the current step's bone to an editor mode. In the coronal view,
        /// the step's flexion angle also switches between coronal and transverse modes at 45.
        /// Example: flxAngle 90 with the femur active in the coronal view gives
        /// FemurTopBoneTransverse, while flxAngle 30 gives FemurTopBoneCoronal. The help view is
        /// treated like sagittal. Any other view or bone falls through to None.
        /// </summary>
        public override ImplantViewEditorModeId GetActiveViewAndBoneBeingManipulated()
        {
            var viewMode = ViewScrollerRef.ActiveView;

            switch (viewMode)
            {
                case ViewModeId.Coronal:
                    {
                        // Below 45 the coronal modes apply. At exactly 45 or above the transverse
                        // modes are returned.
                        if(StepDataRef.Steps[CurrentStepIndex].flxAngle<45)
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
                        else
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
                    }
                case ViewModeId.Saggital:
                case ViewModeId.Help:
                    {
                        if (StepDataRef.Steps[CurrentStepIndex].Bone == StepData.StepActiveBoneId.Femur)
                        {
                            return ImplantViewEditorModeId.FemurTopBoneSaggital;
                        }
                        else if (StepDataRef.Steps[CurrentStepIndex].Bone == StepData.StepActiveBoneId.Tibia)
                        {
                            return ImplantViewEditorModeId.TibiaBottomBoneSaggital;
                        }
                        break;
                    }
            }

            return ImplantViewEditorModeId.None;
        }

        /// <summary>
        /// Coroutine that applies a step change. newStep is the step being entered; currentStep is
        /// the one being left, or null on first entry. It waits until the end of the frame before
        /// reading anything, so callers finish their synchronous work, such as taking the snapshot,
        /// first.
        /// </summary>
        private IEnumerator ChangeStepView(StepData.SingleStep newStep, StepData.SingleStep currentStep)
        {
            yield return new WaitForEndOfFrame();

            // Nullable views let a missing step compare unequal to any real view. Entering the
            // first step therefore counts as a view change.
            StepData.StepView? currentStepView = null;
            if (currentStep != null)
            {
                currentStepView=currentStep.View;
            }
            StepData.StepView? newStepView = null;
            if (newStep != null)
            {
                newStepView = newStep.View;
            }
            bool angleDidChange = false;
            if (currentStep != null && newStep != null)
            {
                if (newStep.flxAngle != currentStep.flxAngle)
                {
                    angleDidChange = true;
                }

                if (newStep.varusAngle != currentStep.varusAngle)
                {
                    angleDidChange = true;
                }
            }

            // Navigation is blocked while the view or the bone angles are about to change. The
            // buttons are set again near the end of this coroutine after the animation finishes.
            // If neither changed, they keep their state until then.
            if (currentStepView!= newStepView || angleDidChange )
            {
                IntraOpUIRef.ButtonNext.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Disabled",true);
                IntraOpUIRef.ButtonPrevious.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Disabled", true);


            }

           
            // This is a reference comparison. Everything below runs only when a different step
            // object is entered. newStep is expected to be non-null here because Next and Previous
            // pass a valid index.
            if (currentStep!= newStep)
            {
                StepInteractions = new StepInteractionData();
                IntraOpUIRef.BestUpdatedLimpVarus = newStep.varusAngle;
                

                Debug.Log("STEP: "+newStep.id.ToString());
                
                // Steps with an empty or missing text still show a placeholder, so the textbox
                // never keeps the previous step's text.
                if (!String.IsNullOrEmpty(newStep.Textbox))
                    {
                        StepManagerUI.ShowText(newStep.Textbox);
                    }
                    else
                    {
                            StepManagerUI.ShowText("This step has no ui text");
                    }

                AnchorManagementRef.HideAllAnchorsAndTargets();


               
                  
                    // Coronal is the default, so an unknown view logs a message and anchors are
                    // placed as if coronal. Help steps use the sagittal mode.
                    var newViewMode = ViewModeId.Coronal;

                        switch (newStep.View)
                        {
                            case StepData.StepView.Coronal:
                                {
                                    newViewMode = ViewModeId.Coronal;
                                    break;
                                }

                            case StepData.StepView.Sagittal:
                            case StepData.StepView.Help:
                                {
                                    newViewMode = ViewModeId.Saggital;
                                    break;
                                }
                            default:
                                {
                                    Debug.Log("Unknown View:" + newStep.View.ToString());
                                    break;
                                }
                        }

                    {

                        // Only phones scroll between views here: index 0 is coronal and index 1 is
                        // sagittal. The loop yields once per frame until the scroll ends, so the
                        // later reads of ViewScrollerRef.ActiveView see the new view. Tablets do
                        // not scroll in this method.
                        if (DeviceScreenManager.DeviceMode == DeviceModeId.Phone)
                        {
                            switch (newStep.View)
                            {
                                case StepData.StepView.Coronal:
                                    {
                                        ViewScrollerRef.ScrollToViewIndex(0);
                                        while (ViewScrollerRef.IsScrolling)
                                        {
                                            yield return null;
                                        }
                                        break;
                                    }

                                case StepData.StepView.Sagittal:
                                case StepData.StepView.Help:
                                    {
                                        ViewScrollerRef.ScrollToViewIndex(1);
                                        while (ViewScrollerRef.IsScrolling)
                                        {
                                            yield return null;
                                        }
                                        break;
                                    }
                                default:
                                    {
                                        Debug.Log("Unknown View:" + newStep.View.ToString());
                                        break;
                                    }
                            }
                        }

                    }

                    // At most one d-pad button is enabled per step. For tablet sagittal rotation
                    // steps the separate IPAD buttons are chosen, which matches the buttons
                    // OnStepActionPerformed disables.
                    GameObject buttonEnable = null;
                    switch (newStep.DPad)
                    {
                        case StepData.DPadId.Capture:
                            {
                                buttonEnable = IntraOpUIRef.ButtonCapture;
                                break;
                            }

                        case StepData.DPadId.RotLeft:
                            {
                                if (DeviceScreenManager.DeviceMode == DeviceModeId.Phone)
                                {
                                    buttonEnable = IntraOpUIRef.ButtonKeypadTopRotateLeft;
                                }
                                else
                                {
                                    if (newStep.View == StepData.StepView.Coronal)
                                    {
                                        buttonEnable = IntraOpUIRef.ButtonKeypadTopRotateLeft;
                                    }
                                    else
                                    {
                                        buttonEnable = IntraOpUIRef.IPAD_ButtonKeypadSaggitalFemurRotateLeft;
                                    }

                                }
                                break;
                            }

                        case StepData.DPadId.RotRight:
                            {
                                if (DeviceScreenManager.DeviceMode == DeviceModeId.Phone)
                                {
                                    buttonEnable = IntraOpUIRef.ButtonKeypadTopRotateRight;
                                }
                                else
                                {
                                    if (newStep.View == StepData.StepView.Coronal)
                                    {
                                        buttonEnable = IntraOpUIRef.ButtonKeypadTopRotateRight;
                                    }
                                    else
                                    {
                                        buttonEnable = IntraOpUIRef.IPAD_ButtonKeypadSaggitalFemurRotateRight;
                                    }

                                }
                                break;
                            }

                        case StepData.DPadId.BottomRotLeft:
                            {
                                if (DeviceScreenManager.DeviceMode == DeviceModeId.Phone)
                                {
                                    buttonEnable = IntraOpUIRef.ButtonKeypadBottomRotateLeft;
                                }
                                else
                                {
                                    if (newStep.View == StepData.StepView.Coronal)
                                    {
                                        buttonEnable = IntraOpUIRef.ButtonKeypadBottomRotateLeft;
                                    }
                                    else
                                    {
                                        buttonEnable = IntraOpUIRef.IPAD_ButtonKeypadSaggitalTibiaRotateLeft;
                                    }

                                }
                                break;
                            }

                        case StepData.DPadId.BottomRotRight:
                            {
                                if (DeviceScreenManager.DeviceMode == DeviceModeId.Phone)
                                {
                                    buttonEnable = IntraOpUIRef.ButtonKeypadBottomRotateRight;
                                }
                                else
                                {
                                    if (newStep.View == StepData.StepView.Coronal)
                                    {
                                        buttonEnable = IntraOpUIRef.ButtonKeypadBottomRotateRight;
                                    }
                                    else
                                    {
                                        buttonEnable = IntraOpUIRef.IPAD_ButtonKeypadSaggitalTibiaRotateRight;
                                    }

                                }
                                break;
                            }

                        case StepData.DPadId.Up:
                            {
                                buttonEnable = IntraOpUIRef.ButtonTopMoveUp;
                                break;
                            }

                        case StepData.DPadId.Down:
                            {
                                buttonEnable = IntraOpUIRef.ButtonTopMoveDown;
                                break;
                            }

                        case StepData.DPadId.BottomUp:
                            {
                                buttonEnable = IntraOpUIRef.ButtonBottomMoveUp;
                                break;
                            }

                        case StepData.DPadId.BottomDown:
                            {
                                buttonEnable = IntraOpUIRef.ButtonBottomMoveDown;
                                break;
                            }

                        case StepData.DPadId.Left:
                            {
                                buttonEnable = IntraOpUIRef.ButtonTopMoveLeft;

                                break;
                            }

                        case StepData.DPadId.Right:
                            {
                                buttonEnable = IntraOpUIRef.ButtonTopMoveRight;
                                break;
                            }
                            case StepData.DPadId.None:
                            {
                            break;
                            }
                        default:
                            {
                                Debug.Log("Unknown dpad:" + newStep.DPad.ToString());
                                break;
                            }
                    }

                    // Every other main interaction button is disabled. When DPad is None or
                    // unknown, no button is chosen and all of them are disabled.
                    if (buttonEnable != null)
                    {
                        IntraOpUIRef.DisableAllMainInteractionButtonsExcept(new[] { buttonEnable });

                        buttonEnable.GetComponent<UITransitionManager>().TransitionTo("Normal");
                    }
                    else
                    {
                        IntraOpUIRef.DisableAllMainInteractionButtonsExcept(null);
                    }


                // Highlights from the previous step are stopped before this step's list is played.
                IntraOpUIRef.StopAllHighlightAnimations();


                // HighlightUi may be null or empty, in which case nothing is highlighted. Several
                // entries can play at once.
                if (newStep.HighlightUi != null && newStep.HighlightUi.Length > 0)
                    {
                        for (int j = 0; j < newStep.HighlightUi.Length; j++)
                        {
                            switch (newStep.HighlightUi[j])
                            {
                                case StepData.HighlightUiId.None:
                                    {
                                        break;
                                    }
                                case StepData.HighlightUiId.LimbFlexion:
                                    {
                                        IntraOpUIRef.PlayHighlightAnimation(IntraOpUIRef.LimpFlexionAnimator);
                                        break;
                                    }
                                case StepData.HighlightUiId.LimbVarus:
                                    {
                                        IntraOpUIRef.PlayHighlightAnimation(IntraOpUIRef.LimbVarusAnimator);
                                        break;
                                    }
                                case StepData.HighlightUiId.PlannedVarus:
                                    {
                                        IntraOpUIRef.PlayHighlightAnimation(IntraOpUIRef.PlanedVarusAnimator);
                                        break;
                                    }
                                default:
                                    {
                                        Debug.Log("Unknown HighlightUi:" + newStep.HighlightUi[j].ToString());
                                        break;
                                    }


                            }
                        }

                   }
                // Applies this step's custom joint values with the sub-step id at 0, copies them
                // into the flexion and extension measurements, and then leaves the sub-step id at
                // 1 once the step's initial values are in.
                JointMeasurements.Instance.CustomSubStepId = 0;
                JointMeasurements.Instance.CustomStepId = newStep.id;
                JointMeasurements.Instance.SetCustomValuesForStepAndAction(true);
                FlexionExtensionMeasurements.Instance.ApplyCustomValues( JointMeasurements.Instance);
                JointMeasurements.Instance.CustomSubStepId++;
                IntraOpUIRef.UpdateTextBoxes();

                // isNewStep is true only on the first entry, when there is no step being left. The
                // coroutine waits for the bone animation to finish before placing anchors, so
                // anchors are positioned on the final pose.
                bool isNewStep = currentStep == null;
                yield return StartCoroutine(ApplyViewBoneAnimation(isNewStep, newStep.flxAngle, HelperPreviousFlexAngle, newStep.varusAngle, HelperPreviousVarusValgusAngle));

                // resetFemurAnchorTo names an object searched for recursively under the first root
                // view, and the first match's local position is used. If the name is missing or no
                // object is found, the anchors stay where they are.
                if (!string.IsNullOrEmpty(newStep.resetFemurAnchorTo))
                {
                    List<GameObject> preFoundObjects = ModelDataRef.RecursiveFindNames(new string[] { newStep.resetFemurAnchorTo }, ModelDataRef.RootViews[0]);

                    if (preFoundObjects.Count > 0)
                    {
                        AnchorManagementRef.SetAllFemurBasedOnCoronalPosition(preFoundObjects[0].transform.localPosition);
                        AnchorManagementRef.SetAllTibiaToBeSameAsFemurBasedOnCoronalAncorPosition();
                    }
                }

                // The femur anchor is shown in the view chosen from the step, then attached to the
                // bone of the view that is actually active after any scrolling.
                if (newStep.anchorVisible)
                {
                    AnchorManagementRef.ShowAnchor(AnchorDragger.AnchorId.Femur, newViewMode);
                }
                HelperSetAnchorToViewBone(ViewScrollerRef.ActiveView);

                // When dragging is allowed, the target marker is shown at the world position of
                // the femurAnchorRefTarget object if one is found. Dragging is enabled even when
                // no target name is given.
                if (newStep.canDragAnchor)
                    {
                        if (!string.IsNullOrEmpty(newStep.femurAnchorRefTarget))
                        {
                            List<GameObject> preFoundObjects = ModelDataRef.RecursiveFindNames(new string[] { newStep.femurAnchorRefTarget }, ModelDataRef.RootViews[0]);

                            if (preFoundObjects.Count > 0)
                            {
                                AnchorManagementRef.ShowAnchor(AnchorDragger.AnchorId.Target, newViewMode);
                                AnchorManagementRef.SetVisualAnchorFrom3D(preFoundObjects[0].transform.position, newViewMode, AnchorDragger.AnchorId.Target);
                            }
                        }

                        AnchorManagementRef.CanDragAnchor = true;
                    }
                    else
                    {
                        AnchorManagementRef.CanDragAnchor = false;
                    }

                    // Action steps keep Next disabled until OnStepActionCompleted enables it. Info
                    // steps enable Next at once. Any other type leaves the button in its current
                    // state.
                    if (newStep.Type == StepData.StepType.Action)
                    {
                        IntraOpUIRef.ButtonNext.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Disabled",true);
                    }
                    else if (newStep.Type == StepData.StepType.Info)
                    {
                        IntraOpUIRef.ButtonNext.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Normal",true);
                    }

                    // Previous is enabled on every step except step 0, where Previous does nothing
                    // anyway.
                    if (CurrentStepIndex > 0)
                    {
                        IntraOpUIRef.ButtonPrevious.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Normal",true);
                    }
                    else
                    {
                        IntraOpUIRef.ButtonPrevious.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Disabled",true);
                    }


                // Uses the active view after any scrolling, together with the step's flexion
                // angle.
                SetStraightBlueLinesVisibility(newStep.flxAngle, ViewScrollerRef.ActiveView);


            }

         

        }

        /// <summary>
        /// Restores the UI values captured when step 0 was entered and reapplies the related state.
        /// It needs at least one entry in StepHistory. It changes neither the step index nor the
        /// history.
        /// </summary>
        private void resetPositions()
        {
            print("resetPositions");
            IntraOpUIRef.RestoreSnapshotState( StepHistory[0]);

            ApplyCSG();

            IntraOpUIRef.UpdateTextBoxes();
        }


        /// <summary>
        /// Only enables Next. Moving to the next step still waits for the user to press it.
        /// </summary>
        void OnStepActionCompleted()
        {
            IntraOpUIRef.ButtonNext.GetComponent<UIStateManager>().SetActiveStateIfNotActive("Normal",true);
        }

        
    }
}
