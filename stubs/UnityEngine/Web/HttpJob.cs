// Stand-in for the Unity engine: the HTTP transport behind WWW and UnityWebRequest (System.Net.Http on a worker thread; also file:// URLs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Text;
using System.Threading;

namespace UnityEngine {
    internal sealed class HttpJob {
        // Request
        public string Url, Method = "GET";
        public byte[] Body;
        public readonly Dictionary<string, string> RequestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public int TimeoutSeconds;
        public bool Chunked, UseHttpContinue;
        public Func<byte[], bool> ValidateCertificate;
        public int RedirectLimit = 32;
        /// <summary>Called on the worker thread once the response is written (or the request failed), just after Done.</summary>
        public Action Finished;

        // Response (written by the worker before Done is set)
        volatile bool done;
        public bool Done { get { return done; } }
        public byte[] Data;
        public long ResponseCode;
        public string StatusLine, Error;
        public bool NetworkError;
        public readonly Dictionary<string, string> ResponseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        long received, expected = -1, sent;
        public long BytesReceived { get { return Interlocked.Read(ref received); } }
        public long BytesSent { get { return Interlocked.Read(ref sent); } }
        public float DownloadProgress {
            get {
                if (done) return 1f;
                long e = Interlocked.Read(ref expected);
                return e > 0 ? Math.Min(1f, (float)BytesReceived / e) : 0f;
            }
        }
        public float UploadProgress {
            get {
                if (done) return 1f;
                return Body == null || Body.Length == 0 ? (responseStarted ? 1f : 0f) : (float)BytesSent / Body.Length;
            }
        }
        volatile bool responseStarted, aborted;
        CancellationTokenSource cancel;

        static HttpJob() {
            // .NET Framework allows 2 connections per host; Unity has no such low limit, and scripts start many downloads at once.
            if (ServicePointManager.DefaultConnectionLimit < 16) ServicePointManager.DefaultConnectionLimit = 16;
        }

        /// <summary>Runs the request on its own background thread (blocking I/O there would starve the thread pool).</summary>
        public void Start() { new Thread(Run) { IsBackground = true, Name = "UnityWebRequest" }.Start(); }

        public void Abort() {
            if (done) return;
            aborted = true;
            try { cancel?.Cancel(); } catch (ObjectDisposedException) { }
        }

        /// <summary>Turns a Unity-style URL into a Uri: no scheme means http, a rooted path means a local file.</summary>
        internal static Uri MakeUri(string url) {
            url = (url ?? "").Trim();
            if (url.IndexOf("://", StringComparison.Ordinal) < 0) {
                if (url.StartsWith("/") || (url.Length > 2 && url[1] == ':' && (url[2] == '\\' || url[2] == '/'))) return new Uri(Path.GetFullPath(url));
                url = "http://" + url;
            }
            return new Uri(url);
        }

        void Run() {
            try {
                Uri uri = MakeUri(Url);
                if (uri.IsFile) ReadFile(uri); else Http(uri);
            } catch (Exception e) {
                if (Error == null) { Error = aborted ? "Request aborted" : e.Message; NetworkError = true; }
            }
            if (aborted && Error == null) { Error = "Request aborted"; NetworkError = true; }
            if (Data == null) Data = new byte[0];
            done = true;
            try { Finished?.Invoke(); } catch (Exception e) { Debug.LogException(e); }
        }

        void ReadFile(Uri uri) {
            string path = Uri.UnescapeDataString(uri.LocalPath);
            // "file:///" before an absolute path ("file:////tmp/x", as ScriptSystem2.RunFile joins them) names a local file, as the
            // engine reads it, not a network share.
            if (path.StartsWith(@"\\") && Path.DirectorySeparatorChar == '/') path = path.Replace('\\', '/');
            if (!File.Exists(path)) { Error = "Cannot connect to destination host (file not found: " + path + ")"; NetworkError = true; return; }
            byte[] all = File.ReadAllBytes(path);
            Interlocked.Exchange(ref expected, all.Length);
            Data = all;
            Interlocked.Exchange(ref received, all.Length);
            ResponseCode = 200;
            StatusLine = "HTTP/1.1 200 OK";
            ResponseHeaders["Content-Length"] = all.Length.ToString();
        }

        // One shared client for plain requests; a request with its own certificate check or redirect limit gets its own.
        // (HttpClient rather than HttpWebRequest: Mono's synchronous HttpWebRequest stalls for seconds when many requests start at once.)
        static HttpClient shared;
        static readonly object sharedLock = new object();
        static HttpClient NewClient(Func<byte[], bool> validate, int redirects) {
            // A negative RedirectLimit turns redirects off here, just as zero does, whereas
            // UnityWebRequest treats any negative redirectLimit as no limit at all.
            var handler = new HttpClientHandler {
                AllowAutoRedirect = redirects > 0, AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate, UseCookies = false,
            };
            if (redirects > 0) handler.MaxAutomaticRedirections = redirects;
            if (validate != null)
                handler.ServerCertificateCustomValidationCallback = (msg, cert, chain, errors) => {
                    try { return validate(cert?.GetRawCertData()); } catch (Exception e) { Debug.LogException(e); return false; }
                };
            return new HttpClient(handler) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
        }

        void Http(Uri uri) {
            HttpClient client;
            bool own = ValidateCertificate != null || RedirectLimit != 32;
            if (own) client = NewClient(ValidateCertificate, RedirectLimit);
            else lock (sharedLock) client = shared ?? (shared = NewClient(null, 32));
            var msg = new HttpRequestMessage(new HttpMethod(Method), uri);
            msg.Headers.TryAddWithoutValidation("User-Agent", "UnityPlayer (stand-in)");
            bool hasBody = Body != null && (Body.Length > 0 || Method == "POST" || Method == "PUT");
            if (hasBody) {
                msg.Content = new ProgressContent(Body, n => Interlocked.Add(ref sent, n));
                msg.Content.Headers.TryAddWithoutValidation("Content-Type", "application/octet-stream");
                if (Chunked) msg.Headers.TransferEncodingChunked = true;
                if (UseHttpContinue && Body.Length > 0) msg.Headers.ExpectContinue = true;
            }
            foreach (var h in RequestHeaders) {
                string lower = h.Key.ToLowerInvariant();
                if (lower == "content-length" || lower == "transfer-encoding" || lower == "connection" || lower == "expect") continue;
                if (lower.StartsWith("content-")) {
                    if (msg.Content == null) continue;
                    msg.Content.Headers.Remove(h.Key);
                    msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                } else {
                    msg.Headers.Remove(h.Key);
                    if (!msg.Headers.TryAddWithoutValidation(h.Key, h.Value)) Debug.LogWarning("Header " + h.Key + " could not be set");
                }
            }
            cancel = TimeoutSeconds > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(TimeoutSeconds)) : new CancellationTokenSource();
            if (aborted) cancel.Cancel();
            try {
                using (HttpResponseMessage resp = client.SendAsync(msg, HttpCompletionOption.ResponseHeadersRead, cancel.Token).GetAwaiter().GetResult()) {
                    responseStarted = true;
                    ResponseCode = (int)resp.StatusCode;
                    StatusLine = "HTTP/" + resp.Version.Major + "." + resp.Version.Minor + " " + ResponseCode + " " + resp.ReasonPhrase;
                    foreach (var h in resp.Headers) ResponseHeaders[h.Key] = string.Join(", ", h.Value);
                    foreach (var h in resp.Content.Headers) ResponseHeaders[h.Key] = string.Join(", ", h.Value);
                    if (resp.Content.Headers.ContentLength > 0) Interlocked.Exchange(ref expected, resp.Content.Headers.ContentLength.Value);
                    var buffer = new MemoryStream();
                    if (Method != "HEAD") {
                        using (Stream s = resp.Content.ReadAsStreamAsync().GetAwaiter().GetResult()) {
                            var chunk = new byte[16384];
                            int n;
                            while ((n = s.ReadAsync(chunk, 0, chunk.Length, cancel.Token).GetAwaiter().GetResult()) > 0) {
                                buffer.Write(chunk, 0, n);
                                Interlocked.Add(ref received, n);
                            }
                        }
                    }
                    Data = buffer.ToArray();
                    if (ResponseCode >= 400) Error = StatusLine;
                }
            } catch (Exception e) {
                NetworkError = true;
                Error = aborted ? "Request aborted" : cancel.IsCancellationRequested || e is OperationCanceledException ? "Request timeout" : Describe(e);
            } finally {
                if (own) client.Dispose();
            }
        }

        static string Describe(Exception e) {
            for (Exception x = e; x != null; x = x.InnerException) {
                if (x is SocketException se) {
                    if (se.SocketErrorCode == SocketError.HostNotFound || se.SocketErrorCode == SocketError.NoData || se.SocketErrorCode == SocketError.TryAgain) return "Cannot resolve destination host";
                    return "Cannot connect to destination host";
                }
                if (x is AuthenticationException) return "Unable to complete SSL connection";
                if (x is WebException we) {
                    if (we.Status == WebExceptionStatus.NameResolutionFailure) return "Cannot resolve destination host";
                    if (we.Status == WebExceptionStatus.ConnectFailure) return "Cannot connect to destination host";
                    if (we.Status == WebExceptionStatus.TrustFailure || we.Status == WebExceptionStatus.SecureChannelFailure) return "Unable to complete SSL connection";
                }
            }
            return (e.InnerException ?? e).Message;
        }

        /// <summary>A request body that counts the bytes sent (uploadProgress).</summary>
        sealed class ProgressContent : HttpContent {
            readonly byte[] body; readonly Action<int> sentBytes;
            public ProgressContent(byte[] body, Action<int> sentBytes) { this.body = body; this.sentBytes = sentBytes; }
            protected override async System.Threading.Tasks.Task SerializeToStreamAsync(Stream stream, TransportContext context) {
                for (int off = 0; off < body.Length; off += 16384) {
                    int n = Math.Min(16384, body.Length - off);
                    await stream.WriteAsync(body, off, n).ConfigureAwait(false);
                    sentBytes(n);
                }
            }
            protected override bool TryComputeLength(out long length) { length = body.Length; return true; }
        }

        /// <summary>Decodes a response body as text, following a BOM or the charset of the Content-Type (UTF-8 otherwise).</summary>
        internal static string DecodeText(byte[] data, string contentType) {
            if (data == null || data.Length == 0) return "";
            if (data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF) return Encoding.UTF8.GetString(data, 3, data.Length - 3);
            if (data.Length >= 2 && data[0] == 0xFF && data[1] == 0xFE) return Encoding.Unicode.GetString(data, 2, data.Length - 2);
            if (data.Length >= 2 && data[0] == 0xFE && data[1] == 0xFF) return Encoding.BigEndianUnicode.GetString(data, 2, data.Length - 2);
            Encoding enc = Encoding.UTF8;
            int i = contentType == null ? -1 : contentType.IndexOf("charset=", StringComparison.OrdinalIgnoreCase);
            if (i >= 0) {
                string cs = contentType.Substring(i + 8).Split(';')[0].Trim().Trim('"', '\'');
                try { enc = Encoding.GetEncoding(cs); } catch (ArgumentException) { }
            }
            return enc.GetString(data);
        }

        // ---- URL escaping as WWW/UnityWebRequest do it: form encoding, space as '+' ----
        internal static string Escape(string s, Encoding e) { return s == null ? null : EscapeBytes((e ?? Encoding.UTF8).GetBytes(s)); }
        internal static string EscapeBytes(byte[] data) {
            var sb = new StringBuilder();
            foreach (byte b in data) {
                char c = (char)b;
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '-' || c == '_' || c == '.' || c == '*') sb.Append(c);
                else if (c == ' ') sb.Append('+');
                else sb.Append('%').Append(((int)b).ToString("x2"));
            }
            return sb.ToString();
        }

        internal static string Unescape(string s, Encoding e) {
            if (s == null) return null;
            var bytes = new List<byte>(s.Length);
            var enc = e ?? Encoding.UTF8;
            for (int i = 0; i < s.Length; i++) {
                char c = s[i];
                if (c == '+') bytes.Add((byte)' ');
                else if (c == '%' && i + 2 < s.Length && IsHex(s[i + 1]) && IsHex(s[i + 2])) { bytes.Add(Convert.ToByte(s.Substring(i + 1, 2), 16)); i += 2; }
                else if (char.IsHighSurrogate(c) && i + 1 < s.Length) { bytes.AddRange(enc.GetBytes(s.Substring(i, 2))); i++; }
                else bytes.AddRange(enc.GetBytes(c.ToString()));
            }
            return enc.GetString(bytes.ToArray());
        }
        static bool IsHex(char c) { return (c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F'); }
    }
}
