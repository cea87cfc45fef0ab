using TMPro;
using UIFramework;
using UnityEngine;

namespace IxroDor.Zalrofen
{
    /// <summary>
    /// A dialog with a title, a message and a button that closes it.
    /// </summary>
    public class MessageBox : MonoBehaviour
    {
        public GameObject RootUI;
        public TextMeshProUGUI TitleText;
        public TextMeshProUGUI MessageText;

        public void Show(string title, string text)
        {
            TitleText.text = title;
            MessageText.text = text;
            RootUI.GetComponent<UITransitionManager>().TransitionTo("Visible");
        }

        public void OnClose()
        {
            RootUI.GetComponent<UITransitionManager>().TransitionTo("Hidden");
        }
    }
}
