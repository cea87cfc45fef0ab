/*
 * Stores the tibia and femur implants, their settings and markers, and tracks which of the three
 * is current, along with the button roots and the ControlsLocked flag. Init sets tibia as current
 * and must run before anything reads the Current properties. SwitchCurrent swaps all three
 * together.
 */
using UnityEngine;

namespace IxroDor.Pka
{
    public class WorkspaceReferences : MonoBehaviour
    {
        [SerializeField]
        private Implant _tibiaImplant;
        [SerializeField]
        private ImplantSettings _tibiaImplantSettings;
        [SerializeField]
        private PivotMarker _tibiaMarker;
        [SerializeField]
        private Implant _femurImplant;
        [SerializeField]
        private ImplantSettings _femurImplantSettings;
        [SerializeField]
        private PivotMarker _femurMarker;

        public GameObject WorkspaceButtons;

        // reference to buttons for learn mode
        public GameObject WorkSpaceButtons_ClonedLearnMode;

        public bool ControlsLocked;

        public PivotMarker CurrentMarker
        {
            get;
            private set;
        }

        public Implant CurrentImplant { 
            get;
            private set;
        }

        public ImplantSettings CurrentImplantSettings
        {
            get;
            private set;
        }

        public void Init()
        {
            _tibiaImplant.IsFemur = false;
            _femurImplant.IsFemur = true;
            
            CurrentImplant = _tibiaImplant;
            CurrentImplantSettings = _tibiaImplantSettings;
            CurrentMarker = _tibiaMarker;
        }
        
        public void SwitchCurrent()
        {
            // The implant is swapped first, and settings and marker are then chosen from the new
            // implant's flag. Reordering these lines would pair them with the wrong implant.
            CurrentImplant = CurrentImplant.IsFemur ? _tibiaImplant : _femurImplant;
            CurrentImplantSettings =
                CurrentImplant.IsFemur ? _femurImplantSettings : _tibiaImplantSettings;
            CurrentMarker = CurrentImplant.IsFemur ? _femurMarker : _tibiaMarker;
        }
        
        public void UpdateImplantAndMarker(Undo.Data data)
        {
            // Restores a recorded undo state onto whichever implant and marker are current at the
            // time of the call.
            CurrentImplant.RectTrans.anchoredPosition = data.Position;
            CurrentImplant.RectTrans.rotation = Quaternion.Euler(data.Rotation);
            CurrentMarker.RectTrans.anchoredPosition = data.MarkerPosition;
        }

        public float FemurFlexionAngle()
        {
            // Subtracts a fixed 148 from the femur's z rotation and wraps values above 180. For
            // example, z 350 gives 202, which becomes -158, and z 100 gives -48.
            var angle = _femurImplant.RectTrans.eulerAngles.z - 148f;
            if (angle > 180f)
            {
                angle -= 360f;
            }

            return angle;
        }
    }
}
