// Stand-in for the Unity engine: UI graphics (Graphic, MaskableGraphic, Text, Image, RawImage, Mask, RectMask2D, Shadow, Outline).
// They hold their state (colour, text, sprite, fill ...); nothing is drawn. Text sizes are rough estimates from the font size.
using System;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine {
    /// <summary>
    /// Imitates Unity's uGUI graphic components and their text and layout enums: they keep colour,
    /// text, sprite, texture and fill settings, while dirty marking, rebuilding and mesh effects do
    /// nothing. Raycasts walk up the hierarchy through enabled ICanvasRaycastFilter components, and
    /// Text estimates its preferred size from character counts instead of a font.
    /// </summary>
    public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }
    public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }
    public enum HorizontalWrapMode { Wrap = 0, Overflow = 1 }
    public enum VerticalWrapMode { Truncate = 0, Overflow = 1 }
}

namespace UnityEngine.UI {
    public interface ICanvasElement { void Rebuild(CanvasUpdate executing); Transform transform { get; } void LayoutComplete(); void GraphicUpdateComplete(); bool IsDestroyed(); }
    public enum CanvasUpdate { Prelayout = 0, Layout = 1, PostLayout = 2, PreRender = 3, LatePreRender = 4, MaxUpdateValue = 5 }
    public interface IMaskable { void RecalculateMasking(); }
    public interface IClippable { GameObject gameObject { get; } void RecalculateClipping(); RectTransform rectTransform { get; } void Cull(Rect clipRect, bool validRect); void SetClipRect(Rect value, bool validRect); }
    public interface IMaterialModifier { Material GetModifiedMaterial(Material baseMaterial); }
    public interface IMeshModifier { void ModifyMesh(VertexHelper verts); }

    /// <summary>Vertex list a mesh effect works on (kept only as counts: nothing is drawn).</summary>
    public class VertexHelper : IDisposable {
        public int currentVertCount { get; private set; }
        public int currentIndexCount { get; private set; }
        public void Clear() { currentVertCount = 0; currentIndexCount = 0; }
        public void Dispose() { }
    }

    [RequireComponent(typeof(RectTransform)), RequireComponent(typeof(CanvasRenderer)), DisallowMultipleComponent, ExecuteAlways]
    public abstract class Graphic : UIBehaviour, ICanvasElement {
        [SerializeField] protected Material m_Material;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;
        /// <summary>
        /// Always null here, unlike Unity's built-in default UI material, so material gives null
        /// whenever m_Material is unset.
        /// </summary>
        public static Material defaultGraphicMaterial { get { return null; } }

        public virtual Color color { get { return m_Color; } set { if (m_Color == value) return; m_Color = value; SetVerticesDirty(); } }
        public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }
        public virtual Material defaultMaterial { get { return defaultGraphicMaterial; } }
        public virtual Material material { get { return m_Material != null ? m_Material : defaultMaterial; } set { m_Material = value; SetMaterialDirty(); } }
        public virtual Texture mainTexture { get { return null; } }
        /// <summary>
        /// Unity reads the CanvasRenderer's absolute depth; here it is the index among the canvas's
        /// child Graphics, or -1 without a canvas.
        /// </summary>
        public int depth { get { Canvas c = canvas; return c == null ? -1 : Array.IndexOf(c.GetComponentsInChildren<Graphic>(), this); } }
        public RectTransform rectTransform { get { return transform as RectTransform; } }
        public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }
        public CanvasRenderer canvasRenderer { get { return GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>(); } }

        public virtual void SetAllDirty() { SetLayoutDirty(); SetVerticesDirty(); SetMaterialDirty(); }
        /// <summary>
        /// The dirty markers do nothing here, whereas Unity queues the graphic for a rebuild.
        /// </summary>
        public virtual void SetLayoutDirty() { }
        public virtual void SetVerticesDirty() { }
        public virtual void SetMaterialDirty() { }
        public virtual void Rebuild(CanvasUpdate update) { }
        public virtual void LayoutComplete() { }
        public virtual void GraphicUpdateComplete() { }
        public virtual void SetNativeSize() { }
        /// <summary>Whether the point hits this graphic once its rect is hit: the raycast filters above it (masks, canvas groups) have their say.</summary>
        public virtual bool Raycast(Vector2 sp, Camera eventCamera) {
            if (!isActiveAndEnabled) return false;
            bool ignoreParentGroups = false;
            for (Transform t = transform; t != null; t = t.parent) {
                foreach (Component c in t.GetComponents<Component>()) {
                    if (!(c is ICanvasRaycastFilter f) || (c is Behaviour b && !b.enabled)) continue;
                    if (c is CanvasGroup g) { if (ignoreParentGroups) continue; if (g.ignoreParentGroups) ignoreParentGroups = true; }
                    if (!f.IsRaycastLocationValid(sp, eventCamera)) return false;
                }
                if (t.GetComponent<Canvas>() is Canvas cv && cv.overrideSorting) break;
            }
            return true;
        }

        /// <summary>Nothing is drawn, so fades apply at once to the CanvasRenderer (as at the end of the tween).</summary>
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) { CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true); }
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB) {
            Color c = canvasRenderer.GetColor();
            if (useRGB) { c.r = targetColor.r; c.g = targetColor.g; c.b = targetColor.b; }
            if (useAlpha) c.a = targetColor.a;
            canvasRenderer.SetColor(c);
            if (useAlpha) canvasRenderer.SetAlpha(targetColor.a);
        }
        protected virtual void OnPopulateMesh(VertexHelper vh) { vh.Clear(); }
        protected virtual void UpdateGeometry() { }
        protected virtual void UpdateMaterial() { }
    }

    public abstract class MaskableGraphic : Graphic, IMaskable, IClippable, IMaterialModifier {
        [Serializable] public class CullStateChangedEvent : UnityEvent<bool> { }
        [SerializeField] bool m_Maskable = true;
        [NonSerializedClone] CullStateChangedEvent m_OnCullStateChanged = new CullStateChangedEvent();
        public virtual Material GetModifiedMaterial(Material baseMaterial) { return baseMaterial; }
        public virtual void RecalculateMasking() { }
        public virtual void RecalculateClipping() { }
        public virtual void Cull(Rect clipRect, bool validRect) { }
        public virtual void SetClipRect(Rect value, bool validRect) { }
    }

    public interface ILayoutElement {
        void CalculateLayoutInputHorizontal(); void CalculateLayoutInputVertical();
        float minWidth { get; } float preferredWidth { get; } float flexibleWidth { get; }
        float minHeight { get; } float preferredHeight { get; } float flexibleHeight { get; }
        int layoutPriority { get; }
    }

    public class Text : MaskableGraphic, ILayoutElement {
        [SerializeField] protected string m_Text = "";
        [SerializeField] Font m_Font;
        [SerializeField] int m_FontSize = 14, m_MinSize = 10, m_MaxSize = 40;
        [SerializeField] FontStyle m_FontStyle;
        [SerializeField] TextAnchor m_Alignment = TextAnchor.UpperLeft;
        [SerializeField] bool m_RichText = true, m_BestFit, m_AlignByGeometry;
        [SerializeField] float m_LineSpacing = 1f;
        [SerializeField] HorizontalWrapMode m_HorizontalOverflow;
        [SerializeField] VerticalWrapMode m_VerticalOverflow;

        public virtual string text { get { return m_Text; } set { string v = value ?? ""; if (m_Text == v) return; m_Text = v; SetVerticesDirty(); } }
        public Font font { get { return m_Font; } set { m_Font = value; } }
        public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }
        public FontStyle fontStyle { get { return m_FontStyle; } set { m_FontStyle = value; } }
        public TextAnchor alignment { get { return m_Alignment; } set { m_Alignment = value; } }
        public float lineSpacing { get { return m_LineSpacing; } set { m_LineSpacing = value; } }
        public float pixelsPerUnit { get { Canvas c = canvas; return c != null ? c.scaleFactor : 1f; } }
        /// <summary>
        /// Unity returns the font's texture; this stub gives null.
        /// </summary>
        public override Texture mainTexture { get { return null; } }

        /// <summary>The text without rich-text tags, as it would be shown.</summary>
        internal string PlainText { get { return m_RichText ? System.Text.RegularExpressions.Regex.Replace(m_Text ?? "", "</?(b|i|size|color|material|quad)(=[^>]*)?>", "") : m_Text ?? ""; } }
        // Rough metrics: an average glyph is about 0.55 em wide, a line about 1.15 em high.
        internal static float EstimateWidth(string s, int size, FontStyle style) {
            float w = 0f;
            foreach (string line in (s ?? "").Split('\n')) w = Mathf.Max(w, line.Length * size * (style == FontStyle.Bold || style == FontStyle.BoldAndItalic ? 0.6f : 0.55f));
            return Mathf.Ceil(w);
        }
        internal static float EstimateHeight(string s, int size, float spacing, float wrapWidth) {
            int lines = 0;
            float charW = size * 0.55f;
            foreach (string line in (s ?? "").Split('\n'))
                lines += wrapWidth > 0f && charW > 0f ? Mathf.Max(1, Mathf.CeilToInt(line.Length * charW / wrapWidth)) : 1;
            return Mathf.Ceil(lines * size * 1.15f * spacing);
        }
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth { get { return 0f; } }
        public virtual float preferredWidth { get { return EstimateWidth(PlainText, m_FontSize, m_FontStyle); } }
        public virtual float flexibleWidth { get { return -1f; } }
        public virtual float minHeight { get { return 0f; } }
        /// <summary>
        /// Unity measures with a text generator; here each line wraps into ceil(length × 0.55 em /
        /// width) rows, at least one. 20 characters at size 10 in a 50-wide rect give ceil(110 /
        /// 50) = 3 rows, so ceil(3 × 10 × 1.15) = 35 at spacing 1.
        /// </summary>
        public virtual float preferredHeight {
            get {
                float wrap = m_HorizontalOverflow == HorizontalWrapMode.Wrap && rectTransform != null ? rectTransform.rect.width : 0f;
                return EstimateHeight(PlainText, m_FontSize, m_LineSpacing, wrap);
            }
        }
        public virtual float flexibleHeight { get { return -1f; } }
        public virtual int layoutPriority { get { return 0; } }
    }

    public class Image : MaskableGraphic, ILayoutElement, ICanvasRaycastFilter {
        public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }
        public enum FillMethod { Horizontal = 0, Vertical = 1, Radial90 = 2, Radial180 = 3, Radial360 = 4 }
        public enum OriginHorizontal { Left = 0, Right = 1 }
        public enum OriginVertical { Bottom = 0, Top = 1 }
        public enum Origin90 { BottomLeft = 0, TopLeft = 1, TopRight = 2, BottomRight = 3 }
        public enum Origin180 { Bottom = 0, Left = 1, Top = 2, Right = 3 }
        public enum Origin360 { Bottom = 0, Right = 1, Top = 2, Left = 3 }

        [SerializeField] Sprite m_Sprite;
        [NonSerialized] Sprite m_OverrideSprite;
        [SerializeField] Type m_Type;
        [SerializeField] bool m_PreserveAspect, m_FillCenter = true, m_FillClockwise = true, m_UseSpriteMesh;
        [SerializeField] FillMethod m_FillMethod = FillMethod.Radial360;
        [SerializeField] float m_FillAmount = 1f, m_AlphaHitTestMinimumThreshold, m_PixelsPerUnitMultiplier = 1f;
        [SerializeField] int m_FillOrigin;

        public Sprite sprite { get { return m_Sprite; } set { if (m_Sprite == value) return; m_Sprite = value; SetAllDirty(); } }
        public Sprite overrideSprite { get { return m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; } set { m_OverrideSprite = value; } }
        public Type type { get { return m_Type; } set { m_Type = value; } }
        /// <summary>
        /// Fixed at 1 here; Unity derives it from the sprite's and canvas's pixels per unit.
        /// </summary>
        public float pixelsPerUnit { get { return 1f; } }
        public override Texture mainTexture { get { Sprite s = overrideSprite; return s != null ? s.texture : null; } }
        public override void SetNativeSize() {
            Sprite s = overrideSprite;
            if (s == null || rectTransform == null) return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = new Vector2(s.rect.width, s.rect.height);
        }
        /// <summary>
        /// Always true here; Unity rejects points where the sprite's alpha is below
        /// alphaHitTestMinimumThreshold once that threshold is above 0.
        /// </summary>
        public bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera) { return true; }
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth { get { return 0f; } }
        public virtual float preferredWidth { get { Sprite s = overrideSprite; return s != null ? s.rect.width : 0f; } }
        public virtual float flexibleWidth { get { return -1f; } }
        public virtual float minHeight { get { return 0f; } }
        public virtual float preferredHeight { get { Sprite s = overrideSprite; return s != null ? s.rect.height : 0f; } }
        public virtual float flexibleHeight { get { return -1f; } }
        public virtual int layoutPriority { get { return 0; } }
    }

    public class RawImage : MaskableGraphic {
        [SerializeField] Texture m_Texture;
        [SerializeField] Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);
        public Texture texture { get { return m_Texture; } set { if (m_Texture == value) return; m_Texture = value; SetAllDirty(); } }
        public override Texture mainTexture { get { return m_Texture; } }
        public override void SetNativeSize() {
            if (m_Texture == null || rectTransform == null) return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = new Vector2(m_Texture.width * m_UVRect.width, m_Texture.height * m_UVRect.height);
        }
    }

    /// <summary>Masks clip the raycast: a point outside the mask's rect doesn't hit its children.</summary>
    [RequireComponent(typeof(RectTransform)), DisallowMultipleComponent]
    public class Mask : UIBehaviour, ICanvasRaycastFilter, IMaterialModifier {
        [SerializeField] bool m_ShowMaskGraphic = true;
        public RectTransform rectTransform { get { return transform as RectTransform; } }
        public Graphic graphic { get { return GetComponent<Graphic>(); } }
        public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) { return !isActiveAndEnabled || RectTransformUtility.RectangleContainsScreenPoint(rectTransform, sp, eventCamera); }
        /// <summary>
        /// Returns the material unchanged, where Unity builds a stencil material for masking.
        /// </summary>
        public virtual Material GetModifiedMaterial(Material baseMaterial) { return baseMaterial; }
    }

    [RequireComponent(typeof(RectTransform)), DisallowMultipleComponent]
    public class RectMask2D : UIBehaviour, ICanvasRaycastFilter {
        public Vector4 padding { get; set; }
        public RectTransform rectTransform { get { return transform as RectTransform; } }
        public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) { return !isActiveAndEnabled || RectTransformUtility.RectangleContainsScreenPoint(rectTransform, sp, eventCamera); }
    }

    [ExecuteAlways]
    public abstract class BaseMeshEffect : UIBehaviour, IMeshModifier {
        protected Graphic graphic { get { return GetComponent<Graphic>(); } }
        public abstract void ModifyMesh(VertexHelper vh);
        public virtual void ModifyMesh(Mesh mesh) { }
    }

    public class Shadow : BaseMeshEffect {
        [SerializeField] Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
        [SerializeField] Vector2 m_EffectDistance = new Vector2(1f, -1f);
        [SerializeField] bool m_UseGraphicAlpha = true;
        /// <summary>
        /// Adds no vertices, whereas Unity's Shadow adds offset copies of the vertices in the
        /// effect colour.
        /// </summary>
        public override void ModifyMesh(VertexHelper vh) { }
    }
    public class Outline : Shadow { }
    public class PositionAsUV1 : BaseMeshEffect { public override void ModifyMesh(VertexHelper vh) { } }
}
