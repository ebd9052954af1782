// Stand-in for the Unity engine: the rest of the engine components as state: video, navigation (a flat world), XR (no headset),
// asset bundles (engine-native content can't be read: a blank placeholder), webcam (none), handheld, culling groups.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine.Video {
    public enum VideoSource { VideoClip = 0, Url = 1 }
    public enum VideoRenderMode { CameraFarPlane = 0, CameraNearPlane = 1, RenderTexture = 2, MaterialOverride = 3, APIOnly = 4 }
    public enum VideoAudioOutputMode { None = 0, AudioSource = 1, Direct = 2, APIOnly = 3 }
    public enum VideoAspectRatio { NoScaling = 0, FitVertically = 1, FitHorizontally = 2, FitInside = 3, FitOutside = 4, Stretch = 5 }

    public sealed class VideoClip : Object {
        VideoClip() { }
        public double length { get { return 0; } }
        public ulong frameCount { get { return 0; } }
        public uint width { get { return 0; } }
        public uint height { get { return 0; } }
    }

    /// <summary>Holds its settings; no video can be decoded, so preparing fails with an error event and playing ends at once.</summary>
    public sealed class VideoPlayer : Behaviour {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);
        public delegate void FrameReadyEventHandler(VideoPlayer source, long frameIdx);
        public event EventHandler prepareCompleted, started, loopPointReached;
        public event ErrorEventHandler errorReceived;

        public VideoSource source { get; set; }
        public string url { get; set; }
        public VideoClip clip { get; set; }
        public VideoRenderMode renderMode { get; set; } = VideoRenderMode.MaterialOverride;
        public Camera targetCamera { get; set; }
        public RenderTexture targetTexture { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float playbackSpeed { get; set; } = 1f;
        public double time { get; set; }
        public long frame { get; set; } = -1;
        public ulong frameCount { get { return 0; } }
        public double length { get { return 0; } }
        public uint width { get { return 0; } }
        public uint height { get { return 0; } }
        public bool isPlaying { get; private set; }
        public bool isPaused { get; private set; }
        public Texture texture { get { return null; } }

        void Fail() {
            string what = source == VideoSource.Url ? url : clip != null ? clip.name : "(no clip)";
            EngineLoop.Post(() => errorReceived?.Invoke(this, "Video can't be decoded in this stand-in: " + what));
        }
        /// <summary>
        /// Prepare never raises prepareCompleted. It only posts errorReceived to run later, whereas
        /// Unity prepares the clip and then raises prepareCompleted.
        /// </summary>
        public void Prepare() { Fail(); }
        /// <summary>
        /// isPlaying stays false and started is never raised; errorReceived and then
        /// loopPointReached are posted instead. Unity sets isPlaying and raises started once
        /// playback begins.
        /// </summary>
        public void Play() {
            isPlaying = false; isPaused = false;
            Fail();
            EngineLoop.Post(() => loopPointReached?.Invoke(this));
        }
        public void Pause() { isPaused = true; }
        public void Stop() { isPlaying = false; isPaused = false; time = 0; frame = -1; }
    }
}

namespace UnityEngine.AI {
    public enum NavMeshPathStatus { PathComplete = 0, PathPartial = 1, PathInvalid = 2 }
    public enum ObstacleAvoidanceType { NoObstacleAvoidance = 0, LowQualityObstacleAvoidance = 1, MedQualityObstacleAvoidance = 2, GoodQualityObstacleAvoidance = 3, HighQualityObstacleAvoidance = 4 }

    public struct NavMeshHit {
        public Vector3 position { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public int mask { get; set; }
        public bool hit { get; set; }
    }

    public sealed class NavMeshPath {
        internal Vector3[] points = new Vector3[0];
        public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;
        public Vector3[] corners { get { return (Vector3[])points.Clone(); } }
    }

    /// <summary>No navigation mesh is baked here: the world is taken as open and walkable, so a path is the straight line
    /// and a position samples to the ground below it (the first collider within maxDistance) or to itself.</summary>
    public static class NavMesh {
        public const int AllAreas = -1;
        /// <summary>
        /// Returns true, with PathComplete and the two end points as the only corners, for any
        /// input; areaMask is ignored. Unity returns false or a partial path when its mesh does not
        /// connect the points.
        /// </summary>
        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path) {
            path.points = new[] { sourcePosition, targetPosition };
            path.status = NavMeshPathStatus.PathComplete;
            return true;
        }
        /// <summary>
        /// Always returns true with hit.hit set and mask 1, and ignores areaMask. Unity returns
        /// false when no navmesh point lies within maxDistance. With no collider below, the source
        /// itself is returned at distance 0.
        /// </summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask) {
            Vector3 p = sourcePosition;
            if (Physics.Raycast(new Ray(sourcePosition, Vector3.down), out RaycastHit g, maxDistance, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore)) p = g.point;
            hit = new NavMeshHit { position = p, normal = Vector3.up, distance = (p - sourcePosition).magnitude, mask = 1, hit = true };
            return true;
        }
        /// <summary>
        /// Always returns false because nothing blocks the line. Unity returns true when a mesh
        /// edge stops the ray before the target.
        /// </summary>
        public static bool Raycast(Vector3 sourcePosition, Vector3 targetPosition, out NavMeshHit hit, int areaMask) {
            hit = new NavMeshHit { position = targetPosition, normal = Vector3.zero, distance = (targetPosition - sourcePosition).magnitude, mask = 1, hit = false };
            return false;
        }
    }

    /// <summary>Moves its transform along the straight path at its speed each frame.</summary>
    public class NavMeshAgent : Behaviour {
        public float speed { get; set; } = 3.5f;
        public float stoppingDistance { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public bool updatePosition { get; set; } = true;
        public bool updateRotation { get; set; } = true;
        public bool isStopped { get; set; }
        public int areaMask { get; set; } = NavMesh.AllAreas;
        public bool hasPath { get; private set; }
        public Vector3 velocity { get; set; }
        Vector3 dest;
        public Vector3 destination { get { return hasPath ? dest : transform.position; } set { SetDestination(value); } }
        public NavMeshPath path {
            get { var p = new NavMeshPath(); if (hasPath) NavMesh.CalculatePath(transform.position, dest, areaMask, p); return p; }
            set { if (value != null && value.points.Length > 0) SetDestination(value.points[value.points.Length - 1]); }
        }
        public bool SetDestination(Vector3 target) {
            dest = target; hasPath = true; isStopped = false;
            MediaClock.Add(this, (u, dt) => {
                if (destroyed || !hasPath) return false;
                if (!isActiveAndEnabled || isStopped) { velocity = Vector3.zero; return true; }
                Vector3 to = dest - transform.position;
                float step = speed * dt;
                if (to.magnitude <= Mathf.Max(step, stoppingDistance)) {
                    if (updatePosition && to.magnitude > stoppingDistance) transform.position = dest;
                    velocity = Vector3.zero; hasPath = false;
                    return false;
                }
                velocity = to.normalized * speed;
                if (updatePosition) transform.position += to.normalized * step;
                if (updateRotation && new Vector3(to.x, 0f, to.z).sqrMagnitude > 0f) transform.rotation = Quaternion.LookRotation(new Vector3(to.x, 0f, to.z));
                return true;
            });
            return true;
        }
        public bool CalculatePath(Vector3 target, NavMeshPath p) { return NavMesh.CalculatePath(transform.position, target, areaMask, p); }
        /// <summary>
        /// Moves by the full offset with no constraint, whereas Unity keeps the agent on the
        /// navigation mesh.
        /// </summary>
        public void Move(Vector3 offset) { transform.position += offset; }
        [Obsolete] public void Stop() { isStopped = true; }
        [Obsolete] public void Resume() { isStopped = false; }
    }

    public class NavMeshObstacle : Behaviour {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
    }
}

namespace UnityEngine.XR {
    public enum XRNode { LeftEye = 0, RightEye = 1, CenterEye = 2, Head = 3, LeftHand = 4, RightHand = 5, GameController = 6, TrackingReference = 7, HardwareTracker = 8 }
    public enum TrackingSpaceType { Stationary = 0, RoomScale = 1 }
    public enum UserPresenceState { Unsupported = -1, NotPresent = 0, Present = 1, Unknown = 2 }

    /// <summary>No headset is present and XR is off, unless the host connects one (the SteamVR stand-in's active).</summary>
    public static class XRSettings {
        public static bool enabled { get; set; }
    }
    public static class XRDevice {
        public static bool isPresent { get; set; }   // set by the host with the headset
        public static string model { get { return ""; } }
        public static float refreshRate { get { return 0f; } }
    }
    public static class InputTracking {
        /// <summary>
        /// Gives identity for every node, where Unity gives the tracked rotation of that node.
        /// </summary>
        public static Quaternion GetLocalRotation(XRNode node) { return Quaternion.identity; }
    }
}

namespace UnityEngine.VR {
    public enum VRNode { LeftEye = 0, RightEye = 1, CenterEye = 2, Head = 3, LeftHand = 4, RightHand = 5 }
    public static class VRSettings {
        public static bool enabled { get; set; }
    }
    public static class VRDevice {
        public static bool isPresent { get { return false; } }
        public static string model { get { return ""; } }
    }
    public static class InputTracking {
        /// <summary>
        /// Gives identity for every node, where Unity gives the tracked rotation of that node.
        /// </summary>
        public static Quaternion GetLocalRotation(VRNode node) { return Quaternion.identity; }
    }
}

namespace UnityEngine {
    /// <summary>A bundle's content is in the engine's own format, which can't be read here: it holds one blank placeholder
    /// object (an inactive asset GameObject named after the bundle), which is its main asset.</summary>
    public class AssetBundle : Object {
        static readonly List<AssetBundle> loaded = new List<AssetBundle>();
        GameObject placeholder;
        AssetBundle() { }

        internal static AssetBundle Make(string name) {
            var b = new AssetBundle { name = name ?? "" };
            loaded.Add(b);
            return b;
        }
        GameObject Placeholder {
            get {
                if (placeholder == null) {
                    placeholder = new GameObject(string.IsNullOrEmpty(name) ? "AssetBundle placeholder" : name);
                    placeholder.isAsset = true;
                    placeholder.dontDestroyOnLoad = true;
                }
                return placeholder;
            }
        }
        public Object mainAsset { get { return Placeholder; } }
        /// <summary>
        /// True for any name, where Unity returns true only when the bundle holds that asset.
        /// </summary>
        public bool Contains(string name) { return true; }

        public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }
        public T LoadAsset<T>(string name) where T : Object { return LoadAsset(name, typeof(T)) as T; }
        /// <summary>A blank object of the asked type: the placeholder GameObject, or a new blank asset (material, texture, ...).</summary>
        public Object LoadAsset(string name, Type type) {
            // Any name gives an object here, even one the bundle does not hold; Unity returns null
            // for a name it cannot find.
            if (type == typeof(GameObject) || type == typeof(Object)) return Placeholder;
            if (type.IsAbstract || typeof(Component).IsAssignableFrom(type)) return null;
            try {
                var o = (Object)Activator.CreateInstance(type, true);
                o.name = Path.GetFileNameWithoutExtension(name ?? "");
                return o;
            }
            catch (MissingMethodException) { return null; }
        }
        public Object[] LoadAllAssets() { return new[] { mainAsset }; }
        public T[] LoadAllAssets<T>() where T : Object { return LoadAllAssets(typeof(T)).Cast<T>().ToArray(); }
        public Object[] LoadAllAssets(Type type) { return type.IsAssignableFrom(typeof(GameObject)) ? new[] { mainAsset } : new Object[0]; }

        public void Unload(bool unloadAllLoadedObjects) {
            loaded.Remove(this);
            // Only the placeholder is destroyed. Blank objects made by LoadAsset for other types
            // stay alive, whereas Unity's Unload(true) destroys every object loaded from the
            // bundle.
            if (unloadAllLoadedObjects && placeholder != null) placeholder.DestroyNow();
        }

        public static AssetBundle LoadFromFile(string path) { return File.Exists(path) ? Make(Path.GetFileNameWithoutExtension(path)) : null; }
        /// <summary>
        /// crc and offset are ignored and the file is never read. Unity checks the CRC and reads
        /// the bundle starting at the offset.
        /// </summary>
        public static AssetBundle LoadFromFile(string path, uint crc) { return LoadFromFile(path); }
        public static AssetBundle LoadFromFile(string path, uint crc, ulong offset) { return LoadFromFile(path); }
        public static AssetBundle LoadFromMemory(byte[] binary) { return binary != null && binary.Length > 0 ? Make("AssetBundle") : null; }
        /// <summary>
        /// crc is ignored here, where Unity checks the data against it.
        /// </summary>
        public static AssetBundle LoadFromMemory(byte[] binary, uint crc) { return LoadFromMemory(binary); }
        public static AssetBundle LoadFromStream(Stream stream) { return stream != null ? Make("AssetBundle") : null; }
        [Obsolete] public static AssetBundle CreateFromMemoryImmediate(byte[] binary) { return LoadFromMemory(binary); }
        [Obsolete] public static AssetBundle CreateFromFile(string path) { return LoadFromFile(path); }
    }

    /// <summary>Already done when made: the bundle is ready at once (yielding it waits one frame).</summary>
    public class AssetBundleCreateRequest : AsyncOperation {
        internal AssetBundleCreateRequest(AssetBundle b) { assetBundle = b; Complete(); }
        public AssetBundle assetBundle { get; }
    }
    public class AssetBundleRequest : AsyncOperation {
        internal AssetBundleRequest(Object asset, Object[] all) { this.asset = asset; allAssets = all; Complete(); }
        public Object asset { get; }
        public Object[] allAssets { get; }
    }

    /// <summary>No webcam is present.</summary>
    public class WebCamDevice {
        public string name { get { return ""; } }
    }
    public class WebCamTexture : Texture {
        public WebCamTexture() { }
        public WebCamTexture(string deviceName) { this.deviceName = deviceName; }
        public WebCamTexture(int requestedWidth, int requestedHeight) { this.requestedWidth = requestedWidth; this.requestedHeight = requestedHeight; }
        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight) : this(requestedWidth, requestedHeight) { this.deviceName = deviceName; }
        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight, int requestedFPS) : this(deviceName, requestedWidth, requestedHeight) { this.requestedFPS = requestedFPS; }
        public static WebCamDevice[] devices { get { return new WebCamDevice[0]; } }
        public string deviceName { get; set; } = "";
        public int requestedWidth { get; set; }
        public int requestedHeight { get; set; }
        public float requestedFPS { get; set; }
        public bool isPlaying { get { return false; } }
        public void Play() { Debug.LogWarning("WebCamTexture: no camera device is present"); }
        public void Pause() { }
        public void Stop() { }
        public Color[] GetPixels() { return new Color[0]; }
    }

    /// <summary>Legacy movie texture: no video can be decoded, so it is ready at once, has no length and never plays;
    /// its audio is a silent clip.</summary>
    public sealed class MovieTexture : Texture {
        internal MovieTexture() { audioClip = AudioClip.FromFileData("", null); }
        /// <summary>Stand-in only: the texture that a download of a movie file gives.</summary>
        internal static MovieTexture FromFileData(string name, byte[] data) { var m = new MovieTexture { name = name ?? "" }; m.audioClip.name = m.name; return m; }
        public AudioClip audioClip { get; private set; }
        public bool isReadyToPlay { get { return true; } }
        public bool isPlaying { get { return false; } }
        public bool loop { get; set; }
        public float duration { get { return 0f; } }
        public void Play() { }
        public void Pause() { }
        public void Stop() { }
    }

    public static class Handheld {
        /// <summary>
        /// Does nothing, where Unity vibrates a handheld device.
        /// </summary>
        public static void Vibrate() { }
    }

    public struct BoundingSphere {
        public Vector3 position;
        public float radius;
        public BoundingSphere(Vector3 pos, float rad) { position = pos; radius = rad; }
        public BoundingSphere(Vector4 packedSphere) { position = new Vector3(packedSphere.x, packedSphere.y, packedSphere.z); radius = packedSphere.w; }
    }
    public struct CullingGroupEvent {
        internal int idx; internal bool wasVis, isVis; internal int prevBand, band;
        public int index { get { return idx; } }
        public bool isVisible { get { return isVis; } }
        public int currentDistance { get { return band; } }
    }

    /// <summary>Spheres tested each frame against the target camera's view (its frustum, from the projection) and distance bands.</summary>
    public class CullingGroup : IDisposable {
        public delegate void StateChanged(CullingGroupEvent sphere);
        public StateChanged onStateChanged { get; set; }
        public bool enabled { get; set; } = true;
        public Camera targetCamera { get; set; }
        BoundingSphere[] spheres = new BoundingSphere[0];
        int count;
        float[] bands = new float[0];
        Vector3 refPoint; Transform refTransform;
        bool[] visible = new bool[0]; int[] band = new int[0];
        bool disposed;

        public CullingGroup() { MediaClock.Add(this, (u, s) => { if (!disposed && enabled) Update(); return !disposed; }); }
        public void Dispose() { disposed = true; }
        public bool IsVisible(int index) { return index < visible.Length && visible[index]; }
        void Resize() { Array.Resize(ref visible, spheres.Length); Array.Resize(ref band, spheres.Length); }

        void Update() {
            Camera cam = targetCamera;
            if (cam == null) return;
            Resize();
            Vector3 r = refTransform != null ? refTransform.position : refPoint;
            for (int i = 0; i < count; i++) {
                BoundingSphere s = spheres[i];
                bool vis = InView(cam, s);
                float d = (s.position - r).magnitude - s.radius;
                int b = 0;
                while (b < bands.Length && d > bands[b]) b++;
                if (vis != visible[i] || b != band[i]) {
                    var e = new CullingGroupEvent { idx = i, wasVis = visible[i], isVis = vis, prevBand = band[i], band = b };
                    visible[i] = vis; band[i] = b;
                    onStateChanged?.Invoke(e);
                }
            }
        }
        static bool InView(Camera cam, BoundingSphere s) {
            Vector3 v = cam.worldToCameraMatrix.MultiplyPoint3x4(s.position);
            float depth = -v.z;
            if (depth + s.radius < cam.nearClipPlane || depth - s.radius > cam.farClipPlane) return false;
            Vector3 vp = cam.WorldToViewportPoint(s.position);
            if (depth <= 0f) return v.magnitude <= s.radius;
            // grow the viewport by the sphere's size seen at its depth
            Vector3 edge = cam.WorldToViewportPoint(s.position + cam.transform.right * s.radius);
            float m = Mathf.Abs(edge.x - vp.x) + Mathf.Abs(edge.y - vp.y) + 1e-4f;
            Vector3 up = cam.WorldToViewportPoint(s.position + cam.transform.up * s.radius);
            float mv = Mathf.Abs(up.y - vp.y) + Mathf.Abs(up.x - vp.x) + 1e-4f;
            return vp.x >= -m && vp.x <= 1f + m && vp.y >= -mv && vp.y <= 1f + mv;
        }
    }
}
