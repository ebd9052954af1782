// Stand-in for the Unity engine: audio as state (clips hold real samples; sources play by the clock, silently), listener, microphone (none).
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine {
    public enum FFTWindow { Rectangular = 0, Triangle = 1, Hamming = 2, Hanning = 3, Blackman = 4, BlackmanHarris = 5 }
    public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }
    public enum AudioDataLoadState { Unloaded = 0, Loading = 1, Loaded = 2, Failed = 3 }
    public enum AudioClipLoadType { DecompressOnLoad = 0, CompressedInMemory = 1, Streaming = 2 }
    public enum AudioType { UNKNOWN = 0, ACC = 1, AIFF = 2, IT = 10, MOD = 12, MPEG = 13, OGGVORBIS = 14, S3M = 17, WAV = 20, XM = 21, XMA = 22, VAG = 23, AUDIOQUEUE = 24 }

    /// <summary>Stand-in only: things that move on with the clock (audio, animation, particles), advanced at the end of each frame.</summary>
    internal static class MediaClock {
        static readonly List<Action<float>> ticking = new List<Action<float>>();
        static readonly HashSet<object> owners = new HashSet<object>();
        static readonly List<object> order = new List<object>();
        static MediaClock() { EngineLoop.EndOfFrame += Tick; }
        /// <summary>Ticks the owner with the frame's (unscaled, scaled) delta until the callback returns false.</summary>
        internal static void Add(object owner, Func<float, float, bool> tick) {
            lock (order) {
                if (!owners.Add(owner)) return;
                order.Add(owner);
                ticks[owner] = tick;
            }
        }
        static readonly Dictionary<object, Func<float, float, bool>> ticks = new Dictionary<object, Func<float, float, bool>>();
        static void Tick() {
            object[] now;
            lock (order) now = order.ToArray();
            foreach (object o in now) {
                bool keep;
                Func<float, float, bool> tick;
                lock (order) if (!ticks.TryGetValue(o, out tick)) continue;
                try { keep = !(o is Object u && Object.IsNull(u)) && tick(Time.unscaledDeltaTime, Time.deltaTime); }
                catch (Exception e) { Debug.LogException(e); keep = false; }
                if (!keep) lock (order) { order.Remove(o); owners.Remove(o); ticks.Remove(o); }
            }
        }
    }

    public sealed class AudioClip : Object {
        float[] data = new float[0];
        int frames, chans = 1, freq = 44100;
        public delegate void PCMReaderCallback(float[] data);
        public delegate void PCMSetPositionCallback(int position);
        PCMReaderCallback reader;
        PCMSetPositionCallback setPosition;

        AudioClip() { }

        public float length { get { return freq > 0 ? (float)frames / freq : 0f; } }
        public int samples { get { return frames; } }
        public int channels { get { return chans; } }
        public int frequency { get { return freq; } }
        public bool isReadyToPlay { get { return true; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) { return Create(name, lengthSamples, channels, frequency, stream, null, null); }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream, PCMReaderCallback pcmreadercallback) { return Create(name, lengthSamples, channels, frequency, stream, pcmreadercallback, null); }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream, PCMReaderCallback pcmreadercallback, PCMSetPositionCallback pcmsetpositioncallback) {
            if (channels <= 0) throw new ArgumentException("Number of channels passed to AudioClip.Create must be greater than zero");
            if (frequency <= 0) throw new ArgumentException("Frequency passed to AudioClip.Create must be greater than zero");
            if (lengthSamples <= 0) throw new ArgumentException("Length of created clip must be larger than 0");
            var c = new AudioClip { name = name, frames = lengthSamples, chans = channels, freq = frequency, data = new float[(long)lengthSamples * channels], reader = pcmreadercallback, setPosition = pcmsetpositioncallback };
            // a clip that is not streamed is filled by its reader at once, in blocks
            if (!stream && pcmreadercallback != null) {
                c.setPosition?.Invoke(0);
                const int block = 4096;
                for (int at = 0; at < c.data.Length; at += block * channels) {
                    var buf = new float[Math.Min(block * channels, c.data.Length - at)];
                    pcmreadercallback(buf);
                    Array.Copy(buf, 0, c.data, at, buf.Length);
                }
            }
            return c;
        }

        /// <summary>Interleaved samples from the frame offsetSamples, wrapping around the end of the clip.</summary>
        public bool GetData(float[] data, int offsetSamples) {
            if (data == null || this.data.Length == 0) return false;
            if (reader != null) { setPosition?.Invoke(offsetSamples); reader(data); return true; }
            long start = ((long)offsetSamples % frames + frames) % frames * chans;
            for (int i = 0; i < data.Length; i++) data[i] = this.data[(start + i) % this.data.Length];
            return true;
        }
        /// <summary>Writes interleaved samples from the frame offsetSamples, wrapping around the end of the clip.</summary>
        public bool SetData(float[] data, int offsetSamples) {
            if (data == null || this.data.Length == 0) return false;
            long start = ((long)offsetSamples % frames + frames) % frames * chans;
            int n = Math.Min(data.Length, this.data.Length);
            for (int i = 0; i < n; i++) this.data[(start + i) % this.data.Length] = data[i];
            return true;
        }

        internal override Object CloneAsset() {
            var c = (AudioClip)base.CloneAsset();
            c.data = (float[])data.Clone();
            return c;
        }

        /// <summary>Stand-in only: a clip from file bytes (as a download gives): WAV (PCM 8/16/24/32-bit or float) is decoded; other formats can't be read and give a silent clip of one sample.</summary>
        internal static AudioClip FromFileData(string name, byte[] bytes) {
            AudioClip c = TryWav(bytes);
            if (c == null) c = Create(name ?? "", 1, 1, 44100, false);
            c.name = name ?? "";
            return c;
        }
        static AudioClip TryWav(byte[] b) {
            if (b == null || b.Length < 44 || Encoding.ASCII.GetString(b, 0, 4) != "RIFF" || Encoding.ASCII.GetString(b, 8, 4) != "WAVE") return null;
            int format = 0, ch = 0, rate = 0, bits = 0, pos = 12;
            while (pos + 8 <= b.Length) {
                string id = Encoding.ASCII.GetString(b, pos, 4);
                int size = BitConverter.ToInt32(b, pos + 4), body = pos + 8;
                if (id == "fmt ") { format = BitConverter.ToInt16(b, body); ch = BitConverter.ToInt16(b, body + 2); rate = BitConverter.ToInt32(b, body + 4); bits = BitConverter.ToInt16(b, body + 14); if (format == -2 && size >= 40) format = BitConverter.ToInt16(b, body + 24); }
                else if (id == "data") {
                    if (ch <= 0 || rate <= 0 || bits <= 0) return null;
                    int bytesPer = bits / 8, count = Math.Min(size, b.Length - body) / bytesPer;
                    if (count / ch <= 0) return null;
                    var s = new float[count / ch * ch];
                    for (int i = 0; i < s.Length; i++) {
                        int o = body + i * bytesPer;
                        if (format == 3 && bits == 32) s[i] = BitConverter.ToSingle(b, o);
                        else if (bits == 8) s[i] = (b[o] - 128) / 128f;
                        else if (bits == 16) s[i] = BitConverter.ToInt16(b, o) / 32768f;
                        else if (bits == 24) s[i] = ((b[o] << 8 | b[o + 1] << 16 | b[o + 2] << 24) >> 8) / 8388608f;
                        else if (bits == 32) s[i] = BitConverter.ToInt32(b, o) / 2147483648f;
                        else return null;
                    }
                    var clip = Create("", s.Length / ch, ch, rate, false);
                    clip.data = s;
                    return clip;
                }
                pos = body + size + (size & 1);
            }
            return null;
        }
    }

    /// <summary>Plays silently: isPlaying, time and timeSamples follow the clock (unscaled, times pitch) until the clip ends, unless it loops.</summary>
    public class AudioSource : Behaviour {
        AudioClip clipValue;
        float playTime, oneShotLeft;
        bool playing, paused;
        public AudioClip clip { get { return clipValue; } set { if (!ReferenceEquals(clipValue, value)) { clipValue = value; playTime = 0f; playing = paused = false; } } }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public int priority { get; set; } = 128;
        public float spatialBlend { get; set; }
        public float spread { get; set; }
        public float maxDistance { get; set; } = 500f;
        public bool bypassEffects { get; set; }
        public bool bypassListenerEffects { get; set; }
        public bool bypassReverbZones { get; set; }
        public bool ignoreListenerVolume { get; set; }
        public bool ignoreListenerPause { get; set; }

        public bool isPlaying { get { return (playing && !paused) || oneShotLeft > 0f; } }
        public float time {
            get { return playTime; }
            set { playTime = clipValue != null ? Mathf.Clamp(value, 0f, clipValue.length) : 0f; }
        }
        public int timeSamples {
            get { return clipValue != null ? Math.Min((int)(playTime * clipValue.frequency), Math.Max(0, clipValue.samples - 1)) : 0; }
            set { if (clipValue != null) time = (float)value / clipValue.frequency; }
        }

        bool CanPlay() {
            if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return false; }
            return true;
        }
        public void Play() {
            if (!CanPlay() || clipValue == null) return;
            if (!paused) playTime = 0f;
            playing = true; paused = false;
            MediaClock.Add(this, Tick);
        }
        /// <summary>
        /// The delay is ignored and playback starts at once, unlike Unity, which holds the start
        /// back by that many samples (counted at 44.1 kHz).
        /// </summary>
        public void Play(ulong delay) { Play(); }
        public void Stop() { playing = paused = false; playTime = 0f; oneShotLeft = 0f; }
        public void Pause() { if (playing) paused = true; }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { PlayClipAtPoint(clip, position, 1f); }
        /// <summary>A temporary "One shot audio" object that plays the clip and is destroyed when it ends.</summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) {
            if (clip == null) return;
            var g = new GameObject("One shot audio");
            g.transform.position = position;
            var s = g.AddComponent<AudioSource>();
            s.clip = clip; s.volume = volume; s.spatialBlend = 1f;
            s.Play();
            Destroy(g, clip.length * (Time.timeScale < 0.01f ? 0.01f : Time.timeScale));
        }

        internal override void OnEnabledChanged() { if (!enabled) Stop(); }

        bool Tick(float unscaled, float scaled) {
            if (destroyed) return false;
            if (gameObject == null || !gameObject.activeInHierarchy) { Stop(); return false; }
            if (oneShotLeft > 0f) oneShotLeft = Mathf.Max(0f, oneShotLeft - unscaled);
            if (playing && !paused) {
                if (clipValue == null) { playing = false; playTime = 0f; }
                else {
                    float len = clipValue.length;
                    playTime += unscaled * pitch;
                    if (len <= 0f) { playing = false; playTime = 0f; }
                    else if (playTime >= len) {
                        if (loop) playTime %= len;
                        else { playing = false; playTime = 0f; }
                    }
                    else if (playTime < 0f) playTime = loop ? len + playTime % len : 0f;
                }
            }
            return (playing && !paused) || oneShotLeft > 0f;
        }

        /// <summary>Nothing is heard, so the spectrum and output are silence.</summary>
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window) { if (samples != null) Array.Clear(samples, 0, samples.Length); }
        public float[] GetSpectrumData(int numSamples, int channel, FFTWindow window) { return new float[numSamples]; }
    }

    public class AudioListener : Behaviour {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
        /// <summary>
        /// Only clears the array, unlike Unity, which fills it with the spectrum of what the
        /// listener hears.
        /// </summary>
        public static void GetSpectrumData(float[] samples, int channel, FFTWindow window) { if (samples != null) Array.Clear(samples, 0, samples.Length); }
    }

    /// <summary>No microphone is present.</summary>
    public static class Microphone {
        public static string[] devices { get { return new string[0]; } }
        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency) {
            Debug.LogWarning("Microphone.Start: no recording device is present");
            return null;
        }
        public static void End(string deviceName) { }
        public static int GetPosition(string deviceName) { return 0; }
        public static void GetDeviceCaps(string deviceName, out int minFreq, out int maxFreq) { minFreq = 0; maxFreq = 0; }
    }
}
