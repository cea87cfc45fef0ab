/*
 * Moves this marker to the input position while it is dragged, keeping each axis inside a fixed
 * world-space window; Recenter puts it back on the implant's pivot. WorkspaceNavigation rotates
 * the implant around this marker's RectTrans position. Start gets the input service from a
 * MainInstaller in the scene, so OnDrag depends on Start having run first.
 */
using UnityEngine;

namespace IxroDor.Pka
{
    public class PivotMarker : MonoBehaviour
    {
        [SerializeField]
        private Implant _implant;

        public RectTransform RectTrans;

        private IInputService _inputService;

        private void Start()
        {
            _inputService = FindObjectOfType<MainInstaller>().InputControl;
        }

        public void OnDrag()
        {
            Vector2 currentPosition = transform.position;
            var hitPosition = _inputService.GetPosition();

            print(hitPosition.ToString());
            
            // Each axis is checked separately. With the marker at (1, -1), a hit at (3, 0) gives
            // (1, 0): x falls outside [-2.5, 2.5] and keeps its old value, while y stays inside
            // [-3, 0.5].
            if (hitPosition.x < -2.5 || hitPosition.x > 2.5)
            {
                hitPosition = new Vector2(currentPosition.x, hitPosition.y);
            }

            
            if (hitPosition.y < -3f || hitPosition.y > 0.5)
            {
                hitPosition = new Vector2(hitPosition.x, currentPosition.y);
            }

            
            transform.position = hitPosition;
        }

        public void Recenter()
        {
            RectTrans.position = _implant.Pivot.position;
        }
    }
}
