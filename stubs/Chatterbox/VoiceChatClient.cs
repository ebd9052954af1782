// Stand-in for Chatterbox.VoiceChatClient (a voice-chat client library): the calls CollabConnection makes (Read, Close)
// over a queue of received packets that a host fills with Receive. Nothing in src creates one.
using System.Collections.Generic;

namespace Chatterbox {
    public class VoiceChatClient {
        public struct VoicePacket {
            public byte[] Buffer;
            public int Offset;
        }

        readonly Queue<VoicePacket> received = new Queue<VoicePacket>();
        bool closed;

        public void Receive(byte[] buffer, int offset) {
            lock (received) if (!closed) received.Enqueue(new VoicePacket { Buffer = buffer, Offset = offset });
        }

        /// <summary>The next received packet, or an empty one (Buffer null) when none is waiting.</summary>
        public VoicePacket Read() {
            lock (received) return received.Count > 0 ? received.Dequeue() : new VoicePacket();
        }

        public void Close() {
            lock (received) { closed = true; received.Clear(); }
        }
    }
}
