using System.Collections.Generic;
using UnityEngine;

namespace IxroDor.Pka
{
    // The test's messages: the intro (slide 0) and the hint slides 1..3.
    public class IntroMessages : MonoBehaviour
    {
        [SerializeField]
        private List<GameObject> _slides;

        public void ShowSlide(int id)
        {
            gameObject.SetActive(true);
            for (int i = 0; i < _slides.Count; i++)
            {
                _slides[i].SetActive(i == id);
            }
        }
    }
}
