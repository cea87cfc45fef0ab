/*
 * Holds one knee's implant angles and resection-style distances as a shared singleton, along with
 * optional override values for learn mode. Init clears the overrides and loads a table of scripted
 * values from the CustomMeasurements text resource. SetCustomValuesForStepAndAction copies one
 * table row, keyed by CustomStepId and CustomSubStepId, into the Custom* fields. MeasureDistances
 * then reads angles from the scene's implant transforms and distances from named plane and marker
 * objects. Any non-null custom distance replaces its measured value. Helper methods round the
 * values for display and turn signed angles into labels and range checks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace IxroDor.Zalrofen {
    /// <summary>
    /// Plain mutable container: every method reads or writes the public fields directly, so callers
    /// see changes made by any other caller of the shared Instance.
    /// </summary>
    public class JointMeasurements
    {
        /// <summary>
        /// Static shared instance; the class still has a public constructor, and
        /// MakeCopyWithRoundedIntraop builds separate instances.
        /// </summary>
        public static JointMeasurements Instance = new JointMeasurements();
        /// <summary>
        /// The six angle fields are filled from Unity eulerAngles by MeasureDistances and then
        /// folded into (-180, 180] by Fix360AngleProblem, so a sign carries the direction.
        /// </summary>
        public float TibialVarusValgus;
        public float TibialExternalInternalRotation;
        public float TibialPosteriorAnteriorSlope;
        public float FemurVarusValgus;
        public float FemurInternalExternalRotation;
        public float FemurFlexionExtensionRotation;
        /// <summary>
        /// The six distance fields come from GetDistanceBetweenPlaneAndPoint scaled by 100, unless
        /// a matching Custom* override is non-null.
        /// </summary>
        public float TibialRDMedial;
        public float TibialRDLateral;
        public float FemurRDDistalMedial;
        public float FemurRDDistalLateral;
        public float FemurRDPosteriorMedial;
        public float FemurRDPosteriorLateral;
        public float TibialSizePosition;
        public float FemurAnteriorPosition;
        public float FemurMLPosition;
        /// <summary>
        /// A null override means "use the measured value"; a non-null one wins in MeasureDistances
        /// (distance overrides only) and is carried unchanged into rounded copies.
        /// </summary>
        public float? CustomTibialRDMedial = null;
        public float? CustomTibialRDLateral = null;
        public float? CustomFemurRDDistalMedial = null;
        public float? CustomFemurRDDistalLateral = null;
        public float? CustomFemurRDPosteriorMedial = null;
        public float? CustomFemurRDPosteriorLateral = null;
        /// <summary>
        /// The flexion, extension and captured overrides are set and copied here but are not
        /// applied to any measured field within this class.
        /// </summary>
        public float? CustomFlexionMedial = null;
        public float? CustomFlexionLateral = null;
        public float? CustomExtensionMedial = null;
        public float? CustomExtensionLateral = null;
        public float? CustomCapturedFlexionMedial = null;
        public float? CustomCapturedFlexionLateral = null;
        public float? CustomCapturedExtensionMedial = null;
        public float? CustomCapturedExtensionLateral = null;
        /// <summary>
        /// Rows parsed from the CSV resource; stays null until Init runs.
        /// </summary>
        List<CustomMeasurements> customValues = null;
        /// <summary>
        /// Stores the limb varus value passed to MeasureDistances; it is not rounded, folded or
        /// copied by the other methods.
        /// </summary>
        public float LimpVarus;
        /// <summary>
        /// Together with CustomSubStepId, selects the row that SetCustomValuesForStepAndAction
        /// looks up; the sub-step follows the numbering scheme used by loadCustomValuesFromCSV.
        /// </summary>
        public int CustomStepId;
        public int CustomSubStepId;

        /// <summary>
        /// Must run before SetCustomValuesForStepAndAction, which calls Find on the list that this
        /// loads. Clearing comes first so stale overrides from earlier use do not survive.
        /// </summary>
        public void Init() {
            ClearCustomValues();
            loadCustomValuesFromCSV();
        }

        /// <summary>
        /// Resets all fourteen overrides to null, so a later MeasureDistances keeps its measured
        /// distances. The angles, distances and step ids are left as they are.
        /// </summary>
        public void ClearCustomValues() {
            CustomTibialRDMedial = null;
            CustomTibialRDLateral = null;
            CustomFemurRDDistalMedial = null;
            CustomFemurRDDistalLateral = null;
            CustomFemurRDPosteriorMedial = null;
            CustomFemurRDPosteriorLateral = null;
            CustomFlexionMedial = null;
            CustomFlexionLateral = null;
            CustomExtensionMedial = null;
            CustomExtensionLateral = null;
            CustomCapturedFlexionMedial = null;
            CustomCapturedFlexionLateral = null;
            CustomCapturedExtensionMedial = null;
            CustomCapturedExtensionLateral = null;

        }
        /// <summary>
        /// Returns a rounded-to-nearest-integer version of the joint measurements.
        /// Use for values displayed on the POD UI during intraop.
        /// </summary>
        public JointMeasurements MakeCopyWithRoundedIntraop() {
            // Only the six distances and six angles are rounded; the overrides are copied as they
            // are. Every other field keeps its default in the copy, including customValues (null),
            // LimpVarus and the step ids. The source instance is not modified.
            return new JointMeasurements {
                FemurRDDistalLateral = BaseOpUI.GetRoundedToNearestInteger(FemurRDDistalLateral),
                FemurRDDistalMedial = BaseOpUI.GetRoundedToNearestInteger(FemurRDDistalMedial),
                FemurRDPosteriorLateral = BaseOpUI.GetRoundedToNearestInteger(FemurRDPosteriorLateral),
                FemurRDPosteriorMedial = BaseOpUI.GetRoundedToNearestInteger(FemurRDPosteriorMedial),
                TibialRDLateral = BaseOpUI.GetRoundedToNearestInteger(TibialRDLateral),
                TibialRDMedial = BaseOpUI.GetRoundedToNearestInteger(TibialRDMedial),
                FemurVarusValgus = BaseOpUI.GetRoundedToNearestInteger(FemurVarusValgus),
                FemurFlexionExtensionRotation = BaseOpUI.GetRoundedToNearestInteger(FemurFlexionExtensionRotation),
                FemurInternalExternalRotation = BaseOpUI.GetRoundedToNearestInteger(FemurInternalExternalRotation),
                TibialVarusValgus = BaseOpUI.GetRoundedToNearestInteger(TibialVarusValgus),
                TibialExternalInternalRotation = BaseOpUI.GetRoundedToNearestInteger(TibialExternalInternalRotation),
                TibialPosteriorAnteriorSlope = BaseOpUI.GetRoundedToNearestInteger(TibialPosteriorAnteriorSlope),
                CustomTibialRDMedial = CustomTibialRDMedial,
                CustomTibialRDLateral = CustomTibialRDLateral,
                CustomFemurRDDistalMedial = CustomFemurRDDistalMedial,
                CustomFemurRDDistalLateral = CustomFemurRDDistalLateral,
                CustomFemurRDPosteriorMedial = CustomFemurRDPosteriorMedial,
                CustomFemurRDPosteriorLateral = CustomFemurRDPosteriorLateral,
                CustomFlexionMedial = CustomFlexionMedial,
                CustomFlexionLateral = CustomFlexionLateral,
                CustomExtensionMedial = CustomExtensionMedial,
                CustomExtensionLateral = CustomExtensionLateral,
                CustomCapturedFlexionMedial = CustomCapturedFlexionMedial,
                CustomCapturedFlexionLateral = CustomCapturedFlexionLateral,
                CustomCapturedExtensionMedial = CustomCapturedExtensionMedial,
                CustomCapturedExtensionLateral = CustomCapturedExtensionLateral
            };
        }

        /// <summary>
        /// Must run after the angles are read from eulerAngles, which Unity reports in the range 0
        /// to 360; MeasureDistances calls it straight after measuring.
        /// </summary>
        public void Fix360AngleProblem() {
            TibialVarusValgus = ConvertToMinus180AndPlus180(TibialVarusValgus);
            TibialExternalInternalRotation = ConvertToMinus180AndPlus180(TibialExternalInternalRotation);
            TibialPosteriorAnteriorSlope = ConvertToMinus180AndPlus180(TibialPosteriorAnteriorSlope);
            FemurVarusValgus = ConvertToMinus180AndPlus180(FemurVarusValgus);
            FemurInternalExternalRotation = ConvertToMinus180AndPlus180(FemurInternalExternalRotation);
            FemurFlexionExtensionRotation = ConvertToMinus180AndPlus180(FemurFlexionExtensionRotation);
        }

        /// <summary>
        /// Shifts only values above 180 down by 360. For example, 350 becomes -10 and 180 stays
        /// 180, so results fall in (-180, 180] for inputs in [0, 360).
        /// </summary>
        float ConvertToMinus180AndPlus180(float angle) {
            if (angle > 180f)
            {
                return -(360f - angle);
            }
            else
                return angle;
        }

        /// <summary>
        /// Rounds the same twelve fields as MakeCopyWithRoundedIntraop, but uses GetMultipleOfDot5
        /// and writes the results back into this instance instead of a copy.
        /// </summary>
        public void RoundUpToPreop() {
            FemurRDDistalLateral = BaseOpUI.GetMultipleOfDot5(FemurRDDistalLateral);
            FemurRDDistalMedial = BaseOpUI.GetMultipleOfDot5(FemurRDDistalMedial);
            FemurRDPosteriorLateral = BaseOpUI.GetMultipleOfDot5(FemurRDPosteriorLateral);
            FemurRDPosteriorMedial = BaseOpUI.GetMultipleOfDot5(FemurRDPosteriorMedial);
            TibialRDLateral = BaseOpUI.GetMultipleOfDot5(TibialRDLateral);
            TibialRDMedial = BaseOpUI.GetMultipleOfDot5(TibialRDMedial);
            FemurVarusValgus = BaseOpUI.GetMultipleOfDot5(FemurVarusValgus);
            FemurFlexionExtensionRotation = BaseOpUI.GetMultipleOfDot5(FemurFlexionExtensionRotation);
            FemurInternalExternalRotation = BaseOpUI.GetMultipleOfDot5(FemurInternalExternalRotation);
            TibialVarusValgus = BaseOpUI.GetMultipleOfDot5(TibialVarusValgus);
            TibialExternalInternalRotation = BaseOpUI.GetMultipleOfDot5(TibialExternalInternalRotation);
            TibialPosteriorAnteriorSlope = BaseOpUI.GetMultipleOfDot5(TibialPosteriorAnteriorSlope);
        }

        /// <summary>
        /// Zero is labelled P.slope; only strictly positive values give A.slope.
        /// </summary>
        public string GetSlope(float value) {
            if (value > 0) {
                return "A.slope";
            }
            else
                return "P.slope";
        }

        /// <summary>
        /// Zero counts as Flexion; only negative values give Extension.
        /// </summary>
        public string GetFlexionExtension(float value) {
            if (value >= 0) {
                return "Flexion";
            }
            else
                return "Extension";
        }

        /// <summary>
        /// Both bone branches apply the same rule: zero or negative gives External and positive
        /// gives Internal. This matches IsValueExternal.
        /// </summary>
        public string GetExternalInternal(float value, BoneType boneId) {
            if (boneId == BoneType.Femur) {
                if (value <= 0) {
                    return "External";
                }
                else
                    return "Internal";
            }
            else {
                if (value <= 0) {
                    return "External";
                }
                else
                    return "Internal";
            }
        }

        /// <summary>
        /// The two bones use opposite signs. For the femur, negative is Valgus and zero or positive
        /// is Varus. For any other bone, positive is Valgus and zero or negative is Varus.
        /// </summary>
        public string GetVarusValgus(float value, BoneType boneId) {
            if (boneId == BoneType.Femur) {
                if (value < 0) {
                    return "Valgus";
                }
                else
                    return "Varus";
            }
            else {
                if (value > 0) {
                    return "Valgus";
                }
                else
                    return "Varus";
            }
        }

        /// <summary>
        /// Boolean form of GetExternalInternal: true for zero or negative values for either bone
        /// type.
        /// </summary>
        public bool IsValueExternal(float value, BoneType boneId) {
            if (boneId == BoneType.Femur) {
                if (value <= 0) {
                    return true;
                }
                else
                    return false;
            }
            else {
                if (value <= 0) {
                    return true;
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// Limits arrive as positive magnitudes and the side that means valgus for the bone is
        /// negated, matching GetVarusValgus. Example: minValgus 3 and maxVarus 2 accept femur
        /// values from -3 to 2 and tibia values from -2 to 3. Both ends are inclusive.
        /// </summary>
        public bool IsValueInValgusVarusRange(float value, float minValgus, float maxVarus, BoneType boneId) {
            if (boneId == BoneType.Femur) {
                // Reassigning the parameter only affects this call's local copy.
                minValgus = -minValgus;
                if (value >= minValgus && value <= maxVarus) {
                    return true;
                }
                else
                    return false;
            }
            else {
                maxVarus = -maxVarus;
                if (value >= maxVarus && value <= minValgus) {
                    return true;
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// External is the negative side for both bones, so the accepted interval is [-maxExternal,
        /// minInternal] in either branch. Example: maxExternal 5 and minInternal 3 accept -5
        /// through 3, inclusive.
        /// </summary>
        public bool IsValueInExternalInternalRange(float value, float minInternal, float maxExternal, BoneType boneId) {
            if (boneId == BoneType.Femur) {
                maxExternal = -maxExternal;
                if (value >= maxExternal && value <= minInternal) {
                    return true;
                }
                else
                    return false;
            }
            else {
                maxExternal = -maxExternal;
                if (value >= maxExternal && value <= minInternal) {
                    return true;
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// The steps run in a fixed order: read the angles, find the named geometry in the first
        /// generated model, compute the distances, fold the angles, then apply the distance
        /// overrides last so they take precedence over measurement.
        /// </summary>
        public void MeasureDistances(BaseOpUI uiRef, float limbVarusExtension) {
            LimpVarus = limbVarusExtension;
            // The angles come from the parent of each coronal-view implant root. The z component
            // gives varus/valgus, y gives rotation and x gives flexion or slope.
            FemurVarusValgus = uiRef.CoronalViewRootFemurImplant.transform.parent.localRotation.eulerAngles.z;
            TibialVarusValgus = uiRef.CoronalViewRootTibiaImplant.transform.parent.localRotation.eulerAngles.z;
            FemurInternalExternalRotation = uiRef.CoronalViewRootFemurImplant.transform.parent.localRotation.eulerAngles.y;
            TibialExternalInternalRotation = uiRef.CoronalViewRootTibiaImplant.transform.parent.localRotation.eulerAngles.y;
            FemurFlexionExtensionRotation = uiRef.CoronalViewRootFemurImplant.transform.parent.localRotation.eulerAngles.x;
            TibialPosteriorAnteriorSlope = uiRef.CoronalViewRootTibiaImplant.transform.parent.localRotation.eulerAngles.x;

            // Every lookup searches uiRef.ModelData.AllGeneratedModels[0], so that list needs at
            // least one model, and each named object must exist before its transform is read
            // below.
            GameObject distal_plane = uiRef.HelperFindGameObjectWithAbsoluteName(uiRef.ModelData.AllGeneratedModels[0], "distal_plane_geo");
            GameObject posterior_plane = uiRef.HelperFindGameObjectWithAbsoluteName(uiRef.ModelData.AllGeneratedModels[0], "posterior_plane_geo");
            GameObject lateral_distal_marker = uiRef.HelperFindGameObjectWithAbsoluteName(uiRef.ModelData.AllGeneratedModels[0], "lateral_distal_marker_geo");
            GameObject lateral_posterior_marker = uiRef.HelperFindGameObjectWithAbsoluteName(uiRef.ModelData.AllGeneratedModels[0], "lateral_posterior_marker_geo");
            GameObject medial_distal_marker = uiRef.HelperFindGameObjectWithAbsoluteName(uiRef.ModelData.AllGeneratedModels[0], "medial_distal_marker_geo");
            GameObject medial_posterior_marker = uiRef.HelperFindGameObjectWithAbsoluteName(uiRef.ModelData.AllGeneratedModels[0], "medial_posterior_marker_geo");
            GameObject tibia_measure_plane = uiRef.HelperFindGameObjectWithAbsoluteName(uiRef.ModelData.AllGeneratedModels[0], "tibia_measure_plane_geo");
            GameObject lateral_tibia_marker = uiRef.HelperFindGameObjectWithAbsoluteName(uiRef.ModelData.AllGeneratedModels[0], "lateral_tibia_marker_geo");
            GameObject medial_tibia_marker = uiRef.HelperFindGameObjectWithAbsoluteName(uiRef.ModelData.AllGeneratedModels[0], "medial_tibia_marker_geo");
            uiRef.HelperFindGameObjectWithAbsoluteName(uiRef.ModelData.AllGeneratedModels[0], "whiteRect_lateral_distal_marker_geo");
            uiRef.HelperFindGameObjectWithAbsoluteName(uiRef.ModelData.AllGeneratedModels[0], "whiteRect_lateral_posterior_marker_geo");
            uiRef.HelperFindGameObjectWithAbsoluteName(uiRef.ModelData.AllGeneratedModels[0], "whiteRect_medial_distal_marker_geo");
            uiRef.HelperFindGameObjectWithAbsoluteName(uiRef.ModelData.AllGeneratedModels[0], "whiteRect_medial_posterior_marker_geo");
            uiRef.HelperFindGameObjectWithAbsoluteName(uiRef.ModelData.AllGeneratedModels[0], "whiteRect_bottomRight");
            uiRef.HelperFindGameObjectWithAbsoluteName(uiRef.ModelData.AllGeneratedModels[0], "whiteRect_bottomLeft");

            // The distal plane uses its up vector as the normal, the posterior plane uses forward,
            // and the tibia plane uses negated up. Each result is multiplied by 100 before it is
            // stored.
            FemurRDDistalMedial = uiRef.GetDistanceBetweenPlaneAndPoint(distal_plane.transform.position, distal_plane.transform.up, medial_distal_marker.transform.position, distal_plane.GetComponent<Collider>()) * 100;
            FemurRDDistalLateral = uiRef.GetDistanceBetweenPlaneAndPoint(distal_plane.transform.position, distal_plane.transform.up, lateral_distal_marker.transform.position, distal_plane.GetComponent<Collider>()) * 100;
            FemurRDPosteriorMedial = uiRef.GetDistanceBetweenPlaneAndPoint(posterior_plane.transform.position, posterior_plane.transform.forward, medial_posterior_marker.transform.position, posterior_plane.GetComponent<Collider>()) * 100;
            FemurRDPosteriorLateral = uiRef.GetDistanceBetweenPlaneAndPoint(posterior_plane.transform.position, posterior_plane.transform.forward, lateral_posterior_marker.transform.position, posterior_plane.GetComponent<Collider>()) * 100;
            TibialRDMedial = uiRef.GetDistanceBetweenPlaneAndPoint(tibia_measure_plane.transform.position, -tibia_measure_plane.transform.up, medial_tibia_marker.transform.position, tibia_measure_plane.GetComponent<Collider>()) * 100;
            TibialRDLateral = uiRef.GetDistanceBetweenPlaneAndPoint(tibia_measure_plane.transform.position, -tibia_measure_plane.transform.up, lateral_tibia_marker.transform.position, tibia_measure_plane.GetComponent<Collider>()) * 100;

            // After this call the angle fields are in (-180, 180], which the sign-based label and
            // range helpers rely on.
            Fix360AngleProblem();

            // Only the six distance overrides are applied here; the angles are never replaced by
            // custom values.
            if (CustomTibialRDMedial != null) {
                TibialRDMedial = (float)CustomTibialRDMedial;
            }
            if (CustomTibialRDLateral != null) {
                TibialRDLateral = (float)CustomTibialRDLateral;
            }

            if (CustomFemurRDPosteriorLateral != null) {
                FemurRDPosteriorLateral = (float)CustomFemurRDPosteriorLateral;
            }
            if (CustomFemurRDPosteriorMedial != null) {
                FemurRDPosteriorMedial = (float)CustomFemurRDPosteriorMedial;
            }
            if (CustomFemurRDDistalLateral != null) {
                FemurRDDistalLateral = (float)CustomFemurRDDistalLateral;
            }
            if (CustomFemurRDDistalMedial != null) {
                FemurRDDistalMedial = (float)CustomFemurRDDistalMedial;
            }
        }

        /// <summary>
        /// Reads the CustomMeasurements TextAsset and splits it into lines, accepting CRLF, LF or
        /// CR endings. Each non-blank line needs at least fifteen comma-separated integers, or
        /// int.Parse or the index access throws.
        /// </summary>
        private void loadCustomValuesFromCSV() {
            customValues = new List<CustomMeasurements>();
            var lines = System.Text.RegularExpressions.Regex.Split(((TextAsset)Resources.Load("CustomMeasurements", typeof(TextAsset))).text, "\r\n|\n|\r", System.Text.RegularExpressions.RegexOptions.Multiline);

            // Starts at -1, so the first row always begins a new step with sub-step 0.
            int lastStepId = -1;
            int subStepId = 0;

            foreach (var line in lines) {
                // Empty fields are dropped, so a blank line yields no entries and is skipped.
                var split = line.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
                if (split.Length == 0)
                    continue;
                // Sub-steps count only consecutive rows with the same step id. Step ids 4, 4, 5, 4
                // give sub-steps 0, 1, 0, 0, so a repeated step that is not adjacent restarts at
                // 0.
                int stepId = int.Parse(split[0]);
                if (lastStepId == stepId)
                    subStepId++;
                else
                    subStepId = 0;
                lastStepId = stepId;

                CustomMeasurements customData = new CustomMeasurements();
                customData.StepId = stepId;
                customData.SubStepId = subStepId;
                // The column order is: step, tibial medial/lateral, femur distal medial/lateral,
                // femur posterior medial/lateral, captured extension medial/lateral, captured
                // flexion medial/lateral, extension medial/lateral, flexion medial/lateral.
                // Extension comes before flexion here, unlike the field order.
                customData.TibialRDMedial = int.Parse(split[1]);
                customData.TibialRDLateral = int.Parse(split[2]);
                customData.FemurRDDistalMedial = int.Parse(split[3]);
                customData.FemurRDDistalLateral = int.Parse(split[4]);
                customData.FemurRDPosteriorMedial = int.Parse(split[5]);
                customData.FemurRDPosteriorLateral = int.Parse(split[6]);
                customData.CapturedExtensionMedial = int.Parse(split[7]);
                customData.CapturedExtensionLateral = int.Parse(split[8]);
                customData.CapturedFlexionMedial = int.Parse(split[9]);
                customData.CapturedFlexionLateral = int.Parse(split[10]);
                customData.ExtensionMedial = int.Parse(split[11]);
                customData.ExtensionLateral = int.Parse(split[12]);
                customData.FlexionMedial = int.Parse(split[13]);
                customData.FlexionLateral = int.Parse(split[14]);

                customValues.Add(customData);
            }
        }

        /// <summary>
        /// Outside learn mode the call does nothing and the existing overrides stay. Find returns
        /// the first row that matches both ids.
        /// </summary>
        public void SetCustomValuesForStepAndAction(bool isLearnMode) {
            if (!isLearnMode) return;

            CustomMeasurements customData = customValues.Find(a => a.StepId == CustomStepId && a.SubStepId == CustomSubStepId);
            // When no row matches, the previous overrides are left untouched rather than cleared,
            // so values from an earlier step can still apply.
            if (customData == null) {
                Debug.LogWarning("Could not find measurement step: " + CustomStepId + " substep:" + CustomSubStepId);
                return;
            }
            // All fourteen overrides become non-null whole numbers, because the loader fills every
            // field with an int.Parse result.
            CustomTibialRDMedial = customData.TibialRDMedial;
            CustomTibialRDLateral = customData.TibialRDLateral;
            CustomFemurRDDistalMedial = customData.FemurRDDistalMedial;
            CustomFemurRDDistalLateral = customData.FemurRDDistalLateral;
            CustomFemurRDPosteriorMedial = customData.FemurRDPosteriorMedial;
            CustomFemurRDPosteriorLateral = customData.FemurRDPosteriorLateral;
            CustomCapturedExtensionMedial = customData.CapturedExtensionMedial;
            CustomCapturedExtensionLateral = customData.CapturedExtensionLateral;
            CustomCapturedFlexionMedial = customData.CapturedFlexionMedial;
            CustomCapturedFlexionLateral = customData.CapturedFlexionLateral;
            CustomExtensionMedial = customData.ExtensionMedial;
            CustomExtensionLateral = customData.ExtensionLateral;
            CustomFlexionMedial = customData.FlexionMedial;
            CustomFlexionLateral = customData.FlexionLateral;

        }

        /// <summary>
        /// One parsed CSV row. The fields are nullable to match the override fields they are copied
        /// into, but rows built by loadCustomValuesFromCSV never hold null.
        /// </summary>
        private class CustomMeasurements {
            public int StepId;
            public int SubStepId;
            public float? TibialRDMedial;
            public float? TibialRDLateral;
            public float? FemurRDDistalMedial;
            public float? FemurRDDistalLateral;
            public float? FemurRDPosteriorMedial;
            public float? FemurRDPosteriorLateral;
            public float? FlexionMedial;
            public float? FlexionLateral;
            public float? ExtensionMedial;
            public float? ExtensionLateral;
            public float? CapturedFlexionMedial;
            public float? CapturedFlexionLateral;
            public float? CapturedExtensionMedial;
            public float? CapturedExtensionLateral;
        }
    }
}
