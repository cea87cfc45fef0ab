using UnityEngine;

namespace IxroDor.Zalrofen
{
    /// <summary>
    /// Flashes a quad over a bone, in every view, to show the user where to tap.
    /// </summary>
    public class HighlightQuadAnimator : MonoBehaviour
    {
        public Animator[] FemurQuads;
        public Animator[] TibiaQuads;

        public void PlayFemur()
        {
            Play(FemurQuads, true);
        }

        public void StopFemur()
        {
            Play(FemurQuads, false);
        }

        public void PlayTibia()
        {
            Play(TibiaQuads, true);
        }

        public void StopTibia()
        {
            Play(TibiaQuads, false);
        }

        void Play(Animator[] quads, bool play)
        {
            for (int i = 0; i < quads.Length; i++)
            {
                quads[i].gameObject.SetActive(play);
                quads[i].SetBool("Play", play);
            }
        }
    }
}
