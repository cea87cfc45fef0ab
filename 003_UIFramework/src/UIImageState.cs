using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UIFramework
{
    /// <summary>
    /// Image settings. Color and alpha go through OnModifiedColor; type, sprite, texture and sprite
    /// type go through OnModifiedImage.
    /// </summary>
    [Serializable]
    public class UIImageState : UIBaseState
    {
        /// <summary>
        /// The color of the image
        /// </summary>
        [SerializeField] protected UIStateColor _Color;
        /// <summary>
        /// The alpha used when displaying the image
        /// </summary>
        [SerializeField] protected UIStateFloat _ColorAlpha;
        /// <summary>
        /// The type of image displayed
        /// </summary>
        [SerializeField] protected UIStateEnumeration _ImageType;
        /// <summary>
        /// The sprite used to the image
        /// </summary>
        [SerializeField] protected UIStateObject _Sprite;
        /// <summary>
        /// The texture used in the image
        /// </summary>
        [SerializeField] protected UIStateObject _Texture;
        /// <summary>
        /// The way the sprite should be displayed
        /// </summary>
        [SerializeField] protected UIStateEnumeration _SpriteType;
        
        public UIStateColor Color
        {
            get
            {
                if (_Color == null)
                {
                    _Color = CreateVariable<UIStateColor>();
                    _Color.ChangeDefaultValue(UnityEngine.Color.white);
                }
                return _Color;
            }
        }
        public UIStateFloat ColorAlpha
        {
            get
            {
                if (_ColorAlpha == null)
                {
                    _ColorAlpha = CreateVariable<UIStateFloat>();
                    // Fully opaque by default.
                    _ColorAlpha.ChangeDefaultValue(1);
                }
                return _ColorAlpha;
            }
        }
        public UIStateEnumeration ImageType
        {
            get
            {
                if (_ImageType == null)
                {
                    _ImageType = CreateVariable<UIStateEnumeration>();
                    // No brush by default, so nothing is shown until a type is chosen.
                    _ImageType.SetDefaultEnum(typeof(UIBrushId), UIBrushId.None);
                }
                return _ImageType;
            }
        }
        public UIStateObject Sprite
        {
            get
            {
                if (_Sprite == null)
                {
                    _Sprite = CreateVariable<UIStateObject>();
                }
                return _Sprite;
            }
        }
        public UIStateObject Texture
        {
            get
            {
                if (_Texture == null)
                {
                    _Texture = CreateVariable<UIStateObject>();
                }
                return _Texture;
            }
        }
        public UIStateEnumeration SpriteType
        {
            get
            {
                if (_SpriteType == null)
                {
                    _SpriteType = CreateVariable<UIStateEnumeration>();
                    _SpriteType.SetDefaultEnum(typeof(UISpriteType), UISpriteType.Simple);
                }
                return _SpriteType;
            }
        }

        public void ChangeImageType(UIBrushId newId)
        {
            // Setting the same type again returns early, so the components are not rebuilt and the
            // color is not pushed again.
            if ((UIBrushId)ImageType.Value == newId)
            {
                return;
            }
            
            // The owner must carry a UIImage, or this throws NullReferenceException. The
            // components for the new type are set up before the value changes. The color is pushed
            // again afterwards so the new components get the current color.
            StateOwner.GetComponent<UIImage>().SetImageComponentsBasedOnType(newId);
            ImageType.Value = newId;
            OnModifiedColor();
        }
        
        /// <summary>
        /// Sets the image to a simple Texture2D
        /// </summary>
        /// <param name="texture"></param>
        public void SetImage(Texture2D texture)
        {
            // Only one source is kept: the sprite is cleared once the type switches to Texture.
            ChangeImageType(UIBrushId.Texture);
            Sprite.Value = null;
            Texture.Value = texture;
        }
        /// <summary>
        /// Sets the image to a sprite
        /// </summary>
        /// <param name="sprite"></param>
        public void SetSprite(Sprite sprite, Image.Type spriteType)
        {
            // The texture is cleared so only the sprite remains as the source.
            ChangeImageType(UIBrushId.Sprite);
            Sprite.Value = sprite;
            // Stored as an Image.Type but read back as UISpriteType in OnModifiedImage, so the two
            // enums' numeric values must line up.
            SpriteType.Value = spriteType;
            Texture.Value = null;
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
                _allMyVariables.Add(ImageType);
                _allMyVariables.Add(Sprite);
                _allMyVariables.Add(Texture);
                _allMyVariables.Add(SpriteType);
                _allMyVariables.Add(Color);
                _allMyVariables.Add(ColorAlpha);
            }
            return _allMyVariables;
        }

        /// <summary>
        /// Applies all of the variables in this state to the UIObject
        /// </summary>
        public override void ApplyState()
        {
            // Color is applied before the image contents.
            OnModifiedColor();
            OnModifiedImage();
        }

        /// <summary>
        /// Binds the provided state's variables to the specified state's variables
        /// </summary>
        /// <param name="newState"></param>
        public override void BindIncomingStateToSelf(UIBaseState newState)
        {
            UIImageState incomingState = (UIImageState)newState;
            incomingState.ImageType.Bind(this.ImageType, StateOwner);
            incomingState.Sprite.Bind(this.Sprite, StateOwner);
            incomingState.Texture.Bind(this.Texture, StateOwner);
            incomingState.SpriteType.Bind(this.SpriteType, StateOwner);
            incomingState.Color.Bind(this.Color, StateOwner);
            incomingState.ColorAlpha.Bind(this.ColorAlpha, StateOwner);
        }

        /// <summary>
        /// Used to subscribe to the variable changed events for any relevant variables
        /// </summary>
        public override void SubscribeEvents()
        {
            // Color and alpha share one handler; the four image-source variables share the other.
            ColorAlpha.OnValueModified = OnModifiedColor;
            Color.OnValueModified = OnModifiedColor;
            Sprite.OnValueModified = OnModifiedImage;
            Texture.OnValueModified = OnModifiedImage;
            SpriteType.OnValueModified = OnModifiedImage;
            ImageType.OnValueModified = OnModifiedImage;
        }

        /// <summary>
        /// Applies the new color to the image
        /// </summary>
        public virtual void OnModifiedColor()
        {
            // ColorAlpha always replaces the color's own alpha. For example, color (1, 0, 0, 0.3)
            // with ColorAlpha 0.8 gives (1, 0, 0, 0.8).
            Color c = Color.Value;
            c.a = ColorAlpha.Value;
            StateOwner.GetComponent<UIImage>().ApplyModifiedColor(new Color(c.r, c.g, c.b, ColorAlpha.Value));
        }

        /// <summary>
        /// Applies the new image to the image
        /// </summary>
        protected virtual void OnModifiedImage()
        {
            // The as casts turn an object of the wrong type into null instead of throwing.
            StateOwner.GetComponent<UIImage>().ApplyModifiedImage((UIBrushId)ImageType.Value, Sprite.Value as Sprite, Texture.Value as Texture, (UISpriteType)SpriteType.Value);
        }
    }
}
