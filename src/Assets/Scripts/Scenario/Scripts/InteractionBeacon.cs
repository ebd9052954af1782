using System.Collections.Generic;
using UnityEngine;

// A pulsing highlight on the renderer of this object: while Active, a copy of the Highlight material is drawn over the
// object's own materials and its colour's alpha pulses. Destroying the beacon removes the highlight.
public class InteractionBeacon : MonoBehaviour
{
    public Material Highlight;
    public bool Active = false;

    Material Instance;
    Renderer R;
    Color Base = Color.white;
    bool ColourSet = false;

    public void SetColor(Color C)
    {
        Base = C;
        ColourSet = true;
    }

    void Update()
    {
        if (R == null)
            R = GetComponent<Renderer>();
        if (R == null || Highlight == null)
            return;
        if (Active && Instance == null)
        {
            Instance = new Material(Highlight);
            if (!ColourSet)
                Base = Highlight.color;
            List<Material> M = new List<Material>(R.sharedMaterials);
            M.Add(Instance);
            R.sharedMaterials = M.ToArray();
        }
        else if (!Active && Instance != null)
            Remove();
        if (Instance != null)
            Instance.color = new Color(Base.r, Base.g, Base.b, Base.a * (0.5f + 0.5f * Mathf.Sin(Time.time * 4f)));
    }

    void Remove()
    {
        List<Material> M = new List<Material>(R.sharedMaterials);
        M.Remove(Instance);
        R.sharedMaterials = M.ToArray();
        Instance = null;
    }

    void OnDestroy()
    {
        if (R != null && Instance != null)
            Remove();
    }
}
