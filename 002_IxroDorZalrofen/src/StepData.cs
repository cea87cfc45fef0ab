/*
 * A ScriptableObject asset, made from the editor's create menu, that holds the ordered list of
 * tutorial steps. Each SingleStep sets the step's text, its view, its active bone, the expected
 * control with a tap count, and what the user may see, click or drag during it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace IxroDor.Zalrofen
{
    /// <summary>
    /// The scripted steps of a tutorial: what each step says, which view and bone it works on and which control it asks for.
    /// </summary>
    [CreateAssetMenu(fileName = "StepData", menuName = "Zalrofen/Step Data")]
    public class StepData : ScriptableObject
    {
        /// <summary>
        /// Unity stores enum fields as their integer value, so inserting or reordering members in
        /// any of these enums changes the meaning of steps already saved in assets.
        /// </summary>
        public enum StepType
        {
            Action,
            Info,
            /// <summary>
            /// Message is an alias with the same value as Info, so a step saved as either reads
            /// back identically.
            /// </summary>
            Message = Info,
        }

        public enum StepView
        {
            Coronal,
            Sagittal,
            Transverse,
            Help,
        }

        public enum StepActiveBoneId
        {
            None,
            Femur,
            Tibia,
            Both,
        }

        public enum DPadId
        {
            None,
            Up,
            Down,
            Left,
            Right,
            RotLeft,
            RotRight,
            FemurSizeUp,
            FemurSizeDown,
            TibiaSizeUp,
            TibiaSizeDown,
            Capture,
            BottomUp,
            BottomDown,
            BottomRotLeft,
            BottomRotRight,
        }

        public enum HighlightUiId
        {
            None,
            DPad,
            FemurAngle,
            FemurResect,
            TibiaAngle,
            TibiaResect,
            FemurSize,
            TibiaSize,
            LimbFlexion,
            LimbVarus,
            PlannedVarus,
        }

        [Serializable]
        public class SingleStep
        {
            public int id;
            public StepType Type;
            [TextArea]
            public string Textbox;
            public StepView View;
            public StepActiveBoneId Bone;
            public int Taps;
            public DPadId DPad;
            public HighlightUiId[] HighlightUi;
            public StepActiveBoneId Flashing;
            public bool CanClickFemur;
            public bool CanClickTibia;
            public bool femurSizeVisible;
            public bool tibiaSizeVisible;
            public bool anchorVisible;
            public bool canDragAnchor;
            public string femurAnchorRefTarget;
            public string tibiaAnchorRefTarget;
            public string resetFemurAnchorTo;
            public float flxAngle;
            public float varusAngle;
        }

        /// <summary>
        /// Initialised so that a new asset starts with an empty list rather than null.
        /// </summary>
        public List<SingleStep> Steps = new List<SingleStep>();
    }
}
