using UnityEngine;

namespace IxroDor.Pka
{
    public class GraphPoints : MonoBehaviour
    {
        // every flexion angle the graph knows, and the four sets (indices into it) of which it shows one
        private static int[] _angles = { 0, 10, 20, 30, 45, 60, 90, 110, 120 };
        private static int[][] _sets = { new[] { 0, 3, 5, 6, 8 }, new[] { 0, 2, 4, 6, 7 }, new[] { 1, 3, 5, 6 }, new[] { 0, 4, 6, 8 } };

        // the gap at every angle, in graph units, as GraphHelper last worked it out
        internal float[] Distances = new float[_angles.Length];
        internal int ActiveSet;

        // the angle index of the i-th angle of the active set, -1 past its end
        public int GetAngleIndexFromInSetIndex(int inSetIndex)
        {
            return inSetIndex < _sets[ActiveSet].Length ? _sets[ActiveSet][inSetIndex] : -1;
        }

        public int GetAngleVal(int angleIndex)
        {
            return _angles[angleIndex];
        }

        public float GetDistance(int angleIndex)
        {
            return Distances[angleIndex];
        }
    }
}
