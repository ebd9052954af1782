/*
 * Distance-based level-of-detail manager for a Unity scene, run by a single component instance
 * that static methods reach through Instance. Objects are registered as LODItem entries in three
 * ways: from child objects named with an LOD prefix that hold lower-detail meshes, through
 * explicit swap or hide calls, or as long-distance entries. Every entry is appended to LODs, and
 * most are also indexed per base object in Lookup. Each frame Update groups entries by base
 * object, measures camera distance relative to object size for a slice of those groups, maps it to
 * a range band from 0 to 4, and calls LODChange for groups whose band changed. LODChange either
 * swaps mesh and material or hides and unhides renderers through ShaderHistory, and in
 * long-distance replace mode it queues particles that Update later writes into a particle system.
 * Registration works even while Building is true, but band changes stay off until it is cleared.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// The most recently started component becomes Instance. Static methods either return early when it
/// is null or use it directly.
/// </summary>
public class AdvancedLOD : MonoBehaviour
{
    private static AdvancedLOD Instance;
    /// <summary>
    /// Multiplier applied to Thresholds in Update's per-frame band test only. The global refresh
    /// and RecalcObjectLOD compare against unscaled Thresholds.
    /// </summary>
    public float DistanceScaling = 1f;
    public Camera Cam;
    public Camera AlternateCam;
    /// <summary>
    /// While true, LODChange, RecalcObjectLOD, Refresh, GlobalRefresh and Update do nothing, so
    /// entries can be registered without any mesh being swapped or hidden.
    /// </summary>
    public bool Building = true;
    /// <summary>
    /// Fallback for the saved LODDistance preference, from which Start derives Thresholds; MaxDist
    /// exposes it.
    /// </summary>
    public int MaxDistance = 50;
    /// <summary>
    /// Receives one particle per entry that reaches band 4 while LongDistance is replace.
    /// </summary>
    public ParticleSystem Particles;
    /// <summary>
    /// Chooses what happens at band 4. With none that band is never assigned, hide hides the
    /// renderer, and replace hides it and queues a particle.
    /// </summary>
    public LongDistanceMod LongDistance;
    /// <summary>
    /// When true, Update never assigns band 4.
    /// </summary>
    public bool PreventFalloff;
    /// <summary>
    /// LODChange queues every swapped renderer here for an immediate display update, so it must be
    /// assigned before a replace entry changes band.
    /// </summary>
    public DisplayModeBase DMB;
    public string Summary;
    /// <summary>
    /// Set by GlobalRefresh and consumed by the next Update, which then recomputes every entry's
    /// band.
    /// </summary>
    public bool QueueGlobalRefresh;
    /// <summary>
    /// Index into Bases where the next Update's slice begins; reset to 0 once a slice reaches the
    /// end.
    /// </summary>
    private int LastFrameEnd;
    /// <summary>
    /// Scratch renderer array and current element, reused by the hide and unhide loops in
    /// LODChange.
    /// </summary>
    private Renderer[] R;
    private Renderer Rx;
    private float LastParticleLifetimeUpdate;
    /// <summary>
    /// Maps a base object to records whose LODIndexes point into LODs. RemoveObject shifts these
    /// indices as it removes entries, so LODs and Lookup must change together.
    /// </summary>
    private Dictionary<GameObject, List<BaseData>> Lookup = new Dictionary<GameObject, List<BaseData>>();
    private Dictionary<int, GameObject> LookupR = new Dictionary<int, GameObject>();
    /// <summary>
    /// Per source material and level, a copy of the swap material. UpdateBaseMaterial and
    /// UpdateBaseColour push property changes into these copies.
    /// </summary>
    private Dictionary<Material, Dictionary<int, Material>> LODMaterials = new Dictionary<Material, Dictionary<int, Material>>();
    /// <summary>
    /// Per original mesh and level, a copy of the swap material. This is the copy RegisterMaterial
    /// returns and replace entries render with, so renderers sharing a mesh share one material per
    /// level.
    /// </summary>
    private Dictionary<Mesh, Dictionary<int, Material>> LODMeshMaterials = new Dictionary<Mesh, Dictionary<int, Material>>();
    /// <summary>
    /// -1 leaves bands to distance. Any other value is used as the band in every LODChange call and
    /// in the global refresh.
    /// </summary>
    public int LockDistance = -1;
    /// <summary>
    /// Master list of entries; BaseData indices refer to positions in it.
    /// </summary>
    private List<LODItem> LODs = new List<LODItem>();
    /// <summary>
    /// Filled by LODChange when LongDistance is replace and drained at the end of Update.
    /// </summary>
    public List<LODItem> ParticlesToAdd = new List<LODItem>();
    public List<LODItem> ParticlesToDestroy = new List<LODItem>();
    /// <summary>
    /// Band boundaries x, y and z. Start and ChangeThresholdBase set them to a tenth, a half and
    /// the whole of a base value using integer division, so 50 gives (5, 25, 50).
    /// </summary>
    public Vector3 Thresholds = new Vector3(4f, 16f, 32f);
    /// <summary>
    /// Starts true so the first Update builds Bases, and is set again whenever LODs changes.
    /// </summary>
    private bool ChangesMade = true;
    private List<MeshRenderer> Trim = new List<MeshRenderer>();
    /// <summary>
    /// LODs grouped by base object, rebuilt in Update when ChangesMade is set. The first entry of
    /// each group carries the band check for the whole group.
    /// </summary>
    private Dictionary<GameObject, List<LODItem>> Bases = new Dictionary<GameObject, List<LODItem>>();
    /// <summary>
    /// Reads -1 and ignores writes when there is no instance. A write queues a global refresh so
    /// every entry takes the new band.
    /// </summary>
    public static int DistanceLock
    {
        get
        {
            if (Instance == null)
            {
                return -1;
            }
            return Instance.LockDistance;
        }
        set
        {
            if (Instance != null)
            {
                Instance.LockDistance = value;
                GlobalRefresh();
            }
        }
    }

    /// <summary>
    /// Returns false without an instance. A write queues a global refresh, which recomputes bands 0
    /// to 3 for every entry.
    /// </summary>
    public static bool PreventDissapearance
    {
        get
        {
            if (Instance == null)
            {
                return false;
            }
            return Instance.PreventFalloff;
        }
        set
        {
            if (Instance != null)
            {
                Instance.PreventFalloff = value;
                GlobalRefresh();
            }
        }
    }

    /// <summary>
    /// Builds and logs a text report of the rules registered under G's base and, when G is not its
    /// own base, under G itself. Only entries whose renderer sits on G are listed, each with its
    /// cull level and either the swap mesh and material or the hide mode.
    /// </summary>
    public string GetSummary(GameObject G)
    {
        StringBuilder stringBuilder = new StringBuilder();
        GameObject baseObject = null;
        // A failure in DetermineBase is returned as text rather than thrown.
        try
        {
            baseObject = AdvancedLOD.DetermineBase(G);
        }
        catch
        {
            return "Exception Finding Base";
        }
        if (baseObject == null)
        {
            return "";
        }
        if (Lookup.ContainsKey(baseObject))
        {
            stringBuilder.Append("LOD Rules ( " + baseObject.name + ") From " + G.name + ":\r\n");
            foreach (BaseData item in Lookup[baseObject])
            {
                // An exception for a single entry adds a line to the report and the loop moves on
                // to the next index.
                foreach (int lODIndex in item.LODIndexes)
                {
                    try
                    {
                        if (LODs[lODIndex].R != null)
                        {
                            if (LODs[lODIndex].R.gameObject == G)
                            {
                                stringBuilder.Append("  " + LODs[lODIndex].CullLevel + " - ");
                                if (LODs[lODIndex].Mode == LODItem.HideMode.replace)
                                {
                                    stringBuilder.Append("Replace Mesh w/ " + LODs[lODIndex].LODModel.name + " & " + LODs[lODIndex].LODMaterial.name + "\r\n");
                                }
                                else
                                {
                                    stringBuilder.Append("Hide ( " + LODs[lODIndex].Mode.ToString() + " )\r\n");
                                }
                            }
                        }
                        else
                        {
                            stringBuilder.Append("  WARNING: No Renderer On " + lODIndex);
                        }
                    }
                    catch
                    {
                        stringBuilder.Append("  Exception Processing LOD Line");
                    }
                }
            }
        }
        else
        {
            stringBuilder.Append("Could not find " + baseObject.name + " anywhere in " + LODs.Count + " items.\r\n");
        }
        // The second pass repeats the listing with G itself as the Lookup key.
        if (baseObject != G)
        {
            baseObject = G;
            if (Lookup.ContainsKey(baseObject))
            {
                stringBuilder.Append("LOD Rules ( " + baseObject.name + ") From " + G.name + ":\r\n");
                foreach (BaseData item2 in Lookup[baseObject])
                {
                    foreach (int lODIndex2 in item2.LODIndexes)
                    {
                        try
                        {
                            if (LODs[lODIndex2].R != null)
                            {
                                if (LODs[lODIndex2].R.gameObject == G)
                                {
                                    stringBuilder.Append("  " + LODs[lODIndex2].CullLevel + " - ");
                                    if (LODs[lODIndex2].Mode == LODItem.HideMode.replace)
                                    {
                                        stringBuilder.Append("Replace Mesh w/ " + LODs[lODIndex2].LODModel.name + " & " + LODs[lODIndex2].LODMaterial.name + "\r\n");
                                    }
                                    else
                                    {
                                        stringBuilder.Append("Hide ( " + LODs[lODIndex2].Mode.ToString() + " )\r\n");
                                    }
                                }
                            }
                            else
                            {
                                stringBuilder.Append("  WARNING: No Renderer On " + lODIndex2);
                            }
                        }
                        catch
                        {
                            stringBuilder.Append("  Exception Processing LOD Line");
                        }
                    }
                }
            }
            else
            {
                stringBuilder.Append("Could not find " + baseObject.name + " anywhere in " + LODs.Count + " items.\r\n");
            }
        }
        Debug.Log(stringBuilder.ToString());
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Reads the instance's MaxDistance without a null check, so Start must have run first.
    /// </summary>
    public static int MaxDist
    {
        get
        {
            return Instance.MaxDistance;
        }
    }

    /// <summary>
    /// Forces every entry to band 2, or band 0 when HighDetail is set, then disables the component
    /// so Update stops changing bands. LodChange skips non-replace entries already at that band and
    /// does nothing while Building is true.
    /// </summary>
    public void TurnOff(bool HighDetail = false)
    {
        int mode = 2;
        if (HighDetail)
        {
            mode = 0;
        }
        foreach (LODItem lOD in LODs)
        {
            LODChange(lOD, mode);
        }
        this.enabled = false;
    }

    /// <summary>
    /// Copies the texture property Name from R's shared material into every material derived from
    /// it. For entries whose base is R's object this covers the initial material, its per-level
    /// copies, the swap material and the entry renderer's shared material. For entries on R itself
    /// it covers the same set without the swap material. Needs an instance and a shared material on
    /// R.
    /// </summary>
    public static void UpdateBaseMaterial(string Name, Renderer R)
    {
        foreach (LODItem lOD in Instance.LODs)
        {
            if (lOD.R != null)
            {
                if (lOD.Base == R.gameObject)
                {
                    if (lOD.InitialMaterial != null)
                    {
                        lOD.InitialMaterial.SetTexture(Name, R.sharedMaterial.GetTexture(Name));
                    }
                    if (lOD.InitialMaterial != null && Instance.LODMaterials.ContainsKey(lOD.InitialMaterial))
                    {
                        foreach (KeyValuePair<int, Material> item in Instance.LODMaterials[lOD.InitialMaterial])
                        {
                            item.Value.SetTexture(Name, R.sharedMaterial.GetTexture(Name));
                        }
                    }
                    if (lOD.LODMaterial != null)
                    {
                        lOD.LODMaterial.SetTexture(Name, R.sharedMaterial.GetTexture(Name));
                    }
                    lOD.R.sharedMaterial.SetTexture(Name, R.sharedMaterial.GetTexture(Name));
                }
                if (lOD.R == R)
                {
                    if (lOD.InitialMaterial != null)
                    {
                        lOD.InitialMaterial.SetTexture(Name, R.sharedMaterial.GetTexture(Name));
                    }
                    if (lOD.InitialMaterial != null && Instance.LODMaterials.ContainsKey(lOD.InitialMaterial))
                    {
                        foreach (KeyValuePair<int, Material> item2 in Instance.LODMaterials[lOD.InitialMaterial])
                        {
                            item2.Value.SetTexture(Name, R.sharedMaterial.GetTexture(Name));
                        }
                    }
                    lOD.R.sharedMaterial.SetTexture(Name, R.sharedMaterial.GetTexture(Name));
                }
            }
        }
    }

    /// <summary>
    /// Same propagation as UpdateBaseMaterial, applied to the colour property Name.
    /// </summary>
    public static void UpdateBaseColour(string Name, Renderer R)
    {
        foreach (LODItem lOD in Instance.LODs)
        {
            if (lOD.R != null)
            {
                if (lOD.Base == R.gameObject)
                {
                    if (lOD.InitialMaterial != null)
                    {
                        lOD.InitialMaterial.SetColor(Name, R.sharedMaterial.GetColor(Name));
                    }
                    if (lOD.InitialMaterial != null && Instance.LODMaterials.ContainsKey(lOD.InitialMaterial))
                    {
                        foreach (KeyValuePair<int, Material> item in Instance.LODMaterials[lOD.InitialMaterial])
                        {
                            item.Value.SetColor(Name, R.sharedMaterial.GetColor(Name));
                        }
                    }
                    if (lOD.LODMaterial != null)
                    {
                        lOD.LODMaterial.SetColor(Name, R.sharedMaterial.GetColor(Name));
                    }
                    lOD.R.sharedMaterial.SetColor(Name, R.sharedMaterial.GetColor(Name));
                }
                if (lOD.R == R)
                {
                    if (lOD.InitialMaterial != null)
                    {
                        lOD.InitialMaterial.SetColor(Name, R.sharedMaterial.GetColor(Name));
                    }
                    if (lOD.InitialMaterial != null && Instance.LODMaterials.ContainsKey(lOD.InitialMaterial))
                    {
                        foreach (KeyValuePair<int, Material> item2 in Instance.LODMaterials[lOD.InitialMaterial])
                        {
                            item2.Value.SetColor(Name, R.sharedMaterial.GetColor(Name));
                        }
                    }
                    lOD.R.sharedMaterial.SetColor(Name, R.sharedMaterial.GetColor(Name));
                }
            }
        }
    }

    public static void Hide(GameObject G, bool Children = true)
    {
    }

    public static void Show(GameObject G, bool Children = true)
    {
    }

    public void RecalcObjectLOD(GameObject G, LODItem I = null)
    {
        if (G == null)
        {
            return;
        }
        if (Building)
        {
            return;
        }
        if (I == null)
        {
            if (Lookup.ContainsKey(G))
            {
                foreach (BaseData item in Lookup[G])
                {
                    foreach (int lODIndex in item.LODIndexes)
                    {
                        RecalcObjectLOD(G, Instance.LODs[lODIndex]);
                        return;
                    }
                }
            }
        }
        else
        {
            try
            {
                // Without an active camera the entry keeps its current state. Any exception during
                // the change is swallowed.
                if (VRCameraState.Current == null)
                {
                    return;
                }
                // Example: with Thresholds (5, 25, 50), 30 units gives band 2 and 60 units gives
                // band 3.
                float magnitude = (G.transform.position - VRCameraState.Current.transform.position).magnitude;
                int mode = 0;
                if (magnitude > Thresholds.z)
                {
                    mode = 3;
                }
                else if (magnitude > Thresholds.y)
                {
                    mode = 2;
                }
                else if (magnitude > Thresholds.x)
                {
                    mode = 1;
                }
                // 999 matches no band, so LODChange cannot skip the entry as unchanged.
                I.LastRange = 999;
                LODChange(I, mode);
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Saves the base value under LODDistance and rebuilds Thresholds with integer division, so 25
    /// gives (2, 12, 25). Needs an instance.
    /// </summary>
    public static void ChangeThresholdBase(int I)
    {
        PlayerPrefs.SetInt("LODDistance", I);
        Instance.Thresholds = new Vector3((float)(I / 10), (float)(I / 2), (float)I);
        GlobalRefresh();
    }

    /// <summary>
    /// Only sets a flag; the work happens in the next Update, so many calls in one frame cost a
    /// single refresh. Ignored while Building is true.
    /// </summary>
    public static void GlobalRefresh()
    {
        if (Instance == null)
        {
            return;
        }
        if (Instance.Building)
        {
            return;
        }
        Instance.QueueGlobalRefresh = true;
    }

    /// <summary>
    /// The first entry with G's base decides the answer through HideOverride. Otherwise G counts as
    /// hidden when it is inactive in the hierarchy, or when none of its renderers is enabled (only
    /// G's own renderer when Children is false). With Children true, having no renderers at all
    /// also counts as hidden.
    /// </summary>
    public static bool IsHidden(GameObject G, bool Children = true)
    {
        GameObject gameObject = AdvancedLOD.DetermineBase(G);
        foreach (LODItem lOD in Instance.LODs)
        {
            if (lOD.Base == gameObject)
            {
                return lOD.HideOverride;
            }
        }
        if (!G.activeInHierarchy)
        {
            return true;
        }
        Renderer[] renderers = null;
        if (!Children)
        {
            renderers = new Renderer[1];
            renderers[0] = G.GetComponent<Renderer>();
        }
        else
        {
            renderers = G.GetComponentsInChildren<Renderer>();
        }
        foreach (Renderer renderer in renderers)
        {
            if (renderer.enabled)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Returns the root of G's hierarchy when that root has a MeshRenderer, otherwise the root's
    /// child on the path down to G. A parentless G is returned as is. Example: for
    /// Root/Building/Wall with no MeshRenderer on Root, Wall yields Building.
    /// </summary>
    public static GameObject DetermineBase(GameObject G)
    {
        Transform transform = G.transform;
        Transform result = G.transform;
        // result trails one step behind transform, so when the loop ends it holds the root's
        // direct child.
        while (transform.parent != null)
        {
            result = transform;
            transform = transform.parent;
        }
        if (transform.gameObject.GetComponent<MeshRenderer>() == null)
        {
            return result.gameObject;
        }
        return transform.gameObject;
    }

    /// <summary>
    /// Recomputes the LOD of G's base through RecalcObjectLOD, which affects one entry of that
    /// base.
    /// </summary>
    public static void Refresh(GameObject G)
    {
        if (Instance == null)
        {
            return;
        }
        if (Instance.Building)
        {
            return;
        }
        Instance.RecalcObjectLOD(AdvancedLOD.DetermineBase(G), null);
    }

    /// <summary>
    /// Squared diagonal of the bounds enclosing every MeshRenderer under G, G included, or 0 when
    /// there are none. Example: combined bounds of size (2, 2, 1) give 4 + 4 + 1 = 9. The value is
    /// squared so Update can divide squared camera distance by it.
    /// </summary>
    public static float GetSize(GameObject G)
    {
        MeshRenderer[] componentsInChildren = G.GetComponentsInChildren<MeshRenderer>();
        if (componentsInChildren.Length == 0)
        {
            return 0f;
        }
        // Seeding from the first renderer's bounds keeps the world origin out of the result, which
        // a default Bounds would enclose.
        Bounds bounds = new Bounds(componentsInChildren[0].bounds.center, componentsInChildren[0].bounds.size);
        foreach (MeshRenderer meshRenderer in componentsInChildren)
        {
            bounds.Encapsulate(meshRenderer.bounds);
        }
        return bounds.size.sqrMagnitude;
    }

    /// <summary>
    /// Registers G's own renderer to be hidden from the given band upward. Skipped when there is no
    /// instance or no renderer on G.
    /// </summary>
    public static void RegisterVanishing(GameObject G, int level = 3)
    {
        if (Instance == null)
        {
            return;
        }
        LODItem lODItem = new LODItem();
        lODItem.R = G.GetComponent<Renderer>();
        if (lODItem.R == null)
        {
            return;
        }
        lODItem.CullLevel = level;
        lODItem.Mode = AdvancedLOD.LODItem.HideMode.hide;
        lODItem.Base = AdvancedLOD.DetermineBase(G);
        lODItem.Sz = GetSize(lODItem.Base);
        AdvancedLOD.ApplyHideMode(lODItem);
    }

    /// <summary>
    /// Like RegisterVanishing but with a chosen hide mode. The default hides G's child renderers
    /// while G itself stays visible.
    /// </summary>
    public static void RegisterHideContents(GameObject G, LODItem.HideMode Mode = AdvancedLOD.LODItem.HideMode.hidecontents, int level = 3)
    {
        if (G == null)
        {
            return;
        }
        if (Instance == null)
        {
            return;
        }
        LODItem lODItem = new LODItem();
        lODItem.R = G.GetComponent<Renderer>();
        if (lODItem.R == null)
        {
            return;
        }
        lODItem.CullLevel = level;
        lODItem.Mode = Mode;
        lODItem.Base = AdvancedLOD.DetermineBase(G);
        lODItem.Sz = GetSize(lODItem.Base);
        AdvancedLOD.ApplyHideMode(lODItem);
    }

    /// <summary>
    /// Adds a hide entry or merges it into an existing one. For hide and hidewithcontents, an
    /// existing non-replace entry on the same renderer under the same base absorbs the new one: its
    /// cull level drops to the smaller of the two, and hidewithcontents replaces its mode. No new
    /// entry is added in that case. Example: an existing level 3 entry plus a new level 2 one
    /// leaves a single entry at level 2.
    /// </summary>
    private static void ApplyHideMode(LODItem NI)
    {
        if (Instance.Lookup.ContainsKey(NI.Base))
        {
            List<BaseData> list = Instance.Lookup[NI.Base];
            if (NI.Mode == AdvancedLOD.LODItem.HideMode.hidewithcontents || NI.Mode == AdvancedLOD.LODItem.HideMode.hide)
            {
                foreach (BaseData item in list)
                {
                    foreach (int lODIndex in item.LODIndexes)
                    {
                        if (Instance.LODs[lODIndex].R == NI.R && Instance.LODs[lODIndex].Mode != AdvancedLOD.LODItem.HideMode.replace)
                        {
                            if (Instance.LODs[lODIndex].CullLevel > NI.CullLevel)
                            {
                                Instance.LODs[lODIndex].CullLevel = NI.CullLevel;
                            }
                            if (NI.Mode == AdvancedLOD.LODItem.HideMode.hidewithcontents)
                            {
                                Instance.LODs[lODIndex].Mode = NI.Mode;
                            }
                            Instance.ChangesMade = true;
                            return;
                        }
                    }
                }
            }
            BaseData baseData = new BaseData();
            // LODs.Count is read before the Add at the end, so it equals the index the new entry
            // will take.
            baseData.LODIndexes.Add(Instance.LODs.Count);
            Instance.Lookup[NI.Base].Add(baseData);
        }
        else
        {
            Instance.Lookup.Add(NI.Base, new List<BaseData>());
            BaseData baseData2 = new BaseData();
            baseData2.LODIndexes.Add(Instance.LODs.Count);
            Instance.Lookup[NI.Base].Add(baseData2);
        }
        Instance.ChangesMade = true;
        Instance.LODs.Add(NI);
    }

    /// <summary>
    /// Ensures a copy of To exists for this level under both FromMaterial and FromMesh, named after
    /// To with the level, and returns the per-mesh copy. Existing copies are reused, so every call
    /// for the same mesh and level returns the same material. When To is null and no copy exists,
    /// the lookup throws, the exception is caught and null is returned.
    /// </summary>
    private Material RegisterMaterial(Mesh FromMesh, Material FromMaterial, Material To, int level)
    {
        if (!Instance.LODMaterials.ContainsKey(FromMaterial))
        {
            Instance.LODMaterials.Add(FromMaterial, new Dictionary<int, Material>());
        }
        if (!Instance.LODMeshMaterials.ContainsKey(FromMesh))
        {
            Instance.LODMeshMaterials.Add(FromMesh, new Dictionary<int, Material>());
        }
        // Two separate copies are made. The one keyed by material is what UpdateBaseMaterial and
        // UpdateBaseColour update.
        if (!Instance.LODMaterials[FromMaterial].ContainsKey(level) && To != null)
        {
            Material material = UnityEngine.Object.Instantiate(To);
            material.name = To.name + " LOD " + level.ToString();
            try
            {
                Instance.LODMaterials[FromMaterial].Add(level, material);
            }
            catch
            {
            }
        }
        if (!Instance.LODMeshMaterials[FromMesh].ContainsKey(level) && To != null)
        {
            Material material2 = UnityEngine.Object.Instantiate(To);
            material2.name = To.name + " LOD " + level.ToString();
            try
            {
                Instance.LODMeshMaterials[FromMesh].Add(level, material2);
            }
            catch
            {
            }
        }
        try
        {
            return Instance.LODMeshMaterials[FromMesh][level];
        }
        catch
        {
        }
        return null;
    }

    /// <summary>
    /// Registers a replace entry that shows T's mesh and a copy of T's material on G from the given
    /// band upward, links it with other entries on the same renderer, and destroys T. Levels above
    /// 3 are clamped to 3. Skipped when G has no renderer or there is no instance.
    /// </summary>
    public static void RegisterSwap(GameObject G, GameObject T, int level = 3)
    {
        LODItem lODItem = new LODItem();
        lODItem.R = G.GetComponent<Renderer>();
        if (lODItem.R == null)
        {
            return;
        }
        if (Instance == null)
        {
            return;
        }
        MeshFilter swapFilter = T.GetComponent<MeshFilter>();
        if (swapFilter != null)
        {
            lODItem.LODModel = swapFilter.sharedMesh;
            // Falls back to the instanced mesh when the shared one is null.
            if (lODItem.LODModel == null)
            {
                lODItem.LODModel = swapFilter.mesh;
            }
            MeshFilter originalFilter = G.GetComponent<MeshFilter>();
            if (originalFilter != null)
            {
                lODItem.OriginalModel = originalFilter.sharedMesh;
                MeshRenderer swapRenderer = T.gameObject.GetComponent<MeshRenderer>();
                lODItem.InitialMaterial = G.GetComponent<MeshRenderer>().sharedMaterial;
                if (lODItem.OriginalModel == null)
                {
                    lODItem.OriginalModel = originalFilter.mesh;
                }
                MeshRenderer originalRenderer = G.GetComponent<MeshRenderer>();
                lODItem.LODMaterial = Instance.RegisterMaterial(originalFilter.sharedMesh, lODItem.InitialMaterial, swapRenderer.sharedMaterial, level);
                DisplayModeBase.ChangedObject(G);
            }
        }
        lODItem.Base = AdvancedLOD.DetermineBase(G);
        lODItem.Sz = GetSize(lODItem.Base);
        if (level >= 4)
        {
            level = 3;
        }
        lODItem.CullLevel = level;
        // Entries on the same renderer are chained by cull level. A neighbour with a higher level
        // becomes NextLOD and one with a lower or equal level becomes PreviousLOD. LODChange
        // follows these links to pick the mesh when several levels apply.
        for (int i = 0; i < Instance.LODs.Count; i++)
        {
            if (Instance.LODs[i].R == lODItem.R)
            {
                if (Instance.LODs[i].CullLevel > lODItem.CullLevel)
                {
                    Instance.LODs[i].PreviousLOD = lODItem;
                    lODItem.NextLOD = Instance.LODs[i];
                }
                else
                {
                    lODItem.PreviousLOD = Instance.LODs[i];
                    lODItem.PreviousLOD.NextLOD = lODItem;
                }
            }
        }
        Instance.ChangesMade = true;
        Instance.LODs.Add(lODItem);
        if (Instance.Lookup.ContainsKey(lODItem.Base))
        {
            BaseData baseData = new BaseData();
            // Count - 1 is the index just taken by the Add above.
            baseData.LODIndexes.Add(Instance.LODs.Count - 1);
            Instance.Lookup[lODItem.Base].Add(baseData);
        }
        else
        {
            Instance.Lookup.Add(lODItem.Base, new List<BaseData>());
            BaseData baseData2 = new BaseData();
            baseData2.LODIndexes.Add(Instance.LODs.Count - 1);
            Instance.Lookup[lODItem.Base].Add(baseData2);
        }
        UnityEngine.Object.Destroy(T);
    }

    /// <summary>
    /// Restores every entry whose renderer is on G to band 0, then removes it from LODs and shifts
    /// the Lookup indices. Decrementing i makes the loop also check the element that moved into
    /// slot i.
    /// </summary>
    public static void RemoveObject(GameObject G)
    {
        if (Instance == null)
        {
            return;
        }
        for (int i = 0; i < Instance.LODs.Count; i++)
        {
            if (Instance.LODs[i].R.gameObject == G)
            {
                Instance.LODChange(Instance.LODs[i], 0);
                Instance.LODs.RemoveAt(i);
                Instance.RemoveLookupIndex(i);
                Instance.ChangesMade = true;
                i--;
            }
        }
    }

    /// <summary>
    /// Keeps Lookup consistent after LODs.RemoveAt(index): references to index are dropped and
    /// larger ones move down by one. Example: removing 1 from indices [0, 1, 2, 3] leaves [0, 1,
    /// 2].
    /// </summary>
    private void RemoveLookupIndex(int index)
    {
        foreach (List<BaseData> list in Lookup.Values)
        {
            foreach (BaseData baseData in list)
            {
                baseData.LODIndexes.RemoveAll(x => x == index);
                for (int k = 0; k < baseData.LODIndexes.Count; k++)
                {
                    if (baseData.LODIndexes[k] > index)
                    {
                        baseData.LODIndexes[k]--;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Builds entries from G's children. Each child named LOD, an underscore and a number holds a
    /// lower-detail mesh for that number, and each ALT_ child is handed to a new AlternativeStyle
    /// component on G. Objects with an LODTree component are skipped. When no LOD child produced an
    /// entry and long-distance mode is on, G gets a single distancehideonly entry.
    /// </summary>
    public static void Register(GameObject G)
    {
        if (G == null)
        {
            return;
        }
        if (G.GetComponent<LODTree>() != null)
        {
            return;
        }
        if (Instance == null)
        {
            return;
        }
        Dictionary<int, Renderer> dictionary = new Dictionary<int, Renderer>();
        int childCount = G.transform.childCount;
        for (int i = 0; i < childCount; i++)
        {
            string name = G.transform.GetChild(i).name;
            // A name such as LOD_2 yields level 2. A missing or non-numeric second part gives 0,
            // and a later child with an already used level is ignored because Dictionary.Add
            // throws.
            if (name.Length >= 3 && name.Substring(0, 3) == "LOD")
            {
                int lodLevel = 0;
                string[] parts = name.Split('_');
                try
                {
                    lodLevel = int.Parse(parts[1]);
                }
                catch
                {
                    lodLevel = 0;
                }
                Renderer childRenderer = G.transform.GetChild(i).GetComponent<Renderer>();
                if (childRenderer != null)
                {
                    try
                    {
                        dictionary.Add(lodLevel, childRenderer);
                    }
                    catch
                    {
                    }
                }
            }
            if (name.Length > 4 && name.Substring(0, 4) == "ALT_")
            {
                GameObject gameObject = G.transform.GetChild(i).gameObject;
                // A separate AlternativeStyle component is added for each ALT_ child. The style
                // name is the text between the first and second underscore.
                AlternativeStyle alternativeStyle = G.AddComponent<AlternativeStyle>();
                string styleName = name.Split('_')[1];
                alternativeStyle.RegisterStyle(styleName, gameObject);
            }
        }
        bool registered = false;
        foreach (KeyValuePair<int, Renderer> item in dictionary)
        {
            LODItem lODItem = new LODItem();
            lODItem.R = null;
            if (lODItem.R == null)
            {
                // The entry always drives G's own renderer; the LOD child only supplies its mesh
                // and material.
                lODItem.R = G.GetComponent<Renderer>();
            }
            if (!(lODItem.R == null))
            {
                lODItem.InitialMaterial = lODItem.R.sharedMaterial;
                int key = item.Key;
                registered = true;
                MeshFilter lodFilter = item.Value.GetComponent<MeshFilter>();
                if (lodFilter != null)
                {
                    lODItem.LODModel = lodFilter.sharedMesh;
                    if (lODItem.LODModel == null)
                    {
                        lODItem.LODModel = lodFilter.mesh;
                    }
                    MeshRenderer lodRenderer = lodFilter.gameObject.GetComponent<MeshRenderer>();
                    lODItem.LODMaterial = Instance.RegisterMaterial(lodFilter.sharedMesh, lODItem.InitialMaterial, lodRenderer.sharedMaterial, item.Key);
                    MeshFilter originalFilter = G.GetComponent<MeshFilter>();
                    if (originalFilter != null)
                    {
                        lODItem.OriginalModel = originalFilter.sharedMesh;
                        if (lODItem.OriginalModel == null)
                        {
                            lODItem.OriginalModel = originalFilter.mesh;
                        }
                        DisplayModeBase.ChangedObject(G);
                        MeshRenderer originalRenderer = G.GetComponent<MeshRenderer>();
                    }
                }
                // Higher LOD numbers switch in at nearer bands: LOD_1 gets cull level 3 and LOD_3
                // gets cull level 1.
                lODItem.CullLevel = 4 - item.Key;
                lODItem.Base = AdvancedLOD.DetermineBase(G);
                lODItem.Sz = GetSize(lODItem.Base);
                for (int j = 0; j < Instance.LODs.Count; j++)
                {
                    if (Instance.LODs[j].R == lODItem.R)
                    {
                        if (Instance.LODs[j].CullLevel > lODItem.CullLevel)
                        {
                            Instance.LODs[j].PreviousLOD = lODItem;
                            lODItem.NextLOD = Instance.LODs[j];
                        }
                        else
                        {
                            lODItem.PreviousLOD = Instance.LODs[j];
                            Instance.LODs[j].NextLOD = lODItem;
                        }
                    }
                }
                Instance.ChangesMade = true;
                Instance.LODs.Add(lODItem);
                if (Instance.Lookup.ContainsKey(lODItem.Base))
                {
                    BaseData baseData = new BaseData();
                    baseData.LODIndexes.Add(Instance.LODs.Count - 1);
                    Instance.Lookup[lODItem.Base].Add(baseData);
                }
                else
                {
                    Instance.Lookup.Add(lODItem.Base, new List<BaseData>());
                    BaseData baseData2 = new BaseData();
                    baseData2.LODIndexes.Add(Instance.LODs.Count - 1);
                    Instance.Lookup[lODItem.Base].Add(baseData2);
                }
                // The LOD child is destroyed once its mesh and material have been captured.
                UnityEngine.Object.Destroy(item.Value.gameObject);
            }
        }
        // Cull level 4 with distancehideonly means the entry hides G and its children only at band
        // 4. The entry is appended to LODs only, not to Lookup. In replace mode it records G's
        // mesh as OriginalModel.
        if (!registered && Instance.LongDistance != LongDistanceMod.none && G.GetComponent<MeshFilter>() != null)
        {
            LODItem lODItem2 = new LODItem();
            lODItem2.R = G.GetComponent<Renderer>();
            if (lODItem2.R == null)
            {
                return;
            }
            lODItem2.InitialMaterial = lODItem2.R.sharedMaterial;
            lODItem2.CullLevel = 4;
            lODItem2.Base = AdvancedLOD.DetermineBase(G);
            lODItem2.Sz = GetSize(lODItem2.Base);
            lODItem2.Mode = AdvancedLOD.LODItem.HideMode.distancehideonly;
            lODItem2.InitialMaterial = lODItem2.R.sharedMaterial;
            if (Instance.LongDistance == AdvancedLOD.LongDistanceMod.replace)
            {
                lODItem2.OriginalModel = lODItem2.R.GetComponent<MeshFilter>().sharedMesh;
            }
            Instance.LODs.Add(lODItem2);
        }
    }

    /// <summary>
    /// Claims the singleton and derives Thresholds from the saved LODDistance preference, falling
    /// back to MaxDistance.
    /// </summary>
    private void Start()
    {
        Instance = this;
        int distance = PlayerPrefs.GetInt("LODDistance", MaxDistance);
        Thresholds = new Vector3((float)(distance / 10), (float)(distance / 2), (float)distance);
    }

    private void OnDisable()
    {
    }

    /// <summary>
    /// Applies range band Distance, from 0 (near) to 4 (farthest), to one entry. Long-distance
    /// handling runs first. The first arrival at band 4 hides the renderer with priority 9001,
    /// queues a particle in replace mode if the renderer was enabled, and stops. Any other call
    /// unhides it, and in replace mode also queues it in ParticlesToDestroy. Then non-replace
    /// entries hide or unhide, and replace entries swap mesh and material. LastRange records the
    /// band applied.
    /// </summary>
    private void LODChange(LODItem Ix, int Distance)
    {
        if (Building)
        {
            return;
        }
        int index = 0;
        LODItem lODItem = Ix;
        if (Ix.R == null)
        {
            return;
        }
        // A locked band overrides the measured one for every entry.
        if (LockDistance != -1)
        {
            Distance = LockDistance;
        }
        if (LongDistance != LongDistanceMod.none)
        {
            if (Distance == 4 && Ix.LastRange != 4)
            {
                DisplayModeBase.IsDirty = true;
                if (LongDistance == LongDistanceMod.hide)
                {
                    ShaderHistory.Hide(Ix.R.gameObject, this, false, 9001);
                    Ix.LastRange = Distance;
                    return;
                }
                if (LongDistance == LongDistanceMod.replace)
                {
                    if (Ix.R.enabled)
                    {
                        ParticlesToAdd.Add(Ix);
                    }
                    ShaderHistory.Hide(Ix.R.gameObject, this, false, 9001);
                    Ix.LastRange = Distance;
                    return;
                }
            }
            else
            {
                DisplayModeBase.IsDirty = true;
                if (LongDistance == LongDistanceMod.hide)
                {
                    ShaderHistory.Unhide(Ix.R.gameObject, this, true);
                }
                if (LongDistance == LongDistanceMod.replace)
                {
                    ParticlesToDestroy.Add(Ix);
                    ShaderHistory.Unhide(Ix.R.gameObject, this, true);
                }
            }
        }
        if (lODItem.Mode != LODItem.HideMode.replace)
        {
            // An unchanged band means there is nothing to do; callers force a change by setting
            // LastRange to 999.
            if (Distance == Ix.LastRange)
            {
                return;
            }
            // hide hides the entry's own object, hidecontents hides every child renderer except
            // its own, and the remaining modes hide all of them, its own included.
            if (Distance >= lODItem.CullLevel)
            {
                if (lODItem.Mode == AdvancedLOD.LODItem.HideMode.hide)
                {
                    ShaderHistory.Hide(lODItem.R.gameObject, this, false, 9000);
                }
                else if (lODItem.Mode == AdvancedLOD.LODItem.HideMode.hidecontents)
                {
                    R = lODItem.R.gameObject.GetComponentsInChildren<Renderer>();
                    index = 0;
                    while (index < R.Length)
                    {
                        Rx = R[index];
                        if (Rx != lODItem.R)
                        {
                            ShaderHistory.Hide(Rx.gameObject, this, false, 9000);
                        }
                        index++;
                    }
                }
                else
                {
                    R = lODItem.R.gameObject.GetComponentsInChildren<Renderer>();
                    index = 0;
                    while (index < R.Length)
                    {
                        Rx = R[index];
                        ShaderHistory.Hide(Rx.gameObject, this, false, 9000);
                        index++;
                    }
                }
            }
            else if (lODItem.Mode == AdvancedLOD.LODItem.HideMode.hide)
            {
                ShaderHistory.Unhide(lODItem.R.gameObject, this, false);
            }
            else if (lODItem.Mode == AdvancedLOD.LODItem.HideMode.hidecontents)
            {
                R = lODItem.R.gameObject.GetComponentsInChildren<Renderer>();
                index = 0;
                while (index < R.Length)
                {
                    Rx = R[index];
                    if (Rx != lODItem.R)
                    {
                        ShaderHistory.Unhide(Rx.gameObject, this, false);
                    }
                    index++;
                }
            }
            else
            {
                R = lODItem.R.gameObject.GetComponentsInChildren<Renderer>();
                index = 0;
                while (index < R.Length)
                {
                    Rx = R[index];
                    ShaderHistory.Unhide(Rx.gameObject, this, false);
                    index++;
                }
            }
            Ix.LastRange = Distance;
            return;
        }
        // Example: LOD_2 (level 2) and LOD_1 (level 3) on one renderer are linked as 2 then 3. At
        // band 3 both entries set the level 3 mesh, at band 2 both set the level 2 mesh, and at
        // bands 0 and 1 both restore the original.
        if (Distance != Ix.LastRange)
        {
            if (Distance < Ix.CullLevel)
            {
                Material material = lODItem.InitialMaterial;
                Mesh originalModel = lODItem.OriginalModel;
                // Below this entry's level, the previous link's mesh is used when the band still
                // reaches that link's level; otherwise the original mesh and material return.
                if (lODItem.PreviousLOD != null && Distance >= lODItem.PreviousLOD.CullLevel)
                {
                    material = lODItem.PreviousLOD.LODMaterial;
                    originalModel = lODItem.PreviousLOD.LODModel;
                }
                Ix.R.GetComponent<MeshFilter>().sharedMesh = originalModel;
                DisplayModeBase.ChangedObject(Ix.R.gameObject);
                ShaderHistory.SetBaseMaterial(Ix.R.gameObject, material, false);
                // DMB must be set, and the renderer must be a MeshRenderer for this cast.
                DMB.QueueImmediateUpdate((MeshRenderer)Ix.R);
                Ix.LastRange = Distance;
            }
            else
            {
                Mesh lODModel = lODItem.LODModel;
                Material lODMaterial = lODItem.LODMaterial;
                // At or past this entry's level, the next link's mesh takes over once the band
                // reaches that link's level.
                if (Ix.NextLOD != null && Distance >= Ix.NextLOD.CullLevel)
                {
                    lODMaterial = lODItem.NextLOD.LODMaterial;
                    lODModel = lODItem.NextLOD.LODModel;
                }
                Ix.R.GetComponent<MeshFilter>().sharedMesh = lODModel;
                DisplayModeBase.ChangedObject(Ix.R.gameObject);
                ShaderHistory.SetBaseMaterial(Ix.R.gameObject, lODMaterial, false);
                DMB.QueueImmediateUpdate((MeshRenderer)Ix.R);
                Ix.LastRange = Distance;
            }
        }
    }

    private bool IsStandard(MeshRenderer R)
    {
        if (R.sharedMaterials[0].shader.name.Contains("Standard") || R.sharedMaterials[0].shader.name.Contains("Asset"))
        {
            return true;
        }
        return false;
    }

    public void UpdateLODMaterials()
    {
    }

    private void SphereChanged(CullingGroupEvent e)
    {
        GameObject sphereBase = LookupR[e.index];
        foreach (LODItem lOD in LODs)
        {
            if (lOD.Base == sphereBase)
            {
                LODChange(lOD, e.currentDistance);
                lOD.LastRange = e.currentDistance;
            }
        }
    }

    /// <summary>
    /// Per-frame driver. It handles a queued global refresh, rebuilds Bases after changes, then
    /// reassesses up to about 400 base groups in a rolling window. In long-distance replace mode it
    /// also writes queued particles. Skipped entirely while LODs is empty or Building is true.
    /// </summary>
    private void Update()
    {
        if (LODs.Count == 0)
        {
            return;
        }
        if (Building)
        {
            return;
        }
        if (QueueGlobalRefresh)
        {
            QueueGlobalRefresh = false;
            Debug.Log("Starting Global Refresh");
            // The global refresh measures plain distance from each base to the camera against
            // unscaled Thresholds, giving bands 0 to 3. Later sliced passes may move entries to
            // other bands.
            Instance.Cam = VRCameraState.Current;
            if (Instance.Cam != null)
            {
                foreach (LODItem lOD in Instance.LODs)
                {
                    int distance = 0;
                    if (Instance.LockDistance != -1)
                    {
                        distance = Instance.LockDistance;
                    }
                    else
                    {
                        float magnitude = (lOD.Base.transform.position - Instance.Cam.transform.position).magnitude;
                        if (magnitude > Instance.Thresholds.z)
                        {
                            distance = 3;
                        }
                        else if (magnitude > Instance.Thresholds.y)
                        {
                            distance = 2;
                        }
                        else if (magnitude > Instance.Thresholds.x)
                        {
                            distance = 1;
                        }
                    }
                    // Forces LODChange to act even when the computed band matches the stored one.
                    lOD.LastRange = 999;
                    Instance.LODChange(lOD, distance);
                }
            }
            Debug.Log("Finishing Global Refresh!");
        }
        if (Cam == null)
        {
            Cam = VRCameraState.Current;
        }
        // Cam must resolve to a camera by this point.
        Vector3 position = Cam.transform.position;
        if (ChangesMade)
        {
            Bases.Clear();
            foreach (LODItem lOD2 in LODs)
            {
                if (!Bases.ContainsKey(lOD2.Base))
                {
                    Bases.Add(lOD2.Base, new List<LODItem>());
                }
                Bases[lOD2.Base].Add(lOD2);
            }
            ChangesMade = false;
        }
        Vector3 scaledThresholds = Thresholds * DistanceScaling;
        // The window covers Bases indices from LastFrameEnd to frameEnd inclusive. Example with
        // 1000 bases: 0 to 400, then 400 to 800, then 800 to 999 with the next start reset to 0.
        // The index at each window edge is checked in two frames.
        int frameEnd = LastFrameEnd + 400;
        int nextStart = frameEnd;
        if (frameEnd > Bases.Count)
        {
            frameEnd = Bases.Count;
            nextStart = 0;
        }
        int changeCount = 0;
        int baseIndex = -1;
        foreach (KeyValuePair<GameObject, List<LODItem>> entry in Bases)
        {
            baseIndex++;
            if (baseIndex >= LastFrameEnd)
            {
                if (baseIndex > frameEnd)
                {
                    break;
                }
                LODItem lODItem = entry.Value[0];
                int range = 0;
                try
                {
                    // Squared camera distance divided by the squared size from GetSize, so larger
                    // objects keep detail farther away. Example: a size of 9 at 12 units gives 144
                    // / 9 = 16, which is band 1 with Thresholds (5, 25, 50) and scaling 1.
                    float scaledDistance = (lODItem.Base.transform.position - position).sqrMagnitude / lODItem.Sz;
                    if (scaledDistance > scaledThresholds.z)
                    {
                        range = 3;
                        // Band 4 needs a ratio beyond 25 times the far threshold, which is 1250
                        // with the example values. Sz is measured again and the ratio rechecked
                        // before band 4 is given.
                        if (LongDistance != LongDistanceMod.none && !PreventFalloff && scaledDistance > scaledThresholds.z * 25f)
                        {
                            lODItem.Sz = GetSize(lODItem.Base);
                            scaledDistance = (lODItem.Base.transform.position - position).sqrMagnitude / lODItem.Sz;
                            if (scaledDistance > scaledThresholds.z * 25f)
                            {
                                range = 4;
                            }
                        }
                    }
                    else if (scaledDistance > scaledThresholds.y)
                    {
                        range = 2;
                    }
                    else if (scaledDistance > scaledThresholds.x)
                    {
                        range = 1;
                    }
                }
                catch
                {
                }
                // Only the group's first entry is compared. When its band has changed, every entry
                // in the group goes through LODChange.
                if (lODItem.LastRange != range)
                {
                    foreach (LODItem item in entry.Value)
                    {
                        changeCount++;
                        LODChange(item, range);
                    }
                }
                lODItem.LastRange = range;
            }
        }
        if (Trim.Count > 0)
        {
            for (int i = 0; i < LODs.Count; i++)
            {
                foreach (MeshRenderer item2 in Trim)
                {
                    if (LODs[i].R == item2)
                    {
                        LODs.RemoveAt(i);
                        i--;
                        ChangesMade = true;
                        break;
                    }
                }
            }
        }
        LastFrameEnd = nextStart;
        if (LongDistance != LongDistanceMod.replace)
        {
            return;
        }
        if (ParticlesToAdd.Count > 0)
        {
            try
            {
                Debug.Log("Adding Particles: " + ParticlesToAdd.Count);
                int particleCount = Particles.particleCount;
                int count = ParticlesToAdd.Count;
                int added = 0;
                // The new array holds the existing particles followed by one per queued entry, and
                // SetParticles replaces the system's contents with it.
                ParticleSystem.Particle[] particles = new ParticleSystem.Particle[particleCount + count];
                List<Vector4> customData = new List<Vector4>();
                if (Particles.particleCount > 0)
                {
                    Particles.GetParticles(particles, Particles.particleCount, 0);
                    Particles.GetCustomParticleData(customData, ParticleSystemCustomData.Custom1);
                }
                foreach (LODItem particlesToAdd in ParticlesToAdd)
                {
                    Debug.Log("   Adding: " + particlesToAdd.UniqueID + " @ " + particleCount + added);
                    ParticleSystem.Particle particle = default(ParticleSystem.Particle);
                    particle.angularVelocity = 0f;
                    particle.angularVelocity3D = Vector3.zero;
                    particle.startColor = Color.white;
                    // A lifetime of 9999 keeps the particle alive. Its size and rotation follow
                    // the hidden object's world scale and rotation.
                    particle.remainingLifetime = 9999f;
                    particle.position = particlesToAdd.R.gameObject.transform.position;
                    particle.startSize3D = particlesToAdd.R.gameObject.transform.lossyScale;
                    particle.rotation3D = particlesToAdd.R.gameObject.transform.rotation.eulerAngles;
                    particle.velocity = Vector3.zero;
                    particle.axisOfRotation = Vector3.up;
                    particle.rotation = 0f;
                    customData.Add(new Vector4((float)particlesToAdd.UniqueID, 0f, 0f));
                    particles[particleCount + added] = particle;
                    added++;
                }
                Debug.Log("Assigning");
                Particles.SetParticles(particles);
                Debug.Log("Particle Assignment Complete: " + particles.Length + " / " + Particles.particleCount);
            }
            catch (Exception ex)
            {
                Debug.LogWarning(ex.Message + " / " + ex.StackTrace);
            }
        }
        // Both queues are emptied on every frame that reaches this point.
        ParticlesToAdd.Clear();
        ParticlesToDestroy.Clear();
    }

    /// <summary>
    /// One registration record under a base object; LODIndexes holds positions in LODs.
    /// </summary>
    private class BaseData
    {
        public List<int> LODIndexes = new List<int>();
        public List<int> Exceptions = new List<int>();
    }

    /// <summary>
    /// One LOD rule for a renderer. At or beyond CullLevel, the renderer is either hidden according
    /// to Mode or switched from OriginalModel and InitialMaterial to LODModel and LODMaterial. Mode
    /// defaults to replace, the first enum value.
    /// </summary>
    public class LODItem
    {
        public GameObject Base;
        public Renderer R;
        public Mesh OriginalModel;
        public Mesh LODModel;
        public Material InitialMaterial;
        public Material LODMaterial;
        public HideMode Mode;
        public LODItem PreviousLOD;
        public LODItem NextLOD;
        /// <summary>
        /// Band last applied by LODChange; 999 forces the next change.
        /// </summary>
        public int LastRange;
        public bool HideOverride;
        public int UniqueID;
        public static int MaxUniqueID;
        /// <summary>
        /// Squared bounds diagonal from GetSize, used as the divisor in Update's distance ratio.
        /// </summary>
        public float Sz = 1f;
        /// <summary>
        /// Lowest band at which the rule applies.
        /// </summary>
        public int CullLevel = 3;

        /// <summary>
        /// UniqueID comes from a static counter incremented on each construction, so entries made
        /// in one run get distinct ids.
        /// </summary>
        public LODItem()
        {
            UniqueID = MaxUniqueID++;
        }

        /// <summary>
        /// replace swaps mesh and material. hide, hidecontents and hidewithcontents hide the
        /// entry's own object, only its children, or both. distancehideonly is handled like
        /// hidewithcontents, and Register pairs it with cull level 4.
        /// </summary>
        public enum HideMode
        {
            replace,
            hide,
            hidecontents,
            hidewithcontents,
            distancehideonly
        }
    }

    public enum LODLevel
    {
        zero,
        near,
        medium,
        far
    }

    public enum LongDistanceMod
    {
        none,
        hide,
        replace
    }
}
