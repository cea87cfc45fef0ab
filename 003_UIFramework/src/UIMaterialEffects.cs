/*
 * Tweens material-based effects between states, handling only grayscale. Before a transition it
 * records the effect amount the material currently holds. Each update then blends from that amount
 * toward the active state's GrayscaleAmount and applies the result through the state. It also
 * notes the texture currently shown by a sibling UIImage, falling back to a plain white texture.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UIFramework {
    [DisallowMultipleComponent]
    public class UIMaterialEffects : UIStateOwner<UIMaterialEffectState> {

        [SerializeField]
        private List<UIMaterialEffectState> MyStates = new List<UIMaterialEffectState>();
        /// <summary>
        /// Texture of the sibling UIImage's active sprite, else its active Texture2D, else
        /// Texture2D.whiteTexture; reassigned at every transition start.
        /// </summary>
        private Texture2D ImageToTransitionFrom;
        /// <summary>
        /// Start value for the grayscale tween, read from the material's _EffectAmount property.
        /// </summary>
        private float CurrentGrayscale;
        private float ImageTransitionFrom;

        protected override List<UIMaterialEffectState> GetListWithMyStates() {
            return MyStates;
        }

        public override string GetComponentMenuName() {
            return "Material";
        }

        protected override void OnReset() {
        }

        public override void OnBeforeTransitionStarts() {
            var state = GetActiveState();
            var effectId = (UIMaterialEffectId)state.ActiveEffectId.Value;

            Sprite activeSprite = null;

            Texture2D activeTexture = null;

            if (GetComponent<UIImage>() != null) {
                activeSprite = GetComponent<UIImage>().GetActiveState().Sprite.Value as Sprite;
            }
            if (GetComponent<UIImage>() != null) {
                activeTexture = GetComponent<UIImage>().GetActiveState().Texture.Value as Texture2D;
            }

            ImageToTransitionFrom = Texture2D.whiteTexture;
            if (activeSprite != null) {
                ImageToTransitionFrom = activeSprite.texture;
            } else if (activeTexture != null) {
                ImageToTransitionFrom = activeTexture;
            }

            var material = state.GetMaterialFromGraphic();

            // Effect ids other than Grayscale record no start value.
            switch (effectId) {
                case UIMaterialEffectId.Grayscale:
                    CurrentGrayscale = material.GetFloat("_EffectAmount");
                    break;
            }
        }

        public override void OnAfterTransitionStarted() {
        }

        public override void UpdateStateTransition(float timeStarted, float timeLength, UITransitionTypeId transitionType) {
            var activeState = GetActiveState();
            var effectId = (UIMaterialEffectId)activeState.ActiveEffectId.Value;

            switch (effectId) {
                case UIMaterialEffectId.Grayscale: {
                    var grayscale = activeState.GrayscaleAmount.Value;
                    // When target and start are equal, no tween runs and the target is applied
                    // directly.
                    if (grayscale != CurrentGrayscale) {
                        grayscale = UITweening.GetValue(CurrentGrayscale, grayscale, transitionType, timeStarted, timeLength);
                    }
                    activeState.ApplyModifiedGrayscale(grayscale);
                    break;
                }
            }
        }
    }
}
