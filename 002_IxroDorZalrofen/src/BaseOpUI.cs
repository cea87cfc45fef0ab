/*
 * Shared base for the operation screens. It keeps the femur and tibia implant roots for the
 * coronal, transverse and sagittal views in step, clamps rotations and applies them and moves to
 * all views at once, steps implant sizes, and formats numbers into text boxes. Size buttons read
 * the current size back from the label, update the model through ModelData, report the action to
 * StepManagerRef, then rerun the CSG cuts and the virtual UpdateTextBoxes hook. Subclasses must
 * assign the six view root properties before the rotation and position helpers run; only the
 * transverse roots may be null. The static rounding helpers and the angle converters are pure
 * functions.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using TMPro;
using UIFramework;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using IxroDor;

namespace IxroDor.Zalrofen
{
    public class BaseOpUI : MonoBehaviour
    {
        public WorldViewScroller ViewScroller;
        public MakoSimulationManager SimulationManagerRef;
        public PrepareImportedModel ModelData;

        public LimitationData FemurRotationLimits;
        public LimitationData TibiaRotationLimits;

        public GameObject ViewButtons;
        public GameObject ActiveViewForTestModeVisual;

        public GameObject BringCardUp;

        public TextMeshProUGUI FemurImplantSize;
        public TextMeshProUGUI TibiaImplantSize;

        /// <summary>
        /// Step sizes applied per keypad press; as serialized public fields, any value set in the
        /// Inspector replaces these defaults.
        /// </summary>
        public float RotationAmountPerKeypadStroke = 0.5f;
        public float MovementAmountPerKeypadStroke = 0.005f;

        /// <summary>
        /// Implant roots per view, assigned by subclasses. Rotations are written to each root's
        /// parent, while position changes move the root itself, so the two kinds of transform are
        /// kept on separate objects.
        /// </summary>
        public GameObject CoronalViewRootFemurImplant
        {
            get;
            protected set;
        }
        public GameObject CoronalViewRootTibiaImplant
        {
            get;
            protected set;
        }

        public GameObject TransverseViewRootFemurImplant
        {
            get;
            protected set;
        }
        public GameObject TransverseViewRootTibiaImplant
        {
            get;
            protected set;
        }

        public GameObject SaggitalViewRootFemurImplant
        {
            get;
            protected set;
        }
        public GameObject SaggitalViewRootTibiaImplant
        {
            get;
            protected set;
        }

        public BaseStepManager StepManagerRef;

        /// <summary>
        /// Matching is by reference against toEnable, with a linear scan per button; a null or
        /// empty toEnable sends every button to the Disabled state. Each button must carry a
        /// UITransitionManager, and entries in toEnable that are not in buttonGroup have no effect.
        /// </summary>
        public void DisableButtonGroupExcept(GameObject[] buttonGroup, GameObject[] toEnable)
        {
            //go over everything in the button group and disable it
            for (int i = 0; i < buttonGroup.Length; i++)
            {
                //check if it's supposed to be enabled
                bool found = false;
                if (toEnable != null)
                {
                    for (int j = 0; j < toEnable.Length; j++)
                    {
                        if (toEnable[j] == buttonGroup[i])
                        {
                            found = true;
                            break;
                        }
                    }
                }

                if (found)
                {
                    buttonGroup[i].GetComponent<UITransitionManager>().TransitionTo("Normal");
                }
                else
                {
                    buttonGroup[i].GetComponent<UITransitionManager>().TransitionTo("Disabled");
                }
            }
        }

        /// <summary>
        /// A null animator is ignored; otherwise the animator's Play bool is set.
        /// </summary>
        public void PlayHighlightAnimation(Animator animationObject)
        {
            if (animationObject == null)
                return;

            animationObject.SetBool("Play", true);
        }

        public void StopHighlightAnimation(Animator animationObject)
        {
            if (animationObject == null)
                return;

            animationObject.SetBool("Play", false);
            var imageComp = animationObject.GetComponent<Image>();
            if (imageComp != null)
            {
                // Clearing the bool alone leaves the image at whatever alpha the animation last
                // set; forcing alpha to 0 hides the highlight at once while keeping its RGB.
                var col = imageComp.color;
                col.a = 0;
                imageComp.color = col;
            }
        }

        /// <summary>
        /// Negative values give the parent box white and the text mid grey (100/255); zero and
        /// positive values give a dark grey box (34/255) with white text. The alpha of both box and
        /// text is kept. The text's parent must have a UIImage.
        /// </summary>
        protected void HelperSetColorForUIBox(float numberValue, TextMeshProUGUI textObject, bool setTextItselfColor = true)
        {
            var darkGreyColor = 34.0f / 255.0f;
            var greyToWhite = 100.0f / 255.0f;

            var activeColor = textObject.transform.parent.GetComponent<UIImage>().GetActiveState().Color;

            if (numberValue < 0)
            {
                textObject.transform.parent.GetComponent<UIImage>().GetActiveState().Color.Value = new Color(1, 1, 1, activeColor.Value.a);
                if (setTextItselfColor == true)
                {
                    textObject.color = new Color(greyToWhite, greyToWhite, greyToWhite, textObject.color.a);
                }
            }
            else
            {
                textObject.transform.parent.GetComponent<UIImage>().GetActiveState().Color.Value = new Color(darkGreyColor, darkGreyColor, darkGreyColor, activeColor.Value.a);
                if (setTextItselfColor == true)
                {
                    textObject.color = new Color(1, 1, 1, textObject.color.a);
                }
            }
        }

        public void OnChangeFemurImplantSizeUp()
        {
            // The current size is held only in the label text, so that text must parse as an
            // integer or int.Parse throws. At the upper bound, for example when the label already
            // shows ImplantSizes, the clamped value is dropped: nothing is set or reported, but
            // the CSG cuts and text boxes still refresh.
            var femurCurrentSize = int.Parse(FemurImplantSize.text);
            femurCurrentSize += 1;

            if (femurCurrentSize > PrepareImportedModel.ImplantSizes)
            {
                femurCurrentSize = PrepareImportedModel.ImplantSizes;
            }
            else
            {
                SetFemurImplantSize(femurCurrentSize);
                StepManagerRef.OnStepActionPerformed(OpStepActionId.IncreasedFemurImplantSize, femurCurrentSize);
            }

            StepManagerRef.ApplyCSG();
            UpdateTextBoxes();
        }

        public void OnChangeFemurImplantSizeDown()
        {
            // Mirrors the increase path with a lower bound of 1: from 1 the decrement gives 0,
            // which is clamped and not applied or reported.
            var femurCurrentSize = int.Parse(FemurImplantSize.text);
            femurCurrentSize -= 1;

            if (femurCurrentSize < 1)
            {
                femurCurrentSize = 1;
            }
            else
            {
                SetFemurImplantSize(femurCurrentSize);
                StepManagerRef.OnStepActionPerformed(OpStepActionId.DecreasedFemurImplantSize, femurCurrentSize);
            }

            StepManagerRef.ApplyCSG();
            UpdateTextBoxes();
        }

        public void OnChangeTibiaImplantSizeUp()
        {
            // Same flow as the femur handler, driven by the tibia label and tibia implant.
            var tibiaCurrentSize = int.Parse(TibiaImplantSize.text);
            tibiaCurrentSize += 1;

            if (tibiaCurrentSize > PrepareImportedModel.ImplantSizes)
            {
                tibiaCurrentSize = PrepareImportedModel.ImplantSizes;
            }
            else
            {
                SetTibiaImplantSize(tibiaCurrentSize);
                StepManagerRef.OnStepActionPerformed(OpStepActionId.IncreasedTibiaImplantSize, tibiaCurrentSize);
            }

            StepManagerRef.ApplyCSG();
            UpdateTextBoxes();
        }

        public void OnChangeTibiaImplantSizeDown()
        {
            // Lower bound of 1, as in the femur decrease handler.
            var tibiaCurrentSize = int.Parse(TibiaImplantSize.text);
            tibiaCurrentSize -= 1;

            if (tibiaCurrentSize < 1)
            {
                tibiaCurrentSize = 1;
            }
            else
            {
                SetTibiaImplantSize(tibiaCurrentSize);
                StepManagerRef.OnStepActionPerformed(OpStepActionId.DecreasedTibiaImplantSize, tibiaCurrentSize);
            }

            StepManagerRef.ApplyCSG();
            UpdateTextBoxes();
        }

        /// <summary>
        /// Keeps the label and the active implant model in sync; the label is what the Up/Down
        /// handlers parse on the next press.
        /// </summary>
        public void SetFemurImplantSize(int size)
        {
            FemurImplantSize.text = size.ToString();
            ModelData.ActivateFemurImplant(size);
        }

        public void SetTibiaImplantSize(int size)
        {
            TibiaImplantSize.text = size.ToString();
            ModelData.ActivateTibiaImplant(size);
        }

        /// <summary>
        /// Called after every size change, whether or not the size moved; empty here so subclasses
        /// can refresh their readouts.
        /// </summary>
        public virtual void UpdateTextBoxes() { }

        /// <summary>
        /// Rounds half away from zero. leftover is 1 minus the fractional part: 3.6 gives leftover
        /// 0.4, so 4; 3.4 gives 0.6, so 3; 3.5 gives 0.5, so 4; -3.6 works on 3 and 0.4 and returns
        /// -4. Only non-negative whole numbers take the early return; a negative whole number such
        /// as -3 gets leftover 1, no increment, and comes back as -3.
        /// </summary>
        public static float GetRoundedToNearestInteger(float currentValue)
        {
            float valueAbs = (int)Mathf.Abs(currentValue);

            //if it's equal then it's clean number
            if (valueAbs == currentValue)
                return valueAbs;

            //it's not clean
            //.49 = round down
            //.51 = round up
            //calc the 1 - abs(currentValue) to see the number after the .

            //eg. 3.49 = 1 - 0.49 = .51
            //    3.51 = 1 - 0.51 = .49

            float leftover = valueAbs + 1 - Mathf.Abs(currentValue);
            //then we ask, is the .49 (or .51) above .5 or below?
            if (currentValue >= 0)
            {
                if (leftover <= 0.5f)
                {
                    valueAbs += 1;
                }
            }
            else
            {
                if (leftover <= 0.5f)
                {
                    valueAbs += 1;
                }
                valueAbs *= -1;
            }

            return valueAbs;
        }
        // 0.0 = 0
        // x.0 = x
        // x.1 = x
        // x.4 = x.5
        // x.5 = x.5
        // x.6 = x.5
        // x.7 = x.5
        // x.9 = (x + 1)
        public static float GetMultipleOfDot5(float currentValue)
        {
            float valueAbs = Mathf.Abs(currentValue);

            float valueFloor = (int)valueAbs;

            if(valueFloor == valueAbs)
            {
                if (currentValue >= 0)
                    return valueAbs;

                return -valueAbs;
            }

            // leftover works out to the fractional part. Up to 0.25 rounds down, up to 0.75 snaps
            // to .5, and above that rounds up: 3.2 gives 3, 3.3 gives 3.5, 3.8 gives 4, and -2.6
            // is handled as 2.6 and returned as -2.5.
            float leftover = 1 - (valueFloor + 1 - valueAbs);
            if(leftover <= 0.25f)
            {

            }
            else if(leftover <= 0.75f)
            {
                valueFloor += 0.5f;
            }
            else
            {
                valueFloor += 1;
            }

            if (currentValue >= 0)
                return valueFloor;

            return -valueFloor;
        }

        /// <summary>
        /// Reads the current rotation only from the coronal view's parent, adds eulerOffset in
        /// Euler space, clamps it with that bone's limits and writes the same result to every
        /// view's parent, so all views show one rotation. Coronal and sagittal roots must be set,
        /// and the transverse one is optional. Other BoneType values do nothing.
        /// </summary>
        public void ApplyRotationOnAllModelViews(Vector3 eulerOffset, Vector3 oneDegree, BoneType bone)
        {
            switch (bone)
            {
                case BoneType.Femur:
                {
                        var result = ApplyLimitationsOnRotation(Quaternion.Euler(CoronalViewRootFemurImplant.transform.parent.localRotation.eulerAngles + eulerOffset), FemurRotationLimits);
                    CoronalViewRootFemurImplant.transform.parent.localRotation = result;
                    if (TransverseViewRootFemurImplant != null)
                    {
                        TransverseViewRootFemurImplant.transform.parent.localRotation = result;
                    }
                    SaggitalViewRootFemurImplant.transform.parent.localRotation = result;
                    break;
                }
                case BoneType.Tibia:
                {
                        var result = ApplyLimitationsOnRotation(Quaternion.Euler(CoronalViewRootTibiaImplant.transform.parent.localRotation.eulerAngles + eulerOffset), TibiaRotationLimits);
                    CoronalViewRootTibiaImplant.transform.parent.localRotation = result;
                    if (TransverseViewRootTibiaImplant != null)
                    {
                        TransverseViewRootTibiaImplant.transform.parent.localRotation = result;
                    }
                    SaggitalViewRootTibiaImplant.transform.parent.localRotation = result;
                    break;
                }
            }
        }

        /// <summary>
        /// Unlike ApplyPositionOnAllModelViews, each view gets its own vector, added to the
        /// world-space position rather than localPosition; a null transverse root skips its vector.
        /// </summary>
        protected void ApplyFemurWorldAxisOffset(Vector3 coronal, Vector3 transverse, Vector3 saggital)
        {
            CoronalViewRootFemurImplant.transform.position += coronal;

            if(TransverseViewRootFemurImplant != null)
                TransverseViewRootFemurImplant.transform.position += transverse;

            SaggitalViewRootFemurImplant.transform.position += saggital;
        }
        protected void ApplyTibiaWorldAxisOffset(Vector3 coronal, Vector3 transverse, Vector3 saggital)
        {
            CoronalViewRootTibiaImplant.transform.position += coronal;

            if (TransverseViewRootTibiaImplant != null)
                TransverseViewRootTibiaImplant.transform.position += transverse;

            SaggitalViewRootTibiaImplant.transform.position += saggital;
        }

        /// <summary>
        /// Adds one local-space offset to the root itself in every view (rotations go to the parent
        /// instead); a null transverse root is skipped.
        /// </summary>
        public void ApplyPositionOnAllModelViews(Vector3 positionOffset, BoneType bone)
        {
            switch (bone)
            {
                case BoneType.Femur:
                {
                    CoronalViewRootFemurImplant.transform.localPosition += positionOffset;
                    if (TransverseViewRootFemurImplant != null)
                    {
                        TransverseViewRootFemurImplant.transform.localPosition += positionOffset;
                    }
                    SaggitalViewRootFemurImplant.transform.localPosition += positionOffset;
                    break;
                }
                case BoneType.Tibia:
                {
                    CoronalViewRootTibiaImplant.transform.localPosition += positionOffset;
                    if (TransverseViewRootTibiaImplant != null)
                    {
                        TransverseViewRootTibiaImplant.transform.localPosition += positionOffset;
                    }
                    SaggitalViewRootTibiaImplant.transform.localPosition += positionOffset;
                    break;
                }
            }
        }

        /// <summary>
        /// Depth-first, pre-order search by exact name, starting with root itself; returns the
        /// first match, or null if there is none. Recursion depth equals hierarchy depth.
        /// </summary>
        public GameObject HelperFindGameObjectWithAbsoluteName(GameObject root, string theName)
        {
            if (root.name == theName)
            {
                return root;
            }

            for (int i = 0; i < root.transform.childCount; i++)
            {
                var toReturn = HelperFindGameObjectWithAbsoluteName(root.transform.GetChild(i).gameObject, theName);

                if (toReturn != null)
                {
                    return toReturn;
                }
            }
            return null;
        }

        /// <summary>
        /// Casts from point along planeNormal against coll only, up to 100 units, and returns the
        /// hit distance; failing that, it casts the opposite way and returns that distance negated,
        /// so the sign shows on which side the surface lies. NaN means neither direction hit within
        /// range.
        /// </summary>
        public float GetDistanceBetweenPlaneAndPoint(Vector3 planePoint, Vector3 planeNormal, Vector3 point, Collider coll)
        {
            var plane = new Plane(planeNormal, planePoint);
            var ray = new Ray(point, planeNormal);
            var rayInv = new Ray(point, -planeNormal);

            RaycastHit hit;

            if (coll.Raycast(ray, out hit, 100))
            {
                return hit.distance;
            }
            else if (coll.Raycast(rayInv, out hit, 100))
            {
                return -hit.distance;
            }

            return float.NaN;
        }

        protected float GetDistanceBetweenPlaneAndPoint(Vector3 planePoint, Vector3 planeNormal, Vector3 point)
        {
            var plane2 = new Plane(Vector3.up, new Vector3(0.00f, -0.15494f, 0.1348698f));
            var ray2 = new Ray(new Vector3(0.2202877f, -0.07453715f, -0.1712279f), Vector3.up);
            float testRes = 0.0f;
            plane2.Raycast(ray2, out testRes);
            // The ray runs from point along -planeNormal toward the plane. On a hit the returned
            // distance equals the ray length, since Ray normalises its direction. On a miss
            // Plane.Raycast leaves rayTraceDistance at 0 for a parallel ray, or negative when the
            // plane lies behind the point, and that value is returned.
            var plane = new Plane(-planeNormal, planePoint);
            var ray = new Ray(point, -planeNormal);
            UnityEngine.Debug.Log(planePoint);
            UnityEngine.Debug.Log(point);

            float rayTraceDistance = 0.0f;
            if (plane.Raycast(ray, out rayTraceDistance))
            {
                var p = ray.GetPoint(rayTraceDistance);
                var distance = Vector3.Distance(point, p);
                UnityEngine.Debug.DrawRay(ray.origin, ray.direction * rayTraceDistance, Color.red);
                return distance;
            }
            else
            {
                UnityEngine.Debug.DrawRay(ray.origin, ray.direction * 1.0f, Color.yellow);
            }

            return rayTraceDistance;
        }

        protected float GetDistanceBetween2Planes(Vector3 pointA, Vector3 normalA, Vector3 pointB, Vector3 normalB)
        {
            var planeA = new Plane(normalA, pointA);
            var planeB = new Plane(normalB, pointB);

            float enter = 0.0f;

            {
                // Measures along normalA from pointA to planeB. float.MinValue marks a miss, such
                // as parallel planes or planeB lying behind pointA.
                var ray = new Ray(pointA, normalA);
                if (planeB.Raycast(ray, out enter))
                {
                    return enter;
                }
            }
            return float.MinValue;
        }

        /// <summary>
        /// Maps 0..360 to -180..180, so 270 gives -90. Here 180 itself becomes -180, whereas
        /// ConvertAngleTo180 keeps 180.
        /// </summary>
        protected double GetPositiveOrNegativeRotation(float rotationAmount)
        {
            //
            // Return angle from -180 to 180
            //

            if (rotationAmount >= 180.0)
            {
                return -(360.0f - rotationAmount);
            }
            else
            {
                return rotationAmount;
            }
        }

        public void SetNiceNumberWholeNumber(TextMeshProUGUI textUI, double value, bool applyDegree = true)
        {
            // Mathf.Round sends .5 to the even neighbour, so 2.5 shows as 2.0° and 3.5 as 4.0°;
            // the single decimal shown is always 0.
            value = Mathf.Round((float)value);

            if (applyDegree)
                textUI.text = string.Format("{0:0.0}°", value);
            else
                textUI.text = string.Format("{0:0.0}", value);
        }

        public void ShowIntegerStyleNumber(TextMeshProUGUI textUI, double value, string extraText)
        {
            textUI.text = string.Format("{0}" + extraText, value);
        }

        /// <summary>
        /// Shows one decimal place, with the decimal separator taken from the current culture.
        /// </summary>
        public void SetNiceNumber(TextMeshProUGUI textUI, double value, bool applyDegree = true)
        {
            if (applyDegree)
                textUI.text = string.Format("{0:0.0}°", value);
            else
                textUI.text = string.Format("{0:0.0}", value);
        }

        protected void SetNiceNumber(TextMeshProUGUI textUI, double value, string extraText)
        {
            textUI.text = string.Format("{0:0.0}" + extraText, value);
        }

        protected float ConvertAngleTo180(float angle)
        {
            // Convert from 0-360 to -180 to 180
            if (angle > 180)
            {
                return -(360 - angle);
            }

            return angle;
        }

        /// <summary>
        /// Unity returns eulerAngles in 0..360, so each axis is first moved to -180..180; otherwise
        /// a small negative tilt of -10 would read as 350 and be clamped to Max. Max is applied
        /// before Min, so if a Min exceeds its Max the Min wins. Example: x of 350 becomes -10, and
        /// with Min.x of -5 it ends at -5.
        /// </summary>
        protected Quaternion ApplyLimitationsOnRotation(Quaternion localRotation, LimitationData limits)
        {
            //apply limits!
            var localAngles = localRotation.eulerAngles;
            localAngles.x = ConvertAngleTo180(localAngles.x);
            localAngles.y = ConvertAngleTo180(localAngles.y);
            localAngles.z = ConvertAngleTo180(localAngles.z);

            if (localAngles.x > limits.Max.x)
            {
                localAngles.x = limits.Max.x;
            }
            if (localAngles.y > limits.Max.y)
            {
                localAngles.y = limits.Max.y;
            }
            if (localAngles.z > limits.Max.z)
            {
                localAngles.z = limits.Max.z;
            }

            if (localAngles.x < limits.Min.x)
            {
                localAngles.x = limits.Min.x;
            }
            if (localAngles.y < limits.Min.y)
            {
                localAngles.y = limits.Min.y;
            }
            if (localAngles.z < limits.Min.z)
            {
                localAngles.z = limits.Min.z;
            }

            return Quaternion.Euler(localAngles);
        }
    }
}
