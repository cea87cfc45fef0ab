using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Unity.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace IxroDor.Pka
{
    /// <summary>
    /// Lives beside WorkspaceView. Slides the two bones past each other and cross-fades their
    /// images when the implant is switched.
    /// </summary>
    [RequireComponent(typeof(WorkspaceView))]
    public class BoneTransitions : MonoBehaviour
    {
        [SerializeField]
        private GameObject _bones;

        [SerializeField]
        private RectTransform _tibiaRectTransform;

        [SerializeField]
        private RectTransform _femurRectTransform;

        private RectTransform _bonesRectTransform;

        private List<Image> _tibiaImages;

        private List<Image> _femurImages;

        private Coroutine _transitionCoroutine;

        private Coroutine _alphaFadeCoroutine;

        //actions delegates 
        public Action<Transform> TransitionFinished;

        public GameObject Bones
        {
            get { return _bones; }
        }

        private void Start()
        {
            // Must run before any transition, because TransitionCoroutine reads this rect for the
            // target position.
            _bonesRectTransform = Bones.GetComponent<RectTransform>();
            // Passing true to GetComponentsInChildren also collects images under inactive objects,
            // so images of the bone that is currently hidden are cached too. First throws if no
            // descendant has this name.
            _tibiaImages = GetImages("Tibia");
            _femurImages = GetImages("Femur");
            // The femur starts fully transparent, matching the tibia being the first current
            // implant in WorkspaceReferences.Init. The fade loops rely on this starting alpha.
            _femurImages.ForEach(i => i.color = new Color(i.color.r, i.color.g, i.color.b, 0f));
        }

        private List<Image> GetImages(string name)
        {
            return (Bones.Descendants().First(b => b.name.Equals(name))).GetComponentsInChildren<Image>(true).ToList();
        }

        public void NavigationButtonPressed()
        {
            // Stopping leaves the bones and alphas wherever they are. TransitionFinished is not
            // raised, so the outgoing bone stays active and the buttons are not toggled back.
            StopCoroutines();
        }

        public void PlayTransition(GameObject currentlyActive)
        {
            _transitionCoroutine = StartCoroutine(TransitionCoroutine(currentlyActive));
        }

        public void PlayColorAlphaFade(GameObject currentlyActive)
        {
            _alphaFadeCoroutine = StartCoroutine(AlphaFadeCoroutine(currentlyActive));
        }

        private IEnumerator TransitionCoroutine(GameObject currentlyActive)
        {
            // currentlyActive is the outgoing bone. This assumes the first inactive descendant is
            // the incoming bone, so no other descendant may be inactive when a switch starts.
            var inactiveObj = Bones.Descendants()
                .First(b => b.activeInHierarchy == false);                          // Acquire the inactive bone object (child of the Bones canvas slider object) that is now being switched active.

            // Must come before the GetComponentInChildren call at the end, because that call skips
            // inactive objects.
            inactiveObj.SetActive(true);                                            // Set the target object active.

            float targetYPosition;                                                  // Initialize the position each bone should stop at.

            // Check if we're switching to Tibia or Femur.
            if (currentlyActive.name.Equals("Tibia"))
            {                                                                       // We're switching to Tibia.
                // Example: a bones rect from -400 to 400 and a tibia 300 high give -400 - 150 =
                // -550. The outgoing tibia slides out below the bottom edge while the femur
                // returns to 0.
                targetYPosition = _bonesRectTransform.rect.yMin -
                                  _tibiaRectTransform.rect.height / 2;             // Set Tibia's target position to below the Bone canvas top.                                  
            }
            else
            {                                                                       // We're switching to Femur.
                // Mirror case: the outgoing femur slides out past yMax by half its height while
                // the tibia returns to 0.
                targetYPosition = _bonesRectTransform.rect.yMax +
                                  _femurRectTransform.rect.height / 2;             // Set Femur's target position to above the Bone canvas top.                                  
            }

            // Lerp only approaches its target and never lands on it exactly, so the loop ends on
            // the 0.1 tolerance and not on equality.
            while (currentlyActive.name.Equals("Tibia")
                ? !_tibiaRectTransform.anchoredPosition.y.Approximately(targetYPosition, 0.1f) &&
                  !_femurRectTransform.anchoredPosition.y.Approximately(0, 0.1f)
                : !_tibiaRectTransform.anchoredPosition.y.Approximately(0, 0.1f) &&
                  !_femurRectTransform.anchoredPosition.y.Approximately(targetYPosition, 0.1f))  // As long as each bone hasn't reached its targeted position. Update them.
            {                                                                       // ⮞⮞ This coroutine gets stopped as soon as one of the bones reaches its destination.
                if (currentlyActive.name.Equals("Tibia"))
                {                                                                   // We're switching to Tibia.
                    // Each step covers deltaTime * 10 of the remaining distance. At 60 fps that is
                    // about 17%, so the motion eases out.
                    _tibiaRectTransform.anchoredPosition =
                        Vector2.Lerp(_tibiaRectTransform.anchoredPosition,
                            new Vector2(_tibiaRectTransform.anchoredPosition.x,
                                targetYPosition), Time.deltaTime * 10);

                    _femurRectTransform.anchoredPosition = Vector2.Lerp(_femurRectTransform.anchoredPosition,
                        new Vector2(_femurRectTransform.anchoredPosition.x,
                            0),
                        Time.deltaTime * 10);

                    // Steps are spaced about 0.03 s apart, but the factor still uses the frame's
                    // deltaTime.
                    yield return new WaitForSeconds(0.03f);
                }
                else
                {                                                                   // We're switching to Femur.
                    _tibiaRectTransform.anchoredPosition = Vector2.Lerp(_tibiaRectTransform.anchoredPosition,
                        new Vector2(_tibiaRectTransform.anchoredPosition.x,
                            0),
                        Time.deltaTime * 10);
                    _femurRectTransform.anchoredPosition =
                        Vector2.Lerp(_femurRectTransform.anchoredPosition,
                            new Vector2(_femurRectTransform.anchoredPosition.x,
                                targetYPosition), Time.deltaTime * 10);

                    yield return new WaitForSeconds(0.03f);
                }
            }

            currentlyActive.SetActive(false);                                       // Set the currently outgoing bone inactive since its' transition is done playing.

            // The new current implant's transform is passed to subscribers once the slide ends.
            TransitionFinished?.Invoke(inactiveObj.GetComponentInChildren<Implant>().transform);        // Fire an event that a transition is finished and pass along the transform of the incoming bone's implant.
        }

        // ⮞⮞ This coroutine raises the color's alpha of the incoming bone up to 1 and lowers the source-bone's alpha from 1 down to 0.
        //    It's working in conjunction with the TransitionCoroutine.
        private IEnumerator AlphaFadeCoroutine(GameObject currentlyActive)
        {
            if (currentlyActive.name.Equals("Tibia"))
            {                                                                                   // We're switching to Tibia.
                // Only the first image of each list is checked, so both lists need at least one
                // image. At 0.05 per step a full fade takes 20 steps.
                while (_tibiaImages[0].color.a > 0 && _femurImages[0].color.a < 1)
                {
                    _tibiaImages.ForEach(i => i.color -= new Color(0f, 0f, 0f, 0.05f));

                    _femurImages.ForEach(i => i.color += new Color(0f, 0f, 0f, 0.05f));

                    // WaitForSeconds resumes at most once per frame, so this is about one step per
                    // frame.
                    yield return new WaitForSeconds(0.001f);
                }
            }
            else
            {                                                                                   // We're switching to Femur.
                while (_tibiaImages[0].color.a < 1 && _femurImages[0].color.a > 0)
                {
                    _tibiaImages.ForEach(i => i.color += new Color(0f, 0f, 0f, 0.05f));

                    _femurImages.ForEach(i => i.color -= new Color(0f, 0f, 0f, 0.05f));

                    yield return new WaitForSeconds(0.001f);
                }
            }
        }

        // stop all coroutines if click on any navigation button(rotate, move) while transition
        private void StopCoroutines()
        {
            // The null checks cover a navigation press made before any transition has been
            // started.
            if (_transitionCoroutine != null) StopCoroutine(_transitionCoroutine);
            if (_alphaFadeCoroutine != null) StopCoroutine(_alphaFadeCoroutine);
        }
    }
}
