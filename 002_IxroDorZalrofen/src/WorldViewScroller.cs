using System.Collections;
using UnityEngine;

namespace IxroDor.Zalrofen
{
    /// <summary>
    /// Moves the world camera between the views of the knee, which stand side by side.
    /// </summary>
    public class WorldViewScroller : MonoBehaviour
    {
        public Transform CameraRig;
        /// <summary>
        /// The view at each index, and where the camera stands to see it.
        /// </summary>
        public ViewModeId[] Views;
        public Vector3[] CameraPositions;
        public float ScrollTime = 0.4f;

        public ViewModeId ActiveView { get; private set; }
        public bool IsScrolling { get; private set; }

        public void SetToDefault()
        {
            StopAllCoroutines();
            IsScrolling = false;
            ActiveView = Views[0];
            CameraRig.position = CameraPositions[0];
        }

        public void ScrollToViewIndex(int index)
        {
            StopAllCoroutines();
            StartCoroutine(Scroll(index));
        }

        IEnumerator Scroll(int index)
        {
            IsScrolling = true;
            ActiveView = Views[index];
            Vector3 from = CameraRig.position;
            float started = Time.time;
            while (Time.time - started < ScrollTime)
            {
                CameraRig.position = Vector3.Lerp(from, CameraPositions[index], (Time.time - started) / ScrollTime);
                yield return null;
            }
            CameraRig.position = CameraPositions[index];
            IsScrolling = false;
        }
    }
}
