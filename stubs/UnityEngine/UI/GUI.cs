// Stand-in for the Unity engine: IMGUI (GUI, GUILayout, GUILayoutUtility, GUIUtility). OnGUI runs once per frame; before it, the frame's Event
// is made from Input (mouse at Input.mousePosition, bottom-left origin, turned to GUI space: top-left, through GUI.matrix and the open groups).
// A control answers the host's input: a button is true when the left button went up this frame inside it, a toggle flips, a text field
// with keyboard focus (given by a click on it) takes Input.inputString, sliders and scroll views follow the mouse. Nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    /// <summary>The IMGUI frame state: event, control ids, groups and layout; reset before each OnGUI pass.</summary>
    internal static class IMGUIState {
        internal struct Group { public Vector2 offset; public Rect clip; }
        internal class LayoutRegion { public Rect rect; public Vector2 cursor; public bool horizontal; public float cross; public int scrollId; public GUIStyle style; }

        static int frame = -1;
        static Event current;
        static Vector2 lastScreenMouse;
        internal static int nextId;
        internal static readonly List<Group> groups = new List<Group>();
        internal static readonly List<LayoutRegion> layout = new List<LayoutRegion>();
        internal static readonly Dictionary<string, int> names = new Dictionary<string, int>();
        internal static readonly Dictionary<int, string> idNames = new Dictionary<int, string>();
        internal static readonly Dictionary<int, Vector2> scrollContent = new Dictionary<int, Vector2>();
        internal static string nextName, pendingFocus;
        internal static bool typedConsumed;
        internal static Rect lastRect;

        static IMGUIState() { EngineLoop.BeforeGUI += BeginFrame; }
        internal static void Ensure() { if (frame != Time.frameCount) BeginFrame(); }
        internal static Event CurrentEvent { get { Ensure(); return current; } set { Ensure(); current = value; } }

        static void BeginFrame() {
            frame = Time.frameCount;
            nextId = 1; nextName = null; typedConsumed = false;
            groups.Clear(); groups.Add(new Group { offset = Vector2.zero, clip = new Rect(-1e7f, -1e7f, 2e7f, 2e7f) });
            layout.Clear(); layout.Add(new LayoutRegion { rect = new Rect(0, 0, Screen.width, Screen.height) });
            names.Clear(); idNames.Clear();
            GUI.ResetState();
            current = MakeEvent();
        }

        static Event MakeEvent() {
            Event e = Event.FrameEvent();
            Vector3 m = Input.mousePosition;
            e.screenMouse = new Vector2(m.x, Screen.height - m.y);
            Vector2 moved = e.screenMouse - lastScreenMouse;
            lastScreenMouse = e.screenMouse;
            EventModifiers mods = EventModifiers.None;
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) mods |= EventModifiers.Shift;
            if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) mods |= EventModifiers.Control;
            if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt)) mods |= EventModifiers.Alt;
            e.modifiers = mods;
            // Only one event is made per frame, chosen in this order: mouse down or up (lowest
            // button first), key down, typed text, key up, wheel, drag. The rest of that frame's
            // input is not reported, whereas Unity hands each input to OnGUI as its own event.
            EventType type = EventType.Repaint;
            for (int b = 0; b < 3 && type == EventType.Repaint; b++) {
                if (Input.GetMouseButtonDown(b)) { type = EventType.MouseDown; e.button = b; e.clickCount = 1; }
                else if (Input.GetMouseButtonUp(b)) { type = EventType.MouseUp; e.button = b; e.clickCount = 1; }
            }
            if (type == EventType.Repaint) {
                string typed = Input.inputString ?? "";
                foreach (KeyCode k in AllKeys)
                    if (Input.GetKeyDown(k)) { type = EventType.KeyDown; e.keyCode = k; e.character = typed.Length > 0 ? typed[0] : '\0'; break; }
                if (type == EventType.Repaint && typed.Length > 0) { type = EventType.KeyDown; e.character = typed[0]; }
                if (type == EventType.Repaint)
                    foreach (KeyCode k in AllKeys) if (Input.GetKeyUp(k)) { type = EventType.KeyUp; e.keyCode = k; break; }
            }
            if (type == EventType.Repaint && Input.mouseScrollDelta.sqrMagnitude > 0f) { type = EventType.ScrollWheel; e.delta = new Vector2(Input.mouseScrollDelta.x, -Input.mouseScrollDelta.y * 3f); }
            if (type == EventType.Repaint && moved.sqrMagnitude > 0f && (Input.GetMouseButton(0) || Input.GetMouseButton(1) || Input.GetMouseButton(2))) {
                type = EventType.MouseDrag; e.delta = moved; e.button = Input.GetMouseButton(0) ? 0 : Input.GetMouseButton(1) ? 1 : 2;
            }
            e.type = type; e.rawType = type;
            return e;
        }
        static KeyCode[] allKeys;
        static KeyCode[] AllKeys {
            get {
                if (allKeys == null) {
                    var list = new List<KeyCode>();
                    foreach (KeyCode k in Enum.GetValues(typeof(KeyCode))) if (k != KeyCode.None && (k < KeyCode.Mouse0 || k > KeyCode.Mouse6) && !list.Contains(k)) list.Add(k);
                    allKeys = list.ToArray();
                }
                return allKeys;
            }
        }

        internal static Group Top { get { Ensure(); return groups[groups.Count - 1]; } }
        /// <summary>The mouse in unclipped GUI space (after the inverse of GUI.matrix, before the groups' offsets).</summary>
        internal static Vector2 MouseUnderMatrix { get { Ensure(); return GUI.matrix.inverse.MultiplyPoint3x4(current != null ? current.screenMouse : Vector2.zero); } }
        internal static Vector2 LocalMouse { get { return MouseUnderMatrix - Top.offset; } }
        internal static bool MouseIn(Rect r) {
            Vector2 p = MouseUnderMatrix;
            Group g = Top;
            return g.clip.Contains(p) && r.Contains(p - g.offset);
        }
        internal static void PushGroup(Rect position, Vector2 contentOffset) {
            Group g = Top;
            Rect abs = new Rect(position.x + g.offset.x, position.y + g.offset.y, position.width, position.height);
            Rect clip = Rect.MinMaxRect(Mathf.Max(abs.xMin, g.clip.xMin), Mathf.Max(abs.yMin, g.clip.yMin), Mathf.Min(abs.xMax, g.clip.xMax), Mathf.Min(abs.yMax, g.clip.yMax));
            if (clip.width < 0) clip.width = 0;
            if (clip.height < 0) clip.height = 0;
            groups.Add(new Group { offset = abs.position + contentOffset, clip = clip });
        }
        internal static void PopGroup() {
            Ensure();
            if (groups.Count > 1) groups.RemoveAt(groups.Count - 1);
            else Debug.LogError("GUI Error: You are pushing more GUIClips than you are popping. Make sure they are balanced.");
        }

        internal static int NewId(FocusType focus) {
            Ensure();
            int id = nextId++;
            if (nextName != null) {
                names[nextName] = id; idNames[id] = nextName;
                if (pendingFocus == nextName) { GUIUtility.keyboardControl = id; pendingFocus = null; }
                nextName = null;
            }
            return id;
        }
    }

    public class ExitGUIException : Exception { }

    public static class GUIUtility {
        public static int hotControl { get; set; }
        public static int keyboardControl { get; set; }
        /// <summary>
        /// The hint, content and rect are ignored here. Ids are handed out 1, 2, 3 in call order
        /// each frame, so an id stays the same only while the same controls ask in the same order,
        /// whereas Unity also uses the hint to match ids to controls.
        /// </summary>
        public static int GetControlID(FocusType focus) { return IMGUIState.NewId(focus); }
        public static int GetControlID(FocusType focus, Rect position) { return IMGUIState.NewId(focus); }
        public static int GetControlID(int hint, FocusType focus) { return IMGUIState.NewId(focus); }
        public static int GetControlID(int hint, FocusType focus, Rect position) { return IMGUIState.NewId(focus); }
        public static int GetControlID(GUIContent contents, FocusType focus) { return IMGUIState.NewId(focus); }
        public static int GetControlID(GUIContent contents, FocusType focus, Rect position) { return IMGUIState.NewId(focus); }
        /// <summary>Screen point (top-left origin) to the current GUI space (GUI.matrix and open groups).</summary>
        public static Vector2 ScreenToGUIPoint(Vector2 screenPoint) { return (Vector2)GUI.matrix.inverse.MultiplyPoint3x4(screenPoint) - IMGUIState.Top.offset; }
        public static Vector2 GUIToScreenPoint(Vector2 guiPoint) { return GUI.matrix.MultiplyPoint3x4(guiPoint + IMGUIState.Top.offset); }
    }

    public static class GUI {
        static GUISkin defaultSkin, currentSkin;
        static Matrix4x4 guiMatrix = Matrix4x4.identity;
        public static GUISkin skin {
            get { IMGUIState.Ensure(); return currentSkin ?? (defaultSkin ?? (defaultSkin = new GUISkin { name = "GameSkin" })); }
            set { IMGUIState.Ensure(); currentSkin = value; }
        }
        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;
        public static bool changed { get; set; }
        public static int depth { get; set; }
        public static string tooltip { get; set; } = "";
        public static Matrix4x4 matrix { get { return guiMatrix; } set { guiMatrix = value; } }
        internal static void ResetState() {
            currentSkin = null; guiMatrix = Matrix4x4.identity; color = backgroundColor = contentColor = Color.white;
            enabled = true; changed = false; depth = 0; tooltip = "";
            DrawnLabels.Clear();
        }

        /// <summary>The stand-in's screen: the text labels of this frame's OnGUI pass (rect as given, text), for the host to read.</summary>
        public static readonly List<KeyValuePair<Rect, string>> DrawnLabels = new List<KeyValuePair<Rect, string>>();

        // ---- drawing only ----
        public static void Label(Rect position, string text) { DrawnLabels.Add(new KeyValuePair<Rect, string>(position, text)); }
        public static void Label(Rect position, Texture image) { }
        /// <summary>
        /// Labels with an image or a GUIContent add nothing to DrawnLabels; only the string
        /// overloads are recorded. So text passed through a GUIContent never shows up there, though
        /// Unity would draw it.
        /// </summary>
        public static void Label(Rect position, GUIContent content) { }
        public static void Label(Rect position, string text, GUIStyle style) { Label(position, text); }
        public static void Label(Rect position, Texture image, GUIStyle style) { }
        public static void Label(Rect position, GUIContent content, GUIStyle style) { }
        public static void Box(Rect position, string text) { }
        public static void Box(Rect position, Texture image) { }
        public static void Box(Rect position, GUIContent content) { }
        public static void Box(Rect position, string text, GUIStyle style) { }
        public static void Box(Rect position, Texture image, GUIStyle style) { }
        public static void Box(Rect position, GUIContent content, GUIStyle style) { }
        public static void DrawTexture(Rect position, Texture image) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect, Color color, float borderWidth, float borderRadius) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect, Color color, Vector4 borderWidths, float borderRadius) { }
        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) { }
        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords, bool alphaBlend) { }

        // ---- buttons and toggles ----
        public static bool Button(Rect position, string text) { return DoButton(position, skin.button); }
        public static bool Button(Rect position, Texture image) { return DoButton(position, skin.button); }
        public static bool Button(Rect position, GUIContent content) { return DoButton(position, skin.button); }
        public static bool Button(Rect position, string text, GUIStyle style) { return DoButton(position, style); }
        public static bool Button(Rect position, Texture image, GUIStyle style) { return DoButton(position, style); }
        public static bool Button(Rect position, GUIContent content, GUIStyle style) { return DoButton(position, style); }
        /// <summary>True when the left button went up this frame inside the rect (and the event is not used yet).</summary>
        internal static bool DoButton(Rect position, GUIStyle style) {
            // hotControl is not checked on release, so a press elsewhere followed by a release
            // inside still returns true. Unity's button fires only when the press also started on
            // it.
            int id = GUIUtility.GetControlID(FocusType.Passive, position);
            Event e = Event.current;
            if (!enabled) return false;
            if (e.type == EventType.MouseDown && e.button == 0 && IMGUIState.MouseIn(position)) { GUIUtility.hotControl = id; e.Use(); }
            else if (e.type == EventType.MouseUp && e.button == 0) {
                if (GUIUtility.hotControl == id) GUIUtility.hotControl = 0;
                if (IMGUIState.MouseIn(position)) { e.Use(); changed = true; return true; }
            }
            return false;
        }
        public static bool Toggle(Rect position, bool value, string text) { return DoToggle(position, value); }
        public static bool Toggle(Rect position, bool value, Texture image) { return DoToggle(position, value); }
        public static bool Toggle(Rect position, bool value, GUIContent content) { return DoToggle(position, value); }
        public static bool Toggle(Rect position, bool value, string text, GUIStyle style) { return DoToggle(position, value); }
        public static bool Toggle(Rect position, bool value, Texture image, GUIStyle style) { return DoToggle(position, value); }
        public static bool Toggle(Rect position, bool value, GUIContent content, GUIStyle style) { return DoToggle(position, value); }
        static bool DoToggle(Rect position, bool value) { return DoButton(position, null) ? !value : value; }

        public static int Toolbar(Rect position, int selected, string[] texts) { return DoGrid(position, selected, texts.Length, texts.Length); }
        public static int Toolbar(Rect position, int selected, Texture[] images) { return DoGrid(position, selected, images.Length, images.Length); }
        public static int Toolbar(Rect position, int selected, GUIContent[] contents) { return DoGrid(position, selected, contents.Length, contents.Length); }
        public static int Toolbar(Rect position, int selected, string[] texts, GUIStyle style) { return DoGrid(position, selected, texts.Length, texts.Length); }
        public static int Toolbar(Rect position, int selected, GUIContent[] contents, GUIStyle style) { return DoGrid(position, selected, contents.Length, contents.Length); }
        public static int SelectionGrid(Rect position, int selected, string[] texts, int xCount) { return DoGrid(position, selected, texts.Length, xCount); }
        public static int SelectionGrid(Rect position, int selected, Texture[] images, int xCount) { return DoGrid(position, selected, images.Length, xCount); }
        public static int SelectionGrid(Rect position, int selected, GUIContent[] content, int xCount) { return DoGrid(position, selected, content.Length, xCount); }
        public static int SelectionGrid(Rect position, int selected, string[] texts, int xCount, GUIStyle style) { return DoGrid(position, selected, texts.Length, xCount); }
        public static int SelectionGrid(Rect position, int selected, Texture[] images, int xCount, GUIStyle style) { return DoGrid(position, selected, images.Length, xCount); }
        public static int SelectionGrid(Rect position, int selected, GUIContent[] content, int xCount, GUIStyle style) { return DoGrid(position, selected, content.Length, xCount); }
        /// <summary>Cells laid out xCount to a row over the rect; a click in a cell selects it.</summary>
        static int DoGrid(Rect position, int selected, int count, int xCount) {
            GUIUtility.GetControlID(FocusType.Passive, position);
            if (count <= 0) return selected;
            xCount = Mathf.Max(1, xCount);
            int rows = (count + xCount - 1) / xCount;
            float w = position.width / xCount, h = position.height / rows;
            Event e = Event.current;
            if (!enabled || e.type != EventType.MouseUp || e.button != 0) return selected;
            for (int i = 0; i < count; i++) {
                var cell = new Rect(position.x + (i % xCount) * w, position.y + (i / xCount) * h, w, h);
                if (IMGUIState.MouseIn(cell)) { e.Use(); if (i != selected) changed = true; return i; }
            }
            return selected;
        }

        // ---- text ----
        public static string TextField(Rect position, string text) { return DoText(position, text, -1, false); }
        public static string TextField(Rect position, string text, int maxLength) { return DoText(position, text, maxLength, false); }
        public static string TextField(Rect position, string text, GUIStyle style) { return DoText(position, text, -1, false); }
        public static string TextField(Rect position, string text, int maxLength, GUIStyle style) { return DoText(position, text, maxLength, false); }
        /// <summary>A click inside gives the field keyboard focus; while focused it takes this frame's Input.inputString ('\b' deletes).</summary>
        internal static string DoText(Rect position, string text, int maxLength, bool multiline) {
            int id = GUIUtility.GetControlID(FocusType.Keyboard, position);
            text = text ?? "";
            Event e = Event.current;
            if (!enabled) return text;
            if (e.type == EventType.MouseDown && e.button == 0 && IMGUIState.MouseIn(position)) { GUIUtility.keyboardControl = id; e.Use(); }
            if (GUIUtility.keyboardControl != id || IMGUIState.typedConsumed) return text;
            string typed = Input.inputString ?? "";
            if (typed.Length == 0) return text;
            IMGUIState.typedConsumed = true;
            var sb = new System.Text.StringBuilder(text);
            foreach (char ch in typed) {
                if (ch == '\b') { if (sb.Length > 0) sb.Length--; }
                else if (ch == '\n' || ch == '\r') { if (multiline) sb.Append('\n'); }
                else if (!char.IsControl(ch)) sb.Append(ch);
            }
            if (maxLength >= 0 && sb.Length > maxLength) sb.Length = maxLength;
            string result = sb.ToString();
            if (result != text) changed = true;
            if (e.type == EventType.KeyDown) e.Use();
            return result;
        }
        public static void SetNextControlName(string name) { IMGUIState.Ensure(); IMGUIState.nextName = name; }
        public static void FocusControl(string name) {
            if (IMGUIState.names.TryGetValue(name ?? "", out int id)) GUIUtility.keyboardControl = id;
            else if (string.IsNullOrEmpty(name)) GUIUtility.keyboardControl = 0;
            else IMGUIState.pendingFocus = name;
        }

        /// <summary>
        /// The id argument and both styles are ignored, and DoSlider takes a fresh control id
        /// instead. Unity uses the id given here.
        /// </summary>
        public static float Slider(Rect position, float value, float size, float start, float end, GUIStyle slider, GUIStyle thumb, bool horiz, int id) { return DoSlider(position, value, size, start, end, horiz); }
        /// <summary>Pressed inside, the value follows the mouse along the rect until the button is released.</summary>
        static float DoSlider(Rect position, float value, float size, float start, float end, bool horizontal) {
            int id = GUIUtility.GetControlID(FocusType.Passive, position);
            Event e = Event.current;
            if (!enabled) return value;
            if (e.type == EventType.MouseDown && e.button == 0 && IMGUIState.MouseIn(position)) { GUIUtility.hotControl = id; e.Use(); }
            if (GUIUtility.hotControl != id) return value;
            if (!Input.GetMouseButton(0) && e.type != EventType.MouseDown) { GUIUtility.hotControl = 0; return value; }
            Vector2 m = IMGUIState.LocalMouse;
            float t = horizontal ? (m.x - position.x) / Mathf.Max(1f, position.width) : (m.y - position.y) / Mathf.Max(1f, position.height);
            float range = end - start, span = range - Mathf.Sign(range) * Mathf.Abs(size);
            float v = start + Mathf.Clamp01(t) * range - (size != 0f ? Mathf.Sign(range) * Mathf.Abs(size) * 0.5f : 0f);
            float lo = Mathf.Min(start, start + span), hi = Mathf.Max(start, start + span);
            v = Mathf.Clamp(v, lo, hi);
            if (v != value) changed = true;
            return v;
        }

        // ---- groups and scroll views ----
        public static void BeginGroup(Rect position) { IMGUIState.PushGroup(position, Vector2.zero); }
        public static void BeginGroup(Rect position, string text) { BeginGroup(position); }
        public static void BeginGroup(Rect position, Texture image) { BeginGroup(position); }
        public static void BeginGroup(Rect position, GUIContent content) { BeginGroup(position); }
        public static void BeginGroup(Rect position, GUIStyle style) { BeginGroup(position); }
        public static void BeginGroup(Rect position, string text, GUIStyle style) { BeginGroup(position); }
        public static void BeginGroup(Rect position, GUIContent content, GUIStyle style) { BeginGroup(position); }
        public static void EndGroup() { IMGUIState.PopGroup(); }

        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) { return BeginScrollView(position, scrollPosition, viewRect, false, false, null, null, null); }
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical) { return BeginScrollView(position, scrollPosition, viewRect, alwaysShowHorizontal, alwaysShowVertical, null, null, null); }
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar) { return BeginScrollView(position, scrollPosition, viewRect, false, false, horizontalScrollbar, verticalScrollbar, null); }
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical, GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar) { return BeginScrollView(position, scrollPosition, viewRect, alwaysShowHorizontal, alwaysShowVertical, horizontalScrollbar, verticalScrollbar, null); }
        /// <summary>The wheel over the view scrolls it; pressing on its scrollbar strip (15 px at the right or bottom) drags it.</summary>
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical, GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar, GUIStyle background) {
            int id = GUIUtility.GetControlID(FocusType.Passive, position);
            const float bar = 15f;
            bool showV = alwaysShowVertical || viewRect.height > position.height, showH = alwaysShowHorizontal || viewRect.width > position.width;
            Rect clip = new Rect(position.x, position.y, position.width - (showV ? bar : 0f), position.height - (showH ? bar : 0f));
            float maxX = Mathf.Max(0f, viewRect.width - clip.width), maxY = Mathf.Max(0f, viewRect.height - clip.height);
            Event e = Event.current;
            if (enabled) {
                if (e.type == EventType.ScrollWheel && IMGUIState.MouseIn(position)) { scrollPosition += e.delta * 10f; e.Use(); }
                Rect vBar = new Rect(position.xMax - bar, position.y, bar, clip.height), hBar = new Rect(position.x, position.yMax - bar, clip.width, bar);
                if (e.type == EventType.MouseDown && e.button == 0 && ((showV && IMGUIState.MouseIn(vBar)) || (showH && IMGUIState.MouseIn(hBar)))) {
                    GUIUtility.hotControl = id; scrollbarAxis = showV && IMGUIState.MouseIn(vBar) ? 1 : 0; e.Use();
                }
                if (GUIUtility.hotControl == id) {
                    if (!Input.GetMouseButton(0) && e.type != EventType.MouseDown) GUIUtility.hotControl = 0;
                    else {
                        Vector2 m = IMGUIState.LocalMouse;
                        if (scrollbarAxis == 1) scrollPosition.y = Mathf.Clamp01((m.y - position.y) / Mathf.Max(1f, clip.height)) * maxY;
                        else scrollPosition.x = Mathf.Clamp01((m.x - position.x) / Mathf.Max(1f, clip.width)) * maxX;
                    }
                }
            }
            scrollPosition.x = Mathf.Clamp(scrollPosition.x, 0f, maxX);
            scrollPosition.y = Mathf.Clamp(scrollPosition.y, 0f, maxY);
            IMGUIState.PushGroup(clip, -scrollPosition - viewRect.position);
            return scrollPosition;
        }
        static int scrollbarAxis;
        public static void EndScrollView() { IMGUIState.PopGroup(); }
        /// <summary>
        /// handleScrollWheel is ignored because the wheel was already handled in BeginScrollView.
        /// In Unity, this flag decides whether EndScrollView scrolls the view on the wheel.
        /// </summary>
        public static void EndScrollView(bool handleScrollWheel) { IMGUIState.PopGroup(); }

        // ---- windows ----
        public delegate void WindowFunction(int id);
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text) { return DoWindow(id, clientRect, func); }
        public static Rect Window(int id, Rect clientRect, WindowFunction func, Texture image) { return DoWindow(id, clientRect, func); }
        public static Rect Window(int id, Rect clientRect, WindowFunction func, GUIContent content) { return DoWindow(id, clientRect, func); }
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style) { return DoWindow(id, clientRect, func); }
        public static Rect Window(int id, Rect clientRect, WindowFunction func, GUIContent title, GUIStyle style) { return DoWindow(id, clientRect, func); }
        /// <summary>The window's function runs at once inside a group at the window's rect (windows are not reordered or dragged).</summary>
        static Rect DoWindow(int id, Rect clientRect, WindowFunction func) {
            IMGUIState.PushGroup(clientRect, Vector2.zero);
            int groupsBefore = IMGUIState.groups.Count;
            try { func?.Invoke(id); }
            catch (ExitGUIException) { }
            finally {
                while (IMGUIState.groups.Count > groupsBefore) IMGUIState.PopGroup();
                IMGUIState.PopGroup();
            }
            return clientRect;
        }
    }

    /// <summary>Automatic layout: controls stack down the current vertical region (or along a horizontal one), sized from their style.</summary>
    public static class GUILayout {
        const float Spacing = 4f;
        /// <summary>
        /// Only these five options can be made here. Unity's MinWidth, ExpandWidth and ExpandHeight
        /// factories are absent, although Place would read them as the minWidth and stretch types.
        /// </summary>
        public static GUILayoutOption Width(float width) { return new GUILayoutOption(GUILayoutOption.Type.fixedWidth, width); }
        public static GUILayoutOption Height(float height) { return new GUILayoutOption(GUILayoutOption.Type.fixedHeight, height); }
        public static GUILayoutOption MaxWidth(float maxWidth) { return new GUILayoutOption(GUILayoutOption.Type.maxWidth, maxWidth); }
        public static GUILayoutOption MinHeight(float minHeight) { return new GUILayoutOption(GUILayoutOption.Type.minHeight, minHeight); }
        public static GUILayoutOption MaxHeight(float maxHeight) { return new GUILayoutOption(GUILayoutOption.Type.maxHeight, maxHeight); }

        static IMGUIState.LayoutRegion Region { get { IMGUIState.Ensure(); return IMGUIState.layout[IMGUIState.layout.Count - 1]; } }
        /// <summary>Places an element of the given natural size in the current region and advances the cursor.</summary>
        internal static Rect Place(Vector2 size, GUIStyle style, GUILayoutOption[] options, bool stretchDefault) {
            IMGUIState.LayoutRegion r = Region;
            float w = size.x, h = size.y;
            bool stretchW = style != null ? style.stretchWidth && stretchDefault : stretchDefault, stretchH = false, fixedW = false;
            if (options != null)
                foreach (GUILayoutOption o in options) {
                    switch (o.type) {
                        case GUILayoutOption.Type.fixedWidth: w = o.value; fixedW = true; break;
                        case GUILayoutOption.Type.fixedHeight: h = o.value; break;
                        case GUILayoutOption.Type.stretchWidth: stretchW = o.value != 0; break;
                        case GUILayoutOption.Type.stretchHeight: stretchH = o.value != 0; break;
                    }
                }
            if (!r.horizontal && stretchW && !fixedW) w = Mathf.Max(w, r.rect.width - r.cursor.x);
            if (stretchH && r.horizontal) h = Mathf.Max(h, r.rect.height - r.cursor.y);
            if (options != null)
                foreach (GUILayoutOption o in options) {
                    switch (o.type) {
                        case GUILayoutOption.Type.minWidth: w = Mathf.Max(w, o.value); break;
                        case GUILayoutOption.Type.maxWidth: w = Mathf.Min(w, o.value); break;
                        case GUILayoutOption.Type.minHeight: h = Mathf.Max(h, o.value); break;
                        case GUILayoutOption.Type.maxHeight: h = Mathf.Min(h, o.value); break;
                    }
                }
            var rect = new Rect(r.rect.x + r.cursor.x, r.rect.y + r.cursor.y, w, h);
            if (r.horizontal) { r.cursor.x += w + Spacing; r.cross = Mathf.Max(r.cross, h); }
            else { r.cursor.y += h + Spacing; r.cross = Mathf.Max(r.cross, w); }
            IMGUIState.lastRect = rect;
            return rect;
        }
        static Rect Place(GUIContent content, GUIStyle style, GUILayoutOption[] options) { return Place(style.CalcSize(content), style, options, true); }

        public static void Label(string text, params GUILayoutOption[] options) { Place(GUIContent.Of(text), GUI.skin.label, options); }
        public static void Label(Texture image, params GUILayoutOption[] options) { Place(GUIContent.Of(image), GUI.skin.label, options); }
        public static void Label(GUIContent content, params GUILayoutOption[] options) { Place(content, GUI.skin.label, options); }
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { Place(GUIContent.Of(text), style, options); }
        public static void Label(GUIContent content, GUIStyle style, params GUILayoutOption[] options) { Place(content, style, options); }
        public static void Box(string text, params GUILayoutOption[] options) { Place(GUIContent.Of(text), GUI.skin.box, options); }
        public static void Box(GUIContent content, params GUILayoutOption[] options) { Place(content, GUI.skin.box, options); }
        public static void Box(string text, GUIStyle style, params GUILayoutOption[] options) { Place(GUIContent.Of(text), style, options); }
        public static bool Button(string text, params GUILayoutOption[] options) { return GUI.DoButton(Place(GUIContent.Of(text), GUI.skin.button, options), GUI.skin.button); }
        public static bool Button(Texture image, params GUILayoutOption[] options) { return GUI.DoButton(Place(GUIContent.Of(image), GUI.skin.button, options), GUI.skin.button); }
        public static bool Button(GUIContent content, params GUILayoutOption[] options) { return GUI.DoButton(Place(content, GUI.skin.button, options), GUI.skin.button); }
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { return GUI.DoButton(Place(GUIContent.Of(text), style, options), style); }
        public static bool Button(GUIContent content, GUIStyle style, params GUILayoutOption[] options) { return GUI.DoButton(Place(content, style, options), style); }
        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return GUI.Toggle(Place(GUIContent.Of(text), GUI.skin.toggle, options), value, text); }
        public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options) { return GUI.Toggle(Place(GUIContent.Of(text), style, options), value, text); }
        public static string TextField(string text, params GUILayoutOption[] options) { return GUI.DoText(Place(GUIContent.Of(text), GUI.skin.textField, options), text, -1, false); }
        public static string TextField(string text, int maxLength, params GUILayoutOption[] options) { return GUI.DoText(Place(GUIContent.Of(text), GUI.skin.textField, options), text, maxLength, false); }
        public static string TextField(string text, GUIStyle style, params GUILayoutOption[] options) { return GUI.DoText(Place(GUIContent.Of(text), style, options), text, -1, false); }
        /// <summary>
        /// The natural size is a fixed 60 by 21 px per cell. Unity measures it from the style and
        /// texts instead.
        /// </summary>
        public static int Toolbar(int selected, string[] texts, params GUILayoutOption[] options) { return GUI.Toolbar(Place(new Vector2(texts.Length * 60f, 21f), GUI.skin.button, options, true), selected, texts); }
        public static int SelectionGrid(int selected, string[] texts, int xCount, params GUILayoutOption[] options) {
            int rows = (texts.Length + Mathf.Max(1, xCount) - 1) / Mathf.Max(1, xCount);
            return GUI.SelectionGrid(Place(new Vector2(Mathf.Max(1, xCount) * 60f, rows * 21f), GUI.skin.button, options, true), selected, texts, xCount);
        }
        public static void Space(float pixels) { IMGUIState.LayoutRegion r = Region; if (r.horizontal) r.cursor.x += pixels; else r.cursor.y += pixels; }

        static void Push(bool horizontal, GUILayoutOption[] options, GUIStyle style) {
            IMGUIState.LayoutRegion parent = Region;
            Vector2 origin = new Vector2(parent.rect.x + parent.cursor.x, parent.rect.y + parent.cursor.y);
            float w = parent.horizontal ? 0f : parent.rect.width - parent.cursor.x;
            if (options != null) foreach (GUILayoutOption o in options) if (o.type == GUILayoutOption.Type.fixedWidth) w = o.value;
            IMGUIState.layout.Add(new IMGUIState.LayoutRegion { rect = new Rect(origin.x, origin.y, w, parent.rect.height - parent.cursor.y), horizontal = horizontal, style = style });
        }
        static void Pop() {
            if (IMGUIState.layout.Count <= 1) { Debug.LogError("GUILayout: more End calls than Begin calls."); return; }
            IMGUIState.LayoutRegion r = Region;
            IMGUIState.layout.RemoveAt(IMGUIState.layout.Count - 1);
            Vector2 size = r.horizontal ? new Vector2(Mathf.Max(0f, r.cursor.x - Spacing), r.cross) : new Vector2(r.cross, Mathf.Max(0f, r.cursor.y - Spacing));
            Place(size, null, null, false);
        }

        public static void BeginArea(Rect screenRect) { BeginArea(screenRect, GUIContent.none, GUIStyle.none); }
        public static void BeginArea(Rect screenRect, string text) { BeginArea(screenRect, GUIContent.Of(text), GUIStyle.none); }
        public static void BeginArea(Rect screenRect, GUIStyle style) { BeginArea(screenRect, GUIContent.none, style); }
        public static void BeginArea(Rect screenRect, string text, GUIStyle style) { BeginArea(screenRect, GUIContent.Of(text), style); }
        public static void BeginArea(Rect screenRect, GUIContent content, GUIStyle style) {
            GUI.BeginGroup(screenRect);
            IMGUIState.layout.Add(new IMGUIState.LayoutRegion { rect = new Rect(0, 0, screenRect.width, screenRect.height), scrollId = -1 });
        }
        public static void EndArea() {
            if (IMGUIState.layout.Count > 1 && Region.scrollId == -1) IMGUIState.layout.RemoveAt(IMGUIState.layout.Count - 1);
            GUI.EndGroup();
        }

        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return BeginScrollView(scrollPosition, false, false, options); }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, GUIStyle style, params GUILayoutOption[] options) { return BeginScrollView(scrollPosition, false, false, options); }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical, params GUILayoutOption[] options) {
            IMGUIState.LayoutRegion parent = Region;
            Rect r = Place(new Vector2(parent.rect.width - parent.cursor.x, Mathf.Max(20f, parent.rect.height - parent.cursor.y)), null, options, true);
            // Unity runs a Layout pass first, so a scroll view knows its content size within the
            // same frame. Here the size measured by EndScrollView is stored under this scroll
            // view's own control id (nextId before GUI.BeginScrollView takes it) and used on the
            // next frame. New content therefore becomes scrollable one frame late, and the key
            // shifts if the number of controls before it changes.
            int key = IMGUIState.nextId;
            IMGUIState.scrollContent.TryGetValue(key, out Vector2 content);
            scrollPosition = GUI.BeginScrollView(r, scrollPosition, new Rect(0, 0, Mathf.Max(content.x, 1f), Mathf.Max(content.y, 1f)), alwaysShowHorizontal, alwaysShowVertical);
            IMGUIState.layout.Add(new IMGUIState.LayoutRegion { rect = new Rect(0, 0, r.width - 15f, 1e6f), scrollId = key });
            return scrollPosition;
        }
        public static void EndScrollView() {
            IMGUIState.LayoutRegion r = Region;
            if (IMGUIState.layout.Count > 1 && r.scrollId > 0) {
                IMGUIState.layout.RemoveAt(IMGUIState.layout.Count - 1);
                IMGUIState.scrollContent[r.scrollId] = new Vector2(r.cross, Mathf.Max(0f, r.cursor.y - Spacing));
            }
            GUI.EndScrollView();
        }

        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, params GUILayoutOption[] options) { return LayoutWindow(id, screenRect, func); }
        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, GUIContent content, params GUILayoutOption[] options) { return LayoutWindow(id, screenRect, func); }
        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, GUIStyle style, params GUILayoutOption[] options) { return LayoutWindow(id, screenRect, func); }
        /// <summary>
        /// Unlike Unity's GUILayout.Window, the window is not sized to its contents. The given rect
        /// is returned unchanged, and the layout options, title and style are ignored.
        /// </summary>
        static Rect LayoutWindow(int id, Rect screenRect, GUI.WindowFunction func) {
            int depth = IMGUIState.layout.Count;
            IMGUIState.layout.Add(new IMGUIState.LayoutRegion { rect = new Rect(0, 0, screenRect.width, screenRect.height), scrollId = -1 });
            try { return GUI.Window(id, screenRect, func, ""); }
            finally { while (IMGUIState.layout.Count > depth) IMGUIState.layout.RemoveAt(IMGUIState.layout.Count - 1); }
        }
    }

    /// <summary>
    /// Empty in this stub: Unity's GetRect and GetLastRect are not here, so the rect kept in
    /// IMGUIState.lastRect cannot be read through this class.
    /// </summary>
    public static class GUILayoutUtility {
    }
}
