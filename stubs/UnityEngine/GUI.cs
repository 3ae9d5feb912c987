// Stand-in for Unity's immediate-mode GUI (GUI, GUISkin, GUIStyle). Nothing is drawn: the labels
// and textures drawn in the last OnGUI pass are kept, so the player stand-in can show them.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Draws nothing: text given to labels, buttons, toggles, boxes and text fields goes into one
    /// shared list, which holds a single pass only if BeginFrame clears it before each pass, and
    /// DrawnLabels reads it back; no control reacts to input.
    /// </summary>
    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }

    public class GUIStyleState
    {
        public Color textColor = Color.black;
        public Texture2D background;
    }

    public class GUIStyle
    {
        public string name = "";
        public TextAnchor alignment;
        public int fontSize;
        public FontStyle fontStyle;
        public Font font;
        public bool wordWrap, richText = true, stretchWidth, stretchHeight;
        public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), active = new GUIStyleState(), focused = new GUIStyleState();
        public GUIStyle() { }
        /// <summary>
        /// Unity's copy constructor copies every field, but this one leaves active, focused,
        /// stretchWidth and stretchHeight at their defaults.
        /// </summary>
        public GUIStyle(GUIStyle other)
        {
            name = other.name; alignment = other.alignment; fontSize = other.fontSize; fontStyle = other.fontStyle; font = other.font;
            wordWrap = other.wordWrap; richText = other.richText;
            normal = new GUIStyleState { textColor = other.normal.textColor, background = other.normal.background };
            hover = new GUIStyleState { textColor = other.hover.textColor, background = other.hover.background };
        }
        public static GUIStyle none => new GUIStyle();
        /// <summary>
        /// Estimates the size instead of measuring the font: "Hello" at fontSize 0 gives width 5 ×
        /// 12 × 0.5 = 30 and height 12.
        /// </summary>
        public Vector2 CalcSize(GUIContent content) => new Vector2((content.text?.Length ?? 0) * Mathf.Max(fontSize, 12) * 0.5f, Mathf.Max(fontSize, 12));
    }

    public class GUIContent
    {
        public string text, tooltip;
        public Texture image;
        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }
        public GUIContent(Texture image) { this.image = image; }
        public GUIContent(string text, Texture image) { this.text = text; this.image = image; }
        public static GUIContent none => new GUIContent();
    }

    public class GUISkin : ScriptableObject
    {
        public Font font;
        public GUIStyle label = new GUIStyle { name = "label" }, button = new GUIStyle { name = "button" }, box = new GUIStyle { name = "box" },
            toggle = new GUIStyle { name = "toggle" }, textField = new GUIStyle { name = "textfield" }, window = new GUIStyle { name = "window" };
        public GUIStyle[] customStyles = new GUIStyle[0];
        public GUIStyle GetStyle(string styleName) => FindStyle(styleName) ?? new GUIStyle { name = styleName };
        public GUIStyle FindStyle(string styleName)
        {
            foreach (GUIStyle s in new[] { label, button, box, toggle, textField, window }.Concat(customStyles))
                if (s != null && s.name == styleName) return s;
            return null;
        }
    }

    public static class GUI
    {
        static GUISkin currentSkin;
        static readonly List<(Rect rect, string text)> labels = new List<(Rect, string)>();
        public static GUISkin skin { get => currentSkin ?? (currentSkin = new GUISkin()); set => currentSkin = value; }
        public static int depth { get; set; }
        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;
        public static bool changed { get; set; }
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        /// <summary>The texts drawn in the last OnGUI pass, for the player stand-in's screen.</summary>
        public static IReadOnlyList<(Rect rect, string text)> DrawnLabels => labels;
        internal static void BeginFrame() => labels.Clear();
        static void Record(Rect r, string text) { if (!string.IsNullOrEmpty(text) && color.a > 0) labels.Add((r, text)); }

        public static void Label(Rect r, string text) => Record(r, text);
        public static void Label(Rect r, string text, GUIStyle style) => Record(r, text);
        public static void Label(Rect r, GUIContent content) => Record(r, content.text);
        public static void Label(Rect r, GUIContent content, GUIStyle style) => Record(r, content.text);
        public static void Label(Rect r, Texture image) { }
        public static void Label(Rect r, Texture image, GUIStyle style) { }
        /// <summary>
        /// Every button here returns false, so click handlers never run; Unity returns true on a
        /// click.
        /// </summary>
        public static bool Button(Rect r, string text) { Record(r, text); return false; }
        public static bool Button(Rect r, string text, GUIStyle style) { Record(r, text); return false; }
        public static bool Button(Rect r, Texture image) => false;
        public static bool Button(Rect r, Texture image, GUIStyle style) => false;
        public static bool Button(Rect r, GUIContent content, GUIStyle style) { Record(r, content.text); return false; }
        public static bool Toggle(Rect r, bool value, string text) { Record(r, text); return value; }
        public static bool Toggle(Rect r, bool value, string text, GUIStyle style) { Record(r, text); return value; }
        public static void Box(Rect r, string text) => Record(r, text);
        public static void Box(Rect r, string text, GUIStyle style) => Record(r, text);
        public static void Box(Rect r, Texture image) { }
        public static string TextField(Rect r, string text) { Record(r, text); return text; }
        public static string TextField(Rect r, string text, GUIStyle style) { Record(r, text); return text; }
        public static void DrawTexture(Rect r, Texture image) { }
        public static void DrawTexture(Rect r, Texture image, ScaleMode mode) { }
        public static void DrawTexture(Rect r, Texture image, ScaleMode mode, bool alphaBlend) { }
        public static void DrawTexture(Rect r, Texture image, ScaleMode mode, bool alphaBlend, float aspect) { }
    }

    public struct Matrix4x4
    {
        public float m00, m11, m22, m33;
        public static Matrix4x4 identity => new Matrix4x4 { m00 = 1, m11 = 1, m22 = 1, m33 = 1 };
    }
}
