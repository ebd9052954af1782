// Stand-in for the Unity engine: WWWForm (url-encoded form, or multipart/form-data once binary data is added).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine {
    public class WWWForm {
        sealed class Field { public string Name, FileName, MimeType; public byte[] Value; public bool Binary; }
        readonly List<Field> fields = new List<Field>();
        readonly string boundary = "----UnityStandIn" + Guid.NewGuid().ToString("N").Substring(0, 24);
        /// <summary>
        /// Nothing in this stub sets multipart, since it has no AddBinaryData, so headers and data
        /// always give the url-encoded form; in Unity, adding binary data switches the form to
        /// multipart/form-data.
        /// </summary>
        bool multipart;

        public void AddField(string fieldName, string value) { AddField(fieldName, value, Encoding.UTF8); }
        public void AddField(string fieldName, string value, Encoding e) {
            fields.Add(new Field { Name = fieldName, Value = (e ?? Encoding.UTF8).GetBytes(value ?? ""), MimeType = "text/plain; charset=\"" + (e ?? Encoding.UTF8).WebName + "\"" });
        }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

        public Dictionary<string, string> headers {
            get {
                var h = new Dictionary<string, string>();
                h["Content-Type"] = multipart ? "multipart/form-data; boundary=" + boundary : "application/x-www-form-urlencoded";
                return h;
            }
        }

        public byte[] data {
            get {
                if (!multipart) {
                    var sb = new StringBuilder();
                    foreach (Field f in fields) {
                        if (sb.Length > 0) sb.Append('&');
                        sb.Append(HttpJob.Escape(f.Name, Encoding.UTF8)).Append('=').Append(HttpJob.EscapeBytes(f.Value));
                    }
                    return Encoding.ASCII.GetBytes(sb.ToString());
                }
                var ms = new MemoryStream();
                foreach (Field f in fields) {
                    string head = "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + f.Name + "\""
                        + (f.Binary ? "; filename=\"" + f.FileName + "\"" : "") + "\r\nContent-Type: " + f.MimeType + "\r\n\r\n";
                    Write(ms, Encoding.UTF8.GetBytes(head));
                    Write(ms, f.Value);
                    Write(ms, Encoding.ASCII.GetBytes("\r\n"));
                }
                Write(ms, Encoding.ASCII.GetBytes("--" + boundary + "--\r\n"));
                return ms.ToArray();
            }
        }

        static void Write(Stream s, byte[] b) { s.Write(b, 0, b.Length); }
    }
}
