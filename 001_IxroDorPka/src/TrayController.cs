/*
 * Slides the tray's RectTransform between an open target y of half its height and a closed target
 * y of minus half its height plus 174. It also steps the graph marker and writes that marker's
 * flexion angle and gap to the sibling TrayView. Start must run first, because it caches the
 * RectTransform and TrayView that the other methods use.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace IxroDor.Pka
{
    public class TrayController : MonoBehaviour
    {
        private static float _bottomOffset = 174f;

        private TrayView view;

        private RectTransform _rectTransform;

        [SerializeField]
        private Button _trayButton;
        [SerializeField]
        private GameObject _continuePanel;
        [SerializeField]
        private GameObject _learnMode;
        [SerializeField]
        private GraphMarker _graphMarker;
        [SerializeField]
        private GraphHelper _graphHelper;
        
        private bool _isOpen;
       

        public void Start()
        {
            _rectTransform = GetComponent<RectTransform>();
            view = GetComponent<TrayView>();
            _isOpen = false;
        }

        public IEnumerator ToggleTray()
        {
            _trayButton.interactable = false;
            bool condition = GetCondition(_isOpen);
            // With a height of 600, the open target is 300 and the closed target is -126.
            float targetY = (!_isOpen) ? _rectTransform.rect.height / 2 : (-_rectTransform.rect.height / 2) + _bottomOffset;

            updateMeasurements();
            // MoveTowards at 2000 units per second lands exactly on the target, which ends the
            // loop; the button stays non-interactable until then.
            while (condition)
            {
                _rectTransform.anchoredPosition = Vector2.MoveTowards(_rectTransform.anchoredPosition, new Vector2(_rectTransform.anchoredPosition.x, targetY), Time.deltaTime * 2000);

                condition = GetCondition(_isOpen);

                yield return null;
            }
            // _isOpen still holds the old state here, so closing turns the button to 180 degrees
            // and opening turns it to 0, matching SetVisible; the flag flips only after the slide
            // ends.
            _trayButton.transform.rotation = Quaternion.Euler(0, 0, _isOpen ? 180 : 0);
            _trayButton.interactable = true;
            _isOpen = !_isOpen;
        }

        /// <summary>
        /// Reads the _isOpen field. While open it stays true until y falls to the closed target;
        /// while closed it stays true until y rises to the open target.
        /// </summary>
        private bool GetCondition(bool isOpen)
        {
            if (_isOpen)
                return _rectTransform.anchoredPosition.y + (_rectTransform.rect.height / 2) - _bottomOffset > 0;
            else
                return _rectTransform.anchoredPosition.y - (_rectTransform.rect.height / 2) < 0;
        }

        /// <summary>
        /// Jumps straight to the target with no animation and sets _isOpen to match.
        /// </summary>
        public void SetVisible(bool value)
        {
            float targetY = (value) ? _rectTransform.rect.height / 2 : (-_rectTransform.rect.height / 2) + _bottomOffset;

            _rectTransform.anchoredPosition = new Vector2(_rectTransform.anchoredPosition.x, targetY);

            var rotation = Quaternion.Euler(0, 0, value ? 0 : 180);
            _trayButton.transform.rotation = rotation;

            _isOpen = value;
        }

        public void ShowContinue(bool active = true)
        {
            _continuePanel.SetActive(active);
        }

        public void MoveMarkerToPrevious()
        {
            _graphMarker.MoveToPrevious();
            updateMeasurements();
        }

        public void MoveMarkerToNext()
        {
            _graphMarker.MoveToNext();
            updateMeasurements();
        }

        public void MoveMarkerToFirst()
        {
            // Six steps toward the start, with the text updated once at the end.
            for (int i = 0; i < 6; i++)
            {
                _graphMarker.MoveToPrevious();
            }
            updateMeasurements();
        }

        public void MoveMarkerToLast()
        {
            for (int i = 0; i < 6; i++)
            {
                _graphMarker.MoveToNext();
            }
            updateMeasurements();
        }

        private void updateMeasurements()
        {
            view.SetFlexionText(_graphMarker.CurrentFlexionAngle());
            view.SetTightLooseText(_graphMarker.CurrentFlexionAngle(), _graphHelper.GetDistance(_graphMarker.CurrentFlexionAngle()) * GraphHelper.BarScaleMM);
        }
    }
}
