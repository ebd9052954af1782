// Stand-in for the Unity engine: UI layout components (LayoutGroup family, ContentSizeFitter, AspectRatioFitter, LayoutElement),
// LayoutRebuilder and LayoutUtility, and RectOffset. They hold their settings; rebuilding a layout does nothing (children keep their rects).
using System;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine {
    [Serializable] public class RectOffset {
        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
        public int horizontal { get { return left + right; } }
        public int vertical { get { return top + bottom; } }
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public Rect Add(Rect rect) { return new Rect(rect.x - left, rect.y - top, rect.width + horizontal, rect.height + vertical); }
        public Rect Remove(Rect rect) { return new Rect(rect.x + left, rect.y + top, rect.width - horizontal, rect.height - vertical); }
        internal RectOffset Copy() { return new RectOffset(left, right, top, bottom); }
        public override string ToString() { return "RectOffset (l:" + left + " r:" + right + " t:" + top + " b:" + bottom + ")"; }
    }
}

namespace UnityEngine.UI {
    public interface ILayoutController { void SetLayoutHorizontal(); void SetLayoutVertical(); }
    public interface ILayoutGroup : ILayoutController { }
    public interface ILayoutSelfController : ILayoutController { }
    public interface ILayoutIgnorer { bool ignoreLayout { get; } }

    [DisallowMultipleComponent, ExecuteAlways, RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutGroup {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();
        [SerializeField] protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;
        public RectOffset padding { get { return m_Padding; } set { m_Padding = value; } }
        protected RectTransform rectTransform { get { return transform as RectTransform; } }
        protected System.Collections.Generic.List<RectTransform> rectChildren {
            get {
                return transform.Cast<Transform>().OfType<RectTransform>()
                    .Where(c => c.gameObject.activeInHierarchy && !c.GetComponents<ILayoutIgnorer>().Any(i => i.ignoreLayout)).ToList();
            }
        }
        public virtual void CalculateLayoutInputHorizontal() { }
        public abstract void CalculateLayoutInputVertical();
        /// <summary>
        /// Only the padding is reported for the min and preferred sizes here; Unity's layout groups
        /// add their children's sizes and spacing to it.
        /// </summary>
        public virtual float minWidth { get { return padding.horizontal; } }
        public virtual float preferredWidth { get { return padding.horizontal; } }
        public virtual float flexibleWidth { get { return -1f; } }
        public virtual float minHeight { get { return padding.vertical; } }
        public virtual float preferredHeight { get { return padding.vertical; } }
        public virtual float flexibleHeight { get { return -1f; } }
        public virtual int layoutPriority { get { return 0; } }
        public abstract void SetLayoutHorizontal();
        public abstract void SetLayoutVertical();
        /// <summary>
        /// A no-op in this stub; in Unity it marks the layout for a rebuild.
        /// </summary>
        protected void SetDirty() { }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup {
        [SerializeField] protected float m_Spacing;
        [SerializeField] protected bool m_ChildForceExpandWidth = true, m_ChildForceExpandHeight = true, m_ChildControlWidth = true, m_ChildControlHeight = true, m_ChildScaleWidth, m_ChildScaleHeight, m_ReverseArrangement;
        public float spacing { get { return m_Spacing; } set { m_Spacing = value; } }
        public override void CalculateLayoutInputVertical() { }
        public override void SetLayoutHorizontal() { }
        public override void SetLayoutVertical() { }
    }
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class GridLayoutGroup : LayoutGroup {
        public enum Corner { UpperLeft = 0, UpperRight = 1, LowerLeft = 2, LowerRight = 3 }
        public enum Axis { Horizontal = 0, Vertical = 1 }
        public enum Constraint { Flexible = 0, FixedColumnCount = 1, FixedRowCount = 2 }
        [SerializeField] Corner m_StartCorner;
        [SerializeField] Axis m_StartAxis;
        [SerializeField] Vector2 m_CellSize = new Vector2(100, 100), m_Spacing = Vector2.zero;
        [SerializeField] Constraint m_Constraint;
        [SerializeField] int m_ConstraintCount = 2;
        public Vector2 spacing { get { return m_Spacing; } set { m_Spacing = value; } }
        public override void CalculateLayoutInputVertical() { }
        public override void SetLayoutHorizontal() { }
        public override void SetLayoutVertical() { }
    }

    [ExecuteAlways, RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour, ILayoutSelfController {
        public enum FitMode { Unconstrained = 0, MinSize = 1, PreferredSize = 2 }
        [SerializeField] protected FitMode m_HorizontalFit, m_VerticalFit;
        /// <summary>
        /// Empty in this stub, so the RectTransform is never resized to its min or preferred size
        /// as Unity's fitter does.
        /// </summary>
        public virtual void SetLayoutHorizontal() { }
        public virtual void SetLayoutVertical() { }
        protected void SetDirty() { }
    }

    [ExecuteAlways, RequireComponent(typeof(RectTransform)), DisallowMultipleComponent]
    public class AspectRatioFitter : UIBehaviour, ILayoutSelfController {
        public enum AspectMode { None = 0, WidthControlsHeight = 1, HeightControlsWidth = 2, FitInParent = 3, EnvelopeParent = 4 }
        [SerializeField] AspectMode m_AspectMode;
        [SerializeField] float m_AspectRatio = 1f;
        /// <summary>
        /// Empty in this stub, so the width or height is never adjusted to m_AspectRatio as in
        /// Unity.
        /// </summary>
        public virtual void SetLayoutHorizontal() { }
        public virtual void SetLayoutVertical() { }
    }

    [ExecuteAlways, RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour, ILayoutElement, ILayoutIgnorer {
        [SerializeField] bool m_IgnoreLayout;
        [SerializeField] float m_MinWidth = -1, m_MinHeight = -1, m_PreferredWidth = -1, m_PreferredHeight = -1, m_FlexibleWidth = -1, m_FlexibleHeight = -1;
        [SerializeField] int m_LayoutPriority = 1;
        public virtual bool ignoreLayout { get { return m_IgnoreLayout; } set { m_IgnoreLayout = value; } }
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth { get { return m_MinWidth; } set { m_MinWidth = value; } }
        public virtual float minHeight { get { return m_MinHeight; } set { m_MinHeight = value; } }
        public virtual float preferredWidth { get { return m_PreferredWidth; } set { m_PreferredWidth = value; } }
        public virtual float preferredHeight { get { return m_PreferredHeight; } set { m_PreferredHeight = value; } }
        public virtual float flexibleWidth { get { return m_FlexibleWidth; } set { m_FlexibleWidth = value; } }
        public virtual float flexibleHeight { get { return m_FlexibleHeight; } set { m_FlexibleHeight = value; } }
        public virtual int layoutPriority { get { return m_LayoutPriority; } set { m_LayoutPriority = value; } }
    }

    public class LayoutRebuilder : ICanvasElement {
        RectTransform target;
        public Transform transform { get { return target; } }
        public bool IsDestroyed() { return target == null; }
        public void Rebuild(CanvasUpdate executing) { }
        public void LayoutComplete() { }
        public void GraphicUpdateComplete() { }
        /// <summary>Layouts are not computed here: the rects stay as set.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }

    /// <summary>Layout sizes from the ILayoutElement components of an object (the highest priority, then the largest value).</summary>
    public static class LayoutUtility {
        static float Get(RectTransform rect, Func<ILayoutElement, float> prop, float fallback) {
            if (rect == null) return 0f;
            float best = fallback; int priority = int.MinValue;
            foreach (ILayoutElement e in rect.GetComponents<ILayoutElement>()) {
                if (e is Behaviour b && !b.isActiveAndEnabled) continue;
                float v = prop(e);
                if (v < 0f) continue;
                if (e.layoutPriority > priority) { priority = e.layoutPriority; best = v; }
                else if (e.layoutPriority == priority && v > best) best = v;
            }
            return best;
        }
    }
}
