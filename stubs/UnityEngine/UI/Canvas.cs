// Stand-in for the Unity engine: Canvas, CanvasGroup, CanvasRenderer, CanvasScaler, GraphicRaycaster and RectTransformUtility.
// A root screen-space canvas is laid out as Unity does: its RectTransform covers the screen (size = screen / scaleFactor,
// centre at (width/2, height/2)), so the world position of a UI element is its screen position in pixels.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine {
    /// <summary>
    /// Imitates Unity's canvas types without drawing anything. Every attached Canvas joins a static
    /// list, which the engine loop refreshes before each GUI pass and which raycasts refresh on
    /// demand. A root canvas takes its scale from an enabled CanvasScaler when not in world space,
    /// and nested canvases take their root's. GraphicRaycaster tests each raycast-target Graphic
    /// under its canvas against the pointer through RectTransformUtility, and CanvasGroup.Allows
    /// walks up the parent groups.
    /// </summary>
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }
    [Flags] public enum AdditionalCanvasShaderChannels { None = 0, TexCoord1 = 1, TexCoord2 = 2, TexCoord3 = 4, Normal = 8, Tangent = 16 }

    public interface ICanvasRaycastFilter { bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera); }

    [RequireComponent(typeof(RectTransform)), DisallowMultipleComponent]
    public sealed class Canvas : Behaviour {
        static readonly List<Canvas> canvases = new List<Canvas>();
        static Canvas() { EngineLoop.BeforeGUI += RefreshRoots; }
        public delegate void WillRenderCanvases();

        RenderMode mode = RenderMode.ScreenSpaceOverlay;
        float scale = 1f;
        public RenderMode renderMode { get { return mode; } set { mode = value; UpdateRoot(); } }
        public Camera worldCamera { get; set; }
        public float planeDistance { get; set; } = 100f;
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public bool overrideSorting { get; set; }
        public int renderOrder { get { return canvases.IndexOf(rootCanvas); } }
        public bool isRootCanvas { get { Transform p = transform.parent; return p == null || p.GetComponentInParent<Canvas>() == null; } }
        public Canvas rootCanvas {
            get {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent) { Canvas c = t.GetComponent<Canvas>(); if (c != null && c.enabled) root = c; }
                return root;
            }
        }
        /// <summary>The root canvas's scale (from its CanvasScaler when there is one); a nested canvas has its root's.</summary>
        public float scaleFactor {
            get {
                if (!isRootCanvas) return rootCanvas.scaleFactor;
                CanvasScaler s = GetComponent<CanvasScaler>();
                return s != null && s.enabled && mode != RenderMode.WorldSpace ? s.ComputeScale() : scale;
            }
            set { scale = value; UpdateRoot(); }
        }
        public Rect pixelRect { get { return new Rect(0, 0, Screen.width, Screen.height); } }

        internal override void Attach(GameObject g) {
            base.Attach(g);
            canvases.Add(this);
            UpdateRoot();
        }
        internal override void DestroyNow() { canvases.Remove(this); base.DestroyNow(); }

        /// <summary>Lays out a root screen-space canvas over the screen.</summary>
        internal void UpdateRoot() {
            if (mode == RenderMode.WorldSpace || gameObject == null || !isRootCanvas || !(transform is RectTransform rt)) return;
            float s = scaleFactor;
            if (s <= 0f) s = 1f;
            rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(Screen.width / s, Screen.height / s);
            rt.localScale = new Vector3(s, s, s);
            rt.rotation = Quaternion.identity;
            rt.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
        }
        internal static void RefreshRoots() {
            canvases.RemoveAll(c => c == null);
            foreach (Canvas c in canvases.ToArray()) if (c.enabled && c.gameObject.activeInHierarchy) c.UpdateRoot();
        }
        internal static IEnumerable<Canvas> All { get { return canvases.Where(c => c != null); } }
    }

    [DisallowMultipleComponent]
    public sealed class CanvasGroup : Behaviour, ICanvasRaycastFilter {
        float alphaValue = 1f;
        public float alpha { get { return alphaValue; } set { alphaValue = Mathf.Clamp01(value); } }
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) { return blocksRaycasts; }

        /// <summary>Whether the groups above a component (up to one that ignores its parents) let it be interacted with / hit.</summary>
        internal static bool Allows(Transform t, bool raycast) {
            for (; t != null; t = t.parent) {
                foreach (CanvasGroup g in t.GetComponents<CanvasGroup>()) {
                    if (!g.enabled) continue;
                    if (raycast ? !g.blocksRaycasts : !g.interactable) return false;
                    if (g.ignoreParentGroups) return true;
                }
            }
            return true;
        }
    }

    [DisallowMultipleComponent]
    public sealed class CanvasRenderer : Component {
        float alphaValue = 1f;
        Color colorValue = Color.white;
        public bool cull { get; set; }
        public void SetAlpha(float alpha) { alphaValue = alpha; }
        public float GetAlpha() { return alphaValue; }
        public void SetColor(Color color) { colorValue = color; }
        public Color GetColor() { return colorValue; }
        /// <summary>
        /// SetTexture and Clear are empty here because nothing is rendered, whereas Unity's
        /// CanvasRenderer sets the texture used for drawing and clears its mesh data.
        /// </summary>
        public void SetTexture(Texture texture) { }
        public void Clear() { }
    }

    /// <summary>Screen/rect conversions. For screen-space canvases world space is screen pixels; a camera is used for world-space canvases.</summary>
    public static class RectTransformUtility {
        static bool UsesCamera(RectTransform rect, Camera cam) {
            if (cam == null) return false;
            Canvas c = rect != null ? rect.GetComponentInParent<Canvas>() : null;
            return c == null || c.rootCanvas.renderMode == RenderMode.WorldSpace;
        }
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) {
            if (cam == null) return new Vector2(worldPoint.x, worldPoint.y);
            Vector3 s = cam.WorldToScreenPoint(worldPoint);
            return new Vector2(s.x, s.y);
        }
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint) {
            Canvas.RefreshRoots();
            worldPoint = Vector2.zero;
            if (!UsesCamera(rect, cam)) { worldPoint = new Vector3(screenPoint.x, screenPoint.y, rect.position.z); return true; }
            Ray ray = cam.ScreenPointToRay(screenPoint);
            Plane plane = new Plane(rect.rotation * Vector3.back, rect.position);
            if (!plane.Raycast(ray, out float dist)) return false;
            worldPoint = ray.GetPoint(dist);
            return true;
        }
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint) {
            localPoint = Vector2.zero;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out Vector3 w)) return false;
            Vector3 l = rect.InverseTransformPoint(w);
            localPoint = new Vector2(l.x, l.y);
            return true;
        }
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) { return RectangleContainsScreenPoint(rect, screenPoint, null); }
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam) {
            if (rect == null) return false;
            return ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 local) && rect.rect.Contains(local);
        }
        public static Ray ScreenPointToRay(Camera cam, Vector2 screenPos) {
            if (cam != null) return cam.ScreenPointToRay(screenPos);
            return new Ray(new Vector3(screenPos.x, screenPos.y, -100f), Vector3.forward);
        }
        /// <summary>The element's rect in its local space (pixel snapping is left out: nothing is drawn).</summary>
        public static Rect PixelAdjustRect(RectTransform rectTransform, Canvas canvas) { return rectTransform.rect; }
    }
}

namespace UnityEngine.UI {
    [RequireComponent(typeof(Canvas)), ExecuteAlways, DisallowMultipleComponent]
    public class CanvasScaler : UIBehaviour {
        public enum ScaleMode { ConstantPixelSize = 0, ScaleWithScreenSize = 1, ConstantPhysicalSize = 2 }
        public enum ScreenMatchMode { MatchWidthOrHeight = 0, Expand = 1, Shrink = 2 }
        public enum Unit { Centimeters = 0, Millimeters = 1, Inches = 2, Points = 3, Picas = 4 }

        [SerializeField] ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;
        [SerializeField] float m_ScaleFactor = 1f, m_ReferencePixelsPerUnit = 100f, m_MatchWidthOrHeight, m_FallbackScreenDPI = 96f, m_DefaultSpriteDPI = 96f, m_DynamicPixelsPerUnit = 1f;
        [SerializeField] Vector2 m_ReferenceResolution = new Vector2(800, 600);
        [SerializeField] ScreenMatchMode m_ScreenMatchMode;
        [SerializeField] Unit m_PhysicalUnit = Unit.Points;

        public float scaleFactor { get { return m_ScaleFactor; } set { m_ScaleFactor = Mathf.Max(0.01f, value); Changed(); } }
        public Vector2 referenceResolution { get { return m_ReferenceResolution; } set { m_ReferenceResolution = value; Changed(); } }

        void Changed() { GetComponent<Canvas>()?.UpdateRoot(); }
        protected override void OnEnable() { base.OnEnable(); Changed(); }
        protected override void OnDisable() { base.OnDisable(); Changed(); }

        internal float ComputeScale() {
            switch (m_UiScaleMode) {
                case ScaleMode.ScaleWithScreenSize: {
                    float w = Screen.width / Mathf.Max(1f, m_ReferenceResolution.x), h = Screen.height / Mathf.Max(1f, m_ReferenceResolution.y);
                    switch (m_ScreenMatchMode) {
                        case ScreenMatchMode.Expand: return Mathf.Min(w, h);
                        case ScreenMatchMode.Shrink: return Mathf.Max(w, h);
                        default: return Mathf.Pow(2f, Mathf.Lerp(Mathf.Log(w, 2f), Mathf.Log(h, 2f), m_MatchWidthOrHeight));
                    }
                }
                case ScaleMode.ConstantPhysicalSize: {
                    float dpi = Screen.dpi > 0 ? Screen.dpi : m_FallbackScreenDPI;
                    float perInch = m_PhysicalUnit == Unit.Centimeters ? 2.54f : m_PhysicalUnit == Unit.Millimeters ? 25.4f : m_PhysicalUnit == Unit.Inches ? 1f : m_PhysicalUnit == Unit.Picas ? 6f : 72f;
                    return dpi / perInch;
                }
                default: return m_ScaleFactor;
            }
        }
    }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster {
        public enum BlockingObjects { None = 0, TwoD = 1, ThreeD = 2, All = 3 }
        [SerializeField] bool m_IgnoreReversedGraphics = true;
        /// <summary>
        /// Stored but never read in this stub, so 2D and 3D colliders never stop UI hits, unlike
        /// Unity, where this setting makes physics objects in front of the canvas block the
        /// raycast.
        /// </summary>
        [SerializeField] BlockingObjects m_BlockingObjects = BlockingObjects.None;

        Canvas canvas { get { return GetComponent<Canvas>(); } }
        public override Camera eventCamera {
            get {
                Canvas c = canvas;
                if (c == null || c.renderMode == RenderMode.ScreenSpaceOverlay || (c.renderMode == RenderMode.ScreenSpaceCamera && c.worldCamera == null)) return null;
                return c.worldCamera != null ? c.worldCamera : Camera.main;
            }
        }
        public override int sortOrderPriority { get { Canvas c = canvas; return c != null && c.renderMode == RenderMode.ScreenSpaceOverlay ? c.sortingOrder : base.sortOrderPriority; } }
        public override int renderOrderPriority { get { Canvas c = canvas; return c != null && c.renderMode == RenderMode.ScreenSpaceOverlay ? c.rootCanvas.renderOrder : base.renderOrderPriority; } }

        /// <summary>Appends every raycast-target graphic of this canvas under the pointer (topmost = highest depth).</summary>
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList) {
            Canvas c = canvas;
            if (c == null || !c.enabled) return;
            Canvas.RefreshRoots();
            Camera cam = eventCamera;
            Vector2 sp = eventData.position;
            Graphic[] graphics = c.GetComponentsInChildren<Graphic>();
            for (int i = 0; i < graphics.Length; i++) {
                Graphic g = graphics[i];
                Canvas owner = g.canvas;
                // A nested canvas's graphics are skipped only when that canvas has its own enabled
                // raycaster, so a nested canvas without one is hit through its parent here, while
                // Unity's raycaster tests only the graphics registered to its own canvas.
                if (owner != c && owner != null && owner.GetComponent<GraphicRaycaster>() != null && owner.GetComponent<GraphicRaycaster>().enabled) continue;
                if (!g.raycastTarget || !g.IsActive() || g.canvasRenderer.cull) continue;
                if (!RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, sp, cam)) continue;
                if (!g.Raycast(sp, cam)) continue;
                if (m_IgnoreReversedGraphics && cam != null && Vector3.Dot(cam.transform.forward, g.transform.forward) <= 0) continue;
                Canvas sortCanvas = owner != null && owner.overrideSorting ? owner : c;
                float dist = 0f;
                if (cam != null) dist = Vector3.Dot(g.transform.forward, g.transform.position - cam.transform.position) / Mathf.Max(1e-6f, Vector3.Dot(g.transform.forward, cam.transform.forward));
                // depth is the graphic's index in GetComponentsInChildren order, that is hierarchy
                // order, where Unity uses the graphic's depth in the canvas draw order.
                resultAppendList.Add(new RaycastResult {
                    gameObject = g.gameObject, module = this, distance = dist, screenPosition = sp, index = resultAppendList.Count,
                    depth = i, sortingLayer = sortCanvas.sortingLayerID, sortingOrder = sortCanvas.sortingOrder,
                    worldPosition = g.transform.position, worldNormal = -g.transform.forward
                });
            }
        }
    }
}
