/*
 * Routes the slide screen's buttons to LearnModeController. Continue and Next both advance, and
 * Start opens the first slide by advancing from step 0.
 */
using UnityEngine;

namespace IxroDor.Pka
{
    public class SlideTutorialView : MonoBehaviour
    {
        [SerializeField] private LearnModeController _controller;
        [SerializeField] private LearnModeView _view;

        private void Start()
        {
            _controller.OpenNextSlide();
        }

        public void ContinueButton_OnClick()
        {
            _controller.OpenNextSlide();
        }
        
        public void PreviousButton_OnClick()
        {
            _controller.OpenPreviousSlide();
        }

        public void NextButton_OnClick()
        {
            _controller.OpenNextSlide();
        }

        /// <summary>
        /// Shows the popup tied to the current slide.
        /// </summary>
        public void LearnMore_OnClick()
        {
            _controller.LearnMorePopup();
        }
    }
}
