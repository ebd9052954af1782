/*
 * Shows spinning ring objects around this object, one for each registered digital property
 * condition that currently holds. AddDigital records Ring entries from the PropertyDisplay digital
 * definitions and ties each to its property; PropertyUpdated, Start and OnEnable rebuild the ring
 * objects through UpdateRings, while OnDisable, Clear and the hide check in Update destroy them.
 * Update keeps the rings sized and stacked on the object's bounds when it moves or rescales,
 * applies textures that were missing at build time from WaitQueue, hides the rings while the
 * parent renderer is disabled or faded, and spins them.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Passed to SharedProperty.Depend as the user for every ring's property, and PropertyUpdated from
/// that interface rebuilds the rings.
/// </summary>
public class RingThing : MonoBehaviour, ISharedPropertyUser
{
    /// <summary>
    /// Template cloned for each shown ring; clones are activated after Instantiate, so the template
    /// itself can stay inactive.
    /// </summary>
    public GameObject RingBase;
    /// <summary>
    /// Current spin angle in degrees, kept in the range 0 to 360 by Update.
    /// </summary>
    private float Rot;
    /// <summary>
    /// Number of rings whose condition matched at the last UpdateRings; Update uses it for spacing
    /// and to decide whether to check hiding and spin.
    /// </summary>
    private int arings = 0;
    /// <summary>
    /// Renderer watched for hiding; Start takes this object's own renderer or the first child
    /// renderer not named Text or Ring.
    /// </summary>
    private Renderer ParentRen;
    /// <summary>
    /// Set while the rings are withdrawn because the parent renderer is off or faded; UpdateRings
    /// does nothing while it is set.
    /// </summary>
    private bool Hidden;

    /// <summary>
    /// One condition to watch: a property, the value it must equal for the ring to show, and the
    /// ring object currently spawned for it.
    /// </summary>
    private class Ring
    {
        public SharedProperty Prop;
        public Color Colour;
        public GameObject RingOb;
        /// <summary>
        /// Compared as a string with Prop.Value; AddDigital only ever sets "0" or "1".
        /// </summary>
        public string Condition = "0";
        public string Text = "";
        public PropertyDisplay.Digital Dig;

        /// <summary>
        /// Registers the owner as dependent on the property and picks the untextured tint, D.Zero
        /// for condition "0" and D.One for anything else.
        /// </summary>
        public Ring(GameObject G, ISharedPropertyUser U, SharedProperty V, PropertyDisplay.Digital D, string Val, string Txt)
        {
            V.Depend(G, U);
            Prop = V;
            if (Val == "0") Colour = D.Zero;
            else Colour = D.One;
            Dig = D;
            Condition = Val;
            Text = Txt;
        }
    }

    /// <summary>
    /// A ring object built before its digital texture existed; Update polls Dig until the texture
    /// for Value appears.
    /// </summary>
    private class WaitingForTexture
    {
        public PropertyDisplay.Digital Dig;
        public int Value;
        public GameObject Ob;
    }

    private List<Ring> Rings = new List<Ring>();
    /// <summary>
    /// Null when nothing is pending; created on demand in UpdateRings and set back to null by
    /// Update once emptied.
    /// </summary>
    private List<WaitingForTexture> WaitQueue;

    public void Init()
    {
    }

    /// <summary>
    /// Destroys every existing ring object, then instantiates a fresh one for each Ring whose
    /// condition equals its property's current value, stacked vertically about the object's bounds
    /// centre. Any exception is logged and abandons the rest of the rebuild.
    /// </summary>
    void UpdateRings()
    {
        if (Hidden) return;

        if (!enabled) return;

        try
        {
            // Pending entries point at ring objects that are about to be destroyed, so they are
            // dropped.
            if (WaitQueue != null)
            {
                WaitQueue.Clear();
                WaitQueue = null;
            }

            arings = 0;

            //clear up
            foreach (Ring R in Rings)
            {
                if (R.RingOb != null)
                {
                    R.RingOb.SetActive(false);
                    Destroy(R.RingOb);
                    R.RingOb = null;
                }

                // Matches are counted in the same pass so the spacing below knows how many rings
                // will be placed.
                if (R.Condition == R.Prop.Value) arings++;
            }

            var BasicBounds = OptimisedEnvBuild.GetRendererBoundsFor(gameObject);

            //populate any rings that do need show
            float Edge = (BasicBounds.extents.y / (arings + 1));
            float step;
            step = (Edge / arings) * Edge;

            // Diameter is 1.2 times the larger horizontal extent, e.g. extents x 1 and z 0.5 give
            // 1.2, then multiplied by the larger of the x and z lossyScale.
            float Diameter = Mathf.Max(BasicBounds.extents.x, BasicBounds.extents.z) * 1.2f;
            float Size = Mathf.Max(gameObject.transform.lossyScale.x,gameObject.transform.lossyScale.z);
            Vector3 RingScale = new Vector3(Diameter, Diameter, Diameter) * Size;
            // This replaces the earlier step value: spacing becomes half the scaled diameter.
            step = (Diameter * Size) * 0.5f;
           
            // Centres the stack: with 3 rings and step 0.6, offset is 0.6, off runs 0.6, 0, -0.6,
            // so the rings sit 0.6 below, at, and 0.6 above the centre.
            float offset = (step * ((arings - 1) / 2f));

            int cter = 0;
            foreach (Ring R in Rings)
            {
                if (R.Condition == R.Prop.Value)
                {
                    var RO = GameObject.Instantiate(RingBase);
                    RO.name = R.Prop.Name;
                    RO.SetActive(true);
                    RO.transform.localScale = RingScale;
                    
                    // Placing it under this object first makes localPosition relative to this
                    // object; SetParent with true then moves it under the parent while keeping its
                    // world position.
                    RO.transform.SetParent(gameObject.transform);
                    RO.transform.localPosition = new Vector3(BasicBounds.center.x, BasicBounds.center.y, BasicBounds.center.z);                    
                    RO.transform.SetParent(gameObject.transform.parent,true);

                    float off = offset - (cter * step);
                    RO.transform.position = new Vector3(RO.transform.position.x, RO.transform.position.y - off, RO.transform.position.z);

                    RO.transform.rotation = Quaternion.identity;

                 
                    RO.layer = 14;
                    
                    //set mat
                    var MRS = RO.GetComponentsInChildren<MeshRenderer>();

                    Texture2D Texture = null;
                    // Condition "0" uses TextureZero and any other value uses TextureOne.
                    if (R.Condition == "0") Texture = R.Dig.TextureZero;
                    else Texture = R.Dig.TextureOne;

                    // With no texture yet the ring gets the condition colour as tint and is queued
                    // so Update can apply the texture later.
                    if (Texture == null)
                    {
                        for (int i = 0; i < MRS.Length; i++)
                        {
                            if (MRS[i].material.HasProperty("_TintColor"))
                                MRS[i].material.SetColor("_TintColor", R.Colour);
                        }
                       
                        if (WaitQueue == null) WaitQueue = new List<WaitingForTexture>();
                        WaitingForTexture WFT = new WaitingForTexture();
                        WFT.Dig = R.Dig;
                        WFT.Ob = RO;
                        // int.Parse throws on a non-numeric condition, which the outer catch logs.
                        WFT.Value = int.Parse(R.Condition);
                        WaitQueue.Add(WFT);
                    }
                    else
                    {
                        for (int i = 0; i < MRS.Length; i++)
                        {
                            if (MRS[i].material.HasProperty("_TintColor"))
                                MRS[i].material.SetColor("_TintColor", new Color(0.5f, 0.5f, 0.5f, 0.25f));
                            if (MRS[i].material.HasProperty("_MainTex"))
                                MRS[i].material.SetTexture("_MainTex", Texture);
                        }
                    }

                    //store in bank
                    R.RingOb = RO;
                    // cter counts only placed rings, so the stack has no gaps for unmatched
                    // conditions.
                    cter++;
                }
            }
        }
        catch (System.Exception E)
        {
            Debug.LogError(E.Message);
        }
    }

    /// <summary>
    /// Destroys the spawned ring objects but keeps the Ring list, so UpdateRings can recreate them.
    /// </summary>
    public void CloseRings()
    {
        //clear up
        foreach (Ring R in Rings)
        {
            if (R.RingOb != null)
            {
                R.RingOb.SetActive(false);
                Destroy(R.RingOb);
                R.RingOb = null;
            }
        }
    }
    /// <summary>
    /// Rings are torn down while disabled and rebuilt by OnEnable.
    /// </summary>
    public void OnDisable()
    {
       
        CloseRings();
    }

    public void OnEnable()
    {

        UpdateRings();
    }

    /// <summary>
    /// Unlike CloseRings, also forgets every Ring entry, so no ring can show again until AddDigital
    /// adds more.
    /// </summary>
    public void Clear()
    {
        
        //clear up
        foreach (Ring R in Rings)
        {
            if (R.RingOb != null)
            {
                R.RingOb.SetActive(false);
                Destroy(R.RingOb);
                R.RingOb = null;
            }
        }

        Rings.Clear();
    }

    /// <summary>
    /// Transform seen on the last change check in Update; any difference triggers resizing and
    /// repositioning.
    /// </summary>
    Vector3 LastPos;
    Vector3 LastScale;

    /// <summary>
    /// Adds Rings for every PropertyDisplay digital whose ID equals PropID: RingMode 0 adds one
    /// shown on "0", 1 one shown on "1", 2 both, any other value none. Objects appear only at the
    /// next UpdateRings.
    /// </summary>
    public void AddDigital(SharedProperty Prop, int PropID, string Off, string On)
    {
        PropertyDisplay P = DataCore.GetCore().GetComponent<PropertyDisplay>();
        foreach (PropertyDisplay.Digital D in P.Digitals)
        {
            if (D.ID == PropID)
            {
                if (D.RingMode > -1)
                {
                    if (D.RingMode == 0 || D.RingMode == 2) Rings.Add(new Ring(gameObject, this, Prop, D, "0", Off));
                    if (D.RingMode == 1 || D.RingMode == 2) Rings.Add(new Ring(gameObject, this, Prop, D, "1", On));
                }
            }
        }
    }

    /// <summary>
    /// Property change callback; rebuilds all ring objects from scratch.
    /// </summary>
    public void PropertyUpdated()
    {
        UpdateRings();
    }

    // Use this for initialization
    void Start()
    {
        PropertyDisplay.RegisterAs(gameObject, PropertyDisplay.VisionOption.rings);
        if (ParentRen == null)
        {
            ParentRen = gameObject.GetComponent<Renderer>();
            if (ParentRen == null)
            {
                Renderer[] Rens = gameObject.GetComponentsInChildren<Renderer>();
                for (int i = 0; i < Rens.Length; i++)
                {
                    if (Rens[i].gameObject.name == "Text") continue;
                    if (Rens[i].gameObject.name == "Ring") continue;
                    ParentRen = Rens[i];
                    break;
                }
            }
        }
        // Builds the initial rings once ParentRen is known.
        PropertyUpdated();
    }

    Vector3 TotalOffset = Vector3.zero;

    // Update is called once per frame
    void Update()
    {
        // Comes back from hiding when the parent renderer is enabled again and its material is not
        // named Faded or Faded (Instance).
        if (Hidden)
        {
            if (ParentRen.enabled && ParentRen.material.name != "Faded" && ParentRen.material.name != "Faded (Instance)")
            {
                Hidden = false;
                CloseRings();
                UpdateRings();
            }
        }

        // Refits the rings only when world scale or position has changed since the last check.
        if (transform.lossyScale != LastScale ||transform.position != LastPos)
        {
            LastScale = transform.lossyScale;

            Bounds BasicBounds = new Bounds();
            // Bounds are rebuilt from the world-space bounds of all child MeshRenderers; ring
            // objects live under the parent, not here, so they are not included.
            MeshRenderer[] Pointers = gameObject.GetComponentsInChildren<MeshRenderer>();
            bool Go = true;

            foreach (MeshRenderer MR in Pointers)
            {
                if (Go)
                {
                    // Starting from the first renderer's bounds rather than a default Bounds keeps
                    // the world origin out of the box.
                    BasicBounds = new Bounds(MR.bounds.center, MR.bounds.extents * 2);
                    Go = false;
                }
                else
                {
                    BasicBounds.Encapsulate(MR.bounds);
                }                
            }


            // Bounds centre relative to the pivot, added back when placing each ring below.
            TotalOffset = new Vector3(BasicBounds.center.x, BasicBounds.center.y, BasicBounds.center.z) - gameObject.transform.position;

            float Diameter = BasicBounds.extents.x;
            if (BasicBounds.extents.z > Diameter) Diameter = BasicBounds.extents.z;
            Diameter = Diameter * 1.2f;

            foreach (Ring R in Rings)
            {
                if (R.RingOb == null) continue;
                // Each ring is resized to 1.2 times the larger horizontal world extent.
                R.RingOb.transform.localScale = new Vector3(Diameter, Diameter, Diameter);
            }
            
            //update placements
            LastPos = transform.position;

            float Edge = (BasicBounds.extents.y / (arings + 1));
            float step;
            step = (Edge / arings) * Edge;

            float Dia = Mathf.Max(BasicBounds.extents.x, BasicBounds.extents.z) * 1.2f;
            
            float Size = Mathf.Max(gameObject.transform.lossyScale.x,gameObject.transform.lossyScale.z);
            Vector3 RingScale = new Vector3(Dia, Dia, Dia) * Size;
            // Same spacing rule as UpdateRings: half the scaled diameter, with offset centring
            // arings rings.
            step = (Dia * Size) * 0.5f;
            
            float offset = (step * ((arings - 1) / 2f));

            int cter = 0;
            foreach (Ring R in Rings)
            {
                // cter advances only for spawned rings, in the same list order UpdateRings used.
                if (R.RingOb == null) continue;

                float off = offset - (cter * step);
                // Each ring sits at the bounds centre, pivot plus TotalOffset, moved vertically by
                // off.
                R.RingOb.transform.position = new Vector3(LastPos.x, LastPos.y + off, LastPos.z) + TotalOffset;

                cter++;
            }
        }

        if (WaitQueue != null)
        {
            // Entries whose texture now exists get the textured material and are removed; i--
            // keeps the index on the entry that moved into this slot.
            for (int i = 0; i < WaitQueue.Count; i++)
            {
                var W = WaitQueue[i];
                Texture2D Texture = null;

                if (W.Value == 0) Texture = W.Dig.TextureZero;
                else Texture = W.Dig.TextureOne;

                if (Texture != null)
                {
                    try
                    {
                        var MRS = W.Ob.GetComponentsInChildren<MeshRenderer>();

                        for (int j = 0; j < MRS.Length; j++)
                        {
                            if (MRS[j].material.HasProperty("_TintColor"))
                                MRS[j].material.SetColor("_TintColor", new Color(0.5f, 0.5f, 0.5f, 0.25f));
                            if (MRS[j].material.HasProperty("_MainTex"))
                                MRS[j].material.SetTexture("_MainTex", Texture);
                        }
                    }
                    catch
                    {
                    }
                    // The entry is dropped even when applying the texture threw.
                    WaitQueue.RemoveAt(i);
                    i--;
                }
            }

            // An empty queue goes back to null so this block is skipped on later frames.
            if (WaitQueue.Count == 0)
                WaitQueue = null;
        }

        // arings comes from the last UpdateRings, so hiding and spinning only run if some
        // condition matched then.
        if (arings > 0)
        {
            if (!Hidden)
            {
                if (ParentRen.enabled == false || ParentRen.material.name == "Faded" || ParentRen.material.name == "Faded (Instance)")
                {
                    CloseRings();
                    // Hidden blocks UpdateRings until the check at the top of Update sees the
                    // parent visible again.
                    Hidden = true;
                }
            }

            //spin
            Rot = (Rot + (45f * Time.deltaTime)) % 360f;
            // Rot advances 45 degrees per second and wraps at 360; every ring gets the same world
            // yaw.
            foreach (Ring R in Rings)
            {
                if (R.RingOb != null)
                    R.RingOb.transform.rotation = Quaternion.Euler(new Vector3(0, Rot, 0));
            }
        }
    }
}
