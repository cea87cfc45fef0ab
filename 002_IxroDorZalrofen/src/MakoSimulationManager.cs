using UnityEngine;

namespace IxroDor.Zalrofen
{
    /// <summary>
    /// Holds the mode the simulation runs in, for the parts that only look at it (swipes, keys).
    /// </summary>
    public class MakoSimulationManager : MonoBehaviour
    {
        public OperationMode Mode;
    }
}
