// Stand-in for Unity's immediate-mode GUI (GUILayout), which the debug panels draw in OnGUI. The
// player loop calls OnGUI every frame; what is drawn is kept as lines of text for the host to
// show, and a button that the host clicks by its label answers true on the next GUI pass.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public sealed class GUILayoutOption { }

    public static class GUILayout
    {
        static List<string> drawing = new List<string>();
        static StringBuilder row;
        static string pendingClick;

        /// <summary>The lines the last GUI pass drew.</summary>
        public static IReadOnlyList<string> Lines { get; private set; } = new List<string>();

        /// <summary>Clicks the button with this label on the next GUI pass.</summary>
        public static void Click(string label) => pendingClick = label;

        internal static void BeginPass()
        {
            drawing = new List<string>();
            row = null;
        }

        internal static void EndPass()
        {
            if (row != null) drawing.Add(row.ToString());
            row = null;
            Lines = drawing;
            pendingClick = null;
        }

        static void Draw(string text)
        {
            if (row != null) row.Append(row.Length > 0 ? " " : "").Append(text);
            else drawing.Add(text);
        }

        public static GUILayoutOption Width(float width) => new GUILayoutOption();
        public static GUILayoutOption Height(float height) => new GUILayoutOption();

        public static bool Button(string text, params GUILayoutOption[] options)
        {
            Draw("[" + text + "]");
            if (pendingClick != text) return false;
            pendingClick = null;
            return true;
        }

        public static void Label(string text, params GUILayoutOption[] options) => Draw(text);

        public static string TextArea(string text, params GUILayoutOption[] options)
        {
            Draw(text);
            return text;
        }

        public static void Space(float pixels) { }

        public static void BeginHorizontal(params GUILayoutOption[] options)
        {
            if (row != null) drawing.Add(row.ToString());
            row = new StringBuilder();
        }

        public static void EndHorizontal()
        {
            if (row != null && row.Length > 0) drawing.Add(row.ToString());
            row = null;
        }

        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => scrollPosition;
        public static void EndScrollView() { }
    }
}
