namespace IxroDor.Zalrofen
{
    /// <summary>
    /// The joint gaps (mm) of dynamic joint balancing, medial and lateral, in extension and in flexion: the bone the
    /// plan resects (femur distal or posterior, and tibia) less what the components fill, opened on one side and
    /// closed on the other by the limb's varus/valgus. The learn mode shows the scripted values instead.
    /// </summary>
    public class FlexionExtensionMeasurements
    {
        public static FlexionExtensionMeasurements Instance = new FlexionExtensionMeasurements();

        /// <summary>
        /// What the femoral component and the tibial insert fill in one compartment, mm.
        /// </summary>
        public float ComponentThickness = 18f;
        /// <summary>
        /// How far a compartment opens (and the other closes) per degree of limb valgus, mm.
        /// </summary>
        public float OpeningPerDegree = 1f;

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

        float savedDistalM, savedDistalL, savedPosteriorM, savedPosteriorL, savedTibiaM, savedTibiaL;
        float copyExtensionM, copyExtensionL, copyFlexionM, copyFlexionL;

        public void Clear()
        {
            ExtensionMedial = ExtensionLateral = FlexionMedial = FlexionLateral = 0f;
            LastSetCaptureBox_ExtensionM = LastSetCaptureBox_ExtensionL = LastSetCaptureBox_FlexionM = LastSetCaptureBox_FlexionL = 0f;
            HasUpdatedExtensionOnce = false;
            HasUpdatedFlexionOnce = false;
        }

        public void UpdateExtension(float limbVarus, JointMeasurements measurements)
        {
            ExtensionMedial = measurements.FemurRDDistalMedial + measurements.TibialRDMedial - ComponentThickness + limbVarus * OpeningPerDegree;
            ExtensionLateral = measurements.FemurRDDistalLateral + measurements.TibialRDLateral - ComponentThickness - limbVarus * OpeningPerDegree;
            HasUpdatedExtensionOnce = true;
        }

        public void UpdateFlexion(float limbVarus, JointMeasurements measurements)
        {
            FlexionMedial = measurements.FemurRDPosteriorMedial + measurements.TibialRDMedial - ComponentThickness + limbVarus * OpeningPerDegree;
            FlexionLateral = measurements.FemurRDPosteriorLateral + measurements.TibialRDLateral - ComponentThickness - limbVarus * OpeningPerDegree;
            HasUpdatedFlexionOnce = true;
        }

        /// <summary>
        /// The scripted gaps and captured values of the learn step, where it has them.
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
                LastSetCaptureBox_FlexionM = measurements.CustomCapturedFlexionMedial.Value;
                LastSetCaptureBox_FlexionL = measurements.CustomCapturedFlexionLateral.Value;
            }
        }

        /// <summary>
        /// Keeps the resection depths before an implant moves, so the gaps can follow the move.
        /// </summary>
        public void SaveCurrentValues(IntraOpUI ui)
        {
            JointMeasurements.Instance.MeasureDistances(ui, ui.BestUpdatedLimpVarus);
            SaveResections(JointMeasurements.Instance);
        }

        public void SaveCopiesOfFlexion()
        {
            copyFlexionM = FlexionMedial;
            copyFlexionL = FlexionLateral;
            SaveResections(JointMeasurements.Instance);
        }

        public void SaveCopiesOfExtension()
        {
            copyExtensionM = ExtensionMedial;
            copyExtensionL = ExtensionLateral;
            SaveResections(JointMeasurements.Instance);
        }

        /// <summary>
        /// A gap grows by as much as the resection under it grew since the values were saved.
        /// </summary>
        public void ApplyOffsetCorrections(IntraOpUI ui)
        {
            JointMeasurements m = JointMeasurements.Instance;
            if (HasUpdatedExtensionOnce)
            {
                ExtensionMedial += m.FemurRDDistalMedial - savedDistalM + m.TibialRDMedial - savedTibiaM;
                ExtensionLateral += m.FemurRDDistalLateral - savedDistalL + m.TibialRDLateral - savedTibiaL;
            }
            if (HasUpdatedFlexionOnce)
            {
                FlexionMedial += m.FemurRDPosteriorMedial - savedPosteriorM + m.TibialRDMedial - savedTibiaM;
                FlexionLateral += m.FemurRDPosteriorLateral - savedPosteriorL + m.TibialRDLateral - savedTibiaL;
            }
            SaveResections(m);
        }

        /// <summary>
        /// A tibial cut changes both gaps alike: from the copies kept before it, by the change of the tibial resection.
        /// </summary>
        public void ApplyOffsetCorrectionsForTibiaAdjustments(IntraOpUI ui)
        {
            JointMeasurements m = JointMeasurements.Instance;
            float medial = m.TibialRDMedial - savedTibiaM;
            float lateral = m.TibialRDLateral - savedTibiaL;
            if (HasUpdatedExtensionOnce)
            {
                ExtensionMedial = copyExtensionM + medial;
                ExtensionLateral = copyExtensionL + lateral;
            }
            if (HasUpdatedFlexionOnce)
            {
                FlexionMedial = copyFlexionM + medial;
                FlexionLateral = copyFlexionL + lateral;
            }
            SaveResections(m);
        }

        void SaveResections(JointMeasurements m)
        {
            savedDistalM = m.FemurRDDistalMedial;
            savedDistalL = m.FemurRDDistalLateral;
            savedPosteriorM = m.FemurRDPosteriorMedial;
            savedPosteriorL = m.FemurRDPosteriorLateral;
            savedTibiaM = m.TibialRDMedial;
            savedTibiaL = m.TibialRDLateral;
        }

        /// <summary>
        /// The gaps rounded to whole millimetres, as the intra-op boxes show them.
        /// </summary>
        public FlexionExtensionMeasurements MakeCopyWithRoundedIntraop()
        {
            return new FlexionExtensionMeasurements
            {
                ExtensionMedial = BaseOpUI.GetRoundedToNearestInteger(ExtensionMedial),
                ExtensionLateral = BaseOpUI.GetRoundedToNearestInteger(ExtensionLateral),
                FlexionMedial = BaseOpUI.GetRoundedToNearestInteger(FlexionMedial),
                FlexionLateral = BaseOpUI.GetRoundedToNearestInteger(FlexionLateral),
                LastSetCaptureBox_ExtensionM = BaseOpUI.GetRoundedToNearestInteger(LastSetCaptureBox_ExtensionM),
                LastSetCaptureBox_ExtensionL = BaseOpUI.GetRoundedToNearestInteger(LastSetCaptureBox_ExtensionL),
                LastSetCaptureBox_FlexionM = BaseOpUI.GetRoundedToNearestInteger(LastSetCaptureBox_FlexionM),
                LastSetCaptureBox_FlexionL = BaseOpUI.GetRoundedToNearestInteger(LastSetCaptureBox_FlexionL),
                HasUpdatedExtensionOnce = HasUpdatedExtensionOnce,
                HasUpdatedFlexionOnce = HasUpdatedFlexionOnce,
            };
        }
    }
}
