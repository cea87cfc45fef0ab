/*
 * Connects UI button events to WorkspaceController and shows the angle readout it sends back.
 * Construct must set the controller before any button handler runs, otherwise calls on the null
 * control field throw. The switch handler uses the controller's returned femur flag to change the
 * button sprite. UpdateSlopeText chooses the title and formats the number for the current implant
 * type.
 */
using UnityEngine;
using UnityEngine.UI;

namespace IxroDor.Pka
{
    
    public class WorkspaceView : MonoBehaviour
    {
        [SerializeField]
        private bool _openLearnMode;

        [Header("Tibia Visuals")]
        [SerializeField]
        private RectTransform _tibia;
        [SerializeField]
        private Implant _tibiaImplant;
        [SerializeField]
        private PivotMarker _tibiaMarker;
        [Header("Femur Visuals")]
        [SerializeField]
        private RectTransform _femur;
        [SerializeField]
        private Implant _femurImplant;
        [SerializeField]
        private PivotMarker _femurMarker;
        [Header("UI")]
        [SerializeField]
        private Text _slopeTitle;
        [SerializeField]
        private Text _slopeAngleText;
        [SerializeField]
        private GameObject _buttons;

        [Space]
        [SerializeField]
        private Sprite _switchButtonTibiaActive;
        [SerializeField]
        private Sprite _switchButtonFemurActive;
        
        private WorkspaceController control;

        //Learn Mode
        [SerializeField]
        private LearnModeController _learnModeController;
        [SerializeField]
        private LearnModeView _learnModeView;

        /// <summary>
        /// Called at the end of WorkspaceController.Init.
        /// </summary>
        internal void Construct(WorkspaceController workspaceController)
        {
            control = workspaceController;
        }

        public void RotateLeftButton_OnPress()
        {
            control.RotateImplant(WorkspaceNavigation.Rotation.Left);
        }

        public void RotateRightButton_OnPress()
        {
            control.RotateImplant(WorkspaceNavigation.Rotation.Right);
        }

        public void TranslateUpButton_OnPress()
        {
            control.TranslateImplant(WorkspaceNavigation.Translation.Up);

        }

        public void TranslateDownButton_OnPress()
        {
            control.TranslateImplant(WorkspaceNavigation.Translation.Down);

        }

        public void TranslateLeftButton_OnPress()
        {    
            control.TranslateImplant(WorkspaceNavigation.Translation.Left);
        }

        public void TranslateRightButton_OnPress()
        {
            control.TranslateImplant(WorkspaceNavigation.Translation.Right);
        }

        public void SwitchButton_OnPress(Image button)
        {
            var isFemur = control.SwitchImplants();
            // The flag refers to the implant that is current after the switch.
            button.sprite = isFemur ? _switchButtonFemurActive : _switchButtonTibiaActive;   
        }

        public void UpdateSlopeText(bool femur,float angle)
        {
            //Flexion/Extension, show positive value and sign
            if (femur)
            {
                // Negative femur angles read as Flexion and zero or positive as Extension, with
                // the sign then dropped. For example, -12.34 shows as Flexion and 12.3°.
                _slopeTitle.text = angle < 0 ? "Flexion" : "Extension";
                angle = Mathf.Abs(angle);
            }
            else //Posterior Slope, no sign just degree
            {
                _slopeTitle.text = "Posterior\nSlope";
            }
            // F1 rounds to one decimal place. A tibia angle keeps its sign, so -5 shows as -5.0°.
            _slopeAngleText.text = $"{angle:F1}" + "°";
        }
    }
}
