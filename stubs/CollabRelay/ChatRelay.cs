// Stand-in for the MELDANOR chat server (the product's own): a websocket at ws://{host}:{port}/ws, JSON requests in,
// XML frames out (shared/protocols.md 3.3). It relays between connected clients: login, the channel/user tree,
// messages to the sender's channel or to one user, channel change, new channels.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace CollabRelay {
    public class ChatRelay : TcpRelay, IDisposable {
        class Client {
            public int ID = -1;
            public string Name = "";
            public int Channel;
            public TcpClient Tcp;
            public Stream Stream;
        }

        readonly List<Client> clients = new List<Client>();
        readonly SortedDictionary<int, string> channels = new SortedDictionary<int, string>();
        readonly object gate = new object();
        int nextId = 1, nextChannel = 1;

        public ChatRelay(IPAddress address, int port) : base(address, port) {
            Listen("chat relay");
        }

        protected override void Serve(TcpClient tcp) {
            Client c = new Client { Tcp = tcp, Stream = tcp.GetStream() };
            try {
                if (!Handshake(c.Stream)) { tcp.Close(); return; }
                lock (gate) clients.Add(c);
                string text;
                while ((text = ReadText(c)) != null) lock (gate) Handle(c, text);
            } catch (IOException) {
            } catch (ObjectDisposedException) {
            }
            lock (gate) {
                clients.Remove(c);
                SendTree();
            }
            tcp.Close();
        }

        static bool Handshake(Stream s) {
            StringBuilder head = new StringBuilder();
            while (!head.ToString().EndsWith("\r\n\r\n")) {
                int b = s.ReadByte();
                if (b < 0) return false;
                head.Append((char)b);
            }
            Match key = Regex.Match(head.ToString(), @"Sec-WebSocket-Key:\s*(\S+)", RegexOptions.IgnoreCase);
            if (!key.Success) return false;
            string accept = Convert.ToBase64String(SHA1.Create().ComputeHash(
                Encoding.ASCII.GetBytes(key.Groups[1].Value + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
            byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\n"
                + "Sec-WebSocket-Accept: " + accept + "\r\n\r\n");
            s.Write(reply, 0, reply.Length);
            return true;
        }

        /// <summary>The next text frame's text (answering pings on the way), or null when the client closes.</summary>
        string ReadText(Client c) {
            while (true) {
                byte[] h = ReadExactly(c.Stream, 2);
                if (h == null) return null;
                int opcode = h[0] & 0x0F;
                long len = h[1] & 0x7F;
                if (len == 126) { byte[] l = ReadExactly(c.Stream, 2); len = (l[0] << 8) | l[1]; }
                else if (len == 127) { byte[] l = ReadExactly(c.Stream, 8); len = 0; foreach (byte b in l) len = (len << 8) | b; }
                byte[] mask = (h[1] & 0x80) != 0 ? ReadExactly(c.Stream, 4) : null;
                byte[] data = ReadExactly(c.Stream, (int)len);
                if (data == null) return null;
                if (mask != null) for (int i = 0; i < data.Length; i++) data[i] ^= mask[i % 4];
                if (opcode == 8) return null;
                if (opcode == 9) lock (gate) SendFrame(c, 10, data);
                if (opcode == 1) return Encoding.UTF8.GetString(data);
            }
        }

        static byte[] ReadExactly(Stream s, int n) {
            byte[] buf = new byte[n];
            for (int got = 0; got < n;) {
                int r = s.Read(buf, got, n - got);
                if (r <= 0) return null;
                got += r;
            }
            return buf;
        }

        static void SendFrame(Client c, int opcode, byte[] data) {
            MemoryStream f = new MemoryStream();
            f.WriteByte((byte)(0x80 | opcode));
            if (data.Length < 126) f.WriteByte((byte)data.Length);
            else if (data.Length < 65536) { f.WriteByte(126); f.WriteByte((byte)(data.Length >> 8)); f.WriteByte((byte)data.Length); }
            else { f.WriteByte(127); for (int i = 7; i >= 0; i--) f.WriteByte((byte)((long)data.Length >> (8 * i))); }
            f.Write(data, 0, data.Length);
            try { c.Stream.Write(f.ToArray(), 0, (int)f.Length); } catch (IOException) { } catch (ObjectDisposedException) { }
        }

        static void Send(Client c, string xml) { SendFrame(c, 1, Encoding.UTF8.GetBytes(xml)); }

        static string Field(string json, string name) {
            Match m = Regex.Match(json, "\"" + name + "\"\\s*:\\s*(?:\"((?:[^\"\\\\]|\\\\.)*)\"|(-?\\d+))");
            if (!m.Success) return null;
            return m.Groups[1].Success ? Regex.Replace(m.Groups[1].Value, @"\\(.)", "$1") : m.Groups[2].Value;
        }

        void Handle(Client c, string json) {
            switch (Field(json, "request")) {
                case "login":
                    c.ID = nextId++;
                    c.Name = Field(json, "name") ?? "";
                    c.Channel = 0;
                    Send(c, "<loginresponse><user>" + c.ID + "</user><session>" + c.ID + "</session></loginresponse>");
                    SendTree();
                    break;
                case "message":
                    if (c.ID < 0) break;
                    string to = Field(json, "user");
                    bool isPrivate = to != null;
                    string xml = "<message><fromname>" + SecurityElement.Escape(c.Name) + "</fromname><fromid>" + c.ID
                        + "</fromid><content>" + SecurityElement.Escape(Field(json, "content") ?? "") + "</content><private>"
                        + (isPrivate ? "1" : "0") + "</private></message>";
                    foreach (Client o in clients.Where(o => o.ID >= 0 && (o == c || (isPrivate ? o.ID.ToString() == to : o.Channel == c.Channel))))
                        Send(o, xml);
                    break;
                case "channel":
                    int channel;
                    if (int.TryParse(Field(json, "channel"), out channel) && (channel == 0 || channels.ContainsKey(channel))) {
                        c.Channel = channel;
                        SendTree();
                    }
                    break;
                case "addchannel":
                    string name = Field(json, "channel");
                    if (!string.IsNullOrEmpty(name) && !channels.ContainsValue(name)) {
                        channels[nextChannel++] = name;
                        SendTree();
                    }
                    break;
            }
        }

        /// <summary>Sends everyone the tree: General's users at the top, then each channel with its users.</summary>
        void SendTree() {
            StringBuilder x = new StringBuilder("<channels>");
            Action<int> users = ch => {
                foreach (Client o in clients.Where(o => o.ID >= 0 && o.Channel == ch))
                    x.Append("<user type=\"user\" name=\"" + SecurityElement.Escape(o.Name) + "\" id=\"" + o.ID + "\"/>");
            };
            users(0);
            foreach (KeyValuePair<int, string> ch in channels) {
                x.Append("<channel type=\"channel\" name=\"" + SecurityElement.Escape(ch.Value) + "\" id=\"" + ch.Key + "\">");
                users(ch.Key);
                x.Append("</channel>");
            }
            x.Append("</channels>");
            foreach (Client o in clients.Where(o => o.ID >= 0)) Send(o, x.ToString());
        }

        public void Dispose() {
            StopListening();
            lock (gate) foreach (Client c in clients) c.Tcp.Close();
        }
    }
}
