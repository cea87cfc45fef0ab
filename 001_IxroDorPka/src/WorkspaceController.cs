/*
 * Coordinates the workspace: view buttons call into it, it passes moves and rotations to
 * WorkspaceNavigation, keeps GraphHelper in step with the current implant, and refreshes the angle
 * text. WorkspaceReferences holds the shared state, namely which implant, settings and marker are
 * current and whether controls are locked. Switching implants locks the buttons and starts the
 * BoneTransitions coroutines. TransitionFinished is what unlocks them again. Construct must run
 * before Init, and WorkspaceReferences.Init must run before both, because Init reads the current
 * implant and its settings.
 */
using System.Linq;
using Unity.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace IxroDor.Pka
{
    public class WorkspaceController : MonoBehaviour
    {
        //view class 
        private WorkspaceView view;

        private BoneTransitions _boneTransitions;

        [SerializeField]
        private WorkspaceReferences _workspaceReferences;

        // nagivation class
        private WorkspaceNavigation _navigation;

        private GraphHelper _graphHelper;

        private LearnModeView _learnModeView;

        //cached switch button image (easier access)
        private Image _switchButtonImage;

        private Vector2 _xTranslateIncrement;

        private Vector2 _yTranslateIncrement;

        // slope angle
        public float SlopingAngleScore;

        /// <summary>
        /// Receives its collaborators from outside and overwrites any serialized
        /// _workspaceReferences value.
        /// </summary>
        internal void Construct(WorkspaceView workspaceView, BoneTransitions boneTransitions,
            WorkspaceReferences workspaceReferences, WorkspaceNavigation navigation, GraphHelper graphHelper, 
            LearnModeView learnModeView)
        {
            view = workspaceView;
            _boneTransitions = boneTransitions;
            _workspaceReferences = workspaceReferences;
            _navigation = navigation;
            _graphHelper = graphHelper;
            _learnModeView = learnModeView;
        }

        /// <summary>
        /// Records the first undo state and gives GraphHelper the starting transform. It then hands
        /// itself to the view as the last step, so view button handlers only work after Init.
        /// </summary>
        public void Init()
        {
            _xTranslateIncrement = new Vector2(_workspaceReferences.CurrentImplantSettings.TranslateStep,0);        // caching increments for faster access
            _yTranslateIncrement = new Vector2(0, _workspaceReferences.CurrentImplantSettings.TranslateStep);       // caching increments for faster access
            // LINQ First throws if no descendant carries the "Switch Button" tag or none of the
            // tagged ones has an Image.
            _switchButtonImage = _workspaceReferences.WorkspaceButtons.Descendants().Where(b => b.tag.Equals("Switch Button")).OfComponent<Image>().First();   // caching image component on switch button for faster access
            _navigation.AddUndoStep(_workspaceReferences.CurrentImplant.RectTrans, _workspaceReferences.CurrentMarker.RectTrans);    // Store the initial state
            _graphHelper.TransitionFinished(_workspaceReferences.CurrentImplant.transform);
            UpdateSlopeAngleText();
            view.Construct(this);
        }

        /// <summary>
        /// Undoes the toggle made in SwitchImplants, so each button gets back the interactable
        /// state it had before the switch. Then it shows the new implant's angle.
        /// </summary>
        public void TransitionFinished(Transform t)
        {
            ToggleButtonsLock(_workspaceReferences.WorkspaceButtons);
            ToggleButtonsLock(_workspaceReferences.WorkSpaceButtons_ClonedLearnMode);
            _workspaceReferences.ControlsLocked = false;
            UpdateSlopeAngleText();
        }

        /// <summary>
        /// Sets every button interactable instead of toggling, so the toggle pairing with
        /// TransitionFinished is reset. ControlsLocked is not changed here.
        /// </summary>
        public void NavigationButtonPressed()
        {
            EnableButtons(_workspaceReferences.WorkspaceButtons);
            EnableButtons(_workspaceReferences.WorkSpaceButtons_ClonedLearnMode);
        }
        
        /// <summary>
        /// Navigation records the undo step and rotates. After that the graph and the angle text
        /// are refreshed from the new rotation.
        /// </summary>
        public void RotateImplant(WorkspaceNavigation.Rotation side)
        {
            _navigation.RotateImplant(side, _workspaceReferences.CurrentImplant, _workspaceReferences.CurrentImplantSettings,_workspaceReferences.CurrentMarker);
            _graphHelper.UpdateState(_workspaceReferences.CurrentImplant.transform);
            UpdateSlopeAngleText();
        }

        /// <summary>
        /// Translation leaves the z rotation unchanged, so the angle text is not refreshed here.
        /// </summary>
        public void TranslateImplant(WorkspaceNavigation.Translation side)
        {
            _navigation.TranslateImplant(side, _workspaceReferences.CurrentImplant, _workspaceReferences.CurrentImplantSettings, _workspaceReferences.CurrentMarker);
            _graphHelper.UpdateState(_workspaceReferences.CurrentImplant.transform);
        }

        internal void OpenLearnMode(MonoBehaviour viewClass)
        {
            _learnModeView.gameObject.SetActive(true);
            _learnModeView._slideTutorial.gameObject.SetActive(true);
        }
        
        /// <summary>
        /// Locks the controls first, then switches references, then starts both bone coroutines so
        /// they run side by side. The returned femur flag lets the view choose the switch button
        /// sprite.
        /// </summary>
        public bool SwitchImplants()
        {
            ToggleButtonsLock(_workspaceReferences.WorkspaceButtons);
            ToggleButtonsLock(_workspaceReferences.WorkSpaceButtons_ClonedLearnMode);
            _workspaceReferences.ControlsLocked = true;
            SwitchImplantsLogic();

            // This is read before PlayTransition runs, which activates the other bone, so only the
            // outgoing bone is active at this point.
            var activeBone = _boneTransitions.Bones
                .Descendants().First(b => b.activeInHierarchy== true);
            _boneTransitions.PlayTransition(activeBone);
            _boneTransitions.PlayColorAlphaFade(activeBone);

            return _workspaceReferences.CurrentImplant.IsFemur;
        }

        public void ClearUndo()
        {
            _navigation.ResetUndo();
        }
        
        /// <summary>
        /// Clears undo history before switching, so an undo cannot bring back the previous
        /// implant's state onto the new one.
        /// </summary>
        public void SwitchImplantsLogic()
        {
            _navigation.ResetUndo();
            _workspaceReferences.SwitchCurrent();
            _graphHelper.SwitchCurrent();
            _yTranslateIncrement = new Vector2(0,_workspaceReferences.CurrentImplantSettings.TranslateStep);
        }

        public void SwitchImplantsGraphUpdate()
        {
            _graphHelper.TransitionFinished(_workspaceReferences.CurrentImplant.transform);
            _graphHelper.UpdateState(_workspaceReferences.CurrentImplant.transform);
        }

        /// <summary>
        /// Flips each button's interactable state rather than setting it, so the result depends on
        /// its state beforehand. Calling it twice restores the original.
        /// </summary>
        private void ToggleButtonsLock(GameObject buttonsParent)
        {
            buttonsParent.Descendants().OfComponent<Button>().ForEach(b => b.interactable = !b.interactable);
        }
        
        /// <summary>
        /// Uses the same descendant search as ToggleButtonsLock, but the result does not depend on
        /// the earlier state.
        /// </summary>
        private void EnableButtons(GameObject buttonsParent)
        {
            buttonsParent.Descendants().OfComponent<Button>().ForEach(b => b.interactable = true);
        }

        //updates slope angle and sets the text on the slope angle ui element
        internal void UpdateSlopeAngleText()
        {
            var angle = 0.0f;
            //for femur (flexion/extension)
            if (_workspaceReferences.CurrentImplant.IsFemur)
            {
                angle = _workspaceReferences.FemurFlexionAngle();
            }
            //for tibia (slope angle)
            else
            {
                // eulerAngles.z lies in [0, 360); values above 180 are shifted down by 360, so 355
                // becomes -5 while 10 stays 10.
                angle = _workspaceReferences.CurrentImplant.RectTrans.eulerAngles.z;
                if (angle > 180f)
                {
                    angle -= 360f;
                }

                // Only the tibia branch stores its angle here; a femur update leaves the last
                // tibia value in place.
                SlopingAngleScore = angle;
            }

            view.UpdateSlopeText(_workspaceReferences.CurrentImplant.IsFemur,angle);
        }
    }
}
