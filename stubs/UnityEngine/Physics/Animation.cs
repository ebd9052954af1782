// Stand-in for the Unity engine: animation as state. Legacy Animation states advance with the clock (time, wrap, end);
// Animator keeps its parameters and the state it was told to play. Nothing is sampled onto the objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    /// <summary>
    /// Legacy Animation creates each AnimationState lazily from its clip list on first lookup by
    /// name. Play and Blend register a MediaClock callback that advances every enabled state by the
    /// frame's delta while the object is active, and report whether any state still plays. Animator
    /// only stores parameters in a hash-keyed table and, per layer, the played state's hash with
    /// its start time, which GetCurrentAnimatorStateInfo turns into elapsed time.
    /// </summary>
    public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
    public enum QueueMode { CompleteOthers = 0, PlayNow = 2 }
    public enum AnimationBlendMode { Blend = 0, Additive = 1 }
    public enum AnimationCullingType { AlwaysAnimate = 0, BasedOnRenderers = 1 }
    public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2 }
    public enum AnimatorUpdateMode { Normal = 0, AnimatePhysics = 1, UnscaledTime = 2 }
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public sealed class AnimationEvent {
        public float time { get; set; }
    }

    public sealed class AnimationClip : Object {
        internal struct Curve { public string path; public Type type; public string property; public AnimationCurve curve; }
        internal List<Curve> curves = new List<Curve>();
        List<AnimationEvent> eventList = new List<AnimationEvent>();
        public AnimationClip() { }

        /// <summary>The end of the last key of its curves, in seconds.</summary>
        public float length {
            get {
                float end = 0f;
                foreach (Curve c in curves)
                    if (c.curve != null && c.curve.length > 0) end = Mathf.Max(end, c.curve[c.curve.length - 1].time);
                return end;
            }
        }
        public bool legacy { get; set; }
        public WrapMode wrapMode { get; set; }
        public bool empty { get { return curves.Count == 0; } }
        public AnimationEvent[] events { get { return eventList.ToArray(); } set { eventList.Clear(); if (value != null) eventList.AddRange(value); } }

        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve) {
            curves.RemoveAll(c => c.path == relativePath && c.type == type && c.property == propertyName);
            if (curve != null) curves.Add(new Curve { path = relativePath, type = type, property = propertyName, curve = curve });
        }

        internal override Object CloneAsset() {
            var c = (AnimationClip)base.CloneAsset();
            c.curves = new List<Curve>(curves);
            c.eventList = new List<AnimationEvent>(eventList);
            return c;
        }
    }

    /// <summary>One clip's playback in an Animation: time runs at speed while enabled; a Once state stops and rewinds at its end.</summary>
    public sealed class AnimationState : TrackedReference {
        internal Animation owner;
        internal AnimationState(Animation owner, AnimationClip clip, string name) { this.owner = owner; this.clip = clip; this.name = name; }
        public AnimationClip clip { get; }
        public string name { get; set; }
        public bool enabled { get; set; }
        public float weight { get; set; }
        public WrapMode wrapMode { get; set; }
        public float time { get; set; }
        public float speed { get; set; } = 1f;
        public int layer { get; set; }
        public float length { get { return clip != null ? clip.length : 0f; } }
        public float normalizedTime {
            get { float l = length; return l > 0f ? time / l : 0f; }
            set { time = value * length; }
        }
        public float normalizedSpeed {
            get { float l = length; return l > 0f ? speed / l : 0f; }
            set { speed = value * length; }
        }

        WrapMode EffectiveWrap {
            get {
                if (wrapMode != WrapMode.Default) return wrapMode;
                if (owner != null && owner.wrapMode != WrapMode.Default) return owner.wrapMode;
                return clip != null && clip.wrapMode != WrapMode.Default ? clip.wrapMode : WrapMode.Once;
            }
        }
        internal void Advance(float dt) {
            if (!enabled) return;
            time += dt * speed;
            float l = length;
            switch (EffectiveWrap) {
                case WrapMode.Loop:
                case WrapMode.PingPong:
                    break;
                case WrapMode.ClampForever:
                    time = Mathf.Clamp(time, 0f, l);
                    break;
                default:
                    if ((speed >= 0f && time >= l) || (speed < 0f && time <= 0f)) { enabled = false; time = 0f; }
                    break;
            }
        }
    }

    public class TrackedReference {
        public static bool operator ==(TrackedReference x, TrackedReference y) { return ReferenceEquals(x, y); }
        public static bool operator !=(TrackedReference x, TrackedReference y) { return !ReferenceEquals(x, y); }
        public override bool Equals(object o) { return ReferenceEquals(this, o); }
        public override int GetHashCode() { return base.GetHashCode(); }
        public static implicit operator bool(TrackedReference r) { return !ReferenceEquals(r, null); }
    }

    /// <summary>Legacy animation: named states over clips, played by the clock (scaled time).</summary>
    public class Animation : Behaviour, IEnumerable {
        // the clips by state name are what Instantiate copies; the states (time, speed ...) are this object's own
        List<KeyValuePair<string, AnimationClip>> clipList = new List<KeyValuePair<string, AnimationClip>>();
        [NonSerializedClone] Dictionary<string, AnimationState> stateCache = new Dictionary<string, AnimationState>();
        AnimationClip defaultClip;
        public AnimationClip clip { get { return defaultClip; } set { defaultClip = value; if (value != null && this[value.name] == null) AddClip(value, value.name); } }
        public WrapMode wrapMode { get; set; }

        IEnumerable<AnimationState> states { get { return clipList.Select(kv => this[kv.Key]).ToArray(); } }
        public AnimationState this[string name] {
            get {
                if (name == null) return null;
                if (stateCache.TryGetValue(name, out AnimationState s)) return s;
                foreach (var kv in clipList)
                    if (kv.Key == name) return stateCache[name] = new AnimationState(this, kv.Value, name);
                return null;
            }
        }
        public IEnumerator GetEnumerator() { return states.ToArray().GetEnumerator(); }
        public AnimationClip GetClip(string name) { return this[name]?.clip; }

        public void AddClip(AnimationClip clip, string newName) {
            if (clip == null) { Debug.LogError("AddClip: clip is null"); return; }
            RemoveClip(newName);
            clipList.Add(new KeyValuePair<string, AnimationClip>(newName, clip));
            if (defaultClip == null) defaultClip = clip;
        }
        /// <summary>
        /// The frame range is ignored and the whole clip is added under the new name; Unity instead
        /// builds a new clip from the frames given.
        /// </summary>
        public void AddClip(AnimationClip clip, string newName, int firstFrame, int lastFrame) { AddClip(clip, newName); }
        public void AddClip(AnimationClip clip, string newName, int firstFrame, int lastFrame, bool addLoopFrame) { AddClip(clip, newName); }
        public void RemoveClip(string clipName) { clipList.RemoveAll(kv => kv.Key == clipName); stateCache.Remove(clipName); }
        public void RemoveClip(AnimationClip clip) { foreach (var kv in clipList.Where(kv => kv.Value == clip).ToArray()) RemoveClip(kv.Key); }

        public bool isPlaying { get { return states.Any(s => s.enabled); } }
        public bool IsPlaying(string name) { AnimationState s = this[name]; return s != null && s.enabled; }

        public bool Play() { return defaultClip != null && Play(this[defaultClip.name] != null ? defaultClip.name : clipList.FirstOrDefault(kv => kv.Value == defaultClip).Key, PlayMode.StopSameLayer); }
        /// <summary>
        /// The mode is ignored and Play() always stops only the same layer; Unity stops every state
        /// when given StopAll.
        /// </summary>
        public bool Play(PlayMode mode) { return Play(); }
        public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }
        /// <summary>Starts the state (from where it is; a finished state is back at the start) and stops the others of its layer.</summary>
        public bool Play(string animation, PlayMode mode) {
            AnimationState s = animation != null ? this[animation] : null;
            if (s == null) {
                Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
                return false;
            }
            if (!isActiveAndEnabled) return false;
            foreach (AnimationState o in states)
                if (o != s && (mode == PlayMode.StopAll || o.layer == s.layer)) { o.enabled = false; o.time = 0f; o.weight = 0f; }
            s.enabled = true; s.weight = 1f;
            StartClock();
            return true;
        }
        public void Blend(string animation) { Blend(animation, 1f, 0.3f); }
        public void Blend(string animation, float targetWeight) { Blend(animation, targetWeight, 0.3f); }
        /// <summary>
        /// The weight jumps to targetWeight at once and fadeLength is ignored; Unity fades the
        /// weight over fadeLength seconds.
        /// </summary>
        public void Blend(string animation, float targetWeight, float fadeLength) {
            AnimationState s = this[animation];
            if (s == null) return;
            s.enabled = true; s.weight = targetWeight;
            StartClock();
        }

        public void Stop() { foreach (AnimationState s in states) { s.enabled = false; s.time = 0f; } }
        public void Stop(string name) { AnimationState s = this[name]; if (s != null) { s.enabled = false; s.time = 0f; } }
        /// <summary>
        /// Empty in this stub; Unity writes the current state of the animations onto the objects.
        /// </summary>
        public void Sample() { }

        internal override void OnEnabledChanged() { if (!enabled) Stop(); }
        void StartClock() { MediaClock.Add(this, (u, dt) => {
            if (gameObject == null || !gameObject.activeInHierarchy || !enabled) return isPlaying;
            foreach (AnimationState s in states.ToArray()) s.Advance(dt);
            return isPlaying;
        }); }
    }

    public class RuntimeAnimatorController : Object {
    }
    public class AnimatorOverrideController : RuntimeAnimatorController {
        /// <summary>
        /// The name indexer always returns null and both setters ignore their value; Unity returns
        /// and stores the override clip.
        /// </summary>
        public AnimationClip this[string name] { get { return null; } set { } }
        public AnimationClip this[AnimationClip clip] { get { return clip; } set { } }
    }
    public class Avatar : Object {
        /// <summary>
        /// Always false here; Unity reports whether the avatar is a valid one.
        /// </summary>
        public bool isValid { get { return false; } }
    }

    public struct AnimatorStateInfo {
        internal int nameHash, layer;
        internal float timeValue, lengthValue, speedValue;
        [Obsolete] public int nameHash2 { get { return nameHash; } }
        public float normalizedTime { get { return lengthValue > 0f ? timeValue / lengthValue : timeValue; } }
        public float length { get { return lengthValue; } }
        public float speed { get { return speedValue; } }
        public bool loop { get { return false; } }
        public bool IsName(string name) { return Animator.StringToHash(name) == nameHash || Animator.StringToHash(StripLayer(name)) == nameHash; }
        static string StripLayer(string n) { int i = n.LastIndexOf('.'); return i >= 0 ? n.Substring(i + 1) : n; }
    }
    public struct AnimatorTransitionInfo {
        public float normalizedTime { get { return 0f; } }
        public bool IsName(string name) { return false; }
    }
    public struct AnimatorClipInfo {
        public AnimationClip clip { get; internal set; }
        public float weight { get; internal set; }
    }

    public class AnimatorControllerParameter {
        public string name { get; set; } = "";
        public int nameHash { get { return Animator.StringToHash(name); } }
        public AnimatorControllerParameterType type { get; set; }
    }

    /// <summary>Keeps the parameters set on it and the state it was told to play (the controller's graph is not run).</summary>
    public class Animator : Behaviour {
        [NonSerializedClone] readonly Dictionary<int, object> values = new Dictionary<int, object>();
        [NonSerializedClone] readonly Dictionary<int, string> names = new Dictionary<int, string>();
        [NonSerializedClone] readonly Dictionary<int, (int hash, float start)> playing = new Dictionary<int, (int, float)>();
        public float speed { get; set; } = 1f;
        public AnimatorCullingMode cullingMode { get; set; }
        /// <summary>
        /// Both are always zero; Unity gives the root motion of the last evaluated frame.
        /// </summary>
        public Vector3 deltaPosition { get { return Vector3.zero; } }
        public Vector3 velocity { get { return Vector3.zero; } }

        public static int StringToHash(string name) {
            // a stable 32-bit FNV-1a of the name
            unchecked {
                uint h = 2166136261;
                foreach (char c in name ?? "") { h ^= c; h *= 16777619; }
                return (int)h;
            }
        }

        public AnimatorControllerParameter[] parameters {
            get {
                return values.Select(kv => new AnimatorControllerParameter {
                    name = names.TryGetValue(kv.Key, out string n) ? n : kv.Key.ToString(),
                    type = kv.Value is float ? AnimatorControllerParameterType.Float : kv.Value is int ? AnimatorControllerParameterType.Int : AnimatorControllerParameterType.Bool,
                }).ToArray();
            }
        }

        int Key(string name) { int h = StringToHash(name); names[h] = name; return h; }
        T Get<T>(int id) { return values.TryGetValue(id, out object v) && v is T t ? t : default(T); }

        public void SetBool(string name, bool value) { values[Key(name)] = value; }
        public void SetBool(int id, bool value) { values[id] = value; }
        public bool GetBool(string name) { return Get<bool>(Key(name)); }
        public bool GetBool(int id) { return Get<bool>(id); }
        public void SetFloat(string name, float value) { values[Key(name)] = value; }
        /// <summary>
        /// dampTime and deltaTime are ignored and the value is set at once; Unity damps toward it
        /// over time.
        /// </summary>
        public void SetFloat(string name, float value, float dampTime, float deltaTime) { values[Key(name)] = value; }
        public void SetFloat(int id, float value) { values[id] = value; }
        public void SetFloat(int id, float value, float dampTime, float deltaTime) { values[id] = value; }
        public float GetFloat(string name) { return Get<float>(Key(name)); }
        public float GetFloat(int id) { return Get<float>(id); }
        public void SetInteger(string name, int value) { values[Key(name)] = value; }
        public void SetInteger(int id, int value) { values[id] = value; }
        /// <summary>A trigger stays set until ResetTrigger (no transition consumes it here).</summary>
        public void SetTrigger(string name) { values[Key(name)] = true; }
        public void SetTrigger(int id) { values[id] = true; }
        public void ResetTrigger(string name) { values[Key(name)] = false; }
        public void ResetTrigger(int id) { values[id] = false; }

        public void Play(string stateName) { Play(StringToHash(StripLayer(stateName)), -1, float.NegativeInfinity); }
        public void Play(string stateName, int layer) { Play(StringToHash(StripLayer(stateName)), layer, float.NegativeInfinity); }
        public void Play(string stateName, int layer, float normalizedTime) { Play(StringToHash(StripLayer(stateName)), layer, normalizedTime); }
        public void Play(int stateNameHash) { Play(stateNameHash, -1, float.NegativeInfinity); }
        public void Play(int stateNameHash, int layer) { Play(stateNameHash, layer, float.NegativeInfinity); }
        /// <summary>
        /// A layer of -1 is recorded as layer 0; Unity then plays the first state with that name on
        /// any layer.
        /// </summary>
        public void Play(int stateNameHash, int layer, float normalizedTime) {
            int l = Math.Max(0, layer);
            float start = float.IsNegativeInfinity(normalizedTime) ? (playing.TryGetValue(l, out var cur) && cur.hash == stateNameHash ? cur.start : Time.time) : Time.time - normalizedTime;
            playing[l] = (stateNameHash, start);
        }
        static string StripLayer(string n) { int i = n.LastIndexOf('.'); return i >= 0 ? n.Substring(i + 1) : n; }

        /// <summary>The state last played on the layer, with the time since (in seconds, as the clip lengths are not known).</summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) {
            if (!playing.TryGetValue(layerIndex, out var s)) return new AnimatorStateInfo { layer = layerIndex, speedValue = speed };
            return new AnimatorStateInfo { nameHash = s.hash, layer = layerIndex, timeValue = (Time.time - s.start) * speed, speedValue = speed };
        }
        /// <summary>
        /// Always false, since no transitions run here; Unity returns true while a transition is
        /// under way.
        /// </summary>
        public bool IsInTransition(int layerIndex) { return false; }
        public void Rebind() { values.Clear(); playing.Clear(); }
        /// <summary>
        /// Empty in this stub; Unity evaluates the animator by deltaTime.
        /// </summary>
        public void Update(float deltaTime) { }
        public void StartPlayback() { }
        public void StopPlayback() { }
    }
    public enum HumanBodyBones { Hips = 0, Head = 10, LeftHand = 17, RightHand = 18, LastBone = 55 }
}
