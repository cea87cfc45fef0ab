using UnityEngine;

namespace IxroDor.Pka
{
    // The panel shown when the interactive tutorial is done: start the test or leave.
    public class LearnModeComplete : MonoBehaviour
    {
        public void Open()
        {
            gameObject.SetActive(true);
        }
    }
}
