// Stand-in for the Unity engine: IMGUI data types (GUIContent, GUIStyle, GUIStyleState, GUISkin, GUILayoutOption, Event, EventType and enums).
// Styles hold their settings; CalcSize/CalcHeight are rough estimates from the font size (about 0.55 em per glyph, 1.15 em per line).
using System;
using System.Collections.Generic;

namespace UnityEngine {
    /// <summary>
    /// Imitates Unity's immediate-mode GUI data types: content, styles with eight state slots, a
    /// skin of named built-in styles and the per-frame event. Styles only hold settings and
    /// estimate sizes from the font size. The skin falls back to a copy of its label style for
    /// unknown names. Event.current converts the stored screen mouse to GUI space through
    /// GUIUtility on each read.
    /// </summary>
    public enum ScaleMode { StretchToFill = 0, ScaleAndCrop = 1, ScaleToFit = 2 }
    public enum TextClipping { Overflow = 0, Clip = 1 }
    public enum ImagePosition { ImageLeft = 0, ImageAbove = 1, ImageOnly = 2, TextOnly = 3 }
    public enum FocusType { [Obsolete] Native = 0, Keyboard = 1, Passive = 2 }
    [Flags] public enum EventModifiers { None = 0, Shift = 1, Control = 2, Alt = 4, Command = 8, Numeric = 16, CapsLock = 32, FunctionKey = 64 }
    public enum EventType {
        MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8,
        DragUpdated = 9, DragPerform = 10, Ignore = 11, Used = 12, ValidateCommand = 13, ExecuteCommand = 14, DragExited = 15,
        ContextClick = 16, MouseEnterWindow = 20, MouseLeaveWindow = 21, TouchDown = 30, TouchUp = 31, TouchMove = 32, TouchEnter = 33, TouchLeave = 34, TouchStationary = 35
    }
    public enum PointerType { Mouse = 0, Touch = 1, Pen = 2 }

    [Serializable] public class GUIContent {
        public string text { get; set; } = "";
        public Texture image { get; set; }
        public string tooltip { get; set; } = "";
        /// <summary>
        /// Each read builds a new GUIContent, whereas in Unity GUIContent.none is one shared static
        /// instance, so comparing a reference against it never matches here.
        /// </summary>
        public static GUIContent none { get { return new GUIContent(""); } }
        public GUIContent() { }
        public GUIContent(string text) : this(text, null, "") { }
        public GUIContent(Texture image) : this("", image, "") { }
        public GUIContent(string text, Texture image) : this(text, image, "") { }
        public GUIContent(string text, string tooltip) : this(text, null, tooltip) { }
        public GUIContent(Texture image, string tooltip) : this("", image, tooltip) { }
        public GUIContent(string text, Texture image, string tooltip) { this.text = text ?? ""; this.image = image; this.tooltip = tooltip ?? ""; }
        public GUIContent(GUIContent src) { text = src.text; image = src.image; tooltip = src.tooltip; }
        internal static GUIContent Of(string text) { return new GUIContent(text); }
        internal static GUIContent Of(Texture image) { return new GUIContent(image); }
    }

    [Serializable] public class GUIStyleState {
        public Texture2D background { get; set; }
        public Color textColor { get; set; } = Color.black;
        public Texture2D[] scaledBackgrounds { get; set; } = new Texture2D[0];
        internal GUIStyleState Copy() { return new GUIStyleState { background = background, textColor = textColor, scaledBackgrounds = (Texture2D[])scaledBackgrounds.Clone() }; }
    }

    [Serializable] public sealed class GUIStyle {
        public string name { get; set; } = "";
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyleState hover { get; set; } = new GUIStyleState();
        public GUIStyleState active { get; set; } = new GUIStyleState();
        public GUIStyleState focused { get; set; } = new GUIStyleState();
        public GUIStyleState onNormal { get; set; } = new GUIStyleState();
        public GUIStyleState onHover { get; set; } = new GUIStyleState();
        public GUIStyleState onActive { get; set; } = new GUIStyleState();
        public GUIStyleState onFocused { get; set; } = new GUIStyleState();
        public RectOffset border { get; set; } = new RectOffset();
        public RectOffset margin { get; set; } = new RectOffset();
        public RectOffset padding { get; set; } = new RectOffset();
        public RectOffset overflow { get; set; } = new RectOffset();
        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; } = true;
        public TextClipping clipping { get; set; }
        public ImagePosition imagePosition { get; set; }
        public Vector2 contentOffset { get; set; }
        public float fixedWidth { get; set; }
        public float fixedHeight { get; set; }
        public bool stretchWidth { get; set; } = true;
        public bool stretchHeight { get; set; }
        [Obsolete] public Vector2 clipOffset { get; set; }
        /// <summary>
        /// Unity takes the line height from the font; this stub rounds 1.15 em of the font size, so
        /// the default size 13 gives 13 × 1.15 = 14.95, rounded to 15.
        /// </summary>
        public float lineHeight { get { return Mathf.Round(EffectiveFontSize * 1.15f); } }

        public static GUIStyle none { get { return new GUIStyle { name = "none" }; } }
        public GUIStyle() { }
        public GUIStyle(GUIStyle other) {
            if (other == null) return;
            name = other.name; font = other.font; fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment; wordWrap = other.wordWrap;
            richText = other.richText; clipping = other.clipping; imagePosition = other.imagePosition; contentOffset = other.contentOffset;
            fixedWidth = other.fixedWidth; fixedHeight = other.fixedHeight; stretchWidth = other.stretchWidth; stretchHeight = other.stretchHeight;
            normal = other.normal.Copy(); hover = other.hover.Copy(); active = other.active.Copy(); focused = other.focused.Copy();
            onNormal = other.onNormal.Copy(); onHover = other.onHover.Copy(); onActive = other.onActive.Copy(); onFocused = other.onFocused.Copy();
            border = other.border.Copy(); margin = other.margin.Copy(); padding = other.padding.Copy(); overflow = other.overflow.Copy();
        }
        public static implicit operator GUIStyle(string str) { return GUI.skin.GetStyle(str); }

        /// <summary>
        /// A fontSize of 0 or less falls back to 13 here, whereas Unity then uses the font's own
        /// default size.
        /// </summary>
        int EffectiveFontSize { get { return fontSize > 0 ? fontSize : 13; } }
        string Plain(string s) { return richText ? System.Text.RegularExpressions.Regex.Replace(s ?? "", "</?(b|i|size|color)(=[^>]*)?>", "") : s ?? ""; }

        /// <summary>
        /// Unity measures with the font's glyphs, but this estimate counts characters. The label
        /// "OK" at size 13, with padding 2+2 across and 1+2 down, gets ceil(2 × 13 × 0.55) = 15
        /// plus 4, so 19 wide. It gets ceil(1 × 13 × 1.15) = 15 plus 3, so 18 high.
        /// </summary>
        public Vector2 CalcSize(GUIContent content) {
            string text = imagePosition == ImagePosition.ImageOnly ? "" : Plain(content?.text);
            float w = UI.Text.EstimateWidth(text, EffectiveFontSize, fontStyle);
            float h = text.Length > 0 ? UI.Text.EstimateHeight(text, EffectiveFontSize, 1f, 0f) : 0f;
            Texture img = imagePosition == ImagePosition.TextOnly ? null : content?.image;
            if (img != null) {
                if (imagePosition == ImagePosition.ImageAbove) { w = Mathf.Max(w, img.width); h += img.height; }
                else { w += img.width; h = Mathf.Max(h, img.height); }
            }
            if (h == 0f) h = lineHeight;
            w += padding.horizontal; h += padding.vertical;
            return new Vector2(fixedWidth > 0f ? fixedWidth : w, fixedHeight > 0f ? fixedHeight : h);
        }
        public float CalcHeight(GUIContent content, float width) {
            if (fixedHeight > 0f) return fixedHeight;
            if (!wordWrap) return CalcSize(content).y;
            string text = imagePosition == ImagePosition.ImageOnly ? "" : Plain(content?.text);
            float h = text.Length > 0 ? UI.Text.EstimateHeight(text, EffectiveFontSize, 1f, Mathf.Max(1f, width - padding.horizontal)) : lineHeight;
            if (content?.image != null && imagePosition != ImagePosition.TextOnly) h = imagePosition == ImagePosition.ImageAbove ? h + content.image.height : Mathf.Max(h, content.image.height);
            return h + padding.vertical;
        }
        // Nothing is drawn.
        public void Draw(Rect position, bool isHover, bool isActive, bool on, bool hasKeyboardFocus) { }
        public void Draw(Rect position, string text, bool isHover, bool isActive, bool on, bool hasKeyboardFocus) { }
        public void Draw(Rect position, Texture image, bool isHover, bool isActive, bool on, bool hasKeyboardFocus) { }
        public void Draw(Rect position, GUIContent content, bool isHover, bool isActive, bool on, bool hasKeyboardFocus) { }
        public void Draw(Rect position, GUIContent content, int controlID) { }
        public void Draw(Rect position, GUIContent content, int controlID, bool on) { }
        public override string ToString() { return "GUIStyle '" + name + "'"; }
    }

    [Serializable] public sealed class GUISettings {
    }

    /// <summary>A set of named styles. GetStyle of a name the skin lacks warns once and gives a plain style of that name (kept for later calls).</summary>
    [Serializable] public sealed class GUISkin : Object {
        public Font font { get; set; }
        public GUIStyle box { get; set; } = Named("box", TextAnchor.UpperCenter, true, new RectOffset(4, 4, 4, 4));
        public GUIStyle label { get; set; } = Named("label", TextAnchor.UpperLeft, true, new RectOffset(2, 2, 1, 2));
        public GUIStyle textField { get; set; } = Named("textfield", TextAnchor.UpperLeft, false, new RectOffset(3, 3, 3, 3));
        public GUIStyle textArea { get; set; } = Named("textarea", TextAnchor.UpperLeft, true, new RectOffset(3, 3, 3, 3));
        public GUIStyle button { get; set; } = Named("button", TextAnchor.MiddleCenter, false, new RectOffset(6, 6, 3, 3));
        public GUIStyle toggle { get; set; } = Named("toggle", TextAnchor.UpperLeft, false, new RectOffset(15, 0, 3, 0));
        public GUIStyle window { get; set; } = Named("window", TextAnchor.UpperCenter, false, new RectOffset(8, 8, 18, 8));
        public GUIStyle horizontalSlider { get; set; } = Named("horizontalslider", TextAnchor.UpperLeft, false, new RectOffset());
        public GUIStyle horizontalSliderThumb { get; set; } = Named("horizontalsliderthumb", TextAnchor.UpperLeft, false, new RectOffset());
        public GUIStyle verticalSlider { get; set; } = Named("verticalslider", TextAnchor.UpperLeft, false, new RectOffset());
        public GUIStyle verticalSliderThumb { get; set; } = Named("verticalsliderthumb", TextAnchor.UpperLeft, false, new RectOffset());
        public GUIStyle horizontalScrollbar { get; set; } = Named("horizontalscrollbar", TextAnchor.UpperLeft, false, new RectOffset());
        public GUIStyle horizontalScrollbarThumb { get; set; } = Named("horizontalscrollbarthumb", TextAnchor.UpperLeft, false, new RectOffset());
        public GUIStyle horizontalScrollbarLeftButton { get; set; } = Named("horizontalscrollbarleftbutton", TextAnchor.UpperLeft, false, new RectOffset());
        public GUIStyle horizontalScrollbarRightButton { get; set; } = Named("horizontalscrollbarrightbutton", TextAnchor.UpperLeft, false, new RectOffset());
        public GUIStyle verticalScrollbar { get; set; } = Named("verticalscrollbar", TextAnchor.UpperLeft, false, new RectOffset());
        public GUIStyle verticalScrollbarThumb { get; set; } = Named("verticalscrollbarthumb", TextAnchor.UpperLeft, false, new RectOffset());
        public GUIStyle verticalScrollbarUpButton { get; set; } = Named("verticalscrollbarupbutton", TextAnchor.UpperLeft, false, new RectOffset());
        public GUIStyle verticalScrollbarDownButton { get; set; } = Named("verticalscrollbardownbutton", TextAnchor.UpperLeft, false, new RectOffset());
        public GUIStyle scrollView { get; set; } = Named("scrollview", TextAnchor.UpperLeft, false, new RectOffset());
        public GUIStyle[] customStyles { get; set; } = new GUIStyle[0];
        public GUISettings settings { get; } = new GUISettings();
        readonly Dictionary<string, GUIStyle> missing = new Dictionary<string, GUIStyle>(StringComparer.OrdinalIgnoreCase);

        static GUIStyle Named(string name, TextAnchor alignment, bool wrap, RectOffset padding) {
            return new GUIStyle { name = name, alignment = alignment, wordWrap = wrap, padding = padding, margin = new RectOffset(4, 4, 4, 4), normal = new GUIStyleState { textColor = Color.white } };
        }
        IEnumerable<GUIStyle> BuiltIn() {
            return new[] { box, label, textField, textArea, button, toggle, window, horizontalSlider, horizontalSliderThumb, verticalSlider, verticalSliderThumb,
                horizontalScrollbar, horizontalScrollbarThumb, horizontalScrollbarLeftButton, horizontalScrollbarRightButton, verticalScrollbar, verticalScrollbarThumb,
                verticalScrollbarUpButton, verticalScrollbarDownButton, scrollView };
        }
        public GUIStyle FindStyle(string styleName) {
            foreach (GUIStyle s in BuiltIn()) if (s != null && string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase)) return s;
            if (customStyles != null) foreach (GUIStyle s in customStyles) if (s != null && string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase)) return s;
            return null;
        }
        public GUIStyle GetStyle(string styleName) {
            GUIStyle s = FindStyle(styleName);
            if (s != null) return s;
            if (!missing.TryGetValue(styleName ?? "", out s)) {
                Debug.LogWarning("Unable to find style '" + styleName + "' in skin '" + name + "'");
                missing[styleName ?? ""] = s = new GUIStyle(label) { name = styleName };
            }
            return s;
        }
        public IEnumerator<GUIStyle> GetEnumerator() {
            foreach (GUIStyle s in BuiltIn()) yield return s;
            if (customStyles != null) foreach (GUIStyle s in customStyles) yield return s;
        }
    }

    public sealed class GUILayoutOption {
        internal enum Type { fixedWidth, fixedHeight, minWidth, maxWidth, minHeight, maxHeight, stretchWidth, stretchHeight }
        internal readonly Type type;
        internal readonly float value;
        internal GUILayoutOption(Type type, float value) { this.type = type; this.value = value; }
    }

    /// <summary>The IMGUI event of this frame, made from Input: mouse down/up, a key, the wheel or a drag, else Repaint.</summary>
    public sealed class Event {
        internal Vector2 screenMouse;
        Vector2 ownMouse;
        bool isFrameEvent;
        public EventType type { get; set; } = EventType.Repaint;
        public EventType rawType { get; internal set; } = EventType.Repaint;
        /// <summary>For the current event: the mouse in the current GUI space (after GUI.matrix and groups), top-left origin.</summary>
        public Vector2 mousePosition {
            get { return isFrameEvent ? GUIUtility.ScreenToGUIPoint(screenMouse) : ownMouse; }
            set { if (isFrameEvent) screenMouse = GUIUtility.GUIToScreenPoint(value); else ownMouse = value; }
        }
        public Vector2 delta { get; set; }
        public int button { get; set; }
        public int clickCount { get; set; }
        public KeyCode keyCode { get; set; }
        public char character { get; set; }
        public EventModifiers modifiers { get; set; }
        public string commandName { get; set; } = "";
        public int displayIndex { get; set; }
        public float pressure { get; set; }
        public bool shift { get { return (modifiers & EventModifiers.Shift) != 0; } set { Mod(EventModifiers.Shift, value); } }
        public bool control { get { return (modifiers & EventModifiers.Control) != 0; } set { Mod(EventModifiers.Control, value); } }
        public bool command { get { return (modifiers & EventModifiers.Command) != 0; } set { Mod(EventModifiers.Command, value); } }
        public bool numeric { get { return (modifiers & EventModifiers.Numeric) != 0; } set { Mod(EventModifiers.Numeric, value); } }
        void Mod(EventModifiers m, bool on) { modifiers = on ? modifiers | m : modifiers & ~m; }

        public Event() { }
        public Event(int displayIndex) { this.displayIndex = displayIndex; }
        public Event(Event other) {
            type = other.type; rawType = other.rawType; ownMouse = other.mousePosition; delta = other.delta; button = other.button; clickCount = other.clickCount;
            keyCode = other.keyCode; character = other.character; modifiers = other.modifiers; commandName = other.commandName;
        }
        internal static Event FrameEvent() { return new Event { isFrameEvent = true }; }

        public static Event current { get { return IMGUIState.CurrentEvent; } set { IMGUIState.CurrentEvent = value ?? FrameEvent(); } }
        /// <summary>
        /// Calling Use on a Repaint or Layout event returns silently here, while Unity logs a
        /// message for such calls.
        /// </summary>
        public void Use() { if (type == EventType.Repaint || type == EventType.Layout) return; type = EventType.Used; }
        public override string ToString() { return "Event:" + type + " " + mousePosition; }
    }
}
