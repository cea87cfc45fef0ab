/*
 * Watches only the first touch. It notes where and when the touch began; when it ends at least
 * MinSwipeLength away, it raises the static OnSwipeDetected with a direction and a velocity.
 * Because the event is static, subscribers hear every SwipeManager instance.
 */
using UnityEngine;

namespace IxroDor.Zalrofen
{
    public enum Swipe
    {
        None,
        Up,
        Down,
        Left,
        Right,
        UpLeft,
        UpRight,
        DownLeft,
        DownRight,
    }

    /// <summary>
    /// Tells listeners when a finger swipes across the screen, in one of eight directions.
    /// </summary>
    public class SwipeManager : MonoBehaviour
    {
        public delegate void OnSwipeDetectedHandler(Swipe swipeDirection, Vector2 swipeVelocity);

        public static event OnSwipeDetectedHandler OnSwipeDetected;

        /// <summary>
        /// The shortest move, in screen pixels, that counts as a swipe.
        /// </summary>
        public float MinSwipeLength = 100f;

        Vector2 startPosition;
        float startTime;

        void Update()
        {
            if (Input.touchCount == 0)
            {
                return;
            }
            Touch touch = Input.GetTouch(0);
            if (touch.phase == TouchPhase.Began)
            {
                startPosition = touch.position;
                startTime = Time.time;
            }
            else if (touch.phase == TouchPhase.Ended)
            {
                Vector2 move = touch.position - startPosition;
                if (move.magnitude < MinSwipeLength || OnSwipeDetected == null)
                {
                    return;
                }
                // Velocity is in pixels per second; the Time.deltaTime floor avoids a zero divisor
                // when the touch began and ended in the same frame.
                OnSwipeDetected(GetDirection(move), move / Mathf.Max(Time.time - startTime, Time.deltaTime));
            }
        }

        static Swipe GetDirection(Vector2 move)
        {
            float angle = Mathf.Atan2(move.y, move.x) * Mathf.Rad2Deg;
            Swipe[] sectors = { Swipe.Right, Swipe.UpRight, Swipe.Up, Swipe.UpLeft, Swipe.Left, Swipe.DownLeft, Swipe.Down, Swipe.DownRight };
            // Atan2 gives -180 to 180 degrees; dividing by 45 and rounding gives -4 to 4, and
            // Repeat folds that into 0 to 7. Example: a move of (-100, -10) is about -174 degrees,
            // rounds to -4 and maps to 4, which is Left.
            int sector = (int)Mathf.Repeat(Mathf.Round(angle / 45f), 8f);
            return sectors[sector];
        }
    }
}
