/*
 * Applies rotation and translation steps to an implant and records each change through Undo before
 * it is made. Rotation turns the implant around the pivot marker's world position. Translation
 * moves the implant and the marker together, but only while the border check for that direction
 * passes. Construct must provide Undo and GraphHelper before any other call.
 */
using UnityEngine;

namespace IxroDor.Pka
{
    public class WorkspaceNavigation
    {
        public enum Rotation
        {
            Left,
            Right
        }

        public enum Translation
        {
            Up,
            Down,
            Left,
            Right
        }

        private Undo _undo;

        private GraphHelper _graphHelper;


        internal void Construct(Undo undo, GraphHelper graphHelper)
        {
            _undo = undo;
            _graphHelper = graphHelper;
        }

        public void RotateImplant(Rotation direction, Implant implant, ImplantSettings settings, PivotMarker marker)
        {
            var rotateAmount = settings.RotateStep;
            // The step is recorded before rotating, so undo restores the earlier state.
            _undo.AddStep(implant.RectTrans, marker.RectTrans);
            if (direction == Rotation.Right)
            {
                // Right turns by a negative angle around the z axis, Left by a positive one, each
                // by RotateStep degrees.
                rotateAmount = -rotateAmount;
            }

            implant.RectTrans.RotateAround(marker.RectTrans.position, Vector3.forward, rotateAmount);
        }

        public void TranslateImplant(Translation direction, Implant implant, ImplantSettings settings, PivotMarker marker)
        {
            var valid = false; // indicates the translation is within our defined borders
            var increment = new Vector2();

            switch (direction)
            {
                case Translation.Up:
                    // Each direction checks only its own axis against its border, using the
                    // position before the move. For example, with TopBorder 10, step 4 and y 8,
                    // the check passes and y becomes 12.
                    valid = implant.RectTrans.anchoredPosition.y < settings.TopBorder;
                    increment = new Vector2(0, settings.TranslateStep);
                    break;
                case Translation.Down:
                    valid = implant.RectTrans.anchoredPosition.y > settings.BottomBorder;
                    increment = new Vector2(0, -settings.TranslateStep);
                    break;
                case Translation.Left:
                    valid = implant.RectTrans.anchoredPosition.x > settings.LeftBorder;
                    increment = new Vector2(-settings.TranslateStep, 0);
                    break;
                case Translation.Right:
                    valid = implant.RectTrans.anchoredPosition.x < settings.RightBorder;
                    increment = new Vector2(settings.TranslateStep, 0);
                    break;
            }

            // A blocked move adds no undo step and changes nothing.
            if (valid)
            {
                _undo.AddStep(implant.RectTrans, marker.RectTrans);
                implant.RectTrans.anchoredPosition += increment;
                // The marker gets the same increment, so it stays at the same spot relative to the
                // implant.
                marker.RectTrans.anchoredPosition += increment;
            }
        }

        public void AddUndoStep(RectTransform transform, RectTransform markerTransform)
        {
            _undo.AddStep(transform, markerTransform);
        }


        public void ResetUndo()
        {
            _undo.Reset();
        }


        public void ChangeProudness(Implant implant, float step)
        {
            var transform = implant.RectTrans;
            // TransformDirection turns (0, step) into world space, so the implant moves along its
            // own rotated up axis rather than straight up the screen.
            transform.position = transform.position + transform.TransformDirection(new Vector2(0, step));
            _graphHelper.UpdateState(implant.transform);
        }
    }
}
