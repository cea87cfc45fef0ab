/*
 * Poses the knee models in each root view by scrubbing two legacy Animation clips on each view's
 * first child: "toVarus" for varus/valgus and "extFlex" for bending, with extFlex layered
 * additively on top. It also keeps the UI's blue line and rectangle in step with the pose.
 * StoreModelPositionRotation must run first, because ResetModelPositionRotation and
 * ApplyViewBoneAnimation restore or offset the default transforms it captures. A pose change runs
 * from SetBoneAnimationToFlexAngle through ApplyViewBoneAnimation to PlayExtensionFlexAnimation,
 * which plays each clip until its time crosses the target and then pins it there with speed zero.
 * Afterwards joint distances are measured and recorded as flexion or extension, split at a 45
 * degree angle.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace IxroDor.Zalrofen
{
    public abstract class BaseIntraOpStepManager : BaseStepManager
    {
        /// <summary>
        /// UI that supplies the angle limits, best values and line widgets this class reads and
        /// drives.
        /// </summary>
        public IntraOpUI IntraOpUIRef;
        /// <summary>
        /// Its ActiveView decides which blue lines are shown and which view bone the anchors
        /// follow.
        /// </summary>
        public WorldViewScroller ViewScrollerRef;

        /// <summary>
        /// Default local euler per root view's first child, indexed like ModelDataRef.RootViews and
        /// sized for two views; filled only by StoreModelPositionRotation.
        /// </summary>
        Vector3[] DefaultEulerPerRootViewModel = new Vector3[2];
        /// <summary>
        /// Default local position per root view's first child, filled alongside the euler array and
        /// read back whenever a pose is reset or targeted.
        /// </summary>
        Vector3[] DefaultPositionPerRootViewModel = new Vector3[2];

        /// <summary>
        /// Static, so it is shared by every step manager instance; holds the last flex angle
        /// applied, which becomes the old angle when SetBoneAnimationToFlexAngle starts a move.
        /// </summary>
        protected static float HelperPreviousFlexAngle;
        /// <summary>
        /// Static partner of the flex value; holds the last varus/valgus angle applied.
        /// </summary>
        protected static float HelperPreviousVarusValgusAngle;

        /// <summary>
        /// Lazy cache behind AllModelAnimators; NonSerialized keeps Unity from storing it, so it
        /// starts null and is rebuilt on first use.
        /// </summary>
        [System.NonSerialized] protected Animation[] _allModelAnimators;
        /// <summary>
        /// True while ApplyViewBoneAnimation runs; a later request waits a frame at a time until it
        /// clears.
        /// </summary>
        protected bool IsDoingAnimation = false;

        /// <summary>
        /// Clip time is (angle - min) / frames, and the span 120 - (-10) = 130 matches the frame
        /// count, so it moves one 130th per degree: -10 gives 0, 90 gives 100/130 ≈ 0.769, 120
        /// gives 1.
        /// </summary>
        protected const float MinFlexFbxAngle = -10.0f;
        protected const float MaxFlexFbxAngle = 120.0f;
        /// <summary>
        /// The varus range -5..5 spans the 10 frames the same way, so 2 maps to (2 + 5) / 10 = 0.7
        /// and 0 maps to 0.5.
        /// </summary>
        protected const float MinVarusValgusFbxAngle = -5.0f;
        protected const float MaxVarusValgusFbxAngle = 5.0f;
        protected const float totalFramesInExtFlexAnimation = 130.0f;
        protected const float totalFramesInVarusValgusAnimation = 10.0f;

        /// <summary>
        /// Playback speeds used when a move is not instant; an instant move replaces both with
        /// 1000.
        /// </summary>
        protected const float DefaultAnimationSpeedForBendKnee = 3.0f;
        protected const float DefaultAnimationSpeedForSideKnee = 0.2f;

        /// <summary>
        /// Flex angle of the flexion pose; in flexion the target rotation also tilts the default
        /// euler x by this amount.
        /// </summary>
        protected const float FlexionPoseAngle = 90.0f;

        /// <summary>
        /// Counter bag for rotate, move and resize actions on the upper and lower parts and both
        /// bones, each starting at zero.
        /// </summary>
        protected class StepInteractionData
        {
            // Statistics to report:
            public int TimesRotatedTopRightCounter = 0;
            public int TimesRotatedTopLeftCounter = 0;
            public int TimesRotatedBottomRightCounter = 0;
            public int TimesRotatedBottomLeftCounter = 0;
            public int TimesTopMovedUp = 0;
            public int TimesTopMovedDown = 0;
            public int TimesBottomMovedUp = 0;
            public int TimesBottomMovedDown = 0;
            public int TimesMovedLeft = 0;
            public int TimesMovedRight = 0;
            public int TimesFemurSizeUp = 0;
            public int TimesTibiaSizeUp = 0;
            public int TimesFemurSizeDown = 0;
            public int TimesTibiaSizeDown = 0;
        }

        /// <summary>
        /// Copies each root view's first child local rotation and position into the default arrays;
        /// until this runs those arrays hold zero vectors, which the reset and target code would
        /// then apply.
        /// </summary>
        protected void StoreModelPositionRotation()
        {
            for (var i = 0; i < ModelDataRef.RootViews.Length; ++i)
            {
                var rootView = ModelDataRef.RootViews[i];
                var viewModel = rootView.transform.GetChild(0).gameObject;
                DefaultEulerPerRootViewModel[i] = viewModel.transform.localRotation.eulerAngles;
                DefaultPositionPerRootViewModel[i] = viewModel.transform.localPosition;
            }
        }

        /// <summary>
        /// Snaps every view back to its stored default transform, then freezes both clips at the
        /// requested angles and records those angles as the previous ones. With the default
        /// arguments, extFlex lands at 10/130 ≈ 0.077 and toVarus at 5/10 = 0.5.
        /// </summary>
        public void ResetModelPositionRotation(float newFlxAngle = 0.0f, float newVarusValgusAngle = 0.0f)
        {
            for (var i = 0; i < ModelDataRef.RootViews.Length; ++i)
            {
                var rootView = ModelDataRef.RootViews[i];
                var viewModel = rootView.transform.GetChild(0).gameObject;
                viewModel.transform.localRotation = Quaternion.Euler(DefaultEulerPerRootViewModel[i]);
                viewModel.transform.localPosition = DefaultPositionPerRootViewModel[i];

                var anim = viewModel.GetComponent<Animation>();
                var extFlex = anim["extFlex"];
                var toVarus = anim["toVarus"];

                // extFlex sits on the higher layer with additive blending so the bend adds onto
                // the varus pose; ClampForever holds the last sampled frame instead of looping or
                // resetting.
                extFlex.layer = 1;
                toVarus.layer = 0;

                extFlex.blendMode = AnimationBlendMode.Additive;
                extFlex.wrapMode = WrapMode.ClampForever;

                toVarus.blendMode = AnimationBlendMode.Blend;
                toVarus.wrapMode = WrapMode.ClampForever;

                // Same angle-to-time mapping as the constants above; e.g. newFlxAngle 90 gives
                // 100/130 ≈ 0.769.
                extFlex.normalizedTime = (newFlxAngle - MinFlexFbxAngle) / totalFramesInExtFlexAnimation;
                toVarus.normalizedTime = (newVarusValgusAngle - MinVarusValgusFbxAngle) / totalFramesInVarusValgusAnimation;

                // Speed zero keeps each clip frozen at the time just set, so Play only applies
                // that pose.
                toVarus.speed = 0;
                extFlex.speed = 0;

                anim.Play("toVarus");
                anim.Play("extFlex");

                // Runs for every view, so the line ends up set from the last view's clip time; all
                // views use the same angle.
                SetBlueLineAngle(toVarus.normalizedTime);
            }

            HelperPreviousFlexAngle = newFlxAngle;
            HelperPreviousVarusValgusAngle = newVarusValgusAngle;

            // A reset pose is treated as the extension sub view regardless of the angle passed.
            IntraOpUIRef.IsAngleFlexionSubView = false;
        }

        public void ResetImplantPositions()
        {
        }

        /// <summary>
        /// Takes both measurements without animating: it poses at 90 degrees and records flexion,
        /// then poses at MinFlxAngle and records extension. Because ResetModelPositionRotation
        /// stores the angles, the model and the previous-angle fields are left at the extension
        /// pose.
        /// </summary>
        public void MeasureFlexionExtensionInstantly()
        {
            ResetModelPositionRotation(FlexionPoseAngle, IntraOpUIRef.BestUpdatedLimpVarus);
            JointMeasurements.Instance.MeasureDistances(IntraOpUIRef, IntraOpUIRef.BestUpdatedLimpVarus);
            FlexionExtensionMeasurements.Instance.UpdateFlexion(IntraOpUIRef.BestUpdatedLimpVarus, JointMeasurements.Instance);

            ResetModelPositionRotation(IntraOpUIRef.MinFlxAngle, IntraOpUIRef.BestUpdatedLimpVarus);
            JointMeasurements.Instance.MeasureDistances(IntraOpUIRef, IntraOpUIRef.BestUpdatedLimpVarus);
            FlexionExtensionMeasurements.Instance.UpdateExtension(IntraOpUIRef.BestUpdatedLimpVarus, JointMeasurements.Instance);
        }

        /// <summary>
        /// Clears custom joint values, registers this manager with the UI and 3D interactions,
        /// resets tablet state when on a tablet, hides the four navigation buttons and lines tibia
        /// anchors up with the femur.
        /// </summary>
        public override void SetDefault()
        {
            JointMeasurements.Instance.ClearCustomValues();

            IntraOpUIRef.StepManagerRef = this;
            Interactions3DRef.StepManagerRef = this;

            if (DeviceScreenManager.DeviceMode == DeviceModeId.Tablet)
            {
                IntraOpUIRef.ResetTabletStuffForRetry();
            }

            StepManagerUI.NextButton.GetComponent<UIFramework.UIStateManager>().SetActiveState("Hidden", true, true);
            StepManagerUI.PreviousButton.GetComponent<UIFramework.UIStateManager>().SetActiveState("Hidden", true, true);
            StepManagerUI.FinishButton.GetComponent<UIFramework.UIStateManager>().SetActiveState("Hidden", true, true);
            StepManagerUI.ResetButton.GetComponent<UIFramework.UIStateManager>().SetActiveState("Hidden", true, true);

            AnchorManagementRef.SetAllTibiaToBeSameAsFemurBasedOnCoronalAncorPosition();
        }

        /// <summary>
        /// Built once from root view 0 (coronal) and root view 1 (sagittal); after the first call
        /// the cached pair is returned even if the views change.
        /// </summary>
        protected Animation[] AllModelAnimators
        {
            get
            {
                if (_allModelAnimators != null)
                {
                    return _allModelAnimators;
                }

                _allModelAnimators = new Animation[2];
                var coronalView = ModelDataRef.RootViews[0].transform.GetChild(0).gameObject;
                var sagittalView = ModelDataRef.RootViews[1].transform.GetChild(0).gameObject;
                _allModelAnimators[0] = coronalView.GetComponent<Animation>();
                _allModelAnimators[1] = sagittalView.GetComponent<Animation>();

                return _allModelAnimators;
            }
        }

        // Note we know all different indexes have parents of type 'baseobject'.
        public override GameObject[] GetAnchorsForTibia()
        {
            // Collects the parent object of each tibia implant mover, in MoveImplantTibia order.
            var anchorList = new List<GameObject>();
            for (var i = 0; i < ModelDataRef.MoveImplantTibia.Length; ++i)
            {
                anchorList.Add(ModelDataRef.MoveImplantTibia[i].transform.parent.gameObject);
            }
            return anchorList.ToArray();
        }

        // Note we know all different indexes have parents of type 'baseobject'.
        public override GameObject[] GetAnchorsForFemur()
        {
            // Collects the parent object of each femur implant mover, in MoveImplantFemur order.
            var anchorList = new List<GameObject>();
            for (var i = 0; i < ModelDataRef.MoveImplantFemur.Length; ++i)
            {
                anchorList.Add(ModelDataRef.MoveImplantFemur[i].transform.parent.gameObject);
            }
            return anchorList.ToArray();
        }

        /// <summary>
        /// Returns the femur implant movers themselves rather than their parents; tibia movers are
        /// not included.
        /// </summary>
        public override GameObject[] GetImplantMovers()
        {
            var anchorList = new List<GameObject>();
            for (var i = 0; i < ModelDataRef.MoveImplantFemur.Length; ++i)
            {
                anchorList.Add(ModelDataRef.MoveImplantFemur[i].transform.gameObject);
            }
            return anchorList.ToArray();
        }

        /// <summary>
        /// Always instant, starting from the remembered previous angles; it only starts the
        /// coroutine, so the pose and measurements are applied later, not before this returns.
        /// </summary>
        public void SetBoneAnimationToFlexAngle(float newFlxAngle, float newVarusAngle)
        {
            StartCoroutine(ApplyViewBoneAnimation(true, newFlxAngle, HelperPreviousFlexAngle, newVarusAngle, HelperPreviousVarusValgusAngle));
        }

        /// <summary>
        /// Waits for any running move, hides anchors and blocks input, clamps the flex angle,
        /// builds target transforms for the chosen sub view, waits for playback, then unblocks
        /// input, measures and refreshes the anchors and text.
        /// </summary>
        protected IEnumerator ApplyViewBoneAnimation(bool isInstant, float newFlxAngle, float oldFlxAngle, float newVarusAngle, float oldVarusAngle)
        {
            // Requests made during a move wait here one frame at a time instead of driving the
            // clips together.
            while (IsDoingAnimation)
            {
                yield return new WaitForEndOfFrame();
            }

            AnchorManagementRef.HideAllAnchorsAndTargets();
            StepManagerUI.BlockAllInputUIRef.SetActive(true);

            // Only the lower bound is enforced: with MinFlxAngle 0, a request of -5 becomes 0;
            // larger angles pass unchanged.
            if (newFlxAngle < IntraOpUIRef.MinFlxAngle)
            {
                newFlxAngle = IntraOpUIRef.MinFlxAngle;
            }

            IntraOpUIRef.BestUpdatedValueForFlxAngle = newFlxAngle;

            IsDoingAnimation = true;

            var boneAngleAfter45 = new Vector3[ModelDataRef.RootViews.Length];
            var bonePositionAfter45 = new Vector3[ModelDataRef.RootViews.Length];

            // 45 degrees splits the two sub views; e.g. 30 uses the extension targets and 90 uses
            // the flexion targets.
            var isFlexionSubView = newFlxAngle >= 45.0f;
            if (isFlexionSubView == false)
            {
                IntraOpUIRef.IsAngleFlexionSubView = false;
                IntraOpUIRef.UpdateTextBoxes();

                // In extension the targets are the unchanged default transforms of each view.
                for (var i = 0; i < ModelDataRef.RootViews.Length; ++i)
                {
                    var rootView = ModelDataRef.RootViews[i];
                    var viewModel = rootView.transform.GetChild(0).gameObject;
                    boneAngleAfter45[i] = DefaultEulerPerRootViewModel[i];
                    bonePositionAfter45[i] = DefaultPositionPerRootViewModel[i];

                    boneAngleAfter45[i] = new Vector3(boneAngleAfter45[i].x, boneAngleAfter45[i].y, boneAngleAfter45[i].z);
                }

                // Yielding on the nested coroutine suspends this one until playback finishes, so
                // measuring below sees the final pose.
                yield return StartCoroutine(PlayExtensionFlexAnimation(newFlxAngle, newVarusAngle, oldFlxAngle, oldVarusAngle, AllModelAnimators, isInstant, boneAngleAfter45, bonePositionAfter45));
            }
            else
            {
                IntraOpUIRef.IsAngleFlexionSubView = true;
                IntraOpUIRef.UpdateTextBoxes();

                // In flexion each target tilts the default x rotation back by FlexionPoseAngle and
                // moves local y to a fixed 2.43.
                for (var i = 0; i < ModelDataRef.RootViews.Length; ++i)
                {
                    var rootView = ModelDataRef.RootViews[i];
                    var viewModel = rootView.transform.GetChild(0).gameObject;
                    boneAngleAfter45[i] = DefaultEulerPerRootViewModel[i];
                    bonePositionAfter45[i] = DefaultPositionPerRootViewModel[i];

                    boneAngleAfter45[i] = new Vector3(boneAngleAfter45[i].x - FlexionPoseAngle, boneAngleAfter45[i].y, boneAngleAfter45[i].z);
                    bonePositionAfter45[i].y = 2.43f;
                }
                yield return StartCoroutine(PlayExtensionFlexAnimation(newFlxAngle, newVarusAngle, oldFlxAngle, oldVarusAngle, AllModelAnimators, isInstant, boneAngleAfter45, bonePositionAfter45));
            }

            // The guard and input block are released once playback ends, before measuring, so a
            // queued request can start.
            IntraOpUIRef.HighlightExtensionFlexionBoxLabels();
            IsDoingAnimation = false;
            StepManagerUI.BlockAllInputUIRef.SetActive(false);

            // Distances are measured on the settled pose and recorded as flexion or extension
            // using the same 45 degree split.
            JointMeasurements.Instance.MeasureDistances(IntraOpUIRef, IntraOpUIRef.BestUpdatedLimpVarus);

            if (isFlexionSubView)
            {
                FlexionExtensionMeasurements.Instance.UpdateFlexion(IntraOpUIRef.BestUpdatedLimpVarus, JointMeasurements.Instance);
            }
            else
            {
                FlexionExtensionMeasurements.Instance.UpdateExtension(IntraOpUIRef.BestUpdatedLimpVarus, JointMeasurements.Instance);
            }

            // InterOp mode also applies custom values to the new measurements.
            if (AppStartupRef.ActiveMode == OperationMode.InterOp)
            {
                FlexionExtensionMeasurements.Instance.ApplyCustomValues(JointMeasurements.Instance);
            }

            // In test mode the femur anchors are shown in both coronal and sagittal views with the
            // flag false.
            if (AppStartupRef.ActiveMode == OperationMode.IntraOpTestMode)
            {
                AnchorManagementRef.ShowAnchor(AnchorDragger.AnchorId.Femur, ViewModeId.Coronal, false);
                AnchorManagementRef.ShowAnchor(AnchorDragger.AnchorId.Femur, ViewModeId.Saggital, false);
            }

            // Reattaches anchors to the bone of the currently visible view and refreshes the text
            // for the new values.
            HelperSetAnchorToViewBone(ViewScrollerRef.ActiveView);
            IntraOpUIRef.UpdateTextBoxes();


        }

        /// <summary>
        /// Moves varus first, then flex. Each clip is played at a signed speed while only view 0 is
        /// polled every frame until its time crosses the target; then every view's clip is pinned
        /// to the exact target time at speed zero.
        /// </summary>
        protected IEnumerator PlayExtensionFlexAnimation(float flxAngle, float varusAngle, float oldFlxAngle, float oldVarusAngle, Animation[] viewAnimator, bool isInstant, Vector3[] newBoneAngleAfter45, Vector3[] newBonePositionAfter45)
        {
            // Target toVarus time; e.g. varusAngle 2 gives (2 + 5) / 10 = 0.7.
            float limbVarusValgusNormalizedTime = (((varusAngle - MinVarusValgusFbxAngle) / totalFramesInVarusValgusAnimation));

            if (varusAngle != oldVarusAngle)
            {
                var animationSpeed = DefaultAnimationSpeedForSideKnee;
                if (isInstant == true)
                {
                    // At speed 1000 the clip passes its target within a single frame, which makes
                    // the move effectively instant.
                    animationSpeed = 1000.0f;
                }

                // Negative speed plays toVarus backwards toward a lower angle.
                if (varusAngle < oldVarusAngle)
                {
                    for (var i = 0; i < viewAnimator.Length; ++i)
                    {
                        viewAnimator[i]["toVarus"].speed = -animationSpeed;
                    }
                }
                else if (varusAngle > oldVarusAngle)
                {
                    for (var i = 0; i < viewAnimator.Length; ++i)
                    {
                        viewAnimator[i]["toVarus"].speed = animationSpeed;
                    }
                }
                else
                {
                    yield break;
                }

                for (var i = 0; i < viewAnimator.Length; ++i)
                {
                    viewAnimator[i].Play("toVarus");
                }

                // The varus move waits here only when flex is unchanged; otherwise the flex loops
                // below also poll toVarus and move the blue line, so both change together.
                if (flxAngle == oldFlxAngle)
                {
                    if (varusAngle > oldVarusAngle)
                    {
                        while (viewAnimator[0]["toVarus"].normalizedTime <= limbVarusValgusNormalizedTime)
                        {
                            SetBlueLineAngle(viewAnimator[0]["toVarus"].normalizedTime);
                            yield return null;
                        }
                    }
                    else if (varusAngle < oldVarusAngle)
                    {
                        while (viewAnimator[0]["toVarus"].normalizedTime >= limbVarusValgusNormalizedTime)
                        {
                            SetBlueLineAngle(viewAnimator[0]["toVarus"].normalizedTime);
                            yield return null;
                        }
                    }
                }

                // Recorded once the varus move is done, so the next move starts from this angle.
                HelperPreviousVarusValgusAngle = varusAngle;

                for (var i = 0; i < viewAnimator.Length; ++i)
                {
                    // Setting the exact time removes whatever overshoot the last frame step left,
                    // then speed zero freezes it there.
                    viewAnimator[i]["toVarus"].normalizedTime = (((varusAngle - MinVarusValgusFbxAngle) / totalFramesInVarusValgusAnimation));
                    viewAnimator[i]["toVarus"].speed = 0;
                    viewAnimator[i].Play("toVarus");
                }
                SetBlueLineAngle(viewAnimator[0]["toVarus"].normalizedTime);
            }

            // Skipped when flex is unchanged, leaving only the line visibility refresh in the else
            // branch.
            if (flxAngle != oldFlxAngle)
            {
                var animationSpeed = DefaultAnimationSpeedForBendKnee;
                if (isInstant == true)
                {
                    animationSpeed = 1000.0f;
                }

                for (var i = 0; i < viewAnimator.Length; ++i)
                {
                    var extFlexState = viewAnimator[i]["extFlex"];
                    if (flxAngle > oldFlxAngle)
                    {
                        extFlexState.speed = animationSpeed;
                    }
                    else
                    {
                        extFlexState.speed = -animationSpeed;
                    }
                    viewAnimator[i].Play("extFlex");
                }

                // Target extFlex time; e.g. flxAngle 30 gives 40/130 ≈ 0.308.
                var newNormalTime = ((((flxAngle - MinFlexFbxAngle) / totalFramesInExtFlexAnimation)));

                if (flxAngle > oldFlxAngle)
                {
                    // shouldStop starts true each pass and any check not yet met clears it; the
                    // loop yields one frame per pass until all checks pass.
                    while (true)
                    {
                        var shouldStop = true;

                        if (viewAnimator[0]["extFlex"].normalizedTime < newNormalTime)
                        {
                            shouldStop = false;
                        }

                        // Once extFlex is past the fixed 0.346 mark, each frame snaps every view
                        // to its target transform and updates line visibility.
                        if (viewAnimator[0]["extFlex"].normalizedTime >= 0.346f)
                        {
                            SetStraightBlueLinesVisibility(flxAngle, ViewScrollerRef.ActiveView);
                            for (var i = 0; i < ModelDataRef.RootViews.Length; ++i)
                            {
                                var rootView = ModelDataRef.RootViews[i];
                                var viewModel = rootView.transform.GetChild(0).gameObject;
                                viewModel.transform.localRotation = Quaternion.Euler(newBoneAngleAfter45[i]);
                                viewModel.transform.localPosition = newBonePositionAfter45[i];
                            }
                        }

                        // When varus also changes, its progress can keep the loop going and the
                        // blue line follows toVarus each frame.
                        if (varusAngle != oldVarusAngle)
                        {
                            if (varusAngle > oldVarusAngle)
                            {
                                if (viewAnimator[0]["toVarus"].normalizedTime > limbVarusValgusNormalizedTime)
                                {
                                    shouldStop = false;
                                }
                            }
                            else if (varusAngle < oldVarusAngle)
                            {
                                if (viewAnimator[0]["toVarus"].normalizedTime < limbVarusValgusNormalizedTime)
                                {
                                    shouldStop = false;
                                }
                            }
                            SetBlueLineAngle(viewAnimator[0]["toVarus"].normalizedTime);
                        }

                        if (shouldStop == true)
                        {
                            break;
                        }

                        yield return null;
                    }
                }
                else
                {
                    // Mirror of the rising loop for a decreasing angle: it waits while time is
                    // above the target and snaps the transforms below the 0.346 mark.
                    while (true)
                    {
                        var shouldStop = true;

                        if (viewAnimator[0]["extFlex"].normalizedTime > newNormalTime)
                        {
                            shouldStop = false;
                        }

                        if (viewAnimator[0]["extFlex"].normalizedTime <= 0.346f)
                        {
                            SetStraightBlueLinesVisibility(flxAngle, ViewScrollerRef.ActiveView);
                            for (var i = 0; i < ModelDataRef.RootViews.Length; ++i)
                            {
                                var rootView = ModelDataRef.RootViews[i];
                                var viewModel = rootView.transform.GetChild(0).gameObject;
                                viewModel.transform.localRotation = Quaternion.Euler(newBoneAngleAfter45[i]);
                                viewModel.transform.localPosition = newBonePositionAfter45[i];
                            }
                        }

                        if (varusAngle != oldVarusAngle)
                        {
                            if (varusAngle > oldVarusAngle)
                            {
                                if (viewAnimator[0]["toVarus"].normalizedTime > limbVarusValgusNormalizedTime)
                                {
                                    shouldStop = false;
                                }
                            }
                            else if (varusAngle < oldVarusAngle)
                            {
                                if (viewAnimator[0]["toVarus"].normalizedTime < limbVarusValgusNormalizedTime)
                                {
                                    shouldStop = false;
                                }
                            }
                            SetBlueLineAngle(viewAnimator[0]["toVarus"].normalizedTime);
                        }
                        if (shouldStop == true)
                        {
                            break;
                        }

                        yield return null;
                    }
                }

                // An instant move can finish in one frame without crossing the 0.346 mark, so the
                // target transforms are applied here explicitly.
                if (isInstant == true)
                {
                    for (var i = 0; i < ModelDataRef.RootViews.Length; ++i)
                    {
                        var rootView = ModelDataRef.RootViews[i];
                        var viewModel = rootView.transform.GetChild(0).gameObject;
                        viewModel.transform.localRotation = Quaternion.Euler(newBoneAngleAfter45[i]);
                        viewModel.transform.localPosition = newBonePositionAfter45[i];
                    }
                }

                SetStraightBlueLinesVisibility(flxAngle, ViewScrollerRef.ActiveView);

                // Unity's Animation.Stop rewinds the clip, so the time is set again after stopping
                // before it is frozen at speed zero and replayed.
                for (var i = 0; i < viewAnimator.Length; ++i)
                {
                    var extFlexState = viewAnimator[i]["extFlex"];
                    extFlexState.normalizedTime = (((flxAngle - MinFlexFbxAngle) / totalFramesInExtFlexAnimation));
                    viewAnimator[i].Stop("extFlex");

                    extFlexState.normalizedTime = (((flxAngle - MinFlexFbxAngle) / totalFramesInExtFlexAnimation));
                    extFlexState.speed = 0;
                    viewAnimator[i].Play("extFlex");
                }

                // Recorded once the flex move is done, so the next move starts from this angle.
                HelperPreviousFlexAngle = flxAngle;
            }
            else
            {
                SetStraightBlueLinesVisibility(flxAngle, ViewScrollerRef.ActiveView);
            }
        }

        /// <summary>
        /// Maps a toVarus time to the bottom line's z rotation: Lerp from 5 to -5, then negated, so
        /// time 0 gives -5, 0.5 gives 0 and 1 gives 5. Lerp clamps times outside 0..1.
        /// </summary>
        public void SetBlueLineAngle(float normalizedTime)
        {
            var currentRotation = IntraOpUIRef.BottomBottomLine.GetComponent<UIFramework.UITransformation>().GetActiveState().Rotation.Value;
            currentRotation.z = Mathf.Lerp(MaxVarusValgusFbxAngle, MinVarusValgusFbxAngle, normalizedTime);
            currentRotation.z = -(currentRotation.z);
            // The changed rotation is written back into the active transformation state for the
            // line to use.
            IntraOpUIRef.BottomBottomLine.GetComponent<UIFramework.UITransformation>().GetActiveState().Rotation.Value = currentRotation;
        }

        /// <summary>
        /// Test mode hides both the line and the rectangle. Otherwise, in the coronal view, below
        /// 45 degrees shows both and 45 or above shows only the rectangle; other views hide both.
        /// This uses the same 45 degree split as ApplyViewBoneAnimation.
        /// </summary>
        protected void SetStraightBlueLinesVisibility(float newFlxAngle, ViewModeId viewId)
        {
            if (AppStartupRef.ActiveMode == OperationMode.IntraOpTestMode)
            {
                IntraOpUIRef.SetBlueLineVisiblityTo(false);
                IntraOpUIRef.SetRectangleVisiblityTo(false);
                return;
            }

            if (newFlxAngle < 45) // Not sub view, so bend.
            {
                if (viewId == ViewModeId.Coronal)
                {
                    IntraOpUIRef.SetBlueLineVisiblityTo(true);
                    IntraOpUIRef.SetRectangleVisiblityTo(true);
                }
                else
                {
                    IntraOpUIRef.SetBlueLineVisiblityTo(false);
                    IntraOpUIRef.SetRectangleVisiblityTo(false);
                }
            }
            else
            {
                if (viewId == ViewModeId.Coronal)
                {
                    IntraOpUIRef.SetBlueLineVisiblityTo(false);
                    IntraOpUIRef.SetRectangleVisiblityTo(true);
                }
                else
                {
                    IntraOpUIRef.SetBlueLineVisiblityTo(false);
                    IntraOpUIRef.SetRectangleVisiblityTo(false);
                }
            }
        }
    }
}
