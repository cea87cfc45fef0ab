// Stand-in for Unity's engine services: Time, Screen, Input, Debug, Application, PlayerPrefs (kept in a file),
// JsonUtility, Resources (files from the Resources folders the host names), assets, Camera, colliders, Animation.
// Nothing here renders, plays sound or video; a device API answers as a device with nothing to tell.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class SpaceAttribute : Attribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TextAreaAttribute : Attribute { public TextAreaAttribute() { } public TextAreaAttribute(int minLines, int maxLines) { } }
    [AttributeUsage(AttributeTargets.Field)] public class MultilineAttribute : Attribute { public MultilineAttribute() { } }
    [AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class CreateAssetMenuAttribute : Attribute { public string fileName { get; set; } public string menuName { get; set; } public int order { get; set; } }
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)] public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public Type m_Type1;

        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }

        public RequireComponent(Type requiredComponent, Type requiredComponent2)
        {
            m_Type0 = requiredComponent;
            m_Type1 = requiredComponent2;
        }
    }

    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static int frameCount { get; private set; }

        internal static void Advance(float dt)
        {
            deltaTime = dt;
            time += dt;
            frameCount++;
        }

        internal static void Reset()
        {
            time = 0f;
            deltaTime = 0f;
            frameCount = 0;
        }
    }

    public static class Debug
    {
        // Where the log goes; the host may point it elsewhere.
        public static TextWriter Output = Console.Error;

        public static void Log(object message)
        {
            Output.WriteLine(message);
        }

        /// <summary>
        /// The context is ignored in this stub, while Unity uses it to point the Console entry at
        /// that object.
        /// </summary>
        public static void Log(object message, Object context)
        {
            Log(message);
        }

        public static void LogWarning(object message)
        {
            Output.WriteLine("Warning: " + message);
        }

        public static void LogWarning(object message, Object context)
        {
            LogWarning(message);
        }

        public static void LogError(object message)
        {
            Output.WriteLine("Error: " + message);
        }

        public static void LogError(object message, Object context)
        {
            LogError(message);
        }

        public static void LogException(Exception exception)
        {
            Output.WriteLine("Exception: " + exception);
        }

        /// <summary>
        /// Draws nothing in this stub, while Unity draws the ray as a line in the Scene view.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir, Color color)
        {
        }
    }

    public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5, Landscape = 3 }
    public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown }

    public static class Screen
    {
        /// <summary>
        /// Width, height and dpi can be set freely in this stub, while in Unity they are read-only
        /// and report the real display.
        /// </summary>
        public static int width { get; set; }
        public static int height { get; set; }
        public static float dpi { get; set; }
        static ScreenOrientation orientationValue;

        // A device turned to a fixed orientation swaps its sides when they do not fit it.
        public static ScreenOrientation orientation
        {
            get { return orientationValue; }
            set
            {
                orientationValue = value;
                bool portrait = value == ScreenOrientation.Portrait || value == ScreenOrientation.PortraitUpsideDown;
                bool landscape = value == ScreenOrientation.LandscapeLeft || value == ScreenOrientation.LandscapeRight;
                if (portrait && width > height || landscape && height > width)
                {
                    (width, height) = (height, width);
                }
            }
        }

        internal static void Reset()
        {
            width = 1920;
            height = 1080;
            dpi = 160f;
            orientationValue = ScreenOrientation.LandscapeLeft;
        }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow, DownArrow, RightArrow, LeftArrow, Mouse0, Mouse1
    }

    // The host sets what the user does; it holds for the next frame.
    public static class Input
    {
        static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> keysUp = new HashSet<KeyCode>();
        static readonly List<Touch> touchList = new List<Touch>();

        /// <summary>
        /// The host sets mousePosition and deviceOrientation here, while in Unity both are
        /// read-only and come from the device.
        /// </summary>
        public static Vector3 mousePosition { get; set; }
        public static DeviceOrientation deviceOrientation { get; set; }
        public static int touchCount { get { return touchList.Count; } }

        public static Touch GetTouch(int index)
        {
            return touchList[index];
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return keysDown.Contains(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return keysUp.Contains(key);
        }

        public static bool GetMouseButtonDown(int button)
        {
            return GetKeyDown(KeyCode.Mouse0 + button);
        }

        public static bool GetMouseButtonUp(int button)
        {
            return GetKeyUp(KeyCode.Mouse0 + button);
        }

        // Host side: a key (or mouse button) goes down or up at the next frame.
        public static void SetKey(KeyCode key, bool down)
        {
            (down ? keysDown : keysUp).Add(key);
        }

        // Host side: one finger at a screen point in a phase, for the next frame; the mouse follows it.
        public static void SetTouch(Vector2 position, TouchPhase phase)
        {
            touchList.Clear();
            touchList.Add(new Touch { position = position, phase = phase });
            mousePosition = position;
            if (phase == TouchPhase.Began || phase == TouchPhase.Ended)
            {
                SetKey(KeyCode.Mouse0, phase == TouchPhase.Began);
            }
        }

        internal static void EndFrame()
        {
            keysDown.Clear();
            keysUp.Clear();
            if (touchList.Count > 0)
            {
                Touch t = touchList[0];
                touchList.Clear();
                if (t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled)
                {
                    touchList.Add(new Touch { position = t.position, phase = TouchPhase.Stationary });
                }
            }
        }

        internal static void Reset()
        {
            keysDown.Clear();
            keysUp.Clear();
            touchList.Clear();
            mousePosition = Vector3.zero;
            deviceOrientation = DeviceOrientation.Unknown;
        }
    }

    public static class Application
    {
        /// <summary>
        /// In this stub this is a fixed, writable field, while Unity's Application.version is a
        /// read-only property taken from the player settings.
        /// </summary>
        public static string version = "1.0";
    }

    public static class SystemInfo
    {
        /// <summary>
        /// In this stub this is always the same fixed name, while Unity reports the model of the
        /// device the player runs on.
        /// </summary>
        public static string deviceModel = "PC";
    }

    public static class PlayerPrefs
    {
        // The file the preferences are kept in; the host may point it elsewhere.
        public static string FilePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "IxroDor.PlayerPrefs.json");
        static Dictionary<string, string> values;
        static string loadedFrom;

        static Dictionary<string, string> Values
        {
            get
            {
                if (values == null || loadedFrom != FilePath)
                {
                    loadedFrom = FilePath;
                    values = File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();
                }
                return values;
            }
        }

        public static string GetString(string key)
        {
            return GetString(key, "");
        }

        public static string GetString(string key, string defaultValue)
        {
            return Values.TryGetValue(key, out string v) ? v : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Values[key] = value;
        }

        public static void DeleteKey(string key)
        {
            Values.Remove(key);
        }

        /// <summary>
        /// In this stub preferences reach the file only when Save is called, while Unity also
        /// writes them when the application quits.
        /// </summary>
        public static void Save()
        {
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        }
    }

    // Unity's JsonUtility: public and [SerializeField] fields, enums as numbers, nested serializable classes, arrays and lists.
    public static class JsonUtility
    {
        const BindingFlags AllFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            return type.GetFields(AllFields).Where(f => !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField))));
        }

        /// <summary>
        /// Here T may be an array or a list, which Unity's JsonUtility refuses because it wants the
        /// JSON to stand for an object.
        /// </summary>
        public static T FromJson<T>(string json)
        {
            using (JsonDocument doc = JsonDocument.Parse(json))
            {
                return (T)Read(doc.RootElement, typeof(T));
            }
        }

        public static void FromJsonOverwrite(string json, object target)
        {
            using (JsonDocument doc = JsonDocument.Parse(json))
            {
                Fill(doc.RootElement, target);
            }
        }

        static void Fill(JsonElement e, object target)
        {
            foreach (FieldInfo f in SerializedFields(target.GetType()))
            {
                if (e.TryGetProperty(f.Name, out JsonElement value))
                {
                    f.SetValue(target, Read(value, f.FieldType));
                }
            }
        }

        static object Read(JsonElement e, Type type)
        {
            if (e.ValueKind == JsonValueKind.Null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (type == typeof(string))
            {
                return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
            }
            if (type == typeof(bool))
            {
                return e.ValueKind == JsonValueKind.True || e.ValueKind == JsonValueKind.Number && e.GetDouble() != 0;
            }
            if (type.IsEnum)
            {
                return e.ValueKind == JsonValueKind.String ? Enum.Parse(type, e.GetString()) : Enum.ToObject(type, e.GetInt64());
            }
            if (type.IsPrimitive || type == typeof(decimal))
            {
                return Convert.ChangeType(e.GetDouble(), type, CultureInfo.InvariantCulture);
            }
            if (type.IsArray)
            {
                List<object> items = e.EnumerateArray().Select(i => Read(i, type.GetElementType())).ToList();
                var array = Array.CreateInstance(type.GetElementType(), items.Count);
                for (int i = 0; i < items.Count; i++)
                {
                    array.SetValue(items[i], i);
                }
                return array;
            }
            if (typeof(IList).IsAssignableFrom(type) && type.IsGenericType)
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (JsonElement item in e.EnumerateArray())
                {
                    list.Add(Read(item, type.GetGenericArguments()[0]));
                }
                return list;
            }
            // Any class is filled here, while Unity's JsonUtility only serializes fields of types
            // marked Serializable and calls ISerializationCallbackReceiver's methods, which this
            // stub never calls.
            object result = Activator.CreateInstance(type, true);
            Fill(e, result);
            return result;
        }

        public static string ToJson(object obj)
        {
            return ToJson(obj, false);
        }

        public static string ToJson(object obj, bool prettyPrint)
        {
            var sb = new StringBuilder();
            Write(sb, obj);
            return prettyPrint ? JsonSerializer.Serialize(JsonDocument.Parse(sb.ToString()).RootElement, new JsonSerializerOptions { WriteIndented = true }) : sb.ToString();
        }

        static void Write(StringBuilder sb, object value)
        {
            switch (value)
            {
                // A null field is written as null here, while Unity writes a null nested
                // serializable class as an object with default fields.
                case null:
                    sb.Append("null");
                    return;
                case string s:
                    sb.Append(JsonSerializer.Serialize(s));
                    return;
                case bool b:
                    sb.Append(b ? "true" : "false");
                    return;
                case Enum en:
                    sb.Append(Convert.ToInt64(en).ToString(CultureInfo.InvariantCulture));
                    return;
                case IConvertible c when value.GetType().IsPrimitive:
                    sb.Append(c.ToString(CultureInfo.InvariantCulture));
                    return;
                case IEnumerable list:
                    sb.Append('[');
                    bool firstItem = true;
                    foreach (object item in list)
                    {
                        sb.Append(firstItem ? "" : ",");
                        firstItem = false;
                        Write(sb, item);
                    }
                    sb.Append(']');
                    return;
            }
            sb.Append('{');
            bool first = true;
            foreach (FieldInfo f in SerializedFields(value.GetType()))
            {
                sb.Append(first ? "\"" : ",\"").Append(f.Name).Append("\":");
                first = false;
                Write(sb, f.GetValue(value));
            }
            sb.Append('}');
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; }
        /// <summary>
        /// Unity gives the file's raw bytes, while this stub encodes the text again as UTF-8, so a
        /// binary file does not come back unchanged.
        /// </summary>
        public byte[] bytes { get { return Encoding.UTF8.GetBytes(text); } }
    }

    public class Font : Object { }

    public class Texture : Object
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public static Texture2D whiteTexture { get; } = new Texture2D(4, 4) { name = "white" };
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; set; }
        public Rect rect { get; set; }

        /// <summary>
        /// The pivot argument is dropped in this stub, while Unity's sprite keeps it as its pivot.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect };
        }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new shader in this stub, while Unity returns null for a shader it
        /// cannot find.
        /// </summary>
        public static Shader Find(string name)
        {
            return new Shader { name = name };
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            color = source.color;
            name = source.name;
            foreach (KeyValuePair<string, float> pair in source.floats)
            {
                floats[pair.Key] = pair.Value;
            }
        }

        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;

        public float GetFloat(string property)
        {
            return floats.TryGetValue(property, out float v) ? v : 0f;
        }

        public void SetFloat(string property, float value)
        {
            floats[property] = value;
        }
    }

    // Resources.Load reads from the Resources folders that the host names. Text files become TextAssets;
    // art is a blank placeholder made when a file of that name stands there.
    public static class Resources
    {
        public static readonly List<string> Folders = new List<string>();

        static string FindFile(string path)
        {
            foreach (string folder in Folders)
            {
                string dir = System.IO.Path.GetDirectoryName(System.IO.Path.Combine(folder, path));
                if (Directory.Exists(dir))
                {
                    string file = Directory.GetFiles(dir).FirstOrDefault(f => System.IO.Path.GetFileNameWithoutExtension(f) == System.IO.Path.GetFileName(path));
                    if (file != null)
                    {
                        return file;
                    }
                }
            }
            return null;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            string file = FindFile(path);
            if (file == null)
            {
                return null;
            }
            if (systemTypeInstance == typeof(TextAsset) || systemTypeInstance == typeof(Object))
            {
                return new TextAsset(File.ReadAllText(file)) { name = System.IO.Path.GetFileName(path) };
            }
            if (systemTypeInstance == typeof(Material))
            {
                // In this stub a material file holds only a shader name as text, while Unity loads
                // a material asset with its shader and properties.
                return new Material(Shader.Find(File.ReadAllText(file).Trim())) { name = System.IO.Path.GetFileName(path) };
            }
            var placeholder = (Object)Activator.CreateInstance(systemTypeInstance, true);
            placeholder.name = System.IO.Path.GetFileName(path);
            return placeholder;
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object GetBuiltinResource(Type type, string path)
        {
            var builtin = (Object)Activator.CreateInstance(type, true);
            builtin.name = System.IO.Path.GetFileNameWithoutExtension(path);
            return builtin;
        }
    }

    public class Camera : Behaviour
    {
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float aspect { get { return (float)Screen.width / Screen.height; } }
        /// <summary>
        /// In this stub these always cover the whole screen, while Unity measures the camera's own
        /// pixel rect, which may be only part of the screen.
        /// </summary>
        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }

        public static Camera main
        {
            get
            {
                Camera[] cameras = Object.FindObjectsOfType<Camera>();
                return cameras.FirstOrDefault(c => c.CompareTag("MainCamera") && c.enabled);
            }
        }

        Matrix4x4 projectionMatrix
        {
            get
            {
                if (orthographic)
                {
                    float h = orthographicSize;
                    return Matrix4x4.Ortho(-h * aspect, h * aspect, -h, h, nearClipPlane, farClipPlane);
                }
                return Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
            }
        }

        // Camera space looks down -z, as in Unity.
        Matrix4x4 worldToCameraMatrix
        {
            get { return Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * transform.worldToLocalMatrix; }
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 view = worldToCameraMatrix.MultiplyPoint3x4(position);
            Vector3 clip = projectionMatrix.MultiplyPoint(view);
            return new Vector3((clip.x + 1f) / 2f, (clip.y + 1f) / 2f, -view.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float depth = position.z;
            Vector3 ndc = new Vector3(position.x * 2f - 1f, position.y * 2f - 1f, 0f);
            Vector3 local;
            if (orthographic)
            {
                local = new Vector3(ndc.x * orthographicSize * aspect, ndc.y * orthographicSize, depth);
            }
            else
            {
                float h = Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2f) * depth;
                local = new Vector3(ndc.x * h * aspect, ndc.y * h, depth);
            }
            return transform.TransformPoint(local);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z));
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 near = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            Vector3 far = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane + 1f));
            return new Ray(near, far - near);
        }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        public Transform transform { get { return collider == null ? null : collider.transform; } }
    }

    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;

        public abstract bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        // The ray is taken into the box's own space, where the box is axis-aligned.
        public override bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            Vector3 origin = transform.InverseTransformPoint(ray.origin);
            Vector3 direction = transform.InverseTransformVector(ray.direction);
            var box = new Bounds(center, size);
            if (!enabled || !box.IntersectRay(new Ray(origin, direction), out float localDistance))
            {
                return false;
            }
            Vector3 point = transform.TransformPoint(origin + direction.normalized * localDistance);
            float distance = Vector3.Distance(ray.origin, point);
            if (distance > maxDistance)
            {
                return false;
            }
            // The normal here is the reverse of the ray direction, while Unity gives the surface
            // normal of the face that was hit.
            hitInfo = new RaycastHit { point = point, distance = distance, collider = this, normal = -ray.direction };
            return true;
        }
    }

    public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }
    public enum AnimationBlendMode { Blend, Additive }
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

    // A clip holds no curves here; the scene that builds it may give it what sampling does to the objects.
    public class AnimationClip : Object
    {
        /// <summary>
        /// Length can be set on a clip in this stub, while in Unity it is read-only and follows the
        /// clip's curves.
        /// </summary>
        public float length { get; set; } = 1f;
        public WrapMode wrapMode { get; set; }
        public Action<GameObject, float> sample;
    }

    public class AnimationState
    {
        public string name { get; set; }
        public AnimationClip clip { get; set; }
        public bool enabled { get; set; }
        public float time { get; set; }
        public float speed { get; set; } = 1f;
        public int layer { get; set; }
        public WrapMode wrapMode { get; set; }
        public AnimationBlendMode blendMode { get; set; }
        public float length { get { return clip.length; } }
        public float normalizedTime { get { return time / length; } set { time = value * length; } }
    }

    // The engine moves every playing state on by its speed each frame and samples its clip.
    public class Animation : Behaviour, IEnumerable
    {
        readonly List<AnimationState> states = new List<AnimationState>();

        public AnimationClip clip { get; set; }
        public WrapMode wrapMode { get; set; }

        public AnimationState this[string name] { get { return states.FirstOrDefault(s => s.name == name); } }

        public IEnumerator GetEnumerator()
        {
            return states.GetEnumerator();
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            states.RemoveAll(s => s.name == newName);
            states.Add(new AnimationState { name = newName, clip = clip, wrapMode = clip.wrapMode });
        }

        public bool Play()
        {
            return clip != null && Play(clip.name);
        }

        public bool Play(string animation)
        {
            return Play(animation, PlayMode.StopSameLayer);
        }

        public bool Play(string animation, PlayMode mode)
        {
            AnimationState state = this[animation];
            if (state == null)
            {
                return false;
            }
            foreach (AnimationState other in states)
            {
                if (other != state && (mode == PlayMode.StopAll || other.layer == state.layer))
                {
                    other.enabled = false;
                }
            }
            state.enabled = true;
            return true;
        }

        public void Stop()
        {
            foreach (AnimationState state in states)
            {
                state.enabled = false;
                state.time = 0f;
            }
        }

        public void Stop(string name)
        {
            AnimationState state = this[name];
            if (state != null)
            {
                state.enabled = false;
                state.time = 0f;
            }
        }

        internal void Advance(float dt)
        {
            foreach (AnimationState state in states.Where(s => s.enabled).ToList())
            {
                state.time += dt * state.speed;
                WrapMode mode = state.wrapMode == WrapMode.Default ? wrapMode : state.wrapMode;
                float length = state.length;
                if (mode == WrapMode.Loop)
                {
                    state.time = Mathf.Repeat(state.time, length);
                }
                else if (mode == WrapMode.PingPong)
                {
                    state.clip.sample?.Invoke(gameObject, Mathf.PingPong(state.time, length));
                    continue;
                }
                else if (mode == WrapMode.ClampForever)
                {
                    state.time = Mathf.Clamp(state.time, 0f, length);
                }
                else if (state.time > length || state.time < 0f)
                {
                    state.clip.sample?.Invoke(gameObject, Mathf.Clamp(state.time, 0f, length));
                    state.enabled = false;
                    state.time = 0f;
                    continue;
                }
                state.clip.sample?.Invoke(gameObject, state.time);
            }
        }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

        /// <summary>
        /// The value is only stored in this stub, while Unity's Animator feeds it to the state
        /// machine's transitions.
        /// </summary>
        public void SetBool(string name, bool value)
        {
            parameters[name] = value;
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// An operation is done at once unless done is replaced, while a Unity operation finishes
        /// over later frames.
        /// </summary>
        internal Func<bool> done = () => true;

        public bool isDone { get { return done(); } }
    }

    public enum FullScreenMovieControlMode { Full, Minimal, CancelOnInput, Hidden }

    // No video is played; the request is logged.
    public static class Handheld
    {
        public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode)
        {
            Debug.Log("Full-screen movie requested: " + path);
            return true;
        }
    }

    // A device with nothing to tell: every Java call answers with a default, or an empty object.
    public class AndroidJavaObject : IDisposable
    {
        /// <summary>
        /// The class name and arguments are ignored and no Java object is made, while Unity
        /// constructs the object through JNI on Android.
        /// </summary>
        public AndroidJavaObject(string className, params object[] args)
        {
        }

        public void Dispose()
        {
        }

        public ReturnType Call<ReturnType>(string methodName, params object[] args)
        {
            return Answer<ReturnType>();
        }

        public FieldType GetStatic<FieldType>(string fieldName)
        {
            return Answer<FieldType>();
        }

        static T Answer<T>()
        {
            return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject("") : default(T);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName)
        {
        }
    }
}
