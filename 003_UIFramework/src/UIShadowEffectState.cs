using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UIFramework
{
    /// <summary>
    /// Shadow settings. Changing any of them only asks the Graphic to rebuild its mesh.
    /// </summary>
    [Serializable]
    public class UIShadowEffectState : UIBaseState
    {
        /// <summary>
        /// If the shadow is enabled.
        /// </summary>
        [SerializeField] protected UIStateBool _EffectEnabled;
        /// <summary>
        /// The shadow color
        /// </summary>
        [SerializeField] protected UIStateColor _ShadowColor;
        /// <summary>
        /// The distance of the shadow
        /// </summary>
        [SerializeField] protected UIStateVector2 _ShadowDistance;
        
        public UIStateBool ShadowEnabled
        {
            get
            {
                if (_EffectEnabled == null)
                {
                    _EffectEnabled = CreateVariable<UIStateBool>();
                }
                return _EffectEnabled;
            }
        }
        public UIStateColor ShadowColor
        {
            get
            {
                if (_ShadowColor == null)
                {
                    _ShadowColor = CreateVariable<UIStateColor>();
                    // Black at 70% alpha by default.
                    _ShadowColor.ChangeDefaultValue(new Color(0,0,0,0.7f));
                }
                return _ShadowColor;
            }
        }
        public UIStateVector2 ShadowDistance
        {
            get
            {
                if (_ShadowDistance == null)
                {
                    _ShadowDistance = CreateVariable<UIStateVector2>();
                    // The default offset is 1.3 units right and 1.8 units down, since UI y points
                    // up.
                    _ShadowDistance.ChangeDefaultValue(new Vector2(1.3f, -1.8f));
                }
                return _ShadowDistance;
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
                _allMyVariables.Add(ShadowEnabled);
                _allMyVariables.Add(ShadowColor);
                _allMyVariables.Add(ShadowDistance);
            }
            return _allMyVariables;
        }

        /// <summary>
        /// Applies all of the variables in this state to the UIObject
        /// </summary>
        public override void ApplyState()
        {
            // Calls the handler directly, so it works even before SubscribeEvents has run.
            OnModifiedShadow();
        }
        
        /// <summary>
        /// Binds the provided state's variables to the specified state's variables
        /// </summary>
        /// <param name="newState"></param>
        public override void BindIncomingStateToSelf(UIBaseState newState)
        {
            // The incoming state must be a UIShadowEffectState, or this cast throws.
            UIShadowEffectState incomingState = (UIShadowEffectState)newState;
            incomingState.ShadowEnabled.Bind(this.ShadowEnabled, StateOwner);
            incomingState.ShadowColor.Bind(this.ShadowColor, StateOwner);
            incomingState.ShadowDistance.Bind(this.ShadowDistance, StateOwner);
        }

        /// <summary>
        /// Used to subscribe to the variable changed events for any relevant variables
        /// </summary>
        public override void SubscribeEvents()
        {
            // All three variables share one handler, because each change needs the same rebuild.
            ShadowEnabled.OnValueModified = OnModifiedShadow;
            ShadowColor.OnValueModified = OnModifiedShadow;
            ShadowDistance.OnValueModified = OnModifiedShadow;
        }

        /// <summary>
        /// Used to modify the state of the ui object when
        /// the Shadow value is changed
        /// </summary>
        public virtual void OnModifiedShadow()
        {
            // Without a Graphic on the owner, changes have no visible effect.
            if (StateOwner.GetComponent<Graphic>() != null)
            {
                // The mesh is regenerated on the next canvas update, so mesh modifiers run again
                // then.
                StateOwner.GetComponent<Graphic>().SetVerticesDirty();
            }
        }
    }
}
