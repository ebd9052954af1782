// Stand-in for the Unity engine: UnityEngine.Object (names, fake null of destroyed objects, Instantiate, Destroy, Find).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    [Flags] public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    public partial class Object {
        static int nextId = 1;
        internal int instanceId = nextId++;
        internal bool destroyed;
        string objectName = "";

        public virtual string name { get { return objectName; } set { objectName = value; } }
        public override int GetHashCode() { return instanceId; }
        public override bool Equals(object other) { return other is Object o ? this == o : (other == null && IsNull(this)); }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        internal static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
        public static bool operator ==(Object a, Object b) {
            if (ReferenceEquals(a, b)) return true;
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return false;
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }

        // ---- Destroy ----
        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t) {
            if (IsNull(obj)) return;
            if (t <= 0f) EngineLoop.ScheduleDestroy(obj);
            else EngineLoop.ScheduleDestroyAt(obj, Time.time + t);
        }
        public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }
        /// <summary>
        /// The flag is ignored and assets are destroyed too, unlike Unity, which refuses to destroy
        /// an asset unless allowDestroyingAssets is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { if (!IsNull(obj)) obj.DestroyNow(); }
        public static void DontDestroyOnLoad(Object target) {
            GameObject g = target as GameObject ?? (target as Component)?.gameObject;
            // The root of the hierarchy is marked here, unlike Unity, which only warns and keeps
            // nothing when the target is not a root object or a component on one.
            if (g != null) g.transform.root.gameObject.dontDestroyOnLoad = true;
        }
        internal virtual void DestroyNow() { destroyed = true; }

        // ---- Find ----
        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
        public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
        public static Object[] FindObjectsOfType(Type type) {
            var found = new List<Object>();
            foreach (GameObject g in GameObject.all.ToArray()) {
                if (g.destroyed || !g.activeInHierarchy) continue;
                if (type.IsInstanceOfType(g)) { found.Add(g); continue; }
                foreach (Component c in g.components)
                    if (!c.destroyed && type.IsInstanceOfType(c) && (!(c is Behaviour b) || b.enabled)) found.Add(c);
            }
            if (!typeof(Object).IsAssignableFrom(type)) return found.ToArray();
            // As in Unity, the array is of the asked type, so `(GameObject[])FindObjectsOfType(typeof(GameObject))` holds.
            var typed = (Object[])Array.CreateInstance(type, found.Count);
            found.CopyTo(typed);
            return typed;
        }

        // ---- Instantiate ----
        public static Object Instantiate(Object original) { return CloneObject(original, null, false, null, null); }
        public static Object Instantiate(Object original, Transform parent) { return CloneObject(original, parent, false, null, null); }
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return CloneObject(original, parent, instantiateInWorldSpace, null, null); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return CloneObject(original, null, true, position, rotation); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return CloneObject(original, parent, true, position, rotation); }
        public static T Instantiate<T>(T original) where T : Object { return (T)CloneObject(original, null, false, null, null); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)CloneObject(original, parent, false, null, null); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)CloneObject(original, parent, worldPositionStays, null, null); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)CloneObject(original, null, true, position, rotation); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)CloneObject(original, parent, true, position, rotation); }

        /// <summary>Copy of an asset (material, mesh, texture ...): a member-wise copy; types holding arrays override.</summary>
        internal virtual Object CloneAsset() {
            Object o = (Object)MemberwiseClone();
            o.instanceId = nextId++;
            return o;
        }

        static Object CloneObject(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation) {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null) {
                Object copy = original.CloneAsset();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            GameObject clone = CloneHierarchy(srcGo, map);
            foreach (var pair in map.ToArray())
                if (pair.Key is Component src) CopyFields(src, (Component)pair.Value, map);
            clone.name = srcGo.name + "(Clone)";
            Transform t = clone.transform;
            if (position.HasValue) {
                if (parent != null) t.SetParent(parent, true);
                t.position = position.Value;
                t.rotation = rotation.Value;
            }
            else if (parent != null) {
                if (worldStays) { Vector3 p = srcGo.transform.position; Quaternion r = srcGo.transform.rotation; t.SetParent(parent, false); t.position = p; t.rotation = r; }
                else t.SetParent(parent, false);
            }
            clone.AwakenIfActive();
            return original is GameObject ? clone : map[original];
        }

        static GameObject CloneHierarchy(GameObject src, Dictionary<Object, Object> map) {
            GameObject g = new GameObject(src.name, false);
            g.activeSelfFlag = src.activeSelf;
            g.tag = src.tag;
            g.layer = src.layer;
            map[src] = g;
            foreach (Component c in src.components) {
                if (c.destroyed) continue;
                Component n;
                if (c is Transform) {
                    if (c is RectTransform && !(g.transform is RectTransform)) g.ReplaceTransform(new RectTransform());
                    g.transform.CopyTransformFrom((Transform)c);
                    n = g.transform;
                }
                else n = g.AttachComponent(c.GetType(), false);
                map[c] = n;
            }
            foreach (Transform child in src.transform) {
                GameObject gc = CloneHierarchy(child.gameObject, map);
                gc.transform.SetParentRaw(g.transform);
            }
            return g;
        }

        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        internal static FieldInfo[] CopyableFields(Type type) {
            lock (fieldCache) {
                if (fieldCache.TryGetValue(type, out var f)) return f;
                var list = new List<FieldInfo>();
                // Every writable instance field is taken, private ones without SerializeField and
                // public ones with NonSerialized included, unlike Unity, whose Instantiate copies
                // only serialized fields.
                for (Type t = type; t != null && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
                    list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(x => !x.IsInitOnly && !x.IsDefined(typeof(NonSerializedCloneAttribute), false)));
                return fieldCache[type] = list.ToArray();
            }
        }

        static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map) {
            if (src is Transform) return;
            foreach (FieldInfo f in CopyableFields(src.GetType())) {
                // The engine never serializes dictionaries: the copy keeps the one its own field initializer made.
                if (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(Dictionary<,>)) continue;
                f.SetValue(dst, Remap(f.GetValue(src), map));
            }
        }

        static object Remap(object v, Dictionary<Object, Object> map) {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            if (v is Array a) {
                Type et = a.GetType().GetElementType();
                if (!typeof(Object).IsAssignableFrom(et) && et.IsValueType) return a.Clone();
                Array copy = Array.CreateInstance(et, a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(Remap(a.GetValue(i), map), i);
                return copy;
            }
            Type vt = v.GetType();
            if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>)) {
                IList list = (IList)Activator.CreateInstance(vt);
                foreach (object e in (IList)v) list.Add(Remap(e, map));
                return list;
            }
            // An instance of a plain class is shared by the original and the clone, unlike Unity,
            // which serializes a Serializable class by value so the clone gets its own copy.
            return v;
        }
    }

    /// <summary>Stand-in only: a field that Instantiate does not copy (the engine's own bookkeeping).</summary>
    [AttributeUsage(AttributeTargets.Field)] internal sealed class NonSerializedCloneAttribute : Attribute { }
}
