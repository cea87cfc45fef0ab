/*
 * Tutorial message for slides that can also open a scrollable popup from a button press.
 */
using UnityEngine;
using UnityEngine.UI;

namespace IxroDor.Pka
{
    public class SlideTutorialMessage : TutorialMessage
    {
        [SerializeField]
        private GameObject _scrollablePopup;

        public void ScrollablePopupButton_OnPress()
        {
            _scrollablePopup.SetActive(true);
        }

    }
}
