using UnityEngine;

namespace IxroDor.Zalrofen
{
    /// <summary>
    /// How far an implant may be rotated, per local axis in degrees (-180..180): x flexion/slope, y rotation, z varus/valgus.
    /// </summary>
    [CreateAssetMenu(fileName = "LimitationData", menuName = "Zalrofen/Limitation Data")]
    public class LimitationData : ScriptableObject
    {
        public Vector3 Min;
        public Vector3 Max;
    }
}
