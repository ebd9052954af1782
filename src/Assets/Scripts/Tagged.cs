using System.Collections.Generic;
using UnityEngine;

// The ARDI tags (types/groups) of an asset, added by the builders; filters, search and the editor match assets by them.
// Immune assets stay visible whatever the filters fade.
public class Tagged : MonoBehaviour
{
    public List<string> Tags = new List<string>();
    public bool Immune = false;

    public void Add(string Tag)
    {
        if (!IsTagged(Tag))
            Tags.Add(Tag);
    }

    public bool IsTagged(string Tag)
    {
        return Tags.Contains(Tag);
    }

    // Same set of tags as the other asset.
    public bool IsIdentical(Tagged Other)
    {
        if (Other == null || Other.Tags.Count != Tags.Count)
            return false;
        return GetComparedStrength(Other) == Tags.Count;
    }

    // How many tags the two assets share.
    public int GetComparedStrength(Tagged Other)
    {
        if (Other == null)
            return 0;
        int Strength = 0;
        foreach (string T in Tags)
            if (Other.Tags.Contains(T))
                Strength++;
        return Strength;
    }
}
