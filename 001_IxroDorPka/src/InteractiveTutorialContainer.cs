/*
 * Holds, as a ScriptableObject asset, the ordered steps of an interactive tutorial. Each step is a
 * serializable struct whose private serialized fields are set in the Unity inspector and read
 * through getter-only properties. Steps hands out the list itself, so callers may add, remove or
 * replace steps, though no step has a setter.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace IxroDor.Pka
{
    public class InteractiveTutorialContainer : ScriptableObject
    {
        [SerializeField]
        private List<Step> _steps;

        public List<Step> Steps => _steps;

        /// <summary>
        /// Serializable lets Unity save each step inside the asset; because Step is a struct, a
        /// step taken from the list is a copy.
        /// </summary>
        [Serializable]
        public struct Step
        {
            [SerializeField]
            private int _id;
            /// <summary>
            /// TextArea gives this string and the next one a multi-line box in the inspector.
            /// </summary>
            [SerializeField]
            [TextArea]
            private string _text;
            [SerializeField]
            [TextArea]
            private string _moreInfo;
            [SerializeField]
            private bool _tibiaActive;
            [SerializeField]
            private Vector2 _implantPosition;
            [SerializeField]
            private float _implantRotation;
            [SerializeField]
            private Vector2 _pivotPosition;
            [SerializeField]
            private bool _trayActive;
            [SerializeField]
            private bool _showContinueButton;
            [SerializeField]
            private int _numberOfClicks;
            [SerializeField]
            private bool _displayThumbsUp;
            [SerializeField]
            private int _popupNumber;

            /// <summary>
            /// Each getter only reads its field, so a step's values change only by editing the
            /// asset or replacing the step in the list.
            /// </summary>
            public int ID { get { return _id; } }
            public string Text { get { return _text; } }
            public string MoreInfo { get { return _moreInfo; } }
            public bool TibiaActive { get { return _tibiaActive; } }
            public Vector2 ImplantPosition { get { return _implantPosition; } }
            public float ImplantRotation { get { return _implantRotation; } }
            public Vector2 PivotPosition { get { return _pivotPosition; } }
            public bool TrayActive { get { return _trayActive; } }
            public bool ShowContinueButton { get { return _showContinueButton; } }
            public int NumberOfClicks { get { return _numberOfClicks; } }
            public bool DisplayThumbsUp { get { return _displayThumbsUp; } }
            public int PopupNumber { get { return _popupNumber; } }
        }
    }
}
