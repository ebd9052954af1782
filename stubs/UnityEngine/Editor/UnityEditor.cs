// Stand-in for the Unity engine: UnityEditor (no editor here; src's editor code is under #if UNITY_EDITOR, so only the bare core exists, as no-ops).
using System;

namespace UnityEditor {
    public class Editor : UnityEngine.Object {
        public UnityEngine.Object target { get; set; }
        public UnityEngine.Object[] targets { get { return new[] { target }; } }
        public virtual void OnInspectorGUI() { }
        public bool DrawDefaultInspector() { return false; }
        public void Repaint() { }
    }

    public class EditorWindow : UnityEngine.Object {
        public static T GetWindow<T>() where T : EditorWindow, new() { return new T(); }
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
        public static bool DisplayDialog(string title, string message, string ok) { return false; }
        public static bool DisplayDialog(string title, string message, string ok, string cancel) { return false; }
        public static void SetDirty(UnityEngine.Object target) { }
        public static void DisplayProgressBar(string title, string info, float progress) { }
        public static void ClearProgressBar() { }
        public static string SaveFilePanel(string title, string directory, string defaultName, string extension) { return ""; }
        public static string OpenFilePanel(string title, string directory, string extension) { return ""; }
    }

    public static class AssetDatabase {
        public static T LoadAssetAtPath<T>(string assetPath) where T : UnityEngine.Object { return null; }
        public static UnityEngine.Object LoadAssetAtPath(string assetPath, Type type) { return null; }
        public static void CreateAsset(UnityEngine.Object asset, string path) { }
        public static string GetAssetPath(UnityEngine.Object assetObject) { return ""; }
        public static void SaveAssets() { }
        public static void Refresh() { }
    }

    public static class EditorApplication {
        public static bool isPlaying { get { return true; } set { } }
        public static bool isPaused { get; set; }
    }
}
