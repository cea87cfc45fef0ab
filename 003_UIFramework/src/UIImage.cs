/*
 * Drives a UI graphic from the active UIImageState. SetImageComponentsBasedOnType keeps either an
 * Image or a RawImage on the GameObject, depending on the brush type. State colours are scaled by
 * the aggregated layer alpha and pushed into that graphic, along with sprites or textures. During
 * a transition, OnBeforeTransitionStarts first records the colour currently shown. Repeated
 * UpdateStateTransition calls then blend from that colour toward the active state's colour and
 * reapply the brush.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace UIFramework {
    [AddComponentMenu("")]
    public class UIImage : UIStateOwner<UIImageState> {
        [SerializeField]
        private List<UIImageState> MyStates = new List<UIImageState>();
        /// <summary>
        /// Start colour for the tween, captured from the graphic or its custom material when a
        /// transition begins.
        /// </summary>
        private Color TransitionColor;

        /// <summary>
        /// Serialized per-object state list that the UIStateOwner base reads and mutates; index 0
        /// is the default state.
        /// </summary>
        protected override List<UIImageState> GetListWithMyStates() {
            return MyStates;
        }

        public override string GetComponentMenuName() {
            return "Image";
        }

        /// <summary>
        /// Runs last in the base Reset, after the states are rebuilt. An Image is added only when
        /// neither graphic kind exists, then the active state's colour is pushed again.
        /// </summary>
        protected override void OnReset() {
            // Redundancy, just to make sure there's an image
            if (GetComponent<Image>() == null && GetComponent<RawImage>() == null) {
                gameObject.AddComponent<Image>();
            }
            UpdateLayerAlpha();
        }

        private void OnEnable() {
            UpdateLayerAlpha();
        }

        /// <summary>
        /// GetActiveState falls back to the default state, so this only does nothing when no state
        /// at all can be found.
        /// </summary>
        private void UpdateLayerAlpha() {
            var state = GetActiveState();

            if (state != null) {
                state.OnModifiedColor();
            }
        }

        /// <summary>
        /// SolidColor and Sprite brushes need an Image and every other brush id needs a RawImage.
        /// The unneeded component is destroyed first because a GameObject can hold only one
        /// Graphic, so adding the other would fail while it remains. Newly added graphics are
        /// hidden in the Inspector.
        /// </summary>
        public void SetImageComponentsBasedOnType(UIBrushId newType) {
            var curImage = GetComponent<Image>();
            var curRawImage = GetComponent<RawImage>();

            if (newType == UIBrushId.SolidColor || newType == UIBrushId.Sprite) {
                if (curRawImage != null) {
                    DestroyImmediate(curRawImage);
                }
                if (curImage == null) {
                    curImage = gameObject.AddComponent<Image>();
                    curImage.hideFlags = HideFlags.HideInInspector;
                }
            } else {
                if (curImage != null) {
                    DestroyImmediate(curImage);
                }
                if (curRawImage == null) {
                    curRawImage = gameObject.AddComponent<RawImage>();
                    curRawImage.hideFlags = HideFlags.HideInInspector;
                }
            }
        }

        /// <summary>
        /// Alpha is multiplied by the layer alpha that UIHelpers.GetAggregatedLayerAlpha computes
        /// from this transform, starting from 1; for example, state alpha 0.8 with an aggregated
        /// 0.5 gives 0.4. Image wins when both graphics exist. A non-default material also receives
        /// the colour, so shaders reading the material colour agree with the vertex colour.
        /// </summary>
        public virtual void ApplyModifiedColor(Color valueColor) {
            float imageAlpha = 1.0f;
            UIHelpers.GetAggregatedLayerAlpha(ref imageAlpha, transform);

            var colorToApply = new Color(valueColor.r, valueColor.g, valueColor.b, valueColor.a * imageAlpha);
            var image = GetComponent<Image>();
            
            if (image != null) {
                image.color = colorToApply;
                if (image.material != null && image.defaultMaterial != image.material) {
                    // assuming this is UIMaterial, it should have a reserved _Color variable
                    image.material.color = colorToApply;
                }
            } else {
                var rawImage = GetComponent<RawImage>();
                if (rawImage != null) {
                    rawImage.color = colorToApply;

                    if (rawImage.material != null && rawImage.defaultMaterial != rawImage.material) {
                        // assuming this is UIMaterial, it should have a reserved _Color variable
                        rawImage.material.color = colorToApply;
                    }
                }
            }
        }

        /// <summary>
        /// Sprite brushes go to Image, with UISpriteType cast straight to Image.Type, so both enums
        /// must share numbering. Texture brushes go to RawImage, and any other brush clears both
        /// sprite and texture. If the expected component is missing, only a warning is logged, so
        /// SetImageComponentsBasedOnType has to have run for the brush type first.
        /// </summary>
        public virtual void ApplyModifiedImage(UIBrushId imageType, Sprite sprite, Texture texture, UISpriteType spriteType) {
            var curImage = GetComponent<Image>();
            var curRawImage = GetComponent<RawImage>();
            
            if (imageType == UIBrushId.Sprite) {
                if (curImage != null) {
                    curImage.sprite = sprite;
                    curImage.type = (Image.Type)spriteType;
                    curImage.fillCenter = true;
                } else {
                    Debug.LogWarning("Attempting to set raw texture on a sprite");
                }
            } else if (imageType == UIBrushId.Texture) {
                if (curRawImage != null) {
                    curRawImage.texture = texture;
                } else {
                    Debug.LogWarning("Attempting to set sprite on a texture");
                }
            } else { // remove old brush, apply blank values
                if (curImage != null) {
                    curImage.sprite = null;
                }
                if (curRawImage != null) {
                    curRawImage.texture = null;
                }
            }
        }

        /// <summary>
        /// Rebuilds the colour from the state with its alpha taken from the separate ColorAlpha
        /// variable, then runs it through ApplyModifiedColor so the current layer alpha is applied
        /// again.
        /// </summary>
        public override void OnApplyLayerAlphaToSelf() {
            var activeState = GetComponent<UIImage>().GetActiveState();

            var c = activeState.Color.Value;
            c.a = activeState.ColorAlpha.Value;
            ApplyModifiedColor(c);
        }

        /// <summary>
        /// ApplyModifiedColor writes the same value to both places, so the custom material's colour
        /// is read when one is set. If neither graphic exists, TransitionColor keeps its previous
        /// value.
        /// </summary>
        public override void OnBeforeTransitionStarts() {
            var image = GetComponent<Image>();
            var rawImage = GetComponent<RawImage>();

            if (image != null) {
                TransitionColor = image.color;
                if (image.material != null && image.defaultMaterial != image.material) {
                    // assuming this is UIMaterial, it should have a reserved _Color variable
                    TransitionColor = image.material.color;
                }
            } else if (rawImage != null) {
                TransitionColor = rawImage.color;
                if (rawImage.material != null && rawImage.defaultMaterial != rawImage.material) {
                    // assuming this is UIMaterial, it should have a reserved _Color variable
                    TransitionColor = rawImage.material.color;
                }
            }
        }

        public override void OnAfterTransitionStarted() {
            
        }

        /// <summary>
        /// Called repeatedly while a transition runs. Only the colour is blended (alpha from
        /// ColorAlpha), while brush type, sprite and texture are applied unblended on every call.
        /// </summary>
        public override void UpdateStateTransition(float timeStarted, float timeLength, UITransitionTypeId transitionType) {

            var activeState = GetComponent<UIImage>().GetActiveState();
            var selfUIImage = GetComponent<UIImage>();

            var stateColor = activeState.Color.Value;
            stateColor.a = activeState.ColorAlpha.Value;
            var imageType = (UIBrushId)activeState.ImageType.Value;
            var imageSpriteType = (UISpriteType)activeState.SpriteType.Value;
            var imageSprite = activeState.Sprite.Value as Sprite;
            var imageTexture = activeState.Texture.Value as Texture;

            var value = UITweening.GetValue(TransitionColor, stateColor, transitionType, timeStarted, timeLength);
            selfUIImage.ApplyModifiedColor(value);
            selfUIImage.ApplyModifiedImage(imageType, imageSprite, imageTexture, imageSpriteType);

        }
    }
}
