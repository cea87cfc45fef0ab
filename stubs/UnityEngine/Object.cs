// Stand-in for Unity's object model: Object, GameObject, Component, Behaviour, MonoBehaviour, ScriptableObject.
// Messages (Awake, OnEnable, Start, Update...) are delivered by PlayerLoop, as the engine would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's object model: equality and the bool conversion treat a destroyed object as
    /// null, a GameObject holds its components in a list with the Transform added first, and
    /// AddComponent, SetActive, enabled and Destroy hand off to PlayerLoop, which queues
    /// destruction and delivers the lifecycle messages. Instantiate goes through Cloner, which
    /// copies a GameObject tree inside PlayerLoop.Loading. It maps each source object and component
    /// to its copy, then copies fields so that references into the tree point at the copies.
    /// </summary>
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSave = 52, HideAndDontSave = 61 }

    public class Object
    {
        static int nextId;
        readonly int id = ++nextId;
        string objectName;
        internal bool destroyed;

        public virtual string name { get { return objectName; } set { objectName = value; } }
        public HideFlags hideFlags { get; set; }

        static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b))
            {
                return IsNull(a) && IsNull(b);
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : other == null && destroyed;
        }

        public override int GetHashCode()
        {
            return id;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public static void Destroy(Object obj)
        {
            PlayerLoop.DestroyAtEndOfFrame(obj);
        }

        /// <summary>
        /// The delay t is ignored here, so the object goes at the end of the current frame, while
        /// Unity waits t seconds first.
        /// </summary>
        public static void Destroy(Object obj, float t)
        {
            PlayerLoop.DestroyAtEndOfFrame(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            PlayerLoop.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            PlayerLoop.KeepOnLoad(go.transform.root.gameObject);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Cloner.Clone(original, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Cloner.Clone(original, parent);
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return PlayerLoop.AllComponents(false).OfType<T>().FirstOrDefault();
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return PlayerLoop.AllComponents(false).OfType<T>().ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelf_ = true;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, new Type[0])
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Type transformType = components.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform);
            PlayerLoop.Register(this);
            AddComponent(transformType);
            foreach (Type t in components)
            {
                if (t != typeof(RectTransform) && t != typeof(Transform))
                {
                    AddComponent(t);
                }
            }
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any string is accepted as a tag in this stub, while Unity throws when a tag that is not
        /// defined in its tag list is set.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool activeSelf { get { return activeSelf_; } }

        public bool activeInHierarchy
        {
            get { return !destroyed && activeSelf_ && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public bool CompareTag(string t)
        {
            return tag == t;
        }

        public void SetActive(bool value)
        {
            if (value == activeSelf_)
            {
                return;
            }
            bool before = activeInHierarchy;
            activeSelf_ = value;
            PlayerLoop.HierarchyActivationChanged(this, before);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type needed in new[] { req.m_Type0, req.m_Type1 })
                {
                    if (needed != null && GetComponent(needed) == null && !(needed == typeof(RectTransform) && transform is RectTransform))
                    {
                        AddComponent(needed);
                    }
                }
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            if (c is Transform t && components.Count > 0)
            {
                // Unity swaps a Transform for a RectTransform when a UI component needs one.
                Transform old = transform;
                t.TakeOver(old);
                components[0] = t;
                return t;
            }
            components.Add(c);
            PlayerLoop.ComponentAdded(c);
            return c;
        }

        public Component GetComponent(Type type)
        {
            return components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
        }

        public T GetComponent<T>()
        {
            return components.Where(c => !c.destroyed).OfType<T>().FirstOrDefault();
        }

        public T[] GetComponents<T>()
        {
            return components.Where(c => !c.destroyed).OfType<T>().ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !go.activeInHierarchy)
            {
                return;
            }
            found.AddRange(go.GetComponents<T>());
            foreach (Transform child in go.transform)
            {
                Collect(child.gameObject, includeInactive, found);
            }
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.activeInHierarchy ? t.gameObject.GetComponent<T>() : default(T);
                if (found != null)
                {
                    return found;
                }
            }
            return default(T);
        }

        public static GameObject Find(string name)
        {
            return PlayerLoop.AllObjects(false).FirstOrDefault(g => g.name == name);
        }
    }

    public class Component : Object
    {
        internal GameObject go;

        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go.transform; } }
        public override string name { get { return go.name; } set { go.name = value; } }
        public string tag { get { return go.tag; } set { go.tag = value; } }

        public bool CompareTag(string t)
        {
            return go.tag == t;
        }

        public Component GetComponent(Type type)
        {
            return go.GetComponent(type);
        }

        public T GetComponent<T>()
        {
            return go.GetComponent<T>();
        }

        public T[] GetComponents<T>()
        {
            return go.GetComponents<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return go.GetComponentInChildren<T>();
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return go.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return go.GetComponentsInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return go.GetComponentsInChildren<T>(includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            return go.GetComponentInParent<T>();
        }
    }

    public class Behaviour : Component
    {
        bool enabledSelf = true;

        public bool enabled
        {
            get { return enabledSelf; }
            set
            {
                if (value != enabledSelf)
                {
                    enabledSelf = value;
                    PlayerLoop.EnabledChanged(this);
                }
            }
        }

        public bool isActiveAndEnabled { get { return enabledSelf && go.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return PlayerLoop.StartCoroutine(this, routine);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            MethodInfo m = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return StartCoroutine((IEnumerator)m.Invoke(this, null));
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
            {
                routine.stopped = true;
            }
        }

        public void StopCoroutine(IEnumerator routine)
        {
            PlayerLoop.StopCoroutines(this, routine);
        }

        public void StopAllCoroutines()
        {
            PlayerLoop.StopCoroutines(this, null);
        }

        public void Invoke(string methodName, float time)
        {
            PlayerLoop.Invoke(this, methodName, time);
        }

        public static void print(object message)
        {
            Debug.Log(message);
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            // This only constructs the instance, while Unity's CreateInstance also sends Awake and
            // OnEnable to the new ScriptableObject.
            return (T)Activator.CreateInstance(typeof(T), true);
        }
    }

    // Object.Instantiate: copies a hierarchy and re-points references that lead inside it, as Unity's serialized copy does.
    static class Cloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public static Object Clone(Object original, Transform parent)
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                // The copy gets no name from the original, because CopyFields stops before
                // Object's own fields, while Unity names every instantiated object after its
                // original with "(Clone)" appended.
                Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, new Dictionary<object, object>());
                return copy;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject clone = null;
            PlayerLoop.Loading(() =>
            {
                clone = CopyTree(source, map);
                clone.name = source.name + "(Clone)";
                if (parent != null)
                {
                    clone.transform.SetParent(parent, false);
                }
                foreach (KeyValuePair<object, object> pair in map.ToList())
                {
                    if (pair.Key is Component c && !(c is Transform))
                    {
                        CopyFields(c, pair.Value, map);
                    }
                }
            });
            return original is GameObject ? clone : (Object)map[original];
        }

        static GameObject CopyTree(GameObject source, Dictionary<object, object> map)
        {
            var copy = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0]);
            copy.tag = source.tag;
            copy.activeSelf_ = source.activeSelf_;
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.CopyFrom(source.transform);
            foreach (Component c in source.components.Skip(1))
            {
                Component existing = copy.GetComponent(c.GetType());
                map[c] = existing != null && existing.GetType() == c.GetType() && !map.ContainsValue(existing) ? existing : copy.AddComponent(c.GetType());
            }
            foreach (Transform child in source.transform)
            {
                CopyTree(child.gameObject, map).transform.SetParent(copy.transform, false);
            }
            return copy;
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            for (Type t = from.GetType(); t != null && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    // Every writable instance field is copied, including private fields without
                    // SerializeField and fields marked NonSerialized, while Unity's Instantiate
                    // copies only serialized fields.
                    if (!f.IsLiteral && !f.IsInitOnly && !typeof(Delegate).IsAssignableFrom(f.FieldType))
                    {
                        f.SetValue(to, CopyValue(f.GetValue(from), map));
                    }
                }
            }
        }

        static object CopyValue(object value, Dictionary<object, object> map)
        {
            if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum)
            {
                return value;
            }
            if (map.TryGetValue(value, out object mapped))
            {
                return mapped;
            }
            if (value is Object || value is Delegate || value.GetType().IsValueType && !value.GetType().IsGenericType)
            {
                return value;
            }
            if (value is Array array)
            {
                var copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                map[value] = copy;
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CopyValue(array.GetValue(i), map), i);
                }
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                map[value] = copy;
                foreach (object item in list)
                {
                    copy.Add(CopyValue(item, map));
                }
                return copy;
            }
            if (value.GetType().IsDefined(typeof(SerializableAttribute), false))
            {
                object copy = Activator.CreateInstance(value.GetType(), true);
                map[value] = copy;
                CopyFields(value, copy, map);
                return copy;
            }
            return value;
        }
    }
}
