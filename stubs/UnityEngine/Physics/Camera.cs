// Stand-in for the Unity engine: Camera (settings, projection and view matrices, screen/viewport/world conversions; rendering does nothing).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum RenderingPath { UsePlayerSettings = -1, VertexLit = 0, Forward = 1, DeferredLighting = 2, DeferredShading = 3 }
    [Flags] public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }
    public enum CameraType { Game = 1, SceneView = 2, Preview = 4, VR = 8, Reflection = 16 }
    public enum StereoTargetEyeMask { None = 0, Left = 1, Right = 2, Both = 3 }
    public enum TransparencySortMode { Default = 0, Perspective = 1, Orthographic = 2, CustomAxis = 3 }

    public partial class Camera : Behaviour {
        public enum MonoOrStereoscopicEye { Left = 0, Right = 1, Mono = 2 }
        public enum StereoscopicEye { Left = 0, Right = 1 }
        public enum GateFitMode { None = 0, Vertical = 1, Horizontal = 2, Fill = 3, Overscan = 4 }
        public delegate void CameraCallback(Camera cam);
        public static CameraCallback onPreCull, onPreRender, onPostRender;

        // ---- finding cameras ----
        static readonly List<Camera> registry = new List<Camera>();
        internal override void Attach(GameObject g) { base.Attach(g); lock (registry) registry.Add(this); }
        internal override void DestroyNow() { lock (registry) registry.Remove(this); base.DestroyNow(); }
        static IEnumerable<Camera> Enabled() {
            Camera[] all;
            lock (registry) all = registry.ToArray();
            return all.Where(c => !c.destroyed && c.enabled && c.gameObject != null && c.gameObject.activeInHierarchy);
        }
        /// <summary>The first enabled camera, on an active object, tagged "MainCamera".</summary>
        public static Camera main { get { return Enabled().FirstOrDefault(c => c.gameObject.CompareTag("MainCamera")); } }
        /// <summary>Set only while a camera renders; nothing renders here.</summary>
        public static Camera current { get; internal set; }
        public static Camera[] allCameras { get { return Enabled().OrderBy(c => c.depth).ToArray(); } }
        public static int GetAllCameras(Camera[] cameras) {
            Camera[] all = allCameras;
            int n = Math.Min(all.Length, cameras.Length);
            Array.Copy(all, cameras, n);
            return n;
        }

        // ---- settings ----
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        public RenderTexture targetTexture { get; set; }
        public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;
        public bool allowHDR { get; set; } = true;
        public bool allowMSAA { get; set; } = true;
        public float stereoConvergence { get; set; } = 10f;
        public CameraType cameraType { get; set; } = CameraType.Game;
        public bool usePhysicalProperties { get; set; }
        public Vector2 lensShift { get; set; }
        /// <summary>The camera's speed, measured from its movement since the end of the last frame (from the first read on).</summary>
        public Vector3 velocity {
            get {
                if (!tracking) {
                    tracking = true;
                    MediaClock.Add(this, (u, s) => { if (destroyed) return false; lastPosition = transform.position; lastFrame = Time.frameCount; return true; });
                }
                return Time.deltaTime > 0f && lastFrame == Time.frameCount - 1 ? (transform.position - lastPosition) / Time.deltaTime : Vector3.zero;
            }
        }
        [NonSerializedClone] Vector3 lastPosition;
        [NonSerializedClone] int lastFrame = -10;
        [NonSerializedClone] bool tracking;

        // ---- viewport ----
        Rect normRect = new Rect(0f, 0f, 1f, 1f);
        public Rect rect {
            get { return normRect; }
            set {
                float x0 = Mathf.Clamp01(value.x), y0 = Mathf.Clamp01(value.y), x1 = Mathf.Clamp01(value.x + value.width), y1 = Mathf.Clamp01(value.y + value.height);
                normRect = new Rect(x0, y0, Mathf.Max(0f, x1 - x0), Mathf.Max(0f, y1 - y0));
            }
        }
        int TargetWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        int TargetHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
        public Rect pixelRect {
            get { float w = TargetWidth, h = TargetHeight; return new Rect(normRect.x * w, normRect.y * h, normRect.width * w, normRect.height * h); }
            set { float w = TargetWidth, h = TargetHeight; rect = new Rect(value.x / w, value.y / h, value.width / w, value.height / h); }
        }
        public int pixelWidth { get { return Math.Max(1, (int)Math.Round(pixelRect.width)); } }
        public int pixelHeight { get { return Math.Max(1, (int)Math.Round(pixelRect.height)); } }
        float? customAspect;
        public float aspect { get { return customAspect ?? (float)pixelWidth / pixelHeight; } set { customAspect = value; } }
        public void ResetAspect() { customAspect = null; }

        // ---- matrices ----
        Matrix4x4? customProjection, customView;
        /// <summary>OpenGL-style projection (camera space looks down -Z, clip z in -1..1), from the settings unless one was set.</summary>
        public Matrix4x4 projectionMatrix {
            get {
                if (customProjection.HasValue) return customProjection.Value;
                float n = nearClipPlane, f = farClipPlane, a = aspect;
                Matrix4x4 m = Matrix4x4.zero;
                if (orthographic) {
                    float s = orthographicSize;
                    m[0, 0] = 1f / (s * a); m[1, 1] = 1f / s;
                    m[2, 2] = -2f / (f - n); m[2, 3] = -(f + n) / (f - n); m[3, 3] = 1f;
                }
                else {
                    float c = 1f / Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
                    m[0, 0] = c / a; m[1, 1] = c;
                    if (usePhysicalProperties) { m[0, 2] = lensShift.x * 2f; m[1, 2] = lensShift.y * 2f; }
                    m[2, 2] = -(f + n) / (f - n); m[2, 3] = -2f * f * n / (f - n); m[3, 2] = -1f;
                }
                return m;
            }
            set { customProjection = value; }
        }
        public void ResetProjectionMatrix() { customProjection = null; }
        /// <summary>World to camera space: the transform without its scale, with Z flipped (camera space is right-handed).</summary>
        public Matrix4x4 worldToCameraMatrix {
            get {
                if (customView.HasValue) return customView.Value;
                Matrix4x4 m = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
                for (int c = 0; c < 4; c++) m[2, c] = -m[2, c];
                return m;
            }
            set { customView = value; }
        }
        public Matrix4x4 cameraToWorldMatrix { get { return worldToCameraMatrix.inverse; } }

        // ---- conversions (screen: pixels from the bottom left; viewport: 0..1; z: distance along the view in world units) ----
        static Vector4 Mul(Matrix4x4 m, Vector4 v) {
            return new Vector4(
                m[0, 0] * v.x + m[0, 1] * v.y + m[0, 2] * v.z + m[0, 3] * v.w,
                m[1, 0] * v.x + m[1, 1] * v.y + m[1, 2] * v.z + m[1, 3] * v.w,
                m[2, 0] * v.x + m[2, 1] * v.y + m[2, 2] * v.z + m[2, 3] * v.w,
                m[3, 0] * v.x + m[3, 1] * v.y + m[3, 2] * v.z + m[3, 3] * v.w);
        }
        public Vector3 WorldToViewportPoint(Vector3 position) {
            Vector3 v = worldToCameraMatrix.MultiplyPoint3x4(position);
            Vector4 c = Mul(projectionMatrix, new Vector4(v.x, v.y, v.z, 1f));
            float w = c.w;
            return new Vector3((c.x / w + 1f) * 0.5f, (c.y / w + 1f) * 0.5f, -v.z);
        }
        /// <summary>
        /// The eye is ignored, so every eye gives the mono result, unlike Unity, which uses that
        /// eye's own view and projection when the camera renders in stereo.
        /// </summary>
        public Vector3 WorldToViewportPoint(Vector3 position, MonoOrStereoscopicEye eye) { return WorldToViewportPoint(position); }
        public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }
        public Vector3 WorldToScreenPoint(Vector3 position, MonoOrStereoscopicEye eye) { return WorldToScreenPoint(position); }
        public Vector3 ViewportToScreenPoint(Vector3 p) { Rect r = pixelRect; return new Vector3(r.x + p.x * r.width, r.y + p.y * r.height, p.z); }
        public Vector3 ScreenToViewportPoint(Vector3 p) { Rect r = pixelRect; return new Vector3((p.x - r.x) / r.width, (p.y - r.y) / r.height, p.z); }

        /// <summary>The camera-space points of a viewport position on the near and far planes.</summary>
        void Unproject(Vector3 viewport, out Vector3 near, out Vector3 far) {
            Matrix4x4 inv = projectionMatrix.inverse;
            float x = viewport.x * 2f - 1f, y = viewport.y * 2f - 1f;
            Vector4 a = Mul(inv, new Vector4(x, y, -1f, 1f)), b = Mul(inv, new Vector4(x, y, 1f, 1f));
            near = new Vector3(a.x, a.y, a.z) / a.w;
            far = new Vector3(b.x, b.y, b.z) / b.w;
        }
        /// <summary>A ray from the near plane through the viewport point, in world space.</summary>
        public Ray ViewportPointToRay(Vector3 position) {
            Unproject(position, out Vector3 n, out Vector3 f);
            Matrix4x4 c2w = cameraToWorldMatrix;
            Vector3 a = c2w.MultiplyPoint3x4(n), b = c2w.MultiplyPoint3x4(f);
            return new Ray(a, (b - a).normalized);
        }
        public Ray ViewportPointToRay(Vector3 position, MonoOrStereoscopicEye eye) { return ViewportPointToRay(position); }
        public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }
        public Ray ScreenPointToRay(Vector3 position, MonoOrStereoscopicEye eye) { return ScreenPointToRay(position); }
        public Ray ScreenPointToRay(Vector2 position) { return ScreenPointToRay(new Vector3(position.x, position.y, 0f)); }

        /// <summary>The four corners of the view at distance z, in camera space (as Unity: bottom-left, top-left, top-right, bottom-right, z negated).</summary>
        public void CalculateFrustumCorners(Rect viewport, float z, MonoOrStereoscopicEye eye, Vector3[] outCorners) {
            // The eye argument is ignored here, so stereo eyes get the mono corners, unlike Unity,
            // which uses each eye's own projection.
            Vector2[] uv = { new Vector2(viewport.xMin, viewport.yMin), new Vector2(viewport.xMin, viewport.yMax), new Vector2(viewport.xMax, viewport.yMax), new Vector2(viewport.xMax, viewport.yMin) };
            for (int i = 0; i < 4 && i < outCorners.Length; i++) {
                Unproject(new Vector3(uv[i].x, uv[i].y, 0f), out Vector3 n, out Vector3 f);
                float t = (-z - n.z) / (f.z - n.z);
                Vector3 p = n + (f - n) * t;
                outCorners[i] = new Vector3(p.x, p.y, -p.z);
            }
        }

        // ---- rendering (nothing is drawn) ----
        public void Render() { }
        /// <summary>
        /// Both arguments are ignored, unlike Unity, where the camera then renders its objects with
        /// the replacement shader chosen by the tag.
        /// </summary>
        public void SetReplacementShader(Shader shader, string replacementTag) { }
    }
}
