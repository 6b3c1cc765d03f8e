// Stand-in for the Unity engine: GUILayout and GUILayoutOption (nothing is laid out; the controls are recorded by GUIHost).

namespace UnityEngine
{
    public sealed class GUILayoutOption
    {
        internal GUILayoutOption() { }
    }

    public static class GUILayout
    {
        static readonly GUILayoutOption option = new GUILayoutOption();

        /// <summary>
        /// Every option is the one shared object and carries no size, while Unity's Width, Height
        /// and Expand options set the layout of the control they are passed to.
        /// </summary>
        public static GUILayoutOption Width(float width) => option;
        public static GUILayoutOption Height(float height) => option;
        public static GUILayoutOption ExpandWidth(bool expand) => option;
        public static GUILayoutOption ExpandHeight(bool expand) => option;

        public static void Label(string text, params GUILayoutOption[] options) => GUIHost.Text("label", text, null);
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => GUIHost.Text("label", text, style);
        public static void Label(Texture image, params GUILayoutOption[] options) => GUIHost.Image();
        public static void Label(Texture image, GUIStyle style, params GUILayoutOption[] options) => GUIHost.Image();

        public static void Box(string text, params GUILayoutOption[] options) => GUIHost.Text("box", text, null);

        public static bool Button(string text, params GUILayoutOption[] options) => GUIHost.Button(new GUIContent(text, ""));
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) => GUIHost.Button(new GUIContent(text, ""));
        public static bool Button(GUIContent content, GUIStyle style, params GUILayoutOption[] options) => GUIHost.Button(content);
        public static bool Button(Texture image, params GUILayoutOption[] options) => GUIHost.Button(new GUIContent(image));
        public static bool Button(Texture image, GUIStyle style, params GUILayoutOption[] options) => GUIHost.Button(new GUIContent(image));

        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) => GUIHost.Toggle(value, text);

        public static string TextField(string text, int maxLength, GUIStyle style, params GUILayoutOption[] options) => GUIHost.TextField(text, maxLength);

        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) =>
            GUIHost.Slider(value, leftValue, rightValue);
        public static float HorizontalScrollbar(float value, float size, float leftValue, float rightValue, params GUILayoutOption[] options) =>
            GUIHost.Slider(value, leftValue, rightValue - size);

        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => scrollPosition;
        public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical,
            GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar, GUIStyle background, params GUILayoutOption[] options) => scrollPosition;
        public static void EndScrollView() { }

        /// <summary>
        /// Areas and groups place nothing here, while in Unity they position the controls drawn
        /// between Begin and End.
        /// </summary>
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static void BeginHorizontal() { }
        public static void EndHorizontal() { }
        public static void BeginVertical() { }
        public static void EndVertical() { }
        public static void FlexibleSpace() { }
        public static void Space(float pixels) { }
    }
}
