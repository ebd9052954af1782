// Stand-in for the Unity engine: Shader (a name), Material and MaterialPropertyBlock (named properties kept, nothing drawn).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    [Flags] public enum MaterialGlobalIlluminationFlags { None = 0, RealtimeEmissive = 1, BakedEmissive = 2, EmissiveIsBlack = 4, AnyEmissive = 3 }

    public sealed class Shader : Object {
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly List<string> idNames = new List<string>();
        static readonly HashSet<string> globalKeywords = new HashSet<string>();

        Shader() { }
        Shader(string name) { this.name = name; }
        /// <summary>Every name gives a shader holding that name (the same object for the same name).</summary>
        public static Shader Find(string name) {
            // Unity returns null for a name it has no shader for. Here any non-null name succeeds,
            // so a null check after Find only fires for a null name.
            if (name == null) return null;
            lock (found) { if (!found.TryGetValue(name, out Shader s)) found[name] = s = new Shader(name); return s; }
        }
        /// <summary>
        /// Unity reads the queue from the shader itself. Here it is guessed from the name: 3000
        /// when the name contains Transparent in any case, or starts with UI/ or Sprites/,
        /// otherwise 2000. So "Legacy Shaders/Transparent/Diffuse" gives 3000 and "Standard" gives
        /// 2000.
        /// </summary>
        public int renderQueue { get { return name.IndexOf("Transparent", StringComparison.OrdinalIgnoreCase) >= 0 || name.StartsWith("UI/") || name.StartsWith("Sprites/") ? 3000 : 2000; } }

        internal static string IDToName(int id) { lock (ids) return id >= 0 && id < idNames.Count ? idNames[id] : "#" + id; }

        public static void EnableKeyword(string keyword) { globalKeywords.Add(keyword); }
    }

    /// <summary>Stand-in only: the named values of a material or property block.</summary>
    internal sealed class PropertySet {
        public Dictionary<string, Color> colors = new Dictionary<string, Color>();
        public Dictionary<string, float> floats = new Dictionary<string, float>();
        public Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
        public Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        public Dictionary<string, Vector4> textureST = new Dictionary<string, Vector4>();
        public Dictionary<string, Matrix4x4> matrices = new Dictionary<string, Matrix4x4>();
        public Dictionary<string, float[]> floatArrays = new Dictionary<string, float[]>();
        public Dictionary<string, Vector4[]> vectorArrays = new Dictionary<string, Vector4[]>();
        public Dictionary<string, Color[]> colorArrays = new Dictionary<string, Color[]>();

        public PropertySet Copy() {
            return new PropertySet {
                colors = new Dictionary<string, Color>(colors), floats = new Dictionary<string, float>(floats), vectors = new Dictionary<string, Vector4>(vectors),
                textures = new Dictionary<string, Texture>(textures), textureST = new Dictionary<string, Vector4>(textureST), matrices = new Dictionary<string, Matrix4x4>(matrices),
                floatArrays = floatArrays.ToDictionary(p => p.Key, p => (float[])p.Value.Clone()), vectorArrays = vectorArrays.ToDictionary(p => p.Key, p => (Vector4[])p.Value.Clone()),
                colorArrays = colorArrays.ToDictionary(p => p.Key, p => (Color[])p.Value.Clone()),
            };
        }
        public bool Has(string n) {
            return colors.ContainsKey(n) || floats.ContainsKey(n) || vectors.ContainsKey(n) || textures.ContainsKey(n) || textureST.ContainsKey(n) || matrices.ContainsKey(n)
                || floatArrays.ContainsKey(n) || vectorArrays.ContainsKey(n) || colorArrays.ContainsKey(n);
        }
        public bool IsEmpty { get { return colors.Count + floats.Count + vectors.Count + textures.Count + textureST.Count + matrices.Count + floatArrays.Count + vectorArrays.Count + colorArrays.Count == 0; } }
        public void Clear() { colors.Clear(); floats.Clear(); vectors.Clear(); textures.Clear(); textureST.Clear(); matrices.Clear(); floatArrays.Clear(); vectorArrays.Clear(); colorArrays.Clear(); }
        public Color GetColor(string n) {
            if (colors.TryGetValue(n, out Color c)) return c;
            if (vectors.TryGetValue(n, out Vector4 v)) return new Color(v.x, v.y, v.z, v.w);
            return default(Color);
        }
        public float GetFloat(string n) { return floats.TryGetValue(n, out float f) ? f : 0f; }
        public Texture GetTexture(string n) { return textures.TryGetValue(n, out Texture t) ? t : null; }
        public Vector4 GetST(string n) { return textureST.TryGetValue(n, out Vector4 v) ? v : new Vector4(1, 1, 0, 0); }
    }

    public class Material : Object {
        // Properties every material answers to (those of the built-in Standard shader family), beside the ones set on it.
        static readonly HashSet<string> standardProperties = new HashSet<string> {
            "_Color", "_MainTex", "_Cutoff", "_Glossiness", "_GlossMapScale", "_SmoothnessTextureChannel", "_Metallic", "_MetallicGlossMap",
            "_SpecularHighlights", "_GlossyReflections", "_BumpScale", "_BumpMap", "_Parallax", "_ParallaxMap", "_OcclusionStrength", "_OcclusionMap",
            "_EmissionColor", "_EmissionMap", "_DetailMask", "_DetailAlbedoMap", "_DetailNormalMapScale", "_DetailNormalMap", "_UVSec",
            "_Mode", "_SrcBlend", "_DstBlend", "_ZWrite" };
        internal PropertySet props = new PropertySet();
        HashSet<string> keywords = new HashSet<string>();
        Shader shaderRef;
        int queue = -1;

        Material() : this(Shader.Find("Standard")) { }
        public Material(Shader shader) {
            shaderRef = shader;
            name = "";
            // Only _Color is seeded. Every other property reads back as zero, clear black or null
            // until it is set, whereas Unity returns the defaults the shader declares.
            props.colors["_Color"] = Color.white;
        }
        public Material(Material source) {
            if (source == null) throw new ArgumentNullException("source");
            shaderRef = source.shaderRef;
            name = source.name;
            CopyPropertiesFromMaterial(source);
            queue = source.queue;
            enableInstancing = source.enableInstancing;
            globalIlluminationFlags = source.globalIlluminationFlags;
            doubleSidedGI = source.doubleSidedGI;
        }
        [Obsolete] public Material(string contents) : this(Shader.Find("Standard")) { }

        internal override Object CloneAsset() {
            var m = (Material)base.CloneAsset();
            m.props = props.Copy();
            m.keywords = new HashSet<string>(keywords);
            return m;
        }

        public Shader shader { get { return shaderRef; } set { shaderRef = value; } }
        public int renderQueue { get { return queue >= 0 ? queue : (shaderRef != null ? shaderRef.renderQueue : 2000); } set { queue = value; } }
        public bool enableInstancing { get; set; }
        public bool doubleSidedGI { get; set; }
        public MaterialGlobalIlluminationFlags globalIlluminationFlags { get; set; } = MaterialGlobalIlluminationFlags.EmissiveIsBlack;

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        /// <summary>
        /// The Standard shader's property names count as present whatever the shader is, even a
        /// null one, while Unity answers from the shader actually assigned.
        /// </summary>
        public bool HasProperty(string name) { return props.Has(name) || standardProperties.Contains(name); }
        public bool HasProperty(int nameID) { return HasProperty(Shader.IDToName(nameID)); }

        public void SetColor(string name, Color value) { props.colors[name] = value; }
        public void SetColor(int nameID, Color value) { SetColor(Shader.IDToName(nameID), value); }
        public Color GetColor(string name) { return props.GetColor(name); }
        public Color GetColor(int nameID) { return GetColor(Shader.IDToName(nameID)); }
        public void SetFloat(string name, float value) { props.floats[name] = value; }
        public void SetFloat(int nameID, float value) { SetFloat(Shader.IDToName(nameID), value); }
        public float GetFloat(string name) { return props.GetFloat(name); }
        public float GetFloat(int nameID) { return GetFloat(Shader.IDToName(nameID)); }
        public void SetInt(string name, int value) { props.floats[name] = value; }
        public void SetInt(int nameID, int value) { SetInt(Shader.IDToName(nameID), value); }
        public int GetInt(string name) { return (int)props.GetFloat(name); }
        public int GetInt(int nameID) { return GetInt(Shader.IDToName(nameID)); }
        public void SetTexture(string name, Texture value) { props.textures[name] = value; }
        public void SetTexture(int nameID, Texture value) { SetTexture(Shader.IDToName(nameID), value); }
        public Texture GetTexture(string name) { return props.GetTexture(name); }
        public Texture GetTexture(int nameID) { return GetTexture(Shader.IDToName(nameID)); }
        public void SetTextureOffset(string name, Vector2 value) { Vector4 st = props.GetST(name); props.textureST[name] = new Vector4(st.x, st.y, value.x, value.y); }
        public void SetTextureScale(string name, Vector2 value) { Vector4 st = props.GetST(name); props.textureST[name] = new Vector4(value.x, value.y, st.z, st.w); }
        public Vector2 GetTextureOffset(string name) { Vector4 st = props.GetST(name); return new Vector2(st.z, st.w); }

        public void EnableKeyword(string keyword) { keywords.Add(keyword); }

        public void CopyPropertiesFromMaterial(Material mat) {
            if (mat == null) throw new ArgumentNullException("mat");
            props = mat.props.Copy();
            keywords = new HashSet<string>(mat.keywords);
        }
        /// <summary>Interpolates colours and floats between two materials; textures stay.</summary>
        public void Lerp(Material start, Material end, float t) {
            // Only names set on both start and end change here, and other names keep their values.
            // In Unity every shader property has a value, so all colours and floats are
            // interpolated.
            foreach (string k in start.props.colors.Keys.Intersect(end.props.colors.Keys).ToArray()) props.colors[k] = Color.Lerp(start.props.colors[k], end.props.colors[k], t);
            foreach (string k in start.props.floats.Keys.Intersect(end.props.floats.Keys).ToArray()) props.floats[k] = Mathf.Lerp(start.props.floats[k], end.props.floats[k], t);
            foreach (string k in start.props.vectors.Keys.Intersect(end.props.vectors.Keys).ToArray()) props.vectors[k] = Vector4.Lerp(start.props.vectors[k], end.props.vectors[k], t);
        }
    }

    public sealed class MaterialPropertyBlock {
        internal PropertySet props = new PropertySet();
        public bool isEmpty { get { return props.IsEmpty; } }
        public void Clear() { props.Clear(); }
        public void SetColor(string name, Color value) { props.colors[name] = value; }
        public void SetColor(int nameID, Color value) { SetColor(Shader.IDToName(nameID), value); }
        public Color GetColor(string name) { return props.GetColor(name); }
        public Color GetColor(int nameID) { return GetColor(Shader.IDToName(nameID)); }
        public void SetFloat(string name, float value) { props.floats[name] = value; }
        public void SetFloat(int nameID, float value) { SetFloat(Shader.IDToName(nameID), value); }
        public float GetFloat(string name) { return props.GetFloat(name); }
        public float GetFloat(int nameID) { return GetFloat(Shader.IDToName(nameID)); }
        public void SetInt(string name, int value) { props.floats[name] = value; }
        public int GetInt(string name) { return (int)props.GetFloat(name); }
        public void SetTexture(string name, Texture value) { props.textures[name] = value; }
        public void SetTexture(int nameID, Texture value) { SetTexture(Shader.IDToName(nameID), value); }
        public Texture GetTexture(string name) { return props.GetTexture(name); }
        public bool HasProperty(string name) { return props.Has(name); }
    }
}
