// Stand-in for the Unity engine: immediate-mode GUI (GUI, GUIUtility, GUIContent, GUIStyle, GUISkin, Font, Event) and the host's GUI driver, GUIHost.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public enum EventType { MouseDown, MouseUp, KeyDown, Repaint, Layout }

    public class Event
    {
        public static Event current { get; internal set; } = new Event();
        public EventType type { get; internal set; } = EventType.Repaint;
        public KeyCode keyCode { get; internal set; } = KeyCode.None;
        public bool isKey => type == EventType.KeyDown;
    }

    public class GUIContent
    {
        internal string text = "", tooltip = "";
        internal Texture image;

        public GUIContent() { }
        public GUIContent(string text, string tooltip) { this.text = text ?? ""; this.tooltip = tooltip ?? ""; }
        internal GUIContent(Texture image) { this.image = image; }

        // What a control showing this content is called in the recorded lines and by clicks.
        internal string Describe()
        {
            if (text != "") return text;
            if (tooltip != "") return tooltip;
            return image != null && !string.IsNullOrEmpty(image.name) ? "(image " + image.name + ")" : "(image)";
        }
    }

    // Styles come from the skin by name; the skins hold no styles of their own, so any name is answered.
    public class GUIStyle
    {
        internal string name = "";
        public static implicit operator GUIStyle(string name) => new GUIStyle { name = name ?? "" };
    }

    public class GUISkin : Object { }

    public class Font : Object { }

    public static class GUIUtility
    {
        public static int hotControl { get; internal set; }
        public static void RotateAroundPivot(float angle, Vector2 pivotPoint) => AroundPivot(Quaternion.Euler(0f, 0f, angle), Vector3.one, pivotPoint);
        public static void ScaleAroundPivot(Vector2 scale, Vector2 pivotPoint) => AroundPivot(Quaternion.identity, new Vector3(scale.x, scale.y, 1f), pivotPoint);

        // matrix = T(pivot) * R * S * T(-pivot) * matrix
        static void AroundPivot(Quaternion rotation, Vector3 scale, Vector2 pivot)
        {
            var there = Matrix4x4.TRS(new Vector3(pivot.x, pivot.y, 0f), rotation, scale);
            var back = Matrix4x4.TRS(new Vector3(-pivot.x, -pivot.y, 0f), Quaternion.identity, Vector3.one);
            GUI.matrix = Matrix4x4.Multiply(Matrix4x4.Multiply(there, back), GUI.matrix);
        }
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static int depth { internal get; set; }
        public static GUISkin skin { internal get; set; }
        public static string tooltip { get; internal set; } = "";

        public static void Label(Rect position, string text) => GUIHost.Text("label", text, null);
        public static void Label(Rect position, string text, GUIStyle style) => GUIHost.Text("label", text, style);
        public static void Label(Rect position, Texture image) => GUIHost.Image();
        public static void Label(Rect position, Texture image, GUIStyle style) => GUIHost.Image();

        public static void Box(Rect position, string text) => GUIHost.Text("box", text, null);
        public static void Box(Rect position, string text, GUIStyle style) => GUIHost.Text("box", text, style);
        public static void Box(Rect position, Texture image, GUIStyle style) => GUIHost.Image();

        public static bool Button(Rect position, string text) => GUIHost.Button(new GUIContent(text, ""));
        public static bool Button(Rect position, string text, GUIStyle style) => GUIHost.Button(new GUIContent(text, ""));
        public static bool Button(Rect position, Texture image) => GUIHost.Button(new GUIContent(image));
        public static bool Button(Rect position, Texture image, GUIStyle style) => GUIHost.Button(new GUIContent(image));

        public static void DrawTexture(Rect position, Texture image) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) { }

        // The window's function runs at once, inside the pass, after its title is recorded.
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
        {
            GUIHost.Text("window", text, null);
            func(id);
            return clientRect;
        }

        public static void DragWindow(Rect position) { }

        public static void SetNextControlName(string name) => GUIHost.nextName = name;
        public static void FocusControl(string name) => GUIHost.focusName = name;
    }

    /// <summary>
    /// The host's side of the GUI: runs the OnGUI passes of a frame, records what the recorded pass
    /// draws, and feeds clicks, typed text and slider values into the next recorded pass.
    /// </summary>
    public static class GUIHost
    {
        static List<string> lastFrame = new List<string>();
        static List<string> lines = new List<string>();
        static List<string> clickables = new List<string>(), prevClickables = new List<string>();
        static List<string> fields = new List<string>(), prevFields = new List<string>();
        static readonly Queue<string> clicks = new Queue<string>();
        static readonly Dictionary<int, float> sliderSets = new Dictionary<int, float>();
        static string typed = "";
        static bool recording;
        static string click, typing, typeTarget;
        static int clickTier, fieldIndex, sliderIndex, blanks;
        static float nudge = 1f;
        internal static string nextName, focusName;

        /// <summary>What the last recorded pass drew, one line per control.</summary>
        public static IList<string> LastFrame => lastFrame.AsReadOnly();

        /// <summary>True when the last click taken by a recorded pass matched no control.</summary>
        public static bool LastClickMissed { get; private set; }

        /// <summary>
        /// Runs one frame of GUI: a KeyDown pass for each key that went down this frame (not recorded),
        /// then the Repaint pass, which is recorded into LastFrame and takes the queued input.
        /// </summary>
        public static void RunFrame(Action runAllOnGUI)
        {
            foreach (var key in new List<KeyCode>(Input.KeysDownThisFrame))
            {
                BeginPass(EventType.KeyDown, key);
                runAllOnGUI();
            }

            BeginPass(EventType.Repaint, KeyCode.None);
            recording = true;
            click = clicks.Count > 0 ? clicks.Dequeue() : null;
            clickTier = click == null ? 0 : TierIn(click, prevClickables);
            // Text typed right after a click waits for the pass after it, so a clicked field gets it.
            if (click == null && typed != "")
            {
                typing = typed;
                typed = "";
                typeTarget = focusName != null && prevFields.Contains(focusName) ? focusName : null;
            }
            try { runAllOnGUI(); }
            finally
            {
                recording = false;
                if (click != null) LastClickMissed = true;
                click = null;
                typing = null;
                sliderSets.Clear();
                lastFrame = lines;
                prevClickables = clickables;
                prevFields = fields;
            }
        }

        /// <summary>Resets the GUI state a script starts its OnGUI with (colours, matrix, skin).</summary>
        public static void BeforeScript()
        {
            GUI.color = GUI.backgroundColor = GUI.contentColor = Color.white;
            GUI.matrix = Matrix4x4.identity;
            GUI.skin = null;
            nextName = null;
        }

        /// <summary>
        /// Queues a click: in the next recorded pass the first button, toggle or text field (by its
        /// control name) whose text equals TEXT (exactly, then ignoring case, then containing it)
        /// reacts once. The mouse moves a pixel, as a real click moves it onto the control.
        /// </summary>
        public static void Click(string text)
        {
            clicks.Enqueue(text ?? "");
            Input.SetMousePosition(Input.mousePosition + new Vector3(nudge, 0f, 0f));
            nudge = -nudge;
        }

        /// <summary>Appends text to the focused text field in the next recorded pass.</summary>
        public static void Type(string text) => typed += text ?? "";

        /// <summary>Deletes the last character of the focused text field in the next recorded pass.</summary>
        public static void Backspace() => typed += "\b";

        /// <summary>The INDEX-th slider or scrollbar drawn (from 0) returns VALUE once, in the next recorded pass.</summary>
        public static void SetSlider(int index, float value) => sliderSets[index] = value;

        /// <summary>Forgets all recorded lines, queued input and focus, and resets the GUI state.</summary>
        public static void Reset()
        {
            lastFrame = new List<string>();
            lines = new List<string>();
            clickables = new List<string>(); prevClickables = new List<string>();
            fields = new List<string>(); prevFields = new List<string>();
            clicks.Clear();
            sliderSets.Clear();
            typed = "";
            click = typing = typeTarget = null;
            recording = false;
            focusName = null;
            LastClickMissed = false;
            BeforeScript();
            GUI.tooltip = "";
            GUI.depth = 0;
            GUIUtility.hotControl = 0;
            Event.current = new Event();
        }

        static void BeginPass(EventType type, KeyCode key)
        {
            Event.current = new Event { type = type, keyCode = key };
            BeforeScript();
            GUI.tooltip = "";
            GUI.depth = 0;
            lines = new List<string>();
            clickables = new List<string>();
            fields = new List<string>();
            fieldIndex = sliderIndex = blanks = 0;
        }

        static bool Matches(string text, string wanted, int tier) =>
            tier == 0 ? text == wanted
            : tier == 1 ? string.Equals(text, wanted, StringComparison.OrdinalIgnoreCase)
            : text.IndexOf(wanted, StringComparison.OrdinalIgnoreCase) >= 0;

        // The closest kind of match the previous pass offered for this click.
        static int TierIn(string wanted, List<string> texts)
        {
            for (int tier = 0; tier < 2; tier++)
                foreach (var t in texts) if (Matches(t, wanted, tier)) return tier;
            return 2;
        }

        static void Record(string kind, string text)
        {
            if (recording) lines.Add("[" + kind + "] " + text.Replace("\r", "").Replace("\n", " / "));
        }

        static bool TakeClick(string text)
        {
            clickables.Add(text);
            if (!recording || click == null || !Matches(text, click, clickTier)) return false;
            click = null;
            LastClickMissed = false;
            return true;
        }

        static string Number(float value) => value.ToString(CultureInfo.InvariantCulture);

        internal static void Text(string kind, string text, GUIStyle style)
        {
            nextName = null;
            if (string.IsNullOrEmpty(text)) return;
            // A title bar drawn as a box or label is recorded as the window it heads.
            if (style != null && (style.name.Equals("Window", StringComparison.OrdinalIgnoreCase) || style.name.Equals("Titlebar", StringComparison.OrdinalIgnoreCase)))
                kind = "window";
            Record(kind, text);
        }

        internal static void Image() => nextName = null;

        internal static bool Button(GUIContent content)
        {
            nextName = null;
            string text = content.Describe();
            // A blank button (no text, tooltip or image) is named by its order among the pass's blank buttons.
            if (text == "(image)" && content.image == null) text = "(blank " + blanks++ + ")";
            Record("button", text);
            bool hit = TakeClick(text);
            if (hit && content.tooltip != "") GUI.tooltip = content.tooltip;
            return hit;
        }

        internal static bool Toggle(bool value, string text)
        {
            nextName = null;
            text ??= "";
            if (TakeClick(text)) value = !value;
            Record("toggle", text + " = " + (value ? "on" : "off"));
            return value;
        }

        internal static string TextField(string text, int maxLength)
        {
            string name = nextName ?? fieldIndex.ToString(CultureInfo.InvariantCulture);
            nextName = null;
            fieldIndex++;
            fields.Add(name);
            text ??= "";
            if (TakeClick(name)) focusName = name;
            if (recording && typing != null && (typeTarget == null || typeTarget == name))
            {
                foreach (char c in typing)
                {
                    if (c != '\b') text += c;
                    else if (text.Length > 0) text = text.Substring(0, text.Length - 1);
                }
                if (maxLength > 0 && text.Length > maxLength) text = text.Substring(0, maxLength);
                typing = null;
            }
            Record("field", name + " = " + text);
            return text;
        }

        internal static float Slider(float value, float min, float max)
        {
            nextName = null;
            int index = sliderIndex++;
            if (recording && sliderSets.TryGetValue(index, out float set))
            {
                value = Math.Clamp(set, Math.Min(min, max), Math.Max(min, max));
                sliderSets.Remove(index);
            }
            Record("slider", Number(value));
            return value;
        }
    }
}
