using UnityEngine;
using UnityEngine.UI;

namespace IxroDor.Pka
{
    // The ring that shows the user which button to press.
    public class CircleIndicator : MonoBehaviour
    {
        public void Show(Button target)
        {
            gameObject.SetActive(true);
            transform.position = target.transform.position;
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
