/*
 * Converts the current mouse position from screen space to a world point through the given camera,
 * dropping z.
 */
using UnityEngine;

namespace IxroDor.Pka
{
    public class MouseInput : IInputService
    {
        private Camera _mainCamera;
        public MouseInput(Camera mainCamera)
        {
            _mainCamera = mainCamera;
        }
        public Vector2 GetPosition()
        {
            return _mainCamera.ScreenToWorldPoint(Input.mousePosition);
        }
    }
}
