// Stand-in for the Unity engine: the frame loop that the start and the tests drive (no rendering).
// Order per frame: Start of new scripts, FixedUpdate, Update, Invokes, coroutines, LateUpdate, OnGUI,
// end-of-frame coroutines, then delayed Destroy and a requested scene load. An exception in a script is logged and the loop goes on.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace UnityEngine {
    public static class EngineLoop {
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly List<KeyValuePair<float, Object>> timedDestroy = new List<KeyValuePair<float, Object>>();
        static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly List<string> sceneOrder = new List<string>();
        static string pendingScene;
        static readonly object mainQueueLock = new object();
        static readonly Queue<Action> mainQueue = new Queue<Action>();

        /// <summary>Seconds per frame when the loop does not follow the clock.</summary>
        public static float FrameTime = 1f / 60f;
        /// <summary>When true, frames are paced to Application.targetFrameRate and Time follows the clock.</summary>
        public static bool RealTime;
        public static bool QuitRequested { get; internal set; }
        public static bool InFrame { get; private set; }
        /// <summary>Called once per frame before the OnGUI pass (the IMGUI stand-in sets up its event there).</summary>
        internal static event Action BeforeGUI;
        internal static event Action EndOfFrame;

        class InvokeEntry { public MonoBehaviour Target; public string Method; public float Due; public float Repeat; }

        internal static void Register(MonoBehaviour m) { if (!behaviours.Contains(m)) behaviours.Add(m); }
        internal static void Unregister(MonoBehaviour m) { behaviours.Remove(m); }

        /// <summary>Registers the builder of a scene, so that SceneManager.LoadScene(name) builds it in code.</summary>
        public static void RegisterScene(string name, Action build) {
            if (!scenes.ContainsKey(name)) sceneOrder.Add(name);
            scenes[name] = build;
        }
        internal static int SceneIndex(string name) { return sceneOrder.IndexOf(name); }
        internal static string SceneName(int index) { return index >= 0 && index < sceneOrder.Count ? sceneOrder[index] : null; }

        /// <summary>Unloads the scene (all roots not kept by DontDestroyOnLoad) and builds the named one.</summary>
        public static void LoadSceneNow(string name) {
            if (!scenes.TryGetValue(name, out Action build)) {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been registered.");
                return;
            }
            foreach (GameObject g in GameObject.all.ToArray())
                if (!g.destroyed && g.transform.parent == null && !g.dontDestroyOnLoad) g.DestroyNow();
            SceneManagement.SceneManager.SetActive(name);
            build();
            SceneManagement.SceneManager.RaiseLoaded();
        }
        internal static void RequestScene(string name) { if (InFrame) pendingScene = name; else LoadSceneNow(name); }

        /// <summary>Runs an action on the loop's thread at the start of the next frame (web requests complete this way).</summary>
        public static void Post(Action action) { lock (mainQueueLock) mainQueue.Enqueue(action); }

        internal static void ScheduleDestroy(Object o) { if (InFrame) { if (!destroyQueue.Contains(o)) destroyQueue.Add(o); } else o.DestroyNow(); }
        internal static void ScheduleDestroyAt(Object o, float time) { timedDestroy.Add(new KeyValuePair<float, Object>(time, o)); }

        internal static void AddInvoke(MonoBehaviour m, string method, float delay, float repeat) {
            invokes.Add(new InvokeEntry { Target = m, Method = method, Due = Time.time + delay, Repeat = repeat });
        }
        internal static void CancelInvoke(MonoBehaviour m, string method) { invokes.RemoveAll(i => i.Target == (object)m && (method == null || i.Method == method)); }
        internal static bool IsInvoking(MonoBehaviour m, string method) { return invokes.Any(i => i.Target == (object)m && (method == null || i.Method == method)); }

        /// <summary>Runs one frame.</summary>
        public static void Step() {
            InFrame = true;
            try {
                float dt = RealTime ? Pace() : FrameTime;
                Time.Advance(dt);
                Action[] posted;
                lock (mainQueueLock) { posted = mainQueue.ToArray(); mainQueue.Clear(); }
                foreach (Action a in posted) Safe(a);

                MonoBehaviour[] live = Live();
                foreach (MonoBehaviour m in live)
                    if (!m.started && Runs(m)) { m.started = true; m.Call("Start"); }
                live = Live().Where(m => m.started).ToArray();
                foreach (MonoBehaviour m in live) if (Runs(m)) m.Call("FixedUpdate");
                foreach (MonoBehaviour m in live) if (Runs(m)) m.Call("Update");
                RunInvokes();
                foreach (MonoBehaviour m in Live()) foreach (Coroutine c in m.coroutines.ToArray()) c.Resume(false);
                foreach (MonoBehaviour m in live) if (Runs(m)) m.Call("LateUpdate");
                BeforeGUI?.Invoke();
                foreach (MonoBehaviour m in live) if (Runs(m) && m.HasMessage("OnGUI")) m.Call("OnGUI");
                foreach (MonoBehaviour m in Live()) foreach (Coroutine c in m.coroutines.ToArray()) c.Resume(true);
                EndOfFrame?.Invoke();

                foreach (var pair in timedDestroy.ToArray())
                    if (pair.Key <= Time.time) { timedDestroy.Remove(pair); if (!destroyQueue.Contains(pair.Value)) destroyQueue.Add(pair.Value); }
                foreach (Object o in destroyQueue.ToArray()) o.DestroyNow();
                destroyQueue.Clear();
                Input.EndFrame();
            }
            finally { InFrame = false; }
            if (pendingScene != null) { string s = pendingScene; pendingScene = null; LoadSceneNow(s); }
        }

        static MonoBehaviour[] Live() { return behaviours.Where(m => !m.destroyed).ToArray(); }
        static bool Runs(MonoBehaviour m) { return !m.destroyed && m.enabled && m.gameObject != null && m.gameObject.activeInHierarchy; }

        static void RunInvokes() {
            foreach (InvokeEntry i in invokes.ToArray()) {
                if (i.Due > Time.time || !invokes.Contains(i)) continue;
                if (i.Repeat > 0f) i.Due += i.Repeat; else invokes.Remove(i);
                if (i.Target.destroyed) { invokes.Remove(i); continue; }
                if (!Runs(i.Target) && !i.Target.gameObject.activeInHierarchy) continue;
                i.Target.Call(i.Method);
            }
        }

        static void Safe(Action a) { try { a(); } catch (Exception e) { Debug.LogException(e); } }

        static DateTime lastFrame = DateTime.MinValue;
        static float Pace() {
            float target = Application.targetFrameRate > 0 ? 1f / Application.targetFrameRate : 1f / 60f;
            DateTime now = DateTime.UtcNow;
            if (lastFrame != DateTime.MinValue) {
                double wait = target - (now - lastFrame).TotalSeconds;
                if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
                now = DateTime.UtcNow;
            }
            float dt = lastFrame == DateTime.MinValue ? target : (float)(now - lastFrame).TotalSeconds;
            lastFrame = now;
            return dt;
        }

        /// <summary>Runs the given number of frames, or fewer if Application.Quit is called.</summary>
        public static void RunFrames(int frames) { for (int i = 0; i < frames && !QuitRequested; i++) Step(); }

        /// <summary>Runs frames until the condition holds (true) or maxFrames pass (false).</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames = 100000) {
            for (int i = 0; i < maxFrames && !QuitRequested; i++) {
                if (condition()) return true;
                Step();
            }
            return condition();
        }

        /// <summary>Runs until Application.Quit.</summary>
        public static void Run() { while (!QuitRequested) Step(); Quit(); }

        internal static void Quit() {
            foreach (MonoBehaviour m in Live()) m.Call("OnApplicationQuit");
            QuitRequested = true;
        }

        /// <summary>Destroys every object and resets time, input and state, for a fresh run (tests).</summary>
        public static void Reset() {
            foreach (GameObject g in GameObject.all.ToArray()) if (!g.destroyed && g.transform.parent == null) g.DestroyNow();
            behaviours.Clear(); destroyQueue.Clear(); timedDestroy.Clear(); invokes.Clear();
            lock (mainQueueLock) mainQueue.Clear();
            pendingScene = null;
            QuitRequested = false;
            Time.ResetClock();
            Input.ResetAll();
            Application.platform = RuntimePlatform.LinuxPlayer;
        }
    }
}
