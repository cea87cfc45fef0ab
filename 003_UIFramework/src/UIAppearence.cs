/*
 * UIAppearence is a state owner whose only state variable is visibility, which is applied by
 * turning its GameObject on or off. It also carries a layer alpha, which state owners on this
 * object and below it fold into their own colour. During a transition, visibility is applied at
 * the start only when it shows the control, and otherwise once the elapsed time reaches the
 * transition length.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UIFramework
{
    [Serializable]
    public class UIAppearenceState : UIBaseState
    {
        [SerializeField] protected UIStateEnumeration _Visibility;

        public UIStateEnumeration Visibility
        {
            get
            {
                // The variable is created on first read with Visible as its default, so a state
                // without a serialized variable still shows the control.
                if (_Visibility == null)
                {
                    _Visibility = CreateVariable<UIStateEnumeration>();
                    _Visibility.SetDefaultEnum(typeof(UIVisibility), UIVisibility.Visible);
                }
                return _Visibility;
            }
        }

        public bool IsVisible { get { return (UIVisibility)Visibility.Value == UIVisibility.Visible; } }

        public override List<UIStateVariableBase> GetAllMyVariables()
        {
            if (_allMyVariables == null)
            {
                // Built once and cached; Visibility is its only entry.
                _allMyVariables = new List<UIStateVariableBase> { Visibility };
            }
            return _allMyVariables;
        }

        public override void BindIncomingStateToSelf(UIBaseState state)
        {
            ((UIAppearenceState)state).Visibility.Bind(Visibility, StateOwner);
        }

        public override void SubscribeEvents()
        {
            // Assignment replaces any earlier handler, so a change to Visibility runs only
            // ApplyState.
            Visibility.OnValueModified = ApplyState;
        }

        public override void ApplyState()
        {
            StateOwner.gameObject.SetActive(IsVisible);
        }
    }

    /// <summary>
    /// Shows or hides a control by state, and fades it and everything below it by its layer alpha
    /// </summary>
    [AddComponentMenu("")]
    [DisallowMultipleComponent]
    public class UIAppearence : UIStateOwner<UIAppearenceState>
    {
        [SerializeField]
        List<UIAppearenceState> MyStates = new List<UIAppearenceState>();

        [SerializeField]
        float _LayerAlpha = 1f;

        public float LayerAlpha
        {
            get
            {
                return _LayerAlpha;
            }
            set
            {
                _LayerAlpha = value;
                // GetComponentsInChildren includes this object and inactive children, so hidden
                // controls also pick up the new alpha before they reappear.
                foreach (UIBaseStateOwner owner in GetComponentsInChildren<UIBaseStateOwner>(true))
                {
                    owner.OnApplyLayerAlphaToSelf();
                }
            }
        }

        protected override List<UIAppearenceState> GetListWithMyStates()
        {
            return MyStates;
        }

        public override string GetComponentMenuName()
        {
            return "Appearence";
        }

        protected override void OnReset()
        {
        }

        public override void OnBeforeTransitionStarts()
        {
        }

        // A control that is to show appears as the transition starts; one that is to hide goes when it ends.
        public override void OnAfterTransitionStarted()
        {
            if (GetActiveState().IsVisible)
            {
                GetActiveState().ApplyState();
            }
        }

        public override void UpdateStateTransition(float timeStarted, float timeLength, UITransitionTypeId transitionType)
        {
            // This also runs on every update after the length has passed, but setting the same
            // active flag again changes nothing.
            if (Time.time - timeStarted >= timeLength)
            {
                GetActiveState().ApplyState();
            }
        }
    }
}
