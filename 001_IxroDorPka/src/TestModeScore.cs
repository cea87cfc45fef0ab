/*
 * Fills the results table from the parallel arrays built by TestModeControl: a title for the
 * guideline verdict, one title per section row, a tick or cross per row, and each score's text
 * with its unit.
 */
using UnityEngine;
using UnityEngine.UI;

namespace IxroDor.Pka
{
    public class TestModeScore : MonoBehaviour
    {
        /// <summary>
        /// Units are indexed by row: the distance rows use mm, rows 6 and 8 use degrees, and the
        /// hint count row has none.
        /// </summary>
        private string[] units = { "mm", "mm", "mm", "mm", "mm", "mm", "°", "mm", "°", "" };

        public Text Title;
        public Text[] RowTitles;
        public GameObject[] Ticks;
        public GameObject[] Fails;
        public Text[] Scores;

        public void ShowScores(string[] sectionTitles, bool[] passes, float[] scores, bool passed)
        {
            this.gameObject.SetActive(true);
            if (passed)
            {

                this.Title.text = "Plan was in accordance with recommended guidelines.";
            }
            else
            {
                this.Title.text = "Plan was not in accordance with recommended guidelines.";
            }
            for (int i = 0; i < sectionTitles.Length; i++){
                RowTitles[i].text = sectionTitles[i];
                // An empty title marks an unused angle row, and the whole parent row object is
                // hidden.
                if (sectionTitles[i] == "")
                    RowTitles[i].transform.parent.gameObject.SetActive(false);
            }
            for (int i = 0; i < Scores.Length; i++)
            {
                Ticks[i].SetActive(passes[i]);
                Fails[i].SetActive(!passes[i]);
                Scores[i].text = scores[i].ToString("F1") + " " + units[i];
                
            }
            // The hint row is rewritten as a whole number with no unit.
            Scores[9].text = scores[9].ToString("F0");
        }


        public void ContinueButton_OnPress()
        {

            this.gameObject.SetActive(false);

        }
    }
}
