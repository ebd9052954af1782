// Stand-in for the Unity engine: UnityEngine.EventSystems (event data, handler interfaces, ExecuteEvents, EventSystem, input modules, raycasters, EventTrigger).
// The StandaloneInputModule turns the host's Input (mouse position and buttons, wheel, keys) into pointer events on the UI under the mouse;
// a host or test can also dispatch pointer events to a GameObject directly (EventSystem.DispatchPointer / Click).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.EventSystems {
    /// <summary>
    /// Imitates Unity's event system. ExecuteEvents calls the active, enabled handler components of
    /// an object, or of the first ancestor that has any, and logs handler exceptions instead of
    /// letting them propagate. Each frame the current EventSystem reuses or picks its first active,
    /// supported input module. The StandaloneInputModule raycasts all registered raycasters at the
    /// mouse, takes the first hit, and turns button transitions into pointer calls, keeping one
    /// PointerEventData per button between frames. Selection goes through SetSelectedGameObject,
    /// which sends deselect before select and refuses re-entrant calls.
    /// </summary>
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IInitializePotentialDragHandler : IEventSystemHandler { void OnInitializePotentialDrag(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }
    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }
    public interface IUpdateSelectedHandler : IEventSystemHandler { void OnUpdateSelected(BaseEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface IMoveHandler : IEventSystemHandler { void OnMove(AxisEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
    public interface ICancelHandler : IEventSystemHandler { void OnCancel(BaseEventData eventData); }

    public enum MoveDirection { Left = 0, Up = 1, Right = 2, Down = 3, None = 4 }
    public enum EventHandle { Used = 0, Unused = 1 }

    public abstract class AbstractEventData {
        protected bool m_Used;
        public virtual bool used { get { return m_Used; } }
        public virtual void Use() { m_Used = true; }
        public virtual void Reset() { m_Used = false; }
    }

    public class BaseEventData : AbstractEventData {
        readonly EventSystem system;
        public BaseEventData(EventSystem eventSystem) { system = eventSystem; }
        public GameObject selectedObject { get { return system?.currentSelectedGameObject; } set { system?.SetSelectedGameObject(value, this); } }
    }

    public class AxisEventData : BaseEventData {
        public AxisEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 moveVector { get; set; }
        public MoveDirection moveDir { get; set; }
    }

    public class PointerEventData : BaseEventData {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }
        public enum FramePressState { Pressed = 0, Released = 1, PressedAndReleased = 2, NotChanged = 3 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { eligibleForClick = false; pointerId = -1; useDragThreshold = true; }

        public List<GameObject> hovered = new List<GameObject>();
        public GameObject pointerEnter { get; set; }
        public GameObject lastPress { get; private set; }
        GameObject press;
        public GameObject pointerPress { get { return press; } set { if (press == value) return; lastPress = press; press = value; } }
        public GameObject rawPointerPress { get; set; }
        public GameObject pointerDrag { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
        public RaycastResult pointerPressRaycast { get; set; }
        public bool eligibleForClick { get; set; }
        public int pointerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public Vector3 worldPosition { get; set; }
        public Vector3 worldNormal { get; set; }
        public float clickTime { get; set; }
        public int clickCount { get; set; }
        public Vector2 scrollDelta { get; set; }
        public bool useDragThreshold { get; set; }
        public bool dragging { get; set; }
        public InputButton button { get; set; }
        public Camera pressEventCamera { get { return pointerPressRaycast.module != null ? pointerPressRaycast.module.eventCamera : null; } }
        public bool IsPointerMoving() { return delta.sqrMagnitude > 0f; }
        public override string ToString() { return "Position: " + position + " button: " + button + " pointerEnter: " + pointerEnter + " pointerPress: " + pointerPress; }
    }

    public struct RaycastResult {
        GameObject target;
        public GameObject gameObject { get { return target; } set { target = value; } }
        public BaseRaycaster module;
        public float distance;
        public float index;
        public int depth;
        public int sortingLayer;
        public int sortingOrder;
        public Vector3 worldPosition;
        public Vector3 worldNormal;
        public Vector2 screenPosition;
        public int displayIndex;
        public bool isValid { get { return module != null && target != null; } }
        public void Clear() { this = default(RaycastResult); }
        public override string ToString() { return isValid ? "Name: " + target.name + " depth: " + depth + " sortingOrder: " + sortingOrder : ""; }
    }

    public static class ExecuteEvents {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);
        public static T ValidateEventData<T>(BaseEventData data) where T : class {
            if (!(data is T t)) throw new ArgumentException("Invalid type: " + data.GetType() + " passed to event expecting " + typeof(T));
            return t;
        }

        public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get; } = (h, d) => h.OnPointerEnter(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IPointerExitHandler> pointerExitHandler { get; } = (h, d) => h.OnPointerExit(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, d) => h.OnPointerDown(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = (h, d) => h.OnPointerUp(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, d) => h.OnPointerClick(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IInitializePotentialDragHandler> initializePotentialDrag { get; } = (h, d) => h.OnInitializePotentialDrag(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IBeginDragHandler> beginDragHandler { get; } = (h, d) => h.OnBeginDrag(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IDragHandler> dragHandler { get; } = (h, d) => h.OnDrag(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IEndDragHandler> endDragHandler { get; } = (h, d) => h.OnEndDrag(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IDropHandler> dropHandler { get; } = (h, d) => h.OnDrop(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IScrollHandler> scrollHandler { get; } = (h, d) => h.OnScroll(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IUpdateSelectedHandler> updateSelectedHandler { get; } = (h, d) => h.OnUpdateSelected(d);
        public static EventFunction<ISelectHandler> selectHandler { get; } = (h, d) => h.OnSelect(d);
        public static EventFunction<IDeselectHandler> deselectHandler { get; } = (h, d) => h.OnDeselect(d);
        public static EventFunction<IMoveHandler> moveHandler { get; } = (h, d) => h.OnMove(ValidateEventData<AxisEventData>(d));
        public static EventFunction<ISubmitHandler> submitHandler { get; } = (h, d) => h.OnSubmit(d);
        public static EventFunction<ICancelHandler> cancelHandler { get; } = (h, d) => h.OnCancel(d);

        /// <summary>The handlers of type T among the active, enabled components of the object.</summary>
        static List<T> Handlers<T>(GameObject go) where T : IEventSystemHandler {
            var list = new List<T>();
            if (go == null || !go.activeInHierarchy) return list;
            foreach (Component c in go.GetComponents<Component>())
                if (c is T h && (!(c is Behaviour b) || b.isActiveAndEnabled)) list.Add(h);
            return list;
        }

        /// <summary>Calls the event on every handler of the object; true when at least one handled it.</summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler {
            List<T> handlers = Handlers<T>(target);
            foreach (T h in handlers) {
                try { functor(h, eventData); }
                catch (Exception e) { Debug.LogException(e); }
            }
            return handlers.Count > 0;
        }
        /// <summary>Sends the event to the first object up the hierarchy that handles it, and returns that object.</summary>
        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler {
            for (Transform t = root != null ? root.transform : null; t != null; t = t.parent)
                if (Execute(t.gameObject, eventData, callbackFunction)) return t.gameObject;
            return null;
        }
        public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler { return Handlers<T>(go).Count > 0; }
        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler {
            for (Transform t = root != null ? root.transform : null; t != null; t = t.parent)
                if (CanHandleEvent<T>(t.gameObject)) return t.gameObject;
            return null;
        }
    }

    public abstract class UIBehaviour : MonoBehaviour {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        public virtual bool IsActive() { return isActiveAndEnabled; }
        public bool IsDestroyed() { return this == null; }
        protected virtual void OnRectTransformDimensionsChange() { }
        protected virtual void OnTransformParentChanged() { }
        protected virtual void OnCanvasGroupChanged() { }
        protected virtual void OnCanvasHierarchyChanged() { }
    }

    /// <summary>Which pointer event the host dispatches to an object.</summary>
    public enum PointerEventKind { Enter, Exit, Down, Up, Click, BeginDrag, Drag, EndDrag, Drop, Scroll }

    public class EventSystem : UIBehaviour {
        static readonly List<EventSystem> systems = new List<EventSystem>();
        public static EventSystem current {
            get { return systems.Count > 0 ? systems[0] : null; }
            // A system that is not registered is silently ignored here, whereas Unity logs an
            // error when current is set to an unknown EventSystem.
            set { int i = systems.IndexOf(value); if (i > 0) { systems.RemoveAt(i); systems.Insert(0, value); } }
        }
        /// <summary>Stand-in only: when set, IsPointerOverGameObject returns this (the host says whether the pointer is over its UI).</summary>
        public static bool? PointerOverUI;

        [SerializeField] GameObject m_FirstSelected;
        [SerializeField] bool m_sendNavigationEvents = true;
        [SerializeField] int m_DragThreshold = 10;
        [NonSerializedClone] GameObject selected;
        [NonSerializedClone] BaseInputModule module;
        [NonSerializedClone] internal GameObject dispatchedHover;

        public GameObject currentSelectedGameObject { get { return selected; } }
        [Obsolete] public GameObject lastSelectedGameObject { get { return null; } }
        public bool sendNavigationEvents { get { return m_sendNavigationEvents; } set { m_sendNavigationEvents = value; } }
        public int pixelDragThreshold { get { return m_DragThreshold; } set { m_DragThreshold = value; } }
        public bool alreadySelecting { get; private set; }
        /// <summary>
        /// Always true in this stub; Unity reports whether the application currently has focus.
        /// </summary>
        public bool isFocused { get { return true; } }

        protected override void OnEnable() { base.OnEnable(); if (!systems.Contains(this)) systems.Add(this); }
        protected override void OnDisable() { systems.Remove(this); if (module != null) { module.DeactivateModule(); module = null; } base.OnDisable(); }
        protected override void Start() { base.Start(); if (m_FirstSelected != null && selected == null) SetSelectedGameObject(m_FirstSelected); }

        public void UpdateModules() { module = GetComponents<BaseInputModule>().FirstOrDefault(m => m.IsActive() && m.IsModuleSupported()); }

        protected virtual void Update() {
            if (current != this) return;
            if (module == null || !module.IsActive()) { UpdateModules(); module?.ActivateModule(); }
            module?.Process();
        }

        public void SetSelectedGameObject(GameObject selected) { SetSelectedGameObject(selected, new BaseEventData(this)); }
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer) {
            if (alreadySelecting) { Debug.LogError("Attempting to select " + selected + " while already selecting an object."); return; }
            if (pointer == null) pointer = new BaseEventData(this);
            alreadySelecting = true;
            try {
                if (selected == this.selected) return;
                ExecuteEvents.Execute(this.selected, pointer, ExecuteEvents.deselectHandler);
                this.selected = selected;
                ExecuteEvents.Execute(this.selected, pointer, ExecuteEvents.selectHandler);
            }
            finally { alreadySelecting = false; }
        }

        public bool IsPointerOverGameObject() { return IsPointerOverGameObject(-1); }
        public bool IsPointerOverGameObject(int pointerId) {
            if (PointerOverUI.HasValue) return PointerOverUI.Value;
            if (dispatchedHover != null && dispatchedHover.activeInHierarchy) return true;
            var results = new List<RaycastResult>();
            RaycastAll(new PointerEventData(this) { position = Input.mousePosition }, results);
            return results.Count > 0;
        }

        /// <summary>Raycasts every active raycaster (GraphicRaycaster: the UI under the point), nearest and topmost first.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) {
            raycastResults.Clear();
            foreach (BaseRaycaster r in BaseRaycaster.active.ToArray())
                if (r != null && r.IsActive()) r.Raycast(eventData, raycastResults);
            // Unlike Unity's comparer, the event cameras' depths are never compared, and sorting
            // layers are ordered by raw layer ID rather than by their place in the layer order.
            List<RaycastResult> sorted = raycastResults
                .OrderByDescending(x => x.module != null ? x.module.sortOrderPriority : 0)
                .ThenByDescending(x => x.module != null ? x.module.renderOrderPriority : 0)
                .ThenByDescending(x => x.sortingLayer).ThenByDescending(x => x.sortingOrder)
                .ThenByDescending(x => x.depth).ThenBy(x => x.distance).ThenBy(x => x.index).ToList();
            raycastResults.Clear();
            raycastResults.AddRange(sorted);
        }

        // ---- host / test dispatch ----
        /// <summary>Stand-in only: sends one pointer event to the target (click, down and up go up the hierarchy to their handler, as Unity's input module does).</summary>
        public PointerEventData DispatchPointer(GameObject target, PointerEventKind kind, PointerEventData.InputButton button = PointerEventData.InputButton.Left) {
            // Each call builds fresh event data with clickCount 1, so nothing carries over between
            // calls: a Click dispatched alone still reaches the click handler without a prior
            // Down, while Unity's module clicks only after a press on the same handler.
            var data = new PointerEventData(this) { button = button, pointerId = -1 - (int)button, position = ScreenCenter(target), clickCount = 1, clickTime = Time.unscaledTime, eligibleForClick = true };
            data.pressPosition = data.position;
            data.pointerCurrentRaycast = data.pointerPressRaycast = new RaycastResult { gameObject = target, screenPosition = data.position };
            data.pointerEnter = target; data.rawPointerPress = target;
            switch (kind) {
                case PointerEventKind.Enter: dispatchedHover = target; ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerEnterHandler); break;
                case PointerEventKind.Exit: if (dispatchedHover == target) dispatchedHover = null; ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerExitHandler); break;
                case PointerEventKind.Down:
                    GameObject pressed = ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerDownHandler) ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
                    // Deselects only when no select handler lies above the target, so pressing
                    // another selectable keeps the old selection, unlike Unity's module, which
                    // clears it whenever the pressed object's select handler differs from the
                    // current selection.
                    if (ExecuteEvents.GetEventHandler<ISelectHandler>(target) == null) SetSelectedGameObject(null, data);
                    data.pointerPress = pressed; break;
                case PointerEventKind.Up: data.pointerPress = ExecuteEvents.GetEventHandler<IPointerUpHandler>(target); ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler); break;
                case PointerEventKind.Click: data.pointerPress = ExecuteEvents.GetEventHandler<IPointerClickHandler>(target); ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerClickHandler); break;
                case PointerEventKind.BeginDrag: data.dragging = true; data.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(target); ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.beginDragHandler); break;
                case PointerEventKind.Drag: data.dragging = true; data.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(target); ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.dragHandler); break;
                case PointerEventKind.EndDrag: data.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(target); ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.endDragHandler); break;
                case PointerEventKind.Drop: ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.dropHandler); break;
                case PointerEventKind.Scroll: ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.scrollHandler); break;
            }
            return data;
        }
        /// <summary>Stand-in only: a whole click on the target (down, up, click), as a user's mouse click on it would give.</summary>
        public void Click(GameObject target, PointerEventData.InputButton button = PointerEventData.InputButton.Left) {
            DispatchPointer(target, PointerEventKind.Down, button);
            DispatchPointer(target, PointerEventKind.Up, button);
            DispatchPointer(target, PointerEventKind.Click, button);
        }
        static Vector2 ScreenCenter(GameObject target) {
            if (target != null && target.transform is RectTransform rt) {
                Vector3 w = rt.TransformPoint(rt.rect.center);
                return RectTransformUtility.WorldToScreenPoint(null, w);
            }
            return Input.mousePosition;
        }
        public override string ToString() { return "EventSystem selected: " + selected; }
    }

    // ---- raycasters ----
    public abstract class BaseRaycaster : UIBehaviour {
        internal static readonly List<BaseRaycaster> active = new List<BaseRaycaster>();
        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
        public abstract Camera eventCamera { get; }
        public virtual int sortOrderPriority { get { return int.MinValue; } }
        public virtual int renderOrderPriority { get { return int.MinValue; } }
        protected override void OnEnable() { base.OnEnable(); if (!active.Contains(this)) active.Add(this); }
        protected override void OnDisable() { active.Remove(this); base.OnDisable(); }
    }

    // ---- input modules ----
    [RequireComponent(typeof(EventSystem))]
    public abstract class BaseInputModule : UIBehaviour {
        protected List<RaycastResult> m_RaycastResultCache = new List<RaycastResult>();
        protected EventSystem eventSystem { get { return GetComponent<EventSystem>(); } }
        public abstract void Process();
        public virtual bool IsModuleSupported() { return true; }
        public virtual void ActivateModule() { }
        public virtual void DeactivateModule() { }
        public virtual bool IsPointerOverGameObject(int pointerId) { return false; }
        protected static RaycastResult FindFirstRaycast(List<RaycastResult> candidates) {
            foreach (RaycastResult r in candidates) if (r.gameObject != null) return r;
            return new RaycastResult();
        }
        /// <summary>Exit on the objects left, enter on the objects newly under the pointer (each up to the common ancestor).</summary>
        protected void HandlePointerExitAndEnter(PointerEventData data, GameObject newEnterTarget) {
            if (data.pointerEnter == newEnterTarget && newEnterTarget != null) return;
            var newChain = new List<GameObject>();
            for (Transform t = newEnterTarget != null ? newEnterTarget.transform : null; t != null; t = t.parent) newChain.Add(t.gameObject);
            foreach (GameObject g in data.hovered.ToArray())
                if (!newChain.Contains(g)) { if (g != null) ExecuteEvents.Execute(g, data, ExecuteEvents.pointerExitHandler); data.hovered.Remove(g); }
            data.pointerEnter = newEnterTarget;
            // Enter goes from the outermost new object down to the target, and exit follows the
            // order objects were hovered, whereas Unity walks from the target up toward the common
            // ancestor for both.
            for (int i = newChain.Count - 1; i >= 0; i--)
                if (!data.hovered.Contains(newChain[i])) { data.hovered.Add(newChain[i]); ExecuteEvents.Execute(newChain[i], data, ExecuteEvents.pointerEnterHandler); }
        }
    }

    public abstract class PointerInputModule : BaseInputModule {
        public const int kMouseLeftId = -1, kMouseRightId = -2, kMouseMiddleId = -3, kFakeTouchesId = -4;
        protected Dictionary<int, PointerEventData> m_PointerData = new Dictionary<int, PointerEventData>();
        protected bool GetPointerData(int id, out PointerEventData data, bool create) {
            if (!m_PointerData.TryGetValue(id, out data) && create) { data = new PointerEventData(eventSystem) { pointerId = id }; m_PointerData[id] = data; return true; }
            return false;
        }
        protected PointerEventData GetLastPointerEventData(int id) { m_PointerData.TryGetValue(id, out PointerEventData d); return d; }
        protected void RemovePointerData(PointerEventData data) { m_PointerData.Remove(data.pointerId); }
        /// <summary>
        /// Non-negative ids, such as touch ids, are mapped to the left-mouse pointer here, while
        /// Unity looks up the given id itself.
        /// </summary>
        public override bool IsPointerOverGameObject(int pointerId) { PointerEventData d = GetLastPointerEventData(pointerId < 0 ? pointerId : kMouseLeftId); return d != null && d.pointerEnter != null; }
        protected void ClearSelection() {
            foreach (PointerEventData d in m_PointerData.Values) HandlePointerExitAndEnter(d, null);
            m_PointerData.Clear();
            eventSystem.SetSelectedGameObject(null, new BaseEventData(eventSystem));
        }
        protected void DeselectIfSelectionChanged(GameObject currentOverGo, BaseEventData pointerEvent) {
            if (ExecuteEvents.GetEventHandler<ISelectHandler>(currentOverGo) != eventSystem.currentSelectedGameObject)
                eventSystem.SetSelectedGameObject(null, pointerEvent);
        }
    }

    public class StandaloneInputModule : PointerInputModule {
        [SerializeField] string m_HorizontalAxis = "Horizontal", m_VerticalAxis = "Vertical", m_SubmitButton = "Submit", m_CancelButton = "Cancel";
        [SerializeField] float m_InputActionsPerSecond = 10, m_RepeatDelay = 0.5f;
        [SerializeField] bool m_ForceModuleActive;

        public override void Process() {
            EventSystem es = eventSystem;
            if (es == null) return;
            if (es.currentSelectedGameObject != null)
                ExecuteEvents.Execute(es.currentSelectedGameObject, new BaseEventData(es), ExecuteEvents.updateSelectedHandler);
            ProcessMouse(es);
            if (es.sendNavigationEvents) ProcessKeys(es);
        }

        void ProcessKeys(EventSystem es) {
            GameObject sel = es.currentSelectedGameObject;
            if (sel == null) return;
            Vector2 move = Vector2.zero;
            // Moves come only from a fresh arrow-key press. The axis-name, actions-per-second and
            // repeat-delay fields are never read, so a held key does not repeat, unlike Unity,
            // which reads the named axes and repeats at that rate.
            if (Input.GetKeyDown(KeyCode.LeftArrow)) move.x = -1; else if (Input.GetKeyDown(KeyCode.RightArrow)) move.x = 1;
            if (Input.GetKeyDown(KeyCode.UpArrow)) move.y = 1; else if (Input.GetKeyDown(KeyCode.DownArrow)) move.y = -1;
            if (move != Vector2.zero) {
                var axis = new AxisEventData(es) { moveVector = move, moveDir = Mathf.Abs(move.x) > Mathf.Abs(move.y) ? (move.x > 0 ? MoveDirection.Right : MoveDirection.Left) : (move.y > 0 ? MoveDirection.Up : MoveDirection.Down) };
                ExecuteEvents.Execute(sel, axis, ExecuteEvents.moveHandler);
            }
            // Return, KeypadEnter and Escape are checked directly as well as the named buttons,
            // whereas Unity's module reads only the named Submit and Cancel buttons.
            if (Input.GetButtonDown(m_SubmitButton) || Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
                ExecuteEvents.Execute(es.currentSelectedGameObject, new BaseEventData(es), ExecuteEvents.submitHandler);
            if (Input.GetButtonDown(m_CancelButton) || Input.GetKeyDown(KeyCode.Escape))
                ExecuteEvents.Execute(es.currentSelectedGameObject, new BaseEventData(es), ExecuteEvents.cancelHandler);
        }

        void ProcessMouse(EventSystem es) {
            GetPointerData(kMouseLeftId, out PointerEventData left, true);
            Vector2 pos = Input.mousePosition;
            left.delta = pos - left.position;
            left.position = pos;
            left.scrollDelta = Input.mouseScrollDelta;
            left.button = PointerEventData.InputButton.Left;
            es.RaycastAll(left, m_RaycastResultCache);
            RaycastResult hit = FindFirstRaycast(m_RaycastResultCache);
            left.pointerCurrentRaycast = hit;
            m_RaycastResultCache.Clear();
            for (int b = 0; b < 3; b++) {
                PointerEventData data = left;
                if (b > 0) {
                    GetPointerData(kMouseLeftId - b, out data, true);
                    data.position = left.position; data.delta = left.delta; data.scrollDelta = left.scrollDelta; data.pointerCurrentRaycast = hit;
                    data.button = (PointerEventData.InputButton)b;
                }
                ProcessPress(es, data, Input.GetMouseButtonDown(b), Input.GetMouseButtonUp(b));
                if (b == 0) { if (!Input.GetMouseButton(0) || left.pointerDrag == null) HandlePointerExitAndEnter(left, hit.gameObject); }
                ProcessDrag(es, data, Input.GetMouseButton(b));
            }
            if (left.scrollDelta.sqrMagnitude > 0f && hit.gameObject != null)
                ExecuteEvents.ExecuteHierarchy(ExecuteEvents.GetEventHandler<IScrollHandler>(hit.gameObject) ?? hit.gameObject, left, ExecuteEvents.scrollHandler);
        }

        void ProcessPress(EventSystem es, PointerEventData data, bool pressed, bool released) {
            GameObject over = data.pointerCurrentRaycast.gameObject;
            if (pressed) {
                data.eligibleForClick = true; data.delta = Vector2.zero; data.dragging = false; data.useDragThreshold = true;
                data.pressPosition = data.position; data.pointerPressRaycast = data.pointerCurrentRaycast;
                DeselectIfSelectionChanged(over, data);
                GameObject newPressed = ExecuteEvents.ExecuteHierarchy(over, data, ExecuteEvents.pointerDownHandler) ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
                float time = Time.unscaledTime;
                if (newPressed == data.lastPress && time - data.clickTime < 0.3f) data.clickCount++; else data.clickCount = 1;
                data.clickTime = time;
                data.pointerPress = newPressed; data.rawPointerPress = over;
                data.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(over);
                if (data.pointerDrag != null) ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.initializePotentialDrag);
            }
            if (released) {
                ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
                GameObject upHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
                if (data.pointerPress != null && data.pointerPress == upHandler && data.eligibleForClick)
                    ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerClickHandler);
                else if (data.pointerDrag != null && data.dragging)
                    ExecuteEvents.ExecuteHierarchy(over, data, ExecuteEvents.dropHandler);
                data.eligibleForClick = false; data.pointerPress = null; data.rawPointerPress = null;
                if (data.pointerDrag != null && data.dragging) ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.endDragHandler);
                data.dragging = false; data.pointerDrag = null;
            }
        }

        void ProcessDrag(EventSystem es, PointerEventData data, bool held) {
            if (!held || data.pointerDrag == null || !data.IsPointerMoving()) return;
            if (!data.dragging && (!data.useDragThreshold || (data.pressPosition - data.position).sqrMagnitude >= es.pixelDragThreshold * es.pixelDragThreshold)) {
                ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.beginDragHandler);
                data.dragging = true;
            }
            if (data.dragging) {
                if (data.pointerPress != data.pointerDrag) { ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler); data.eligibleForClick = false; data.pointerPress = null; data.rawPointerPress = null; }
                ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.dragHandler);
            }
        }
    }

    [Obsolete] public class TouchInputModule : PointerInputModule {
        public override bool IsModuleSupported() { return Input.touchSupported; }
        /// <summary>
        /// Process does nothing here, so no touch events are sent, while Unity's TouchInputModule
        /// turns touches into pointer events.
        /// </summary>
        public override void Process() { }
    }

    // ---- EventTrigger ----
    public enum EventTriggerType {
        PointerEnter = 0, PointerExit = 1, PointerDown = 2, PointerUp = 3, PointerClick = 4, Drag = 5, Drop = 6, Scroll = 7,
        UpdateSelected = 8, Select = 9, Deselect = 10, Move = 11, InitializePotentialDrag = 12, BeginDrag = 13, EndDrag = 14, Submit = 15, Cancel = 16
    }

    public class EventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IDragHandler, IDropHandler, IPointerDownHandler, IPointerUpHandler,
        IPointerClickHandler, ISelectHandler, IDeselectHandler, IScrollHandler, IMoveHandler, IUpdateSelectedHandler, IInitializePotentialDragHandler,
        IBeginDragHandler, IEndDragHandler, ISubmitHandler, ICancelHandler {
        [Serializable] public class TriggerEvent : UnityEvent<BaseEventData> { }
        [Serializable] public class Entry {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }
        [SerializeField, NonSerializedClone] List<Entry> m_Delegates;
        public List<Entry> triggers { get { return m_Delegates ?? (m_Delegates = new List<Entry>()); } set { m_Delegates = value; } }
        [Obsolete] public List<Entry> delegates { get { return triggers; } set { triggers = value; } }

        void Raise(EventTriggerType id, BaseEventData data) { foreach (Entry e in triggers.ToArray()) if (e.eventID == id && e.callback != null) e.callback.Invoke(data); }
        public virtual void OnPointerEnter(PointerEventData eventData) { Raise(EventTriggerType.PointerEnter, eventData); }
        public virtual void OnPointerExit(PointerEventData eventData) { Raise(EventTriggerType.PointerExit, eventData); }
        public virtual void OnDrag(PointerEventData eventData) { Raise(EventTriggerType.Drag, eventData); }
        public virtual void OnDrop(PointerEventData eventData) { Raise(EventTriggerType.Drop, eventData); }
        public virtual void OnPointerDown(PointerEventData eventData) { Raise(EventTriggerType.PointerDown, eventData); }
        public virtual void OnPointerUp(PointerEventData eventData) { Raise(EventTriggerType.PointerUp, eventData); }
        public virtual void OnPointerClick(PointerEventData eventData) { Raise(EventTriggerType.PointerClick, eventData); }
        public virtual void OnSelect(BaseEventData eventData) { Raise(EventTriggerType.Select, eventData); }
        public virtual void OnDeselect(BaseEventData eventData) { Raise(EventTriggerType.Deselect, eventData); }
        public virtual void OnScroll(PointerEventData eventData) { Raise(EventTriggerType.Scroll, eventData); }
        public virtual void OnMove(AxisEventData eventData) { Raise(EventTriggerType.Move, eventData); }
        public virtual void OnUpdateSelected(BaseEventData eventData) { Raise(EventTriggerType.UpdateSelected, eventData); }
        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { Raise(EventTriggerType.InitializePotentialDrag, eventData); }
        public virtual void OnBeginDrag(PointerEventData eventData) { Raise(EventTriggerType.BeginDrag, eventData); }
        public virtual void OnEndDrag(PointerEventData eventData) { Raise(EventTriggerType.EndDrag, eventData); }
        public virtual void OnSubmit(BaseEventData eventData) { Raise(EventTriggerType.Submit, eventData); }
        public virtual void OnCancel(BaseEventData eventData) { Raise(EventTriggerType.Cancel, eventData); }
    }
}
