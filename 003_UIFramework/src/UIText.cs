/*
 * Binds a Unity UI Text on the same GameObject to the active UITextState and animates it between
 * states. When a transition begins, OnBeforeTransitionStarts records the color the text currently
 * shows. The state then switches, and OnAfterTransitionStarted writes every non-color setting from
 * the new state at once. UpdateStateTransition then tweens only the color, from the recorded value
 * toward the state's color, on each call. Every color write goes through ApplyModifiedColor, which
 * scales alpha by the layer alpha gathered from the transform hierarchy.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UIFramework
{
    [AddComponentMenu("")]
    public class UIText : UIStateOwner<UITextState>
    {
        /// <summary>
        /// Serialized per-component list of text states, handed to the base class through
        /// GetListWithMyStates.
        /// </summary>
        [SerializeField]
        List<UITextState> MyStates = new List<UITextState>();

        protected override List<UITextState> GetListWithMyStates()
        {
            return MyStates;
        }

        protected override void OnReset()
        {
            UpdateLayerAlpha();
        }
        private void OnEnable()
        {
            UpdateLayerAlpha();
        }

        void UpdateLayerAlpha()
        {
            // With no active state there is nothing to reapply, so reset and enable leave the text
            // as it is.
            var state = GetActiveState();
            if (state != null)
            {
                state.OnModifiedColor();
            }
        }






        /// <summary>
        /// Start color of the current transition, captured before the active state changes so the
        /// tween has a fixed origin.
        /// </summary>
        Color TransitionColor;

        public override void OnBeforeTransitionStarts()
        {
            Text text = this.GetComponent<Text>();
            // This is the color as last written, so it already includes the layer-alpha factor
            // that ApplyModifiedColor applied.
            TransitionColor = text.color;
        }

        public override void OnAfterTransitionStarted()
        {
            // We need to setup all variables so that nothing "pops" when we 
            // start the transition.

            var settings = GetActiveState();

            // The stored values are converted to enum, Font and other Unity types here, and none
            // of them are tweened: alignment, overflow, text, font and sizes switch to the target
            // state in one step.
            this.ApplyModifiedTextAlignment((UITextHorizontalAlignmentId)settings.TextHorizontalAlignment.Value, (UITextVerticalAlignmentId)settings.TextVerticalAlignment.Value);
            this.ApplyModifiedHorizontalOverflow((HorizontalWrapMode)settings.HorizontalOverflow.Value);           
            this.ApplyModifiedVerticalOverflow((VerticalWrapMode)settings.VerticalOverflow.Value);            
            this.ApplyModifiedRichText(settings.SupportRichText.Value);
            this.ApplyModifiedText(settings.Text.Value);
            this.ApplyModifiedFontSize(settings.FontSize.Value);
            this.ApplyModifiedLineSpacing(settings.LineSpacing.Value);
            this.ApplyModifiedFont((Font)settings.Font.Value);
            this.ApplyModifiedFontStyle((FontStyle)settings.FontStyle.Value);
        }

        public override void UpdateStateTransition(float timeStarted, float timeLength, UITransitionTypeId transitionType)
        {
            var settings = GetActiveState();
            var uiText = this.GetComponent<UIText>();
            Color newColorValue = settings.Color.Value;
            // The alpha comes from the separate ColorAlpha setting and overrides whatever alpha
            // Color.Value carries.
            newColorValue.a = settings.ColorAlpha.Value;

            Color currentValueColor = UITweening.GetValue(TransitionColor, newColorValue, transitionType, timeStarted, timeLength);

            // The tweened color still passes through ApplyModifiedColor, so layer alpha keeps
            // being applied while the transition runs.
            uiText.ApplyModifiedColor(currentValueColor);
        }
        

        public override void OnApplyLayerAlphaToSelf()
        {
            // Reapplies the target color without tweening, so a changed ancestor layer alpha takes
            // effect at once.
            var settings = GetActiveState();

            Color newColorValue = settings.Color.Value;
            newColorValue.a = settings.ColorAlpha.Value;

            ApplyModifiedColor(newColorValue); 
        }

        public virtual void ApplyModifiedTextAlignment(UITextHorizontalAlignmentId horizontal, UITextVerticalAlignmentId vertical)
        {
            // The two separate ids are merged by UIHelpers into the single anchor value that
            // Text.alignment expects.
            GetComponent<UnityEngine.UI.Text>().alignment = UIHelpers.GetTextAlignment(horizontal, vertical);
        }

        public virtual void ApplyModifiedHorizontalOverflow(HorizontalWrapMode horizontalFlow)
        {
            GetComponent<UnityEngine.UI.Text>().horizontalOverflow = horizontalFlow;            
        }

        public virtual void ApplyModifiedVerticalOverflow(VerticalWrapMode verticalOverflow)
        {
            GetComponent<UnityEngine.UI.Text>().verticalOverflow = verticalOverflow;
        }

        public virtual void ApplyModifiedRichText(bool supportRich)
        {
            GetComponent<UnityEngine.UI.Text>().supportRichText = supportRich;
        }
        public virtual void ApplyModifiedText(string text)
        {
            GetComponent<UnityEngine.UI.Text>().text = text;
        }
        public virtual void ApplyModifiedFontSize(int fontSize)
        {
            GetComponent<UnityEngine.UI.Text>().fontSize = fontSize;
        }
        public virtual void ApplyModifiedLineSpacing(float lineSpace)
        {
            GetComponent<UnityEngine.UI.Text>().lineSpacing = lineSpace;
        }
        public virtual void ApplyModifiedFont(Font font)
        {
            GetComponent<UnityEngine.UI.Text>().font = font;
        }
        public virtual void ApplyModifiedFontStyle(FontStyle style)
        {
            GetComponent<UnityEngine.UI.Text>().fontStyle = style;            
        }


        public virtual void ApplyModifiedColor(Color valueColor)
        {
            // Starts at 1 and is updated by reference, so the ancestors' alphas end up combined
            // into one factor; for example, a color alpha of 0.8 with an aggregated factor of 0.5
            // gives a text alpha of 0.4.
            float myLayerAlpha = 1.0f;

            UIHelpers.GetAggregatedLayerAlpha(ref myLayerAlpha, this.transform);

            Color colorToSetOnText = new Color(valueColor.r, valueColor.g, valueColor.b, valueColor.a * myLayerAlpha);

            var text = GetComponent<UnityEngine.UI.Text>();
            if (text != null)
            {
                text.color = colorToSetOnText;
            }

            // The renderer alpha is pinned to 1 so that all fading lives in the text color's
            // alpha.
            GetComponent<CanvasRenderer>().SetAlpha(1f);
        }
    }
}
