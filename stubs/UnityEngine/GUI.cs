// Stand-in for UnityEngine's immediate-mode GUI (not the real engine): GUI.Label records what it draws
// into GUI.Drawn (cleared at the start of each frame's OnGUI pass); GUIStyle, GUISkin, Event.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8, Ignore = 11, Used = 12 }

    // One thing GUI drew this frame: its kind ("Label"), rect, text and colour (GUI.color).
    public partial struct GUIDrawn
    {
        public string kind;
        public Rect rect;
        public string text;
        public Color color;
        public GUIDrawn(string kind, Rect rect, string text, Color color) { this.kind = kind; this.rect = rect; this.text = text; this.color = color; }
        public override string ToString() => kind + " " + rect + " \"" + text + "\" " + color;
    }

    [Serializable]
    public partial class GUIStyle
    {
        public RectOffset padding { get; set; } = new RectOffset();
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }

        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            padding = Copy(other.padding);
            fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment;
        }
        private static RectOffset Copy(RectOffset r) => new RectOffset(r.left, r.right, r.top, r.bottom);
    }

    public partial class GUISkin : ScriptableObject
    {
        public GUIStyle label { get; } = new GUIStyle();
    }

    public partial class Event
    {
        public EventType type { get; set; }
        public static Event current { get; set; }
    }

    public static partial class GUI
    {
        public static readonly List<GUIDrawn> Drawn = new List<GUIDrawn>();
        private static GUISkin s_skin;
        public static GUISkin skin => s_skin ?? (s_skin = ScriptableObject.CreateInstance<GUISkin>());
        public static Color color { get; set; } = Color.white;

        internal static void BeginPass()
        {
            Drawn.Clear();
            color = Color.white;
        }

        private static void Record(string kind, Rect position, string text)
        {
            if (Event.current != null && Event.current.type == EventType.Repaint) Drawn.Add(new GUIDrawn(kind, position, text ?? "", color));
        }

        /// <summary>
        /// The style argument is ignored and nothing is rendered in this stub, unlike Unity, which
        /// draws the text with that style. Here a call only adds a GUIDrawn entry, and only while
        /// the current event is Repaint.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style) => Record("Label", position, text);
    }
}
