using UnityEngine;

namespace IxroDor.Zalrofen
{
    /// <summary>
    /// Which bone is selected in which view, shown by a highlight per bone and view
    /// (femur coronal, transverse, saggital, then tibia in the same order).
    /// </summary>
    public class HighlightSelectedModels : MonoBehaviour
    {
        public GameObject[] Highlights;

        GameObject GetHighlight(BoneType bone, ViewModeId view)
        {
            return Highlights[(int)view + 3 * (int)bone];
        }

        public void SetHighlightStatus(BoneType bone, ViewModeId view, bool isHighlighted)
        {
            GetHighlight(bone, view).SetActive(isHighlighted);
        }

        public bool IsHighlighted(BoneType bone, ViewModeId view)
        {
            return GetHighlight(bone, view).activeSelf;
        }

        public void SetFemurCoronalHighlightedAndAllOthersDehighlighted()
        {
            for (int i = 0; i < Highlights.Length; i++)
            {
                Highlights[i].SetActive(i == 0);
            }
        }

        /// <summary>
        /// The first highlighted bone and view, femur first; null if none is.
        /// </summary>
        public ImplantViewEditorModeId? GetHighlightedBone()
        {
            for (int i = 0; i < Highlights.Length; i++)
            {
                if (Highlights[i].activeSelf)
                {
                    return (ImplantViewEditorModeId)(i + 1);
                }
            }
            return null;
        }
    }
}
