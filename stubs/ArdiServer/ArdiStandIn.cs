// Stands in for the ARDI web server and its live-data service (shared/protocols.md sections 1 and 2), which the
// program talks to and which can't be had here. It serves plain HTTP on 127.0.0.1 (web port and data port are
// settings) and answers LAN discovery over UDP, computing every answer from the files of a data folder (README
// of the folder: sample/README.md) and from the request. Writes (setlocation, setcameras, user settings, live
// values pushed by a test) are stored back into the folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Threading;

namespace ArdiServer {
    public class ArdiStandIn {
        public readonly string Folder;
        readonly HttpHost web, data;
        readonly int discoveryPort;
        UdpClient discovery;
        readonly object gate = new object();
        readonly Dictionary<string, string> authCodes = new Dictionary<string, string>();
        readonly Dictionary<string, Subscription> subscriptions = new Dictionary<string, Subscription>();
        int nextId = 1;
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        const string Stamp = "yyyy-MM-dd HH:mm:ss";

        class Subscription { public Dictionary<string, string> Sent = new Dictionary<string, string>(); public List<string[]> Messages = new List<string[]>(); }

        /// <summary>dataPort 0 = webPort + 1; discoveryPort 0 = no discovery.</summary>
        public ArdiStandIn(string folder, int webPort, int dataPort = 0, int discoveryPort = 0) {
            Folder = folder;
            web = new HttpHost(webPort, Handle);
            data = new HttpHost(dataPort != 0 ? dataPort : webPort + 1, Handle);
            this.discoveryPort = discoveryPort;
        }

        public int WebPort { get { return web.Port; } }
        public int DataPort { get { return data.Port; } }
        /// <summary>Port of the collaboration link (stubs/CollabRelay), announced by /api/connect as service "collab"; 0 = none.</summary>
        public int CollabPort;

        public void Start() {
            web.Start();
            data.Start();
            if (discoveryPort != 0) {
                discovery = new UdpClient(new IPEndPoint(IPAddress.Loopback, discoveryPort));
                new Thread(Announce) { IsBackground = true, Name = "ArdiServer:discovery" }.Start();
            }
        }

        public void Stop() {
            web.Stop();
            data.Stop();
            if (discovery != null) discovery.Close();
        }

        /// <summary>A free loopback port whose number does not begin with 80 or 443 (see shared/protocols.md 0.1), with the
        /// next port (the default data port) free too.</summary>
        public static int FreePort() {
            while (true) {
                var l = new TcpListener(IPAddress.Loopback, 0);
                l.Start();
                int p = ((IPEndPoint)l.LocalEndpoint).Port;
                bool nextFree = p < 65535;
                if (nextFree) {
                    var next = new TcpListener(IPAddress.Loopback, p + 1);
                    try { next.Start(); next.Stop(); } catch (SocketException) { nextFree = false; }
                }
                l.Stop();
                if (nextFree && !p.ToString().StartsWith("80") && !p.ToString().StartsWith("443") && !(p + 1).ToString().StartsWith("80")) return p;
            }
        }

        // ---------- data folder ----------

        string PathOf(string name) { return Path.Combine(Folder, name); }

        /// <summary>Rows of a comma-separated table (first line = header); the last column keeps any further commas.</summary>
        List<string[]> Rows(string name) {
            var rows = new List<string[]>();
            if (!File.Exists(PathOf(name))) return rows;
            string[] lines = File.ReadAllLines(PathOf(name));
            if (lines.Length == 0) return rows;
            int cols = lines[0].Split(',').Length;
            foreach (string l in lines.Skip(1)) {
                if (l.Trim() == "" || l.StartsWith("#")) continue;
                string[] r = l.Split(new[] { ',' }, cols);
                if (r.Length == cols) rows.Add(r.Select(x => x.Trim()).ToArray());
            }
            return rows;
        }

        void WriteRows(string name, List<string[]> rows) {
            string header = File.ReadAllLines(PathOf(name))[0];
            File.WriteAllLines(PathOf(name), new[] { header }.Concat(rows.Select(r => string.Join(",", r))));
        }

        Dictionary<string, string> Site() {
            var d = new Dictionary<string, string>();
            if (File.Exists(PathOf("site.txt")))
                foreach (string l in File.ReadAllLines(PathOf("site.txt"))) {
                    int eq = l.IndexOf('=');
                    if (eq > 0 && !l.StartsWith("#")) d[l.Substring(0, eq).Trim()] = l.Substring(eq + 1).Trim();
                }
            return d;
        }

        string SiteValue(string key, string fallback) { string v; return Site().TryGetValue(key, out v) ? v : fallback; }

        /// <summary>The sub-sites of site.txt "site" (names joined by commas) as {url, name}: url = name in lower case, spaces as '_'.</summary>
        List<string[]> Sites() {
            return SiteValue("site", "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(n => new[] { n.Trim().ToLower().Replace(' ', '_'), n.Trim() }).ToList();
        }

        Dictionary<string, string> Live() {
            var d = new Dictionary<string, string>();
            foreach (var r in Rows("live.csv")) d[r[0]] = r[1];
            return d;
        }

        /// <summary>Sets a live value (stored into live.csv); subscribers get it at their next update.</summary>
        public void SetLive(string code, string value) {
            lock (gate) {
                var rows = Rows("live.csv");
                var row = rows.FirstOrDefault(r => r[0] == code);
                if (row != null) row[1] = value; else rows.Add(new[] { code, value });
                WriteRows("live.csv", rows);
            }
        }

        /// <summary>Queues an out-of-band message (e.g. pchange, moved) for every subscriber.</summary>
        public void PushMessage(string code, string value) {
            lock (gate) foreach (var s in subscriptions.Values) s.Messages.Add(new[] { code, value });
        }

        static string X(string s) { return SecurityElement.Escape(s ?? ""); }
        static string Commas(string spaced) { return string.Join(",", spaced.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)); }
        string PropType(string id) { var p = Rows("properties.csv").FirstOrDefault(r => r[0] == id); return p == null ? "TEXT" : p[2]; }
        string PropAttr(string id, string key) {
            var p = Rows("properties.csv").FirstOrDefault(r => r[0] == id);
            string kv = p == null ? null : p[3].Split(';').FirstOrDefault(a => a.StartsWith(key + "="));
            return kv == null ? "" : kv.Substring(key.Length + 1);
        }
        string Places(string id) { string p = PropAttr(id, "places"); return p == "" ? "2" : p; }
        string User(Request q) { string u; return q["apicode"] != null && authCodes.TryGetValue(q["apicode"], out u) ? u : "guest"; }

        // ---------- HTTP ----------

        Response Handle(Request q) {
            lock (gate) {
                // A sub-site of site.txt "site" is served at /s/{url}/... from the same data folder.
                foreach (string url in Sites().Select(x => x[0]))
                    if (q.Path.StartsWith("/s/" + url + "/")) q.Path = q.Path.Substring(url.Length + 3);
                switch (q.Path) {
                    case "/api/connect": return Connect();
                    case "/api/auth": return Auth(q);
                    case "/sso": return SignInPage(q);
                    case "/clients": return Response.Text("<clients>" + string.Concat(Rows("clients.csv").Where(r => r[0] == q["client"] && r[1] == q["platform"]).Select(r => "<client build=\"" + r[2] + "\">" + X(r[3]) + "</client>")) + "</clients>");
                    case "/api/licensecheck": return Response.Text("<licensecheck><module>" + X(q["module"]) + "</module><license>false</license></licensecheck>");
                    case "/api/getuserpersistent": return Persistent(q);
                    case "/api/setcameras": return SetCameras(q);
                    case "/share/getusersettings": return UserSettings(q);
                    case "/share/setusersettings": return SetUserSettings(q);
                    case "/api/getconfiguration":
                    case "/api/getconfiguration.php": return Configuration();
                    case "/api/getenvironments": return Response.Text("<environments>" + string.Concat(Rows("environments.csv").Select(r => "<asset id=\"" + r[0] + "\" name=\"" + X(r[1]) + "\"/>")) + "</environments>");
                    case "/api/getassethome": return AssetHome(q["id"]);
                    case "/api/getenvdetail": return EnvDetail(q["id"]);
                    case "/api/getunplaceditems.php": return Response.Text("<unplaced>" + string.Concat(Rows("assets.csv").Where(r => r[2] == q["id"] && r[4] == "").Select(r => "<unplacedasset id=\"" + r[0] + "\" name=\"" + X(r[1]) + "\"/>")) + "</unplaced>");
                    case "/api/getenvmodel": return ModelReply("models/env" + q["id"] + (q["level"] != null ? "_" + q["level"] : ""));
                    case "/api/getobjmodel": return NotModified(q["md5"], "models/" + q["id"]) ?? ModelReply("models/" + q["id"]);
                    // the legacy PHP forms (shared/protocols.md 1.7) of the same answers
                    case "/api/getenvmodel.php": return ModelReply("models/env" + q["id"]);
                    case "/api/getobjmodel.php": return ModelReply("models/" + q["id"]);
                    case "/api/getenvdetail.php": return LegacyAssets(q["id"], false);
                    case "/api/getdedetail.php": return LegacyAssets(q["id"], true);
                    case "/api/getdetails.php": return Response.Text("<details>" + string.Concat(Rows("assets.csv").Where(a => a[2] == q["id"]).Select(a => "<asset id=\"" + a[0] + "\"/>")) + "</details>");
                    case "/api/ve/getscene":
                    case "/api/getvedetail": return Scene(q);
                    case "/api/asset/info": return AssetInfo(q["id"]);
                    case "/api/getall":
                    case "/api/getall.php": return GetAll(q["asset"] ?? Rows("artags.csv").Where(r => r[0] == q["artag"]).Select(r => r[1]).FirstOrDefault());
                    case "/api/getverelationships": return Relationships(q["id"], q["individual"] == "true");
                    case "/api/getderelationships.php": return Relationships(q["id"], false);
                    case "/api/getenvtags":
                    case "/api/getenvtags.php": return Response.Text("<tags>" + string.Concat(Rows("tags.csv").Where(r => InEnv(r[0], q["id"])).Select(r => "<tag asset=\"" + r[0] + "\" name=\"" + X(r[1]) + "\"/>")) + "</tags>");
                    case "/api/getenvalerts":
                    case "/api/getenvalerts.php": return Alerts(q["id"]);
                    case "/api/gethistorybulk": return History(q, false);
                    case "/api/gethistorybulk.php": return History(q, true);
                    case "/api/trackobject": return Track(q);
                    case "/api/search": return Search(q["q"] ?? "", q["qid"], q["types"] == "1");
                    case "/api/setlocation":
                    case "/api/setlocation.php":
                    case "/api/setarlocation.php": return SetLocation(q);
                    case "/api/ve/pipework": return Pipework(q);
                    case "/api/asset/effects": return Effects(q);
                    case "/api/ve/getadditionaldata": return AdditionalData(q["propname"]);
                    case "/api/ve/getadditionalproperties": return AdditionalProperties(q["env"]);
                    case "/api/saveconnection": return SaveConnection(q);
                    case "/api/asset/copybehaviours": return CopyBehaviours(q["from"], q["to"]);
                    case "/api/getmaps": return Maps(q["id"]);
                    case "/api/vemodeldetails": return q.Method == "POST" ? SaveModelDetails(q["id"], q["content"]) : ModelDetails(q["id"]);
                    case "/api/measurement": return Measurement(q["code"]);
                    case "/tools/digitaltexture/gettexture": return FileReply(PathOf("digitaltextures/" + q["property"] + "_" + q["value"] + ".png"), "image/png");
                    case "/subscribe": return Subscribe(q["codes"] ?? "");
                    case "/update": return Update(q["id"]);
                    case "/unsubscribe": subscriptions.Remove(q["id"] ?? ""); return Response.Text("<unsubscribed/>");
                }
                if (q.Path.StartsWith("/media/layouts/")) {
                    string[] p = q.Path.Split('/');
                    return FileReply(PathOf("layouts/" + p[3] + "/" + p[4]), "image/png");
                }
                if (q.Path.StartsWith("/media/models/skins/")) {
                    string[] p = q.Path.Split('/');
                    return FileReply(PathOf("skins/" + p[4] + "/" + p[5]), "image/png");
                }
                // Recent events, or those whose name holds q (the client asks /api/event/search&q=..., read as a query).
                if (q.Path == "/api/event/recent" || q.Path == "/api/event/search") {
                    string text = q["q"] ?? "";
                    return Response.Text("<events>" + string.Concat(Rows("events.csv").Where(e => e[0].IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
                        .Select(e => "<event name=\"" + X(e[0]) + "\" start=\"" + X(e[1]) + "\" end=\"" + X(e[2]) + "\"/>")) + "</events>");
                }
                return Response.NotFound();
            }
        }

        // A model file by its base name: OBJ and PLY as text, SVG as image/svg+xml (the SVG level loader takes nothing
        // else), FBX as text when ASCII and as bytes when binary (starting "Kaydara"), as the client's loaders dispatch.
        // No such model: the web server's HTML error page, which the loaders log and replace with a cube (not model text).
        Response ModelReply(string name) {
            foreach (string ext in new[] { "obj", "ply" })
                if (File.Exists(PathOf(name + "." + ext))) return FileReply(PathOf(name + "." + ext), "text/plain");
            if (File.Exists(PathOf(name + ".svg"))) return FileReply(PathOf(name + ".svg"), "image/svg+xml");
            string fbx = PathOf(name + ".fbx");
            if (!File.Exists(fbx)) return new Response { Status = 404, ContentType = "text/html", Body = Encoding.UTF8.GetBytes("<html><body>Model not found</body></html>") };
            bool binary = File.Exists(fbx) && File.ReadAllBytes(fbx).Take(7).SequenceEqual(Encoding.ASCII.GetBytes("Kaydara"));
            return FileReply(fbx, binary ? "application/octet-stream" : "text/plain");
        }

        // md5 = hash of the client's cached copy (hex): 304 when it matches the model file that would be sent.
        Response NotModified(string md5, string name) {
            string f = new[] { "obj", "ply", "svg", "fbx" }.Select(e => PathOf(name + "." + e)).FirstOrDefault(File.Exists);
            if (md5 == null || f == null) return null;
            using (var h = System.Security.Cryptography.MD5.Create())
                if (!string.Equals(BitConverter.ToString(h.ComputeHash(File.ReadAllBytes(f))).Replace("-", ""), md5, StringComparison.OrdinalIgnoreCase)) return null;
            return new Response { Status = 304, ContentType = "text/plain" };
        }

        static Response FileReply(string path, string type) {
            if (!File.Exists(path)) return Response.NotFound();
            return new Response { ContentType = type, Body = File.ReadAllBytes(path) };
        }

        Response Connect() {
            var site = Site();
            var sb = new StringBuilder("<ardi><name>" + X(SiteValue("name", "ARDI")) + "</name>");
            sb.Append("<authrequired>" + X(SiteValue("authrequired", "no")) + "</authrequired>");
            if (site.ContainsKey("site")) sb.Append("<sites>" + string.Concat(Sites().Select(x => "<site url=\"" + X(x[0]) + "\">" + X(x[1]) + "</site>")) + "</sites>");
            sb.Append("<service name=\"web\" port=\"" + WebPort + "\"/><service name=\"data\" port=\"" + DataPort + "\"/>");
            if (CollabPort != 0) sb.Append("<service name=\"collab\" host=\"127.0.0.1\" port=\"" + CollabPort + "\"/>");
            if (site.ContainsKey("videofeed")) sb.Append("<service name=\"videofeed\" connect=\"" + X(site["videofeed"]) + "\"/>");
            foreach (var kv in site.Where(k => k.Key.StartsWith("setting.")))
                sb.Append("<setting name=\"" + X(kv.Key.Substring(8)) + "\">" + X(kv.Value) + "</setting>");
            return Response.Text(sb + "</ardi>");
        }

        // Web sign-in (site.txt authmethod=web): GET /api/auth hands out a sign-in code and the page to sign in on
        // (/sso?code=); that page checks the user (its form sends username and password) and marks the code signed in;
        // the client's POST of the code then gets the user's auth code, "waiting" before that, a message if unknown.
        readonly Dictionary<string, string[]> signIns = new Dictionary<string, string[]>();

        Response Auth(Request q) {
            if (q.Method == "GET") {
                if (SiteValue("authmethod", "password") != "web") return Response.Text("<auth><method>password</method></auth>");
                string signIn = Guid.NewGuid().ToString("N");
                signIns[signIn] = null;
                return Response.Text("<auth><redirect>http://127.0.0.1:" + WebPort + "/sso?code=" + signIn + "</redirect><code>" + signIn + "</code></auth>");
            }
            if (q["code"] != null) {
                string[] signedIn;
                if (!signIns.TryGetValue(q["code"], out signedIn)) return Response.Text("<auth><message>unknown sign-in code</message></auth>");
                if (signedIn == null) return Response.Text("<auth><status>waiting</status></auth>");
                signIns.Remove(q["code"]);
                return Issue(signedIn);
            }
            var user = SignedUser(q);
            if (user == null) return Response.Text("<auth><error>Invalid username or password</error></auth>");
            return Issue(user);
        }

        string[] SignedUser(Request q) { return Rows("users.csv").FirstOrDefault(r => r[0] == q["username"] && r[1] == q["password"]); }

        Response SignInPage(Request q) {
            if (q["code"] == null || !signIns.ContainsKey(q["code"])) return Response.NotFound();
            var user = SignedUser(q);
            if (user == null) return new Response { Status = 403, ContentType = "text/html", Body = Encoding.UTF8.GetBytes("<html><body>Invalid username or password</body></html>") };
            signIns[q["code"]] = user;
            return Response.Text("<html><body>Signed in as " + X(user[0]) + " - you may return to the application</body></html>", "text/html");
        }

        Response Issue(string[] user) {
            string code = Guid.NewGuid().ToString("N");
            authCodes[code] = user[0];
            return Response.Text("<auth><authcode>" + code + "</authcode><level>" + X(user[2]) + "</level></auth>");
        }

        // Saved cameras, one "Name|x,y,z|ex,ey,ez|distance|locked" line each, in persistent/{user}.txt.
        Response Persistent(Request q) {
            string f = PathOf("persistent/" + User(q) + ".txt");
            var sb = new StringBuilder("<persistent>");
            if (File.Exists(f))
                foreach (string l in File.ReadAllLines(f)) {
                    string[] p = l.Split('|');
                    if (p.Length < 4) continue;
                    sb.Append("<camera name=\"" + X(p[0]) + "\" position=\"" + p[1] + "\" rotation=\"" + p[2] + "\" distance=\"" + p[3] + "\" parent=\"" + (p.Length > 4 ? p[4] : "0") + "\"/>");
                }
            return Response.Text(sb + "</persistent>");
        }

        Response SetCameras(Request q) {
            int n = int.Parse(q["camcount"] ?? "0");
            Directory.CreateDirectory(PathOf("persistent"));
            File.WriteAllLines(PathOf("persistent/" + User(q) + ".txt"), Enumerable.Range(0, n).Select(i => q["camera" + i]).Where(c => c != null));
            return Response.Text("<result>" + n + " cameras saved</result>");
        }

        Response UserSettings(Request q) {
            string f = PathOf("usersettings/" + q["user"] + ".txt");
            var sb = new StringBuilder("<settings>");
            if (File.Exists(f))
                foreach (string l in File.ReadAllLines(f)) {
                    int eq = l.IndexOf('=');
                    if (eq > 0) sb.Append("<" + l.Substring(0, eq) + ">" + X(l.Substring(eq + 1)) + "</" + l.Substring(0, eq) + ">");
                }
            return Response.Text(sb + "</settings>");
        }

        Response SetUserSettings(Request q) {
            string f = PathOf("usersettings/" + q["user"] + ".txt");
            var set = new Dictionary<string, string>();
            if (File.Exists(f))
                foreach (string l in File.ReadAllLines(f)) { int eq = l.IndexOf('='); if (eq > 0) set[l.Substring(0, eq)] = l.Substring(eq + 1); }
            foreach (var kv in q.Form.Where(k => k.Key.StartsWith("set_"))) set[kv.Key.Substring(4)] = kv.Value;
            Directory.CreateDirectory(PathOf("usersettings"));
            File.WriteAllLines(f, set.Select(kv => kv.Key + "=" + kv.Value));
            return Response.Text("<result>ok</result>");
        }

        Response Configuration() {
            var sb = new StringBuilder("<configuration>");
            foreach (var r in Rows("properties.csv")) {
                sb.Append("<property id=\"" + r[0] + "\" name=\"" + X(r[1]) + "\" type=\"" + X(r[2]) + "\"");
                foreach (string a in r[3].Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)) {
                    int eq = a.IndexOf('=');
                    sb.Append(" " + a.Substring(0, eq) + "=\"" + X(a.Substring(eq + 1)) + "\"");
                }
                // A STATUS property with an image per state (digitaltextures/) shows them as its icons.
                string icon = "/tools/digitaltexture/gettexture?property=" + r[0] + "&amp;value=";
                if (r[2] == "STATUS" && File.Exists(PathOf("digitaltextures/" + r[0] + "_0.png")) && File.Exists(PathOf("digitaltextures/" + r[0] + "_1.png")))
                    sb.Append("><display><icons zero=\"" + icon + "0\" one=\"" + icon + "1\"/></display></property>");
                else sb.Append("/>");
            }
            // relationtypes.csv: id,name,upname,downname,type,energy (yes: an energy type, which isolation follows),passes.
            foreach (var r in Rows("relationtypes.csv"))
                sb.Append("<relationship id=\"" + r[0] + "\" name=\"" + X(r[1]) + "\" upname=\"" + X(r[2]) + "\" downname=\"" + X(r[3]) + "\" type=\"" + X(r[4]) + "\"" + (r[5] == "yes" ? " energy=\"true\"" : "") + " passes=\"" + X(r[6]) + "\"/>");
            return Response.Text(sb + "</configuration>");
        }

        string[] Asset(string id) { return Rows("assets.csv").FirstOrDefault(r => r[0] == id); }
        bool InEnv(string asset, string env) { var a = Asset(asset); return a != null && a[2] == env; }

        Response AssetHome(string id) {
            var a = Asset(id);
            string env = a != null ? a[2] : id;
            var e = Rows("environments.csv").FirstOrDefault(r => r[0] == env);
            if (e == null) return Response.NotFound();
            return Response.Text("<home><environment id=\"" + e[0] + "\" name=\"" + X(e[1]) + "\"/></home>");
        }

        // environments.csv: id,name,extents "x y z",yaxis. levels.csv: env,id,name,options,z (model models/env{env}_{id});
        // an environment without levels has one whole-environment level (*) drawn from models/env{id}.obj.
        Response EnvDetail(string id) {
            var e = Rows("environments.csv").FirstOrDefault(r => r[0] == id);
            if (e == null) return Response.NotFound();
            string[] ext = e[2].Split(' ');
            return Response.Text("<environment><physicalextents>" + Commas(e[2]) + "</physicalextents><bounds><minx>0</minx><miny>0</miny><width>" + ext[0]
                + "</width><height>" + ext[1] + "</height></bounds><yaxis>" + X(e[3]) + "</yaxis><levels>" + Levels(id) + "</levels></environment>");
        }

        string Levels(string env) {
            var levels = Rows("levels.csv").Where(l => l[0] == env).ToList();
            if (levels.Count == 0) return "<level id=\"0\" options=\"obj\">*</level>";
            return string.Concat(levels.Select(l => "<level id=\"" + l[1] + "\" options=\"" + X(l[3]) + "\" z=\"" + l[4] + "\">" + X(l[2]) + "</level>"));
        }

        Response Scene(Request q) {
            string only = q["onlyid"];
            string env = q["id"];
            var live = Live();
            var sb = new StringBuilder("<scene>");
            foreach (var a in Rows("assets.csv")) {
                if (only != null ? a[0] != only : (a[2] != env && a[0] != env)) continue;
                sb.Append("<asset id=\"" + a[0] + "\" name=\"" + X(a[1]) + "\" model=\"" + a[3] + "\" position=\"" + Commas(a[4]) + "\" rotation=\"" + Commas(a[5]) + "\" scale=\"" + Commas(a[6]) + "\"");
                if (a[7] != "") sb.Append(" relativeto=\"" + a[7] + "\"");
                sb.Append(">");
                foreach (var v in Rows("values.csv").Where(v => v[0] == a[0])) {
                    string code = v[0] + ":" + v[1] + ":" + v[2], cur;
                    live.TryGetValue(code, out cur);
                    string type = PropType(v[1]);
                    string attr = type == "MEASUREMENT" ? "measurement" : type == "STATUS" ? "state" : type == "TEXT" ? "text" : "value";
                    sb.Append("<value id=\"" + v[1] + "\" proptype=\"" + X(type) + "\" " + attr + "=\"@" + X(code) + ":" + X(cur ?? "") + "\" units=\"" + X(v[3]) + "\" min=\"" + v[4] + "\" max=\"" + v[5] + "\"");
                    // STATUS: the labels of states 0 and 1 (the property's zero/one), which the client formats as |0=off|1=on
                    if (type == "STATUS") sb.Append(" off=\"" + X(PropAttr(v[1], "zero")) + "\" on=\"" + X(PropAttr(v[1], "one")) + "\"");
                    // MEASUREMENT: decimal places (the property's places, else 2), which the client's format needs
                    if (type == "MEASUREMENT") sb.Append(" places=\"" + X(Places(v[1])) + "\"");
                    sb.Append("/>");
                }
                // behaviours.csv: asset,name,attributes (k=v;k=v)
                var behaviours = Rows("behaviours.csv").Where(b => b[0] == a[0]).ToList();
                if (behaviours.Count > 0) {
                    sb.Append("<behaviours>");
                    foreach (var b in behaviours)
                        sb.Append("<" + b[1] + string.Concat(b[2].Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(kv => " " + kv.Split('=')[0] + "=\"" + X(kv.Substring(kv.IndexOf('=') + 1)) + "\"")) + "/>");
                    sb.Append("</behaviours>");
                }
                sb.Append("</asset>");
            }
            return Response.Text(sb + "</scene>");
        }

        /// <summary>Assets whose name holds the text (fullname: the parent's name before it) and, with types=1, the
        /// matching tag names as type hits; the client's qid is echoed.</summary>
        Response Search(string text, string qid, bool types) {
            var assets = Rows("assets.csv");
            var sb = new StringBuilder("<results>");
            if (qid != null) sb.Append("<qid>" + X(qid) + "</qid>");
            foreach (var a in assets.Where(a => a[1].IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)) {
                var parent = assets.FirstOrDefault(p => p[0] == a[7]);
                sb.Append("<result id=\"" + a[0] + "\" fullname=\"" + X((parent != null ? parent[1] + " " : "") + a[1]) + "\">" + X(a[1]) + "</result>");
            }
            if (types)
                foreach (string tag in Rows("tags.csv").Select(t => t[1]).Distinct().Where(t => t.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0))
                    sb.Append("<result type=\"type\" id=\"" + X(tag) + "\" fullname=\"" + X(tag) + "\">" + X(tag) + "</result>");
            return Response.Text(sb + "</results>");
        }

        Response AssetInfo(string id) {
            var live = Live();
            var props = Rows("properties.csv");
            var sb = new StringBuilder("<asset id=\"" + X(id) + "\">");
            foreach (var v in Rows("values.csv").Where(v => v[0] == id)) {
                var p = props.FirstOrDefault(r => r[0] == v[1]);
                string code = v[0] + ":" + v[1] + ":" + v[2], cur;
                live.TryGetValue(code, out cur);
                sb.Append("<property id=\"" + v[1] + "\" name=\"" + X(p != null ? p[1] : v[2]) + "\" type=\"" + X(p != null ? p[2] : "TEXT") + "\"><value live=\"" + X(code) + "\">" + X(cur) + "</value></property>");
            }
            return Response.Text(sb + "</asset>");
        }

        // getall: the asset's id, name, equipment tag (tags.csv), its LOCATION and MODEL, its bound values as properties
        // (MEASUREMENT: live value with its code as `external`, units, min, max; STATUS: state, off/on labels), its links and
        // alerts, isolation status (isolation.csv asset,status) and child assets as secondaries.
        Response GetAll(string id) {
            var a = Rows("assets.csv").FirstOrDefault(r => r[0] == id);
            if (a == null) return Response.NotFound();
            var live = Live();
            var props = Rows("properties.csv");
            var sb = new StringBuilder("<asset><id>" + X(id) + "</id><name>" + X(a[1]) + "</name><description></description>");
            var tag = Rows("tags.csv").FirstOrDefault(r => r[0] == id);
            if (tag != null) sb.Append("<EquipmentTag>" + X(tag[1]) + "</EquipmentTag>");
            sb.Append("<properties>");
            // where it stands ("x,y,z|sx,sy,sz|qx,qy,qz,qw": position and scale as placed, the rotation as a quaternion) and its model
            sb.Append("<property type=\"LOCATION\">" + Commas(a[4]) + "|" + Commas(a[6]) + "|" + EulerToQuaternion(a[5]) + "</property>");
            if (a[3] != "") sb.Append("<property type=\"MODEL\"><modelid>" + X(a[3]) + "</modelid></property>");
            foreach (var v in Rows("values.csv").Where(v => v[0] == id)) {
                var p = props.FirstOrDefault(r => r[0] == v[1]);
                string code = v[0] + ":" + v[1] + ":" + v[2], cur;
                live.TryGetValue(code, out cur);
                string type = p != null ? p[2] : "TEXT";
                sb.Append("<property id=\"" + v[1] + "\" name=\"" + X(p != null ? p[1] : v[2]) + "\" type=\"" + X(type) + "\">");
                if (type == "STATUS") sb.Append("<state external=\"" + X(code) + "\">" + X(cur) + "</state><off>" + X(PropAttr(v[1], "zero")) + "</off><on>" + X(PropAttr(v[1], "one")) + "</on></property>");
                else sb.Append("<measurement external=\"" + X(code) + "\">" + X(cur) + "</measurement><units>" + X(v[3]) + "</units><min>" + X(v[4]) + "</min><max>" + X(v[5]) + "</max></property>");
            }
            sb.Append("</properties>");
            // its links (links.csv; direction 1 = incoming, target = the asset at the other end, id = relationship type) and alerts
            sb.Append("<relationships>" + string.Concat(Rows("links.csv").Where(l => l[0] == id || l[1] == id).Select(l => "<relationship direction=\""
                + (l[1] == id ? "1" : "0") + "\" target=\"" + (l[1] == id ? l[0] : l[1]) + "\" id=\"" + l[2] + "\"/>")) + "</relationships>");
            sb.Append("<alerts>" + string.Concat(Rows("alerts.csv").Where(r => r[0] == id).Select(r => "<alert id=\"" + r[1] + "\" name=\"" + X(r[2])
                + "\" status=\"" + X(live.ContainsKey(r[0] + ":-1:" + r[1]) ? live[r[0] + ":-1:" + r[1]] : r[3]) + "\"/>")) + "</alerts>");
            var iso = Rows("isolation.csv").FirstOrDefault(r => r[0] == id);
            if (iso != null) sb.Append("<isolation><status>" + X(iso[1]) + "</status></isolation>");
            sb.Append("<secondaries>" + string.Concat(Rows("assets.csv").Where(r => r[7] == id).Select(r => "<asset id=\"" + r[0] + "\" name=\"" + X(r[1]) + "\"/>")) + "</secondaries>");
            return Response.Text(sb + "</asset>");
        }

        // Euler angles "x y z" (degrees, applied z, x, then y) as the quaternion "x,y,z,w".
        static string EulerToQuaternion(string euler) {
            double[] e = euler.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(v => double.Parse(v, Inv) * Math.PI / 360).ToArray();
            double cx = Math.Cos(e[0]), sx = Math.Sin(e[0]), cy = Math.Cos(e[1]), sy = Math.Sin(e[1]), cz = Math.Cos(e[2]), sz = Math.Sin(e[2]);
            return string.Join(",", new[] { cy * sx * cz + sy * cx * sz, sy * cx * cz - cy * sx * sz, cy * cx * sz - sy * sx * cz, cy * cx * cz + sy * sx * sz }.Select(v => ((float)v).ToString(Inv)));
        }

        // The legacy environment lists: getenvdetail.php gives each asset of the environment with its position ("x,y,z") and
        // model (none for a data-only asset); getdedetail.php (dynamic, val=yes) gives id, name, model, parent, colour and skin (no such columns here: ""
        // and 0) and its bound values, a live one as measurement "@{node}:{asset}:{property}:{current value}" (the client
        // binds {asset}:{value id}:{node} and shows the fourth part), with min, max, places and units.
        Response LegacyAssets(string env, bool dynamic) {
            var live = Live();
            var sb = new StringBuilder("<environment>");
            foreach (var a in Rows("assets.csv").Where(r => r[2] == env)) {
                sb.Append("<asset id=\"" + a[0] + "\" name=\"" + X(a[1]) + "\"" + (a[3] != "" ? " model=\"" + a[3] + "\"" : ""));
                if (!dynamic) { sb.Append(" position=\"" + Commas(a[4]) + "\"/>"); continue; }
                sb.Append((a[7] != "" ? " relativeto=\"" + a[7] + "\"" : "") + " colour=\"\" skin=\"0\">");
                foreach (var v in Rows("values.csv").Where(v => v[0] == a[0])) {
                    string cur;
                    live.TryGetValue(v[0] + ":" + v[1] + ":" + v[2], out cur);
                    sb.Append("<value id=\"" + v[1] + "\" measurement=\"@" + X(v[2] + ":" + v[0] + ":" + v[1] + ":" + cur) + "\" min=\"" + v[4] + "\" max=\"" + v[5]
                        + "\" places=\"" + X(Places(v[1])) + "\" units=\"" + X(v[3]) + "\"/>");
                }
                sb.Append("</asset>");
            }
            return Response.Text(sb + "</environment>");
        }

        // links.csv: from,to,rel; isolationpoints.csv: asset,rel (the asset isolates that relationship type). For an
        // environment: every asset in it; with individual=true: that asset only.
        Response Relationships(string id, bool individual) {
            var ids = individual ? new List<string> { id } : Rows("assets.csv").Where(a => a[2] == id).Select(a => a[0]).ToList();
            var links = Rows("links.csv");
            var isolationPoints = Rows("isolationpoints.csv");
            var sb = new StringBuilder("<relationships>");
            foreach (string a in ids) {
                sb.Append("<asset id=\"" + a + "\">");
                foreach (var l in links.Where(l => l[1] == a)) sb.Append("<relationship from=\"" + l[0] + "\" rel=\"" + l[2] + "\"/>");
                foreach (var l in links.Where(l => l[0] == a)) sb.Append("<relationship to=\"" + l[1] + "\" rel=\"" + l[2] + "\"/>");
                var isolates = isolationPoints.Where(p => p[0] == a).ToList();
                if (isolates.Count > 0) sb.Append("<isolationpoint>" + string.Concat(isolates.Select(p => "<rel>" + p[1] + "</rel>")) + "</isolationpoint>");
                sb.Append("</asset>");
            }
            return Response.Text(sb + "</relationships>");
        }

        // alerts.csv: asset,id,name,state; a live value at {asset}:-1:{id} overrides the state.
        Response Alerts(string env) {
            var live = Live();
            var sb = new StringBuilder("<alerts>");
            foreach (var r in Rows("alerts.csv").Where(r => InEnv(r[0], env))) {
                string state;
                if (!live.TryGetValue(r[0] + ":-1:" + r[1], out state)) state = r[3];
                sb.Append("<alert asset=\"" + r[0] + "\" id=\"" + r[1] + "\" name=\"" + X(r[2]) + "\" state=\"" + X(state) + "\"/>");
            }
            return Response.Text(sb + "</alerts>");
        }

        /// <summary>history.csv rows code,time (UTC yyyy-MM-dd HH:mm:ss),value of one code, in time order.</summary>
        List<KeyValuePair<DateTime, string>> Samples(string code) {
            return Rows("history.csv").Where(r => r[0] == code)
                .Select(r => new KeyValuePair<DateTime, string>(DateTime.SpecifyKind(DateTime.ParseExact(r[1], Stamp, Inv), DateTimeKind.Utc), r[2]))
                .OrderBy(s => s.Key).ToList();
        }

        // gethistorybulk: start/end in UTC, lines epoch,index,value. The .php form: local times, lines "date,index,value".
        // Each point gives the value in force at start, then every sample up to end; avg/min/max give one aggregate line.
        Response History(Request q, bool local) {
            DateTimeStyles style = local ? DateTimeStyles.AssumeLocal | DateTimeStyles.AdjustToUniversal : DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal;
            DateTime start = DateTime.ParseExact(q["start"], Stamp, Inv, style), end = DateTime.ParseExact(q["end"], Stamp, Inv, style);
            string fn = q["function"] ?? "";
            string[] points = (q["points"] ?? "").Split(new[] { q["delimiter"] ?? "_" }, StringSplitOptions.RemoveEmptyEntries);
            var sb = new StringBuilder();
            Func<DateTime, string> when = t => local ? t.ToLocalTime().ToString(Stamp, Inv) : ((long)(t - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds).ToString(Inv);
            for (int i = 0; i < points.Length; i++) {
                var s = Samples(points[i]);
                var before = s.LastOrDefault(x => x.Key <= start);
                var inRange = s.Where(x => x.Key > start && x.Key <= end).ToList();
                if (before.Value != null) inRange.Insert(0, new KeyValuePair<DateTime, string>(start, before.Value));
                if (inRange.Count == 0) continue;
                if (fn == "avg" || fn == "min" || fn == "max") {
                    var nums = inRange.Select(x => double.Parse(x.Value, Inv)).ToList();
                    double agg = fn == "avg" ? nums.Average() : fn == "min" ? nums.Min() : nums.Max();
                    sb.Append(when(start) + "," + i + "," + agg.ToString(Inv) + "\n");
                }
                else foreach (var x in inRange) sb.Append(when(x.Key) + "," + i + "," + x.Value + "\n");
            }
            return Response.Text(sb.ToString(), "text/plain");
        }

        // trackobject: the asset's {id}:13:position history ("x,y,z") as "date TAB x TAB y TAB z" lines, with TAB value
        // added when an extra property is asked: its {id}:{extra}:measurement sample at or before that time.
        Response Track(Request q) {
            DateTime end = q["end"] != null ? DateTime.ParseExact(q["end"], Stamp, Inv, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal) : DateTime.UtcNow;
            DateTime start = q["start"] != null ? DateTime.ParseExact(q["start"], Stamp, Inv, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal) : end.AddSeconds(-double.Parse(q["span"] ?? "3600", Inv));
            var sb = new StringBuilder();
            var extra = Samples(q["id"] + ":" + q["extra"] + ":measurement");
            foreach (var x in Samples(q["id"] + ":13:position").Where(x => x.Key >= start && x.Key <= end)) {
                var at = extra.LastOrDefault(e => e.Key <= x.Key);
                sb.Append(x.Key.ToString(Stamp, Inv) + "\t" + x.Value.Replace(",", "\t") + (at.Value != null ? "\t" + at.Value : "") + "\n");
            }
            return Response.Text(sb.ToString(), "text/plain");
        }

        // setlocation: position/rotation/scale ("x,y,z" or "x, y, z") stored into the asset's row of assets.csv.
        Response SetLocation(Request q) {
            var rows = Rows("assets.csv");
            var a = rows.FirstOrDefault(r => r[0] == q["id"]);
            if (a == null) return Response.NotFound();
            Func<string, string> spaced = v => string.Join(" ", v.Split(',').Select(p => p.Trim()));
            if (q["position"] != null) a[4] = spaced(q["position"]);
            if (q["rotation"] != null) a[5] = spaced(q["rotation"]);
            if (q["scale"] != null) a[6] = spaced(q["scale"]);
            WriteRows("assets.csv", rows);
            return Response.Text("<result>location of " + X(a[1]) + " saved</result>");
        }

        // ve/pipework: the pipe of relationship rel on asset id, one point token per line in pipes/{id}_{rel}.txt; no points = delete.
        Response Pipework(Request q) {
            string f = PathOf("pipes/" + q["id"] + "_" + q["rel"] + ".txt");
            var points = Enumerable.Range(1, 1000).Select(i => q["point" + i]).TakeWhile(p => p != null).ToList();
            if (points.Count == 0 && !string.IsNullOrEmpty(q["points"])) points = q["points"].Split('|').ToList();
            if (points.Count == 0) { if (File.Exists(f)) File.Delete(f); return Response.Text("<result>pipe removed</result>"); }
            Directory.CreateDirectory(PathOf("pipes"));
            File.WriteAllLines(f, points);
            return Response.Text("<result>" + points.Count + " pipe points saved</result>");
        }

        // asset/effects: POST stores the effect and its atr_ attributes in effects/{id}.txt; GET lists them as behaviours.
        // getadditionaldata: the rows of additional.csv (property,asset,propname,value,units) and vertexvalues.csv
        // (property,asset,values) of the asked mode, whatever the time asked.
        Response AdditionalData(string mode) {
            var sb = new StringBuilder("<additionaldata>");
            foreach (var r in Rows("additional.csv").Where(r => r[0] == mode))
                sb.Append("<addproperty asset=\"" + r[1] + "\" propname=\"" + X(r[2]) + "\" value=\"" + X(r[3]) + "\" units=\"" + X(r[4]) + "\"/>");
            foreach (var r in Rows("vertexvalues.csv").Where(r => r[0] == mode))
                sb.Append("<content format=\"vertexvalues\" asset=\"" + r[1] + "\">" + X(r[2]) + "</content>");
            return Response.Text(sb + "</additionaldata>");
        }

        // getadditionalproperties: each property (mode) that additional.csv or vertexvalues.csv holds rows of for an
        // asset of the environment, once.
        Response AdditionalProperties(string env) {
            var names = Rows("additional.csv").Concat(Rows("vertexvalues.csv")).Where(r => InEnv(r[1], env)).Select(r => r[0]).Distinct();
            return Response.Text("<additionalproperties>" + string.Concat(names.Select(n => "<available propertyname=\"" + X(n) + "\"/>")) + "</additionalproperties>");
        }

        Response Effects(Request q) {
            string f = PathOf("effects/" + q["id"] + ".txt");
            if (q.Method == "POST") {
                var kept = File.Exists(f) ? File.ReadAllLines(f).Where(l => !l.StartsWith(q["effect"] + "|")).ToList() : new List<string>();
                kept.Add(q["effect"] + "|" + string.Join("|", q.Form.Where(k => k.Key.StartsWith("atr_")).Select(k => k.Key.Substring(4) + "=" + k.Value)));
                Directory.CreateDirectory(PathOf("effects"));
                File.WriteAllLines(f, kept);
                return Response.Text("<result>effect saved</result>");
            }
            var sb = new StringBuilder("<effects>");
            if (File.Exists(f))
                foreach (string l in File.ReadAllLines(f)) {
                    string[] p = l.Split('|');
                    sb.Append("<" + p[0]);
                    foreach (string a in p.Skip(1).Where(a => a.Contains("="))) sb.Append(" " + a.Substring(0, a.IndexOf('=')) + "=\"" + X(a.Substring(a.IndexOf('=') + 1)) + "\"");
                    sb.Append("/>");
                }
            return Response.Text(sb + "</effects>");
        }

        // saveconnection: a link fromid -> toid (relationship rel) added to links.csv.
        Response SaveConnection(Request q) {
            var rows = Rows("links.csv");
            string rel = q["rel"] ?? "0";
            if (!rows.Any(r => r[0] == q["fromid"] && r[1] == q["toid"] && r[2] == rel)) rows.Add(new[] { q["fromid"], q["toid"], rel });
            WriteRows("links.csv", rows);
            return Response.Text("<result>connection saved</result>", "text/plain");
        }

        // asset/copybehaviours: the behaviours.csv rows of asset "from" copied to asset "to" (replacing the ones it had).
        Response CopyBehaviours(string from, string to) {
            if (Asset(from) == null || Asset(to) == null) return Response.NotFound();
            var rows = Rows("behaviours.csv");
            rows.RemoveAll(r => r[0] == to);
            rows.AddRange(rows.Where(r => r[0] == from).Select(r => new[] { to, r[1], r[2] }).ToList());
            WriteBehaviours(rows);
            return Response.Text("<result>behaviours copied</result>");
        }

        // getmaps: the floor maps of the asset's environment (its levels.csv rows; images layouts/{env}/{level}.png), the
        // environment's bounds from its extents, and every asset in it with its plan position (x, y of assets.csv) and the
        // number (1 = first) of the level it stands on: the highest level whose z is not above the asset's z. The map the
        // asset itself is on is "current". The client fetches map images from the host *without* port plus src, so src
        // carries the web port in front (":{port}/media/layouts/...") to reach this server off port 80.
        Response Maps(string id) {
            var a = Asset(id);
            string env = a != null ? a[2] : id;
            var e = Rows("environments.csv").FirstOrDefault(r => r[0] == env);
            if (e == null) return Response.NotFound();
            string[] ext = e[2].Split(' ');
            var levels = Rows("levels.csv").Where(l => l[0] == env).ToList();
            Func<string[], int> levelOf = asset => {
                float z = float.Parse(asset[4].Split(' ')[2], Inv);
                int best = -1;
                for (int i = 0; i < levels.Count; i++)
                    if (float.Parse(levels[i][4], Inv) <= z && (best < 0 || float.Parse(levels[i][4], Inv) > float.Parse(levels[best][4], Inv))) best = i;
                return best + 1;
            };
            int current = a != null ? levelOf(a) : 0;
            string port = WebPort == 80 ? "" : ":" + WebPort;
            var sb = new StringBuilder("<maps><bounds minx=\"0\" miny=\"0\" width=\"" + ext[0] + "\" height=\"" + ext[1] + "\"/>");
            for (int i = 0; i < levels.Count; i++)
                sb.Append("<map name=\"" + X(levels[i][2]) + "\" src=\"" + port + "/media/layouts/" + env + "/" + levels[i][1] + ".png\"" + (i + 1 == current ? " current=\"true\"" : "") + "/>");
            foreach (var r in Rows("assets.csv").Where(r => r[2] == env)) {
                string[] p = r[4].Split(' ');
                sb.Append("<asset name=\"" + X(r[1]) + "\" id=\"" + r[0] + "\" x=\"" + p[0] + "\" y=\"" + p[1] + "\" onlevel=\"" + levelOf(r) + "\"/>");
            }
            return Response.Text(sb + "</maps>");
        }

        // vemodeldetails (the model tweaker): the asset's model (geometry fetched from this server), the properties of the
        // asset and of the assets placed on it (parent column), the part bindings saved last time and its behaviours
        // (behaviours.csv rows, element names as full type names: "Dynamic" + name).
        Response ModelDetails(string id) {
            var a = Asset(id);
            if (a == null) return Response.NotFound();
            var props = Rows("properties.csv");
            var sb = new StringBuilder("<vemodel><model><geometry>" + (a[3] != "" ? "/api/getobjmodel?id=" + a[3] : "-1") + "</geometry><skin>#default</skin></model><metadata>");
            foreach (var asset in Rows("assets.csv").Where(r => r[0] == id || r[7] == id)) {
                sb.Append("<asset id=\"" + asset[0] + "\" name=\"" + X(asset[1]) + "\">");
                foreach (var v in Rows("values.csv").Where(v => v[0] == asset[0])) {
                    var p = props.FirstOrDefault(r => r[0] == v[1]);
                    if (p == null) continue;
                    sb.Append("<property id=\"" + p[0] + "\" name=\"" + X(p[1]) + "\" type=\"" + X(p[2]) + "\" min=\"" + v[4] + "\" max=\"" + v[5] + "\"/>");
                }
                sb.Append("</asset>");
            }
            sb.Append("</metadata>");
            string saved = PathOf("modeldetails/" + id + ".xml");
            if (File.Exists(saved)) {
                var doc = new System.Xml.XmlDocument();
                doc.LoadXml("<saved>" + File.ReadAllText(saved) + "</saved>");
                var binding = doc.GetElementsByTagName("binding");
                if (binding.Count > 0) sb.Append(binding[0].OuterXml);
            }
            sb.Append("<behaviours>");
            foreach (var b in Rows("behaviours.csv").Where(b => b[0] == id))
                sb.Append("<Dynamic" + b[1] + string.Concat(b[2].Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(kv => " " + kv.Split('=')[0] + "=\"" + X(kv.Substring(kv.IndexOf('=') + 1)) + "\"")) + "/>");
            return Response.Text(sb + "</behaviours></vemodel>");
        }

        void WriteBehaviours(List<string[]> rows) {
            if (!File.Exists(PathOf("behaviours.csv"))) File.WriteAllText(PathOf("behaviours.csv"), "asset,name,attributes\n");
            WriteRows("behaviours.csv", rows);
        }

        // POST vemodeldetails: the bindings are kept in modeldetails/{id}.xml; the behaviours of the whole model (no
        // "appliesto") become the asset's rows of behaviours.csv, so the environment shows them.
        Response SaveModelDetails(string id, string content) {
            if (Asset(id) == null || content == null) return Response.NotFound();
            var doc = new System.Xml.XmlDocument();
            doc.LoadXml("<saved>" + content + "</saved>");
            var rows = Rows("behaviours.csv");
            rows.RemoveAll(r => r[0] == id);
            foreach (System.Xml.XmlNode b in doc.GetElementsByTagName("behaviours").Cast<System.Xml.XmlNode>().SelectMany(n => n.ChildNodes.Cast<System.Xml.XmlNode>()))
                if (b is System.Xml.XmlElement e && !e.HasAttribute("appliesto"))
                    rows.Add(new[] { id, e.Name.StartsWith("Dynamic") ? e.Name.Substring(7) : e.Name, string.Join(";", e.Attributes.Cast<System.Xml.XmlAttribute>().Select(x => x.Name + "=" + x.Value)) });
            WriteBehaviours(rows);
            Directory.CreateDirectory(PathOf("modeldetails"));
            File.WriteAllText(PathOf("modeldetails/" + id + ".xml"), content);
            return Response.Text("<result>model details of " + X(id) + " saved</result>");
        }

        // The web-polled value (WebPollUpdate): a live code's value with its units and range from values.csv.
        Response Measurement(string code) {
            string cur;
            if (code == null || !Live().TryGetValue(code, out cur)) return Response.NotFound();
            string[] c = code.Split(':');
            var v = Rows("values.csv").FirstOrDefault(r => c.Length == 3 && r[0] == c[0] && r[1] == c[1] && r[2] == c[2]);
            return Response.Text("<point><measurement>" + X(cur) + "</measurement><units>" + X(v != null ? v[3] : "") + "</units><min>"
                + (v != null ? v[4] : "") + "</min><max>" + (v != null ? v[5] : "") + "</max></point>");
        }

        Response Subscribe(string codes) {
            string id = (nextId++).ToString();
            var sub = new Subscription();
            foreach (string c in codes.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)) sub.Sent[c] = null;
            subscriptions[id] = sub;
            return Response.Text("<subscription><id>" + id + "</id>" + Changes(sub) + "</subscription>");
        }

        Response Update(string id) {
            Subscription sub;
            if (id == null || !subscriptions.TryGetValue(id, out sub)) return new Response { Status = 404, Body = Encoding.UTF8.GetBytes("<error>unknown subscription</error>") };
            string points = Changes(sub);
            string msgs = string.Concat(sub.Messages.Select(m => "<message code=\"" + X(m[0]) + "\" value=\"" + X(m[1]) + "\"/>"));
            sub.Messages.Clear();
            return Response.Text("<update>" + points + msgs + "</update>");
        }

        /// <summary>The subscribed points whose live value differs from what this subscriber was last sent.</summary>
        string Changes(Subscription sub) {
            var live = Live();
            var sb = new StringBuilder();
            foreach (string code in sub.Sent.Keys.ToList()) {
                string v;
                if (!live.TryGetValue(code, out v) || v == sub.Sent[code]) continue;
                sub.Sent[code] = v;
                sb.Append("<point code=\"" + X(code) + "\" value=\"" + X(v) + "\"/>");
            }
            return sb.ToString();
        }

        // ---------- LAN discovery ----------
        // Answers "ARDISCOVER|{name}" for each name in site.txt "announce" with "ARDIANNOUNCE|{name}|{webPort}|{webPort}".
        void Announce() {
            while (true) {
                IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                byte[] got;
                try { got = discovery.Receive(ref from); } catch { return; }
                string[] ask = Encoding.UTF8.GetString(got).Split('|');
                if (ask.Length != 2 || ask[0] != "ARDISCOVER") continue;
                if (!SiteValue("announce", "ARDI").Split(',').Select(n => n.Trim()).Contains(ask[1])) continue;
                byte[] reply = Encoding.UTF8.GetBytes("ARDIANNOUNCE|" + ask[1] + "|" + WebPort + "|" + WebPort);
                try { discovery.Send(reply, reply.Length, from); } catch { }
            }
        }
    }
}
