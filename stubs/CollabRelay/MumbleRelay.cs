// Stand-in for the collaboration server behind CollabConnection (the product's own; shared/protocols.md 3.2): the
// Mumble-framed control link as CollabCx speaks it (plain TCP; Int16 type, Int32 length, both big-endian, then a
// protobuf body) and the UDP voice relay of CollabClient.VoiceChatConnection. It relays between connected clients:
// authentication (each user's user_id = session), channels (temporary ones go when empty), channel moves, text
// messages to channels or users (tree_id = target session), tunnelled voice to the sender's channel.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace CollabRelay {
    public class MumbleRelay : TcpRelay, IDisposable {
        const int Version = 0, UDPTunnel = 1, Authenticate = 2, Ping = 3, ServerSync = 5, ChannelRemove = 6, ChannelState = 7,
            UserRemove = 8, UserState = 9, TextMessage = 11, CryptSetup = 15;

        class Client {
            public uint Session;
            public string Name;
            public uint Channel;
            public TcpClient Tcp;
            public Stream Stream;
            public bool Authenticated;
        }

        class Chan {
            public uint ID, Parent;
            public string Name;
            public bool Temporary;
        }

        readonly UdpClient voice;
        readonly List<Client> clients = new List<Client>();
        readonly List<Chan> channels = new List<Chan> { new Chan { ID = 0, Name = "Root" } };
        readonly Dictionary<int, IPEndPoint> voiceEndpoints = new Dictionary<int, IPEndPoint>();
        readonly object gate = new object();
        uint nextSession = 1, nextChannel = 1;

        public int VoicePort { get { return ((IPEndPoint)voice.Client.LocalEndPoint).Port; } }

        public MumbleRelay(IPAddress address, int port, int voicePort) : base(address, port) {
            voice = new UdpClient(new IPEndPoint(address, voicePort));
            Listen("mumble relay");
            new Thread(VoiceLoop) { IsBackground = true, Name = "voice relay" }.Start();
        }

        protected override void Serve(TcpClient tcp) {
            Client c = new Client { Tcp = tcp, Stream = tcp.GetStream() };
            lock (gate) Send(c, Version, new Proto().Varint(1, 0x010200).String(2, "CollabRelay"));
            try {
                BinaryReader r = new BinaryReader(c.Stream);
                while (true) {
                    int type = IPAddress.NetworkToHostOrder(r.ReadInt16());
                    int len = IPAddress.NetworkToHostOrder(r.ReadInt32());
                    byte[] body = r.ReadBytes(len);
                    if (body.Length < len) break;
                    lock (gate) Handle(c, type, Proto.Parse(body));
                }
            } catch (IOException) {
            } catch (ObjectDisposedException) {
            }
            lock (gate) {
                clients.Remove(c);
                if (c.Authenticated) {
                    foreach (Client o in clients) Send(o, UserRemove, new Proto().Varint(1, c.Session).Varint(2, c.Session));
                    DropIfEmpty(c.Channel);
                }
            }
            tcp.Close();
        }

        void Handle(Client c, int type, Dictionary<int, List<object>> m) {
            switch (type) {
                case Authenticate:
                    if (c.Authenticated) break;
                    c.Session = nextSession++;
                    // A Mumble server answers an empty, invalid or already used name with a Reject
                    // message, and can also check a password; this stub accepts any Authenticate,
                    // takes whatever name field 1 holds, and uses "user" plus the session number
                    // when that field is missing.
                    c.Name = Proto.Str(m, 1) ?? ("user" + c.Session);
                    c.Authenticated = true;
                    clients.Add(c);
                    Send(c, CryptSetup, new Proto().Bytes(1, new byte[16]));
                    foreach (Chan ch in channels) Send(c, ChannelState, ChannelMessage(ch));
                    foreach (Client o in clients) Send(c, UserState, UserMessage(o, o.Session));
                    foreach (Client o in clients.Where(o => o != c)) Send(o, UserState, UserMessage(c, c.Session));
                    Send(c, ServerSync, new Proto().Varint(1, c.Session).String(3, "Collaboration stand-in"));
                    break;
                case ChannelState:
                    // A Mumble server checks the sender's permissions before it creates a channel
                    // or moves a user, and sends PermissionDenied when they fall short; this stub
                    // lets any authenticated client create channels under any parent number and
                    // move any user.
                    if (!c.Authenticated || Proto.Str(m, 3) == null) break;
                    Chan nc = new Chan { ID = nextChannel++, Parent = (uint)Proto.Num(m, 2, 0), Name = Proto.Str(m, 3), Temporary = Proto.Num(m, 8, 0) != 0 };
                    channels.Add(nc);
                    foreach (Client o in clients) Send(o, ChannelState, ChannelMessage(nc));
                    if (nc.Temporary) Move(c, nc.ID, c.Session);
                    break;
                case UserState:
                    ulong to = Proto.Num(m, 5, ulong.MaxValue);
                    Client who = clients.FirstOrDefault(o => o.Session == Proto.Num(m, 1, c.Session));
                    if (c.Authenticated && who != null && channels.Any(ch => ch.ID == to)) Move(who, (uint)to, c.Session);
                    break;
                case TextMessage:
                    if (!c.Authenticated) break;
                    List<uint> chans = Proto.Nums(m, 3), trees = Proto.Nums(m, 4);
                    Proto fwd = new Proto().Varint(1, c.Session);
                    foreach (uint ch in chans) fwd.Varint(3, ch);
                    foreach (uint t in trees) fwd.Varint(4, t);
                    fwd.String(5, Proto.Str(m, 5) ?? "");
                    foreach (Client o in clients.Where(o => o != c && (chans.Contains(o.Channel) || trees.Contains(o.Session))))
                        Send(o, TextMessage, fwd);
                    break;
                case UDPTunnel:
                    if (!c.Authenticated) break;
                    // A Mumble server reads each voice packet's header, puts the sender's session
                    // into it, and forwards it only to the channel or whisper target that the
                    // header names; this stub forwards the tunnelled bytes unchanged to the others
                    // in the sender's channel.
                    foreach (Client o in clients.Where(o => o != c && o.Channel == c.Channel))
                        Send(o, UDPTunnel, new Proto().Bytes(1, Proto.Byt(m, 1) ?? new byte[0]));
                    break;
                case Ping:
                    // As a Mumble server answers: the client's timestamp back (if it sent one) and the server's own
                    // good/late/lost/resync counts, so a reply is never an empty body.
                    Proto pong = m.ContainsKey(1) ? new Proto().Varint(1, Proto.Num(m, 1, 0)) : new Proto();
                    Send(c, Ping, pong.Varint(2, 0).Varint(3, 0).Varint(4, 0).Varint(5, 0));
                    break;
            }
        }

        void Move(Client who, uint channel, uint actor) {
            uint old = who.Channel;
            who.Channel = channel;
            foreach (Client o in clients) Send(o, UserState, UserMessage(who, actor));
            if (old != channel) DropIfEmpty(old);
        }

        void DropIfEmpty(uint channel) {
            Chan ch = channels.FirstOrDefault(x => x.ID == channel);
            if (ch == null || !ch.Temporary || clients.Any(o => o.Channel == channel)) return;
            channels.Remove(ch);
            foreach (Client o in clients) Send(o, ChannelRemove, new Proto().Varint(1, channel));
        }

        static Proto ChannelMessage(Chan ch) {
            Proto p = new Proto().Varint(1, ch.ID).String(3, ch.Name).Varint(8, ch.Temporary ? 1UL : 0UL);
            return ch.ID == 0 ? p : p.Varint(2, ch.Parent);
        }

        static Proto UserMessage(Client u, uint actor) {
            return new Proto().Varint(1, u.Session).Varint(2, actor).String(3, u.Name).Varint(4, u.Session).Varint(5, u.Channel);
        }

        static void Send(Client c, int type, Proto body) {
            byte[] b = body.ToArray();
            MemoryStream f = new MemoryStream();
            BinaryWriter w = new BinaryWriter(f);
            w.Write(IPAddress.HostToNetworkOrder((short)type));
            w.Write(IPAddress.HostToNetworkOrder(b.Length));
            w.Write(b);
            try { c.Stream.Write(f.ToArray(), 0, (int)f.Length); } catch (IOException) { } catch (ObjectDisposedException) { }
        }

        /// <summary>UDP voice: byte 0 = 32 ping (registers the sender's session), 0 voice, 1 voice with echo; bytes 1-4 the session.</summary>
        void VoiceLoop() {
            while (!stopped) {
                IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                byte[] p;
                try { p = voice.Receive(ref from); } catch { if (stopped) return; continue; }
                if (p.Length < 5) continue;
                // A Mumble server encrypts and decrypts UDP voice with OCB-AES, using the key
                // material from CryptSetup; this stub relays packets exactly as they arrive and
                // takes the sender's session from bytes 1 to 4 of each packet.
                int session = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(p, 1));
                lock (gate) {
                    voiceEndpoints[session] = from;
                    if (p[0] == 32) continue;
                    foreach (KeyValuePair<int, IPEndPoint> e in voiceEndpoints)
                        if (e.Key != session || p[0] == 1)
                            try { voice.Send(p, p.Length, e.Value); } catch (SocketException) { }
                }
            }
        }

        public void Dispose() {
            StopListening();
            voice.Close();
            lock (gate) foreach (Client c in clients) c.Tcp.Close();
        }
    }

    /// <summary>Just enough of the protobuf wire format for the messages above: varints and length-delimited fields.</summary>
    class Proto {
        readonly MemoryStream s = new MemoryStream();

        void Raw(ulong v) {
            do { byte b = (byte)(v & 0x7F); v >>= 7; s.WriteByte((byte)(v != 0 ? b | 0x80 : b)); } while (v != 0);
        }
        public Proto Varint(int field, ulong v) { Raw((ulong)field << 3); Raw(v); return this; }
        public Proto Bytes(int field, byte[] v) { Raw(((ulong)field << 3) | 2); Raw((ulong)v.Length); s.Write(v, 0, v.Length); return this; }
        public Proto String(int field, string v) { return Bytes(field, Encoding.UTF8.GetBytes(v)); }
        public byte[] ToArray() { return s.ToArray(); }

        public static Dictionary<int, List<object>> Parse(byte[] b) {
            Dictionary<int, List<object>> m = new Dictionary<int, List<object>>();
            int i = 0;
            Func<ulong> read = () => { ulong v = 0; int shift = 0; byte x; do { x = b[i++]; v |= (ulong)(x & 0x7F) << shift; shift += 7; } while ((x & 0x80) != 0); return v; };
            while (i < b.Length) {
                ulong key = read();
                int field = (int)(key >> 3), wire = (int)(key & 7);
                object val;
                if (wire == 0) val = read();
                else if (wire == 2) { int n = (int)read(); byte[] d = new byte[n]; Array.Copy(b, i, d, 0, n); i += n; val = d; }
                else if (wire == 5) { val = (ulong)BitConverter.ToUInt32(b, i); i += 4; }
                else if (wire == 1) { val = BitConverter.ToUInt64(b, i); i += 8; }
                else break;
                if (!m.ContainsKey(field)) m[field] = new List<object>();
                m[field].Add(val);
            }
            return m;
        }
        public static ulong Num(Dictionary<int, List<object>> m, int f, ulong def) { return m.ContainsKey(f) && m[f][0] is ulong ? (ulong)m[f][0] : def; }
        public static List<uint> Nums(Dictionary<int, List<object>> m, int f) { return m.ContainsKey(f) ? m[f].OfType<ulong>().Select(v => (uint)v).ToList() : new List<uint>(); }
        public static byte[] Byt(Dictionary<int, List<object>> m, int f) { return m.ContainsKey(f) ? m[f][0] as byte[] : null; }
        public static string Str(Dictionary<int, List<object>> m, int f) { byte[] b = Byt(m, f); return b == null ? null : Encoding.UTF8.GetString(b); }
    }
}
