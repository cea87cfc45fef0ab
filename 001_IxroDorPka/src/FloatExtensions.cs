using UnityEngine;

namespace IxroDor.Pka
{
    public static class FloatExtensions
    {
        // Whether the value lies within tolerance of the target.
        public static bool Approximately(this float value, float target, float tolerance)
        {
            return Mathf.Abs(value - target) <= tolerance;
        }
    }
}
