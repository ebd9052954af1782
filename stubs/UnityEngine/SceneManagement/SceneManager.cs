// Stand-in for the Unity engine: scenes. LoadScene runs the builder that the host registered for that name (EngineLoop.RegisterScene).
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement {
    /// <summary>
    /// Forwards each load to EngineLoop.RequestScene and drops the mode, so Additive acts as Single
    /// and sceneLoaded always reports Single, unlike Unity's additive loading.
    /// </summary>
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene {
        internal string sceneName;
        public string name { get { return sceneName; } }
        public int buildIndex { get { return EngineLoop.SceneIndex(sceneName); } }
        public string path { get { return "Assets/Scenes/" + sceneName + ".unity"; } }
        public GameObject[] GetRootGameObjects() { return GameObject.all.Where(g => !g.destroyed && g.transform.parent == null && !g.dontDestroyOnLoad).ToArray(); }
    }

    public static class SceneManager {
        static Scene active;
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        internal static void SetActive(string name) { active = new Scene { sceneName = name }; }
        internal static void RaiseLoaded() { sceneLoaded?.Invoke(active, LoadSceneMode.Single); }

        public static Scene GetActiveScene() { return active; }
        public static void LoadScene(string sceneName) { EngineLoop.RequestScene(sceneName); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { EngineLoop.RequestScene(sceneName); }
        public static void LoadScene(int sceneBuildIndex) { EngineLoop.RequestScene(EngineLoop.SceneName(sceneBuildIndex)); }
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { LoadScene(sceneBuildIndex); }
    }
}
