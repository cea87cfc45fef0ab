/*
 * Handles the tray's buttons and labels. Proudness, marker and recenter presses go to
 * WorkspaceNavigation, TrayController and the current marker, undo restores the last saved step,
 * and GraphHelper events refresh the proudness and tip distance labels. Construct, called from
 * MainInstaller.Start, must run before any press that uses navigation, the controller or undo.
 */
using UnityEngine;
using UnityEngine.UI;

namespace IxroDor.Pka
{
    public class TrayView : MonoBehaviour
    {
        /// <summary>
        /// Each proudness press changes the current implant by this amount, with the sign giving
        /// the direction.
        /// </summary>
        private static float _proudnessStep = 0.004f;

        public Text ProudText;
        public Text FlexionText;
        public Text OperativeSideText;
        public Text LooseTightText;
        public Text LooseText;
        public Text MaxTipDistanceText;

        [SerializeField]
        private GraphHelper _graphHelper;
        [SerializeField]
        private WorkspaceReferences _workspaceReferences;
        [SerializeField]
        private TrayController _trayController;
        
        private WorkspaceController _workspaceController;
        private WorkspaceNavigation _navigation;
        private Undo _undo;
        
        public void Construct(WorkspaceNavigation navigation, WorkspaceController workspaceController, Undo undo)
        {
            _workspaceController = workspaceController;
            _navigation = navigation;
            _undo = undo;
        }

        public void TrayButton_OnPress()
        {
            StartCoroutine(_trayController.ToggleTray());
        }

        public void ProudnessIncreaseButton_OnPress()
        {
            _navigation.ChangeProudness(_workspaceReferences.CurrentImplant, _proudnessStep);
        }
        public void ProudnessDecreaseButton_OnPress()
        {
            _navigation.ChangeProudness(_workspaceReferences.CurrentImplant, -_proudnessStep);
        }


        public void FlexionIncreaseButton_OnPress()
        {
            _trayController.MoveMarkerToNext();
        }

        public void FlexionDecreaseButton_OnPress()
        {
            _trayController.MoveMarkerToPrevious();
        }

        public void RecenterAnchorButton_OnPress()
        {
            _workspaceReferences.CurrentMarker.Recenter();
        }

        public void UndoButton_OnPress()
        {
            // This check comes first because popping an empty stack throws; the restored pose is
            // then pushed to the graph state, the graph update and the slope text so that they
            // agree.
            if(!_undo.IsEmpty)
            {
                _workspaceReferences.UpdateImplantAndMarker(_undo.GetPreviousStep());
                _graphHelper.UpdateState(_workspaceReferences.CurrentImplant.transform);
                _workspaceController.SwitchImplantsGraphUpdate();
                _workspaceController.UpdateSlopeAngleText();
            }
        }
        
        /// <summary>
        /// Subscribed to GraphHelper.ProudnessUpdate, and it shows one decimal: 2.34 becomes "2.3
        /// mm".
        /// </summary>
        public void ProudnessUpdate(float distance)
        {
            ProudText.text = string.Format("{0:F1}", distance) + " mm";
        }

        public void TipDistanceUpdate(float distance)
        {
            MaxTipDistanceText.text = string.Format("{0:F1}", distance) + " mm";
        }

        internal void SetFlexionText(int angle)
        {
            FlexionText.text = angle + "°";
        }

        internal void SetTightLooseText(int angle, float length)
        {
            // Zero and positive gaps read Loose, and negative gaps read Tight: -0.8 at 30 gives
            // "Tight" and "-0.8 mm at 30°".
            LooseTightText.text = (length >= 0) ? "Loose" : "Tight";
            LooseText.text = string.Format("{0:F1}", length) + " mm at " + angle.ToString() + "°";
        }
        
    }
}
