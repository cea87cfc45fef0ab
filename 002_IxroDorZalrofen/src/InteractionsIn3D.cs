using UnityEngine;

namespace IxroDor.Zalrofen
{
    /// <summary>
    /// Taps on the bones in 3D: a tap that ends on a bone that may be clicked now is reported to the step manager.
    /// </summary>
    public class InteractionsIn3D : MonoBehaviour
    {
        public BaseStepManager StepManagerRef;
        public Camera WorldCamera;
        public Collider[] FemurColliders;
        public Collider[] TibiaColliders;

        public bool CanClickFemur;
        public bool CanClickTibia;

        void Update()
        {
            if (!Input.GetMouseButtonUp(0) || AnchorDragger.HadAnchorDragLastFrame || StepManagerRef == null)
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
