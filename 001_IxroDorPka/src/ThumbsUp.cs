/*
 * Shows its object for the length of one animation clip, then hides it; Display must be run as a
 * coroutine.
 */
using System.Collections;
using UnityEngine;

namespace IxroDor.Pka
{
    public class ThumbsUp : MonoBehaviour
    {
        [SerializeField]
        private AnimationClip _animationClip;

        public IEnumerator Display()
        {
            this.gameObject.SetActive(true);
            yield return new WaitForSeconds(_animationClip.length);
            this.gameObject.SetActive(false);
        }
    }
}
