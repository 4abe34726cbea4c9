// Stand-in for the Unity engine: the immediate-mode GUI. It draws nothing; it
// records the text that labels show and where, for the host to print, and
// hands OnGUI the frame's input events.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, Repaint = 7, Layout = 8, Used = 12 }
    public enum FocusType { Keyboard, Passive }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }

    public class Event
    {
        public static Event current = new Event { type = EventType.Layout };
        public EventType type;
        public int button;
        public Vector2 mousePosition;
        public void Use() { type = EventType.Used; }
    }

    public class GUIContent
    {
        public string text;
        public GUIContent(string text) { this.text = text; }
    }

    public class GUIStyleState
    {
        public Color textColor = Color.black;
    }

    public class GUIStyle
    {
        public TextAnchor alignment;
        public Font font;
        public int fontSize;
        public FontStyle fontStyle;
        public GUIStyleState normal = new GUIStyleState();
        public bool wordWrap;

        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            alignment = other.alignment; font = other.font; fontSize = other.fontSize;
            fontStyle = other.fontStyle; wordWrap = other.wordWrap;
            normal = new GUIStyleState { textColor = other.normal.textColor };
        }

        // Текст меряется по размеру шрифта: средняя буква шириной в половину кегля.
        float Size { get { return fontSize > 0 ? fontSize : 13; } }
        float LineHeight { get { return Size * 1.25f; } }
        float CharWidth { get { return Size * 0.5f; } }

        public Vector2 CalcSize(GUIContent content)
        {
            var lines = (content.text ?? "").Split('\n');
            float w = 0;
            foreach (var l in lines) w = Mathf.Max(w, l.Length * CharWidth);
            return new Vector2(w, lines.Length * LineHeight);
        }

        public float CalcHeight(GUIContent content, float width)
        {
            int n = 0;
            foreach (var l in (content.text ?? "").Split('\n'))
                n += wordWrap && width > 0 ? Mathf.Max(1, Mathf.CeilToInt(l.Length * CharWidth / width)) : 1;
            return n * LineHeight;
        }
    }

    public class GUISkin : Object
    {
        public GUIStyle label = new GUIStyle { fontSize = 13, normal = new GUIStyleState { textColor = Color.white } };
    }

    public static class GUIUtility
    {
        static int nextId;
        public static int hotControl;
        public static int GetControlID(FocusType focus) { return ++nextId; }
        internal static void BeginPass() { nextId = 0; }
    }

    public static class GUI
    {
        static readonly Stack<Vector2> clips = new Stack<Vector2>();
        static Vector2 clip;
        public static GUISkin skin = new GUISkin();
        public static Color color = Color.white;
        public static Matrix4x4 matrix = Matrix4x4.identity;

        internal static void BeginPass()
        {
            clips.Clear(); clip = new Vector2(0, 0);
            color = Color.white; matrix = Matrix4x4.identity;
        }

        public static void BeginClip(Rect r)
        {
            clips.Push(clip);
            clip = new Vector2(clip.x + r.x, clip.y + r.y);
        }

        public static void EndClip() { if (clips.Count > 0) clip = clips.Pop(); }

        // Прямоугольник в пикселях экрана.
        static Rect OnScreen(Rect r)
        {
            var p = matrix.MultiplyPoint3x4(new Vector3(r.x + clip.x, r.y + clip.y, 0));
            var q = matrix.MultiplyPoint3x4(new Vector3(r.x + clip.x + r.width, r.y + clip.y + r.height, 0));
            return new Rect(Mathf.Min(p.x, q.x), Mathf.Min(p.y, q.y), Mathf.Abs(q.x - p.x), Mathf.Abs(q.y - p.y));
        }

        static void Fill(Rect r, float alpha)
        {
            var s = OnScreen(r);
            if (alpha >= 0.95f && s.x <= 0.5f && s.y <= 0.5f && s.xMax >= Screen.width - 0.5f && s.yMax >= Screen.height - 0.5f)
                Player.Cover();
        }

        public static void DrawTexture(Rect r, Texture t) { DrawTexture(r, t, ScaleMode.StretchToFill, true); }
        public static void DrawTexture(Rect r, Texture t, ScaleMode mode) { DrawTexture(r, t, mode, true); }
        /// <summary>
        /// Draws nothing here, unlike Unity; a texture with alpha of at least 0.95 that spans the
        /// whole screen, within half a pixel, is reported to Player.Cover.
        /// </summary>
        public static void DrawTexture(Rect r, Texture t, ScaleMode mode, bool alphaBlend) { if (t != null) Fill(r, color.a); }
        public static void DrawTexture(Rect r, Texture t, ScaleMode mode, bool alphaBlend, float aspect, Color c, Vector4 borderWidths, Vector4 borderRadius)
        {
            if (t != null) Fill(r, c.a);
        }

        public static void Label(Rect r, string text, GUIStyle style)
        {
            var c = style.normal.textColor;
            // Draws nothing here; it hands the screen rect, text, style and colour tinted by
            // GUI.color to Player.Show.
            Player.Show(OnScreen(r), text, style, new Color(c.r * color.r, c.g * color.g, c.b * color.b, c.a * color.a));
        }
    }
}
