/*
 * A thin view layer for the simulation's step bar. It writes the title and instruction text, shows
 * or hides the text box through its transition manager, and moves the Reset and Finish buttons
 * between two layout parents. Each button press is forwarded unchanged to StepManagerRef.
 */
using TMPro;
using UIFramework;
using UnityEngine;

namespace IxroDor.Zalrofen
{
    /// <summary>
    /// The step bar of the simulation: title, instruction text and the Next, Previous, Finish and Reset buttons,
    /// which go to the step manager of the active mode.
    /// </summary>
    public class StepManagerUI : MonoBehaviour
    {
        public BaseStepManager StepManagerRef;

        public TextMeshProUGUI TitleText;
        public TextMeshProUGUI InstructionText;
        public GameObject Textbox;

        public GameObject NextButton;
        public GameObject PreviousButton;
        public GameObject FinishButton;
        public GameObject ResetButton;

        /// <summary>
        /// Covers the screen while the knee animates.
        /// </summary>
        public GameObject BlockAllInputUIRef;

        [Header("Phone places of Reset and Finish")]
        public Transform PreopResetAndFinishPlace;
        public Transform IntraopResetAndFinishPlace;

        public void SetTitle(string title)
        {
            TitleText.text = title;
        }

        public void ShowText(string text)
        {
            InstructionText.text = text;
        }

        public void ShowTextbox()
        {
            // The state names passed here must match states defined on the text box's
            // UITransitionManager.
            Textbox.GetComponent<UITransitionManager>().TransitionTo("Visible");
        }

        public void HideTextbox()
        {
            Textbox.GetComponent<UITransitionManager>().TransitionTo("Hidden");
        }

        public void PutResetAndFinishInPreopMode()
        {
            // worldPositionStays is false, so the button keeps its local position, rotation and
            // scale and takes its place from the new parent's layout instead of staying where it
            // was on screen.
            ResetButton.transform.SetParent(PreopResetAndFinishPlace, false);
            FinishButton.transform.SetParent(PreopResetAndFinishPlace, false);
        }

        public void PutResetAndFinishInIntraopMode()
        {
            ResetButton.transform.SetParent(IntraopResetAndFinishPlace, false);
            FinishButton.transform.SetParent(IntraopResetAndFinishPlace, false);
        }

        public void OnNext()
        {
            StepManagerRef.Next();
        }

        public void OnPrevious()
        {
            StepManagerRef.Previous();
        }

        public void OnFinish()
        {
            StepManagerRef.Finish();
        }

        public void OnReset()
        {
            StepManagerRef.Reset();
        }
    }
}
