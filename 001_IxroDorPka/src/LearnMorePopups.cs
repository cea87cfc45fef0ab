/*
 * Activates itself and shows one popup from a list, chosen by index.
 */
using System.Collections.Generic;
using UnityEngine;

namespace IxroDor.Pka
{
    public class LearnMorePopups : MonoBehaviour
    {
        public List<GameObject> Popups;

        public void ShowPopup(int id)
        {
            gameObject.SetActive(true);
            // The loop starts at 1, so Popups[0] is never toggled, and an id outside 1..Count-1
            // hides every popup the loop touches.
            for (int i = 1; i < Popups.Count; i++)
            {
                Popups[i].SetActive(i == id ? true : false);
            }
        }
    }
}
