/*
 * A serializable record of the femur and tibia implants in the coronal, transverse and sagittal
 * views at the start of a step, plus two capture flags and both sizes. Quaternion and Vector3 are
 * value types, so later moves of the transforms do not change a stored snapshot.
 */
using System;
using UnityEngine;

namespace IxroDor.Zalrofen
{
    /// <summary>
    /// The implants as they stand at the start of a step (pivot and implant, per view), so a step can be undone.
    /// </summary>
    [Serializable]
    public class SnapshotStepData
    {
        /// <summary>
        /// Fields with the Anchor prefix hold the pivot above each implant; the fields below
        /// without it hold the implant itself, one per view and bone.
        /// </summary>
        public Quaternion AnchorCoronalViewRootFemurImplantRotation;
        public Quaternion AnchorTransverseViewRootFemurImplantRotation;
        public Quaternion AnchorSaggitalViewRootFemurImplantRotation;
        public Quaternion AnchorCoronalViewRootTibiaImplantRotation;
        public Quaternion AnchorTransverseViewRootTibiaImplantRotation;
        public Quaternion AnchorSaggitalViewRootTibiaImplantRotation;
        public Vector3 AnchorCoronalViewRootFemurImplantPosition;
        public Vector3 AnchorTransverseViewRootFemurImplantPosition;
        public Vector3 AnchorSaggitalViewRootFemurImplantPosition;
        public Vector3 AnchorCoronalViewRootTibiaImplantPosition;
        public Vector3 AnchorTransverseViewRootTibiaImplantPosition;
        public Vector3 AnchorSaggitalViewRootTibiaImplantPosition;

        public Quaternion CoronalViewRootFemurImplantRotation;
        public Quaternion TransverseViewRootFemurImplantRotation;
        public Quaternion SaggitalViewRootFemurImplantRotation;
        public Quaternion CoronalViewRootTibiaImplantRotation;
        public Quaternion TransverseViewRootTibiaImplantRotation;
        public Quaternion SaggitalViewRootTibiaImplantRotation;
        public Vector3 CoronalViewRootFemurImplantPosition;
        public Vector3 TransverseViewRootFemurImplantPosition;
        public Vector3 SaggitalViewRootFemurImplantPosition;
        public Vector3 CoronalViewRootTibiaImplantPosition;
        public Vector3 TransverseViewRootTibiaImplantPosition;
        public Vector3 SaggitalViewRootTibiaImplantPosition;

        public bool CapturedExtension;
        public bool CapturedFlexion;
        public int TibiaSize;
        public int FemurSize;
    }
}
