// Stand-in for the Unity engine: WWW, a real HTTP (or file://) request made on a worker thread; `yield return www` waits for it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine {
    public class WWW : CustomYieldInstruction, IDisposable {
        readonly HttpJob job;
        readonly int startFrame = Time.frameCount;
        Dictionary<string, string> headers;

        public WWW(string url) : this(url, (byte[])null, null) { }
        public WWW(string url, WWWForm form) : this(url, form?.data ?? new byte[0], form?.headers) { }
        public WWW(string url, byte[] postData) : this(url, postData, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers) {
            this.url = url;
            job = new HttpJob { Url = url, Method = postData != null ? "POST" : "GET", Body = postData };
            if (postData != null) job.RequestHeaders["Content-Type"] = "application/x-www-form-urlencoded";
            if (headers != null) foreach (var h in headers) job.RequestHeaders[h.Key] = h.Value;
            job.Start();
        }

        public string url { get; private set; }
        public bool isDone { get { return job.Done; } }
        /// <summary>As in the engine, a coroutine that yields a request resumes in a later frame than the one that made it.</summary>
        public override bool keepWaiting { get { return !job.Done || Time.frameCount == startFrame; } }
        public float progress { get { return job.DownloadProgress; } }
        public float uploadProgress { get { return job.UploadProgress; } }
        /// <summary>Null on success; the HTTP status ("404 Not Found") or the failure's message otherwise.</summary>
        public string error {
            get {
                if (!job.Done || job.Error == null) return null;
                if (job.NetworkError) return job.Error;
                string status = job.StatusLine ?? "";
                int sp = status.IndexOf(' ');
                return sp >= 0 ? status.Substring(sp + 1) : status;
            }
        }
        public byte[] bytes { get { return job.Done ? job.Data : new byte[0]; } }
        public string text { get { return job.Done ? HttpJob.DecodeText(job.Data, ContentType) : ""; } }
        public Dictionary<string, string> responseHeaders {
            get {
                if (!job.Done) return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                if (headers == null) {
                    var h = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (var kv in job.ResponseHeaders) h[kv.Key.ToUpperInvariant()] = kv.Value;
                    if (job.StatusLine != null) h["STATUS"] = job.StatusLine;
                    headers = h;
                }
                return headers;
            }
        }
        string ContentType { get { return job.ResponseHeaders.TryGetValue("Content-Type", out string c) ? c : null; } }

        /// <summary>A new texture decoded from the downloaded bytes at each call, as in Unity.</summary>
        public Texture2D texture { get { return MakeTexture(); } }
        Texture2D MakeTexture() {
            var t = new Texture2D(2, 2);
            if (job.Done && job.Data.Length > 0) t.LoadImage(job.Data);
            t.name = Path.GetFileNameWithoutExtension(SafePath());
            return t;
        }
        public void LoadImageIntoTexture(Texture2D texture) {
            if (texture != null && job.Done && job.Data.Length > 0) texture.LoadImage(job.Data);
        }

        /// <summary>Engine-native bundles can't be read here: a blank placeholder bundle.</summary>
        public AssetBundle assetBundle {
            get {
                if (!job.Done || job.Error != null) return null;
                try { var b = (AssetBundle)Activator.CreateInstance(typeof(AssetBundle), true); b.name = SafePath(); return b; }
                catch (Exception) { return null; }
            }
        }

        /// <summary>Audio is state-only here: a silent clip named after the URL.</summary>
        public AudioClip GetAudioClip() { return GetAudioClip(true, false); }
        public AudioClip GetAudioClip(bool threeD) { return GetAudioClip(threeD, false); }
        public AudioClip GetAudioClip(bool threeD, bool stream) {
            if (!job.Done || job.Error != null) return null;
            return AudioClip.FromFileData(Path.GetFileNameWithoutExtension(SafePath()), job.Data);
        }
        /// <summary>Video can't be decoded here: a movie texture that holds the name only.</summary>
        public MovieTexture GetMovieTexture() { return job.Done && job.Error == null ? MovieTexture.FromFileData(Path.GetFileNameWithoutExtension(SafePath()), job.Data) : null; }

        string SafePath() { try { return HttpJob.MakeUri(url).AbsolutePath; } catch (Exception) { return url ?? ""; } }

        public void Dispose() { job.Abort(); }

        public static string UnEscapeURL(string s) { return HttpJob.Unescape(s, Encoding.UTF8); }
        public static string UnEscapeURL(string s, Encoding e) { return HttpJob.Unescape(s, e); }
    }
}
