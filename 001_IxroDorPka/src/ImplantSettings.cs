/*
 * Holds per-implant tuning values, exposed through getters only: a name, four borders for the
 * implant's anchored position, a translation step and a rotation step. WorkspaceNavigation checks
 * the borders before each move and uses the steps as the amounts to move and rotate.
 * WorkspaceController also copies TranslateStep into its cached increment vectors.
 */
using UnityEngine;

namespace IxroDor.Pka
{
    public class ImplantSettings : ScriptableObject
    {
        [SerializeField]
        private string _name;

        /// <summary>
        /// The borders are compared with the anchoredPosition before a step is applied, so a move
        /// can end up to one TranslateStep past a border.
        /// </summary>
        [Header("Translation")]
        [SerializeField]
        private float _leftBorder;

        [SerializeField]
        private float _rightBorder;

        [SerializeField]
        private float _topBorder;

        [SerializeField]
        private float _bottomBorder;

        [Space]
        [SerializeField]
        private float _translateStep;

        [Header("Rotation")]
        [SerializeField]
        private float _rotateStep;

        public string Name
        {
            get { return _name;}
        }

        public float LeftBorder
        {
            get { return _leftBorder; }
        }

        public float RightBorder
        {
            get { return _rightBorder; }
        }

        public float TopBorder
        {
            get { return _topBorder; }
        }

        public float BottomBorder
        {
            get { return _bottomBorder; }
        }

        public float TranslateStep
        {
            get { return _translateStep; }
        }

        public float RotateStep
        {
            get { return _rotateStep; }
        }
    }
}
