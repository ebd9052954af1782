// Stand-in for a Milestone XProtect video server (shared/protocols.md §4.1), serving one camera per sub-folder of a
// folder of JPEGs (or one camera "Camera 1" for the folder itself, when it holds the images):
// - HTTP GET /systeminfo.xml with Basic auth: <systeminfo><servers><server><host/><port/><cameras><camera cameraid><name/>;
// - the image server on TCP: <methodcall> requests ending in \r\n\r\n; connect (user and password checked) answers a
//   <methodresponse>; live sends an ImageResponse for each image in turn at the frame rate until stop; goto sends the
//   image of that time (the images lie one frame apart from the start time); stop answers a <methodresponse>.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

/// <summary>
/// Serves a fixed set of JPEG files for each camera, with camera GUIDs numbered in folder order.
/// One thread accepts image connections and one more runs each session, and a live request starts a
/// further thread that writes frames to the same stream under the session's lock. Live frames cycle
/// through the images without end, where a real server sends camera footage. A goto picks image
/// floor((time - StartTime) * fps), clamped to the first or last image: 1.3 s after the start at 5
/// fps gives image 6. A connect whose connectparam contains connectiontoken= succeeds without the
/// token being checked, and any other request before a successful connect ends the session.
/// </summary>
public class XProtectStandIn {
    readonly string folder, user, password;
    readonly float fps;
    /// <summary>The time of each camera's first image; the others follow one frame apart.</summary>
    public readonly DateTime StartTime = new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    readonly Dictionary<string, string[]> cameras = new Dictionary<string, string[]>();   // guid -> images
    readonly Dictionary<string, string> names = new Dictionary<string, string>();
    HttpListener http;
    TcpListener images;
    public int HttpPort { get; private set; }
    public int ImagePort { get; private set; }

    public XProtectStandIn(string folder, string user, string password, float fps = 5f) {
        this.folder = folder; this.user = user; this.password = password; this.fps = fps;
        var dirs = Directory.GetDirectories(folder).OrderBy(d => d).ToList();
        if (Directory.GetFiles(folder, "*.jpg").Length > 0) dirs.Insert(0, folder);
        int n = 0;
        foreach (string d in dirs) {
            string[] jpgs = Directory.GetFiles(d, "*.jpg").OrderBy(f => f).ToArray();
            if (jpgs.Length == 0) continue;
            string guid = new Guid(++n, 0, 0, new byte[8]).ToString();
            cameras[guid] = jpgs;
            names[guid] = d == folder ? "Camera " + n : Path.GetFileName(d);
        }
    }

    /// <summary>Starts both servers on 127.0.0.1 (port 0: a free one).</summary>
    public void Start(int httpPort = 0, int imagePort = 0) {
        images = new TcpListener(IPAddress.Loopback, imagePort);
        images.Start();
        ImagePort = ((IPEndPoint)images.LocalEndpoint).Port;
        new Thread(AcceptImages) { IsBackground = true }.Start();

        if (httpPort == 0) { var l = new TcpListener(IPAddress.Loopback, 0); l.Start(); httpPort = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop(); }
        http = new HttpListener();
        http.Prefixes.Add("http://127.0.0.1:" + httpPort + "/");
        http.Start();
        HttpPort = httpPort;
        new Thread(ServeHttp) { IsBackground = true }.Start();
    }

    public void Stop() {
        try { http.Stop(); } catch { }
        try { images.Stop(); } catch { }
    }

    bool Authorised(string header) {
        if (header == null || !header.StartsWith("Basic ")) return false;
        string pair = Encoding.GetEncoding("ISO-8859-1").GetString(Convert.FromBase64String(header.Substring(6)));
        return pair == user + ":" + password;
    }

    void ServeHttp() {
        while (http.IsListening) {
            HttpListenerContext c;
            try { c = http.GetContext(); } catch { return; }
            try {
                byte[] body;
                if (!Authorised(c.Request.Headers["Authorization"])) { c.Response.StatusCode = 401; c.Response.AddHeader("WWW-Authenticate", "Basic realm=\"XProtect\""); body = new byte[0]; }
                else if (c.Request.Url.AbsolutePath == "/systeminfo.xml") {
                    var sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?><systeminfo><servers><server>");
                    sb.Append("<host>127.0.0.1</host><port>" + ImagePort + "</port><cameras>");
                    foreach (var kv in names) sb.Append("<camera cameraid=\"" + kv.Key + "\"><name>" + Escape(kv.Value) + "</name></camera>");
                    sb.Append("</cameras></server></servers></systeminfo>");
                    body = Encoding.UTF8.GetBytes(sb.ToString());
                    c.Response.ContentType = "text/xml";
                }
                else { c.Response.StatusCode = 404; body = new byte[0]; }
                c.Response.OutputStream.Write(body, 0, body.Length);
                c.Response.Close();
            } catch { }
        }
    }

    static string Escape(string s) { return s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;"); }

    void AcceptImages() {
        while (true) {
            TcpClient client;
            try { client = images.AcceptTcpClient(); } catch { return; }
            new Thread(() => Session(client)) { IsBackground = true }.Start();
        }
    }

    /// <summary>One camera session: requests are read and answered in turn; live frames go out from their own thread.</summary>
    void Session(TcpClient client) {
        NetworkStream s = client.GetStream();
        object send = new object();
        string guid = null;
        Thread live = null;
        bool streaming = false;
        try {
            while (true) {
                string req = ReadRequest(s);
                if (req == null) break;
                string method = Field(req, "methodname");
                if (method == "connect") {
                    string cam = Field(req, "cameraid");
                    bool ok = (Field(req, "username") == user && Field(req, "password") == password) || Field(req, "connectparam").Contains("connectiontoken=");
                    if (ok && cameras.ContainsKey(cam)) guid = cam;
                    Reply(s, send, "<methodresponse><requestid>" + Field(req, "requestid") + "</requestid><methodname>connect</methodname><result>" + (guid != null ? "OK" : "Error") + "</result></methodresponse>");
                }
                else if (guid == null) break;
                else if (method == "live") {
                    streaming = true;
                    string cam = guid;
                    live = new Thread(() => {
                        for (int i = 0; streaming; i = (i + 1) % cameras[cam].Length) {
                            try { Frame(s, send, cam, i); } catch { return; }
                            Thread.Sleep((int)(1000 / fps));
                        }
                    }) { IsBackground = true };
                    live.Start();
                }
                else if (method == "stop") {
                    streaming = false;
                    if (live != null) live.Join();
                    Reply(s, send, "<methodresponse><requestid>" + Field(req, "requestid") + "</requestid><methodname>stop</methodname></methodresponse>");
                }
                else if (method == "goto") {
                    DateTime at = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(long.Parse(Field(req, "time")));
                    int i = (int)Math.Floor((at - StartTime).TotalSeconds * fps);
                    Frame(s, send, guid, Math.Max(0, Math.Min(cameras[guid].Length - 1, i)));
                }
            }
        }
        catch { }
        streaming = false;
        client.Close();
    }

    long Ms(DateTime t) { return (long)(t - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds; }

    void Frame(Stream s, object send, string guid, int i) {
        byte[] jpg = File.ReadAllBytes(cameras[guid][i]);
        DateTime at = StartTime.AddSeconds(i / fps);
        string head = "ImageResponse\r\nContent-length: " + jpg.Length + "\r\nCurrent: " + Ms(at) + "\r\nPrev: " + Ms(at.AddSeconds(-1 / fps)) + "\r\nNext: " + Ms(at.AddSeconds(1 / fps)) + "\r\n\r\n";
        byte[] h = Encoding.ASCII.GetBytes(head);
        lock (send) { s.Write(h, 0, h.Length); s.Write(jpg, 0, jpg.Length); s.Flush(); }
    }

    static void Reply(Stream s, object send, string xml) {
        byte[] b = Encoding.ASCII.GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + xml + "\r\n\r\n");
        lock (send) { s.Write(b, 0, b.Length); s.Flush(); }
    }

    static string ReadRequest(Stream s) {
        var b = new List<byte>();
        while (true) {
            int c = s.ReadByte();
            if (c < 0) return null;
            b.Add((byte)c);
            int n = b.Count;
            if (n >= 4 && b[n - 4] == 13 && b[n - 3] == 10 && b[n - 2] == 13 && b[n - 1] == 10) return Encoding.ASCII.GetString(b.ToArray());
        }
    }

    static string Field(string xml, string name) {
        Match m = Regex.Match(xml, "<" + name + ">(.*?)</" + name + ">", RegexOptions.Singleline);
        return m.Success ? m.Groups[1].Value : "";
    }
}
