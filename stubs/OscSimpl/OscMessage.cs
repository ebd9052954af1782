// Stand-in for OscSimpl's OscMessage: an OSC address and its arguments (int, float, string, bool), with the OSC 1.0
// binary packet form (padded strings, type tags, big-endian numbers).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace OscSimpl {
    public class OscMessage {
        public string address;
        public List<object> args = new List<object>();

        public OscMessage(string address, params object[] args) {
            this.address = address;
            this.args.AddRange(args);
        }

        public override string ToString() { return address + " " + string.Join(" ", args); }

        public byte[] ToBytes() {
            var o = new MemoryStream();
            var tags = new StringBuilder(",");
            var data = new MemoryStream();
            foreach (object a in args) {
                // An argument other than int, float or bool, a double or a byte array for
                // instance, is sent as 's' text here rather than as an OSC typed value.
                if (a is int i) { tags.Append('i'); Write(data, BitConverter.GetBytes(i)); }
                else if (a is float f) { tags.Append('f'); Write(data, BitConverter.GetBytes(f)); }
                else if (a is bool b) tags.Append(b ? 'T' : 'F');
                else { tags.Append('s'); WriteString(data, Convert.ToString(a)); }
            }
            WriteString(o, address);
            WriteString(o, tags.ToString());
            data.WriteTo(o);
            return o.ToArray();
        }

        public static OscMessage FromBytes(byte[] b) {
            int p = 0;
            var m = new OscMessage(ReadString(b, ref p));
            string tags = p < b.Length ? ReadString(b, ref p) : ",";
            foreach (char t in tags.Substring(1)) {
                switch (t) {
                    case 'i': m.args.Add(BitConverter.ToInt32(Read(b, ref p), 0)); break;
                    case 'f': m.args.Add(BitConverter.ToSingle(Read(b, ref p), 0)); break;
                    case 's': m.args.Add(ReadString(b, ref p)); break;
                    case 'T': m.args.Add(true); break;
                    case 'F': m.args.Add(false); break;
                    // The blob tag 'b', which OSC 1.0 lists among its standard types, and every
                    // other unlisted tag throw here.
                    default: throw new FormatException("OSC type tag not handled: " + t);
                }
            }
            return m;
        }

        static void Write(Stream s, byte[] four) { if (BitConverter.IsLittleEndian) Array.Reverse(four); s.Write(four, 0, 4); }
        static byte[] Read(byte[] b, ref int p) {
            byte[] four = new byte[4];
            Array.Copy(b, p, four, 0, 4);
            if (BitConverter.IsLittleEndian) Array.Reverse(four);
            p += 4;
            return four;
        }
        static void WriteString(Stream s, string v) {
            byte[] t = Encoding.ASCII.GetBytes(v);
            s.Write(t, 0, t.Length);
            for (int n = 4 - t.Length % 4; n > 0; n--) s.WriteByte(0);
        }
        static string ReadString(byte[] b, ref int p) {
            int end = Array.IndexOf(b, (byte)0, p);
            string v = Encoding.ASCII.GetString(b, p, end - p);
            p = (end / 4 + 1) * 4;
            return v;
        }
    }
}
