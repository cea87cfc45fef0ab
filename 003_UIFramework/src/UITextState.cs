/*
 * Keeps the editable settings of a Unity UI Text as a group of state variables and copies their
 * values onto the Text component of StateOwner. Each property creates its variable on first read
 * and gives it a default. SubscribeEvents attaches one handler per variable, and each handler
 * writes one setting to the Text component. ApplyState then fires every handler once.
 * BindIncomingStateToSelf links another UITextState's variables to the ones here, and
 * GetAllMyVariables builds and caches the full variable list the first time it is called.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UIFramework
{
    /// <summary>
    /// The getters below treat a null serialized field as not yet created. Reading a property is
    /// what builds the variable, so code should go through the properties rather than the fields.
    /// </summary>
    [Serializable]
    public class UITextState : UIBaseState
    {
        //-------------------------------------------------------------------------
        [SerializeField]
        protected UIStateInt _FontSize = null;
        [SerializeField]
        protected UIStateEnumeration _FontStyle;
        [SerializeField]
        protected UIStateEnumeration _HorizontalOverflow;
        [SerializeField]
        protected UIStateEnumeration _VerticalOverflow;
        [SerializeField]
        protected UIStateFloat _LineSpacing;
        [SerializeField]
        protected UIStateBool _SupportRichText;
        [SerializeField]
        protected UIStateString _Text;
        [SerializeField]
        protected UIStateObject _Font;
        [SerializeField]
        protected UIStateEnumeration _TextHorizontalAlignment;
        [SerializeField]
        protected UIStateEnumeration _TextVerticalAlignment;
        [SerializeField]
        protected UIStateColor _Color;
        [SerializeField]
        protected UIStateFloat _ColorAlpha;
        //-------------------------------------------------------------------------
        public UIStateInt FontSize
        {
            get
            {
                if (_FontSize == null)
                {
                    _FontSize = CreateVariable<UIStateInt>();
                    // Starting font size is 18, which OnModifiedFontSize passes straight to
                    // Text.fontSize.
                    _FontSize.ChangeDefaultValue(18);
                }
                return _FontSize;
            }
        }
        //-------------------------------------------------------------------------
        public UIStateEnumeration FontStyle
        {
            get
            {
                if (_FontStyle == null)
                {
                    _FontStyle = CreateVariable<UIStateEnumeration>();
                    // The stored value is later cast to UnityEngine.FontStyle, so the numeric
                    // values of UIFontStyle must line up with Unity's enum.
                    _FontStyle.SetDefaultEnum(typeof(UIFontStyle), UIFontStyle.Normal);
                }
                return _FontStyle;
            }
        }
        //-------------------------------------------------------------------------
        public UIStateEnumeration HorizontalOverflow
        {
            get
            {
                if (_HorizontalOverflow == null)
                {
                    _HorizontalOverflow = CreateVariable<UIStateEnumeration>();
                    // OnModifiedHorizontalOverflow casts this value to HorizontalWrapMode, so
                    // UIHorizontalWrap members must keep the same numeric values as Unity's.
                    _HorizontalOverflow.SetDefaultEnum(typeof(UIHorizontalWrap), UIHorizontalWrap.Wrap);
                }
                return _HorizontalOverflow;
            }
        }
        //-------------------------------------------------------------------------
        public UIStateEnumeration VerticalOverflow
        {
            get
            {
                if (_VerticalOverflow == null)
                {
                    _VerticalOverflow = CreateVariable<UIStateEnumeration>();
                    // Cast to VerticalWrapMode in OnModifiedVerticalOverflow, so UIVerticalWrap
                    // has to keep Unity's numbering.
                    _VerticalOverflow.SetDefaultEnum(typeof(UIVerticalWrap), UIVerticalWrap.Truncate);
                }
                return _VerticalOverflow;
            }
        }
        //-------------------------------------------------------------------------
        public UIStateFloat LineSpacing
        {
            get
            {
                if (_LineSpacing == null)
                {
                    _LineSpacing = CreateVariable<UIStateFloat>();
                    _LineSpacing.ChangeDefaultValue(1.0f);
                }
                return _LineSpacing;
            }
        }
        //-------------------------------------------------------------------------
        public UIStateBool SupportRichText
        {
            get
            {
                if (_SupportRichText == null)
                {
                    // No default is set here, so rich text starts at whatever default UIStateBool
                    // gives itself.
                    _SupportRichText = CreateVariable<UIStateBool>();
                }
                return _SupportRichText;
            }
        }
        //-------------------------------------------------------------------------
        public UIStateString Text
        {
            get
            {
                if (_Text == null)
                {
                    _Text = CreateVariable<UIStateString>();
                    _Text.ChangeDefaultValue("New Text");
                }
                return _Text;
            }
        }
        //-------------------------------------------------------------------------
        public UIStateObject Font
        {
            get
            {
                if (_Font == null)
                {
                    _Font = CreateVariable<UIStateObject>();
                    // Uses Unity's built-in Arial font as the default. The value is kept as a
                    // plain object and cast back to UnityEngine.Font in OnModifiedFont.
                    _Font.ChangeDefaultValue(Resources.GetBuiltinResource(typeof(UnityEngine.Font), "Arial.ttf"));
                }
                return _Font;
            }
        }
        //-------------------------------------------------------------------------
        public UIStateEnumeration TextHorizontalAlignment
        {
            get
            {
                if (_TextHorizontalAlignment == null)
                {
                    _TextHorizontalAlignment = CreateVariable<UIStateEnumeration>();
                    // The horizontal and vertical alignments are stored apart, but
                    // UIHelpers.GetTextAlignment merges the two into the single Text.alignment
                    // value.
                    _TextHorizontalAlignment.SetDefaultEnum(typeof(UITextHorizontalAlignmentId), UITextHorizontalAlignmentId.Middle);
                }
                return _TextHorizontalAlignment;
            }
        }
        //-------------------------------------------------------------------------
        public UIStateEnumeration TextVerticalAlignment
        {
            get
            {
                if (_TextVerticalAlignment == null)
                {
                    _TextVerticalAlignment = CreateVariable<UIStateEnumeration>();
                    _TextVerticalAlignment.SetDefaultEnum(typeof(UITextVerticalAlignmentId), UITextVerticalAlignmentId.Top);
                }
                return _TextVerticalAlignment;
            }
        }
        //-------------------------------------------------------------------------
        public UIStateColor Color
        {
            get
            {
                if (_Color == null)
                {
                    _Color = CreateVariable<UIStateColor>();
                    // Opaque white by default. Its alpha is thrown away in OnModifiedColor,
                    // because ColorAlpha takes its place.
                    _Color.ChangeDefaultValue(new UnityEngine.Color(1.0f, 1.0f, 1.0f, 1.0f));
                }
                return _Color;
            }
        }
        //-------------------------------------------------------------------------
        public UIStateFloat ColorAlpha
        {
            get
            {
                if (_ColorAlpha == null)
                {
                    _ColorAlpha = CreateVariable<UIStateFloat>();
                    // Full opacity by default. It is scaled by the inherited layer alpha before it
                    // reaches the component.
                    _ColorAlpha.ChangeDefaultValue(1.0f);
                }
                return _ColorAlpha;
            }
        }
        //-------------------------------------------------------------------------
        public override void ApplyState()
        {
            // Calls each handler assigned in SubscribeEvents directly, so SubscribeEvents has to
            // run first. ColorAlpha has no call of its own, but Color's handler reads ColorAlpha,
            // so alpha is applied as well.
            TextVerticalAlignment.OnValueModified();
            TextHorizontalAlignment.OnValueModified();
            Font.OnValueModified();
            Text.OnValueModified();
            SupportRichText.OnValueModified();
            LineSpacing.OnValueModified();
            VerticalOverflow.OnValueModified();
            HorizontalOverflow.OnValueModified();
            FontStyle.OnValueModified();
            FontSize.OnValueModified();
            Color.OnValueModified();

        }//ApplyState
        //-------------------------------------------------------------------------
        public override List<UIStateVariableBase> GetAllMyVariables()
        {
            // Built once and cached. Because the list is filled through the getters, building it
            // also creates any variable not yet made. Its order follows BindIncomingStateToSelf.
            if (_allMyVariables == null)
            {
                _allMyVariables = new List<UIStateVariableBase>
                {
                    TextVerticalAlignment, TextHorizontalAlignment, Font, Text,
                    SupportRichText, LineSpacing, VerticalOverflow, HorizontalOverflow, FontStyle, FontSize, Color, ColorAlpha,
                };
            }
            return _allMyVariables;

        }//GetAllMyVariables
        //-------------------------------------------------------------------------
        public override void BindIncomingStateToSelf(UIBaseState state)
        {
            // A direct cast, so passing any state that is not a UITextState throws
            // InvalidCastException. Every variable of the incoming state is bound to the matching
            // variable here, with StateOwner as the owner.
            UITextState newState = (UITextState)state;
            newState.TextVerticalAlignment.Bind(TextVerticalAlignment, StateOwner);
            newState.TextHorizontalAlignment.Bind(TextHorizontalAlignment, StateOwner);
            newState.Font.Bind(Font, StateOwner);
            newState.Text.Bind(Text, StateOwner);
            newState.SupportRichText.Bind(SupportRichText, StateOwner);
            newState.LineSpacing.Bind(LineSpacing, StateOwner);
            newState.VerticalOverflow.Bind(VerticalOverflow, StateOwner);
            newState.HorizontalOverflow.Bind(HorizontalOverflow, StateOwner);
            newState.FontStyle.Bind(FontStyle, StateOwner);
            newState.FontSize.Bind(FontSize, StateOwner);
            newState.Color.Bind(Color, StateOwner);
            newState.ColorAlpha.Bind(ColorAlpha, StateOwner);


        }//BindIncomingStateToSelf
        //-------------------------------------------------------------------------
        public override void SubscribeEvents()
        {
            // Uses plain assignment, so any handler set earlier is replaced, not added to. Both
            // alignment variables share one handler because Unity keeps a single combined
            // alignment.
            TextVerticalAlignment.OnValueModified = OnModifiedTextAlignment;
            TextHorizontalAlignment.OnValueModified = OnModifiedTextAlignment;
            Font.OnValueModified = OnModifiedFont;
            Text.OnValueModified = OnModifiedText;
            SupportRichText.OnValueModified = OnModifiedRichText;
            LineSpacing.OnValueModified = OnModifiedLineSpacing;
            VerticalOverflow.OnValueModified = OnModifiedVerticalOverflow;
            HorizontalOverflow.OnValueModified = OnModifiedHorizontalOverflow;
            FontStyle.OnValueModified = OnModifiedFontStyle;
            FontSize.OnValueModified = OnModifiedFontSize;
            Color.OnValueModified = OnModifiedColor;
            // Color and ColorAlpha share a handler, so a change to either one rebuilds the full
            // color.
            ColorAlpha.OnValueModified = OnModifiedColor;
        }
        //-------------------------------------------------------------------------
        protected virtual void OnModifiedTextAlignment() 
        {
            // Reads the Text component again on every change. Unlike OnModifiedColor, there is no
            // null check here.
            StateOwner.GetComponent<UnityEngine.UI.Text>().alignment = UIHelpers.GetTextAlignment
                ((UITextHorizontalAlignmentId)TextHorizontalAlignment.Value, (UITextVerticalAlignmentId)TextVerticalAlignment.Value);
        }
        //-------------------------------------------------------------------------
        protected virtual void OnModifiedHorizontalOverflow()
        {
            // Integer value cast straight to Unity's HorizontalWrapMode.
            StateOwner.GetComponent<UnityEngine.UI.Text>().horizontalOverflow = (HorizontalWrapMode)HorizontalOverflow.Value;
        }
        //-------------------------------------------------------------------------
        protected virtual void OnModifiedVerticalOverflow()
        {
            StateOwner.GetComponent<UnityEngine.UI.Text>().verticalOverflow = (VerticalWrapMode)VerticalOverflow.Value;
        }
        //-------------------------------------------------------------------------
        protected virtual void OnModifiedRichText()
        {
            StateOwner.GetComponent<UnityEngine.UI.Text>().supportRichText = SupportRichText.Value;
        }
        //-------------------------------------------------------------------------
        protected virtual void OnModifiedText()
        {
            // If rich text is on, it is switched off while the text is assigned and switched back
            // on afterwards. For example, true becomes false, the text is set, then it is true
            // again. If it was already off, it is left alone.
            bool foundSupport = false;
            if (SupportRichText.Value == true)
            {
                foundSupport = true;
                SupportRichText.Value = false;
            }
            StateOwner.GetComponent<UnityEngine.UI.Text>().text = Text.Value;
            if (foundSupport == true)
            {
                SupportRichText.Value = true;
            }

        }
        //-------------------------------------------------------------------------
        protected virtual void OnModifiedFontSize()
        {
            StateOwner.GetComponent<UnityEngine.UI.Text>().fontSize = FontSize.Value;
        }
        //-------------------------------------------------------------------------
        protected virtual void OnModifiedLineSpacing()
        {
            StateOwner.GetComponent<UnityEngine.UI.Text>().lineSpacing = LineSpacing.Value;
        }
        //-------------------------------------------------------------------------
        protected virtual void OnModifiedFont()
        {
            // Font.Value is an object, and this cast fails if something other than a Font was
            // stored.
            StateOwner.GetComponent<UnityEngine.UI.Text>().font = (UnityEngine.Font)Font.Value;
        }
        //-------------------------------------------------------------------------
        protected virtual void OnModifiedFontStyle()
        {
            // Relies on UIFontStyle sharing UnityEngine.FontStyle's numeric values.
            StateOwner.GetComponent<UnityEngine.UI.Text>().fontStyle = (UnityEngine.FontStyle)FontStyle.Value;
        }
        //-------------------------------------------------------------------------
        public virtual void OnModifiedColor()
        {
            // The same rich-text toggle as OnModifiedText wraps the color assignment, and rich
            // text is restored only if it was on at the start.
            bool foundSupport = false;
            if (SupportRichText.Value == true)
            {
                foundSupport = true;
                SupportRichText.Value = false;
            }

            // Begins at 1.0 and is passed by reference, so GetAggregatedLayerAlpha can scale it
            // using StateOwner's transform.
            float alphaLayerMulti = 1.0f;
            UIHelpers.GetAggregatedLayerAlpha(ref alphaLayerMulti, StateOwner.transform);
            UnityEngine.Color newColor = Color.Value;
            // ColorAlpha replaces the stored color's alpha, so Color's own alpha never reaches the
            // component.
            newColor.a = ColorAlpha.Value;
            //Modify by alpha
            UnityEngine.Color newColorWithAlpha = new UnityEngine.Color(newColor.r, newColor.g, newColor.b, newColor.a * alphaLayerMulti);
            UnityEngine.UI.Text textVisual = StateOwner.GetComponent<UnityEngine.UI.Text>();
            // Skips writing the color when the owner has no Text component.
            if(textVisual != null)
            {
                textVisual.color = newColorWithAlpha;
            }

            // Rich text is switched back on only if it was on when the method began.
            if (foundSupport == true)
            {
                SupportRichText.Value = true;
            }

        }//OnModifiedColor
        //-------------------------------------------------------------------------
    }//UITextState
    //-------------------------------------------------------------------------
}//UIFramework
