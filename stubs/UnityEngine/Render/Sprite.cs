// Stand-in for the Unity engine: Sprite (a rectangle of a texture with a pivot) and Font (a name and size; no glyphs drawn).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public enum SpriteMeshType { FullRect = 0, Tight = 1 }
    public enum SpritePackingMode { Tight = 0, Rectangle = 1 }

    public sealed class Sprite : Object {
        Texture2D tex;
        Rect r;
        Vector2 pivotPixels;
        float ppu;
        Vector4 spriteBorder;
        Sprite() { }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f, 0, SpriteMeshType.Tight, Vector4.zero); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) { return Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude) { return Create(texture, rect, pivot, pixelsPerUnit, extrude, SpriteMeshType.Tight, Vector4.zero); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType) { return Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, Vector4.zero); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border) { return Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, border, false); }
        /// <summary>A sprite over rect (pixels) of the texture; pivot is given normalised to the rect, as in Unity.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border, bool generateFallbackPhysicsShape) {
            if (texture == null) { Debug.LogError("Sprite.Create: texture is null"); return null; }
            if (rect.x < 0 || rect.y < 0 || rect.xMax > texture.width || rect.yMax > texture.height) {
                Debug.LogError("Could not create sprite (" + rect.x + ", " + rect.y + ", " + rect.width + ", " + rect.height + ") from a " + texture.width + "x" + texture.height + " texture.");
                return null;
            }
            if (pixelsPerUnit <= 0) pixelsPerUnit = 100f;
            return new Sprite { tex = texture, r = rect, pivotPixels = new Vector2(pivot.x * rect.width, pivot.y * rect.height), ppu = pixelsPerUnit, spriteBorder = border, name = texture.name };
        }

        public Texture2D texture { get { return tex; } }
        public Rect rect { get { return r; } }
        /// <summary>The pivot in pixels from the rect's bottom-left corner.</summary>
        public Vector2 pivot { get { return pivotPixels; } }
        public float pixelsPerUnit { get { return ppu; } }
        public Vector4 border { get { return spriteBorder; } }
        /// <summary>Local bounds in world units around the pivot.</summary>
        public Bounds bounds {
            get {
                Vector2 size = new Vector2(r.width, r.height) / ppu;
                Vector2 center = (new Vector2(r.width, r.height) * 0.5f - pivotPixels) / ppu;
                return new Bounds(new Vector3(center.x, center.y, 0f), new Vector3(size.x, size.y, 0.2f));
            }
        }
        /// <summary>
        /// The mesh is always this four-corner quad over the bounds, with the two triangles and
        /// rect UVs below, whatever meshType and extrude were passed to Create; Unity's Tight mode
        /// instead builds an outline that follows the texture's alpha.
        /// </summary>
        public Vector2[] vertices {
            get {
                Bounds b = bounds;
                return new[] { new Vector2(b.min.x, b.max.y), new Vector2(b.max.x, b.max.y), new Vector2(b.min.x, b.min.y), new Vector2(b.max.x, b.min.y) };
            }
        }
        public ushort[] triangles { get { return new ushort[] { 0, 1, 3, 3, 2, 0 }; } }
        public Vector2[] uv {
            get {
                float tw = Math.Max(1, tex.width), th = Math.Max(1, tex.height);
                return new[] { new Vector2(r.xMin / tw, r.yMax / th), new Vector2(r.xMax / tw, r.yMax / th), new Vector2(r.xMin / tw, r.yMin / th), new Vector2(r.xMax / tw, r.yMin / th) };
            }
        }
    }

    public struct CharacterInfo {
        public int index;
        public int size;
        public FontStyle style;
        public int advance { get; set; }
        public int glyphWidth { get; set; }
        public int glyphHeight { get; set; }
        public int minX { get; set; }
        public int maxX { get; set; }
        public int minY { get; set; }
        public int maxY { get; set; }
    }

    public sealed class Font : Object {
        public Font() { name = ""; }
        public Font(string name) { this.name = name; fontNames = new[] { name }; }
        public string[] fontNames { get; set; } = new string[0];
        public Material material { get; set; }
        public bool dynamic { get { return true; } }
        public int fontSize { get { return 16; } }
        public int lineHeight { get { return 18; } }

        public bool GetCharacterInfo(char ch, out CharacterInfo info) { return GetCharacterInfo(ch, out info, 0, FontStyle.Normal); }
        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size) { return GetCharacterInfo(ch, out info, size, FontStyle.Normal); }
        /// <summary>Glyph metrics of a plain proportional-ish font: half the size wide, spaces and narrow letters less.</summary>
        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size, FontStyle style) {
            // Every character of any font gets metrics and true here; in Unity this gives false
            // unless the glyph was first put in the font texture, for example by
            // RequestCharactersInTexture. With size 0 the fixed fontSize of 16 is used, so 'm'
            // gets an advance of 12, 'a' gets 8 and a space gets 4.
            int s = size > 0 ? size : fontSize;
            int adv = " il.,;:'|!".IndexOf(ch) >= 0 ? Math.Max(1, s / 4) : "mwMW@".IndexOf(ch) >= 0 ? (s * 4) / 5 : Math.Max(1, s / 2);
            info = new CharacterInfo { index = ch, size = size, style = style, advance = adv, glyphWidth = adv, glyphHeight = s, minX = 0, maxX = adv, minY = 0, maxY = s };
            return true;
        }
    }
}
