// Stand-in for the Unity engine: Texture, Texture2D (real RGBA pixels; PNG/JPG through StbImageSharp/StbImageWriteSharp), RenderTexture, Cubemap, ImageConversion.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine {
    public enum TextureFormat {
        Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14,
        RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20, YUY2 = 21, RGB9e5Float = 22, BC4 = 26, BC5 = 27, BC6H = 24, BC7 = 25,
        DXT1Crunched = 28, DXT5Crunched = 29, PVRTC_RGB2 = 30, PVRTC_RGBA2 = 31, PVRTC_RGB4 = 32, PVRTC_RGBA4 = 33, ETC_RGB4 = 34, EAC_R = 41, EAC_R_SIGNED = 42,
        EAC_RG = 43, EAC_RG_SIGNED = 44, ETC2_RGB = 45, ETC2_RGBA1 = 46, ETC2_RGBA8 = 47, ASTC_4x4 = 48, ASTC_5x5 = 49, ASTC_6x6 = 50, ASTC_8x8 = 51,
        ASTC_10x10 = 52, ASTC_12x12 = 53, RG16 = 62, R8 = 63,
    }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7, ARGB2101010 = 8, DefaultHDR = 9, ARGB64 = 10, ARGBFloat = 11, RGFloat = 12, RGHalf = 13, RFloat = 14, RHalf = 15, R8 = 16, ARGBInt = 17, RGInt = 18, RInt = 19, BGRA32 = 20 }
    public enum RenderTextureReadWrite { Default = 0, Linear = 1, sRGB = 2 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
    public enum CubemapFace { Unknown = -1, PositiveX = 0, NegativeX = 1, PositiveY = 2, NegativeY = 3, PositiveZ = 4, NegativeZ = 5 }

    public class Texture : Object {
        protected int w, h;
        TextureWrapMode wrapU, wrapV;

        public virtual int width { get { return w; } set { throw new NotImplementedException("Texture.width can't be set on this texture"); } }
        public virtual int height { get { return h; } set { throw new NotImplementedException("Texture.height can't be set on this texture"); } }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get { return wrapU; } set { wrapU = wrapV = value; } }
        public TextureWrapMode wrapModeU { get { return wrapU; } set { wrapU = value; } }
        public TextureWrapMode wrapModeV { get { return wrapV; } set { wrapV = value; } }
        public int anisoLevel { get; set; } = 1;
        public virtual int mipmapCount { get { return 1; } }
        public virtual bool isReadable { get { return true; } }
        public uint updateCount { get; protected set; }
    }

    public sealed class Texture2D : Texture {
        // Pixels row by row from the bottom row up, as Unity numbers them (y = 0 at the bottom).
        Color32[] px;
        Color[] pxf; // used instead of px for float and half formats, which keep more than 8 bits
        TextureFormat fmt;
        bool mips, readable = true;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) {
            if (width < 0 || height < 0) throw new ArgumentException("Texture dimensions must be positive");
            Allocate(width, height, textureFormat);
            mips = mipChain;
            name = "";
        }
        Texture2D() : this(2, 2) { }

        internal override Object CloneAsset() {
            var t = (Texture2D)base.CloneAsset();
            t.px = (Color32[])px?.Clone(); t.pxf = (Color[])pxf?.Clone();
            return t;
        }

        static bool IsFloat(TextureFormat f) { return f == TextureFormat.RHalf || f == TextureFormat.RGHalf || f == TextureFormat.RGBAHalf || f == TextureFormat.RFloat || f == TextureFormat.RGFloat || f == TextureFormat.RGBAFloat || f == TextureFormat.RGB9e5Float || f == TextureFormat.BC6H; }
        void Allocate(int width, int height, TextureFormat format) {
            w = width; h = height; fmt = format;
            if (IsFloat(format)) { pxf = new Color[w * h]; px = null; }
            else { px = new Color32[w * h]; pxf = null; }
        }

        public TextureFormat format { get { return fmt; } }
        public override int mipmapCount { get { return mips ? 1 + (int)Math.Floor(Math.Log(Math.Max(1, Math.Max(w, h)), 2)) : 1; } }
        public override bool isReadable { get { return readable; } }

        static Texture2D white, black, gray, red, normal;
        static Texture2D Filled(ref Texture2D cache, Color32 c, string n) {
            if (cache == null) { cache = new Texture2D(4, 4) { name = n }; for (int i = 0; i < cache.px.Length; i++) cache.px[i] = c; }
            return cache;
        }
        public static Texture2D blackTexture { get { return Filled(ref black, new Color32(0, 0, 0, 0), "UnityBlack"); } }

        // ---- pixels ----
        Color Get(int i) { return pxf != null ? pxf[i] : (Color)px[i]; }
        void Set(int i, Color c) { if (pxf != null) pxf[i] = c; else px[i] = c; }

        static int Wrap(int v, int size, TextureWrapMode mode) {
            if (size <= 0) return 0;
            switch (mode) {
                case TextureWrapMode.Repeat: v %= size; return v < 0 ? v + size : v;
                case TextureWrapMode.Mirror: { int p = size * 2; v %= p; if (v < 0) v += p; return v < size ? v : p - 1 - v; }
                case TextureWrapMode.MirrorOnce: v = v < 0 ? -v - 1 : v; return Math.Min(v, size - 1);
                default: return v < 0 ? 0 : v >= size ? size - 1 : v;
            }
        }
        public Color GetPixel(int x, int y) {
            if (w == 0 || h == 0) return default(Color);
            return Get(Wrap(y, h, wrapModeV) * w + Wrap(x, w, wrapModeU));
        }
        /// <summary>
        /// The mip level is ignored here: only level 0 is stored, so every level reads the
        /// full-size pixels, whereas Unity reads the downscaled image of that level.
        /// </summary>
        public Color GetPixel(int x, int y, int mipLevel) { return GetPixel(x, y); }
        public void SetPixel(int x, int y, Color color) {
            if (x < 0 || y < 0 || x >= w || y >= h) return;
            Set(y * w + x, color);
        }
        public void SetPixel(int x, int y, Color color, int mipLevel) { SetPixel(x, y, color); }

        public Color[] GetPixels() { return GetPixels(0, 0, w, h); }
        public Color[] GetPixels(int miplevel) { return GetPixels(); }
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight) { return GetPixels(x, y, blockWidth, blockHeight, 0); }
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight, int miplevel) {
            CheckBlock(x, y, blockWidth, blockHeight);
            var r = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) r[j * blockWidth + i] = Get((y + j) * w + x + i);
            return r;
        }

        public void SetPixels(Color[] colors) { SetPixels(0, 0, w, h, colors, 0); }
        public void SetPixels(Color[] colors, int miplevel) { SetPixels(0, 0, w, h, colors, miplevel); }
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors) { SetPixels(x, y, blockWidth, blockHeight, colors, 0); }
        /// <summary>
        /// As with GetPixel, miplevel is ignored and level 0 is always written; Unity writes the
        /// given level, whose width and height are smaller.
        /// </summary>
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors, int miplevel) {
            CheckBlock(x, y, blockWidth, blockHeight);
            if (colors == null) throw new ArgumentNullException("colors");
            if (colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least width*height");
            for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) Set((y + j) * w + x + i, colors[j * blockWidth + i]);
        }
        void CheckBlock(int x, int y, int bw, int bh) {
            if (x < 0 || y < 0 || bw < 0 || bh < 0 || x + bw > w || y + bh > h)
                throw new ArgumentException("Texture rectangle is out of bounds (" + x + "+" + bw + " > " + w + " or " + y + "+" + bh + " > " + h + ")");
        }

        public void Apply() { Apply(true, false); }
        public void Apply(bool updateMipmaps) { Apply(updateMipmaps, false); }
        /// <summary>
        /// Only counts the update and can clear readable: no mipmaps are rebuilt, and GetPixel,
        /// GetPixels and EncodeToPNG here go on reading after makeNoLongerReadable, where Unity
        /// throws for a texture that isn't readable.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { updateCount++; if (makeNoLongerReadable) readable = false; }

        public bool Resize(int width, int height) { Allocate(width, height, fmt); return true; }
        public bool Resize(int width, int height, TextureFormat format, bool hasMipMap) { Allocate(width, height, format); mips = hasMipMap; return true; }

        /// <summary>The screen is never drawn here: the read area comes out opaque black.</summary>
        public void ReadPixels(Rect source, int destX, int destY) { ReadPixels(source, destX, destY, true); }
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) {
            for (int j = 0; j < (int)source.height; j++)
                for (int i = 0; i < (int)source.width; i++) SetPixel(destX + i, destY + j, Color.black);
        }

        // ---- image files ----
        /// <summary>Decodes a PNG or JPG (and the other formats stb reads) into this texture; false and unchanged pixels when it can't.</summary>
        public bool LoadImage(byte[] data) { return LoadImage(data, false); }
        public bool LoadImage(byte[] data, bool markNonReadable) {
            if (data == null || data.Length == 0) return false;
            StbImageSharp.ImageResult img;
            try { img = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { img = null; }
            if (img == null || img.Data == null) {
                // Unity shows a red-and-white "?" image for data it can't read; a plain 8x8 placeholder here.
                Allocate(8, 8, TextureFormat.RGBA32);
                for (int i = 0; i < px.Length; i++) px[i] = new Color32(255, 0, 255, 255);
                return false;
            }
            bool jpg = data.Length > 2 && data[0] == 0xFF && data[1] == 0xD8;
            Allocate(img.Width, img.Height, jpg ? TextureFormat.RGB24 : TextureFormat.RGBA32); // as Unity: JPG to RGB24, PNG to RGBA32
            for (int y = 0; y < h; y++) {
                int src = (h - 1 - y) * w * 4;
                for (int x = 0; x < w; x++, src += 4) px[y * w + x] = new Color32(img.Data[src], img.Data[src + 1], img.Data[src + 2], img.Data[src + 3]);
            }
            if (markNonReadable) readable = false;
            updateCount++;
            return true;
        }

        byte[] TopDownRGBA() {
            var d = new byte[w * h * 4];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++) {
                    Color32 c = px != null ? px[y * w + x] : (Color32)pxf[y * w + x];
                    int o = ((h - 1 - y) * w + x) * 4;
                    d[o] = c.r; d[o + 1] = c.g; d[o + 2] = c.b; d[o + 3] = c.a;
                }
            return d;
        }
        public byte[] EncodeToPNG() {
            using (var ms = new MemoryStream()) {
                new StbImageWriteSharp.ImageWriter().WritePng(TopDownRGBA(), w, h, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
                return ms.ToArray();
            }
        }
        /// <summary>
        /// Does nothing here, so format and pixels stay as they are, while Unity compresses the
        /// texture to a DXT or similar format and changes format to match.
        /// </summary>
        public void Compress(bool highQuality) { }
    }

    public static class ImageConversion {
        public static bool LoadImage(this Texture2D tex, byte[] data) { return tex.LoadImage(data, false); }
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable) { return tex.LoadImage(data, markNonReadable); }
        public static byte[] EncodeToPNG(this Texture2D tex) { return tex.EncodeToPNG(); }
    }

    public class RenderTexture : Texture {
        bool created;
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth, format, RenderTextureReadWrite.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) {
            w = width; h = height; this.depth = depth; this.format = format; name = "";
        }
        RenderTexture() : this(256, 256, 24) { }
        public RenderTexture(RenderTexture textureToCopy) : this(textureToCopy.w, textureToCopy.h, textureToCopy.depth, textureToCopy.format) { }

        public static RenderTexture active { get; set; }
        public override int width { get { return w; } set { w = value; } }
        public override int height { get { return h; } set { h = value; } }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public bool sRGB { get { return false; } }
        /// <summary>
        /// Create and Release only flip a flag; no storage is made and nothing is ever drawn into
        /// this texture, unlike Unity, which allocates the texture on the GPU.
        /// </summary>
        public bool Create() { created = true; return true; }
        public void Release() { created = false; }
    }

    public sealed class Cubemap : Texture {
        Cubemap() : this(64, TextureFormat.RGBA32, false) { }
        public Cubemap(int width, TextureFormat textureFormat, bool mipChain) { w = h = width; format = textureFormat; name = ""; }
        public TextureFormat format { get; }
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
    }
}
