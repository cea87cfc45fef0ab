using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UIFramework
{
    /// <summary>
    /// Gradient settings. Changing any of them does not touch the graphic's colors here; it only
    /// asks the Graphic to rebuild its mesh.
    /// </summary>
    [Serializable]
    public class UIGradientEffectState : UIBaseState
    {
        /// <summary>
        /// If the gradient is enabled
        /// </summary>
        [SerializeField] protected UIStateBool _EffectEnabled;
        /// <summary>
        /// The direction we feed the gradient to
        /// </summary>
        [SerializeField] protected UIStateEnumeration _Direction;
        /// <summary>
        /// The first color used for the gradient
        /// </summary>
        [SerializeField] protected UIStateColor _ColorA;
        /// <summary>
        /// The second color used for the gradient
        /// </summary>
        [SerializeField] protected UIStateColor _ColorB;
        
        public UIStateBool GradientEnabled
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
        public UIStateEnumeration GradientDirection
        {
            get
            {
                if (_Direction == null)
                {
                    _Direction = CreateVariable<UIStateEnumeration>();
                    // Vertical by default.
                    _Direction.SetDefaultEnum(typeof(UIGradientDirection), UIGradientDirection.Vertical);
                }
                return _Direction;
            }
        }
        public UIStateColor GradientColorA
        {
            get
            {
                if (_ColorA == null)
                {
                    _ColorA = CreateVariable<UIStateColor>();
                    // By default the gradient runs from opaque white to white at half alpha (1, 1,
                    // 1, 0.5).
                    _ColorA.ChangeDefaultValue(Color.white);
                }
                return _ColorA;
            }
        }
        public UIStateColor GradientColorB
        {
            get
            {
                if (_ColorB == null)
                {
                    _ColorB = CreateVariable<UIStateColor>();
                    _ColorB.ChangeDefaultValue(new Color(1, 1, 1, 0.5f));
                }
                return _ColorB;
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
                _allMyVariables.Add(GradientEnabled);
                _allMyVariables.Add(GradientColorA);
                _allMyVariables.Add(GradientColorB);
                // Direction is created last when nothing has read it before, so its id follows the
                // three above.
                _allMyVariables.Add(GradientDirection);
            }
            return _allMyVariables;
        }

        /// <summary>
        /// Applies all of the variables in this state to the UIObject
        /// </summary>
        public override void ApplyState()
        {
            // Calls the handler directly, so it works even before SubscribeEvents has run.
            OnModifiedGradient();
        }

        /// <summary>
        /// Binds the provided state's variables to the specified state's variables
        /// </summary>
        /// <param name="newState"></param>
        public override void BindIncomingStateToSelf(UIBaseState newState)
        {
            // The incoming state must be a UIGradientEffectState, or this cast throws.
            UIGradientEffectState incomingState = (UIGradientEffectState)newState;
            incomingState.GradientEnabled.Bind(this.GradientEnabled, StateOwner);
            incomingState.GradientColorA.Bind(this.GradientColorA, StateOwner);
            incomingState.GradientColorB.Bind(this.GradientColorB, StateOwner);
            incomingState.GradientDirection.Bind(this.GradientDirection, StateOwner);
        }

        /// <summary>
        /// Used to subscribe to the variable changed events for any relevant variables
        /// </summary>
        public override void SubscribeEvents()
        {
            // Every variable routes to the same handler, because any change needs the same mesh
            // rebuild.
            GradientEnabled.OnValueModified = OnModifiedGradient;
            GradientColorA.OnValueModified = OnModifiedGradient;
            GradientColorB.OnValueModified = OnModifiedGradient;
            GradientDirection.OnValueModified = OnModifiedGradient;
        }

        public virtual void OnModifiedGradient()
        {
            // StateOwner must be a component. Without a Graphic on the same object, a change has
            // no visible effect.
            if (StateOwner.GetComponent<Graphic>() != null)
            {
                // Marks the mesh for regeneration on the next canvas update, when mesh modifiers
                // run again.
                StateOwner.GetComponent<Graphic>().SetVerticesDirty();
            }
        }
    }
}
