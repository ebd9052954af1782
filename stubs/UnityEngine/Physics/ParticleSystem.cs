// Stand-in for the Unity engine: ParticleSystem as state. Modules hold their settings; the particles are a real array
// that Emit, SetParticles and the clock (ageing and moving them while playing) change; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
    public enum ParticleSystemCustomData { Custom1 = 0, Custom2 = 1 }
    public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }
    public enum ParticleSystemGradientMode { Color = 0, Gradient = 1, TwoColors = 2, TwoGradients = 3, RandomColor = 4 }
    public enum ParticleSystemScalingMode { Hierarchy = 0, Local = 1, Shape = 2 }
    public enum ParticleSystemRenderMode { Billboard = 0, Stretch = 1, HorizontalBillboard = 2, VerticalBillboard = 3, Mesh = 4, None = 5 }

    public class ParticleSystemRenderer : Renderer {
        public ParticleSystemRenderMode renderMode { get; set; }
        public Mesh mesh { get; set; }
    }

    public sealed class ParticleSystem : Component {
        public struct MinMaxCurve {
            public ParticleSystemCurveMode mode { get; set; }
            public float constant { get { return constantMax; } set { constantMax = value; } }
            public float constantMin { get; set; }
            public float constantMax { get; set; }
            public float curveMultiplier { get; set; }
            public AnimationCurve curve { get; set; }
            public MinMaxCurve(float constant) : this() { mode = ParticleSystemCurveMode.Constant; constantMin = constantMax = constant; curveMultiplier = 1f; }
            public MinMaxCurve(float min, float max) : this() { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; curveMultiplier = 1f; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) : this() { mode = ParticleSystemCurveMode.Curve; curveMultiplier = multiplier; this.curve = curve; }
            public float Evaluate(float time) { return Evaluate(time, 1f); }
            public float Evaluate(float time, float lerpFactor) {
                switch (mode) {
                    case ParticleSystemCurveMode.TwoConstants: return Mathf.Lerp(constantMin, constantMax, lerpFactor);
                    case ParticleSystemCurveMode.Curve:
                    // TwoCurves evaluates only the one curve and never uses lerpFactor, whereas
                    // Unity blends a minimum and a maximum curve by lerpFactor.
                    case ParticleSystemCurveMode.TwoCurves: return curve != null ? curve.Evaluate(time) * curveMultiplier : 0f;
                    default: return constantMax;
                }
            }
            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }
        public struct MinMaxGradient {
            public ParticleSystemGradientMode mode { get; set; }
            public Color color { get { return colorMax; } set { colorMax = value; } }
            public Color colorMin { get; set; }
            public Color colorMax { get; set; }
            public MinMaxGradient(Color color) : this() { mode = ParticleSystemGradientMode.Color; colorMin = colorMax = color; }
            public MinMaxGradient(Color min, Color max) : this() { mode = ParticleSystemGradientMode.TwoColors; colorMin = min; colorMax = max; }
            /// <summary>
            /// Returns colorMax in every mode and ignores time, so the colorMin of TwoColors is
            /// never used. Unity picks between the two colours and evaluates the gradient for the
            /// gradient modes.
            /// </summary>
            public Color Evaluate(float time) { return colorMax; }
            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
        }

        /// <summary>The main module: a view onto the system's settings (changing it changes the system, as in Unity).</summary>
        public struct MainModule {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public float duration { get { return ps.durationValue; } set { ps.durationValue = value; } }
            public bool loop { get { return ps.loopValue; } set { ps.loopValue = value; } }
            public bool playOnAwake { get { return ps.playOnAwakeValue; } set { ps.playOnAwakeValue = value; } }
            public MinMaxCurve startLifetime { get { return ps.startLifetimeValue; } set { ps.startLifetimeValue = value; } }
            public MinMaxCurve startSpeed { get { return ps.startSpeedValue; } set { ps.startSpeedValue = value; } }
            public MinMaxCurve startSize { get { return ps.startSizeValue; } set { ps.startSizeValue = value; } }
            public MinMaxGradient startColor { get { return ps.startColorValue; } set { ps.startColorValue = value; } }
            public float simulationSpeed { get { return ps.simulationSpeedValue; } set { ps.simulationSpeedValue = value; } }
            public int maxParticles { get { return ps.maxParticlesValue; } set { ps.maxParticlesValue = value; } }
        }
        public struct EmissionModule {
            readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get { return ps.emissionEnabled; } set { ps.emissionEnabled = value; } }
        }

        public struct Particle {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float remainingLifetime { get; set; }
            public float startLifetime { get; set; }
            public Color32 startColor { get; set; }
            public float startSize { get { return startSize3D.x; } set { startSize3D = new Vector3(value, value, value); } }
            public Vector3 startSize3D { get; set; }
            public float rotation { get { return rotation3D.z; } set { rotation3D = new Vector3(0f, 0f, value); } }
            public Vector3 rotation3D { get; set; }
            public float angularVelocity { get { return angularVelocity3D.z; } set { angularVelocity3D = new Vector3(0f, 0f, value); } }
            public Vector3 angularVelocity3D { get; set; }
            public Vector3 axisOfRotation { get; set; }
            public uint randomSeed { get; set; }
            [Obsolete] public float lifetime { get { return remainingLifetime; } set { remainingLifetime = value; } }
            [Obsolete] public Color32 color { get { return startColor; } set { startColor = value; } }
            [Obsolete] public float size { get { return startSize; } set { startSize = value; } }
        }
        public struct EmitParams {
            public Vector3 position { get { return p.position; } set { p.position = value; applyPosition = true; } }
            public Vector3 velocity { get { return p.velocity; } set { p.velocity = value; applyVelocity = true; } }
            public float startLifetime { get { return p.startLifetime; } set { p.startLifetime = value; applyLifetime = true; } }
            public float startSize { get { return p.startSize; } set { p.startSize = value; applySize = true; } }
            public Color32 startColor { get { return p.startColor; } set { p.startColor = value; applyColor = true; } }
            internal Particle p; internal bool applyPosition, applyVelocity, applyLifetime, applySize, applyColor;
        }

        // settings (fields, so that Instantiate copies them)
        float durationValue = 5f, simulationSpeedValue = 1f;
        bool loopValue = true, playOnAwakeValue = true, emissionEnabled = true, unscaledValue;
        MinMaxCurve startDelayValue = 0f, startLifetimeValue = 5f, startSpeedValue = 5f, startSizeValue = 1f, startRotationValue = 0f, gravityValue = 0f, rateValue = 10f;
        MinMaxGradient startColorValue = Color.white;
        ParticleSystemSimulationSpace simulationSpaceValue;
        int maxParticlesValue = 1000;
        // state (this object's own)
        [NonSerializedClone] List<Particle> particles = new List<Particle>();
        [NonSerializedClone] List<Vector4>[] custom = { new List<Vector4>(), new List<Vector4>() };
        [NonSerializedClone] bool playing, paused, emitting;
        [NonSerializedClone] float playTime, emitDebt;

        public MainModule main { get { return new MainModule(this); } }
        [Obsolete] public bool enableEmission { get { return emissionEnabled; } set { emissionEnabled = value; } }
        [Obsolete] public float emissionRate { get { return rateValue.constantMax; } set { rateValue = value; } }
        [Obsolete] public float duration { get { return durationValue; } }
        [Obsolete] public bool loop { get { return loopValue; } set { loopValue = value; } }
        [Obsolete] public bool playOnAwake { get { return playOnAwakeValue; } set { playOnAwakeValue = value; } }
        [Obsolete] public float startLifetime { get { return startLifetimeValue.constantMax; } set { startLifetimeValue = value; } }
        [Obsolete] public float startSpeed { get { return startSpeedValue.constantMax; } set { startSpeedValue = value; } }
        [Obsolete] public float startSize { get { return startSizeValue.constantMax; } set { startSizeValue = value; } }
        [Obsolete] public Color startColor { get { return startColorValue.colorMax; } set { startColorValue = value; } }
        [Obsolete] public float playbackSpeed { get { return simulationSpeedValue; } set { simulationSpeedValue = value; } }
        [Obsolete] public int maxParticles { get { return maxParticlesValue; } set { maxParticlesValue = value; } }

        public bool isPlaying { get { return playing && !paused; } }
        public bool isPaused { get { return paused; } }
        public bool isStopped { get { return !playing && !paused; } }
        public int particleCount { get { return particles.Count; } }
        public float time { get { return playTime; } set { playTime = value; } }
        public uint randomSeed { get; set; }

        IEnumerable<ParticleSystem> WithChildren(bool children) {
            return children ? gameObject.GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        }
        public void Play() { Play(true); }
        public void Play(bool withChildren) {
            foreach (ParticleSystem p in WithChildren(withChildren)) {
                if (!p.playing || !p.emitting) p.playTime = 0f;
                p.playing = true; p.paused = false; p.emitting = true;
                MediaClock.Add(p, p.Tick);
            }
        }
        public void Stop() { Stop(true, ParticleSystemStopBehavior.StopEmitting); }
        public void Stop(bool withChildren) { Stop(withChildren, ParticleSystemStopBehavior.StopEmitting); }
        /// <summary>Stops emitting; the system stays playing until its particles have died (or at once, clearing them).</summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) {
            foreach (ParticleSystem p in WithChildren(withChildren)) {
                p.emitting = false; p.paused = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear || p.particles.Count == 0) { p.playing = false; p.ClearOwn(); }
            }
        }
        public void Pause() { Pause(true); }
        public void Pause(bool withChildren) { foreach (ParticleSystem p in WithChildren(withChildren)) if (p.playing) p.paused = true; }
        public void Clear() { Clear(true); }
        public void Clear(bool withChildren) { foreach (ParticleSystem p in WithChildren(withChildren)) p.ClearOwn(); }
        void ClearOwn() { particles.Clear(); custom[0].Clear(); custom[1].Clear(); }
        public bool IsAlive() { return IsAlive(true); }
        public bool IsAlive(bool withChildren) { return WithChildren(withChildren).Any(p => p.playing || p.particles.Count > 0); }
        public void Simulate(float t) { Simulate(t, true, true); }
        public void Simulate(float t, bool withChildren) { Simulate(t, withChildren, true); }
        public void Simulate(float t, bool withChildren, bool restart) {
            foreach (ParticleSystem p in WithChildren(withChildren)) {
                if (restart) { p.ClearOwn(); p.playTime = 0f; }
                p.playing = true; p.emitting = true; p.Step(t);
                p.paused = true;
            }
        }

        public void Emit(int count) {
            for (int i = 0; i < count && particles.Count < maxParticlesValue; i++) AddParticle(NewParticle());
        }
        public void Emit(EmitParams emitParams, int count) {
            for (int i = 0; i < count && particles.Count < maxParticlesValue; i++) {
                Particle p = NewParticle();
                if (emitParams.applyPosition) p.position = emitParams.p.position;
                if (emitParams.applyVelocity) p.velocity = emitParams.p.velocity;
                if (emitParams.applyLifetime) p.startLifetime = p.remainingLifetime = emitParams.p.startLifetime;
                if (emitParams.applySize) p.startSize3D = emitParams.p.startSize3D;
                if (emitParams.applyColor) p.startColor = emitParams.p.startColor;
                AddParticle(p);
            }
        }
        Particle NewParticle() {
            float life = startLifetimeValue.Evaluate(playTime, Random.value);
            bool world = simulationSpaceValue == ParticleSystemSimulationSpace.World;
            // Every particle starts at the transform (World) or the origin, and moves straight
            // along forward with no spread. Unity's default shape module is a cone that spreads
            // particle directions.
            Vector3 dir = world ? transform.forward : Vector3.forward;
            return new Particle {
                position = world ? transform.position : Vector3.zero, velocity = dir * startSpeedValue.Evaluate(playTime, Random.value),
                startLifetime = life, remainingLifetime = life, startSize = startSizeValue.Evaluate(playTime, Random.value),
                startColor = startColorValue.Evaluate(playTime), axisOfRotation = Vector3.forward, randomSeed = (uint)Random.Range(0, int.MaxValue),
            };
        }
        void AddParticle(Particle p) { particles.Add(p); custom[0].Add(Vector4.zero); custom[1].Add(Vector4.zero); }

        public int GetParticles(Particle[] particles) { return GetParticles(particles, particles.Length, 0); }
        public int GetParticles(Particle[] particles, int size) { return GetParticles(particles, size, 0); }
        public int GetParticles(Particle[] particles, int size, int offset) {
            int n = Math.Max(0, Math.Min(Math.Min(size, particles.Length), this.particles.Count - offset));
            for (int i = 0; i < n; i++) particles[i] = this.particles[offset + i];
            return n;
        }
        public void SetParticles(Particle[] particles) { SetParticles(particles, particles.Length, 0); }
        public void SetParticles(Particle[] particles, int size) { SetParticles(particles, size, 0); }
        /// <summary>Replaces the particles from offset on with the first size given (as Unity, the count becomes offset + size); dead ones are dropped.</summary>
        public void SetParticles(Particle[] particles, int size, int offset) {
            size = Math.Min(size, particles.Length);
            offset = Math.Min(offset, this.particles.Count);
            var list = this.particles.Take(offset).Concat(particles.Take(size)).Take(maxParticlesValue).ToList();
            for (int s = 0; s < 2; s++) {
                var c = custom[s].Take(list.Count).ToList();
                while (c.Count < list.Count) c.Add(Vector4.zero);
                custom[s] = c;
            }
            this.particles = list;
            RemoveDead();
        }
        public int GetCustomParticleData(List<Vector4> customData, ParticleSystemCustomData streamIndex) {
            customData.Clear();
            customData.AddRange(custom[(int)streamIndex]);
            return customData.Count;
        }

        void RemoveDead() {
            for (int i = particles.Count - 1; i >= 0; i--)
                if (particles[i].remainingLifetime <= 0f) { particles.RemoveAt(i); custom[0].RemoveAt(i); custom[1].RemoveAt(i); }
        }
        bool Tick(float unscaled, float scaled) {
            if (destroyed) return false;
            if (gameObject == null || !gameObject.activeInHierarchy || paused) return playing;
            Step((unscaledValue ? unscaled : scaled) * simulationSpeedValue);
            return playing;
        }
        /// <summary>One step: age and move the particles, emit at the rate while emitting, end a non-looping system after its duration.</summary>
        void Step(float dt) {
            if (!playing || dt <= 0f) return;
            for (int i = 0; i < particles.Count; i++) {
                Particle p = particles[i];
                p.remainingLifetime -= dt;
                p.velocity += Physics.gravity * gravityValue.constantMax * dt;
                p.position += p.velocity * dt;
                particles[i] = p;
            }
            RemoveDead();
            if (emitting) {
                float from = playTime;
                playTime += dt;
                if (emissionEnabled && playTime > startDelayValue.constantMax) {
                    emitDebt += rateValue.Evaluate(playTime, Random.value) * dt;
                    int n = (int)emitDebt;
                    emitDebt -= n;
                    Emit(n);
                }
                if (!loopValue && playTime >= durationValue + startDelayValue.constantMax) emitting = false;
                else if (loopValue && playTime >= durationValue + startDelayValue.constantMax) playTime -= durationValue;
            }
            if (!emitting && particles.Count == 0) playing = false;
        }
    }
}
