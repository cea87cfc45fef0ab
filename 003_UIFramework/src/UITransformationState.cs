/*
 * Stores the layout of one UI element for one named state as state variables and writes them onto
 * the owner's RectTransform. Each variable is created lazily with a default on first read.
 * SubscribeEvents ties each variable to the handler for its axis, so changing X, Width or a margin
 * redoes the whole horizontal layout. ApplyState writes everything at once, with the pivot first.
 * The designer's top-based Y and vertical pivot, and Z, are turned into Unity's values by negating
 * or flipping them in the Apply methods.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UIFramework
{
    /// <summary>
    /// The layout of a RectTransform in one state. Y and the vertical pivot count from the top, as the designer sees them.
    /// </summary>
    [Serializable]
    public class UITransformationState : UIBaseState
    {
        [SerializeField] protected UIStateEnumeration _HorizontaAlignment;
        [SerializeField] protected UIStateEnumeration _VerticalAlignment;
        [SerializeField] protected UIStateFloat _X;
        [SerializeField] protected UIStateFloat _Y;
        [SerializeField] protected UIStateFloat _Z;
        [SerializeField] protected UIStateFloat _Width;
        [SerializeField] protected UIStateFloat _Height;
        [SerializeField] protected UIStateFloat _MarginLeft;
        [SerializeField] protected UIStateFloat _MarginRight;
        [SerializeField] protected UIStateFloat _MarginTop;
        [SerializeField] protected UIStateFloat _MarginBottom;
        [SerializeField] protected UIStateVector3 _Scale;
        [SerializeField] protected UIStateVector3 _Rotation;
        [SerializeField] protected UIStateEnumeration _HorizontaPivot;
        [SerializeField] protected UIStateEnumeration _VerticalPivot;
        [SerializeField] protected UIStateFloat _CustomHorizontalPivot;
        [SerializeField] protected UIStateFloat _CustomVerticalPivot;

        /// <summary>
        /// The default is applied only when the variable is created, so changing a default here
        /// does not alter variables that already exist.
        /// </summary>
        UIStateEnumeration Enumeration(ref UIStateEnumeration variable, Type type, Enum defaultValue)
        {
            if (variable == null)
            {
                variable = CreateVariable<UIStateEnumeration>();
                variable.SetDefaultEnum(type, defaultValue);
            }
            return variable;
        }

        UIStateFloat Float(ref UIStateFloat variable, float defaultValue)
        {
            if (variable == null)
            {
                variable = CreateVariable<UIStateFloat>();
                variable.ChangeDefaultValue(defaultValue);
            }
            return variable;
        }

        UIStateVector3 Vector(ref UIStateVector3 variable, Vector3 defaultValue)
        {
            if (variable == null)
            {
                variable = CreateVariable<UIStateVector3>();
                variable.ChangeDefaultValue(defaultValue);
            }
            return variable;
        }

        /// <summary>
        /// Defaults are centred alignment and pivot, position 0, a size of 100 by 100, no margins,
        /// unit scale, no rotation and a custom pivot of 0.5.
        /// </summary>
        public UIStateEnumeration HorizontaAlignment { get { return Enumeration(ref _HorizontaAlignment, typeof(UIHorizontaAlignmentId), UIHorizontaAlignmentId.Middle); } }
        public UIStateEnumeration VerticalAlignment { get { return Enumeration(ref _VerticalAlignment, typeof(UIVerticalAlignmentId), UIVerticalAlignmentId.Middle); } }
        public UIStateFloat X { get { return Float(ref _X, 0f); } }
        public UIStateFloat Y { get { return Float(ref _Y, 0f); } }
        public UIStateFloat Z { get { return Float(ref _Z, 0f); } }
        public UIStateFloat Width { get { return Float(ref _Width, 100f); } }
        public UIStateFloat Height { get { return Float(ref _Height, 100f); } }
        public UIStateFloat MarginLeft { get { return Float(ref _MarginLeft, 0f); } }
        public UIStateFloat MarginRight { get { return Float(ref _MarginRight, 0f); } }
        public UIStateFloat MarginTop { get { return Float(ref _MarginTop, 0f); } }
        public UIStateFloat MarginBottom { get { return Float(ref _MarginBottom, 0f); } }
        public UIStateVector3 Scale { get { return Vector(ref _Scale, Vector3.one); } }
        public UIStateVector3 Rotation { get { return Vector(ref _Rotation, Vector3.zero); } }
        public UIStateEnumeration HorizontaPivot { get { return Enumeration(ref _HorizontaPivot, typeof(UIHorizontaPivotAlignmentId), UIHorizontaPivotAlignmentId.Middle); } }
        public UIStateEnumeration VerticalPivot { get { return Enumeration(ref _VerticalPivot, typeof(UIVerticalPivotAlignmentId), UIVerticalPivotAlignmentId.Middle); } }
        public UIStateFloat CustomHorizontalPivot { get { return Float(ref _CustomHorizontalPivot, 0.5f); } }
        public UIStateFloat CustomVerticalPivot { get { return Float(ref _CustomVerticalPivot, 0.5f); } }

        /// <summary>
        /// True only for Stretch; in that case the width comes from the anchors and margins, and
        /// Width is not written.
        /// </summary>
        public bool IsWidthStretched { get { return (UIHorizontaAlignmentId)HorizontaAlignment.Value == UIHorizontaAlignmentId.Stretch; } }
        public bool IsHeightStretched { get { return (UIVerticalAlignmentId)VerticalAlignment.Value == UIVerticalAlignmentId.Stretch; } }

        /// <summary>
        /// Looked up on every access, so the owner must carry a RectTransform.
        /// </summary>
        RectTransform Rect { get { return StateOwner.GetComponent<RectTransform>(); } }

        public override List<UIStateVariableBase> GetAllMyVariables()
        {
            if (_allMyVariables == null)
            {
                // The order of this list is a contract: BindIncomingStateToSelf pairs variables by
                // index, so a new variable must go in the same place for every state.
                _allMyVariables = new List<UIStateVariableBase>
                {
                    HorizontaAlignment, VerticalAlignment, X, Y, Z, Width, Height, MarginLeft, MarginRight, MarginTop, MarginBottom,
                    Scale, Rotation, HorizontaPivot, VerticalPivot, CustomHorizontalPivot, CustomVerticalPivot,
                };
            }
            return _allMyVariables;
        }

        public override void BindIncomingStateToSelf(UIBaseState state)
        {
            List<UIStateVariableBase> mine = GetAllMyVariables();
            List<UIStateVariableBase> incoming = ((UITransformationState)state).GetAllMyVariables();
            for (int i = 0; i < mine.Count; i++)
            {
                // The loop runs over this state's count and indexes the incoming list the same
                // way, so both must come from UITransformationState and have the same length.
                incoming[i].Bind(mine[i], StateOwner);
            }
        }

        public override void SubscribeEvents()
        {
            // Each handler reapplies its whole axis, because alignment, size, position and margins
            // all write the same anchors and offsets.
            HorizontaAlignment.OnValueModified = OnModifiedHorizontal;
            X.OnValueModified = OnModifiedHorizontal;
            Width.OnValueModified = OnModifiedHorizontal;
            MarginLeft.OnValueModified = OnModifiedHorizontal;
            MarginRight.OnValueModified = OnModifiedHorizontal;
            VerticalAlignment.OnValueModified = OnModifiedVertical;
            Y.OnValueModified = OnModifiedVertical;
            Height.OnValueModified = OnModifiedVertical;
            MarginTop.OnValueModified = OnModifiedVertical;
            MarginBottom.OnValueModified = OnModifiedVertical;
            Z.OnValueModified = OnModifiedZ;
            Scale.OnValueModified = OnModifiedScale;
            Rotation.OnValueModified = OnModifiedRotation;
            HorizontaPivot.OnValueModified = OnModifiedPivot;
            VerticalPivot.OnValueModified = OnModifiedPivot;
            CustomHorizontalPivot.OnValueModified = OnModifiedPivot;
            CustomVerticalPivot.OnValueModified = OnModifiedPivot;
        }

        public override void ApplyState()
        {
            // The pivot goes first because Unity turns offsetMin and offsetMax into size and
            // position through the current pivot; setting the pivot after the stretch margins
            // would shift the element off its margins.
            OnModifiedPivot();
            OnModifiedHorizontal();
            OnModifiedVertical();
            OnModifiedZ();
            OnModifiedScale();
            OnModifiedRotation();
        }

        protected virtual void OnModifiedHorizontal()
        {
            UIHorizontaAlignmentId alignment = (UIHorizontaAlignmentId)HorizontaAlignment.Value;
            // Anchors are set before the width and position, since both are measured against them.
            ApplyModifiedHorizontalAlignment(alignment, MarginLeft.Value, MarginRight.Value);
            if (!IsWidthStretched)
            {
                ApplyModifiedWidth(Width.Value);
            }
            // Example: Left alignment with a Left pivot and an X of 20 puts the element's left
            // edge 20 units inside the parent's left edge.
            ApplyModifiedX(X.Value, alignment, MarginLeft.Value, MarginRight.Value);
        }

        protected virtual void OnModifiedVertical()
        {
            UIVerticalAlignmentId alignment = (UIVerticalAlignmentId)VerticalAlignment.Value;
            ApplyModifiedVerticalAlignment(alignment, MarginTop.Value, MarginBottom.Value);
            if (!IsHeightStretched)
            {
                ApplyModifiedHeight(Height.Value);
            }
            ApplyModifiedY(Y.Value, alignment, MarginTop.Value, MarginBottom.Value);
        }

        protected virtual void OnModifiedZ()
        {
            ApplyModifiedZ(Z.Value);
        }

        protected virtual void OnModifiedScale()
        {
            ApplyModifiedScale(Scale.Value);
        }

        protected virtual void OnModifiedRotation()
        {
            ApplyModifiedRotation(Rotation.Value);
        }

        protected virtual void OnModifiedPivot()
        {
            ApplyModifiedPivot(CalculateFinalPivotValue());
        }

        /// <summary>
        /// The pivot as x from the left and y from the top
        /// </summary>
        public Vector2 CalculateFinalPivotValue()
        {
            float x;
            switch ((UIHorizontaPivotAlignmentId)HorizontaPivot.Value)
            {
                case UIHorizontaPivotAlignmentId.Left: x = 0f; break;
                case UIHorizontaPivotAlignmentId.Middle: x = 0.5f; break;
                case UIHorizontaPivotAlignmentId.Right: x = 1f; break;
                // Any value other than the three named ones uses the custom pivot, read as a
                // fraction of the width from the left.
                default: x = CustomHorizontalPivot.Value; break;
            }
            float y;
            switch ((UIVerticalPivotAlignmentId)VerticalPivot.Value)
            {
                case UIVerticalPivotAlignmentId.Top: y = 0f; break;
                case UIVerticalPivotAlignmentId.Middle: y = 0.5f; break;
                case UIVerticalPivotAlignmentId.Bottom: y = 1f; break;
                // Here 0 is the top, the opposite of Unity's pivot, until ApplyModifiedPivot flips
                // it.
                default: y = CustomVerticalPivot.Value; break;
            }
            return new Vector2(x, y);
        }

        public void ApplyModifiedHorizontalAlignment(UIHorizontaAlignmentId alignment, float marginLeft, float marginRight)
        {
            RectTransform rect = Rect;
            switch (alignment)
            {
                // Both anchors sit at one point, so the element keeps its own width and X is
                // measured from that point.
                case UIHorizontaAlignmentId.Left: SetAnchorsX(rect, 0f, 0f); break;
                case UIHorizontaAlignmentId.Middle: SetAnchorsX(rect, 0.5f, 0.5f); break;
                case UIHorizontaAlignmentId.Right: SetAnchorsX(rect, 1f, 1f); break;
                case UIHorizontaAlignmentId.Stretch:
                    // Stretch spreads the anchors over the full parent width; offsetMin.x is the
                    // gap from the left edge, and offsetMax.x, negated, is the gap from the right.
                    // Example: a parent 400 wide with margins of 10 and 30 gives a width of 360.
                    SetAnchorsX(rect, 0f, 1f);
                    rect.offsetMin = new Vector2(marginLeft, rect.offsetMin.y);
                    rect.offsetMax = new Vector2(-marginRight, rect.offsetMax.y);
                    break;
            }
        }

        public void ApplyModifiedVerticalAlignment(UIVerticalAlignmentId alignment, float marginTop, float marginBottom)
        {
            RectTransform rect = Rect;
            switch (alignment)
            {
                // Unity's anchor y runs from 0 at the bottom to 1 at the top, so Top here is 1.
                case UIVerticalAlignmentId.Top: SetAnchorsY(rect, 1f, 1f); break;
                case UIVerticalAlignmentId.Middle: SetAnchorsY(rect, 0.5f, 0.5f); break;
                case UIVerticalAlignmentId.Bottom: SetAnchorsY(rect, 0f, 0f); break;
                case UIVerticalAlignmentId.Stretch:
                    SetAnchorsY(rect, 0f, 1f);
                    rect.offsetMin = new Vector2(rect.offsetMin.x, marginBottom);
                    // Example: a parent 500 high with a top margin of 10 and a bottom margin of 20
                    // leaves a height of 470.
                    rect.offsetMax = new Vector2(rect.offsetMax.x, -marginTop);
                    break;
            }
        }

        static void SetAnchorsX(RectTransform rect, float min, float max)
        {
            // Only the x components change, so horizontal and vertical alignment can be set
            // independently.
            rect.anchorMin = new Vector2(min, rect.anchorMin.y);
            rect.anchorMax = new Vector2(max, rect.anchorMax.y);
        }

        static void SetAnchorsY(RectTransform rect, float min, float max)
        {
            rect.anchorMin = new Vector2(rect.anchorMin.x, min);
            rect.anchorMax = new Vector2(rect.anchorMax.x, max);
        }

        public void ApplyModifiedX(float x, UIHorizontaAlignmentId alignment, float marginLeft, float marginRight)
        {
            RectTransform rect = Rect;
            if (alignment == UIHorizontaAlignmentId.Stretch)
            {
                // In stretch, X is ignored and the margins fix the position; they are written here
                // too, so calling this method alone still applies them.
                rect.offsetMin = new Vector2(marginLeft, rect.offsetMin.y);
                rect.offsetMax = new Vector2(-marginRight, rect.offsetMax.y);
            }
            else
            {
                // Only x changes, leaving the vertical position set by OnModifiedVertical in
                // place.
                rect.anchoredPosition = new Vector2(x, rect.anchoredPosition.y);
            }
        }

        public void ApplyModifiedY(float y, UIVerticalAlignmentId alignment, float marginTop, float marginBottom)
        {
            RectTransform rect = Rect;
            if (alignment == UIVerticalAlignmentId.Stretch)
            {
                rect.offsetMin = new Vector2(rect.offsetMin.x, marginBottom);
                rect.offsetMax = new Vector2(rect.offsetMax.x, -marginTop);
            }
            else
            {
                // Negated because the designer's Y counts down from the top. Example: Top
                // alignment, a Top pivot and a Y of 30 give -30, putting the top edge 30 units
                // below the parent's top.
                rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, -y);
            }
        }

        public void ApplyModifiedZ(float z)
        {
            Vector3 position = Rect.anchoredPosition3D;
            // Z is stored with the opposite sign of anchoredPosition3D.z, and x and y are kept as
            // they are.
            Rect.anchoredPosition3D = new Vector3(position.x, position.y, -z);
        }

        public void ApplyModifiedWidth(float width)
        {
            // OnModifiedHorizontal skips this for a stretched width, where sizeDelta.x results
            // from the margins and writing Width would overwrite it.
            Rect.sizeDelta = new Vector2(width, Rect.sizeDelta.y);
        }

        public void ApplyModifiedHeight(float height)
        {
            Rect.sizeDelta = new Vector2(Rect.sizeDelta.x, height);
        }

        public void ApplyModifiedRotation(Vector3 rotation)
        {
            // Euler angles in degrees, applied by Unity in z, x, y order, relative to the parent.
            Rect.localRotation = Quaternion.Euler(rotation);
        }

        public void ApplyModifiedScale(Vector3 scale)
        {
            // Local scale does not change the rect's size, so margins and width stay in unscaled
            // units.
            Rect.localScale = scale;
        }

        /// <summary>
        /// Takes the pivot as x from the left and y from the top
        /// </summary>
        public void ApplyModifiedPivot(Vector2 pivot)
        {
            // Example: a Top pivot, y of 0, becomes Unity's 1, and a custom 0.25 from the top
            // becomes 0.75.
            Rect.pivot = new Vector2(pivot.x, 1f - pivot.y);
        }
    }
}
