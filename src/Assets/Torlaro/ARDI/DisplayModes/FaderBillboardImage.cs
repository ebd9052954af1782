/*
 * Shows a billboard beside a followed transform, made of a background quad and an icon quad. The
 * icon texture is picked from a shared value through a display mode's icon table. Both quads fade
 * by how squarely the billboard's forward opposes the camera's forward. On the first frame with a
 * non-empty PropertyName, Update binds the shared variable, finds the table by the name after the
 * dot and loads a texture through PropertyUpdated. A static dictionary shared by every instance
 * caches one material per texture.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
public class FaderBillboardImage : MonoBehaviour, ISharedPropertyUser
{

    /// <summary>
    /// Setting false hides both renderers at once, but setting true shows nothing here; Update
    /// re-enables them on the next frame where Perc is above zero.
    /// </summary>
    public bool Activated
    {
        get
        {
            return m_Activated;
        }
        set
        {
            m_Activated = value;
            if (!m_Activated)
            {
                BG.enabled = false;
                Img.enabled = false;
            }
        }
    }
    bool m_Activated = true;
    public MeshRenderer BG;
    public MeshRenderer Img;
    public string PropertyName = "";
    public string Title = "";
    public Vector3 Offset = new Vector3(1, 0, 0);
    public Vector3 FacingDirection = new Vector3(1, 0, 0);
    public Vector3 MaintainUpVector = new Vector3(0, 1, 0);
    public Transform Follow;
    public float Size = 1.0f;
    public Color Colour = Color.white;
    public Color BGColour = Color.black;
    float LastPerc = 0.0f;
    float Perc = 0.0f;
    public bool Fade = true;
    public static Dictionary<Texture2D, Material> TexMaterials = new Dictionary<Texture2D, Material>();
    string PN = "";
    [HideInInspector]
    public IconLookupTable Tbl;
    void Start()
    {
        // Swap X for Z and vice versa for something with Z axes.
        float temp = 0;
        temp = FacingDirection.z;
        FacingDirection.z = FacingDirection.x;
        FacingDirection.x = temp;
        temp = Offset.z;
        Offset.z = Offset.x;
        Offset.x = temp;

        // With Fade on, Perc is still 0, so both quads start fully transparent. With Fade off,
        // alpha is half the colour's alpha.
        MaterialPropertyBlock MF = new MaterialPropertyBlock();

        if (!Fade)
        {
            Perc = 1.0f;
        }

        BG.GetPropertyBlock(MF);
        MF.SetColor("_Color", new Color(BGColour.r, BGColour.g, BGColour.b, Perc * 0.5f * BGColour.a));
        BG.SetPropertyBlock(MF);

        Img.GetPropertyBlock(MF);
        MF.SetColor("_Color", new Color(Colour.r, Colour.g, Colour.b, Perc * 0.5f * Colour.a));
        Img.SetPropertyBlock(MF);

        // When fading, this is skipped because Perc is 0, and Update enables the renderers
        // instead.
        if ((Perc > 0.0f) && Activated)
        {
            BG.enabled = true;
            Img.enabled = true;
        }

        // A fully transparent background colour deactivates the background's whole GameObject
        // rather than just hiding its renderer.
        if (BGColour.a == 0)
        {
            BG.gameObject.SetActive(false);
        }
    }

    SharedVariable V = null;
    int lastluv = int.MinValue;
    float Amount = 0.0f;
    void Update()
    {
        if (Fade)
        {
            Perc = 1.0f;
        }
        if (V == null)
        {
            if (PropertyName != "")
            {

                // V stays null while PropertyName is empty, so this binding block is retried every
                // frame until a name is set.
                V = (SharedVariable)InteractionSystem.Depend(gameObject, this, PropertyName);
                PN = PropertyName;
                // For "Pump.Level", PN becomes "Level", which is matched against display mode
                // names; if several match, the last one wins.
                int indx = PN.IndexOf('.');
                if (indx != -1)
                {
                    PN = PN.Substring(indx + 1);
                }
                DisplayModeBase MB = DataCore.GetCore().GetComponent<DisplayModeBase>();
                foreach(DisplayModeInfo DMB in MB.DisplayModes)
                {
                    if(DMB.Name==PN)
                    {
                        Tbl = DMB.IconLookup;
                    }
                }
                PropertyUpdated();
            }
        }

        if (Follow != null)
        {
            // TransformVector applies Follow's rotation and scale, and the next line divides each
            // world component by lossyScale. For scale (2,2,2) with no rotation, FacingDirection
            // (1,0,0) becomes (2,0,0) and then (1,0,0). Adding Offset minus FacingDirection then
            // leaves the billboard at Follow's position plus Offset.
            Vector3 Vx = Follow.transform.TransformVector(FacingDirection);
            transform.position = Follow.transform.position + Vector3.Scale(Follow.transform.TransformVector(FacingDirection), new Vector3(1.0f / Follow.transform.lossyScale.x, 1.0f / Follow.transform.lossyScale.y, 1.0f / Follow.transform.lossyScale.z));
            transform.position += (Offset - FacingDirection);
            Vector3 Rt;
            Vector3 FinalUp;
            // FinalUp is MaintainUpVector made perpendicular to Vx, so LookRotation receives an
            // orthogonal pair. If Vx is parallel to MaintainUpVector, both cross products are
            // zero.
            Rt = Vector3.Cross((Vx), (MaintainUpVector));
            FinalUp = Vector3.Cross(Rt, Vx);
            transform.rotation = Quaternion.LookRotation(Vx, FinalUp);
        }

        if (Fade)
        {

            // F is 0 when the two forwards are exactly opposite. Perc is 1 up to F=10, 0.5 at F=20
            // and 0 at F=30, falling below zero beyond that.
            float F = 180.0f - Mathf.Acos(Vector3.Dot(Camera.main.transform.forward, transform.forward)) * Mathf.Rad2Deg;
            Perc = 1.0f;
            if (F > 10.0f)
            {
                Perc = 1.0f - ((F - 10.0f) / 20.0f);
            }
            // Colours are only rewritten when Perc is positive and has changed. At or below zero,
            // the old colours remain, but the renderers are hidden below.
            if (Perc > 0.0f && Perc != LastPerc)
            {
                LastPerc = Perc;
                if (true)
                {

                    Color BGC = BGColour;
                    BGC.a = (Perc * 0.5f) * BGColour.a;
                    Color IMGC;
                    IMGC.r = Colour.r;
                    IMGC.g = Colour.g;
                    IMGC.b = Colour.b;
                    // Both quads reach at most half their colour's alpha.
                    IMGC.a = (Perc * 0.5f) * Colour.a;

                    MaterialPropertyBlock MF = new MaterialPropertyBlock();

                    BG.GetPropertyBlock(MF);
                    MF.SetColor("_Color", BGC);
                    BG.SetPropertyBlock(MF);

                    Img.GetPropertyBlock(MF);
                    MF.SetColor("_Color", IMGC);

                    Img.SetPropertyBlock(MF);
                }
            }

        }
        // While deactivated, visibility is left as the Activated setter or OnDisable left it.
        if (m_Activated)
        {

            if (Perc <= 0.0f)
            {
                if (BG.enabled)
                {
                    BG.enabled = false;
                    Img.enabled = false;

                }
            }
            else
            {
                if (!BG.enabled)
                {
                    BG.enabled = true;
                    Img.enabled = true;
                }
            }
        }
    }

    public void OnEnable()
    {
        if (m_Activated)
        {
            BG.enabled = true;
            Img.enabled = true;
            PropertyUpdated();
        }
    }

    public void OnDisable()
    {
        BG.enabled = false;
        Img.enabled = false;
    }

    public void PropertyUpdated()
    {
        if (Tbl == null)
        {
            return;
        }
        // The value is truncated toward zero, so 2.7 gives 2 and -1.5 gives -1, and NaN leaves the
        // texture unchanged. Because lastluv starts at int.MinValue, the first ordinary value
        // always loads a texture.
        float f = V.AsFloat;
        if (!float.IsNaN(f))
        {
            int luv = (int)f;

            if (luv != lastluv)
            {
                lastluv = luv;
                Texture2D Tex0 = (Texture2D)Tbl.GetTexture(luv);
                // A cached material is reused by every billboard showing that texture, and the
                // early return keeps the cache count unchanged.
                if (TexMaterials.ContainsKey(Tex0))
                {
                    Img.sharedMaterial = TexMaterials[Tex0];
                    return;
                }
                // The new material copies the icon's current shared material. Its render queue
                // rises with the cache size, so the first texture gets 4000 and the second 4001.
                Material M = new Material(Img.sharedMaterial);
                M.SetTexture("_MainTex", Tex0);

                M.renderQueue =4000 + TexMaterials.Count;

                TexMaterials[Tex0] = M;
                Img.sharedMaterial = TexMaterials[Tex0];
                
            }
        }
    }
}
