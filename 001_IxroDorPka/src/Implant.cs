/*
 * Holds an implant's RectTransform, a serialized pivot RectTransform, and a femur flag that
 * WorkspaceReferences.Init sets.
 */
using UnityEngine;

namespace IxroDor.Pka
{
    public class Implant : MonoBehaviour
    {
        [SerializeField]
        private RectTransform _pivot;

        public RectTransform RectTrans;

        public bool IsFemur;

        public RectTransform Pivot
        {
            get { return _pivot; }
        }
    }
}
