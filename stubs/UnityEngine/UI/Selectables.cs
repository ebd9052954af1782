// Stand-in for the Unity engine: Selectable and its plain controls (Button, Toggle, ToggleGroup, Slider, Scrollbar), ColorBlock, Navigation, SpriteState.
// A control takes pointer events from the EventSystem (or a host/test dispatch) and fires its UnityEvents as Unity does.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
    [Serializable] public struct ColorBlock : IEquatable<ColorBlock> {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color selectedColor { get; set; }
        public Color disabledColor { get; set; }
        public float colorMultiplier { get; set; }
        public float fadeDuration { get; set; }
        public static ColorBlock defaultColorBlock { get {
            return new ColorBlock {
                normalColor = new Color32(255, 255, 255, 255), highlightedColor = new Color32(245, 245, 245, 255), pressedColor = new Color32(200, 200, 200, 255),
                selectedColor = new Color32(245, 245, 245, 255), disabledColor = new Color32(200, 200, 200, 128), colorMultiplier = 1f, fadeDuration = 0.1f
            };
        } }
        public bool Equals(ColorBlock o) { return normalColor == o.normalColor && highlightedColor == o.highlightedColor && pressedColor == o.pressedColor && selectedColor == o.selectedColor && disabledColor == o.disabledColor && colorMultiplier == o.colorMultiplier && fadeDuration == o.fadeDuration; }
        public override bool Equals(object obj) { return obj is ColorBlock o && Equals(o); }
        public override int GetHashCode() { return normalColor.GetHashCode() ^ pressedColor.GetHashCode(); }
        public static bool operator ==(ColorBlock a, ColorBlock b) { return a.Equals(b); }
        public static bool operator !=(ColorBlock a, ColorBlock b) { return !a.Equals(b); }
    }

    [Serializable] public struct SpriteState : IEquatable<SpriteState> {
        public Sprite highlightedSprite { get; set; }
        public Sprite pressedSprite { get; set; }
        public Sprite selectedSprite { get; set; }
        public Sprite disabledSprite { get; set; }
        public bool Equals(SpriteState o) { return highlightedSprite == o.highlightedSprite && pressedSprite == o.pressedSprite && selectedSprite == o.selectedSprite && disabledSprite == o.disabledSprite; }
    }

    /// <summary>
    /// Empty in this stub, unlike Unity's AnimationTriggers, which holds the trigger names (normal,
    /// highlighted, pressed, selected, disabled) that the Animation transition uses.
    /// </summary>
    [Serializable] public class AnimationTriggers {
    }

    [Serializable] public struct Navigation : IEquatable<Navigation> {
        [Flags] public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        public Mode mode { get; set; }
        public bool wrapAround { get; set; }
        public Selectable selectOnUp { get; set; }
        public Selectable selectOnDown { get; set; }
        public Selectable selectOnLeft { get; set; }
        public Selectable selectOnRight { get; set; }
        public static Navigation defaultNavigation { get { return new Navigation { mode = Mode.Automatic }; } }
        public bool Equals(Navigation o) { return mode == o.mode && selectOnUp == o.selectOnUp && selectOnDown == o.selectOnDown && selectOnLeft == o.selectOnLeft && selectOnRight == o.selectOnRight; }
    }

    [DisallowMultipleComponent, ExecuteAlways, SelectionBase]
    public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler {
        public enum Transition { None = 0, ColorTint = 1, SpriteSwap = 2, Animation = 3 }
        protected enum SelectionState { Normal = 0, Highlighted = 1, Pressed = 2, Selected = 3, Disabled = 4 }

        static readonly List<Selectable> selectables = new List<Selectable>();
        [Obsolete] public static List<Selectable> allSelectables { get { return new List<Selectable>(selectables); } }

        [SerializeField] Navigation m_Navigation = Navigation.defaultNavigation;
        [SerializeField] Transition m_Transition = Transition.ColorTint;
        [SerializeField] ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        [SerializeField] SpriteState m_SpriteState;
        [SerializeField] AnimationTriggers m_AnimationTriggers = new AnimationTriggers();
        [SerializeField] bool m_Interactable = true;
        [SerializeField] Graphic m_TargetGraphic;
        [NonSerializedClone] bool isPointerInside, isPointerDown, hasSelection;

        public Navigation navigation { get { return m_Navigation; } set { m_Navigation = value; } }
        public Transition transition { get { return m_Transition; } set { m_Transition = value; } }
        public ColorBlock colors { get { return m_Colors; } set { m_Colors = value; DoStateTransition(currentSelectionState, false); } }
        public Image image { get { return m_TargetGraphic as Image; } set { m_TargetGraphic = value; } }
        public bool interactable {
            get { return m_Interactable; }
            set {
                if (m_Interactable == value) return;
                m_Interactable = value;
                if (!value && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject) EventSystem.current.SetSelectedGameObject(null);
                DoStateTransition(currentSelectionState, false);
            }
        }

        protected override void Awake() { base.Awake(); if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>(); }
        protected override void OnEnable() { base.OnEnable(); if (!selectables.Contains(this)) selectables.Add(this); DoStateTransition(currentSelectionState, true); }
        protected override void OnDisable() { selectables.Remove(this); isPointerInside = isPointerDown = hasSelection = false; base.OnDisable(); }

        /// <summary>Interactable, and no CanvasGroup above forbids it.</summary>
        public virtual bool IsInteractable() { return m_Interactable && CanvasGroup.Allows(transform, false); }

        protected SelectionState currentSelectionState {
            get {
                if (!IsInteractable()) return SelectionState.Disabled;
                if (isPointerDown) return SelectionState.Pressed;
                if (hasSelection) return SelectionState.Selected;
                if (isPointerInside) return SelectionState.Highlighted;
                return SelectionState.Normal;
            }
        }
        protected bool IsHighlighted() { return IsActive() && IsInteractable() && isPointerInside && !isPointerDown && !hasSelection; }
        protected bool IsPressed() { return IsActive() && IsInteractable() && isPointerDown; }
        /// <summary>The colour tint goes to the target graphic's CanvasRenderer (its own colour is left alone, as in Unity).</summary>
        protected virtual void DoStateTransition(SelectionState state, bool instant) {
            // Only ColorTint does anything here. Unlike Unity, SpriteSwap sets no sprite from
            // m_SpriteState and Animation sets no Animator trigger, so those transitions leave the
            // control as it is.
            if (m_Transition != Transition.ColorTint || m_TargetGraphic == null) return;
            Color c = state == SelectionState.Disabled ? m_Colors.disabledColor : state == SelectionState.Pressed ? m_Colors.pressedColor
                : state == SelectionState.Selected ? m_Colors.selectedColor : state == SelectionState.Highlighted ? m_Colors.highlightedColor : m_Colors.normalColor;
            m_TargetGraphic.CrossFadeColor(c * m_Colors.colorMultiplier, instant ? 0f : m_Colors.fadeDuration, true, true);
        }
        void Refresh() { DoStateTransition(currentSelectionState, false); }

        // ---- navigation ----
        public Selectable FindSelectable(Vector3 dir) {
            dir = dir.normalized;
            Vector3 localDir = Quaternion.Inverse(transform.rotation) * dir;
            Vector3 from = transform.TransformPoint(EdgePoint(transform as RectTransform, localDir));
            bool wrap = m_Navigation.wrapAround && (m_Navigation.mode == Navigation.Mode.Vertical || m_Navigation.mode == Navigation.Mode.Horizontal);
            float bestScore = float.NegativeInfinity, bestFar = float.NegativeInfinity;
            Selectable best = null, bestWrap = null;
            foreach (Selectable s in selectables) {
                if (s == this || s == null || !s.IsInteractable() || s.navigation.mode == Navigation.Mode.None) continue;
                RectTransform rt = s.transform as RectTransform;
                Vector3 center = rt != null ? (Vector3)rt.rect.center : Vector3.zero;
                Vector3 d = s.transform.TransformPoint(center) - from;
                float dot = Vector3.Dot(dir, d);
                if (wrap && dot < 0f) { float far = -dot * d.sqrMagnitude; if (far > bestFar) { bestFar = far; bestWrap = s; } continue; }
                if (dot <= 0f) continue;
                float score = dot / d.sqrMagnitude; // nearer and straighter ahead is better
                if (score > bestScore) { bestScore = score; best = s; }
            }
            return best ?? bestWrap;
        }
        static Vector3 EdgePoint(RectTransform rect, Vector2 dir) {
            if (rect == null) return Vector3.zero;
            if (dir != Vector2.zero) dir /= Mathf.Max(Mathf.Abs(dir.x), Mathf.Abs(dir.y));
            Rect r = rect.rect;
            return r.center + Vector2.Scale(r.size, dir * 0.5f);
        }
        Selectable Find(Navigation.Mode axis, Selectable explicitTarget, Vector3 localDir) {
            if (m_Navigation.mode == Navigation.Mode.Explicit) return explicitTarget;
            if ((m_Navigation.mode & axis) != 0) return FindSelectable(transform.rotation * localDir);
            return null;
        }
        public virtual Selectable FindSelectableOnLeft() { return Find(Navigation.Mode.Horizontal, m_Navigation.selectOnLeft, Vector3.left); }
        public virtual Selectable FindSelectableOnRight() { return Find(Navigation.Mode.Horizontal, m_Navigation.selectOnRight, Vector3.right); }
        public virtual Selectable FindSelectableOnUp() { return Find(Navigation.Mode.Vertical, m_Navigation.selectOnUp, Vector3.up); }
        public virtual Selectable FindSelectableOnDown() { return Find(Navigation.Mode.Vertical, m_Navigation.selectOnDown, Vector3.down); }
        public virtual void OnMove(AxisEventData eventData) {
            Selectable next = null;
            switch (eventData.moveDir) {
                case MoveDirection.Left: next = FindSelectableOnLeft(); break;
                case MoveDirection.Right: next = FindSelectableOnRight(); break;
                case MoveDirection.Up: next = FindSelectableOnUp(); break;
                case MoveDirection.Down: next = FindSelectableOnDown(); break;
            }
            if (next != null && next.IsActive()) { eventData.selectedObject = next.gameObject; eventData.Use(); }
        }

        // ---- pointer and selection ----
        public virtual void Select() {
            EventSystem es = EventSystem.current;
            if (es == null || es.alreadySelecting) return;
            es.SetSelectedGameObject(gameObject);
        }
        public virtual void OnPointerDown(PointerEventData eventData) {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (IsInteractable() && m_Navigation.mode != Navigation.Mode.None && EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            isPointerDown = true; Refresh();
        }
        public virtual void OnPointerUp(PointerEventData eventData) { if (eventData.button != PointerEventData.InputButton.Left) return; isPointerDown = false; Refresh(); }
        public virtual void OnPointerEnter(PointerEventData eventData) { isPointerInside = true; Refresh(); }
        public virtual void OnPointerExit(PointerEventData eventData) { isPointerInside = false; Refresh(); }
        public virtual void OnSelect(BaseEventData eventData) { hasSelection = true; Refresh(); }
        public virtual void OnDeselect(BaseEventData eventData) { hasSelection = false; Refresh(); }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        [SerializeField, NonSerializedClone] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }
        void Press() { if (IsActive() && IsInteractable()) m_OnClick.Invoke(); }
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) Press(); }
        /// <summary>
        /// Only fires onClick. On submit, Unity's Button also shows the pressed state and then
        /// fades back to the current state over fadeDuration in a coroutine.
        /// </summary>
        public virtual void OnSubmit(BaseEventData eventData) { Press(); }
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler, ICanvasElement {
        public enum ToggleTransition { None = 0, Fade = 1 }
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        [SerializeField] bool m_IsOn;
        [SerializeField] ToggleGroup m_Group;
        public Graphic graphic;
        [NonSerializedClone] public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn { get { return m_IsOn; } set { Set(value, true); } }
        public void SetIsOnWithoutNotify(bool value) { Set(value, false); }
        public ToggleGroup group {
            get { return m_Group; }
            set { if (m_Group != null) m_Group.UnregisterToggle(this); m_Group = value; if (m_Group != null && IsActive()) { m_Group.RegisterToggle(this); if (m_IsOn) m_Group.NotifyToggleOn(this); } }
        }
        protected override void OnEnable() {
            base.OnEnable();
            if (m_Group != null) { m_Group.RegisterToggle(this); if (m_IsOn) m_Group.NotifyToggleOn(this, false); }
            ShowGraphic();
        }
        protected override void OnDisable() { if (m_Group != null) m_Group.UnregisterToggle(this); base.OnDisable(); }

        void Set(bool value, bool notify) {
            if (m_IsOn == value) return;
            bool old = m_IsOn;
            m_IsOn = value;
            if (m_Group != null && m_Group.isActiveAndEnabled && IsActive()) {
                if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff)) { m_IsOn = true; m_Group.NotifyToggleOn(this, notify); }
            }
            ShowGraphic();
            if (notify && old != m_IsOn) onValueChanged.Invoke(m_IsOn);
        }
        /// <summary>
        /// Sets the alpha at once, with no fade. Unity's Toggle instead cross-fades the alpha over
        /// a short duration when its toggleTransition is Fade.
        /// </summary>
        void ShowGraphic() { if (graphic != null) graphic.canvasRenderer.SetAlpha(m_IsOn ? 1f : 0f); }
        void InternalToggle() { if (IsActive() && IsInteractable()) isOn = !isOn; }
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) InternalToggle(); }
        public virtual void OnSubmit(BaseEventData eventData) { InternalToggle(); }
        public virtual void Rebuild(CanvasUpdate executing) { }
        public virtual void LayoutComplete() { }
        public virtual void GraphicUpdateComplete() { }
    }

    [DisallowMultipleComponent]
    public class ToggleGroup : UIBehaviour {
        [SerializeField] bool m_AllowSwitchOff;
        [NonSerializedClone] readonly List<Toggle> toggles = new List<Toggle>();
        public bool allowSwitchOff { get { return m_AllowSwitchOff; } set { m_AllowSwitchOff = value; } }

        protected override void Start() { EnsureValidState(); base.Start(); }
        public void RegisterToggle(Toggle toggle) { if (!toggles.Contains(toggle)) toggles.Add(toggle); }
        public void UnregisterToggle(Toggle toggle) { toggles.Remove(toggle); }
        /// <summary>Turns the other toggles of the group off (with their events when sendCallback).</summary>
        public void NotifyToggleOn(Toggle toggle, bool sendCallback = true) {
            // Nothing here checks that toggle is registered. Unity's ToggleGroup throws
            // ArgumentException when the toggle is null or not in the group.
            foreach (Toggle t in toggles.ToArray()) {
                if (t == toggle) continue;
                if (sendCallback) t.isOn = false; else t.SetIsOnWithoutNotify(false);
            }
        }
        public void EnsureValidState() {
            if (!m_AllowSwitchOff && !AnyTogglesOn() && toggles.Count != 0) { toggles[0].isOn = true; NotifyToggleOn(toggles[0]); }
            Toggle[] on = ActiveToggles().ToArray();
            for (int i = 1; i < on.Length; i++) on[i].isOn = false;
        }
        public bool AnyTogglesOn() { return toggles.Any(t => t != null && t.isOn); }
        public IEnumerable<Toggle> ActiveToggles() { return toggles.Where(t => t != null && t.isOn); }
    }

    public class Slider : Selectable, IDragHandler, IInitializePotentialDragHandler, ICanvasElement {
        public enum Direction { LeftToRight = 0, RightToLeft = 1, BottomToTop = 2, TopToBottom = 3 }
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        [SerializeField] RectTransform m_FillRect, m_HandleRect;
        [SerializeField] Direction m_Direction;
        [SerializeField] float m_MinValue, m_MaxValue = 1f, m_Value;
        [SerializeField] bool m_WholeNumbers;
        [SerializeField, NonSerializedClone] SliderEvent m_OnValueChanged = new SliderEvent();

        public Direction direction { get { return m_Direction; } set { m_Direction = value; } }
        public float minValue { get { return m_MinValue; } set { m_MinValue = value; Set(m_Value, true); } }
        public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; Set(m_Value, true); } }
        public virtual float value { get { return m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; } set { Set(value, true); } }
        public float normalizedValue {
            get { return Mathf.Approximately(m_MinValue, m_MaxValue) ? 0f : Mathf.InverseLerp(m_MinValue, m_MaxValue, value); }
            set { this.value = Mathf.Lerp(m_MinValue, m_MaxValue, value); }
        }
        public SliderEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public virtual void SetValueWithoutNotify(float input) { Set(input, false); }

        float Clamp(float v) {
            float lo = Mathf.Min(m_MinValue, m_MaxValue), hi = Mathf.Max(m_MinValue, m_MaxValue);
            v = Mathf.Clamp(v, lo, hi);
            return m_WholeNumbers ? Mathf.Round(v) : v;
        }
        protected virtual void Set(float input, bool sendCallback) {
            float v = Clamp(input);
            if (m_Value == v) return;
            // Only stores the value. Unlike Unity, nothing repositions or resizes the fill and
            // handle rects, which this stub reads only to find the drag area.
            m_Value = v;
            if (sendCallback) m_OnValueChanged.Invoke(v);
        }
        int Axis { get { return m_Direction == Direction.LeftToRight || m_Direction == Direction.RightToLeft ? 0 : 1; } }
        bool Reversed { get { return m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom; } }
        /// <summary>The value follows the pointer along the slider's rect (the fill area's parent when there is one).</summary>
        void UpdateDrag(PointerEventData eventData, Camera cam) {
            // With neither a handle parent nor a fill parent, this stub falls back to the slider's
            // own rect. Unity's Slider ignores the drag in that case.
            RectTransform area = m_HandleRect != null && m_HandleRect.parent is RectTransform hp ? hp : m_FillRect != null && m_FillRect.parent is RectTransform fp ? fp : transform as RectTransform;
            if (area == null || !RectTransformUtility.ScreenPointToLocalPointInRectangle(area, eventData.position, cam, out Vector2 local)) return;
            Rect r = area.rect;
            float t = Mathf.Clamp01((local[Axis] - r.min[Axis]) / Mathf.Max(1e-6f, r.size[Axis]));
            normalizedValue = Reversed ? 1f - t : t;
        }
        public override void OnPointerDown(PointerEventData eventData) {
            if (!IsActive() || !IsInteractable() || eventData.button != PointerEventData.InputButton.Left) return;
            base.OnPointerDown(eventData);
            // Always jumps to the pointer. When the press lands on the handle, Unity's Slider
            // skips the jump and keeps the grab offset for the drag.
            UpdateDrag(eventData, eventData.pressEventCamera);
        }
        public virtual void OnDrag(PointerEventData eventData) { if (IsActive() && IsInteractable() && eventData.button == PointerEventData.InputButton.Left) UpdateDrag(eventData, eventData.pressEventCamera); }
        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { eventData.useDragThreshold = false; }
        public override void OnMove(AxisEventData eventData) {
            if (!IsActive() || !IsInteractable()) { base.OnMove(eventData); return; }
            float step = m_WholeNumbers ? 1f : (m_MaxValue - m_MinValue) * 0.1f;
            bool horizontal = Axis == 0;
            switch (eventData.moveDir) {
                case MoveDirection.Left: if (horizontal && FindSelectableOnLeft() == null) Set(value + (Reversed ? step : -step), true); else base.OnMove(eventData); break;
                case MoveDirection.Right: if (horizontal && FindSelectableOnRight() == null) Set(value + (Reversed ? -step : step), true); else base.OnMove(eventData); break;
                case MoveDirection.Up: if (!horizontal && FindSelectableOnUp() == null) Set(value + (Reversed ? -step : step), true); else base.OnMove(eventData); break;
                case MoveDirection.Down: if (!horizontal && FindSelectableOnDown() == null) Set(value + (Reversed ? step : -step), true); else base.OnMove(eventData); break;
            }
        }
        public virtual void Rebuild(CanvasUpdate executing) { }
        public virtual void LayoutComplete() { }
        public virtual void GraphicUpdateComplete() { }
    }

    /// <summary>
    /// There is no OnMove override here, so arrow keys only navigate. Unity's Scrollbar steps its
    /// value along its axis when no selectable lies in that direction.
    /// </summary>
    public class Scrollbar : Selectable, IBeginDragHandler, IDragHandler, IInitializePotentialDragHandler, ICanvasElement {
        public enum Direction { LeftToRight = 0, RightToLeft = 1, BottomToTop = 2, TopToBottom = 3 }
        [Serializable] public class ScrollEvent : UnityEvent<float> { }
        [SerializeField] RectTransform m_HandleRect;
        [SerializeField] Direction m_Direction;
        [SerializeField] float m_Value, m_Size = 0.2f;
        [SerializeField] int m_NumberOfSteps;
        [SerializeField, NonSerializedClone] ScrollEvent m_OnValueChanged = new ScrollEvent();

        public Direction direction { get { return m_Direction; } set { m_Direction = value; } }
        public float value {
            get { float v = m_Value; if (m_NumberOfSteps > 1) v = Mathf.Round(v * (m_NumberOfSteps - 1)) / (m_NumberOfSteps - 1); return v; }
            set { Set(value, true); }
        }
        public float size { get { return m_Size; } set { m_Size = Mathf.Clamp01(value); } }
        public ScrollEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public virtual void SetValueWithoutNotify(float input) { Set(input, false); }

        void Set(float input, bool sendCallback) {
            float old = value;
            // As in Slider, the value is stored, but the handle rect is never moved or resized to
            // match value and size, unlike Unity.
            m_Value = Mathf.Clamp01(input);
            if (sendCallback && old != value) m_OnValueChanged.Invoke(value);
        }
        int Axis { get { return m_Direction == Direction.LeftToRight || m_Direction == Direction.RightToLeft ? 0 : 1; } }
        bool Reversed { get { return m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom; } }
        void UpdateDrag(PointerEventData eventData) {
            RectTransform area = m_HandleRect != null && m_HandleRect.parent is RectTransform hp ? hp : transform as RectTransform;
            if (area == null || !RectTransformUtility.ScreenPointToLocalPointInRectangle(area, eventData.position, eventData.pressEventCamera, out Vector2 local)) return;
            Rect r = area.rect;
            float free = r.size[Axis] * (1f - m_Size);
            if (free <= 0f) return;
            float t = Mathf.Clamp01((local[Axis] - r.min[Axis] - r.size[Axis] * m_Size * 0.5f) / free);
            Set(Reversed ? 1f - t : t, true);
        }
        /// <summary>
        /// Jumps the value to the pointer on press. Unity's Scrollbar instead pages toward the
        /// pointer in repeated steps while the button is held, unless the press hits the handle.
        /// </summary>
        public override void OnPointerDown(PointerEventData eventData) { base.OnPointerDown(eventData); if (IsActive() && IsInteractable() && eventData.button == PointerEventData.InputButton.Left) UpdateDrag(eventData); }
        /// <summary>
        /// Empty here. At drag start, Unity's Scrollbar records the grab offset within the handle,
        /// so dragging does not snap the handle's centre to the pointer as UpdateDrag does.
        /// </summary>
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData) { if (IsActive() && IsInteractable() && eventData.button == PointerEventData.InputButton.Left) UpdateDrag(eventData); }
        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { eventData.useDragThreshold = false; }
        public virtual void Rebuild(CanvasUpdate executing) { }
        public virtual void LayoutComplete() { }
        public virtual void GraphicUpdateComplete() { }
    }
}

namespace UnityEngine {
    [AttributeUsage(AttributeTargets.Class)] public sealed class SelectionBaseAttribute : Attribute { }
}
