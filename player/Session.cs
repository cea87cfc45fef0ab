/*
 * Runs a headless session of one registered program and drives it with typed commands. The
 * constructor reads the options and sets up the screen size, logging, resources and preferences.
 * It then starts the named program and lets half a second of frames pass before taking the first
 * snapshot. Run turns each command into simulated input applied over whole PlayerLoop frames and
 * answers with Changes. Changes compares every on-screen text with the snapshot kept in screen,
 * then replaces it, so each call, including the one inside show, becomes the baseline for the
 * next.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace IxroDor.Player
{
    // One run of the program: the scenes registered, the first loaded, and the user's typed commands carried out
    // frame by frame, each answered with what changed on screen.
    public class Session
    {
        /// <summary>
        /// Looked up by the first command-line argument; Main prints these keys as the list of
        /// programs when no argument is given.
        /// </summary>
        public static readonly Dictionary<string, Action<Session>> Programs = new Dictionary<string, Action<Session>>
        {
            { "pka", PkaScene.Start },
            { "zalrofen", ZalrofenScene.Start },
        };

        // The options given after the program's name, "--name value" or a bare "--flag".
        public readonly Dictionary<string, string> Options = new Dictionary<string, string>();
        public readonly string Opening;
        /// <summary>
        /// Texts keyed by hierarchy path as of the last Changes call; scene starts null, so the
        /// first Changes always reports the scene.
        /// </summary>
        Dictionary<string, string> screen = new Dictionary<string, string>();
        string scene;

        public Session(string program, params string[] options)
        {
            for (int i = 0; i < options.Length; i++)
            {
                // A token takes the next one as its value only when that one does not start with
                // "--": "--log --width 800" gives log = "" and width = "800". A repeated option
                // keeps its last value.
                bool hasValue = i + 1 < options.Length && !options[i + 1].StartsWith("--");
                Options[options[i].TrimStart('-')] = hasValue ? options[++i] : "";
            }
            PlayerLoop.Reset();
            Debug.Output = Options.ContainsKey("log") ? Console.Error : TextWriter.Null;
            // Options are parsed as invariant-culture floats, so "1.5" works but "1,5" does not;
            // width and height are truncated by the cast, so 1920.7 becomes 1920.
            Screen.width = (int)Option("width", 1920);
            Screen.height = (int)Option("height", 1080);
            Screen.dpi = Option("dpi", 160);
            Resources.Folders.Clear();
            Resources.Folders.Add(System.IO.Path.Combine(AppContext.BaseDirectory, "Resources"));
            if (Options.TryGetValue("prefs", out string prefs))
            {
                PlayerPrefs.FilePath = prefs;
            }
            // An unknown program name is reported as an ArgumentException, which Main prints
            // before any command is read.
            if (!Programs.TryGetValue(program, out Action<Session> start))
            {
                throw new ArgumentException("No program '" + program + "'; there are: " + string.Join(", ", Programs.Keys));
            }
            start(this);
            PlayerLoop.Run(0.5f);
            Opening = Changes();
        }

        public float Option(string name, float defaultValue)
        {
            return Options.TryGetValue(name, out string value) ? Number(value) : defaultValue;
        }

        public string Scene { get { return PlayerLoop.ActiveScene; } }

        public string Run(string command)
        {
            // Runs of spaces collapse, and rest is rejoined with single spaces, so "click Main
            // Menu" looks up "Main Menu".
            string[] words = command.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return "";
            }
            string rest = string.Join(" ", words.Skip(1));
            switch (words[0])
            {
                case "click":
                    Click(rest);
                    break;
                case "press":
                    Press(words[1], words.Length > 2 ? string.Join(" ", words.Skip(2)) : null);
                    break;
                case "type":
                    Type(words[1], string.Join(" ", words.Skip(2)));
                    break;
                case "drag":
                    // With exactly one more word, "drag A B" drags A to B's screen point;
                    // otherwise words 2 and 3 are x and y.
                    Drag(Find(words[1]), words.Length == 3 ? ScreenPoint(Find(words[2])) : new Vector2(Number(words[2]), Number(words[3])));
                    break;
                case "touch":
                    Touch(new Vector2(Number(words[1]), Number(words[2])));
                    break;
                case "key":
                    // The key is held down for exactly one frame, then released.
                    Input.SetKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1]), true);
                    PlayerLoop.Frame();
                    Input.SetKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1]), false);
                    break;
                case "wait":
                    // Returns right after the requested time, without the extra 0.1 s that other
                    // commands get.
                    PlayerLoop.Run(Number(words[1]));
                    return Changes();
                case "show":
                    // Refreshes the baseline and discards its report, so changes since the last
                    // look are not reported afterwards; then lists every current text.
                    Changes();
                    return string.Join(Environment.NewLine, screen.Select(p => p.Key + ": " + p.Value));
                default:
                    throw new ArgumentException("Unknown command '" + words[0] + "'");
            }
            // Every input command is followed by 0.1 s of frames, so the scene's response is
            // visible in the report.
            PlayerLoop.Run(0.1f);
            return Changes();
        }

        static float Number(string text)
        {
            return float.Parse(text, CultureInfo.InvariantCulture);
        }

        // The active object of that name; a path "Parent/Child" picks among objects of the same name.
        public static GameObject Find(string name)
        {
            // The first match in enumeration order wins. The leading "/" in the suffix test lets
            // "Title" match "Canvas/Box/Title" but not "Canvas/SubTitle".
            GameObject found = PlayerLoop.AllObjects(false).FirstOrDefault(g => Path(g) == name || Path(g).EndsWith("/" + name));
            if (found == null)
            {
                throw new ArgumentException("Nothing named '" + name + "' is on screen");
            }
            return found;
        }

        static string Path(GameObject go)
        {
            return go.transform.parent == null ? go.name : Path(go.transform.parent.gameObject) + "/" + go.name;
        }

        void Click(string name)
        {
            GameObject go = Find(name);
            var selectable = go.GetComponent<Selectable>();
            // Only an interactable Button or Toggle is accepted. A Toggle has its isOn flipped,
            // and a Button has onClick invoked directly, without pointer events.
            if (!(selectable is Button || selectable is Toggle) || !selectable.IsInteractable())
            {
                throw new InvalidOperationException(name + " is not a button that can be pressed now");
            }
            if (selectable is Toggle toggle)
            {
                toggle.isOn = !toggle.isOn;
            }
            else
            {
                ((Button)selectable).onClick.Invoke();
            }
        }

        // A handler that the scene wires to a UI event, called on the first active component of that type.
        void Press(string target, string argument)
        {
            // The component is matched by its type name without namespace. The method is the first
            // public one of that name taking one parameter if an argument is given, and none
            // otherwise. "press WorldViewScroller.ScrollToViewIndex 2" converts "2" to int 2.
            string[] parts = target.Split('.');
            Component component = PlayerLoop.AllComponents(false).FirstOrDefault(c => c.GetType().Name == parts[0]);
            if (component == null)
            {
                throw new ArgumentException("No " + parts[0] + " is active");
            }
            MethodInfo method = component.GetType().GetMethods().First(m => m.Name == parts[1] && m.GetParameters().Length == (argument == null ? 0 : 1));
            object[] args = argument == null ? new object[0] : new[] { Convert.ChangeType(argument, method.GetParameters()[0].ParameterType, CultureInfo.InvariantCulture) };
            method.Invoke(component, args);
        }

        void Type(string name, string text)
        {
            // Sets the text, then raises onEndEdit as if the user had finished editing.
            var field = Find(name).GetComponent<InputField>();
            field.text = text;
            field.onEndEdit.Invoke(text);
        }

        // Where an object is on the screen: UI objects stand on an overlay canvas, others (and a camera's or world canvas) are seen by the main camera.
        static Vector2 ScreenPoint(GameObject go)
        {
            // && binds before ||, so with no main camera every object simply uses its transform
            // position. Overlay UI positions are already in pixels.
            if (go.transform is RectTransform && go.GetComponentInParent<Canvas>()?.renderMode == RenderMode.ScreenSpaceOverlay || Camera.main == null)
            {
                return go.transform.position;
            }
            return Camera.main.WorldToScreenPoint(go.transform.position);
        }

        void Touch(Vector2 point)
        {
            // The finger stays down for one frame.
            Input.SetTouch(point, TouchPhase.Began);
            PlayerLoop.Frame();
            Input.SetTouch(point, TouchPhase.Ended);
        }

        // A finger from the object to the point in ten moves; drag handlers wired on the object hear each step.
        void Drag(GameObject go, Vector2 to)
        {
            Vector2 from = ScreenPoint(go);
            var data = new PointerEventData(null) { position = from, pressPosition = from, pointerDrag = go };
            Input.SetTouch(from, TouchPhase.Began);
            Pointer(go, "OnBeginDrag", data);
            PlayerLoop.Frame();
            for (int i = 1; i <= 10; i++)
            {
                Vector2 point = Vector2.Lerp(from, to, i / 10f);
                // Each of the ten steps moves a tenth of the way: from (0,0) to (100,50), every
                // delta is (10,5). End is sent without a frame of its own; Run's 0.1 s follows.
                data.delta = point - data.position;
                data.position = point;
                Input.SetTouch(point, TouchPhase.Moved);
                Pointer(go, "OnDrag", data);
                PlayerLoop.Frame();
            }
            Input.SetTouch(to, TouchPhase.Ended);
            Pointer(go, "OnEndDrag", data);
        }

        static void Pointer(GameObject go, string handler, PointerEventData data)
        {
            foreach (MonoBehaviour behaviour in go.GetComponents<MonoBehaviour>())
            {
                // A public handler taking PointerEventData is preferred, then one taking
                // BaseEventData; components with neither are skipped.
                MethodInfo method = behaviour.GetType().GetMethod(handler, new[] { typeof(PointerEventData) }) ?? behaviour.GetType().GetMethod(handler, new[] { typeof(BaseEventData) });
                method?.Invoke(behaviour, new object[] { data });
            }
        }

        // Every text on screen, and the scene: what appeared, changed or went since the last look.
        public string Changes()
        {
            var now = new Dictionary<string, string>();
            foreach (Component c in PlayerLoop.AllComponents(false))
            {
                // Only Text and TMP_Text count, and empty texts are left out, so a label that is
                // cleared is reported as gone. Newlines become " | " to keep each entry on one
                // line.
                string text = c is Text t ? t.text : c is TMPro.TMP_Text tmp ? tmp.text : null;
                if (!string.IsNullOrEmpty(text))
                {
                    now[Path(c.gameObject)] = text.Replace("\n", " | ");
                }
            }
            var report = new StringBuilder();
            if (scene != Scene)
            {
                scene = Scene;
                report.AppendLine("scene " + scene);
            }
            foreach (KeyValuePair<string, string> line in now)
            {
                if (!screen.TryGetValue(line.Key, out string before) || before != line.Value)
                {
                    report.AppendLine(line.Key + ": " + line.Value);
                }
            }
            // Paths present last time but without text now.
            foreach (string gone in screen.Keys.Except(now.Keys))
            {
                report.AppendLine(gone + ": (gone)");
            }
            screen = now;
            return report.ToString().TrimEnd();
        }

        // The text an object shows now, for checks.
        public static string TextOf(string name)
        {
            GameObject go = Find(name);
            // Legacy Text wins over TMP_Text when an object has both.
            return go.GetComponent<Text>()?.text ?? go.GetComponent<TMPro.TMP_Text>()?.text;
        }
    }
}
