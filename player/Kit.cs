using System;
using UIFramework;
using UnityEngine;
using UnityEngine.UI;

namespace IxroDor.Player
{
    // What the scene files would hold, made by hand: objects, components and the UI framework's states and transitions.
    // No art: images are blank.
    public static class Kit
    {
        public static GameObject Canvas(string name, Vector2 referenceResolution)
        {
            var go = new GameObject(name, typeof(RectTransform), typeof(Canvas));
            go.AddComponent<CanvasScaler>().referenceResolution = referenceResolution;
            go.GetComponent<CanvasScaler>().matchWidthOrHeight = 1f;
            return go;
        }

        // A UI object under a parent, centred, of the given size.
        public static GameObject Ui(string name, Transform parent, float width = 100f, float height = 100f)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            ((RectTransform)go.transform).sizeDelta = new Vector2(width, height);
            return go;
        }

        public static T Add<T>(GameObject go) where T : Component
        {
            T component = go.GetComponent<T>();
            return component != null ? component : go.AddComponent<T>();
        }

        public static Text Text(string name, Transform parent, string text = "")
        {
            Text label = Ui(name, parent).AddComponent<Text>();
            label.text = text;
            return label;
        }

        public static Button Button(string name, Transform parent, Action onClick = null)
        {
            GameObject go = Ui(name, parent);
            go.AddComponent<Image>();
            Button button = go.AddComponent<Button>();
            if (onClick != null)
            {
                button.onClick.AddPersistentListener(() => onClick());
            }
            return button;
        }

        // A state manager with these states, the first the default.
        public static UIStateManager States(GameObject go, params string[] names)
        {
            UIStateManager manager = Add<UIStateManager>(go);
            manager.States.Clear();
            foreach (string name in names)
            {
                manager.States.Add(new UIMasterState(name, manager.StateReferenceCounter++));
            }
            manager.SetActiveState(names[0], false, false);
            return manager;
        }

        // An owner as the editor adds it: one state per state of the object's manager, each bound to the default state.
        public static T Owner<T>(GameObject go) where T : UIBaseStateOwner
        {
            if (typeof(T) == typeof(UIText))
            {
                Add<Text>(go);
            }
            T owner = go.AddComponent<T>();
            typeof(T).BaseType.GetMethod("Reset", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(owner, null);
            return owner;
        }

        // A value a state holds for itself, no longer bound to the default state's.
        public static void Set<T>(UIStateVariable<T> variable, T value)
        {
            variable.ClearBinding();
            variable.Value = value;
        }

        public static void Set(UIStateEnumeration variable, Enum value)
        {
            variable.ClearBinding();
            variable.Value = value;
        }

        public static UIStateTransition Transition(GameObject go, string from, string to, float length, float delay = 0f, UITransitionTypeId style = UITransitionTypeId.SineEaseOut)
        {
            UIStateManager manager = go.GetComponent<UIStateManager>();
            UITransitionManager transitions = Add<UITransitionManager>(go);
            transitions.CreateTransitionsForState(manager.GetState(from), manager.GetState(to));
            UIStateTransition transition = transitions.myTransitions[transitions.myTransitions.Count - 1];
            transition.Length.Value = length;
            transition.Delay.Value = delay;
            transition.TransitionStyle.Value = style;
            return transition;
        }

        // Transitions both ways between every pair of states.
        public static void Transitions(GameObject go, float length, float delay = 0f)
        {
            string[] states = go.GetComponent<UIStateManager>().GetAllStates(false);
            foreach (string from in states)
            {
                foreach (string to in states)
                {
                    if (from != to)
                    {
                        Transition(go, from, to, length, delay);
                    }
                }
            }
        }
    }
}
