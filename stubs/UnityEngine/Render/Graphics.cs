// Stand-in for the Unity engine: Graphics, GL, Gizmos and RenderSettings (nothing is drawn; settings are kept).
using System;
using UnityEngine.Rendering;

namespace UnityEngine {
    public enum FogMode { Linear = 1, Exponential = 2, ExponentialSquared = 3 }
    public enum DefaultReflectionMode { Skybox = 0, Custom = 1 }

    public static class Graphics {
        public static void DrawTexture(Rect screenRect, Texture texture) { }
        public static void DrawTexture(Rect screenRect, Texture texture, Material mat) { }
        public static void DrawTexture(Rect screenRect, Texture texture, Rect sourceRect, int leftBorder, int rightBorder, int topBorder, int bottomBorder) { }
        /// <summary>Copies the pixels between two Texture2Ds of the same size; other textures hold no pixels here.</summary>
        public static void CopyTexture(Texture src, Texture dst) {
            // Mismatched sizes and any pair that is not two Texture2Ds are skipped silently here,
            // whereas Unity reports an error for mismatched sizes and also copies render textures.
            if (src is Texture2D s && dst is Texture2D d && s.width == d.width && s.height == d.height) d.SetPixels(s.GetPixels());
        }
    }

    public static class GL {
        public const int TRIANGLES = 4, TRIANGLE_STRIP = 5, QUADS = 7, LINES = 1, LINE_STRIP = 2;
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Vertex(Vector3 v) { }
        public static void Color(Color c) { }
        public static void TexCoord2(float x, float y) { }
        public static void TexCoord3(float x, float y, float z) { }
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth) { }
        public static void Flush() { }
    }

    public static class Gizmos {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawRay(Ray r) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public static class RenderSettings {
        public static Material skybox { get; set; }
    }
}
