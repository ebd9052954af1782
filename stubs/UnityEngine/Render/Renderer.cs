// Stand-in for the Unity engine: Renderer and its kinds, MeshFilter, TextMesh, Light, Skybox (state only; bounds from mesh and transform).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine {
    public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3, Rectangle = 3, Disc = 4 }
    public enum LightShadows { None = 0, Hard = 1, Soft = 2 }
    public enum LightRenderMode { Auto = 0, ForcePixel = 1, ForceVertex = 2 }
    public enum LightmapBakeType { Realtime = 4, Baked = 2, Mixed = 1 }
    public enum SkinQuality { Auto = 0, Bone1 = 1, Bone2 = 2, Bone4 = 4 }
    public enum SpriteDrawMode { Simple = 0, Sliced = 1, Tiled = 2 }
    public enum SpriteMaskInteraction { None = 0, VisibleInsideMask = 1, VisibleOutsideMask = 2 }
    public enum SpriteTileMode { Continuous = 0, Adaptive = 1 }
    public enum LineAlignment { View = 0, Local = 1, TransformZ = 1 }
    public enum LineTextureMode { Stretch = 0, Tile = 1, DistributePerSegment = 2, RepeatPerSegment = 3 }
    public enum TextAlignment { Left = 0, Center = 1, Right = 2 }
    public enum MotionVectorGenerationMode { Camera = 0, Object = 1, ForceNoMotion = 2 }

    public class Renderer : Component {
        Material[] mats = new Material[0];
        // Materials this renderer made for itself by `material`/`materials` (a clone gets its own when it asks).
        [NonSerializedClone] HashSet<Material> owned = new HashSet<Material>();
        bool enabledFlag = true;
        PropertySet block;

        public bool enabled { get { return enabledFlag; } set { enabledFlag = value; } }
        /// <summary>
        /// Unity sets isVisible from whether any camera, the scene view included, draws the
        /// renderer; this stub never draws, so it only asks whether the renderer is enabled and its
        /// game object is active in the hierarchy.
        /// </summary>
        public bool isVisible { get { return enabledFlag && gameObject != null && gameObject.activeInHierarchy; } }
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        [Obsolete] public bool castShadows { get { return shadowCastingMode != ShadowCastingMode.Off; } set { shadowCastingMode = value ? ShadowCastingMode.On : ShadowCastingMode.Off; } }
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public Matrix4x4 localToWorldMatrix { get { return transform.localToWorldMatrix; } }
        public Matrix4x4 worldToLocalMatrix { get { return transform.worldToLocalMatrix; } }

        // ---- materials ----
        Material Own(Material m) {
            if (m == null || owned.Contains(m)) return m;
            var copy = new Material(m) { name = m.name + " (Instance)" };
            owned.Add(copy);
            return copy;
        }
        public Material sharedMaterial {
            get { return mats.Length > 0 ? mats[0] : null; }
            set { if (mats.Length == 0) mats = new Material[1]; mats[0] = value; }
        }
        public Material[] sharedMaterials { get { return (Material[])mats.Clone(); } set { mats = value != null ? (Material[])value.Clone() : new Material[0]; } }
        /// <summary>This renderer's own copy of its first material, made on first use (as Unity does); a material assigned here is used as it is.</summary>
        public Material material {
            get { if (mats.Length == 0) return null; return mats[0] = Own(mats[0]); }
            set { sharedMaterial = value; if (value != null) owned.Add(value); }
        }
        public Material[] materials {
            get { for (int i = 0; i < mats.Length; i++) mats[i] = Own(mats[i]); return (Material[])mats.Clone(); }
            set { sharedMaterials = value; foreach (Material m in mats) if (m != null) owned.Add(m); }
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties) { block = properties == null || properties.isEmpty ? null : properties.props.Copy(); }
        /// <summary>
        /// The material index is dropped here, so one block serves every material, while Unity
        /// keeps a separate block for each material index; GetPropertyBlock with an index below
        /// reads back that same single block.
        /// </summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex) { SetPropertyBlock(properties); }
        public void GetPropertyBlock(MaterialPropertyBlock dest) { dest.props = block != null ? block.Copy() : new PropertySet(); }
        public void GetPropertyBlock(MaterialPropertyBlock dest, int materialIndex) { GetPropertyBlock(dest); }

        // ---- bounds ----
        internal virtual Bounds? LocalMeshBounds() { return null; }
        /// <summary>The world-space box around the mesh's bounds placed by the transform.</summary>
        public virtual Bounds bounds {
            get {
                Bounds? local = LocalMeshBounds();
                if (!local.HasValue) return new Bounds(transform.position, Vector3.zero);
                return TransformBounds(transform.localToWorldMatrix, local.Value);
            }
        }
        internal static Bounds TransformBounds(Matrix4x4 m, Bounds b) {
            Vector3 c = m.MultiplyPoint3x4(b.center), e = b.extents;
            var ext = new Vector3(
                Mathf.Abs(m.m00) * e.x + Mathf.Abs(m.m01) * e.y + Mathf.Abs(m.m02) * e.z,
                Mathf.Abs(m.m10) * e.x + Mathf.Abs(m.m11) * e.y + Mathf.Abs(m.m12) * e.z,
                Mathf.Abs(m.m20) * e.x + Mathf.Abs(m.m21) * e.y + Mathf.Abs(m.m22) * e.z);
            return new Bounds(c, ext * 2f);
        }
    }

    public class MeshRenderer : Renderer {
        internal override Bounds? LocalMeshBounds() {
            MeshFilter f = gameObject != null ? gameObject.GetComponent<MeshFilter>() : null;
            Mesh m = f != null ? f.sharedMesh : null;
            if (m != null) return m.bounds;
            TextMesh t = gameObject != null ? gameObject.GetComponent<TextMesh>() : null;
            return t != null ? t.LocalBounds() : (Bounds?)null;
        }
    }

    public class SkinnedMeshRenderer : Renderer {
        Bounds? customBounds;
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public SkinQuality quality { get; set; }
        internal override Bounds? LocalMeshBounds() { return customBounds ?? sharedMesh?.bounds; }
    }

    public sealed class MeshFilter : Component {
        Mesh shared;
        [NonSerializedClone] Mesh ownedMesh;
        public Mesh sharedMesh { get { return shared; } set { shared = value; } }
        /// <summary>This filter's own copy of its mesh, made on first use (as Unity does); a new empty mesh when there is none.</summary>
        public Mesh mesh {
            get {
                if (shared != null && ReferenceEquals(shared, ownedMesh)) return shared;
                Mesh m;
                if (shared == null) m = new Mesh();
                else { m = (Mesh)shared.CloneAsset(); m.name = shared.name + " Instance"; }
                return shared = ownedMesh = m;
            }
            set { shared = ownedMesh = value; }
        }
    }

    public sealed class LineRenderer : Renderer {
        Vector3[] points = { Vector3.zero, new Vector3(0, 0, 1) };
        public int positionCount {
            get { return points.Length; }
            set { if (value < 0) throw new ArgumentException("positionCount"); Array.Resize(ref points, value); }
        }
        [Obsolete] public int numPositions { get { return positionCount; } set { positionCount = value; } }
        [Obsolete] public void SetVertexCount(int count) { positionCount = count; }
        public void SetPosition(int index, Vector3 position) {
            if (index < 0 || index >= points.Length) { Debug.LogError("LineRenderer.SetPosition index out of bounds!"); return; }
            points[index] = position;
        }
        public Vector3 GetPosition(int index) {
            if (index < 0 || index >= points.Length) { Debug.LogError("LineRenderer.GetPosition index out of bounds!"); return Vector3.zero; }
            return points[index];
        }
        public void SetPositions(Vector3[] positions) { Array.Copy(positions, points, Math.Min(positions.Length, points.Length)); }
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        [Obsolete] public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
        [Obsolete] public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public LineAlignment alignment { get; set; }
        public override Bounds bounds {
            get {
                if (points.Length == 0) return new Bounds(transform.position, Vector3.zero);
                Vector3[] w = useWorldSpace ? points : points.Select(p => transform.TransformPoint(p)).ToArray();
                var b = new Bounds(w[0], Vector3.zero);
                foreach (Vector3 p in w) b.Encapsulate(p);
                b.Expand(Mathf.Max(startWidth, endWidth) * widthMultiplier);
                return b;
            }
        }
    }

    public sealed class TrailRenderer : Renderer {
        public float time { get; set; } = 5f;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public bool emitting { get; set; } = true;
        public LineAlignment alignment { get; set; }
        /// <summary>
        /// No trail points are ever recorded here: positionCount stays zero and Clear has nothing
        /// to remove, whereas Unity's trail gathers positions as the transform moves over the last
        /// time seconds.
        /// </summary>
        public int positionCount { get { return 0; } }
        public void Clear() { }
    }

    public sealed class SpriteRenderer : Renderer {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public SpriteDrawMode drawMode { get; set; }
        public Vector2 size { get; set; } = Vector2.one;
        internal override Bounds? LocalMeshBounds() {
            if (sprite == null) return null;
            return drawMode == SpriteDrawMode.Simple ? sprite.bounds : new Bounds(sprite.bounds.center, new Vector3(size.x, size.y, 0f));
        }
    }

    /// <summary>3D text (state only); its MeshRenderer's bounds follow the text's rough extent.</summary>
    [RequireComponent(typeof(MeshRenderer))]
    public sealed class TextMesh : Component {
        public string text { get; set; } = "Hello World";
        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAlignment alignment { get; set; }
        public TextAnchor anchor { get; set; }
        public float characterSize { get; set; } = 1f;
        public float lineSpacing { get; set; } = 1f;
        public bool richText { get; set; } = true;
        public Color color { get; set; } = Color.white;

        internal Bounds LocalBounds() {
            string[] lines = (text ?? "").Split('\n');
            float unit = characterSize * (fontSize > 0 ? fontSize : 13) * 0.1f; // one line's height, roughly
            float wdt = lines.Max(l => l.Length) * unit * 0.5f, hgt = lines.Length * unit * lineSpacing;
            int a = (int)anchor; // upper/middle/lower x left/center/right
            float cx = (a % 3 == 0 ? 0.5f : a % 3 == 1 ? 0f : -0.5f) * wdt, cy = (a / 3 == 0 ? -0.5f : a / 3 == 1 ? 0f : 0.5f) * hgt;
            return new Bounds(new Vector3(cx, cy, 0f), new Vector3(wdt, hgt, 0f));
        }
    }

    public sealed class Light : Behaviour {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public LightRenderMode renderMode { get; set; }
        public int cullingMask { get; set; } = -1;
        public Flare flare { get; set; }
    }

    public sealed class Flare : Object { }

    public sealed class Skybox : Behaviour {
        public Material material { get; set; }
    }
}
