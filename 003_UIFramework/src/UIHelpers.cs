using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace UIFramework
{
    public static class UIHelpers
    {
        /// <summary>
        /// Applies the active state of every state owner on the object
        /// </summary>
        public static void TransformAllStateVariables(GameObject gameObject)
        {
            foreach (UIBaseStateOwner owner in gameObject.GetComponents<UIBaseStateOwner>())
            {
                owner.ApplyCurrentState();
            }
        }

        public static TextAnchor GetTextAlignment(UITextHorizontalAlignmentId horizontal, UITextVerticalAlignmentId vertical)
        {
            return (TextAnchor)((int)vertical * 3 + (int)horizontal);
        }

        /// <summary>
        /// Multiplies alpha by the layer alpha of every UIAppearence on the transform and above it
        /// </summary>
        public static void GetAggregatedLayerAlpha(ref float alpha, Transform transform)
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                UIAppearence appearence = t.GetComponent<UIAppearence>();
                if (appearence != null)
                {
                    alpha *= appearence.LayerAlpha;
                }
            }
        }

        /// <summary>
        /// The state variable that a script holds in the field or property of that name
        /// </summary>
        public static UIStateVariableBase GetVariableInScript(MonoBehaviour script, string variableName)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            FieldInfo field = script.GetType().GetField(variableName, flags);
            if (field != null)
            {
                return field.GetValue(script) as UIStateVariableBase;
            }
            PropertyInfo property = script.GetType().GetProperty(variableName, flags);
            return property == null ? null : property.GetValue(script) as UIStateVariableBase;
        }

        /// <summary>
        /// Where an object in the world shows on the canvas, in the canvas units of a scaler that matches the screen's height
        /// </summary>
        public static Vector2 GetCanvasPointFrom3d(CanvasScaler scaler, Camera camera, GameObject target)
        {
            Vector3 screenPoint = camera.WorldToScreenPoint(target.transform.position);
            return (Vector2)screenPoint * (scaler.referenceResolution.y / Screen.height);
        }
    }
}
