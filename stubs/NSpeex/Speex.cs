// Stand-in for NSpeex (the Speex voice codec for .NET): same types and calls, but no compression. A "Speex frame"
// here is the frame's 16-bit samples, little-endian, so what is encoded decodes back to the same samples.
using System;
using System.Collections.Generic;

namespace NSpeex {
    public enum BandMode { Narrow, Wide, UltraWide }

    static class Band {
        public static int FrameSize(BandMode m) { return m == BandMode.Narrow ? 160 : m == BandMode.Wide ? 320 : 640; }
        public static int SampleRate(BandMode m) { return m == BandMode.Narrow ? 8000 : m == BandMode.Wide ? 16000 : 32000; }
    }

    public class SpeexEncoder {
        readonly BandMode mode;
        public SpeexEncoder(BandMode mode) { this.mode = mode; }
        public int Quality { get; set; } = 8;
        public int FrameSize { get { return Band.FrameSize(mode); } }
        public int SampleRate { get { return Band.SampleRate(mode); } }

        /// <summary>Encodes whole frames of inCount samples; returns the bytes written.</summary>
        public int Encode(short[] inData, int inOffset, int inCount, byte[] outData, int outOffset, int outCount) {
            int n = Math.Min(inCount / FrameSize * FrameSize * 2, outCount) / 2 * 2;
            Buffer.BlockCopy(inData, inOffset * 2, outData, outOffset, n);
            return n;
        }
    }

    public class SpeexDecoder {
        readonly BandMode mode;
        public SpeexDecoder(BandMode mode, bool enhanced = true) { this.mode = mode; }
        public int FrameSize { get { return Band.FrameSize(mode); } }
        public int SampleRate { get { return Band.SampleRate(mode); } }

        /// <summary>Decodes inCount bytes into samples (a lost frame gives a frame of silence); returns the samples written.</summary>
        public int Decode(byte[] inData, int inOffset, int inCount, short[] outData, int outOffset, bool lostFrame) {
            if (lostFrame || inData == null) {
                int s = Math.Min(FrameSize, outData.Length - outOffset);
                Array.Clear(outData, outOffset, s);
                return s;
            }
            int n = Math.Min(inCount / 2, outData.Length - outOffset);
            Buffer.BlockCopy(inData, inOffset, outData, outOffset * 2, n * 2);
            return n;
        }
    }

    /// <summary>Frames in arrival order; Get decodes the next one (silence when none is waiting).</summary>
    public class SpeexJitterBuffer {
        readonly SpeexDecoder decoder;
        readonly Queue<byte[]> frames = new Queue<byte[]>();
        public SpeexJitterBuffer(SpeexDecoder decoder) { this.decoder = decoder; }
        public void Put(byte[] frame) { lock (frames) frames.Enqueue(frame); }
        public void Get(short[] decodedFrame) {
            byte[] f;
            lock (frames) f = frames.Count > 0 ? frames.Dequeue() : null;
            Array.Clear(decodedFrame, 0, decodedFrame.Length);
            decoder.Decode(f, 0, f == null ? 0 : f.Length, decodedFrame, 0, f == null);
        }
    }
}
