using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UIFramework
{
    /// <summary>
    /// Material effect settings. Changing the effect or the custom material swaps the graphic's
    /// material. Changing the grayscale amount only updates a shader value on the current material.
    /// </summary>
    [Serializable]
    public class UIMaterialEffectState : UIBaseState
    {
        /// <summary>
        /// The material of the image applied on custom mode
        /// </summary>
        [SerializeField] protected UIStateObject _CustomMaterial;
        /// <summary>
        /// if and what effect to apply
        /// </summary>
        [SerializeField] protected UIStateEnumeration _ActiveEffectId;
        /// <summary>
        /// Use for grayscale effect the value set
        /// </summary>
        [SerializeField] protected UIStateFloat _GrayscaleAmount;



        public UIStateObject CustomMaterial
        {
            get
            {
                if (_CustomMaterial == null)
                {
                    _CustomMaterial = CreateVariable<UIStateObject>();
                }
                return _CustomMaterial;
            }
        }
        public UIStateEnumeration ActiveEffectId
        {
            get
            {
                if (_ActiveEffectId == null)
                {
                    _ActiveEffectId = CreateVariable<UIStateEnumeration>();
                    _ActiveEffectId.SetDefaultEnum(typeof(UIMaterialEffectId), UIMaterialEffectId.None);
                }
                return _ActiveEffectId;
            }
        }
        public UIStateFloat GrayscaleAmount
        {
            get
            {
                if (_GrayscaleAmount == null)
                {
                    _GrayscaleAmount = CreateVariable<UIStateFloat>();
                    // No grayscale effect by default.
                    _GrayscaleAmount.ChangeDefaultValue(0);
                }
                return _GrayscaleAmount;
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
                _allMyVariables.Add(CustomMaterial);
                _allMyVariables.Add(ActiveEffectId);
                _allMyVariables.Add(GrayscaleAmount);
            }
            return _allMyVariables;
        }

        /// <summary>
        /// Applies all of the variables in this state to the UIObject
        /// </summary>
        public override void ApplyState()
        {
            OnModifiedMaterial();
        }

        /// <summary>
        /// Binds the provided state's variables to the specified state's variables
        /// </summary>
        /// <param name="newState"></param>
        public override void BindIncomingStateToSelf(UIBaseState newState)
        {
            UIMaterialEffectState incomingState = (UIMaterialEffectState)newState;
            incomingState.CustomMaterial.Bind(this.CustomMaterial, StateOwner);
            incomingState.ActiveEffectId.Bind(this.ActiveEffectId, StateOwner);
            incomingState.GrayscaleAmount.Bind(this.GrayscaleAmount, StateOwner);
        }

        /// <summary>
        /// Used to subscribe to the variable changed events for any relevant variables
        /// </summary>
        public override void SubscribeEvents()
        {
            CustomMaterial.OnValueModified = OnModifiedMaterial;
            ActiveEffectId.OnValueModified = OnModifiedMaterial;
            // Grayscale amount has its own handler so a change does not reload or copy the
            // material.
            GrayscaleAmount.OnValueModified = OnModifiedGrayscaleEffect;
        }

        /// <summary>
        /// Used to modify the state of the ui object when
        /// the Grayscale value is changed
        /// </summary>
        protected virtual void OnModifiedGrayscaleEffect()
        {
            // The amount is ignored unless the active effect is Grayscale.
            if ((UIMaterialEffectId)ActiveEffectId.Value == UIMaterialEffectId.Grayscale)
            {
                ApplyModifiedGrayscale(GrayscaleAmount.Value);
            }
        }

        /// <summary>
        /// Modified the ui object material to set a new Grayscale amount
        /// </summary>
        /// <param name="newGrayscale"></param>
        public void ApplyModifiedGrayscale(float newGrayscale)
        {
            Material previousMaterial = GetMaterialFromGraphic();

            // Null when the owner has no Text, Image or RawImage, or when no material can be read
            // from it.
            if (previousMaterial == null)
            {
                Debug.Log("The material should have been set before");
                return;
            }
            
            // For Grayscale this writes to the per-graphic copy made in OnModifiedMaterial, so
            // other graphics keep their own amount.
            previousMaterial.SetFloat("_EffectAmount", newGrayscale);
        }

        /// <summary>
        /// Used to modify the state of the ui object when
        /// the material is changed
        /// </summary>
        protected virtual void OnModifiedMaterial()
        {
            Material newMaterial = null;
            // Any effect id other than these three leaves the material null.
            switch ((UIMaterialEffectId)ActiveEffectId.Value)
            {
                case UIMaterialEffectId.None: newMaterial = null;break;
                case UIMaterialEffectId.Custom: newMaterial = CustomMaterial.Value as Material;break;
                case UIMaterialEffectId.Grayscale: 
                    // Resources.Load returns null if the asset is not found. In that case the
                    // graphic gets a null material.
                    newMaterial = Resources.Load<Material>("UIFrameworkEffects/GrayscaleMaterial");
                    if (newMaterial != null)
                    {
                        // each graphic takes its own copy, so that its amount is its own and the asset stays as it is
                        newMaterial = new Material(newMaterial);
                    }
                    break;
            }
            
            // Only the first component found, in the order Text, Image, RawImage, receives the
            // material. If none is present, nothing is assigned.
            if (StateOwner.GetComponent<Text>() != null)
            {
                StateOwner.GetComponent<Text>().material = newMaterial;
            }
            else if (StateOwner.GetComponent<Image>() != null)
            {
                StateOwner.GetComponent<Image>().material = newMaterial;
            }
            else if (StateOwner.GetComponent<RawImage>() != null)
            {
                StateOwner.GetComponent<RawImage>().material = newMaterial;
            }
            // Runs after the new material is assigned, so the current amount lands on the fresh
            // copy rather than the asset's starting value.
            OnModifiedGrayscaleEffect();
        }

        /// <summary>
        /// Checks components in the same order as OnModifiedMaterial, so it reads the material that
        /// method assigned. Null when none of the three is present.
        /// </summary>
        public Material GetMaterialFromGraphic()
        {
            if (StateOwner.GetComponent<Text>() != null)
            {
                return StateOwner.GetComponent<Text>().material;
            }
            else if (StateOwner.GetComponent<Image>() != null)
            {
                return StateOwner.GetComponent<Image>().material;
            }
            else if (StateOwner.GetComponent<RawImage>() != null)
            {
                return StateOwner.GetComponent<RawImage>().material;
            }

            return null;
        }
    }
}
