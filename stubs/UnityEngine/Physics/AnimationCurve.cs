// Stand-in for the Unity engine: AnimationCurve and Keyframe (Hermite evaluation between keys).
using System;
using System.Collections.Generic;

namespace UnityEngine {
    public struct Keyframe {
        public float time { get; set; }
        public float value { get; set; }
        public float inTangent { get; set; }
        public float outTangent { get; set; }
        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
        public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
    }

    [Serializable]
    public class AnimationCurve {
        readonly List<Keyframe> list = new List<Keyframe>();
        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { if (keys != null) foreach (Keyframe k in keys) AddKey(k); }
        public Keyframe[] keys { get { return list.ToArray(); } set { list.Clear(); if (value != null) foreach (Keyframe k in value) AddKey(k); } }
        public int length { get { return list.Count; } }
        public Keyframe this[int index] { get { return list[index]; } }
        public WrapMode preWrapMode { get; set; } = WrapMode.ClampForever;
        public WrapMode postWrapMode { get; set; } = WrapMode.ClampForever;

        public int AddKey(float time, float value) { return AddKey(new Keyframe(time, value)); }
        /// <summary>Inserts the key in time order; -1 when a key is already at that time.</summary>
        public int AddKey(Keyframe key) {
            int i = 0;
            while (i < list.Count && list[i].time < key.time) i++;
            if (i < list.Count && list[i].time == key.time) return -1;
            list.Insert(i, key);
            return i;
        }

        /// <summary>
        /// Keys here carry no weights, so evaluation is always plain cubic Hermite between
        /// neighbouring keys, whereas Unity also honours a key's weighted in and out tangents.
        /// </summary>
        public float Evaluate(float time) {
            int n = list.Count;
            if (n == 0) return 0f;
            if (n == 1) return list[0].value;
            float t0 = list[0].time, t1 = list[n - 1].time, span = t1 - t0;
            if (span > 0f && (time < t0 || time > t1)) {
                WrapMode w = time < t0 ? preWrapMode : postWrapMode;
                if (w == WrapMode.Loop) time = t0 + Mathf.Repeat(time - t0, span);
                else if (w == WrapMode.PingPong) time = t0 + Mathf.PingPong(time - t0, span);
            }
            if (time <= t0) return list[0].value;
            if (time >= t1) return list[n - 1].value;
            int i = 1;
            while (list[i].time < time) i++;
            Keyframe a = list[i - 1], b = list[i];
            float dt = b.time - a.time;
            if (dt <= 0f) return b.value;
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
            float s = (time - a.time) / dt, s2 = s * s, s3 = s2 * s;
            return (2 * s3 - 3 * s2 + 1) * a.value + (s3 - 2 * s2 + s) * dt * a.outTangent + (-2 * s3 + 3 * s2) * b.value + (s3 - s2) * dt * b.inTangent;
        }

        public static AnimationCurve Constant(float timeStart, float timeEnd, float value) { return Linear(timeStart, value, timeEnd, value); }
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) {
            float slope = timeEnd != timeStart ? (valueEnd - valueStart) / (timeEnd - timeStart) : 0f;
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
        }
    }
}
