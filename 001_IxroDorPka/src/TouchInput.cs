/*
 * Converts the first touch's screen position to a world point through the given camera, so a touch
 * must be active.
 */
using UnityEngine;

namespace IxroDor.Pka
{
    public class TouchInput  : IInputService
    {
        private Camera _mainCamera;
        public TouchInput(Camera mainCamera)
        {
            _mainCamera = mainCamera;
        }
        public Vector2 GetPosition()
        {
            return _mainCamera.ScreenToWorldPoint(Input.GetTouch(0).position);
        }
    }
}
