// Stand-in for the Unity engine: Dropdown and ScrollRect.
// Dropdown keeps its options and value (clamped to the options) and shows the chosen option on its caption;
// ScrollRect moves its content within the viewport (normalized positions, wheel, drag) and keeps its scrollbars in step.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
    public class Dropdown : Selectable, IPointerClickHandler, ISubmitHandler, ICancelHandler {
        [Serializable] public class OptionData {
            [SerializeField] string m_Text;
            [SerializeField] Sprite m_Image;
            public OptionData() { }
            public OptionData(string text) { m_Text = text; }
            public OptionData(Sprite image) { m_Image = image; }
            public OptionData(string text, Sprite image) { m_Text = text; m_Image = image; }
            public string text { get { return m_Text; } set { m_Text = value; } }
            public Sprite image { get { return m_Image; } set { m_Image = value; } }
        }
        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] RectTransform m_Template;
        [SerializeField] Text m_CaptionText, m_ItemText;
        [SerializeField] Image m_CaptionImage, m_ItemImage;
        [SerializeField] int m_Value;
        [SerializeField] List<OptionData> m_Options = new List<OptionData>();
        [SerializeField, NonSerializedClone] DropdownEvent m_OnValueChanged = new DropdownEvent();
        [SerializeField] float m_AlphaFadeSpeed = 0.15f;
        [NonSerializedClone] bool expanded;

        public RectTransform template { get { return m_Template; } set { m_Template = value; RefreshShownValue(); } }
        public Text captionText { get { return m_CaptionText; } set { m_CaptionText = value; RefreshShownValue(); } }
        public Text itemText { get { return m_ItemText; } set { m_ItemText = value; RefreshShownValue(); } }
        public List<OptionData> options { get { return m_Options; } set { m_Options = value ?? new List<OptionData>(); RefreshShownValue(); } }
        public DropdownEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public int value { get { return m_Value; } set { Set(value, true); } }
        public void SetValueWithoutNotify(int input) { Set(input, false); }

        void Set(int v, bool sendCallback) {
            if (v == m_Value || options.Count == 0) return;
            m_Value = Mathf.Clamp(v, 0, options.Count - 1);
            RefreshShownValue();
            if (sendCallback) m_OnValueChanged.Invoke(m_Value);
        }

        protected override void Awake() { base.Awake(); if (m_CaptionImage != null) m_CaptionImage.enabled = m_CaptionImage.sprite != null; }
        protected override void Start() { base.Start(); RefreshShownValue(); }
        protected override void OnDisable() { expanded = false; base.OnDisable(); }

        /// <summary>Shows the chosen option's text and image on the caption.</summary>
        public void RefreshShownValue() {
            OptionData data = options.Count > 0 ? options[Mathf.Clamp(m_Value, 0, options.Count - 1)] : new OptionData();
            if (m_CaptionText != null) m_CaptionText.text = data.text ?? "";
            if (m_CaptionImage != null) { m_CaptionImage.sprite = data.image; m_CaptionImage.enabled = data.image != null; }
        }
        public void AddOptions(List<OptionData> options) { this.options.AddRange(options); RefreshShownValue(); }
        public void AddOptions(List<string> options) { foreach (string s in options) this.options.Add(new OptionData(s)); RefreshShownValue(); }
        public void AddOptions(List<Sprite> options) { foreach (Sprite s in options) this.options.Add(new OptionData(s)); RefreshShownValue(); }
        public void ClearOptions() { options.Clear(); m_Value = 0; RefreshShownValue(); }

        /// <summary>Opens the list (state only: a host picks an option by setting value).</summary>
        public void Show() { if (IsActive() && IsInteractable()) expanded = true; }
        public void Hide() { expanded = false; }
        public virtual void OnPointerClick(PointerEventData eventData) { Show(); }
        public virtual void OnSubmit(BaseEventData eventData) { Show(); }
        public virtual void OnCancel(BaseEventData eventData) { Hide(); }
    }

    [SelectionBase, ExecuteAlways, DisallowMultipleComponent, RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IEndDragHandler, IDragHandler, IScrollHandler, ICanvasElement, ILayoutElement, ILayoutGroup {
        public enum MovementType { Unrestricted = 0, Elastic = 1, Clamped = 2 }
        public enum ScrollbarVisibility { Permanent = 0, AutoHide = 1, AutoHideAndExpandViewport = 2 }
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] RectTransform m_Content, m_Viewport;
        [SerializeField] bool m_Horizontal = true, m_Vertical = true, m_Inertia = true;
        [SerializeField] MovementType m_MovementType = MovementType.Elastic;
        [SerializeField] float m_Elasticity = 0.1f, m_DecelerationRate = 0.135f, m_ScrollSensitivity = 1f, m_HorizontalScrollbarSpacing, m_VerticalScrollbarSpacing;
        [SerializeField] Scrollbar m_HorizontalScrollbar, m_VerticalScrollbar;
        /// <summary>
        /// The visibility modes are stored but not applied in this stub: scrollbars are never
        /// hidden and the viewport never expands, as Unity does with the AutoHide modes.
        /// </summary>
        [SerializeField] ScrollbarVisibility m_HorizontalScrollbarVisibility, m_VerticalScrollbarVisibility;
        [SerializeField, NonSerializedClone] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
        [NonSerializedClone] Vector2 dragStartCursor, dragStartContent;
        [NonSerializedClone] bool dragging;
        [NonSerializedClone] Scrollbar hookedH, hookedV;

        public RectTransform content { get { return m_Content; } set { m_Content = value; } }
        public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }
        public bool horizontal { get { return m_Horizontal; } set { m_Horizontal = value; } }
        public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }
        public Scrollbar horizontalScrollbar { get { return m_HorizontalScrollbar; } set { m_HorizontalScrollbar = value; Hook(); UpdateScrollbars(); } }
        public Scrollbar verticalScrollbar { get { return m_VerticalScrollbar; } set { m_VerticalScrollbar = value; Hook(); UpdateScrollbars(); } }
        public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        /// <summary>
        /// Stored but never used to move the content, so there is no inertia or deceleration after
        /// a drag in this stub, unlike Unity, which keeps scrolling after release when m_Inertia is
        /// set.
        /// </summary>
        public Vector2 velocity { get; set; }

        RectTransform View { get { return m_Viewport != null ? m_Viewport : transform as RectTransform; } }
        /// <summary>The content's rect as a box in the view's local space.</summary>
        Rect ContentInView() {
            var corners = new Vector3[4];
            m_Content.GetWorldCorners(corners);
            RectTransform view = View;
            Vector2 min = new Vector2(float.MaxValue, float.MaxValue), max = new Vector2(float.MinValue, float.MinValue);
            foreach (Vector3 c in corners) { Vector3 p = view.InverseTransformPoint(c); min = Vector2.Min(min, p); max = Vector2.Max(max, p); }
            return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
        }
        float GetNormalized(int axis) {
            if (m_Content == null) return 0f;
            Rect view = View.rect, c = ContentInView();
            float hidden = c.size[axis] - view.size[axis];
            if (hidden <= 0f) return view.min[axis] > c.min[axis] + 0.001f ? 1f : 0f;
            return (view.min[axis] - c.min[axis]) / hidden;
        }
        void SetNormalized(float value, int axis) {
            if (m_Content == null) return;
            Rect view = View.rect, c = ContentInView();
            float hidden = c.size[axis] - view.size[axis];
            float wantedMin = view.min[axis] - value * hidden;
            float d = wantedMin - c.min[axis];
            if (Mathf.Abs(d) < 1e-4f) return;
            Vector3 delta = Vector3.zero; delta[axis] = d;
            MoveContent(delta);
        }
        /// <summary>Moves the content by a vector in the view's local space, then tells the listeners and scrollbars.</summary>
        void MoveContent(Vector3 viewDelta) {
            Vector3 world = View.TransformVector(viewDelta);
            Transform p = m_Content.parent;
            m_Content.localPosition += p != null ? p.InverseTransformVector(world) : world;
            UpdateScrollbars();
            m_OnValueChanged.Invoke(normalizedPosition);
        }
        public float horizontalNormalizedPosition { get { return GetNormalized(0); } set { SetNormalized(value, 0); } }
        public float verticalNormalizedPosition { get { return GetNormalized(1); } set { SetNormalized(value, 1); } }
        public Vector2 normalizedPosition { get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); } set { SetNormalized(value.x, 0); SetNormalized(value.y, 1); } }
        protected virtual void SetNormalizedPosition(float value, int axis) { SetNormalized(value, axis); }
        protected virtual void SetContentAnchoredPosition(Vector2 position) {
            if (!m_Horizontal) position.x = m_Content.anchoredPosition.x;
            if (!m_Vertical) position.y = m_Content.anchoredPosition.y;
            if (position == m_Content.anchoredPosition) return;
            m_Content.anchoredPosition = position;
            UpdateScrollbars();
            m_OnValueChanged.Invoke(normalizedPosition);
        }

        /// <summary>With Clamped or Elastic movement the content is kept over the view (the elastic spring-back is immediate).</summary>
        void Clamp() {
            if (m_MovementType == MovementType.Unrestricted || m_Content == null) return;
            Rect view = View.rect, c = ContentInView();
            Vector3 off = Vector3.zero;
            for (int axis = 0; axis < 2; axis++) {
                if (c.size[axis] <= view.size[axis]) off[axis] = axis == 1 ? view.max[axis] - c.max[axis] : view.min[axis] - c.min[axis];
                else if (c.min[axis] > view.min[axis]) off[axis] = view.min[axis] - c.min[axis];
                else if (c.max[axis] < view.max[axis]) off[axis] = view.max[axis] - c.max[axis];
            }
            if (off.sqrMagnitude > 1e-8f) MoveContent(off);
        }

        protected override void OnEnable() { base.OnEnable(); Hook(); }
        protected override void OnDisable() { Unhook(); dragging = false; base.OnDisable(); }
        void Hook() {
            Unhook();
            hookedH = m_HorizontalScrollbar; hookedV = m_VerticalScrollbar;
            if (hookedH != null) hookedH.onValueChanged.AddListener(OnHorizontalBar);
            if (hookedV != null) hookedV.onValueChanged.AddListener(OnVerticalBar);
        }
        void Unhook() {
            if (hookedH != null) hookedH.onValueChanged.RemoveListener(OnHorizontalBar);
            if (hookedV != null) hookedV.onValueChanged.RemoveListener(OnVerticalBar);
            hookedH = hookedV = null;
        }
        void OnHorizontalBar(float v) { SetNormalized(v, 0); }
        void OnVerticalBar(float v) { SetNormalized(v, 1); }
        void UpdateScrollbars() {
            if (m_Content == null) return;
            Rect view = View.rect, c = ContentInView();
            if (m_HorizontalScrollbar != null) { m_HorizontalScrollbar.size = c.width > 0 ? Mathf.Clamp01(view.width / c.width) : 1f; m_HorizontalScrollbar.SetValueWithoutNotify(GetNormalized(0)); }
            if (m_VerticalScrollbar != null) { m_VerticalScrollbar.size = c.height > 0 ? Mathf.Clamp01(view.height / c.height) : 1f; m_VerticalScrollbar.SetValueWithoutNotify(GetNormalized(1)); }
        }

        public virtual void OnScroll(PointerEventData data) {
            if (!IsActive() || m_Content == null) return;
            Vector2 delta = data.scrollDelta;
            delta.y *= -1f;
            if (m_Vertical && !m_Horizontal) { if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y)) delta.y = delta.x; delta.x = 0; }
            if (m_Horizontal && !m_Vertical) { if (Mathf.Abs(delta.y) > Mathf.Abs(delta.x)) delta.x = delta.y; delta.y = 0; }
            // The wheel delta (up is positive) moves the content by delta * sensitivity, y flipped: wheel up shows what is above.
            MoveContent(new Vector3(m_Horizontal ? delta.x * m_ScrollSensitivity : 0f, m_Vertical ? delta.y * m_ScrollSensitivity : 0f, 0f));
            Clamp();
        }
        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { velocity = Vector2.zero; }
        public virtual void OnBeginDrag(PointerEventData eventData) {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null) return;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(View, eventData.position, eventData.pressEventCamera, out dragStartCursor);
            Vector3 cp = View.InverseTransformPoint(m_Content.position);
            dragStartContent = new Vector2(cp.x, cp.y);
            dragging = true;
        }
        public virtual void OnDrag(PointerEventData eventData) {
            if (!dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null) return;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(View, eventData.position, eventData.pressEventCamera, out Vector2 cursor)) return;
            Vector2 wanted = dragStartContent + (cursor - dragStartCursor);
            Vector3 now = View.InverseTransformPoint(m_Content.position);
            Vector3 d = new Vector3(m_Horizontal ? wanted.x - now.x : 0f, m_Vertical ? wanted.y - now.y : 0f, 0f);
            if (d.sqrMagnitude > 0f) MoveContent(d);
            // Dragging past an edge stops at it in this stub; with Elastic movement, Unity lets
            // the content go past the edge with resistance and springs it back after release.
            Clamp();
        }
        public virtual void OnEndDrag(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) dragging = false; }

        public virtual void Rebuild(CanvasUpdate executing) { }
        public virtual void LayoutComplete() { }
        public virtual void GraphicUpdateComplete() { }
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth { get { return -1f; } }
        public virtual float preferredWidth { get { return -1f; } }
        public virtual float flexibleWidth { get { return -1f; } }
        public virtual float minHeight { get { return -1f; } }
        public virtual float preferredHeight { get { return -1f; } }
        public virtual float flexibleHeight { get { return -1f; } }
        public virtual int layoutPriority { get { return -1; } }
        public virtual void SetLayoutHorizontal() { }
        public virtual void SetLayoutVertical() { }
    }
}
