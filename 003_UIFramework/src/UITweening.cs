/*
 * Computes an eased in-between value of a float, vector or colour during a transition. Each
 * GetValue overload turns the time elapsed since timeStarted into a 0..1 share through Progress,
 * reshapes it with the curve picked by type, and passes it to Unity's unclamped lerp. Because that
 * lerp is unclamped, curves that leave 0..1 (elastic, back) carry the value past either end state.
 */
using UnityEngine;

namespace UIFramework
{
    /// <summary>
    /// Values between two states at the current time of a transition, eased by the transition's curve
    /// </summary>
    public static class UITweening
    {
        /// <summary>
        /// Example: from 0 to 100, CubicEaseIn, started at 10 s, length 2. At Time.time 11 the
        /// share is 0.5, eased to 0.125, which gives 12.5.
        /// </summary>
        public static float GetValue(float from, float to, UITransitionTypeId type, float timeStarted, float timeLength)
        {
            return Mathf.LerpUnclamped(from, to, Progress(type, timeStarted, timeLength));
        }

        public static Vector2 GetValue(Vector2 from, Vector2 to, UITransitionTypeId type, float timeStarted, float timeLength)
        {
            return Vector2.LerpUnclamped(from, to, Progress(type, timeStarted, timeLength));
        }

        public static Vector3 GetValue(Vector3 from, Vector3 to, UITransitionTypeId type, float timeStarted, float timeLength)
        {
            return Vector3.LerpUnclamped(from, to, Progress(type, timeStarted, timeLength));
        }

        public static Color GetValue(Color from, Color to, UITransitionTypeId type, float timeStarted, float timeLength)
        {
            return Color.LerpUnclamped(from, to, Progress(type, timeStarted, timeLength));
        }

        /// <summary>
        /// The eased share of the way from start to end; the time is held at the end once the length has passed
        /// </summary>
        static float Progress(UITransitionTypeId type, float timeStarted, float timeLength)
        {
            // A zero or negative length counts as finished, which also avoids dividing by zero.
            // Time before the start clamps to 0.
            float t = timeLength <= 0f ? 1f : Mathf.Clamp01((Time.time - timeStarted) / timeLength);
            return Ease(type, t);
        }

        static float Ease(UITransitionTypeId type, float t)
        {
            switch (type)
            {
                case UITransitionTypeId.CubicEaseIn: return t * t * t;
                // Each out curve is the in curve mirrored, 1 − in(1 − t).
                case UITransitionTypeId.CubicEaseOut: return 1f - Mathf.Pow(1f - t, 3);
                case UITransitionTypeId.CubicEaseInOut: return InOut(t, 3);
                case UITransitionTypeId.QuadraticEaseIn: return t * t;
                case UITransitionTypeId.QuadraticEaseOut: return 1f - Mathf.Pow(1f - t, 2);
                case UITransitionTypeId.QuadraticEaseInOut: return InOut(t, 2);
                case UITransitionTypeId.QuarticEaseIn: return Mathf.Pow(t, 4);
                case UITransitionTypeId.QuarticEaseOut: return 1f - Mathf.Pow(1f - t, 4);
                case UITransitionTypeId.QuarticEaseInOut: return InOut(t, 4);
                case UITransitionTypeId.QuinticEaseIn: return Mathf.Pow(t, 5);
                case UITransitionTypeId.QuinticEaseOut: return 1f - Mathf.Pow(1f - t, 5);
                case UITransitionTypeId.QuinticEaseInOut: return InOut(t, 5);
                case UITransitionTypeId.ElasticEaseIn: return 1f - ElasticOut(1f - t);
                case UITransitionTypeId.ElasticEaseOut: return ElasticOut(t);
                // The in-out forms run the in curve at double speed over the first half and the
                // out curve over the second, each at half height, so t 0.5 lands on 0.5.
                case UITransitionTypeId.ElasticEaseInOut: return t < 0.5f ? (1f - ElasticOut(1f - 2f * t)) / 2f : (1f + ElasticOut(2f * t - 1f)) / 2f;
                case UITransitionTypeId.BounceEaseIn: return 1f - BounceOut(1f - t);
                case UITransitionTypeId.BounceEaseOut: return BounceOut(t);
                case UITransitionTypeId.BounceEaseInOut: return t < 0.5f ? (1f - BounceOut(1f - 2f * t)) / 2f : (1f + BounceOut(2f * t - 1f)) / 2f;
                case UITransitionTypeId.SineEaseIn: return 1f - Mathf.Cos(t * Mathf.PI / 2f);
                case UITransitionTypeId.SineEaseOut: return Mathf.Sin(t * Mathf.PI / 2f);
                case UITransitionTypeId.SineEaseInOut: return (1f - Mathf.Cos(t * Mathf.PI)) / 2f;
                case UITransitionTypeId.CircularEaseIn: return 1f - Mathf.Sqrt(1f - t * t);
                case UITransitionTypeId.CircularEaseOut: return Mathf.Sqrt(1f - (t - 1f) * (t - 1f));
                case UITransitionTypeId.CircularEaseInOut: return t < 0.5f ? (1f - Mathf.Sqrt(1f - 4f * t * t)) / 2f : (1f + Mathf.Sqrt(1f - Mathf.Pow(2f - 2f * t, 2))) / 2f;
                // 2^(10(t−1)) is still about 0.001 at t 0, so the ends are pinned to an exact 0
                // and 1.
                case UITransitionTypeId.ExpotentialEaseIn: return t <= 0f ? 0f : Mathf.Pow(2f, 10f * (t - 1f));
                case UITransitionTypeId.ExpotentialEaseOut: return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
                case UITransitionTypeId.ExpotentialEaseInOut: return t <= 0f || t >= 1f ? t : t < 0.5f ? Mathf.Pow(2f, 20f * t - 10f) / 2f : (2f - Mathf.Pow(2f, 10f - 20f * t)) / 2f;
                // At t 0.5, BackIn gives 0.25 × (2.70158 × 0.5 − 1.70158) ≈ −0.088, which dips
                // below the start state before it reaches 1.
                case UITransitionTypeId.BackEaseIn: return BackIn(t, 1.70158f);
                case UITransitionTypeId.BackEaseOut: return 1f - BackIn(1f - t, 1.70158f);
                case UITransitionTypeId.BackEaseInOut: return t < 0.5f ? BackIn(2f * t, 1.70158f * 1.525f) / 2f : (2f - BackIn(2f - 2f * t, 1.70158f * 1.525f)) / 2f;
                default: return t;
            }
        }

        static float InOut(float t, int power)
        {
            // With power 2, t 0.25 gives 0.5² / 2 = 0.125 and t 0.75 gives 1 − 0.125 = 0.875.
            return t < 0.5f ? Mathf.Pow(2f * t, power) / 2f : 1f - Mathf.Pow(2f - 2f * t, power) / 2f;
        }

        static float ElasticOut(float t)
        {
            const float period = 0.3f;
            // The ends return t exactly. Between them, a sine with period 0.3, damped by 2^(−10t),
            // swings around 1.
            return t <= 0f || t >= 1f ? t : Mathf.Pow(2f, -10f * t) * Mathf.Sin((t - period / 4f) * 2f * Mathf.PI / period) + 1f;
        }

        static float BounceOut(float t)
        {
            // Four arcs of equal steepness, each later one shifted in time and lifted. The last
            // one ends at t 1 with 7.5625 × (0.125/2.75)² + 0.984375 = 1.
            if (t < 1f / 2.75f)
            {
                return 7.5625f * t * t;
            }
            if (t < 2f / 2.75f)
            {
                t -= 1.5f / 2.75f;
                return 7.5625f * t * t + 0.75f;
            }
            if (t < 2.5f / 2.75f)
            {
                t -= 2.25f / 2.75f;
                return 7.5625f * t * t + 0.9375f;
            }
            t -= 2.625f / 2.75f;
            return 7.5625f * t * t + 0.984375f;
        }

        static float BackIn(float t, float overshoot)
        {
            // The result is negative while t < overshoot/(overshoot+1).
            return t * t * ((overshoot + 1f) * t - overshoot);
        }
    }
}
