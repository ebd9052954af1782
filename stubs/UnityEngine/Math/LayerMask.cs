// Stand-in for the Unity engine: LayerMask (plain value type / math).
using System;

namespace UnityEngine
{
    /// <summary>Bit mask of layers (bit n = layer n), with the project's layer-name table.</summary>
    [Serializable]
    public struct LayerMask
    {
        int m_Mask;

        /// <summary>Layer names by index (32 layers). Only Unity's built-in layers are named.</summary>
        static readonly string[] s_LayerNames = CreateDefaultNames();

        static string[] CreateDefaultNames()
        {
            string[] names = new string[32];
            for (int i = 0; i < names.Length; i++) names[i] = "";
            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            names[5] = "UI";
            return names;
        }

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
        public static implicit operator LayerMask(int intVal) { LayerMask m; m.m_Mask = intVal; return m; }

        /// <summary>Name of the layer, or "" when that layer has no name.</summary>
        public static string LayerToName(int layer)
        {
            if (layer < 0 || layer >= s_LayerNames.Length) return "";
            return s_LayerNames[layer];
        }

        /// <summary>Index of the named layer, or -1 when no layer has that name.</summary>
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            for (int i = 0; i < s_LayerNames.Length; i++)
                if (s_LayerNames[i] == layerName) return i;
            return -1;
        }

        /// <summary>Mask with the bits of all the named layers set (unknown names are ignored).</summary>
        public static int GetMask(params string[] layerNames)
        {
            if (layerNames == null) throw new ArgumentNullException("layerNames");
            int mask = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer != -1) mask |= 1 << layer;
            }
            return mask;
        }

        /// <summary>Stand-in only (not Unity API): names a user layer, as a project's tag manager would.</summary>
        public static void SetLayerName(int layer, string name)
        {
            if (layer < 0 || layer >= s_LayerNames.Length) throw new ArgumentOutOfRangeException("layer");
            s_LayerNames[layer] = name ?? "";
        }
    }
}
