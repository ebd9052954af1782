// Stand-in for the Unity engine: UnityEditor (no editor here; src's editor code is under #if UNITY_EDITOR, so only the bare core exists, as no-ops).
using System;

namespace UnityEditor {
    public class Editor : UnityEngine.Object {
        public UnityEngine.Object target { get; set; }
        public void Repaint() { }
    }

    public class EditorWindow : UnityEngine.Object {
        public void Show() { }
        public void Close() { }
        public void Repaint() { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class CustomEditor : Attribute {
        public CustomEditor(Type inspectedType) { }
        public CustomEditor(Type inspectedType, bool editorForChildClasses) { }
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class MenuItem : Attribute {
        public MenuItem(string itemName) { }
        public MenuItem(string itemName, bool isValidateFunction) { }
        public MenuItem(string itemName, bool isValidateFunction, int priority) { }
    }

    [AttributeUsage(AttributeTargets.Class)] public sealed class InitializeOnLoadAttribute : Attribute { }

    public static class EditorUtility {
        public static void SetDirty(UnityEngine.Object target) { }
    }

    public static class AssetDatabase {
        public static void Refresh() { }
    }

    public static class EditorApplication {
        /// <summary>
        /// Always true here and setting it does nothing, unlike Unity, where setting it enters or
        /// leaves play mode.
        /// </summary>
        public static bool isPlaying { get { return true; } set { } }
        public static bool isPaused { get; set; }
    }
}
