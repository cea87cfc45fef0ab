/*
 * Forwards learn-mode navigation presses to LearnModeController, passing itself as the
 * MonoBehaviour that hosts the tutorial coroutines, together with the per-step button lists.
 * Continue and Next both advance one interactive step, and Previous goes back one, each through
 * SkipInteractiveStep.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace IxroDor.Pka
{
    public class LearnModeView : MonoBehaviour
    {
        [SerializeField] private LearnModeController control = null;

        [SerializeField] private InteractiveTutorialMessage _interactiveTutorialMessage= null;
        [SerializeField] private SlideTutorialMessage _slideTutorialMessage = null;
        [SerializeField] private Image _slideTutorialImage;
        [SerializeField] private CircleIndicator _circleIndicator = null;
        [SerializeField] private ThumbsUp _thumbsUp = null;

        [SerializeField] private GameObject _learnMode = null;
        [SerializeField] private GameObject _interactiveTutorial = null;
        public GameObject _slideTutorial = null;

        [SerializeField] private LearnModeComplete _learnModeComplete = null;
        [SerializeField] private LearnMorePopups _LearnMorePopups;

        /// <summary>
        /// Each entry names the buttons to clone for the interactive step with the matching ID; the
        /// controller takes the first entry whose ID equals the current step.
        /// </summary>
        [SerializeField] private List<UIButtons> _uiButtons = null;
        public List<UIButtons> Buttons => _uiButtons;

        private bool SlideTutorialActive
        {
            get { return _slideTutorial.activeInHierarchy; }
        }

        //BUTTONS

        public void ContinueButton_OnPress()
        {
            control.SkipInteractiveStep(LearnModeController.Direction.Next, this, this.gameObject, _uiButtons, true);
        }

        public void StepButtonPrevious_OnPress()
        {
            control.SkipInteractiveStep(LearnModeController.Direction.Previous, this, this.gameObject, _uiButtons);
        }

        public void StepButtonNext_OnPress()
        {
            control.SkipInteractiveStep(LearnModeController.Direction.Next, this, this.gameObject, _uiButtons);
        }
        
        /// <summary>
        /// Shows the learn-more popup of the current interactive step.
        /// </summary>
        public void LeanMoreTutorialPopup()
        {
            control.LearnMoreTutorialPopup();
        }

        //BUTTONS

        [Serializable]
        public struct UIButtons
        {
            /// <summary>
            /// Private but serialized, so the ID-to-buttons mapping is filled in through the Unity
            /// inspector.
            /// </summary>
            [SerializeField] private int _id;
            [SerializeField] private List<Button> _buttons;

            public int ID { get { return _id; } set { _id = value; } }
            public List<Button> Buttons { get { return _buttons; } }
        }
    }
}
