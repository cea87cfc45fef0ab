using UnityEngine;

namespace IxroDor.Zalrofen
{
    /// <summary>
    /// Taps on the bones in 3D: a tap (not a drag or swipe) on a bone that may be clicked now is reported to the step manager.
    /// </summary>
    public class InteractionsIn3D : MonoBehaviour
    {
        public BaseStepManager StepManagerRef;
        public Camera WorldCamera;
        public Collider[] FemurColliders;
        public Collider[] TibiaColliders;

        public bool CanClickFemur;
        public bool CanClickTibia;

        /// <summary>
        /// How far, in screen pixels, a finger may move and still tap.
        /// </summary>
        public float MaxTapMove = 20f;

        Vector3 pressedAt;

        void Update()
        {
            if (Input.GetMouseButtonDown(0))
            {
                pressedAt = Input.mousePosition;
            }
            if (!Input.GetMouseButtonUp(0) || AnchorDragger.HadAnchorDragLastFrame || StepManagerRef == null || Vector3.Distance(pressedAt, Input.mousePosition) > MaxTapMove)
            {
                return;
            }
            Ray ray = WorldCamera.ScreenPointToRay(Input.mousePosition);
            if (CanClickFemur && IsHit(FemurColliders, ray))
            {
                StepManagerRef.OnStepActionPerformed(OpStepActionId.ClickedFemur);
            }
            else if (CanClickTibia && IsHit(TibiaColliders, ray))
            {
                StepManagerRef.OnStepActionPerformed(OpStepActionId.ClickedTibia);
            }
        }

        bool IsHit(Collider[] colliders, Ray ray)
        {
            RaycastHit hit;
            for (int i = 0; i < colliders.Length; i++)
            {
                if (colliders[i].gameObject.activeInHierarchy && colliders[i].Raycast(ray, out hit, 100f))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
