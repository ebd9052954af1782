// Stand-in for the Unity engine: Input. There is no keyboard or mouse here: the host or a test sets the state
// (SetKey, SetMouseButton, SetAxis, mousePosition, touches); "Down"/"Up" are the changes since the previous frame, and
// the mouse axes ("Mouse X", "Mouse Y", "Mouse ScrollWheel") the mouse's movement in the frame they are set for.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public enum KeyCode {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Ampersand = 38, Quote = 39, LeftParen = 40, RightParen = 41,
        Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
        LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod = 266, KeypadDivide = 267, KeypadMultiply = 268, KeypadMinus = 269, KeypadPlus = 270, KeypadEnter = 271, KeypadEquals = 272,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
    }

    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }
    public struct Touch {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), heldBefore = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static readonly HashSet<string> buttons = new HashSet<string>(), buttonsBefore = new HashSet<string>();
        static Touch[] touchList = new Touch[0];

        public static Vector3 mousePosition { get; set; }
        public static Vector2 mouseScrollDelta { get; set; }
        public static string inputString { get; set; } = "";
        public static bool multiTouchEnabled { get; set; } = true;
        /// <summary>
        /// Fixed false in this stub even when touches are set, unlike Unity, which reports whether
        /// the device supports touch.
        /// </summary>
        public static bool touchSupported { get { return false; } }
        public static Touch[] touches { get { return touchList; } set { touchList = value ?? new Touch[0]; } }
        public static int touchCount { get { return touchList.Length; } }
        public static Touch GetTouch(int index) { return touchList[index]; }

        // ---- set by the host or a test ----
        public static void SetKey(KeyCode key, bool down) { if (down) held.Add(key); else held.Remove(key); }
        public static void SetMouseButton(int button, bool down) { SetKey(KeyCode.Mouse0 + button, down); }
        public static void SetAxis(string axis, float value) { axes[axis] = value; }

        internal static void EndFrame() {
            heldBefore.Clear(); heldBefore.UnionWith(held);
            buttonsBefore.Clear(); buttonsBefore.UnionWith(buttons);
            mouseScrollDelta = Vector2.zero;
            foreach (string mouse in new[] { "Mouse X", "Mouse Y", "Mouse ScrollWheel" }) axes.Remove(mouse);   // the mouse's movement in one frame
            inputString = "";
        }
        internal static void ResetAll() { held.Clear(); heldBefore.Clear(); axes.Clear(); buttons.Clear(); buttonsBefore.Clear(); touchList = new Touch[0]; mousePosition = Vector3.zero; }

        // ---- read by the scripts ----
        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return held.Contains(key) && !heldBefore.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return !held.Contains(key) && heldBefore.Contains(key); }
        public static bool GetKey(string name) { return GetKey(KeyFromName(name)); }
        public static bool GetKeyDown(string name) { return GetKeyDown(KeyFromName(name)); }
        public static bool GetKeyUp(string name) { return GetKeyUp(KeyFromName(name)); }
        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }
        /// <summary>
        /// The value as last set, with no smoothing, and 0 for an unknown axis, unlike Unity, which
        /// smooths keyboard axes and throws for an axis not in the input settings.
        /// </summary>
        public static float GetAxis(string axisName) { return axes.TryGetValue(axisName, out float v) ? v : 0f; }
        /// <summary>
        /// Only the sign of the value here, so a mouse delta of 3.5 gives 1, unlike Unity, which
        /// gives a mouse or joystick axis its raw amount.
        /// </summary>
        public static float GetAxisRaw(string axisName) { float v = GetAxis(axisName); return v > 0 ? 1f : v < 0 ? -1f : 0f; }
        /// <summary>
        /// Nothing in this stub adds to buttons, so this is always false, unlike Unity, which
        /// throws for a button not in the input settings.
        /// </summary>
        public static bool GetButtonDown(string buttonName) { return buttons.Contains(buttonName) && !buttonsBefore.Contains(buttonName); }

        /// <summary>
        /// Knows fewer names than Unity: for example "f1" or "mouse 0" throw here but are valid key
        /// names in Unity.
        /// </summary>
        static KeyCode KeyFromName(string name) {
            switch (name) {
                case "escape": return KeyCode.Escape;
                case "return": case "enter": return KeyCode.Return;
                case "space": return KeyCode.Space;
                case "up": return KeyCode.UpArrow;
                case "down": return KeyCode.DownArrow;
                case "left": return KeyCode.LeftArrow;
                case "right": return KeyCode.RightArrow;
                case "left shift": return KeyCode.LeftShift;
                case "right shift": return KeyCode.RightShift;
                case "left ctrl": return KeyCode.LeftControl;
                case "right ctrl": return KeyCode.RightControl;
                case "tab": return KeyCode.Tab;
                case "backspace": return KeyCode.Backspace;
                case "delete": return KeyCode.Delete;
            }
            if (name.Length == 1) {
                char c = char.ToLowerInvariant(name[0]);
                if (c >= 'a' && c <= 'z') return KeyCode.A + (c - 'a');
                if (c >= '0' && c <= '9') return KeyCode.Alpha0 + (c - '0');
            }
            if (name.StartsWith("[") && name.Length == 3 && char.IsDigit(name[1])) return KeyCode.Keypad0 + (name[1] - '0');
            throw new System.ArgumentException("Input Key named: " + name + " is unknown");
        }
    }
}
