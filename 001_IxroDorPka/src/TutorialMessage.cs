/*
 * Shows a message panel with an optional learn-more section; closing it also hides the continue
 * panel.
 */
using UnityEngine;
using UnityEngine.UI;

namespace IxroDor.Pka
{
    public class TutorialMessage : MonoBehaviour
    {
        [SerializeField]
        private Text _text;
        [SerializeField]
        private GameObject _learnMore;
        [SerializeField]
        private GameObject _learnMorePopups;
        [SerializeField]
        private GameObject _continuePanel;

        public Text Text
        {
            get { return _text; }
        }

        public bool IsOpen
        {
            // activeInHierarchy is false whenever a parent is inactive, even if this object itself
            // is set active.
            get { return this.gameObject.activeInHierarchy; }
        }

        public void Open(string message, string learnMore)
        {

            Text.text = message;
            this.gameObject.SetActive(true);

            // Only an empty string hides the learn-more section; any other value, null included,
            // shows it.
            if (learnMore != "")
            {
                _learnMore.SetActive(true);
                _learnMore.GetComponentInChildren<Text>().text = learnMore;
            }

            else
                _learnMore.SetActive(false);
        }

        public void Close_OnPress()
        {
            this.gameObject.SetActive(false);
            _continuePanel.SetActive(false);
        }
    }
}
