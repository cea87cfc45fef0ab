/*
 * Keeps a last-in, first-out history of the implant's anchored position, its Euler rotation and
 * the marker's position; AddStep records a snapshot and GetPreviousStep removes the newest one.
 */
using System.Collections.Generic;
using UnityEngine;

namespace IxroDor.Pka
{
    public class Undo
    {
        private Stack<Data> _undoStack;

        public bool IsEmpty
        {
            get { return _undoStack.Count == 0; }
        }

        public Undo()
        {
            _undoStack = new Stack<Data>();
        }

        public struct Data
        {
            public Vector2 Position { get; set; }
            public Vector3 Rotation { get; set; }
            public Vector2 MarkerPosition { get; set; }

            public Data(Vector2 position, Vector3 rotation, Vector2 markerPosition)
            {
                Position = position;
                Rotation = rotation;
                MarkerPosition = markerPosition;
            }
        }

        public void AddStep(RectTransform transform, RectTransform markerTransform)
        {
            // Rotation is stored as Euler angles read from the world rotation, not the local one.
            Data data = new Data(transform.anchoredPosition, transform.rotation.eulerAngles, markerTransform.anchoredPosition);

            _undoStack.Push(data);
        }

        /// <summary>
        /// Stack.Pop throws on an empty stack, so callers check IsEmpty first, as TrayView does.
        /// </summary>
        public Data GetPreviousStep()
        {
            return _undoStack.Pop();
        }

        public void Reset()
        {
            _undoStack.Clear();
        }

    }
}
