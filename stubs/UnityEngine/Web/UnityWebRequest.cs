// Stand-in for the Unity engine: UnityEngine.Networking (UnityWebRequest with its handlers), real HTTP on a worker thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine.Networking {
    /// <summary>
    /// Factories and setters build a request, and SendWebRequest copies its url, method, body,
    /// Content-Type and headers into an HttpJob; after that, setting a header or sending again
    /// throws. When the job finishes, the download handler gets the body unless a network error
    /// occurred, and an exception from the handler turns the result into DataProcessingError. The
    /// operation's completion is then posted to EngineLoop. Unity feeds the handler data as it
    /// arrives, but here nothing reaches it before the transfer ends, so a buffer handler's data
    /// and text stay null until then.
    /// </summary>
    public class UnityWebRequest : IDisposable {
        public const string kHttpVerbGET = "GET", kHttpVerbHEAD = "HEAD", kHttpVerbPOST = "POST", kHttpVerbPUT = "PUT", kHttpVerbCREATE = "CREATE", kHttpVerbDELETE = "DELETE";
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        HttpJob job;
        UnityWebRequestAsyncOperation operation;
        string handlerError;
        volatile bool done;

        public UnityWebRequest() { }
        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(Uri uri) : this(uri.AbsoluteUri) { }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(Uri uri, string method) : this(uri.AbsoluteUri, method) { }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) {
            this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler;
        }
        public UnityWebRequest(Uri uri, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(uri.AbsoluteUri, method, downloadHandler, uploadHandler) { }

        // ---- Factories ----
        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null); }
        public static UnityWebRequest Get(Uri uri) { return Get(uri.AbsoluteUri); }
        public static UnityWebRequest Delete(string uri) { return new UnityWebRequest(uri, kHttpVerbDELETE); }
        public static UnityWebRequest Head(string uri) { return new UnityWebRequest(uri, kHttpVerbHEAD); }
        public static UnityWebRequest Put(string uri, byte[] bodyData) { return new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData)); }
        public static UnityWebRequest Put(string uri, string bodyData) { return Put(uri, Encoding.UTF8.GetBytes(bodyData ?? "")); }
        /// <summary>The string is URL-encoded and sent as a form body.</summary>
        public static UnityWebRequest Post(string uri, string postData) {
            return PostBody(uri, Encoding.UTF8.GetBytes(HttpJob.Escape(postData ?? "", Encoding.UTF8)), "application/x-www-form-urlencoded");
        }
        public static UnityWebRequest Post(string uri, WWWForm formData) {
            WWWForm form = formData ?? new WWWForm();
            var r = PostBody(uri, form.data, null);
            foreach (var h in form.headers) {
                if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) r.uploadHandler.contentType = h.Value;
                else r.SetRequestHeader(h.Key, h.Value);
            }
            return r;
        }
        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields) {
            var form = new WWWForm();
            if (formFields != null) foreach (var f in formFields) form.AddField(f.Key, f.Value);
            return Post(uri, form);
        }
        public static UnityWebRequest Post(string uri, List<IMultipartFormSection> multipartFormSections) {
            byte[] boundary = GenerateBoundary();
            return PostBody(uri, SerializeFormSections(multipartFormSections, boundary), "multipart/form-data; boundary=" + Encoding.ASCII.GetString(boundary));
        }
        static UnityWebRequest PostBody(string uri, byte[] body, string contentType) {
            var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(body));
            if (contentType != null) r.uploadHandler.contentType = contentType;
            return r;
        }

        public static byte[] GenerateBoundary() { return Encoding.ASCII.GetBytes("----UnityStandIn" + Guid.NewGuid().ToString("N").Substring(0, 24)); }
        public static byte[] SerializeFormSections(List<IMultipartFormSection> multipartFormSections, byte[] boundary) {
            var ms = new MemoryStream();
            string b = Encoding.ASCII.GetString(boundary);
            Action<string> write = s => { byte[] x = Encoding.UTF8.GetBytes(s); ms.Write(x, 0, x.Length); };
            foreach (IMultipartFormSection s in multipartFormSections ?? new List<IMultipartFormSection>()) {
                write("--" + b + "\r\nContent-Disposition: form-data; name=\"" + s.sectionName + "\""
                    + (s.fileName != null ? "; filename=\"" + s.fileName + "\"" : "") + "\r\n"
                    + (s.contentType != null ? "Content-Type: " + s.contentType + "\r\n" : "") + "\r\n");
                byte[] d = s.sectionData ?? new byte[0];
                ms.Write(d, 0, d.Length);
                write("\r\n");
            }
            write("--" + b + "--\r\n");
            return ms.ToArray();
        }

        // ---- Settings ----
        public string url { get; set; }
        public Uri uri { get { return HttpJob.MakeUri(url); } set { url = value?.AbsoluteUri; } }
        public string method { get; set; } = kHttpVerbGET;
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public CertificateHandler certificateHandler { get; set; }
        public int timeout { get; set; }
        public bool chunkedTransfer { get; set; }
        public bool useHttpContinue { get; set; } = true;
        public int redirectLimit { get; set; } = 32;
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;
        public bool disposeCertificateHandlerOnDispose { get; set; } = true;

        public void SetRequestHeader(string name, string value) {
            if (job != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its request headers cannot be altered");
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Cannot set a Request Header with a null or empty name");
            requestHeaders[name] = value ?? "";
        }

        // ---- Sending ----
        public UnityWebRequestAsyncOperation SendWebRequest() {
            if (job != null) throw new InvalidOperationException("UnityWebRequest has already been sent; it cannot be sent again");
            operation = new UnityWebRequestAsyncOperation(this);
            job = new HttpJob {
                Url = url, Method = string.IsNullOrEmpty(method) ? kHttpVerbGET : method.ToUpperInvariant(), Body = uploadHandler?.data,
                TimeoutSeconds = timeout, Chunked = chunkedTransfer, UseHttpContinue = useHttpContinue, RedirectLimit = redirectLimit,
            };
            if (uploadHandler != null && uploadHandler.contentType != null) job.RequestHeaders["Content-Type"] = uploadHandler.contentType;
            foreach (var h in requestHeaders) job.RequestHeaders[h.Key] = h.Value;
            CertificateHandler cert = certificateHandler;
            if (cert != null) job.ValidateCertificate = data => cert.Validate(data);
            UnityWebRequestAsyncOperation op = operation;
            job.Finished = () => {
                try { if (!job.NetworkError) downloadHandler?.Receive(job.Data, ResponseHeaderOrNull("Content-Type")); }
                catch (Exception e) { handlerError = e.Message; }
                done = true;
                EngineLoop.Post(op.Complete);
            };
            job.Start();
            return operation;
        }
        [Obsolete("Use SendWebRequest.")] public UnityWebRequestAsyncOperation Send() { return SendWebRequest(); }

        public void Abort() { job?.Abort(); }
        public void Dispose() {
            if (job != null && !job.Done) job.Abort();
            if (disposeDownloadHandlerOnDispose) downloadHandler?.Dispose();
            if (disposeUploadHandlerOnDispose) uploadHandler?.Dispose();
            if (disposeCertificateHandlerOnDispose) certificateHandler?.Dispose();
        }

        // ---- Results ----
        public bool isDone { get { return done; } }
        public Result result {
            get {
                if (!done) return Result.InProgress;
                if (job.NetworkError) return Result.ConnectionError;
                if (job.ResponseCode >= 400) return Result.ProtocolError;
                return handlerError != null ? Result.DataProcessingError : Result.Success;
            }
        }
        /// <summary>Null on success; the status line ("HTTP/1.1 404 Not Found") or the failure's description otherwise.</summary>
        public string error { get { return !done ? null : job.Error ?? handlerError; } }
        public float downloadProgress { get { return job == null ? -1f : job.DownloadProgress; } }
        public float uploadProgress { get { return job == null ? -1f : job.UploadProgress; } }

        string ResponseHeaderOrNull(string name) { return job != null && job.ResponseHeaders.TryGetValue(name, out string v) ? v : null; }

        public static string UnEscapeURL(string s) { return HttpJob.Unescape(s, Encoding.UTF8); }
        public static string UnEscapeURL(string s, Encoding e) { return HttpJob.Unescape(s, e); }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }
        public UnityWebRequest webRequest { get; private set; }
        public override float progress { get { return isDone ? 1f : Math.Max(0f, webRequest.downloadProgress); } }
    }

    // ---- Download handlers: receive the whole body on the worker thread once it has arrived ----
    public class DownloadHandler : IDisposable {
        volatile bool received;
        byte[] bytes;
        string contentType;
        public bool isDone { get { return received; } }
        public byte[] data { get { return GetData(); } }
        public string text { get { return GetText(); } }
        public string error { get; protected set; }
        protected virtual byte[] GetData() { return bytes; }
        protected virtual string GetText() { byte[] d = GetData(); return d == null ? null : HttpJob.DecodeText(d, contentType); }
        internal virtual void Receive(byte[] body, string type) { bytes = body; contentType = type; received = true; }
        public virtual void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler {
        public static string GetContent(UnityWebRequest www) { return www.downloadHandler?.text; }
    }

    public sealed class DownloadHandlerTexture : DownloadHandler {
        /// <summary>
        /// The readable flag is stored but never read, so the texture is built the same way
        /// whatever was passed, whereas Unity keeps no CPU-side copy of a texture downloaded as
        /// non-readable.
        /// </summary>
        readonly bool readable;
        Texture2D tex;
        public DownloadHandlerTexture() : this(true) { }
        public DownloadHandlerTexture(bool readable) { this.readable = readable; }
        /// <summary>Decoded on first access (on the loop's thread) from the downloaded bytes.</summary>
        public Texture2D texture {
            get {
                if (tex == null && isDone) {
                    tex = new Texture2D(2, 2);
                    byte[] d = GetData();
                    if (d != null && d.Length > 0) tex.LoadImage(d);
                }
                return tex;
            }
        }
        public static Texture2D GetContent(UnityWebRequest www) { return (www.downloadHandler as DownloadHandlerTexture)?.texture; }
    }

    public sealed class DownloadHandlerFile : DownloadHandler {
        readonly string path;
        readonly bool append;
        public DownloadHandlerFile(string path) { this.path = path; }
        public DownloadHandlerFile(string path, bool append) { this.path = path; this.append = append; }
        protected override byte[] GetData() { throw new NotSupportedException("Raw data access is not supported"); }
        protected override string GetText() { throw new NotSupportedException("String access is not supported"); }
        internal override void Receive(byte[] body, string type) {
            string dir = Path.GetDirectoryName(Path.GetFullPath(path));
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            using (var f = new FileStream(path, append ? FileMode.Append : FileMode.Create)) f.Write(body, 0, body.Length);
            base.Receive(body, type);
        }
    }

    public class UploadHandler : IDisposable {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
        /// <summary>
        /// This is always 0 here, even after sending, whereas Unity reports how much of the body
        /// has been uploaded.
        /// </summary>
        public float progress { get { return 0f; } }
        public virtual void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public class CertificateHandler : IDisposable {
        /// <summary>Return true to accept the server's certificate (raw DER bytes).</summary>
        protected virtual bool ValidateCertificate(byte[] certificateData) { return false; }
        internal bool Validate(byte[] certificateData) { return ValidateCertificate(certificateData); }
        public void Dispose() { }
    }

    public static class UnityWebRequestTexture {
        public static UnityWebRequest GetTexture(string uri) { return GetTexture(uri, false); }
        public static UnityWebRequest GetTexture(string uri, bool nonReadable) { return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(!nonReadable), null); }
        public static UnityWebRequest GetTexture(Uri uri) { return GetTexture(uri.AbsoluteUri, false); }
    }

    // ---- Multipart form sections ----
    public interface IMultipartFormSection {
        string sectionName { get; }
        byte[] sectionData { get; }
        string fileName { get; }
        string contentType { get; }
    }

    public class MultipartFormDataSection : IMultipartFormSection {
        readonly string name, type;
        readonly byte[] value;
        public MultipartFormDataSection(string name, byte[] data, string contentType) { this.name = name; value = data; type = contentType; }
        public MultipartFormDataSection(string name, byte[] data) : this(name, data, null) { }
        public MultipartFormDataSection(byte[] data) : this(null, data) { }
        public MultipartFormDataSection(string name, string data, Encoding encoding, string contentType)
            : this(name, (encoding ?? Encoding.UTF8).GetBytes(data ?? ""), (contentType ?? "text/plain") + "; charset=" + (encoding ?? Encoding.UTF8).WebName) { }
        public MultipartFormDataSection(string name, string data, string contentType) : this(name, data, Encoding.UTF8, contentType) { }
        public MultipartFormDataSection(string name, string data) : this(name, data, "text/plain") { }
        public MultipartFormDataSection(string data) : this(null, data) { }
        public string sectionName { get { return name; } }
        public byte[] sectionData { get { return value; } }
        public string fileName { get { return null; } }
        public string contentType { get { return type; } }
    }

    public class MultipartFormFileSection : IMultipartFormSection {
        readonly string name, file, type;
        readonly byte[] value;
        public MultipartFormFileSection(string name, byte[] data, string fileName, string contentType) {
            this.name = name ?? "file"; value = data; file = fileName ?? "file.dat"; type = contentType ?? "application/octet-stream";
        }
        public MultipartFormFileSection(byte[] data) : this(null, data, null, null) { }
        public MultipartFormFileSection(string fileName, byte[] data) : this(null, data, fileName, null) { }
        public MultipartFormFileSection(string name, string data, Encoding dataEncoding, string fileName)
            : this(name, (dataEncoding ?? Encoding.UTF8).GetBytes(data ?? ""), fileName, "text/plain; charset=" + (dataEncoding ?? Encoding.UTF8).WebName) { }
        public MultipartFormFileSection(string data, Encoding dataEncoding, string fileName) : this(null, data, dataEncoding, fileName) { }
        public MultipartFormFileSection(string data, string fileName) : this(data, null, fileName) { }
        public string sectionName { get { return name; } }
        public byte[] sectionData { get { return value; } }
        public string fileName { get { return file; } }
        public string contentType { get { return type; } }
    }
}
