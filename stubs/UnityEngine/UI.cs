// Stand-in for Unity's UI: Canvas (screen-space overlay, laid out to the screen as Unity does), CanvasScaler, graphics that
// keep their values (nothing is drawn), selectables with their events, UnityEvent, the event data types and TextMeshPro's text.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }

    public struct UIVertex
    {
        public Vector3 position;
        public Vector3 normal;
        public Color32 color;
    }

    public sealed class CanvasRenderer : Component
    {
        float alpha = 1f;

        public void SetAlpha(float value)
        {
            alpha = value;
        }

        public float GetAlpha()
        {
            return alpha;
        }
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    // A root canvas covers the screen: its rect is the screen divided by the scale factor, its origin the screen's centre,
    // so the world position of anything on it is its point on the screen in pixels. A camera's canvas (ScreenSpaceCamera)
    // covers the camera's view instead, planeDistance in front of it.
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public float scaleFactor { get; set; } = 1f;
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public float planeDistance { get; set; } = 100f;

        internal static void LayoutAll()
        {
            foreach (Canvas canvas in Object.FindObjectsOfType<Canvas>())
            {
                if (canvas.transform.parent == null)
                {
                    CanvasScaler scaler = canvas.GetComponent<CanvasScaler>();
                    canvas.scaleFactor = scaler == null ? canvas.scaleFactor : scaler.ScaleFor(Screen.width, Screen.height);
                    var rect = (RectTransform)canvas.transform;
                    rect.anchorMin = Vector2.zero;
                    rect.anchorMax = Vector2.zero;
                    rect.pivot = new Vector2(0.5f, 0.5f);
                    rect.sizeDelta = new Vector2(Screen.width, Screen.height) / canvas.scaleFactor;
                    rect.localScale = new Vector3(canvas.scaleFactor, canvas.scaleFactor, canvas.scaleFactor);
                    rect.localPosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
                    Camera camera = canvas.worldCamera;
                    if (canvas.renderMode == RenderMode.ScreenSpaceCamera && camera != null)
                    {
                        float viewHeight = camera.orthographic ? 2f * camera.orthographicSize : 2f * canvas.planeDistance * Mathf.Tan(camera.fieldOfView * Mathf.Deg2Rad / 2f);
                        rect.localScale = Vector3.one * (viewHeight / rect.sizeDelta.y);
                        rect.rotation = camera.transform.rotation;
                        rect.position = camera.transform.position + camera.transform.forward * canvas.planeDistance;
                    }
                }
            }
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        public abstract void RemoveAllListeners();
    }

    // The calls wired in the scene (persistent) are copied with the object that holds the event; AddListener's are not.
    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        List<UnityAction> persistentCalls = new List<UnityAction>();

        public void AddPersistentListener(UnityAction call)
        {
            persistentCalls.Add(call);
        }

        public void AddListener(UnityAction call)
        {
            listeners.Add(call);
        }

        public void RemoveListener(UnityAction call)
        {
            listeners.Remove(call);
        }

        public override void RemoveAllListeners()
        {
            listeners.Clear();
        }

        public void Invoke()
        {
            foreach (UnityAction call in persistentCalls.Concat(listeners).ToList())
            {
                call();
            }
        }
    }

    /// <summary>
    /// This event keeps only calls added with AddListener; Unity's UnityEvent&lt;T0&gt; can also
    /// carry calls wired in the scene, which run before them.
    /// </summary>
    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            listeners.Add(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            listeners.Remove(call);
        }

        public override void RemoveAllListeners()
        {
            listeners.Clear();
        }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in listeners.ToList())
            {
                call(arg0);
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
    }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }
    }

    public class BaseEventData
    {
        /// <summary>
        /// The event system passed in is dropped here; Unity's BaseEventData keeps it and reaches
        /// the current input module and selected object through it.
        /// </summary>
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public GameObject pointerDrag { get; set; }
    }

    public enum EventTriggerType { Drag = 5, BeginDrag = 13, EndDrag = 14 }

    // Unity's EventTrigger: the pointer events the object hears go to the callbacks the scene wired for them.
    public class EventTrigger : MonoBehaviour
    {
        public class TriggerEvent : UnityEngine.Events.UnityEvent<BaseEventData> { }

        public class Entry
        {
            public EventTriggerType eventID;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers = new List<Entry>();

        /// <summary>
        /// Only the three drag events reach the callbacks here; Unity's EventTrigger also passes on
        /// other pointer, selection and navigation events such as enter, exit, click, drop and
        /// scroll.
        /// </summary>
        void Execute(EventTriggerType id, BaseEventData eventData)
        {
            foreach (Entry entry in triggers.Where(t => t.eventID == id))
            {
                entry.callback.Invoke(eventData);
            }
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            Execute(EventTriggerType.BeginDrag, eventData);
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            Execute(EventTriggerType.Drag, eventData);
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            Execute(EventTriggerType.EndDrag, eventData);
        }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform), typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        static readonly Material defaultGraphicMaterial = new Material(Shader.Find("UI/Default")) { name = "Default UI Material" };
        Material customMaterial;

        /// <summary>
        /// Setting the colour only stores it here; in Unity a changed colour also marks the graphic
        /// for redrawing.
        /// </summary>
        public virtual Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public Material defaultMaterial { get { return defaultGraphicMaterial; } }
        public virtual Material material { get { return customMaterial ?? defaultMaterial; } set { customMaterial = value; } }
        public RectTransform rectTransform { get { return (RectTransform)transform; } }

        /// <summary>
        /// Marks nothing here; in Unity it queues the graphic's mesh to be rebuilt before the
        /// canvas is next drawn.
        /// </summary>
        public virtual void SetVerticesDirty()
        {
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }

        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public bool fillCenter { get; set; } = true;
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }

    public class Text : MaskableGraphic
    {
        /// <summary>
        /// Null is kept as given here; Unity's Text stores an empty string instead.
        /// </summary>
        public virtual string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }
        public bool supportRichText { get; set; } = true;
        public float lineSpacing { get; set; } = 1f;
    }

    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color disabledColor { get; set; }
        public float colorMultiplier { get; set; }
        public float fadeDuration { get; set; }

        public static ColorBlock defaultColorBlock
        {
            get
            {
                return new ColorBlock
                {
                    normalColor = Color.white,
                    highlightedColor = new Color(0.96f, 0.96f, 0.96f),
                    pressedColor = new Color(0.78f, 0.78f, 0.78f),
                    disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f),
                    colorMultiplier = 1f,
                    fadeDuration = 0.1f,
                };
            }
        }
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;

        public virtual bool IsInteractable()
        {
            // Only the flag and enabled count here; Unity also refuses interaction when a
            // CanvasGroup above the object forbids it.
            return interactable && enabled;
        }
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        bool isOnValue;

        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        public bool isOn
        {
            get { return isOnValue; }
            set
            {
                if (value != isOnValue)
                {
                    isOnValue = value;
                    onValueChanged.Invoke(value);
                }
            }
        }
    }

    public class InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        public class SubmitEvent : UnityEvent<string>
        {
        }

        string textValue = "";

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();

        public string text
        {
            get { return textValue; }
            set
            {
                // Text is kept as given apart from null here; Unity's InputField also cuts it to
                // its character limit and filters it by its content type.
                value = value ?? "";
                if (value != textValue)
                {
                    textValue = value;
                    onValueChanged.Invoke(value);
                }
            }
        }
    }

    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize }

        /// <summary>
        /// This starts as scale-with-screen-size here; Unity's CanvasScaler starts at constant
        /// pixel size.
        /// </summary>
        public ScaleMode uiScaleMode { get; set; } = ScaleMode.ScaleWithScreenSize;
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
        public float matchWidthOrHeight { get; set; }

        // Unity's match of width and height, on a logarithmic scale.
        internal float ScaleFor(float width, float height)
        {
            if (uiScaleMode == ScaleMode.ConstantPixelSize)
            {
                // Always 1 here; Unity uses the scaler's scaleFactor setting, which starts at 1.
                return 1f;
            }
            float logWidth = Mathf.Log(width / referenceResolution.x, 2f);
            float logHeight = Mathf.Log(height / referenceResolution.y, 2f);
            return Mathf.Pow(2f, Mathf.Lerp(logWidth, logHeight, matchWidthOrHeight));
        }
    }

    public class VertexHelper
    {
        readonly List<UIVertex> stream = new List<UIVertex>();

        public void Clear()
        {
            stream.Clear();
        }

        public void GetUIVertexStream(List<UIVertex> output)
        {
            output.Clear();
            output.AddRange(stream);
        }

        public void AddUIVertexTriangleStream(List<UIVertex> verts)
        {
            stream.AddRange(verts);
        }
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.UI.MaskableGraphic
    {
        public string text { get; set; } = "";
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
