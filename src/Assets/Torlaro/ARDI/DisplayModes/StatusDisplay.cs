/*
 * Shows a row of icons above Parent, one per property. Each icon's texture follows that property's
 * numeric value and pulses when the value changes. Start collects the indicators, lays out copies
 * of SampleImage over Parent's bounds, finds icon tables and binds properties. PropertyUpdated
 * swaps textures and starts pulses, which Update animates. Code and Parent must be set before
 * Start.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
public class StatusIcons : MonoBehaviour, ISharedPropertyUser
{
    public List<string> Properties = new List<string>();
    public GameObject SampleImage;
    
    public float WorldMax = 0.35f;
    List<Indicator> Indicators = new List<Indicator>();
    float BaseSize = 0.2f;
    /// <summary>
    /// LastValue starts as NaN, so the first real value always counts as a change. A negative
    /// PulseTimer means no pulse is running.
    /// </summary>
    class Indicator
    {
        public string Property = "";
        public string Mode = "";
        public float LastValue = float.NaN;
        public LatePropertyBinding Bind = null;
        public GameObject Img = null;
        public IconLookupTable Tbl = null;
        public MeshRenderer R = null;
        public Vector3 Pos = Vector3.zero;
        public float PulseTimer = -1.0f;
        public Indicator(string s)
        {
            Property = s;
        }
    }
    public string Code = "";

    public GameObject Parent = null;
    // Use this for initialization
    void Start()
    {
        DisplayModeBase MB = DataCore.GetCore().GetComponent<DisplayModeBase>();
        if (Code == "")
        {
            //No string passed, check which properties exist for this asset..


            foreach (SharedVariable S in Parent.GetComponentsInChildren<SharedVariable>())
            {
                // Without Code, each SharedVariable gets one indicator per same-named display mode
                // that has a non-empty icon table.
                foreach (DisplayModeInfo DMI in MB.DisplayModes)
                {
                    if (DMI.Name == S.Name && DMI.IconLookup!=null&&DMI.IconLookup.Count()>0)
                    {
                        Indicators.Add(new Indicator(S.Name));
                    }
                }
            }
        }
        else
        {
            // Code lists property names separated by '|'. Empty entries, as in "a||b" or a
            // trailing '|', are skipped.
            foreach (string s in Code.Split('|'))
            {
                if (s == "")
                {
                    continue;
                }
                Indicators.Add(new Indicator(s));
                
            }
        }
        if (Indicators.Count == 0)
        {
            return;
        }
        Bounds b = scriptperspective.GetAssetBounds(Parent);
        // X becomes the longer and Z the shorter of the bounds' x and z extents. A 2 by 1
        // footprint gives X = 2 and Z = 1.
        float X = b.size.x;
        float Z = b.size.x;
        if (b.size.z > X)
        {
            X = b.size.z;
        }
        if(b.size.z<Z)
        {
            Z=b.size.z;
        }
        // Each icon gets an equal share of the longer side, capped at WorldMax and then divided by
        // 2.5. For example, X = 2 with 4 indicators gives 0.5, which is capped to 0.35 and becomes
        // 0.14, kept as BaseSize.
        float Width = X / Indicators.Count;

        if(Width>X)
        {
            float Offset = (X - (Z*Indicators.Count))/2.0f;
            Width = Z;
        }

        if (Width > WorldMax)
        {
            float Offset = (X - WorldMax * Indicators.Count) / 2.0f;
            Width = WorldMax;
        }
        Width = Width / 2.5f;
        BaseSize = Width;
        Debug.LogWarning("Final Icon Size: "+Width+" thanks to "+WorldMax+" dimensions from ");

        // Icons sit five widths apart, centred on the bounds. With width 0.14 and 4 icons, Inc is
        // 0.7 and the x offsets are -1.05, -0.35, 0.35 and 1.05.
        float Inc = Width * 5f;
        float StartPos = -(Inc * (Indicators.Count - 1)) / 2.0f;
        float Height = b.size.y + Width / 2.0f;
        float Z1 = 0.0f;
        for(int i = 0; i < Indicators.Count; i++)
        {
            GameObject Img = null;
            if(i==0)
            {
                Img = SampleImage;
            }
            else
            {
                Img = Instantiate(SampleImage);
            }
            Img.transform.rotation = Quaternion.Euler(90, 0,0);
            Img.transform.position = b.center + new Vector3(StartPos, Height, Z1);
            Img.transform.localScale=new Vector3(Width/2.0f, Width/2.0f, Width/2.0f);
            Img.SetActive(true);
            // Parenting keeps the world position, so Pos holds the local rest position that pulses
            // return to.
            Img.transform.SetParent(gameObject.transform,true);
            Img.name = Indicators[i].Property+" Status";
            Indicators[i].Img = Img;
            Indicators[i].Pos = Img.transform.localPosition;
            Indicators[i].R = Img.GetComponent<MeshRenderer>();
            // If several modes share the name, the last match's table wins.
            foreach (DisplayModeInfo DMI in MB.DisplayModes)
            {
                if (DMI.Name == Indicators[i].Property)
                {
                    Indicators[i].Tbl = DMI.IconLookup;
                }
            }
            StartPos += Inc;
        }
        foreach (Indicator II in Indicators)
        {
            II.Bind=InteractionSystem.DependLate(gameObject,this,Parent.name+"."+II.Property);
        }
    }

    // Update is called once per frame
    bool Animating = false;
    void Update()
    {
        if (Animating)
        {
            MaterialPropertyBlock MF = new MaterialPropertyBlock();
            bool Active = false;
            foreach (Indicator II in Indicators)
            {
                // PulseTimer counts down from 1 by frame time. Doubling it and folding values
                // above 1 makes Perc rise from 0 to 1 and fall back, eased by SmoothStep. This
                // lifts the icon and grows it from half to full BaseSize.
                if (II.PulseTimer >= 0.0f)
                {
                    
                    II.PulseTimer -= Time.deltaTime;
                    if (II.PulseTimer <= 0.0f)
                    {
                        II.PulseTimer = -1.0f;
                        II.Img.transform.localPosition = II.Pos;
                        II.Img.transform.localScale = new Vector3(BaseSize/2.0f, BaseSize / 2.0f, BaseSize / 2.0f);
                    }
                    else
                    {
                        float Perc = II.PulseTimer * 2.0f;
                        if (Perc > 1.0f)
                        {
                            Perc = 1.0f - (Perc - 1.0f);
                        }
                        Vector3 StartPos = II.Pos + new Vector3(0, 0.5f, -(BaseSize/2.0f));
                        Vector3 EndScale = new Vector3(BaseSize, BaseSize, BaseSize);
                        Perc = Mathf.SmoothStep(0.0f, 1.0f, Perc);
                        II.Img.transform.localPosition=Vector3.Lerp(II.Pos, StartPos, Perc);
                        II.Img.transform.localScale= Vector3.Lerp(EndScale/2.0f, EndScale, Perc);
                        Active = true;
                        continue;
                    }
                }
            }
            if (!Active)
            {
                Animating = false;
            }
        }
    }

    public void PropertyUpdated()
    {
        foreach(Indicator II in Indicators)
        {
            if (II.Tbl != null)
            {
                if (II.Bind.Prop == null)
                {
                    continue;
                }
                float F = II.Bind.Prop.AsFloat;
                // A changed, non-NaN value is truncated to a texture index, so 2.7 selects 2. The
                // texture is set through a MaterialPropertyBlock, so the shared material stays
                // unchanged.
                if ((F != II.LastValue) && !float.IsNaN(F))
                {
                    int idx = (int)F;
                    Texture2D T = (Texture2D)II.Tbl.GetTexture(idx);
                    MaterialPropertyBlock MF = new MaterialPropertyBlock();
                    II.R.GetPropertyBlock(MF);
                    MF.SetTexture("_MainTex", T);
                    II.R.SetPropertyBlock(MF);
                    II.LastValue = F;
                    Animating = true;
                    II.PulseTimer = 1.0f;
                }
            }
        }
    }
}
