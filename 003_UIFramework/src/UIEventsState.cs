using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace UIFramework
{
    /// <summary>
    /// Hit-test settings for the owning UI object, held as three state variables.
    /// </summary>
    [Serializable]
    public class UIEventsState : UIBaseState
    {
        /// <summary>
        /// The state of the raycast target for the Ui object
        /// </summary>
        [SerializeField] protected UIStateEnumeration _HitTest;
        /// <summary>
        /// Use the alpha value of the bounds for hit test
        /// </summary>
        [SerializeField] protected UIStateBool _HitAlphaTest;
        /// <summary>
        /// The minimum alpha value for hit test
        /// </summary>
        [SerializeField] protected UIStateFloat _HitMinimumAlpha;

        [SerializeField]
        List<UIEventTriggerControlDeselected> serialize_UIEventTriggerControlDeselected = new List<UIEventTriggerControlDeselected>();

        public UIStateEnumeration HitTest
        {
            get
            {
                // Created on first read and then kept. The id is taken here, so whichever property
                // is read first gets the lower id.
                if (_HitTest == null)
                {
                    _HitTest = CreateVariable<UIStateEnumeration>();
                    // Hit testing is on by default.
                    _HitTest.SetDefaultEnum(typeof(UIHitTestType), UIHitTestType.Yes);
                }
                return _HitTest;
            }
        }
        public UIStateBool HitAlphaTest
        {
            get
            {
                if (_HitAlphaTest == null)
                {
                    _HitAlphaTest = CreateVariable<UIStateBool>();
                }
                return _HitAlphaTest;
            }
        }
        public UIStateFloat HitMinimumAlpha
        {
            get
            {
                if (_HitMinimumAlpha == null)
                {
                    _HitMinimumAlpha = CreateVariable<UIStateFloat>();
                    // A pixel needs alpha 0.2 or more by default to count as a hit.
                    _HitMinimumAlpha.ChangeDefaultValue(0.2f);
                }
                return _HitMinimumAlpha;
            }
        }
                
        /// <summary>
        /// Gets all of the state variables in this state
        /// </summary>
        /// <returns></returns>
        public override List<UIStateVariableBase> GetAllMyVariables()
        {
            if (_allMyVariables == null)
            {
                _allMyVariables = new List<UIStateVariableBase>();
                // Reading each property here guarantees all three variables exist once the list is
                // built.
                _allMyVariables.Add(HitTest);
                _allMyVariables.Add(HitMinimumAlpha);
                _allMyVariables.Add(HitAlphaTest);
            }
            return _allMyVariables;
        }

        /// <summary>
        /// Binds the provided state's variables to the specified state's variables
        /// </summary>
        /// <param name="state"></param>
        public override void BindIncomingStateToSelf(UIBaseState state)
        {
            // The incoming state must be a UIEventsState, or this cast throws
            // InvalidCastException.
            UIEventsState incomingState = (UIEventsState)state;
            // The incoming state's variables are bound to this state's variables, under this
            // state's owner.
            incomingState.HitTest.Bind(this.HitTest, StateOwner);
            incomingState.HitAlphaTest.Bind(this.HitAlphaTest, StateOwner);
            incomingState.HitMinimumAlpha.Bind(this.HitMinimumAlpha, StateOwner);
        }

        /// <summary>
        /// Applies all of the variables in this state to the UIObject
        /// </summary>
        public override void ApplyState()
        {
            // Invokes the delegates directly, so SubscribeEvents must have run first. After
            // UnsubscribeEvents they are null and this throws.
            HitTest.OnValueModified();
            HitAlphaTest.OnValueModified();
            HitMinimumAlpha.OnValueModified();
        }

        /// <summary>
        /// Used to subscribe to the variable changed events for any relevant variables
        /// </summary>
        public override void SubscribeEvents()
        {
            // All three variables share one handler.
            HitTest.OnValueModified = OnModifiedHitTest;
            HitAlphaTest.OnValueModified = OnModifiedHitTest;
            HitMinimumAlpha.OnValueModified = OnModifiedHitTest;
        }

        void OnModifiedHitTest()
        {
        }
    }
}
