// Stand-in for the Unity engine's input and immediate-mode GUI (namespace UnityEngine), written
// from what the mod calls. Keys and the mouse are set by the host driver; no pixels are drawn: each
// frame the GUI records what was drawn, in order, under the window it belongs to, and a click or
// typing that the host driver queued lands on the control it names.
using System;
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
    /// <summary>
    /// Input.BeginFrame moves queued presses into the frame's down list, and EndFrame clears them,
    /// so a press lasts one frame. Key codes are numbered in list order, not with Unity's values (A
    /// is 97 there), so an int cast to a KeyCode names other keys than in Unity.
    /// </summary>
    public enum KeyCode
    {
        None,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Keypad0, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadEnter, Return, Escape, Space,
        UpArrow, DownArrow, RightArrow, LeftArrow,
        LeftControl, RightControl, LeftAlt, RightAlt, LeftShift, RightShift
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        internal static readonly List<KeyCode> pending = new List<KeyCode>();
        internal static readonly List<KeyCode> down = new List<KeyCode>();
        internal static readonly List<KeyCode> wasPressed = new List<KeyCode>();
        internal static bool mouseDownPending, mouseUpPending;
        private static bool mouseDown, mouseUp;

        /// <summary>
        /// Pixels, origin bottom-left.
        /// </summary>
        public static Vector3 mousePosition { get; internal set; }

        public static bool GetKey(KeyCode key) { return held.Contains(key) || down.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }

        public static bool GetKeyDown(string name)
        {
            // Unity's string form takes names such as "left ctrl" and throws on an unknown one;
            // here only KeyCode names parse, with case ignored, and any other name gives false.
            return Enum.TryParse(name, true, out KeyCode key) && GetKeyDown(key);
        }

        /// <summary>
        /// Only button 0 is tracked; Unity also reports buttons 1 and 2.
        /// </summary>
        public static bool GetMouseButtonDown(int button) { return button == 0 && mouseDown; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && mouseUp; }

        internal static void BeginFrame()
        {
            down.AddRange(pending);
            pending.Clear();
            mouseDown = mouseDownPending;
            mouseUp = mouseUpPending;
            mouseDownPending = mouseUpPending = false;
        }

        internal static void EndFrame()
        {
            wasPressed.Clear();
            wasPressed.AddRange(held);
            wasPressed.AddRange(down);
            down.Clear();
            mouseDown = mouseUp = false;
        }

        internal static void Reset()
        {
            held.Clear();
            pending.Clear();
            down.Clear();
            wasPressed.Clear();
            mouseDownPending = mouseUpPending = mouseDown = mouseUp = false;
            mousePosition = new Vector3(Screen.width / 2, Screen.height / 2, 0);
        }
    }

    public enum EventType
    {
        Repaint,
        KeyDown,
        KeyUp
    }

    public class Event
    {
        public EventType type;
        public KeyCode keyCode;

        /// <summary>
        /// During OnGUI: the key pressed this frame, the first one if several; else the key let go
        /// of since the last frame.
        /// </summary>
        public static Event current
        {
            get
            {
                // A new Event is built on each read, where Unity hands out the one event being
                // processed.
                if (Input.down.Count > 0) return new Event { type = EventType.KeyDown, keyCode = Input.down[0] };
                foreach (KeyCode key in Input.wasPressed)
                    if (!Input.GetKey(key)) return new Event { type = EventType.KeyUp, keyCode = key };
                return new Event();
            }
        }
    }

    public class GUIStyle
    {
    }

    public class GUISkin
    {
        public GUIStyle window = new GUIStyle();
    }

    public class GUILayoutOption
    {
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        private static string nextControlName;
        private static string focused = "";

        public static GUISkin skin { get; set; } = new GUISkin();
        public static Color color { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;

        /// <summary>
        /// Records a window and draws its contents at once; it does not move.
        /// </summary>
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
        {
            DrawnWindow outer = Gui.window;
            Gui.window = new DrawnWindow(text, clientRect);
            Gui.frame.Add(Gui.window);
            func(id);
            Gui.CheckBalanced("window " + text);
            Gui.window = outer;
            return clientRect;
        }

        public static void DragWindow() { }
        public static void DragWindow(Rect position) { }

        public static void SetNextControlName(string name) { nextControlName = name; }
        public static void FocusControl(string name) { focused = name ?? ""; }
        public static string GetNameOfFocusedControl() { return focused; }

        internal static string TakeControlName()
        {
            string name = nextControlName;
            nextControlName = null;
            return name;
        }

        internal static void Reset()
        {
            nextControlName = null;
            focused = "";
        }
    }

    public static class GUILayout
    {
        public static void BeginArea(Rect screenRect) { Gui.Begin(); }
        public static void BeginArea(Rect screenRect, GUIStyle style) { Gui.Begin(); }
        public static void EndArea() { Gui.End("EndArea"); }
        public static void BeginHorizontal(params GUILayoutOption[] options) { Gui.Begin(); }
        public static void EndHorizontal() { Gui.End("EndHorizontal"); }
        public static void BeginVertical(params GUILayoutOption[] options) { Gui.Begin(); }
        public static void EndVertical() { Gui.End("EndVertical"); }

        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
        {
            Gui.Begin();
            // Returns the position unchanged; Unity returns the one after the user's scrolling.
            return scrollPosition;
        }

        public static void EndScrollView() { Gui.End("EndScrollView"); }

        public static void Label(string text, params GUILayoutOption[] options) { Gui.Control("label", text, false); }
        public static bool Button(string text, params GUILayoutOption[] options) { return Gui.Control("button", text, false); }

        public static bool Toggle(bool value, string text, params GUILayoutOption[] options)
        {
            return Gui.Control("toggle", text, value) ? !value : value;
        }

        public static string TextField(string text, params GUILayoutOption[] options) { return Gui.TextField(text); }

        public static void FlexibleSpace() { }
        public static void Space(float pixels) { }
        public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
        public static GUILayoutOption Height(float height) { return new GUILayoutOption(); }
    }

    /// <summary>
    /// What the GUI drew this frame and the last, and the click or typing queued for the next one.
    /// </summary>
    internal static class Gui
    {
        internal static List<DrawnWindow> frame = new List<DrawnWindow>(), lastFrame = new List<DrawnWindow>();
        internal static DrawnWindow window;
        private static int depth, fields, clicksSeen;
        internal static string clickLabel, typeText;
        internal static int clickNumber, typeField;
        internal static bool hit;

        internal static void BeginFrame()
        {
            window = new DrawnWindow("", new Rect(0, 0, Screen.width, Screen.height));
            frame = new List<DrawnWindow> { window };
            depth = fields = clicksSeen = 0;
        }

        internal static void EndFrame()
        {
            lastFrame = frame;
            clickLabel = typeText = null;
        }

        internal static void Begin() { depth++; }

        internal static void End(string call)
        {
            if (depth == 0) Engine.Log(LogType.Error, "GUI Error: " + call + " without its Begin");
            else depth--;
        }

        /// <summary>
        /// A Begin left open by a window function or an OnGUI call is an error, as in the engine.
        /// </summary>
        internal static void CheckBalanced(string where)
        {
            if (depth != 0) Engine.Log(LogType.Error, "GUI Error: " + where + " left " + depth + " layout group(s) open");
            depth = 0;
        }

        internal static bool Control(string kind, string label, bool on)
        {
            GUI.TakeControlName();
            window.Controls.Add(new DrawnControl(kind, label, on, null, 0));
            if (kind == "label" || clickLabel != label || ++clicksSeen != clickNumber) return false;
            hit = true;
            return true;
        }

        internal static string TextField(string text)
        {
            string name = GUI.TakeControlName();
            if (++fields == typeField && typeText != null)
            {
                text = typeText;
                typeText = null;
                hit = true;
                GUI.FocusControl(name);
            }
            window.Controls.Add(new DrawnControl("field", name, false, text, fields));
            return text;
        }
    }
}
