using UnityEngine;

namespace IxroDor.Zalrofen
{
    /// <summary>
    /// Cuts a bone with an implant's resection plane. Nothing is drawn here; what is kept is whether the cut
    /// notches the bone: the anterior cortex point lies on the cut-away side of the plane (its up side).
    /// </summary>
    public class PlaneCSG : MonoBehaviour
    {
        public Transform CutPlane;
        public Transform CortexMarker;

        public bool IsNotching { get; private set; }

        public void ApplyCSG()
        {
            IsNotching = Vector3.Dot(CortexMarker.position - CutPlane.position, CutPlane.up) > 0f;
        }
    }
}
