/*
 * Drives the learn mode. It first shows a run of slides, then an interactive tutorial in which the
 * learner clicks copies of workspace buttons. One counter, _currentStep, serves both phases: slide
 * steps are looked up in SlideTutorialContainer and interactive steps in
 * InteractiveTutorialContainer, each by matching ID. After the last slide the counter jumps to 4,
 * and run loops over the interactive steps, starting one step coroutine at a time on the host
 * MonoBehaviour and waiting for it to finish. SkipInteractiveStep stops both coroutines, moves the
 * counter, and then either returns to the slides or restarts run. Construct must be called before
 * Init, and Init before any navigation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Unity.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace IxroDor.Pka
{
    public class LearnModeController : MonoBehaviour
    {
        private LearnModeView view;
        private SlideTutorialView slideView;

        /// <summary>
        /// Raised at the start of every SkipInteractiveStep call, before any coroutine is stopped.
        /// </summary>
        public Action NavigationButtonPressed;
        public Action SlideTutorialComplete;

        private WorkspaceReferences _workspaceReferences;

        [SerializeField] private WorkspaceController workspaceControl = null;
        [SerializeField] private TrayController _trayController = null;
        [SerializeField] private GameObject _continuePanel = null;

        [SerializeField] private InteractiveTutorialMessage _interactiveTutorialMessage = null;
        [SerializeField] private SlideTutorialMessage _slideTutorialMessage = null;
        [SerializeField] private Image _slideTutorialImage;

        [SerializeField] private InteractiveTutorialContainer _interactiveTutorialContainer = null;
        [SerializeField] private SlideTutorialContainer _slideTutorialContainer = null;

        [SerializeField] private CircleIndicator _indicator = null;
        [SerializeField] private ThumbsUp _thumbsUp = null;
        [SerializeField] private Transform _clonedButtonsParent = null;
        [SerializeField] private RectTransform _tibia;
        [SerializeField] private RectTransform _femur;
        [SerializeField] private LearnModeComplete _learnModeComplete = null;
        [SerializeField] private LearnMorePopups _learnMorePopups;

        /// <summary>
        /// Is 0 before the first slide. Slides use 1 upward, the interactive tutorial starts at 4,
        /// and SkipInteractiveStep keeps the value within 3 to 21.
        /// </summary>
        private int _currentStep = 0;
        private RectTransform _bonesParent = null;
        /// <summary>
        /// Handles to the current step coroutine and the outer run loop, kept so
        /// SkipInteractiveStep can stop them on the same MonoBehaviour that started them.
        /// </summary>
        private Coroutine _runStepCoroutine = null;
        private Coroutine _runCoroutine = null;

        [SerializeField] private GraphHelper _graphHelper = null;

        /// <summary>
        /// Must run before Init, which writes into the references passed here.
        /// </summary>
        internal void Construct(WorkspaceReferences workspaceReferences)
        {
            _workspaceReferences = workspaceReferences;
        }

        public void Init()
        {
            view = GetComponent<LearnModeView>();
            // Passing true includes inactive children, so the slide view is found even when it is
            // hidden.
            slideView = GetComponentInChildren<SlideTutorialView>(true);
            // The bones' shared parent; its rect bounds decide where setInitialState parks the
            // hidden bone.
            _bonesParent = _tibia.parent.GetComponent<RectTransform>();
            // Exposes the container that holds the button clones to other workspace code.
            _workspaceReferences.WorkSpaceButtons_ClonedLearnMode = _clonedButtonsParent.gameObject;
            _currentStep = 0;
        }

        /// <summary>
        /// Jumps straight to interactive step 4 whatever the slide count, and runs the steps on
        /// viewClass, so that same component must be passed to SkipInteractiveStep to stop them.
        /// </summary>
        public void OpenInteractiveTutorial(MonoBehaviour viewClass, List<LearnModeView.UIButtons> buttons)
        {
            _currentStep = 4;
            _trayController.MoveMarkerToLast();
            _runCoroutine = viewClass.StartCoroutine(run(buttons, viewClass));
        }

        /// <summary>
        /// Advances one slide while slides remain. With N slides, the press made on slide N hides
        /// the slide view and hands over to the interactive tutorial. Presses are ignored while
        /// workspace controls are locked.
        /// </summary>
        public void OpenNextSlide()
        {
            if (_workspaceReferences.ControlsLocked)
                return;

            if (_currentStep < _slideTutorialContainer.Steps.Count)
            {
                slideView.gameObject.SetActive(true);
                _currentStep++;
                SetupSlide();
            }
            else
            {
                slideView.gameObject.SetActive(false);
                OpenInteractiveTutorial(this, view.Buttons);
            }
        }

        /// <summary>
        /// Steps back one slide. On the first slide it calls MainInstaller.ExitPka instead, and at
        /// step 0 it does nothing.
        /// </summary>
        public void OpenPreviousSlide()
        {
            if (_workspaceReferences.ControlsLocked)
                return;

            if (_currentStep > 1)
            {
                _currentStep--;
                SetupSlide();
            }
            else if (_currentStep == 1)
            {
                MainInstaller.ExitPka();
            }
        }

        /// <summary>
        /// First throws if no slide has the current ID. Backslashes are stripped from the text, and
        /// a step without a sprite keeps the previous slide's image.
        /// </summary>
        private void SetupSlide()
        {
            var step = _slideTutorialContainer.Steps.First(s => s.ID == _currentStep);
            _slideTutorialMessage.Open(step.Text.Replace("\\", ""), step.MoreInfo);
            if (step.Sprite != null)
            {
                _slideTutorialImage.sprite = step.Sprite;
            }
        }

        /// <summary>
        /// Shows the popup numbered by the current slide step; LearnMoreTutorialPopup does the same
        /// for the current interactive step.
        /// </summary>
        internal void LearnMorePopup()
        {
            var step = _slideTutorialContainer.Steps.First(s => s.ID == _currentStep);
            _learnMorePopups.ShowPopup(step.PopupNumber);
        }
        internal void LearnMoreTutorialPopup()
        {
            var step = _interactiveTutorialContainer.Steps.First(s => s.ID == _currentStep);
            _learnMorePopups.ShowPopup(step.PopupNumber);
        }

        /// <summary>
        /// Puts the workspace into the pose a step expects before that step's message is shown.
        /// </summary>
        private void setInitialState(InteractiveTutorialContainer.Step step)
        {
            bool wasReset = false;
            // A femur implant on a tibia step, or a tibia implant on a femur step, means the wrong
            // implant is active, so the implants are switched first.
            if (_workspaceReferences.CurrentImplant.IsFemur == step.TibiaActive)
            {
                workspaceControl.SwitchImplantsLogic();
                wasReset = true;
            }

            _tibia.gameObject.SetActive(step.TibiaActive);
            _femur.gameObject.SetActive(!step.TibiaActive);

            // The visible bone sits at the origin, and the hidden one is parked just outside the
            // parent with its centre half its height beyond the edge. For example, parent yMin
            // -400 and tibia height 300 give y = -550, so the tibia's top edge meets the parent's
            // bottom edge.
            _tibia.anchoredPosition = step.TibiaActive ? new Vector2(0, 0) : new Vector2(0, _bonesParent.rect.yMin - _tibia.rect.height/2);
            _femur.anchoredPosition = !step.TibiaActive ? new Vector2(0, 0) : new Vector2(0, _bonesParent.rect.yMax + _femur.rect.height/2);

            SetAlphas(_tibia.gameObject, step.TibiaActive ? 1 : 0);
            SetAlphas(_femur.gameObject, step.TibiaActive ? 0 : 1);

            if (step.ID < 14)
            {
                _trayController.MoveMarkerToLast();
            }
            else
            {
                _trayController.MoveMarkerToFirst();
            }

            // After a switch, the graph helper is told the transition is finished for whichever
            // implant is current, before the step's pose is applied.
            if (wasReset)
            {
                _graphHelper.TransitionFinished(_workspaceReferences.CurrentImplant.transform);
            }

            // The implant and marker poses come from the step; the graph and the slope text are
            // refreshed only afterwards, so they read the new pose.
            _workspaceReferences.CurrentImplant.RectTrans.anchoredPosition = step.ImplantPosition;
            _workspaceReferences.CurrentImplant.RectTrans.rotation = Quaternion.Euler(0, 0, step.ImplantRotation);
            _workspaceReferences.CurrentMarker.RectTrans.anchoredPosition = step.PivotPosition;

            _graphHelper.UpdateState(_workspaceReferences.CurrentImplant.transform);
            workspaceControl.UpdateSlopeAngleText();
            _trayController.SetVisible(step.TrayActive);
        }

        /// <summary>
        /// Runs the interactive steps from the current counter up to the highest ID, one at a time.
        /// Yielding on the step's Coroutine waits for it to finish before the counter moves on.
        /// Steps 4 and 5 use the try-out flow, and going past the last ID opens the completion
        /// screen.
        /// </summary>
        private IEnumerator run(List<LearnModeView.UIButtons> buttons, MonoBehaviour viewClass)
        {
            var highestID = _interactiveTutorialContainer.Steps.Max(s => s.ID);
            while (_currentStep <= highestID)
            {
                if (_currentStep == 4 || _currentStep == 5)
                {
                    _runStepCoroutine = viewClass.StartCoroutine(runTryOutStep(_currentStep, viewClass, buttons));
                }
                else
                {
                    _runStepCoroutine = viewClass.StartCoroutine(runStep(_currentStep, viewClass, buttons));
                }
                yield return _runStepCoroutine;
                _currentStep++;
            }
            _learnModeComplete.Open();
        }

        public enum Direction
        {
            Previous,
            Next
        }

        /// <summary>
        /// Stops the running step and loop, removes leftover button clones, then moves one step
        /// either way, clamped to 3..21. Going back from 4 lands on 3, which reopens slide 3 and
        /// leaves the loop stopped. Any other value restarts run from the new step; for example,
        /// Next on 21 stays at 21 and replays it.
        /// </summary>
        public void SkipInteractiveStep(Direction direction, MonoBehaviour viewClass, GameObject learnMode, List<LearnModeView.UIButtons> buttons, bool force = false)
        {
            NavigationButtonPressed?.Invoke();

            // The step coroutine was started on its own, so stopping the outer loop alone would
            // not stop it.
            viewClass.StopCoroutine(_runStepCoroutine);
            viewClass.StopCoroutine(_runCoroutine);
            _indicator.Hide();
            // Destroys the clones left under the container by the stopped step.
            _clonedButtonsParent.gameObject.Descendants().Destroy();

            _currentStep = direction != Direction.Previous ? _currentStep += 1 : _currentStep -= 1;
            _currentStep = Mathf.Clamp(_currentStep, 3, 21);
            if (_currentStep == 3)
            {
                slideView.gameObject.SetActive(true);
                SetupSlide();
            }
            else
            {
                _runCoroutine = viewClass.StartCoroutine(run(buttons, viewClass));
            }
        }

        /// <summary>
        /// Reopens the current interactive step's message and restores whether its continue button
        /// is shown.
        /// </summary>
        public void InfoButton_OnPress()
        {
            var step = _interactiveTutorialContainer.Steps.First(s => s.ID == _currentStep);
            _interactiveTutorialMessage.Open(step.Text, step.MoreInfo);
            _continuePanel.SetActive(step.ShowContinueButton);
        }

        /// <summary>
        /// Guided step, looked up by _currentStep. Turning on this object's Image raycastTarget
        /// makes it catch clicks, while clones of the step's buttons are placed at the originals'
        /// world positions to be clicked instead. The step waits for its message to close, then for
        /// NumberOfClicks clicks, then for controls to unlock, then for the optional thumbs-up.
        /// </summary>
        private IEnumerator runStep(int stepID, MonoBehaviour viewClass, List<LearnModeView.UIButtons> uiButtons)
        {
            var step = _interactiveTutorialContainer.Steps.First(s => s.ID == _currentStep);
            setInitialState(step);
            
            _interactiveTutorialMessage.Open(step.Text, step.MoreInfo);
            _continuePanel.SetActive(step.ShowContinueButton);
            GetComponent<Image>().raycastTarget = true;

            while (_interactiveTutorialMessage.IsOpen)
                yield return null;

            int clickCounter = 0;
            var buttons = uiButtons.First(b => b.ID == _currentStep).Buttons;
            var clonedObjects = new List<GameObject>();
            var clonedButtons = new List<Button>();
            buttons.ForEach(b => {
                var go = UnityEngine.Object.Instantiate(b.gameObject, _clonedButtonsParent);
                clonedObjects.Add(go);
                go.transform.position = b.transform.position;
                var button = go.GetComponent<Button>();
                clonedButtons.Add(button);
                // With several buttons, the click before the last (NumberOfClicks - 1) removes
                // every clone but the last, leaving one target. For example, with three buttons
                // and NumberOfClicks 3, any two clicks leave only the last clone, and the
                // indicator moves to it.
                button.onClick.AddListener(() => {
                    clickCounter++;
                    if (buttons.Count > 1)
                    {
                        if (clickCounter == step.NumberOfClicks - 1)
                        {
                            clonedButtons.Except(new List<Button>() { clonedButtons.Last() }).ToList().ForEach(bt => {
                                bt.onClick.RemoveAllListeners();
                            });
                            clonedObjects.Except(new List<GameObject>() { clonedObjects.Last() }).ToList().ForEach(co => {
                                UnityEngine.Object.Destroy(co);
                            });
                        }
                    }
                });
                // A single button gets the indicator at once; with several, the loop below shows
                // it only once the last clone is the sole target.
                if (buttons.Count == 1)
                {
                    _indicator.Show(button);
                }
            });

            while (clickCounter < step.NumberOfClicks)
            {
                if (buttons.Count > 1)
                {
                    if (clickCounter == step.NumberOfClicks - 1)
                    {
                        _indicator.Show(clonedButtons.Last());
                    }
                }
                yield return null;
            }

            // RemoveAllListeners clears only listeners added at runtime, here the click counters.
            clonedButtons.ForEach(b => {
                b.onClick.RemoveAllListeners();
            });
            clonedObjects.ForEach(o => {
                UnityEngine.Object.Destroy(o);
            });
            _indicator.Hide();

            // The step is not finished until workspace controls are unlocked.
            while (_workspaceReferences.ControlsLocked)
                yield return null;

            if (step.DisplayThumbsUp)
                yield return viewClass.StartCoroutine(_thumbsUp.Display());

        }

        /// <summary>
        /// Try-out step. The Image stops catching raycasts, so clicks pass through it while the
        /// clones are counted. Once the count reaches NumberOfClicks, the indicator points at the
        /// first clone. On step 4, a click on the first clone completes the step. Nothing else here
        /// sets stepComplete, so step 5 ends only when the coroutine is stopped, as
        /// SkipInteractiveStep does.
        /// </summary>
        private IEnumerator runTryOutStep(int stepID, MonoBehaviour viewClass, List<LearnModeView.UIButtons> uiButtons)
        {
            var step = _interactiveTutorialContainer.Steps.First(s => s.ID == _currentStep);
            setInitialState(step);

            _interactiveTutorialMessage.Open(step.Text, step.MoreInfo);
            _continuePanel.SetActive(step.ShowContinueButton);

            while (_interactiveTutorialMessage.IsOpen)
                yield return null;

            int clickCounter = 0;
            var buttons = uiButtons.First(b => b.ID == _currentStep).Buttons;
            var clonedObjects = new List<GameObject>();
            var clonedButtons = new List<Button>();
            var stepComplete = false;

            GetComponent<Image>().raycastTarget = false;
            int i = 0;
            buttons.ForEach(b => {
                var go = UnityEngine.Object.Instantiate(b.gameObject, _clonedButtonsParent);
                clonedObjects.Add(go);
                go.transform.position = b.transform.position;
                var button = go.GetComponent<Button>();
                clonedButtons.Add(button);
                button.onClick.AddListener(() => {
                    clickCounter++;
                });
                if (i == 0 && step.ID == 4)
                {
                    button.onClick.AddListener(() => {
                        stepComplete = true;
                    });
                }
                i++;
            });

            while (!stepComplete)
            {
                if (clickCounter > step.NumberOfClicks - 1)
                {
                    _indicator.Show(clonedButtons.First());
                }
                yield return null;
            }

            clonedButtons.ForEach(b => {
                b.onClick.RemoveAllListeners();
            });

            clonedObjects.ForEach(o => {
                UnityEngine.Object.Destroy(o);
            });

            _indicator.Hide();
        }

        /// <summary>
        /// Keeps each Image's RGB and replaces only its alpha, for every descendant of the given
        /// object.
        /// </summary>
        private void SetAlphas(GameObject gameObject, float alphaValue)
        {
            var images = gameObject.Descendants().OfComponent<Image>();
            images.ForEach(i => {
                i.color = new Color(i.color.r, i.color.g, i.color.b, alphaValue);
            });
        }
    }
}
