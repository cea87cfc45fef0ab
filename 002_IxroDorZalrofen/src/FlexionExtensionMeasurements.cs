using UnityEngine;

namespace IxroDor.Zalrofen
{
    /// <summary>
    /// The joint gaps (mm) of dynamic joint balancing, medial and lateral, in extension and in flexion. A gap is the bone
    /// the plan cuts off (the femur's distal cut in extension, its posterior cut in flexion, and the tibial cut) less what
    /// the components put back, opened on one side and closed on the other by the limb's varus/valgus: the limb turns
    /// about the middle of the joint line, so each compartment, half the condylar distance from it, moves by that
    /// distance times the tangent of the angle. A positive limb angle is valgus (as the limb box names it) and opens the
    /// medial side. The learn mode shows the scripted values instead; in the test a move of an implant changes the gaps
    /// by what it changes the cuts under them.
    /// </summary>
    public class FlexionExtensionMeasurements
    {
        public static FlexionExtensionMeasurements Instance = new FlexionExtensionMeasurements();

        /// <summary>
        /// What the femoral component puts back of the bone cut distally and posteriorly, mm.
        /// </summary>
        public float FemoralComponentThickness = 9f;
        /// <summary>
        /// What the tibial tray and insert put back of the bone cut, mm.
        /// </summary>
        public float TibialComponentThickness = 9f;
        /// <summary>
        /// From the middle of the medial compartment to the middle of the lateral one, mm.
        /// </summary>
        public float CompartmentDistance = 40f;

        public float ExtensionMedial;
        public float ExtensionLateral;
        public float FlexionMedial;
        public float FlexionLateral;

        public float LastSetCaptureBox_ExtensionM;
        public float LastSetCaptureBox_ExtensionL;
        public float LastSetCaptureBox_FlexionM;
        public float LastSetCaptureBox_FlexionL;

        public bool HasUpdatedExtensionOnce;
        public bool HasUpdatedFlexionOnce;

        // The resection depths the extension and the flexion gaps stand for.
        float distalM, distalL, extensionTibiaM, extensionTibiaL;
        float posteriorM, posteriorL, flexionTibiaM, flexionTibiaL;
        // The gaps and tibial resection depths before a tibial adjustment.
        float copyExtensionM, copyExtensionL, copyExtensionTibiaM, copyExtensionTibiaL;
        float copyFlexionM, copyFlexionL, copyFlexionTibiaM, copyFlexionTibiaL;

        public void Clear()
        {
            ExtensionMedial = ExtensionLateral = FlexionMedial = FlexionLateral = 0f;
            LastSetCaptureBox_ExtensionM = LastSetCaptureBox_ExtensionL = LastSetCaptureBox_FlexionM = LastSetCaptureBox_FlexionL = 0f;
            HasUpdatedExtensionOnce = false;
            HasUpdatedFlexionOnce = false;
        }

        public void UpdateExtension(float limbVarus, JointMeasurements measurements)
        {
            ExtensionMedial = Gap(measurements.FemurRDDistalMedial, measurements.TibialRDMedial) + Opening(limbVarus);
            ExtensionLateral = Gap(measurements.FemurRDDistalLateral, measurements.TibialRDLateral) - Opening(limbVarus);
            HasUpdatedExtensionOnce = true;
            KeepExtensionResections(measurements);
        }

        public void UpdateFlexion(float limbVarus, JointMeasurements measurements)
        {
            FlexionMedial = Gap(measurements.FemurRDPosteriorMedial, measurements.TibialRDMedial) + Opening(limbVarus);
            FlexionLateral = Gap(measurements.FemurRDPosteriorLateral, measurements.TibialRDLateral) - Opening(limbVarus);
            HasUpdatedFlexionOnce = true;
            KeepFlexionResections(measurements);
        }

        float Gap(float femurResection, float tibiaResection)
        {
            return femurResection - FemoralComponentThickness + tibiaResection - TibialComponentThickness;
        }

        /// <summary>
        /// How far the medial compartment opens (and the lateral closes) at this limb valgus, degrees.
        /// </summary>
        float Opening(float limbVarus)
        {
            return CompartmentDistance / 2f * Mathf.Tan(limbVarus * Mathf.Deg2Rad);
        }

        /// <summary>
        /// The scripted gaps and captured values of the learn step and action.
        /// </summary>
        public void ApplyCustomValues(JointMeasurements measurements)
        {
            if (measurements.CustomExtensionMedial != null)
            {
                ExtensionMedial = measurements.CustomExtensionMedial.Value;
                ExtensionLateral = measurements.CustomExtensionLateral.Value;
                HasUpdatedExtensionOnce = true;
            }
            if (measurements.CustomFlexionMedial != null)
            {
                FlexionMedial = measurements.CustomFlexionMedial.Value;
                FlexionLateral = measurements.CustomFlexionLateral.Value;
                HasUpdatedFlexionOnce = true;
            }
            if (measurements.CustomCapturedExtensionMedial != null)
            {
                LastSetCaptureBox_ExtensionM = measurements.CustomCapturedExtensionMedial.Value;
                LastSetCaptureBox_ExtensionL = measurements.CustomCapturedExtensionLateral.Value;
            }
            if (measurements.CustomCapturedFlexionMedial != null)
            {
                LastSetCaptureBox_FlexionM = measurements.CustomCapturedFlexionMedial.Value;
                LastSetCaptureBox_FlexionL = measurements.CustomCapturedFlexionLateral.Value;
            }
        }

        /// <summary>
        /// Keeps the resection depths as they are before an implant moves: the gaps follow the move from these.
        /// </summary>
        public void SaveCurrentValues(IntraOpUI ui)
        {
            JointMeasurements.Instance.MeasureDistances(ui, ui.BestUpdatedLimpVarus);
            KeepExtensionResections(JointMeasurements.Instance);
            KeepFlexionResections(JointMeasurements.Instance);
        }

        /// <summary>
        /// The gaps and tibial cut before the tibial component turns.
        /// </summary>
        public void SaveCopiesOfFlexion()
        {
            copyFlexionM = FlexionMedial;
            copyFlexionL = FlexionLateral;
            copyFlexionTibiaM = JointMeasurements.Instance.TibialRDMedial;
            copyFlexionTibiaL = JointMeasurements.Instance.TibialRDLateral;
        }

        public void SaveCopiesOfExtension()
        {
            copyExtensionM = ExtensionMedial;
            copyExtensionL = ExtensionLateral;
            copyExtensionTibiaM = JointMeasurements.Instance.TibialRDMedial;
            copyExtensionTibiaL = JointMeasurements.Instance.TibialRDLateral;
        }

        /// <summary>
        /// Each gap opens by as much as the cuts under it grew since the gaps were worked out (from the last measured
        /// resection depths); the gaps then stand for these depths.
        /// </summary>
        public void ApplyOffsetCorrections(IntraOpUI ui)
        {
            JointMeasurements m = JointMeasurements.Instance;
            if (HasUpdatedExtensionOnce)
            {
                ExtensionMedial += m.FemurRDDistalMedial - distalM + m.TibialRDMedial - extensionTibiaM;
                ExtensionLateral += m.FemurRDDistalLateral - distalL + m.TibialRDLateral - extensionTibiaL;
            }
            if (HasUpdatedFlexionOnce)
            {
                FlexionMedial += m.FemurRDPosteriorMedial - posteriorM + m.TibialRDMedial - flexionTibiaM;
                FlexionLateral += m.FemurRDPosteriorLateral - posteriorL + m.TibialRDLateral - flexionTibiaL;
            }
            KeepExtensionResections(m);
            KeepFlexionResections(m);
        }

        /// <summary>
        /// A turn of the tibial component changes both gaps of a side by what it changes the tibial cut on that side,
        /// from the copies kept before the turn.
        /// </summary>
        public void ApplyOffsetCorrectionsForTibiaAdjustments(IntraOpUI ui)
        {
            JointMeasurements m = JointMeasurements.Instance;
            if (HasUpdatedExtensionOnce)
            {
                ExtensionMedial = copyExtensionM + m.TibialRDMedial - copyExtensionTibiaM;
                ExtensionLateral = copyExtensionL + m.TibialRDLateral - copyExtensionTibiaL;
            }
            if (HasUpdatedFlexionOnce)
            {
                FlexionMedial = copyFlexionM + m.TibialRDMedial - copyFlexionTibiaM;
                FlexionLateral = copyFlexionL + m.TibialRDLateral - copyFlexionTibiaL;
            }
            KeepExtensionResections(m);
            KeepFlexionResections(m);
        }

        void KeepExtensionResections(JointMeasurements m)
        {
            distalM = m.FemurRDDistalMedial;
            distalL = m.FemurRDDistalLateral;
            extensionTibiaM = m.TibialRDMedial;
            extensionTibiaL = m.TibialRDLateral;
        }

        void KeepFlexionResections(JointMeasurements m)
        {
            posteriorM = m.FemurRDPosteriorMedial;
            posteriorL = m.FemurRDPosteriorLateral;
            flexionTibiaM = m.TibialRDMedial;
            flexionTibiaL = m.TibialRDLateral;
        }

        /// <summary>
        /// The gaps rounded to whole millimetres, as the intra-op boxes show them (a gap that rounds to nothing shows
        /// 0mm, not -0mm).
        /// </summary>
        public FlexionExtensionMeasurements MakeCopyWithRoundedIntraop()
        {
            return new FlexionExtensionMeasurements
            {
                ExtensionMedial = BaseOpUI.GetRoundedToNearestInteger(ExtensionMedial) + 0f,
                ExtensionLateral = BaseOpUI.GetRoundedToNearestInteger(ExtensionLateral) + 0f,
                FlexionMedial = BaseOpUI.GetRoundedToNearestInteger(FlexionMedial) + 0f,
                FlexionLateral = BaseOpUI.GetRoundedToNearestInteger(FlexionLateral) + 0f,
                LastSetCaptureBox_ExtensionM = BaseOpUI.GetRoundedToNearestInteger(LastSetCaptureBox_ExtensionM) + 0f,
                LastSetCaptureBox_ExtensionL = BaseOpUI.GetRoundedToNearestInteger(LastSetCaptureBox_ExtensionL) + 0f,
                LastSetCaptureBox_FlexionM = BaseOpUI.GetRoundedToNearestInteger(LastSetCaptureBox_FlexionM) + 0f,
                LastSetCaptureBox_FlexionL = BaseOpUI.GetRoundedToNearestInteger(LastSetCaptureBox_FlexionL) + 0f,
                HasUpdatedExtensionOnce = HasUpdatedExtensionOnce,
                HasUpdatedFlexionOnce = HasUpdatedFlexionOnce,
            };
        }
    }
}
