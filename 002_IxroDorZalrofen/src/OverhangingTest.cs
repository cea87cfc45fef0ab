using UnityEngine;

namespace IxroDor.Zalrofen
{
    /// <summary>
    /// The step managers' reference to the implant overhang check; no step calls it yet.
    /// </summary>
    public class OverhangingTest : MonoBehaviour
    {
    }
}
