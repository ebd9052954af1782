/*
 * Holds per-display-mode settings and the lookup tables that turn integer IDs into icons and
 * colours. DisplayModeInfo is a serialisable settings record compared by Name. IconLookupTable
 * stores a texture per ID and lazily builds and caches a sprite for each ID asked for.
 * ColourLookupTable stores a colour per ID and a name per colour, and supplies a fixed default
 * palette.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class DisplayModeInfo : IComparable<DisplayModeInfo> {
    public string Name = "", Title = "", SubModeOf = "";
    public KeyCode Hotkey = KeyCode.Alpha0;
    public bool ReplaceOthers = true;
    public Texture2D Logo;
    public Material VariableMaterial;
    public Material VariableMaterialUV2;
    public Material DifferentialMaterial;
    public Texture2D ScaleImage;
    public Texture2D DifferentialScaleImage;
    public TextureSlide Slide;
    public float SlideScale = 0.01f;
    public string Expression;
    public ViewStyle Style = ViewStyle.plain;
    public Vector2 DefaultRange = new Vector2(0, 100);
    public RangeType RangeStyle = RangeType.zeroup;
    public bool InvertNegative = true;    
    public OverlayMode Overlay;
    public string[] SubModes;
    public ColourLookupTable ColourLookup;
    public IconLookupTable IconLookup;
    public bool AdditionalData;
    public SpecialMode Special;
    public bool LowPriority;

    public float MinRange;

    public enum ViewStyle {
        glow,
        alphasaturation,
        plain
    }

    public enum TextureSlide {
        none,
        xaxis,
        yaxis
    }

    public enum RangeType { //criteria for assessing the received value
        floating,
        zeroup, 
        zerodown,
        zerocenter,
        fixedrange,
        lockedrange,
        text
    }

    public enum OverlayMode {
        none,
        scale
    }

    public enum SpecialMode {
        none,
        discretefocus
    }

    /// <summary>
    /// Uses string.CompareTo, which is culture-sensitive; a null other throws.
    /// </summary>
    public int CompareTo(DisplayModeInfo other) {
        return Name.CompareTo(other.Name);
    }
}

public class IconLookupTable {
    private Dictionary<int, Texture> m_Table = new Dictionary<int, Texture>();
    private Dictionary<int, Sprite> m_SpriteTable = new Dictionary<int, Sprite>();

    public int Count() {
        return m_Table.Count;
    }

    public Texture GetTexture(int i) {
        if (!m_Table.ContainsKey(i)) { //blank if no data
            // The fallback texture is loaded on every miss and never stored, so Count ignores it.
            return Resources.Load<Texture2D>("Textures/Blank");
        }
        return m_Table[i];
    }

    public Sprite GetSprite(int i) {
        if (m_SpriteTable.ContainsKey(i)) {
            return m_SpriteTable[i];
        } else {
            // Missing IDs also get a cached sprite built from the fallback, so a later Set for
            // that ID does not change the sprite returned.
            Texture2D tex = (Texture2D)GetTexture(i);
            m_SpriteTable.Add(i, Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f)));
            return m_SpriteTable[i];
        }
    }

    /// <summary>
    /// Name is ignored, and the empty catch makes a repeated ID a no-op, so the first texture set
    /// for an ID stays.
    /// </summary>
    public void Set(int i, string Name, Texture C) {
        try {
            m_Table.Add(i, C);
        } catch {
        }
    }
}

public class ColourLookupTable {
    private Dictionary<int, Color> m_Table = new Dictionary<int, Color>();
    /// <summary>
    /// Keyed by colour, so two IDs with the same colour both get it in m_Table but only the first
    /// name is kept. The failed add is swallowed in Set.
    /// </summary>
    public Dictionary<Color, string> m_Names = new Dictionary<Color, string>();

    public static Color32 GetDefaultColor(int i) {
        switch (i) {
            case 0: return new Color32(243, 195, 0, 255);
            case 1: return new Color32(135, 86, 146, 255);
            case 2: return new Color32(243, 132, 0, 255);
            case 3: return new Color32(161, 202, 241, 255);
            case 4: return new Color32(190, 0, 50, 255);
            case 5: return new Color32(194, 132, 130, 255);
            case 6: return new Color32(132, 132, 132, 255);
            case 7: return new Color32(0, 136, 86, 255);
            case 8: return new Color32(230, 143, 172, 255);
            case 9: return new Color32(0, 103, 165, 255);
            case 10: return new Color32(249, 147, 121, 255);
            case 11: return new Color32(96, 78, 151, 255);
            case 12: return new Color32(246, 166, 0, 255);
            case 13: return new Color32(179, 68, 108, 255);
            case 14: return new Color32(220, 211, 0, 255);
            case 15: return new Color32(136, 45, 23, 255);
            case 16: return new Color32(141, 182, 0, 255);
            case 17: return new Color32(101, 69, 34, 255);
            case 18: return new Color32(226, 88, 34, 255);
            case 19: return new Color32(43, 61, 38, 255);
            case 20: return new Color32(242, 242, 242, 255);
            case 21: return new Color32(34, 34, 34, 255);
        }
        // Indices past 21 step back by 21: 22 gives case 1, and 43 gives 22 and then case 1.
        return GetDefaultColor(i - 21);
    }

    public Color Get(int i) {
        // Unlike the icon table there is no fallback, so an unset ID throws KeyNotFoundException.
        return m_Table[i];
    }

    public void Set(int i, string Name, Color C) {
        try {
            m_Table.Add(i, C);
            m_Names.Add(C, Name);
        } catch {
        }
    }

    /// <summary>
    /// The name lookup finds every entry as long as m_Names is filled only through Set, since each
    /// stored colour was either added there or already present.
    /// </summary>
    public void DebugList() {
        foreach (KeyValuePair<int, Color> KVP in m_Table) {
            Debug.Log("ID: " + KVP.Key + " = " + KVP.Value + " = " + m_Names[KVP.Value]);
        }
    }
}
