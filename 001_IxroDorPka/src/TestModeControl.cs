/*
 * Runs the scored test. Init hides the test UI, and StartTest shows it, resets the hint counters
 * and moves the workspace into one of four random start poses. DoneButton_Pressed reads the plan
 * from GraphPoints, GraphHelper, WorkspaceReferences and the workspace controller, and checks each
 * value against a fixed range. It then passes ten parallel rows to TestModeScore. It also stores
 * the score and pass flag that ShowResultsPanel later shows and reports to analytics, so it must
 * run before that panel opens.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace IxroDor.Pka
{
    public class TestModeControl : MonoBehaviour
    {
        [SerializeField]
        private WorkspaceController _workspaceControl = null;
        [SerializeField]
        private GraphHelper _graphHelper = null;
        [SerializeField]
        private IntroMessages testModeIntro = null;
        [SerializeField]
        private TestModeScore scorePanel = null;
        [SerializeField]
        private GameObject resultsPanel = null;
        [SerializeField]
        private Text resultsTitle = null;
        [SerializeField]
        private Text resultsDetail = null;




        public GameObject DoneButton;
        public GameObject HintButton;
        public GameObject GraphRedGuideline;

        /// <summary>
        /// hints counts hint presses up to three, and each one costs five points; hintId is the
        /// intro slide that the last hint showed.
        /// </summary>
        private int hints, hintId, score;
        private bool passed;

        /// <summary>
        /// Leaves all test UI hidden and the red graph guideline visible, which is the state kept
        /// when MainInstaller opens learn mode instead of the test.
        /// </summary>
        public void Init()
        {
            this.gameObject.SetActive(false);
            this.testModeIntro.gameObject.SetActive(false);
            this.scorePanel.gameObject.SetActive(false);
            this.resultsPanel.gameObject.SetActive(false);
            this.DoneButton.SetActive(false);
            this.HintButton.SetActive(false);
            this.GraphRedGuideline.SetActive(true);

        }

        public void StartTest()
        {
            this.gameObject.SetActive(true);
            this.testModeIntro.gameObject.SetActive(true);
            this.DoneButton.SetActive(true);
            this.HintButton.SetActive(true);
            this.GraphRedGuideline.SetActive(false);
            this.hints = 0;
            this.hintId = 0;
            this.SetStartPosition();
        }

        private void SetStartPosition()
        {
            // Random.Range with int bounds excludes the maximum, so seed is 0 to 3; the same value
            // is also passed to SetAngleSet.
            int seed = UnityEngine.Random.Range(0, 4);
            _graphHelper.SetAngleSet(seed);
            if (seed == 0)
            {
                //go for measurement range
                this._workspaceControl.TranslateImplant(WorkspaceNavigation.Translation.Left);
                this._workspaceControl.TranslateImplant(WorkspaceNavigation.Translation.Up);

                this._workspaceControl.SwitchImplantsLogic();
                this._workspaceControl.SwitchImplantsGraphUpdate();

                // These loops use <=, so this branch makes five steps down, then three steps
                // right, then sixteen left rotations.
                for (int i = 0; i <= 4; i++)
                    this._workspaceControl.TranslateImplant(WorkspaceNavigation.Translation.Down);

                for (int i = 0; i <= 2; i++)
                    this._workspaceControl.TranslateImplant(WorkspaceNavigation.Translation.Right);

                for (int i = 0; i <= 15; i++)
                    this._workspaceControl.RotateImplant(WorkspaceNavigation.Rotation.Left);
            }
            else if (seed == 1)
            {
                this._workspaceControl.SwitchImplantsLogic();
                this._workspaceControl.SwitchImplantsGraphUpdate();

                // Three steps down, then two left rotations.
                for (int i = 0; i <= 2; i++)
                    this._workspaceControl.TranslateImplant(WorkspaceNavigation.Translation.Down);

                for (int i = 0; i <= 1; i++)
                    this._workspaceControl.RotateImplant(WorkspaceNavigation.Rotation.Left);
            }
            else if (seed == 2)
            {
                this._workspaceControl.TranslateImplant(WorkspaceNavigation.Translation.Left);
                this._workspaceControl.TranslateImplant(WorkspaceNavigation.Translation.Down);
                this._workspaceControl.RotateImplant(WorkspaceNavigation.Rotation.Left);

                this._workspaceControl.SwitchImplantsLogic();
                this._workspaceControl.SwitchImplantsGraphUpdate();

                // Ten left rotations, then two steps right and two down; the last branch repeats
                // this without the moves made before its switch.
                for (int i = 0; i <= 9; i++)
                    this._workspaceControl.RotateImplant(WorkspaceNavigation.Rotation.Left);
                this._workspaceControl.TranslateImplant(WorkspaceNavigation.Translation.Right);
                this._workspaceControl.TranslateImplant(WorkspaceNavigation.Translation.Right);
                this._workspaceControl.TranslateImplant(WorkspaceNavigation.Translation.Down);
                this._workspaceControl.TranslateImplant(WorkspaceNavigation.Translation.Down);
            }
            else
            { 
                this._workspaceControl.SwitchImplantsLogic();
                this._workspaceControl.SwitchImplantsGraphUpdate();
                for (int i = 0; i <= 9; i++)
                    this._workspaceControl.RotateImplant(WorkspaceNavigation.Rotation.Left);
                this._workspaceControl.TranslateImplant(WorkspaceNavigation.Translation.Right);
                this._workspaceControl.TranslateImplant(WorkspaceNavigation.Translation.Right);
                this._workspaceControl.TranslateImplant(WorkspaceNavigation.Translation.Down);
                this._workspaceControl.TranslateImplant(WorkspaceNavigation.Translation.Down);
            }

            // Each branch makes one switch pair of its own, so with this closing pair every start
            // pose issues exactly two.
            this._workspaceControl.SwitchImplantsLogic();
            this._workspaceControl.SwitchImplantsGraphUpdate();
            this._workspaceControl.UpdateSlopeAngleText();
            // Undo history is cleared last, so the scripted setup moves are not among the steps
            // the user can undo.
            this._workspaceControl.ClearUndo();

            
        }

        public void HintButton_Pressed()
        {

            // Hints cap at three, so a passing plan can lose at most 15 points (100 - 3 * 5 = 85).
            if (this.hints < 3)
                this.hints += 1;
            
            // hintId cycles 1, 2, 3, 1 and so on: from 0 the first press shows slide 1, and
            // reaching 4 wraps back to 1.
            this.hintId++;
            if (this.hintId == 4)
                this.hintId = 1;
            this.testModeIntro.ShowSlide(this.hintId);
            
        }

        /// <summary>
        /// Fills ten parallel rows: five angle gaps, max tip distance, flexion, proudness, slope
        /// and hints. Only the first seven rows get titles. It then sets passed and score.
        /// </summary>
        public void DoneButton_Pressed()
        {
            //scores
            float[] scores = new float[10];
            bool[] passes = new bool[10];
            string[] Sections = new string[7];
            //get information from classes
            WorkspaceReferences workspaceReferences = UnityEngine.Object.FindObjectOfType<WorkspaceReferences>();
            GraphHelper graphHelper = UnityEngine.Object.FindObjectOfType<GraphHelper>();
            GraphPoints graphPoints = UnityEngine.Object.FindObjectOfType<GraphPoints>();
            int angleIndex;
            for (int i = 0; i < 5; i++)
            {
                // An index of -1 means this in-set slot has no angle, so the row gets an empty
                // title, counts as passed and is hidden by TestModeScore.
                angleIndex = graphPoints.GetAngleIndexFromInSetIndex(i);
                if (angleIndex == -1)
                {
                    Sections[i] = "";
                    passes[i] = true;
                    continue;
                }
                Sections[i] = graphPoints.GetAngleVal(angleIndex).ToString() + " º";
                // The gap is scaled by BarScaleMM and rounded to one decimal before the 0 to 1.5
                // check, so 1.54 rounds to 1.5 and passes while 1.56 rounds to 1.6 and fails;
                // negative gaps fail.
                scores[i] = graphPoints.GetDistance(angleIndex) * GraphHelper.BarScaleMM;
                scores[i] = (float)Math.Round(scores[i], 1);
                if (scores[i] < 0 || scores[i] > 1.5)
                    passes[i] = false;
                else
                    passes[i] = true;
            }

            Sections[5] = "Max Tip Distance :";
            scores[5] = graphHelper.GetMaxTipDistance();
            scores[5] = (float)Math.Round(scores[5], 1);
            // Max tip distance passes from 0 to 2 inclusive, also checked after rounding.
            if (scores[5] < 0 || scores[5] > 2)
                passes[5] = false;
            else
                passes[5] = true;

            // The sign picks the label and the signed value is range-checked. For example, -11.3
            // is labelled Flexion, passes the -12 to 10 range and is shown as 11.3, while -12.5
            // fails.
            scores[6] = workspaceReferences.FemurFlexionAngle();
            if (scores[6] >= 0)
                Sections[6] = "Extension :";
            else
                Sections[6] = "Flexion :";
            scores[6] = (float)Math.Round(scores[6], 1);
            if (scores[6] < -12 || scores[6] > 10)
                passes[6] = false;
            else
                passes[6] = true;
            scores[6] = Math.Abs(scores[6]);

            // Proudness must lie from 0 to 5, and the slope score that follows from 0 to 12, both
            // after rounding.
            scores[7] = graphHelper.GetProudness(false);
            scores[7] = (float)Math.Round(scores[7], 1);
            if (scores[7] < 0 || scores[7] > 5)
                passes[7] = false;
            else
                passes[7] = true;

            scores[8] = this._workspaceControl.SlopingAngleScore;
            scores[8] = (float)Math.Round(scores[8], 1);
            if (scores[8] < 0 || scores[8] > 12)
                passes[8] = false;
            else
                passes[8] = true;

            // Hints get their own row and pass only at zero, but the pass loop below stops at row
            // 8, so hints never fail the plan and only lower the score.
            scores[9] = this.hints;
            if (this.hints == 0)
                passes[9] = true;
            else
                passes[9] = false;

            this.passed = true;
            for (int i = 0; i <= 8; i++)
                if (!passes[i])
                {
                    this.passed = false;
                }

            if (this.passed)
            {
                // A passing plan scores 100 minus five per hint, so two hints give 90; any failed
                // row from 0 to 8 gives 0.
                this.score = (int)(100 - (scores[9] * 5));
            }
            else
            {
                this.score = 0;
            }
            scorePanel.ShowScores(Sections, passes, scores, this.passed);
        }

        /// <summary>
        /// Uses the score and passed flag from the last DoneButton_Pressed, and sends that score to
        /// analytics.
        /// </summary>
        public void ShowResultsPanel()
        {
            resultsPanel.SetActive(true);
            if (this.passed)
                resultsTitle.text = "Congratulations!";
            else
                resultsTitle.text = "Try again";
            resultsDetail.text = "You scored " + this.score.ToString() + "% on Phase 6";
            AnalyticsUnity.EndTestPhase(this.score, true);
        }
    }
}
