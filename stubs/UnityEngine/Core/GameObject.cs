// Stand-in for the Unity engine: GameObject (components, activation, hierarchy search, messages).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine {
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public sealed partial class GameObject : Object {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true;
        internal bool dontDestroyOnLoad;
        /// <summary>A prefab held by Resources: never active, only copied by Instantiate.</summary>
        internal bool isAsset;
        internal static List<GameObject> buildingAsset;
        Transform transformComponent;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }
        public GameObject(string name, params Type[] components) : this(name, true) {
            foreach (Type t in components) AddComponent(t);
        }
        internal GameObject(string name, bool registerTransform) {
            this.name = name;
            transformComponent = new Transform();
            transformComponent.Attach(this);
            components.Add(transformComponent);
            all.Add(this);
            if (buildingAsset != null) { isAsset = true; buildingAsset.Add(this); }
        }

        public Transform transform { get { return transformComponent; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any string is accepted as a tag here, unlike Unity, which throws when the tag is not
        /// defined in the tag manager.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        /// <summary>
        /// Always the active scene in this stub, unlike Unity, where an object's scene is the one
        /// it was loaded or moved into, and objects kept by DontDestroyOnLoad are in their own
        /// scene.
        /// </summary>
        public Scene scene { get { return SceneManager.GetActiveScene(); } }

        public bool activeSelf { get { return activeSelfFlag; } }
        public bool activeInHierarchy {
            get {
                for (Transform t = transformComponent; t != null; t = t.parent)
                    if (!t.gameObject.activeSelfFlag || t.gameObject.destroyed || t.gameObject.isAsset) return false;
                return true;
            }
        }
        [Obsolete] public bool active { get { return activeInHierarchy; } set { SetActive(value); } }
        [Obsolete] public void SetActiveRecursively(bool state) {
            foreach (Transform c in transform) c.gameObject.SetActiveRecursively(state);
            SetActive(state);
        }

        public void SetActive(bool value) {
            if (activeSelfFlag == value) return;
            bool wasActive = activeInHierarchy;
            activeSelfFlag = value;
            bool isActive = activeInHierarchy;
            if (!wasActive && isActive) AwakenIfActive();
            else if (wasActive && !isActive) Deactivated();
        }

        /// <summary>Awake/OnEnable for every behaviour of an active hierarchy that has not had them yet.</summary>
        internal void AwakenIfActive() {
            if (!activeInHierarchy) return;
            foreach (Component c in components.ToArray()) if (c is MonoBehaviour m && !m.destroyed) m.Activate();
            foreach (Transform child in transform.Children()) if (child.gameObject.activeSelfFlag) child.gameObject.AwakenIfActive();
        }

        void Deactivated() {
            foreach (Component c in components.ToArray()) if (c is MonoBehaviour m) m.Deactivate();
            foreach (Transform child in transform.Children()) if (child.gameObject.activeSelfFlag) child.gameObject.Deactivated();
        }

        internal void ReplaceTransform(Transform replacement) {
            Transform old = transformComponent;
            replacement.Attach(this);
            replacement.CopyTransformFrom(old);
            Transform parent = old.parent;
            foreach (Transform child in old.Children()) child.SetParentRaw(replacement);
            int index = parent != null ? old.GetSiblingIndex() : -1;
            old.SetParentRaw(null);
            replacement.SetParentRaw(parent);
            if (index >= 0) replacement.SetSiblingIndex(index);
            components[components.IndexOf(old)] = replacement;
            old.destroyed = true;
            transformComponent = replacement;
        }

        // ---- components ----
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type) { return AttachComponent(type, true); }

        internal Component AttachComponent(Type type, bool activate) {
            if (type == typeof(Transform)) return transformComponent;
            if (type == typeof(RectTransform)) {
                if (!(transformComponent is RectTransform)) ReplaceTransform(new RectTransform());
                return transformComponent;
            }
            if (type.IsAbstract) throw new ArgumentException("Cannot add component of abstract type " + type.Name);
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type need in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                    if (need != null && GetComponent(need) == null) AttachComponent(need, activate);
            Component c = (Component)Activator.CreateInstance(type, true);
            c.Attach(this);
            components.Add(c);
            if (activate && c is MonoBehaviour m && activeInHierarchy) m.Activate();
            return c;
        }

        internal void RemoveComponent(Component c) { components.Remove(c); }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type) {
            foreach (Component c in components) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public Component GetComponent(string type) {
            foreach (Component c in components) if (!c.destroyed && (c.GetType().Name == type || c.GetType().FullName == type)) return c;
            return null;
        }
        public T[] GetComponents<T>() { return GetComponents(typeof(T)).Cast<T>().ToArray(); }
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }
        public Component[] GetComponents(Type type) { return components.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray(); }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
        public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }
        public Component GetComponentInChildren(Type type, bool includeInactive) { return GetComponentsInChildren(type, includeInactive).FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public void GetComponentsInChildren<T>(List<T> results) { GetComponentsInChildren(false, results); }
        public Component[] GetComponentsInChildren(Type type) { return GetComponentsInChildren(type, false); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive) {
            var found = new List<Component>();
            CollectInChildren(type, includeInactive, found);
            return found.ToArray();
        }
        void CollectInChildren(Type type, bool includeInactive, List<Component> found) {
            if (!includeInactive && !activeInHierarchy) return;
            found.AddRange(GetComponents(type));
            foreach (Transform child in transform.Children()) child.gameObject.CollectInChildren(type, includeInactive, found);
        }
        public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }
        public T GetComponentInParent<T>(bool includeInactive) { return GetComponentsInParent<T>(includeInactive).FirstOrDefault(); }
        public Component GetComponentInParent(Type type) { return GetComponentsInParent(type, false).FirstOrDefault(); }
        public T[] GetComponentsInParent<T>() { return GetComponentsInParent<T>(false); }
        public T[] GetComponentsInParent<T>(bool includeInactive) { return GetComponentsInParent(typeof(T), includeInactive).Cast<T>().ToArray(); }
        public Component[] GetComponentsInParent(Type type, bool includeInactive) {
            var found = new List<Component>();
            for (Transform t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy) found.AddRange(t.gameObject.GetComponents(type));
            return found.ToArray();
        }

        public bool CompareTag(string tag) { return this.tag == tag; }

        // ---- messages ----
        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        /// <summary>
        /// Delivers even when this object is inactive, unlike Unity, which sends no messages to
        /// inactive objects.
        /// </summary>
        public void SendMessage(string methodName, object value, SendMessageOptions options) {
            if (!Deliver(methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        bool Broadcast(string methodName, object parameter) {
            if (!activeInHierarchy) return false;
            bool any = Deliver(methodName, parameter);
            foreach (Transform child in transform.Children()) any |= child.gameObject.Broadcast(methodName, parameter);
            return any;
        }

        internal bool Deliver(string methodName, object value) {
            bool any = false;
            foreach (Component c in components.ToArray()) {
                if (!(c is MonoBehaviour) || c.destroyed) continue;
                MethodInfo m = MonoBehaviour.FindMessage(c.GetType(), methodName, value);
                if (m == null) continue;
                any = true;
                object[] args = m.GetParameters().Length == 0 ? null : new[] { value };
                try {
                    object r = m.Invoke(c, args);
                    if (r is System.Collections.IEnumerator e) ((MonoBehaviour)c).StartCoroutine(e);
                }
                catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException); }
            }
            return any;
        }

        // ---- finding ----
        public static GameObject Find(string name) {
            if (name.Contains("/")) {
                bool rooted = name.StartsWith("/");
                string[] parts = name.Trim('/').Split('/');
                foreach (GameObject g in all.ToArray()) {
                    if (g.destroyed || g.name != parts[0] || !g.activeInHierarchy) continue;
                    if (rooted && g.transform.parent != null) continue;
                    Transform t = g.transform.Find(string.Join("/", parts.Skip(1)));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            foreach (GameObject g in all.ToArray()) if (!g.destroyed && g.name == name && g.activeInHierarchy) return g;
            return null;
        }
        public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
        public static GameObject FindGameObjectWithTag(string tag) { return FindGameObjectsWithTag(tag).FirstOrDefault(); }
        /// <summary>
        /// A tag that is not defined gives an empty array in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) { return all.Where(g => !g.destroyed && g.tag == tag && g.activeInHierarchy).ToArray(); }

        internal override void DestroyNow() {
            if (destroyed) return;
            foreach (Transform child in transform.Children()) child.gameObject.DestroyNow();
            foreach (Component c in components.ToArray()) c.DestroyNow();
            transform.SetParentRaw(null);
            destroyed = true;
            all.Remove(this);
        }
    }
}
