// Stand-in for UnityEngine's immediate-mode GUI (not the real engine): GUI.Label and GUI.Box record what they draw
// into GUI.Drawn (cleared at the start of each frame's OnGUI pass); GUIStyle, GUISkin, GUIContent, Event.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum TextClipping { Overflow, Clip }
    public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8, Ignore = 11, Used = 12 }

    // One thing GUI drew this frame: its kind ("Label", "Box", "Button"), rect, text, colour (GUI.color * contentColor) and style.
    public partial struct GUIDrawn
    {
        public string kind;
        public Rect rect;
        public string text;
        public Color color;
        public GUIStyle style;
        public GUIDrawn(string kind, Rect rect, string text, Color color, GUIStyle style) { this.kind = kind; this.rect = rect; this.text = text; this.color = color; this.style = style; }
        public override string ToString() => kind + " " + rect + " \"" + text + "\" " + color;
    }

    public partial class Font : Object { }

    public partial class GUIContent
    {
        public string text { get; set; } = "";
        public Texture image { get; set; }
        public string tooltip { get; set; } = "";
        public GUIContent() { }
        public GUIContent(string text) { this.text = text ?? ""; }
        public GUIContent(string text, string tooltip) : this(text) { this.tooltip = tooltip ?? ""; }
    }

    [Serializable]
    public partial class GUIStyleState
    {
        public Color textColor = Color.black;
        public Texture2D background;
    }

    [Serializable]
    public partial class GUIStyle
    {
        public string name { get; set; } = "";
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyleState hover { get; set; } = new GUIStyleState();
        public GUIStyleState active { get; set; } = new GUIStyleState();
        public RectOffset border { get; set; } = new RectOffset();
        public RectOffset margin { get; set; } = new RectOffset();
        public RectOffset padding { get; set; } = new RectOffset();
        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; } = true;
        public TextClipping clipping { get; set; }
        public float fixedWidth { get; set; }
        public float fixedHeight { get; set; }

        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            name = other.name;
            normal = Copy(other.normal); hover = Copy(other.hover); active = Copy(other.active);
            border = Copy(other.border); margin = Copy(other.margin); padding = Copy(other.padding);
            font = other.font; fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment; wordWrap = other.wordWrap;
            richText = other.richText; clipping = other.clipping; fixedWidth = other.fixedWidth; fixedHeight = other.fixedHeight;
        }
        private static GUIStyleState Copy(GUIStyleState s) => new GUIStyleState { textColor = s.textColor, background = s.background };
        private static RectOffset Copy(RectOffset r) => new RectOffset(r.left, r.right, r.top, r.bottom);

        // Text size estimate: half the font size per character, 1.15 font sizes per line, plus padding.
        public Vector2 CalcSize(GUIContent content)
        {
            var lines = (content?.text ?? "").Split('\n');
            int longest = 0;
            foreach (var l in lines) longest = Math.Max(longest, l.Length);
            float fs = fontSize > 0 ? fontSize : 13;
            return new Vector2(longest * fs * 0.5f + padding.horizontal, lines.Length * fs * 1.15f + padding.vertical);
        }
    }

    public partial class GUISkin : ScriptableObject
    {
        public Font font { get; set; }
        public GUIStyle box { get; set; } = new GUIStyle { name = "box", alignment = TextAnchor.UpperCenter };
        public GUIStyle label { get; set; } = new GUIStyle { name = "label", wordWrap = true, normal = new GUIStyleState { textColor = new Color(0.9f, 0.9f, 0.9f) } };
        public GUIStyle button { get; set; } = new GUIStyle { name = "button", alignment = TextAnchor.MiddleCenter };
        public GUIStyle textField { get; set; } = new GUIStyle { name = "textfield" };
        public GUIStyle window { get; set; } = new GUIStyle { name = "window", alignment = TextAnchor.UpperCenter };
    }

    public partial class Event
    {
        public EventType type { get; set; }
        public Vector2 mousePosition { get; set; }
        public int button { get; set; }
        public KeyCode keyCode { get; set; }
        public static Event current { get; set; }
        public void Use() => type = EventType.Used;
    }

    public static partial class GUI
    {
        public static readonly List<GUIDrawn> Drawn = new List<GUIDrawn>();
        private static GUISkin s_skin;
        public static GUISkin skin { get => s_skin ?? (s_skin = ScriptableObject.CreateInstance<GUISkin>()); set => s_skin = value; }
        public static Color color { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static int depth { get; set; }
        public static bool enabled { get; set; } = true;

        internal static void BeginPass()
        {
            Drawn.Clear();
            color = contentColor = backgroundColor = Color.white;
            depth = 0;
            enabled = true;
        }

        private static void Record(string kind, Rect position, string text, GUIStyle style)
        {
            if (Event.current != null && Event.current.type == EventType.Repaint) Drawn.Add(new GUIDrawn(kind, position, text ?? "", color * contentColor, style));
        }

        public static void Label(Rect position, string text) => Label(position, text, skin.label);
        public static void Label(Rect position, GUIContent content) => Label(position, content, skin.label);
        public static void Label(Rect position, string text, GUIStyle style) => Record("Label", position, text, style);
        public static void Label(Rect position, GUIContent content, GUIStyle style) => Record("Label", position, content?.text, style);
        public static void Box(Rect position, string text) => Box(position, text, skin.box);
        public static void Box(Rect position, string text, GUIStyle style) => Record("Box", position, text, style);

        // A button reports a click when the current event is a MouseUp over its rect.
        public static bool Button(Rect position, string text) => Button(position, text, skin.button);
        public static bool Button(Rect position, string text, GUIStyle style)
        {
            Record("Button", position, text, style);
            var e = Event.current;
            return enabled && e != null && e.type == EventType.MouseUp && position.Contains(e.mousePosition);
        }
    }
}
