// Part of the stand-in for the ARDI server (see ArdiStandIn.cs): a minimal HTTP/1.1 listener on 127.0.0.1,
// one request per connection (Connection: close), GET and form POST.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ArdiServer {
    public class Request {
        public string Method, Path;
        public Dictionary<string, string> Query = new Dictionary<string, string>();
        public Dictionary<string, string> Form = new Dictionary<string, string>();
        public string this[string key] {
            get { string v; return Form.TryGetValue(key, out v) || Query.TryGetValue(key, out v) ? v : null; }
        }
    }

    public class Response {
        public int Status = 200;
        public string ContentType = "text/xml";
        public byte[] Body = new byte[0];
        public static Response Text(string s, string type = "text/xml") { return new Response { ContentType = type, Body = Encoding.UTF8.GetBytes(s) }; }
        public static Response NotFound() { return new Response { Status = 404, ContentType = "text/plain", Body = Encoding.UTF8.GetBytes("not found") }; }
    }

    public class HttpHost {
        readonly TcpListener listener;
        readonly Func<Request, Response> handler;
        volatile bool running;
        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        public HttpHost(int port, Func<Request, Response> handler) {
            listener = new TcpListener(IPAddress.Loopback, port);
            this.handler = handler;
        }

        public void Start() {
            listener.Start();
            running = true;
            new Thread(Accept) { IsBackground = true, Name = "ArdiServer:" + Port }.Start();
        }

        public void Stop() { running = false; listener.Stop(); }

        void Accept() {
            while (running) {
                TcpClient c;
                try { c = listener.AcceptTcpClient(); } catch { return; }
                new Thread(() => Serve(c)) { IsBackground = true }.Start();
            }
        }

        static string ReadLine(Stream s) {
            var sb = new StringBuilder();
            int b;
            while ((b = s.ReadByte()) != -1 && b != '\n') if (b != '\r') sb.Append((char)b);
            return b == -1 && sb.Length == 0 ? null : sb.ToString();
        }

        public static void ParseQuery(string q, Dictionary<string, string> into) {
            foreach (string pair in q.Split('&')) {
                if (pair == "") continue;
                int eq = pair.IndexOf('=');
                string k = Uri.UnescapeDataString((eq < 0 ? pair : pair.Substring(0, eq)).Replace('+', ' '));
                into[k] = eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
            }
        }

        void Serve(TcpClient c) {
            using (c) {
                try {
                    c.ReceiveTimeout = 10000;
                    Stream s = c.GetStream();
                    // Plain HTTP only: a TLS handshake (the client's https probe) is closed at once, so the client falls back to http.
                    int b0 = s.ReadByte();
                    if (b0 == -1 || b0 == 0x16) return;
                    string[] first = ((char)b0 + (ReadLine(s) ?? "")).Split(' ');
                    if (first.Length < 2) return;
                    var req = new Request { Method = first[0] };
                    var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    string line;
                    while (!string.IsNullOrEmpty(line = ReadLine(s))) {
                        int colon = line.IndexOf(':');
                        if (colon > 0) headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                    }
                    // The path ends at the first '?' or '&' (the client sends e.g. /api/getuserpersistent&camera=true?apicode=X).
                    string target = first[1];
                    int cut = target.IndexOfAny(new[] { '?', '&' });
                    req.Path = cut < 0 ? target : target.Substring(0, cut);
                    if (cut >= 0) ParseQuery(target.Substring(cut + 1).Replace('?', '&'), req.Query);
                    string v;
                    if (headers.TryGetValue("Expect", out v) && v.ToLower().Contains("100-continue")) {
                        byte[] cont = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                        s.Write(cont, 0, cont.Length);
                    }
                    if (headers.TryGetValue("Content-Length", out v) && int.Parse(v) > 0) {
                        byte[] body = new byte[int.Parse(v)];
                        int got = 0;
                        while (got < body.Length) { int n = s.Read(body, got, body.Length - got); if (n <= 0) break; got += n; }
                        ParseQuery(Encoding.UTF8.GetString(body, 0, got), req.Form);
                    }
                    Response res;
                    try { res = handler(req) ?? Response.NotFound(); }
                    catch (Exception e) { res = new Response { Status = 500, ContentType = "text/plain", Body = Encoding.UTF8.GetBytes(e.Message) }; }
                    string head = "HTTP/1.1 " + res.Status + (res.Status == 200 ? " OK" : res.Status == 404 ? " Not Found" : " Server Error") + "\r\n"
                        + "Content-Type: " + res.ContentType + "\r\nContent-Length: " + res.Body.Length + "\r\n"
                        + "Access-Control-Allow-Origin: *\r\nConnection: close\r\n\r\n";
                    byte[] h = Encoding.ASCII.GetBytes(head);
                    s.Write(h, 0, h.Length);
                    s.Write(res.Body, 0, res.Body.Length);
                    s.Flush();
                }
                catch (IOException) { }
            }
        }
    }
}
