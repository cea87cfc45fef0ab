/*
 * Abstract driver for an operation's step sequence. Subclasses implement navigation, reset, action
 * handling and the anchors and implant movers each bone uses, while this base holds the scene
 * references and the active step. CurrentStepIndex starts at -1, meaning no step is active, and
 * otherwise indexes StepDataRef.Steps. ApplyCSG reruns every configured plane cut, and
 * HelperSetAnchorToViewBone places the visual anchors at the implant positions for each view.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace IxroDor.Zalrofen
{
    public abstract class BaseStepManager : MonoBehaviour
    {
        public PrepareImportedModel ModelDataRef;
        public OverhangingTest OverhangTestRef;
        public InteractionsIn3D Interactions3DRef;
        public AnchorDragger AnchorManagementRef;
        public AppStartup AppStartupRef;

        public StepManagerUI StepManagerUI;
        public EndScreen EndScreenUI;

        public PlaneCSG[] CSG;

        public StepData StepDataRef;
        /// <summary>
        /// -1 means no step; any other value must be a valid index into StepDataRef.Steps, because
        /// CurrentStepActive indexes the array directly.
        /// </summary>
        protected int CurrentStepIndex = -1;

        public StepData.SingleStep CurrentStepActive
        {
            get
            {
                if (CurrentStepIndex == -1)
                    return null;

                return StepDataRef.Steps[CurrentStepIndex];
            }
        }

        /// <summary>
        /// Does nothing when CSG is null or empty; otherwise applies each cut in array order.
        /// </summary>
        public void ApplyCSG()
        {
            if (CSG == null)
                return;

            if (CSG.Length == 0)
                return;

            for (int i = 0; i < CSG.Length; i++ )
            {
                CSG[i].ApplyCSG();
            }
        }

        public abstract void SetDefault();
        public abstract void Next();
        public abstract void Previous();
        public abstract void Reset();
        public virtual void Finish() { }

        /// <summary>
        /// Receives UI events from the screens; for example, the BaseOpUI size handlers pass the
        /// new implant size as data.
        /// </summary>
        public abstract void OnStepActionPerformed(OpStepActionId id, System.Object data = null);
        public virtual GameObject[] GetImplantMovers() { return null; }
        public abstract GameObject[] GetAnchorsForTibia();
        public abstract GameObject[] GetAnchorsForFemur();

        /// <summary>
        /// Index 0 of MoveImplantTibia and MoveImplantFemur is used for the coronal view. In PreOp
        /// and PreOpTestMode, indices 1 and 2 are transverse and sagittal, so both arrays need
        /// three entries; in other modes index 1 is sagittal and two entries are enough. Each
        /// anchor is placed at the world position of the mover's parent.
        /// </summary>
        public void HelperSetAnchorToViewBone(ViewModeId viewid)
        {
            var tibiaObject = ModelDataRef.MoveImplantTibia[0].transform.parent.gameObject;
            var femurObject = ModelDataRef.MoveImplantFemur[0].transform.parent.gameObject;
            AnchorManagementRef.SetVisualAnchorFrom3D(femurObject.transform.position, ViewModeId.Coronal, AnchorDragger.AnchorId.Femur);
            AnchorManagementRef.SetVisualAnchorFrom3D(tibiaObject.transform.position, ViewModeId.Coronal, AnchorDragger.AnchorId.Tibia);

            if (AppStartupRef.ActiveMode == OperationMode.PreOp || AppStartupRef.ActiveMode == OperationMode.PreOpTestMode)
            {
                tibiaObject = ModelDataRef.MoveImplantTibia[1].transform.parent.gameObject;
                femurObject = ModelDataRef.MoveImplantFemur[1].transform.parent.gameObject;
                AnchorManagementRef.SetVisualAnchorFrom3D(femurObject.transform.position, ViewModeId.Transverse, AnchorDragger.AnchorId.Femur);
                AnchorManagementRef.SetVisualAnchorFrom3D(tibiaObject.transform.position, ViewModeId.Transverse, AnchorDragger.AnchorId.Tibia);

                tibiaObject = ModelDataRef.MoveImplantTibia[2].transform.parent.gameObject;
                femurObject = ModelDataRef.MoveImplantFemur[2].transform.parent.gameObject;
                AnchorManagementRef.SetVisualAnchorFrom3D(femurObject.transform.position, ViewModeId.Saggital, AnchorDragger.AnchorId.Femur);
                AnchorManagementRef.SetVisualAnchorFrom3D(tibiaObject.transform.position, ViewModeId.Saggital, AnchorDragger.AnchorId.Tibia);
            }
            else
            {
                tibiaObject = ModelDataRef.MoveImplantTibia[1].transform.parent.gameObject;
                femurObject = ModelDataRef.MoveImplantFemur[1].transform.parent.gameObject;
                AnchorManagementRef.SetVisualAnchorFrom3D(femurObject.transform.position, ViewModeId.Saggital, AnchorDragger.AnchorId.Femur);
                AnchorManagementRef.SetVisualAnchorFrom3D(tibiaObject.transform.position, ViewModeId.Saggital, AnchorDragger.AnchorId.Tibia);
            }
        }

        public abstract ImplantViewEditorModeId GetActiveViewAndBoneBeingManipulated();
    }
}
