/*
 * Keeps a RectTransform and its active UITransformationState in step and tweens between states.
 * ResetTo turns raw anchors, pivot, size and offsets into state settings.
 * SetRectTransformToActiveState copies unbound state fields from the live rect and pushes bound
 * ones back to it through the state's ApplyModified methods. A transition runs in three steps:
 * OnBeforeTransitionStarts snapshots the live rect into the Transition fields,
 * OnAfterTransitionStarted reapplies the target alignment with the snapshot margins, and
 * UpdateStateTransition interpolates each value from snapshot to target. The state measures Y and
 * vertical pivot from the top, so it stores them negated or as one minus Unity's values.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace UIFramework
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    [ExecuteInEditMode]
    public class UITransformation : UIStateOwner<UITransformationState>
    {
        /// <summary>
        /// Serialized per-component list of transform states, returned to the base class by
        /// GetListWithMyStates.
        /// </summary>
        [SerializeField]
        List<UITransformationState> MyStates = new List<UITransformationState>();

        // Transitions get run once so there needs to be somewhere for them to store the current transition values.




        Vector3 TransitionScale;
        /// <summary>
        /// Start values share the state's sign convention: TransitionY and TransitionZ are the
        /// anchored position negated, so they compare directly against the state's Y and Z.
        /// </summary>
        float TransitionX = 0f;
        float TransitionY = 0f;
        float TransitionZ = 0f;
        /// <summary>
        /// Taken from sizeDelta, which matches the visible size only on an axis whose anchors
        /// coincide.
        /// </summary>
        float TransitionWidth = 0f;
        float TransitionHeight = 0f;

        Vector3 TransitionRotation;
        /// <summary>
        /// The y component is stored as one minus Unity's pivot.y, the same flip ResetTo applies to
        /// CustomVerticalPivot.
        /// </summary>
        Vector2 TransitionPivot;


        /// <summary>
        /// Margins are insets. Left is offsetMin.x, bottom is offsetMin.y, and right and top are
        /// offsetMax negated, so an offsetMax.x of -10 gives a right margin of 10.
        /// </summary>
        float TransitionMarginsLeft = 0f;
        float TransitionMarginsTop = 0f;
        float TransitionMarginsRight = 0f;
        float TransitionMarginsBottom = 0f;




        protected override List<UITransformationState> GetListWithMyStates()
        {
            return MyStates;
        }
        public override string GetComponentMenuName()
        {
            return "Transform";
        }
        /// <summary>
        /// Writes a full layout into the active state with SetValue. Parameters are value copies,
        /// so normalising the anchors below changes only the local copies, never a RectTransform.
        /// </summary>
        public void ResetTo(
            Vector3 scale,
            Vector3 rotation,
            Vector2 pivot,
            Vector2 size,
        Vector2 anchorMin,
        Vector2 anchorMax,
        Vector3 anchorPosition,
        Vector2 offsetMin,
        Vector2 offsetMax
            )
        {

            UITransformationState myState = this.GetActiveState();

            UIHorizontaAlignmentId horizontalAlign = UIHorizontaAlignmentId.Left;
            UIVerticalAlignmentId verticalAlign = UIVerticalAlignmentId.Top;

            // Exact float matches pick the alignment: anchors (0,0) mean Left, (.5,.5) Middle,
            // (1,1) Right and (0,1) Stretch. Anything else, such as (0.25,0.75), falls back to
            // Left.
            if (anchorMin.x == 0 && anchorMax.x == 0)
            {
                horizontalAlign = UIHorizontaAlignmentId.Left;
            }
            else if (anchorMin.x == .5f && anchorMax.x == .5f)
            {
                horizontalAlign = UIHorizontaAlignmentId.Middle;
            }
            else if (anchorMin.x == 1f && anchorMax.x == 1f)
            {
                horizontalAlign = UIHorizontaAlignmentId.Right;
            }
            else if (anchorMin.x == 0f && anchorMax.x == 1f)
            {
                horizontalAlign = UIHorizontaAlignmentId.Stretch;
            }
            else
            {
                horizontalAlign = UIHorizontaAlignmentId.Left;
                // Forcing both anchors to 0 makes min equal max, so the X/Width branch further
                // down treats the fallback as a fixed-width element.
                anchorMin.x = 0;
                anchorMax.x = 0;
            }


            // Unity anchor y runs bottom to top, so (1,1) is Top and (0,0) is Bottom. An unmatched
            // pair falls back to Top with both anchors set to 1.
            if (anchorMin.y == 1 && anchorMax.y == 1)
            {
                verticalAlign = UIVerticalAlignmentId.Top;
            }
            else if (anchorMin.y == .5f && anchorMax.y == .5f)
            {
                verticalAlign = UIVerticalAlignmentId.Middle;
            }
            else if (anchorMin.y == 0f && anchorMax.y == 0f)
            {
                verticalAlign = UIVerticalAlignmentId.Bottom;
            }
            else if (anchorMin.y == 0f && anchorMax.y == 1f)
            {
                verticalAlign = UIVerticalAlignmentId.Stretch;
            }
            else
            {
                verticalAlign = UIVerticalAlignmentId.Top;
                anchorMin.y = 1;
                anchorMax.y = 1;
            }








            myState.HorizontaAlignment.SetValue(horizontalAlign);
            myState.VerticalAlignment.SetValue(verticalAlign);
            myState.Scale.SetValue(scale);
            myState.Rotation.SetValue(rotation);


            UIHorizontaPivotAlignmentId horizontalPivot = UIHorizontaPivotAlignmentId.Custom;
            // Only exact 0, .5 and 1 get a named pivot. Any other value, such as 0.3, becomes
            // Custom and keeps its raw number in CustomHorizontalPivot.
            if (pivot.x == 0)
            {
                horizontalPivot = UIHorizontaPivotAlignmentId.Left;
            }
            else if (pivot.x == .5f)
            {
                horizontalPivot = UIHorizontaPivotAlignmentId.Middle;
            }
            else if (pivot.x == 1)
            {
                horizontalPivot = UIHorizontaPivotAlignmentId.Right;
            }
            myState.HorizontaPivot.SetValue(horizontalPivot);
            if (horizontalPivot == UIHorizontaPivotAlignmentId.Custom)
            {
                myState.CustomHorizontalPivot.SetValue(pivot.x);
            }




            UIVerticalPivotAlignmentId verticalPivot = UIVerticalPivotAlignmentId.Custom;
            if (pivot.y == 0)
            {
                verticalPivot = UIVerticalPivotAlignmentId.Bottom;
            }
            else if (pivot.y == .5f)
            {
                verticalPivot = UIVerticalPivotAlignmentId.Middle;
            }
            else if (pivot.y == 1)
            {
                verticalPivot = UIVerticalPivotAlignmentId.Top;
            }
            myState.VerticalPivot.SetValue(verticalPivot);
            if (verticalPivot == UIVerticalPivotAlignmentId.Custom)
            {
                // The custom vertical pivot is stored from the top, so a Unity pivot.y of 0.25 is
                // saved as 0.75.
                myState.CustomVerticalPivot.SetValue(1-pivot.y);
            }


            // On a stretched axis (anchors differ) the position is zeroed and the extent comes
            // from the offset margins, leaving Width untouched. Otherwise the anchored position
            // and size are kept and the margins are left alone.
            if (anchorMin.x != anchorMax.x)
            {
                myState.X.SetValue(0);
                myState.MarginLeft.SetValue(offsetMin.x);
                myState.MarginRight.SetValue(-(offsetMax.x));
            }
            else
            {
                myState.X.SetValue(anchorPosition.x);
                myState.Width.SetValue(size.x);
            }
            if (anchorMin.y != anchorMax.y)
            {
                myState.Y.SetValue(0);

                myState.MarginBottom.SetValue(offsetMin.y);
                myState.MarginTop.SetValue(-(offsetMax.y));
            }
            else
            {
                // Negated because the state's Y grows downward: an anchoredPosition.y of 20 is
                // stored as -20.
                myState.Y.SetValue(-anchorPosition.y);
                myState.Height.SetValue(size.y);
            }
        }


        /// <summary>
        /// Syncs the active state with the live RectTransform. Each property with no data binding
        /// is read from the rect with SetValueOnly. Each bound property is instead written to the
        /// rect through the state's ApplyModified method, so the binding wins.
        /// </summary>
        public void SetRectTransformToActiveState()
        {
            var rectTransform = this.GetComponent<RectTransform>();
            UITransformationState activeState = this.GetActiveState();


            UIHorizontaAlignmentId horizontalAlign = UIHorizontaAlignmentId.Left;
            UIVerticalAlignmentId verticalAlign = UIVerticalAlignmentId.Top;

            // Uses the same anchor classification as ResetTo, but reads the live component.
            if (rectTransform.anchorMin.x == 0 && rectTransform.anchorMax.x == 0)
            {
                horizontalAlign = UIHorizontaAlignmentId.Left;
            }
            else if (rectTransform.anchorMin.x == .5f && rectTransform.anchorMax.x == .5f)
            {
                horizontalAlign = UIHorizontaAlignmentId.Middle;
            }
            else if (rectTransform.anchorMin.x == 1f && rectTransform.anchorMax.x == 1f)
            {
                horizontalAlign = UIHorizontaAlignmentId.Right;
            }
            else if (rectTransform.anchorMin.x == 0f && rectTransform.anchorMax.x == 1f)
            {
                horizontalAlign = UIHorizontaAlignmentId.Stretch;
            }
            else
            {
                horizontalAlign = UIHorizontaAlignmentId.Left;                
                // Unlike ResetTo, this writes to the real RectTransform. Anchors x of (0.2,0.8)
                // become (0,0), which moves or resizes the element on screen.
                rectTransform.anchorMin = new Vector2(0f, rectTransform.anchorMin.y);
                rectTransform.anchorMax = new Vector2(0f, rectTransform.anchorMax.y);
            }


            if (rectTransform.anchorMin.y == 1 && rectTransform.anchorMax.y == 1)
            {
                verticalAlign = UIVerticalAlignmentId.Top;
            }
            else if (rectTransform.anchorMin.y == .5f && rectTransform.anchorMax.y == .5f)
            {
                verticalAlign = UIVerticalAlignmentId.Middle;
            }
            else if (rectTransform.anchorMin.y == 0f && rectTransform.anchorMax.y == 0f)
            {
                verticalAlign = UIVerticalAlignmentId.Bottom;
            }
            else if (rectTransform.anchorMin.y == 0f && rectTransform.anchorMax.y == 1f)
            {
                verticalAlign = UIVerticalAlignmentId.Stretch;
            }
            else
            {
                verticalAlign = UIVerticalAlignmentId.Top;
                // The vertical fallback also snaps the real anchors, here to 1 (top), keeping the
                // x values just set.
                rectTransform.anchorMin = new Vector2(rectTransform.anchorMin.x, 1f);
                rectTransform.anchorMax = new Vector2(rectTransform.anchorMax.x, 1f);
            }



            // Unbound alignment just records the anchors found above. A bound alignment is
            // reapplied using the state's current margins.
            if (activeState.HorizontaAlignment.Binding == UIDataBindId.None)
            {
                activeState.HorizontaAlignment.SetValueOnly(horizontalAlign);
            }
            else
            {
                activeState.ApplyModifiedHorizontalAlignment((UIHorizontaAlignmentId)activeState.HorizontaAlignment.Value, activeState.MarginLeft.Value, activeState.MarginRight.Value);
            }


            if (activeState.VerticalAlignment.Binding == UIDataBindId.None)
            {
                activeState.VerticalAlignment.SetValueOnly(verticalAlign);
            }
            else
            {
                activeState.ApplyModifiedVerticalAlignment((UIVerticalAlignmentId)activeState.VerticalAlignment.Value, activeState.MarginTop.Value, activeState.MarginBottom.Value);
            }


            if (activeState.Scale.Binding == UIDataBindId.None)
            {
                // Scale and rotation follow the same rule. Rotation is read back as Euler angles
                // from the rect's local rotation.
                activeState.Scale.SetValueOnly(rectTransform.localScale);
            }
            else
            {
                activeState.ApplyModifiedScale(activeState.Scale.Value);
            }


            if (activeState.Rotation.Binding == UIDataBindId.None)
            {
                activeState.Rotation.SetValueOnly(rectTransform.localRotation.eulerAngles);
            }
            else
            {
                activeState.ApplyModifiedRotation(activeState.Rotation.Value);
            }

            
            if (activeState.HorizontaPivot.Binding == UIDataBindId.None)
            {
                // A pivot already set to Custom stays Custom and only its number is refreshed, so
                // a rect pivot of exactly 0.5 is not turned into Middle here.
                if ((UIHorizontaPivotAlignmentId)activeState.HorizontaPivot.Value == UIHorizontaPivotAlignmentId.Custom)
                {
                    activeState.CustomHorizontalPivot.SetValueOnly(rectTransform.pivot.x);
                }
                else
                {
                    // The three exact values 0, .5 and 1 map to Left, Middle and Right as in
                    // ResetTo. Any other value becomes Custom and its raw number is stored as
                    // well.
                    UIHorizontaPivotAlignmentId horizontalPivot = UIHorizontaPivotAlignmentId.Custom;
                    if (rectTransform.pivot.x == 0)
                    {
                        horizontalPivot = UIHorizontaPivotAlignmentId.Left;
                    }
                    else if (rectTransform.pivot.x == .5f)
                    {
                        horizontalPivot = UIHorizontaPivotAlignmentId.Middle;
                    }
                    else if (rectTransform.pivot.x == 1)
                    {
                        horizontalPivot = UIHorizontaPivotAlignmentId.Right;
                    }
                    activeState.HorizontaPivot.SetValueOnly(horizontalPivot);
                    if (horizontalPivot == UIHorizontaPivotAlignmentId.Custom)
                    {
                        activeState.CustomHorizontalPivot.SetValueOnly(rectTransform.pivot.x);
                    }
                }
            }


            if (activeState.VerticalPivot.Binding == UIDataBindId.None)
            {
                if ((UIVerticalPivotAlignmentId)activeState.VerticalPivot.Value == UIVerticalPivotAlignmentId.Custom)
                {
                    // The same one-minus flip as ResetTo, so the stored value is measured from the
                    // top.
                    activeState.CustomVerticalPivot.SetValueOnly(1 - rectTransform.pivot.y);
                }
                else
                {
                    UIVerticalPivotAlignmentId verticalPivot = UIVerticalPivotAlignmentId.Custom;
                    if (rectTransform.pivot.y == 0)
                    {
                        verticalPivot = UIVerticalPivotAlignmentId.Bottom;
                    }
                    else if (rectTransform.pivot.y == .5f)
                    {
                        verticalPivot = UIVerticalPivotAlignmentId.Middle;
                    }
                    else if (rectTransform.pivot.y == 1)
                    {
                        verticalPivot = UIVerticalPivotAlignmentId.Top;
                    }
                    activeState.VerticalPivot.SetValueOnly(verticalPivot);
                    if (verticalPivot == UIVerticalPivotAlignmentId.Custom)
                    {
                        activeState.CustomVerticalPivot.SetValueOnly(1 - rectTransform.pivot.y);
                    }
                }                
            }


            // Width is copied from sizeDelta only on a fixed axis, because on a stretched axis
            // sizeDelta is not the element's width. The stretched case is handled after X.
            if ((activeState.Width.Binding == UIDataBindId.None) && (activeState.IsWidthStretched == false))
            {
                activeState.Width.SetValueOnly(rectTransform.sizeDelta.x);
            }

            if (activeState.X.Binding == UIDataBindId.None)
            {

                // On a stretched axis the margins carry the layout, so X is zeroed and the margins
                // come from the offsets with the same signs as ResetTo.
                if (activeState.IsWidthStretched)
                {
                    activeState.X.SetValueOnly(0);
                    activeState.MarginLeft.SetValueOnly(rectTransform.offsetMin.x);
                    activeState.MarginRight.SetValueOnly(-(rectTransform.offsetMax.x));
                }
                else
                {
                    activeState.X.SetValueOnly(rectTransform.anchoredPosition.x);
                }
            }
            else
            {
                // A bound X is pushed to the rect, together with the alignment and margins that
                // position it.
                activeState.ApplyModifiedX(activeState.X.Value, (UIHorizontaAlignmentId)activeState.HorizontaAlignment.Value, activeState.MarginLeft.Value, activeState.MarginRight.Value);
            }
            
            

            // The same fixed-axis rule as for width, using sizeDelta.y.
            if ((activeState.Height.Binding == UIDataBindId.None) && (activeState.IsHeightStretched == false))
            {
                activeState.Height.SetValueOnly(rectTransform.sizeDelta.y);
            }

            if (activeState.Y.Binding == UIDataBindId.None)
            {
                if (activeState.IsHeightStretched)
                {
                    activeState.Y.SetValueOnly(0);
                    activeState.MarginBottom.SetValueOnly(rectTransform.offsetMin.y);
                    activeState.MarginTop.SetValueOnly(-(rectTransform.offsetMax.y));
                }
                else
                {
                    // Negated to match the state's downward Y.
                    activeState.Y.SetValueOnly(-rectTransform.anchoredPosition.y);
                }
            }
            else
            {
                // A bound Y is pushed to the rect with the vertical alignment and top and bottom
                // margins.
                activeState.ApplyModifiedY(activeState.Y.Value, (UIVerticalAlignmentId)activeState.VerticalAlignment.Value, activeState.MarginTop.Value, activeState.MarginBottom.Value);
            }

            if (activeState.Width.Binding == UIDataBindId.None)
            {
                // For an unbound stretched width the state records the parent's sizeDelta.x.
                // Nothing is recorded when there is no parent or it lacks a RectTransform.
                if (activeState.IsWidthStretched)
                {

                    if (this.transform.parent != null)
                    {
                        if (this.transform.parent.GetComponent<RectTransform>() != null)
                        {
                            activeState.Width.SetValueOnly(this.transform.parent.GetComponent<RectTransform>().sizeDelta.x);
                        }
                    }
                }
            }
            else
            {
                // A bound width is applied only on a fixed axis; a bound stretched width is
                // neither read nor applied.
                if (activeState.IsWidthStretched == false)
                {
                    activeState.ApplyModifiedWidth(activeState.Width.Value);
                }
            }

            if (activeState.Height.Binding == UIDataBindId.None)
            {
                // For an unbound stretched height the state records the parent's sizeDelta.y,
                // under the same parent checks as width.
                if (activeState.IsHeightStretched)
                {

                    if (this.transform.parent != null)
                    {
                        if (this.transform.parent.GetComponent<RectTransform>() != null)
                        {
                            activeState.Height.SetValueOnly(this.transform.parent.GetComponent<RectTransform>().sizeDelta.y);
                        }
                    }
                }
            }
            else
            {
                // A bound height is applied only on a fixed axis, mirroring width.
                if (activeState.IsHeightStretched == false)
                {
                    activeState.ApplyModifiedHeight(activeState.Height.Value);
                }
            }
        }

        private void Update()
        {
        }
        protected override void OnReset()
        {
            // On reset, the state is rebuilt from whatever the RectTransform currently holds.
            SetRectTransformToActiveState();
        }
        private void OnDestroy()
        {
        }




        public override void OnBeforeTransitionStarts()
        {
            // Reads the live rect rather than the previous state, so an interrupted transition
            // restarts from where the element actually is.
            RectTransform myRect = this.GetComponent<RectTransform>();


            TransitionScale = myRect.localScale;
            TransitionRotation = myRect.localRotation.eulerAngles;
            TransitionX = myRect.anchoredPosition.x;
            // Y and Z are negated into the state's convention. Width and height are raw sizeDelta
            // and are later only applied on fixed axes.
            TransitionY = -myRect.anchoredPosition.y;
            TransitionZ = -myRect.anchoredPosition3D.z;
            // The pivot's y is flipped to measure from the top, matching CustomVerticalPivot.
            TransitionPivot = new Vector2(myRect.pivot.x, 1.0f-myRect.pivot.y);
            TransitionWidth = myRect.sizeDelta.x;
            TransitionHeight = myRect.sizeDelta.y;

            // Margins are captured from the offsets on every axis, stretched or not, because
            // OnAfterTransitionStarted and the per-frame tween both need them.
            TransitionMarginsLeft = myRect.offsetMin.x;
            TransitionMarginsTop = -myRect.offsetMax.y;
            TransitionMarginsRight = -myRect.offsetMax.x;
            TransitionMarginsBottom = myRect.offsetMin.y;
        }

        public override void OnAfterTransitionStarted()
        {
            // We need to setup all variables so that nothing "pops" when we 
            // start the transition but we need to retain the sizing settings
            // incase we are stretching the control.

            UITransformation uit = this.GetComponent<UITransformation>();
            // DisallowMultipleComponent means this lookup finds this same component, whose active
            // state is by now the target state.
            UITransformationState settings = uit.GetActiveState();


            UIHorizontaAlignmentId myHorizontalAlignment = (UIHorizontaAlignmentId)settings.HorizontaAlignment.Value;
            UIVerticalAlignmentId myVerticalAlignment = (UIVerticalAlignmentId)settings.VerticalAlignment.Value;

            // Anchors switch to the target alignment at once, but with the starting margins, so a
            // stretched element keeps its visible edges; the margins are then tweened toward their
            // targets.
            settings.ApplyModifiedHorizontalAlignment(myHorizontalAlignment, TransitionMarginsLeft, TransitionMarginsRight);
            settings.ApplyModifiedVerticalAlignment(myVerticalAlignment, TransitionMarginsTop, TransitionMarginsBottom);
        }

        public override void UpdateStateTransition(float timeStarted, float timeLength, UITransitionTypeId transitionType)
        {
            UITransformation uit = this.GetComponent<UITransformation>();
            // Called repeatedly while a transition runs. It takes every target from the active
            // state and replaces each one that differs from its snapshot with a UITweening value
            // based on start, target, transition type, start time and length.
            UITransformationState settings = uit.GetActiveState();

            // Setup
            float newX = settings.X.Value;
            float newY = settings.Y.Value;
            float newZ = settings.Z.Value;
            Vector3 newRotation = settings.Rotation.Value;
            Vector3 newScale = settings.Scale.Value;
            // The target pivot comes from the state's own calculation, which accounts for named
            // and custom pivots.
            Vector2 pivot = settings.CalculateFinalPivotValue();

            UIHorizontaAlignmentId horizontalAlignment = (UIHorizontaAlignmentId)settings.HorizontaAlignment.Value;
            UIVerticalAlignmentId verticalAlignment = (UIVerticalAlignmentId)settings.VerticalAlignment.Value;

            float newWidth = settings.Width.Value;
            float newHeight = settings.Height.Value;
            float newMarginLeft = settings.MarginLeft.Value;
            float newMarginTop = settings.MarginTop.Value;
            float newMarginRight = settings.MarginRight.Value;
            float newMarginBottom = settings.MarginBottom.Value;









            // X
            if (TransitionX != newX)
            {
                // When the snapshot already equals the target, the target is used directly and no
                // tween is computed.
                newX = UITweening.GetValue(TransitionX, newX, transitionType, timeStarted, timeLength);

            }
            // Y
            if (TransitionY != newY)
            {
                newY = UITweening.GetValue(TransitionY, newY, transitionType, timeStarted, timeLength);
            }
            // Z
            if (TransitionZ != newZ)
            {
                newZ = UITweening.GetValue(TransitionZ, newZ, transitionType, timeStarted, timeLength);
            }
            // Rotation
            if (TransitionRotation != newRotation)
            {
                newRotation = UITweening.GetValue(TransitionRotation, newRotation, transitionType, timeStarted, timeLength);
            }
            // Scale
            if (TransitionScale != newScale)
            {
                newScale = UITweening.GetValue(TransitionScale, newScale, transitionType, timeStarted, timeLength);
            }
            // Pivot
            if (TransitionPivot != pivot)
            {
                // The pivot is tweened as a whole Vector2, both components together.
                pivot = UITweening.GetValue(TransitionPivot, pivot, transitionType, timeStarted, timeLength);                
            }

            // Width
            if (TransitionWidth != newWidth)
            {
                newWidth = UITweening.GetValue(TransitionWidth, newWidth, transitionType, timeStarted, timeLength);
            }
            // Height
            if (TransitionHeight != newHeight)
            {
                newHeight = UITweening.GetValue(TransitionHeight, newHeight, transitionType, timeStarted, timeLength);
            }

            // MarginsLeft
            if (TransitionMarginsLeft != newMarginLeft)
            {
                // The four margins are tweened separately, so each stretched edge moves on its
                // own.
                newMarginLeft = UITweening.GetValue(TransitionMarginsLeft, newMarginLeft, transitionType, timeStarted, timeLength);
            }
            // MarginsTop
            if (TransitionMarginsTop != newMarginTop)
            {
                newMarginTop = UITweening.GetValue(TransitionMarginsTop, newMarginTop, transitionType, timeStarted, timeLength);
            }
            // MarginsRight
            if (TransitionMarginsRight != newMarginRight)
            {
                newMarginRight = UITweening.GetValue(TransitionMarginsRight, newMarginRight, transitionType, timeStarted, timeLength);
            }
            // MarginsBottom
            if (TransitionMarginsBottom != newMarginBottom)
            {
                newMarginBottom = UITweening.GetValue(TransitionMarginsBottom, newMarginBottom, transitionType, timeStarted, timeLength);
            }




            // Apply the new values.


            settings.ApplyModifiedX(newX, horizontalAlignment, newMarginLeft, newMarginRight);
            // X and Y are applied every call with the tweened margins, which is how stretched axes
            // animate.
            settings.ApplyModifiedY(newY, verticalAlignment, newMarginTop, newMarginBottom);
            settings.ApplyModifiedZ(newZ);

            // Width and height are written only when unbound and on a fixed axis. Stretched axes
            // get their size from the margins instead, and bound sizes are left to their bindings.
            if ((settings.Width.Binding == UIDataBindId.None) && (settings.IsWidthStretched == false))
            {
                settings.ApplyModifiedWidth(newWidth);
            }

            if ((settings.Height.Binding == UIDataBindId.None) && (settings.IsHeightStretched == false))
            {
                settings.ApplyModifiedHeight(newHeight);
            }
            
            // Rotation, scale and pivot are applied unconditionally on every call, with no binding
            // check.
            settings.ApplyModifiedRotation(newRotation);
            settings.ApplyModifiedScale(newScale);
            settings.ApplyModifiedPivot(pivot);


        }
    }
}
