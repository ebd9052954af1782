/*
 * Keeps, for each GameObject, a stack of appearance overrides (shader, material, tint, hide, show)
 * that different MonoBehaviour origins add and remove. It resolves that stack onto the object's
 * MeshRenderer materials and shaders, its property-block colour and whether renderer and collider
 * are enabled. Static entry points pick the target objects, optionally expanded through FindParts,
 * and forward to the single Instance set in Start. Each Apply method creates a record when needed,
 * seeds it with a base entry that captures the renderer's current materials, adds or updates the
 * origin's entry, sorts it and calls ReapplyShader. While paused, ReapplyShader only queues
 * objects, and Update replays them later.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShaderHistory : MonoBehaviour
{
    /// <summary>
    /// Only when true does OrderRendering change render queues; OldReapplyShader also checks it
    /// before calling OrderRendering.
    /// </summary>
    public bool RenderQueueTweaking = false;
    /// <summary>
    /// Shader render queues at or above this value count as transparent in OrderRendering. With
    /// 2500, a queue of 3000 goes to the transparent band and a queue of 2000 to the opaque band
    /// that starts at 1000.
    /// </summary>
    public int TransparentOrderThreshold = 2500;

    /// <summary>
    /// Holds objects whose ReapplyShader call arrived while paused. It is used as a set, so every
    /// value is 1, and Update replays and clears it.
    /// </summary>
    public Dictionary<GameObject, int> PauseQueue = new Dictionary<GameObject, int>();

    /// <summary>
    /// Raised whenever Paused is set true and cleared by the next Update, whether or not updates
    /// have resumed by then.
    /// </summary>
    bool m_WasPaused = false;
    bool m_Paused = false;
    /// <summary>
    /// Objects already handled by OrderRendering; each one is re-ordered at most once for the
    /// lifetime of this component.
    /// </summary>
    List<GameObject> Ordered = new List<GameObject>();
    bool Transparent = false;
    int FinalValue = 0;
    /// <summary>
    /// Both static toggles go through Instance, so Start must have run first.
    /// </summary>
    public static void PauseUpdates()
    {
        Instance.Paused = true;
    }
    public static void ResumeUpdates()
    {
        Instance.Paused = false;
    }
    /// <summary>
    /// Setting true also raises m_WasPaused, and setting false leaves it alone. Because of this,
    /// the flush in Update depends on when these are called.
    /// </summary>
    public bool Paused
    {
        get { return m_Paused; }
        set
        {
            m_Paused = value;
            if (value)
            {
                m_WasPaused = true;
            }
        }
    }
    /// <summary>
    /// Per-object record: the cached renderer and collider, the sorted list of overrides, and the
    /// colour property name last written to the property block.
    /// </summary>
    private class ObjectShaderHistory
    {
        public MeshRenderer MR = null;
        public Collider Collider = null;
        /// <summary>
        /// Starts true and turns false the first time ReapplyShader finds no Collider; after that
        /// the lookup is skipped.
        /// </summary>
        public bool HasCollider = true;
        public List<ShaderHistoryItem> History = new List<ShaderHistoryItem>();
        /// <summary>
        /// Property name of the tint currently in the property block, or null when no tint applies.
        /// It lets ReapplyShader restore that property once no tint entry remains.
        /// </summary>
        public string TintKey = null;
    }

    public static ShaderHistory Instance;
    /// <summary>
    /// Every static method reads Instance; GetHistory is the only one that checks it for null.
    /// </summary>
    private void Start()
    {
        Instance = this;
    }
    private void Update()
    {
        // Queued objects are replayed only if this first Update after a pause request finds
        // updates already resumed, because m_WasPaused is cleared either way. A pause that lasts
        // across a frame therefore needs Paused set true again before resuming, or the queue is
        // not flushed.
        if (m_WasPaused)
        {
            if (!m_Paused)
            {
                // m_Paused is false here, so ReapplyShader applies at once instead of requeueing
                // into the dictionary being iterated.
                foreach (KeyValuePair<GameObject, int> KVP in PauseQueue)
                {
                    ReapplyShader(KVP.Key);
                }
                PauseQueue.Clear();
            }
            m_WasPaused = false;
        }
    }

    /// <summary>
    /// Override records keyed by GameObject. Records are created by the Apply methods; the lists
    /// inside may be emptied, but no key is removed.
    /// </summary>
    Dictionary<GameObject, ShaderHistory.ObjectShaderHistory> Histories = new Dictionary<GameObject, ObjectShaderHistory>();

    /// <summary>
    /// Returns 0 when there is no MeshFilter. Otherwise it hashes the shared mesh name, or the mesh
    /// property's name when no shared mesh is set, into the range MaterialHash produces.
    /// </summary>
    public static int GetMaterialHash(GameObject G)
    {
        MeshFilter MF = G.GetComponent<MeshFilter>();
        if (MF == null)
        {
            return 0;
        }
        if (MF.sharedMesh != null)
        {
            return ShaderHistoryItem.MaterialHash(MF.sharedMesh.name);
        }
        else
        {
            return ShaderHistoryItem.MaterialHash(MF.mesh.name);
        }
    }

    /// <summary>
    /// Gives every material on each child MeshRenderer a render queue made of a band (opaque or
    /// transparent) plus a hash of the matching mesh name. Materials of different meshes therefore
    /// sort apart within their band.
    /// </summary>
    public void OrderRendering(GameObject G)
    {
        if (RenderQueueTweaking)
        {
            if (Ordered.Contains(G))
            {
                return;
            }
            else
            {
                Ordered.Add(G);
                Transparent = false;
                // Renderers and filters are paired by index j, so the two arrays are expected to
                // line up. An exception from this pairing, such as running past the filters, is
                // swallowed, and FinalValue keeps its previous value.
                MeshFilter[] MRs = G.GetComponentsInChildren<MeshFilter>();
                MeshRenderer[] MRsR = G.GetComponentsInChildren<MeshRenderer>();
                int j = -1;
                int layer = -1;

                foreach (MeshRenderer M in MRsR)
                {
                    j++;
                    layer = M.sharedMaterials[0].shader.renderQueue;
                    // Example with threshold 2500: a shader queue of 2000 gives layer 1000, while
                    // a queue of 3000 gives layer 2500 and marks the object transparent.
                    if (layer < TransparentOrderThreshold)
                    {
                        layer = 1000;
                    }
                    else
                    {
                        layer = TransparentOrderThreshold;
                        Transparent = true;
                    }
                    try
                    {
                        if (MRs[j].sharedMesh != null)
                        {
                            // With layer 1000 and a mesh hash of 300, FinalValue is 1300; a
                            // transparent layer of 2500 with the same hash gives 2800.
                            FinalValue = layer + ShaderHistoryItem.MaterialHash(MRs[j].sharedMesh.name);
                        }
                        else
                        {
                            FinalValue = layer + ShaderHistoryItem.MaterialHash(MRs[j].mesh.name);
                        }
                    }
                    catch
                    {
                    }

                    if (Transparent)
                    {
                        // Hashes can be negative and push a transparent value below its band, so
                        // it is folded back in. Example: 2500 + (-1400) = 1100, which becomes 2500
                        // + (1100 % 400) = 2800.
                        if (FinalValue < TransparentOrderThreshold)
                        {
                            FinalValue = TransparentOrderThreshold + (FinalValue % 400);
                        }
                    }
                    else
                    {
                        // Opaque values are kept below the threshold and above zero. 1000 +
                        // (-1200) = -200 becomes 1, while 1000 + 1499 = 2499 is left as it is.
                        if (FinalValue > TransparentOrderThreshold)
                        {
                            FinalValue -= TransparentOrderThreshold;
                        }
                        if (FinalValue < 0)
                        {
                            FinalValue = 1;
                        }
                    }

                    for (int i = 0; i < M.sharedMaterials.Length; i++)
                    {
                        try
                        {
                            if (MRs[j].sharedMesh != null)
                            {
                                // Both branches set the same queue. Writing through
                                // sharedMaterials changes the material objects themselves, so
                                // every renderer sharing them is affected.
                                M.sharedMaterials[i].renderQueue = FinalValue;
                            }
                            else
                            {
                                M.sharedMaterials[i].renderQueue = FinalValue;
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Walks up the parent chain until an Identity component is found and returns null if none is.
    /// It stops at the root, or on reaching an object named "Dynamic Object Base", whose own
    /// Identity is not checked.
    /// </summary>
    public static Identity GetIdentityFor(GameObject G)
    {
        Identity Ident = G.GetComponent<Identity>();
        while (Ident == null)
        {
            if ((G == null) || (G.transform.parent == null))
            {
                break;
            }
            G = G.transform.parent.gameObject;
            if (G == null || G.name == "Dynamic Object Base")
            {
                break;
            }
            Ident = G.GetComponent<Identity>();

        }
        return Ident;
    }

    public static void ForceReapply()
    {
    }

    /// <summary>
    /// Only objects already present in Histories are reapplied; other objects are ignored.
    /// </summary>
    public static void ForceReapply(GameObject G)
    {
        if (Instance.Histories.ContainsKey(G))
        {
            Instance.ReapplyShader(G);
        }
    }
    /// <summary>
    /// Strips every entry added by Origin from every tracked object and reapplies the objects that
    /// changed. After each RemoveAt, i is stepped back so the element shifted into that slot is
    /// still examined.
    /// </summary>
    public static void RemoveAllHistoryFor(MonoBehaviour Origin)
    {
        foreach (KeyValuePair<GameObject, ObjectShaderHistory> KVP in Instance.Histories)
        {
            bool InList = false;
            for (int i = 0; i < KVP.Value.History.Count; i++)
            {
                if (KVP.Value.History[i].Origin == Origin)
                {
                    KVP.Value.History.RemoveAt(i);
                    i--;
                    InList = true;
                }
            }
            if (InList)
            {
                Instance.ReapplyShader(KVP.Key);
            }
        }
    }

    /// <summary>
    /// Returns null before Start has set Instance or when the object is untracked. Otherwise it
    /// returns a new array holding the same item references.
    /// </summary>
    public static ShaderHistoryItem[] GetHistory(GameObject G)
    {
        if (Instance == null)
        {
            return null;
        }
        return Instance.GetShaderHistory(G);
    }
    /// <summary>
    /// Removes B's entries from G or its parts. Unlike Remove, it does nothing at all when
    /// FindParts returns null.
    /// </summary>
    public static void Unassign(GameObject G, MonoBehaviour B, bool Children = true)
    {
        GameObject[] Objects = null;
        if (Children)
        {
            Objects = FindParts(G, false);
        }
        else
        {
            Objects = new GameObject[] { G };
        }
        if (Objects == null)
        {
            return;
        }
        foreach (GameObject O in Objects)
        {
            Instance.RemoveItem(O, B);
        }
    }
    /// <summary>
    /// Adds a shader override to each target and returns the targets, or null when FindParts yields
    /// nothing.
    /// </summary>
    public static GameObject[] AssignShader(GameObject G, Shader S, MonoBehaviour Origin, bool Collidable = true, int Priority = 0, bool Children = true)
    {
        GameObject[] Objects = null;
        if (Children)
        {
            Objects = FindParts(G, false);
        }
        else
        {
            Objects = new GameObject[] { G };
        }
        if (Objects == null)
        {
            return null;
        }
        foreach (GameObject O in Objects)
        {
            Instance.ApplyShader(O, S, Origin, Priority);
        }
        return Objects;
    }
    /// <summary>
    /// A null G is ignored. Unlike AssignShader, a null result from FindParts falls back to tinting
    /// G itself.
    /// </summary>
    public static void AssignColour(GameObject G, Color C, MonoBehaviour Origin, int Priority = 0, bool Children = true)
    {
        if (G == null)
        {
            return;
        }
        if (Children)
        {
            GameObject[] Objects = null;
            Objects = FindParts(G, false);
            if (Objects == null)
            {
                Instance.ApplyColor(G, C, Origin, Priority);
                return;
            }
            foreach (GameObject O in Objects)
            {
                Instance.ApplyColor(O, C, Origin, Priority);
            }
        }
        else
        {
            Instance.ApplyColor(G, C, Origin, Priority);
        }
    }

    /// <summary>
    /// Hide and Show default to priority 1, so they rank above overrides added at the default
    /// priority 0.
    /// </summary>
    public static GameObject[] Hide(GameObject G, MonoBehaviour Origin, bool Children = true, int Priority = 1)
    {
        GameObject[] Objects = null;
        if (Children)
        {
            Objects = FindParts(G, false);
        }
        else
        {
            Objects = new GameObject[] { G };
        }
        if (Objects == null)
        {
            return null;
        }
        foreach (GameObject O in Objects)
        {
            Instance.ApplyHide(O, Origin, Priority);
        }
        return Objects;
    }

    public static GameObject[] Show(GameObject G, MonoBehaviour Origin, bool Children = true, int Priority = 1)
    {
        GameObject[] Objects = null;
        if (Children)
        {
            Objects = FindParts(G, false);
        }
        else
        {
            Objects = new GameObject[] { G };
        }
        if (Objects == null)
        {
            return null;
        }
        foreach (GameObject O in Objects)
        {
            Instance.ApplyShow(O, Origin, Priority);
        }
        return Objects;
    }

    /// <summary>
    /// Removes Origin's hide entry from each target through RemoveHide, which re-enables the
    /// collider wherever an entry was removed.
    /// </summary>
    public static GameObject[] Unhide(GameObject G, MonoBehaviour Origin, bool Children = true)
    {
        GameObject[] Objects = null;
        if (Children)
        {
            Objects = FindParts(G, false);
        }
        else
        {
            Objects = new GameObject[] { G };
        }
        if (Objects == null)
        {
            return null;
        }
        foreach (GameObject O in Objects)
        {
            Instance.RemoveHide(O, Origin);
        }
        return Objects;
    }
    /// <summary>
    /// Removes all of Origin's entries and falls back to G alone when FindParts returns null.
    /// </summary>
    public static void Remove(GameObject G, MonoBehaviour Origin, bool Children = true)
    {
        if (G == null)
        {
            return;
        }
        if (Children)
        {
            GameObject[] Objects = null;
            Objects = FindParts(G, false);
            if (Objects == null)
            {
                Instance.RemoveItem(G, Origin);
                return;
            }
            foreach (GameObject O in Objects)
            {
                Instance.RemoveItem(O, Origin);
            }
        }
        else
        {
            Instance.RemoveItem(G, Origin);
        }
    }

    /// <summary>
    /// Forwards to ApplyMaterial. Passing Shared true marks the material as not owned, so
    /// RemoveItem never collects it for destruction.
    /// </summary>
    public static void AssignMaterial(GameObject G, Material S, MonoBehaviour Origin, bool Collidable = true, int Priority = 0, bool Children = true, bool Shared = false)
    {
        if (G == null)
        {
            return;
        }
        if (Children)
        {
            GameObject[] Objects = null;
            Objects = FindParts(G, false);
            if (Objects == null)
            {
                Instance.ApplyMaterial(G, S, Origin, Priority, Shared, Collidable);
                return;
            }
            foreach (GameObject O in Objects)
            {
                Instance.ApplyMaterial(O, S, Origin, Priority, Shared, Collidable);
            }
        }
        else
        {
            Instance.ApplyMaterial(G, S, Origin, Priority, Shared, Collidable);
        }
    }


    /// <summary>
    /// The override entry points (Assign, Hide, Show, Unhide, Remove, Unassign) pass FindIdentity
    /// false. The base-material updates and UnassignShader pass true.
    /// </summary>
    public static GameObject[] FindParts(GameObject G, bool FindIdentity = true)
    {
        return Identity.GetObjectsUnder(G, FindIdentity);
    }

    /// <summary>
    /// Unlike Remove, this looks for a ShaderHistory component on each target and removes Origin's
    /// entries through it, skipping targets that lack one. It then logs G's name, so G must not be
    /// null.
    /// </summary>
    public static GameObject[] UnassignShader(GameObject G, MonoBehaviour Origin, bool Children = true)
    {
        GameObject[] Objects = null;
        if (Children)
        {
            Objects = FindParts(G, true);
        }
        else
        {
            Objects = new GameObject[] { G };
        }
        if (Objects == null)
        {
            return null;
        }
        foreach (GameObject O in Objects)
        {
            ShaderHistory SH = O.GetComponent<ShaderHistory>();
            if (SH != null)
            {
                SH.RemoveItem(O, Origin);
            }
        }
        Debug.Log("Unassigning Shader From " + G.name);
        return Objects;
    }

    /// <summary>
    /// Returns null for untracked objects; otherwise a snapshot of the list in its current sorted
    /// order.
    /// </summary>
    public ShaderHistoryItem[] GetShaderHistory(GameObject G)
    {
        H = null;
        if (Histories.TryGetValue(G, out H) == false)
        {
            return null;
        }
        return H.History.ToArray();
    }
    /// <summary>
    /// True only when the record has at least two entries and Origin owns the first, highest-ranked
    /// one. With no record, or with a single entry, the caller's Default is returned.
    /// </summary>
    public bool IsActive(GameObject G, MonoBehaviour Origin, bool Default = true)
    {
        H = null;
        if (Histories.TryGetValue(G, out H) == false)
        {
            return Default;
        }
        if (H.History.Count <= 1)
        {
            return Default;
        }
        if (H.History != null && H.History.Count > 1 && H.History[0].Origin == Origin)
        {
            return true;
        }
        return false;
    }
    /// <summary>
    /// Like IsActive, but true when Origin owns any entry. A lone base entry still yields Default.
    /// </summary>
    public bool IsInHistory(GameObject G, MonoBehaviour Origin, bool Default = true)
    {
        H = null;
        if (Histories.TryGetValue(G, out H) == false)
        {
            return Default;
        }
        if (H.History.Count <= 1)
        {
            return Default;
        }

        foreach (ShaderHistoryItem S in H.History)
        {
            if (Origin == S.Origin)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// When the record is empty, it is seeded with a base entry that has no origin, priority -999
    /// and Shared true. That entry captures the renderer's current materials so ReapplyShader can
    /// put them back later.
    /// </summary>
    public void ApplyShader(GameObject G, Shader S, MonoBehaviour Origin, int Priority)
    {
        H = null;
        // The record is added before the renderer check, so an object without a MeshRenderer still
        // gets an empty record.
        if (Histories.TryGetValue(G, out H) == false)
        {
            H = new ObjectShaderHistory();
            Histories.Add(G, H);
        }
        MeshRenderer MR = G.GetComponent<MeshRenderer>();
        if (MR == null)
        {
            return;
        }
        if (H.History.Count == 0)
        {
            ShaderHistoryItem F = new ShaderHistoryItem(null, MR);
            F.Priority = -999;
            F.Shared = true;
            H.History.Add(F);
        }
        // Each call appends a new entry even if Origin already has one. The shader constructor
        // captures the renderer's own material instances and pairs every slot with S.
        ShaderHistoryItem HistoryItem = new ShaderHistoryItem(Origin, MR, S);
        HistoryItem.Priority = Priority;
        H.History.Add(HistoryItem);
        // Sorting keeps the highest Priority first, with ties broken by kind; see CompareTo.
        H.History.Sort();
        ReapplyShader(G);


    }
    public void ApplyColor(GameObject G, Color C, MonoBehaviour Origin, int Priority)
    {
        H = null;
        if (Histories.TryGetValue(G, out H) == false)
        {
            H = new ObjectShaderHistory();
            Histories.Add(G, H);
        }
        MeshRenderer MR = G.GetComponent<MeshRenderer>();
        if (MR == null)
        {
            return;
        }
        if (H.History.Count == 0)
        {
            ShaderHistoryItem F = new ShaderHistoryItem(null, MR);
            F.Priority = -999;
            F.Shared = true;
            H.History.Add(F);
        }
        // An origin keeps a single tint entry; when it is found, its colour and priority are
        // updated in place.
        bool Changed = false;
        foreach (ShaderHistoryItem SHI in H.History)
        {
            if (SHI.Origin == Origin)
            {
                if (SHI.Class == ShaderHistoryItem.ShaderHistoryType.tint)
                {
                    SHI.Tint = C;
                    SHI.Priority = Priority;
                    Changed = true;
                    break;
                }
            }
        }
        if (!Changed)
        {
            ShaderHistoryItem HistoryItem = new ShaderHistoryItem(Origin, MR, C);
            HistoryItem.Priority = Priority;
            HistoryItem.Tint = C;
            HistoryItem.Materials = null;
            HistoryItem.Shaders = null;
            HistoryItem.Class = ShaderHistoryItem.ShaderHistoryType.tint;
            H.History.Add(HistoryItem);
        }
        H.History.Sort();
        ReapplyShader(G);
    }

    /// <summary>
    /// Hides the object for Origin, disables its collider and destroys its Rigidbody. If the same
    /// origin has a show entry, that entry becomes a hide and keeps its priority.
    /// </summary>
    public void ApplyHide(GameObject G, MonoBehaviour Origin, int Priority)
    {
        H = null;
        if (Histories.TryGetValue(G, out H) == false)
        {
            H = new ObjectShaderHistory();
            Histories.Add(G, H);
        }
        MR = G.GetComponent<MeshRenderer>();
        if (MR == null)
        {
            return;
        }
        if (H.History.Count == 0)
        {
            ShaderHistoryItem F = new ShaderHistoryItem(null, MR);
            F.Priority = -999;
            F.Shared = true;
            H.History.Add(F);
        }

        bool Changed = false;
        foreach (ShaderHistoryItem SHI in H.History)
        {
            if (SHI.Origin == Origin)
            {
                if (SHI.Class == ShaderHistoryItem.ShaderHistoryType.hide)
                {
                    Changed = true;
                    break;
                }
                else if (SHI.Class == ShaderHistoryItem.ShaderHistoryType.show)
                {
                    SHI.Class = ShaderHistoryItem.ShaderHistoryType.hide;
                    Changed = true;
                    break;
                }
            }
        }
        if (!Changed)
        {
            // The fresh item's Priority is still the default 0. A request with Priority 0
            // therefore returns here without adding anything or touching the collider.
            ShaderHistoryItem HistoryItem = new ShaderHistoryItem(Origin);
            if (HistoryItem.Priority == Priority)
            {
                return;
            }
            HistoryItem.Priority = Priority;
            HistoryItem.Class = ShaderHistoryItem.ShaderHistoryType.hide;
            H.History.Add(HistoryItem);
        }

        Collider C = G.GetComponent<Collider>();
        if (C != null)
        {
            C.enabled = false;
        }

        Rigidbody RB = G.GetComponent<Rigidbody>();
        if (RB != null)
        {
            // The Rigidbody is destroyed rather than disabled. ApplyShow adds a kinematic one back
            // when the first entry recorded Rigid.
            Destroy(RB);
        }

        H.History.Sort();
        ReapplyShader(G);
    }

    /// <summary>
    /// Removes only the first hide entry from Origin, re-enables the collider and reapplies. Hides
    /// from other origins remain, so the object can stay hidden.
    /// </summary>
    public void RemoveHide(GameObject G, MonoBehaviour Origin)
    {
        H = null;
        if (Histories.TryGetValue(G, out H) == false)
        {
            return;
        }
        if (H.History.Count == 0)
        {
            return;
        }
        MeshRenderer MR = G.GetComponent<MeshRenderer>();
        if (MR == null)
        {
            return;
        }

        bool Changed = false;
        int i = -1;
        foreach (ShaderHistoryItem SHI in H.History)
        {
            i++;
            if (SHI.Class == ShaderHistoryItem.ShaderHistoryType.hide && SHI.Origin == Origin)
            {
                Changed = true;
                break;
            }
        }

        if (Changed)
        {
            H.History.RemoveAt(i);
            Collider C = MR.gameObject.GetComponent<Collider>();
            if (C != null)
            {
                C.enabled = true;
            }
            H.History.Sort();
            ReapplyShader(G);
            return;
        }
        else
        {
            return;
        }

    }

    /// <summary>
    /// Returns at once for untracked objects. Origin's own hide entries become show entries, while
    /// hides from other origins decide whether this show wins by comparing their priority with
    /// Priority.
    /// </summary>
    public void ApplyShow(GameObject G, MonoBehaviour Origin, int Priority)
    {
        H = null;
        if (Histories.TryGetValue(G, out H) == false)
        {
            return;
        }
        Collider C = G.GetComponent<Collider>();
        if (C != null)
        {
            C.enabled = true;
        }
        // After sorting, History[0] is the highest-ranked entry. If it recorded a Rigidbody, one
        // is restored as kinematic, gravity-free and massless.
        if (H.History.Count > 0 && H.History[0].Rigid)
        {
            Rigidbody RB = G.GetComponent<Rigidbody>();
            if (RB == null)
            {
                RB = G.AddComponent<Rigidbody>();
            }
            RB.isKinematic = true;
            RB.useGravity = false;
            RB.mass = 0;
        }
        MeshRenderer MR = G.GetComponent<MeshRenderer>();
        if (MR == null)
        {
            return;
        }
        if (H.History.Count == 0)
        {
            ShaderHistoryItem F = new ShaderHistoryItem(null, MR);
            F.Priority = -999;
            F.Shared = true;
            H.History.Add(F);
        }
        bool Changed = false;

        int RemovalPoint = -1;
        int j = -1;
        // Starts at -999 and takes the priority of each other origin's hide in list order, so the
        // last one seen, the lowest-ranked, remains. It becomes -1000 only when an own hide is met
        // while the value is 0; that stops further updates and later counts as no competing hide.
        int AlternativeHide = -999;
        foreach (ShaderHistoryItem SHI in H.History)
        {
            j++;
            if (SHI.Class == ShaderHistoryItem.ShaderHistoryType.hide)
            {
                if (SHI.Origin != Origin)
                {
                    Changed = true;
                    if (AlternativeHide > -1000)
                    {
                        AlternativeHide = SHI.Priority;
                    }
                }
                if (SHI.Origin == Origin)
                {
                    SHI.Class = ShaderHistoryItem.ShaderHistoryType.show;
                    if (AlternativeHide == 0)
                    {
                        AlternativeHide = -1000;
                    }
                    RemovalPoint = j;
                }
            }
        }

        // With no other origin hiding, Origin's converted entry is removed, and the renderer and
        // collider are re-enabled directly.
        if (!Changed)
        {
            if (RemovalPoint != -1)
            {
                H.History.RemoveAt(RemovalPoint);
            }
            MR.enabled = true;
            Collider col = MR.gameObject.GetComponent<Collider>();
            if (col != null)
            {
                col.enabled = true;
            }
            H.History.Sort();
            ReapplyShader(G);
            return;
        }
        else
        {
            ShaderHistoryItem HistoryItem = null;
            if (RemovalPoint != -1)
            {
                HistoryItem = H.History[RemovalPoint];
                HistoryItem.Priority = Priority;
            }
            else
            {
                HistoryItem = new ShaderHistoryItem(Origin);
                HistoryItem.Priority = Priority;
                HistoryItem.Class = ShaderHistoryItem.ShaderHistoryType.show;
                H.History.Add(HistoryItem);
            }
            H.History.Sort();

            // Example: another origin hides at priority 1 and this show uses priority 2.
            // AlternativeHide is 1, below 2, so the renderer is enabled; with a hide at 3 and a
            // show at 2 it is disabled.
            if (AlternativeHide == -1000 || AlternativeHide < Priority)
            {
                MR.enabled = true;
                Collider col = this.gameObject.GetComponent<Collider>();
                if (col != null)
                {
                    col.enabled = true;
                }
            }
            else
            {
                if (AlternativeHide >= Priority)
                {
                    MR.enabled = false;
                    Collider col = this.gameObject.GetComponent<Collider>();
                    if (col != null)
                    {
                        col.enabled = false;
                    }
                }
            }
            H.History.Sort();
            ReapplyShader(G);
        }
    }
    /// <summary>
    /// The colour comes from the material's _Color, else its _TintColor, else white, and is stored
    /// as the entry's Tint.
    /// </summary>
    public void ApplyMaterial(GameObject G, Material M, MonoBehaviour Origin, int Pri, bool Shared = false, bool Collidable = false)
    {
        H = null;
        if (Histories.ContainsKey(G) == false)
        {
            H = new ObjectShaderHistory();
            Histories.Add(G, H);
        }
        else
        {
            H = Histories[G];
        }
        MeshRenderer MR = G.GetComponent<MeshRenderer>();
        if (MR == null)
        {
            return;
        }
        if (H.History.Count == 0)
        {
            ShaderHistoryItem F = new ShaderHistoryItem(null, MR);
            F.Priority = -999;
            F.Shared = true;
            H.History.Add(F);
        }

        Color C = Color.white;
        if (M.HasProperty("_Color"))
        {
            C = M.color;
        }
        else if (M.HasProperty("_TintColor"))
        {
            C = M.GetColor("_TintColor");
        }

        foreach (ShaderHistoryItem SHI in H.History)
        {
            // An entry of this origin whose Class is material is refreshed in place: every slot
            // becomes M and every shader M's shader. Its Priority stays as it was, so Pri applies
            // only to new entries.
            if (SHI.Origin == Origin)
            {
                if (SHI.Class == ShaderHistoryItem.ShaderHistoryType.material)
                {
                    SHI.Update(MR, M);
                    SHI.Tint = C;
                    SHI.Collidable = Collidable;
                    H.History.Sort();
                    ReapplyShader(G);
                    return;
                }
            }
        }

        // The four-argument constructor fills every slot with M. ApplyMaterial then overwrites
        // Tint and Shared with its own values.
        ShaderHistoryItem HistoryItem = new ShaderHistoryItem(Origin, MR, M, Shared);
        HistoryItem.Priority = Pri;
        HistoryItem.Tint = C;
        HistoryItem.Shared = Shared;
        HistoryItem.Collidable = Collidable;
        H.History.Add(HistoryItem);
        H.History.Sort();
        ReapplyShader(G);


    }
    /// <summary>
    /// The last, lowest-ranked entry, normally the priority -999 base, takes the renderer's current
    /// shared materials. Untracked objects and empty records are ignored.
    /// </summary>
    public void UpdateObjectBaseMaterials(GameObject G)
    {
        ObjectShaderHistory OSH = null;
        if (Histories.TryGetValue(G, out OSH) == false)
        {
            return;
        }
        if (OSH.History.Count == 0)
        {
            return;
        }
        ShaderHistoryItem S = OSH.History[OSH.History.Count - 1];
        MeshRenderer MR = G.GetComponent<MeshRenderer>();
        if (MR != null)
        {
            S.Materials = MR.sharedMaterials;
            ReapplyShader(G);
        }


    }

    /// <summary>
    /// Replaces every material slot with M. The change goes straight to the renderer when the
    /// object is untracked or has at most one entry; otherwise it goes to the lowest-ranked entry,
    /// so the new material stays underneath any overrides.
    /// </summary>
    public void SetObjectBaseMaterials(GameObject G, Material M)
    {
        ObjectShaderHistory OSH = null;
        if (Histories.TryGetValue(G, out OSH) == false)
        {
            MeshRenderer MRB = G.GetComponent<MeshRenderer>();
            Material[] N = new Material[MRB.sharedMaterials.Length];
            for (int i = 0; i < N.Length; i++)
            {
                N[i] = M;
            }
            MRB.sharedMaterials = N;
            return;
        }
        // With two or more entries, the lowest-ranked entry's slot count is reused. ReapplyShader
        // then shows M wherever no higher-ranked entry supplies materials.
        if (OSH.History.Count > 1)
        {
            ShaderHistoryItem S = OSH.History[OSH.History.Count - 1];
            Material[] Ms = new Material[S.Materials.Length];
            for (int i = 0; i < S.Materials.Length; i++)
            {
                Ms[i] = M;
            }
            S.Materials = Ms;
            ReapplyShader(G);
            return;
        }
        MeshRenderer MR = G.GetComponent<MeshRenderer>();
        Material[] X = new Material[MR.sharedMaterials.Length];
        for (int i = 0; i < X.Length; i++)
        {
            X[i] = M;
        }
        MR.sharedMaterials = X;

    }

    /// <summary>
    /// Changes the shader of the base materials. When the object is untracked or its record is
    /// empty, this happens directly on the renderer's shared materials; otherwise it happens on the
    /// lowest-ranked entry's materials, followed by a reapply.
    /// </summary>
    public void UpdateObjectBaseShader(GameObject G, Shader S)
    {

        ObjectShaderHistory OSH = null;
        if (Histories.TryGetValue(G, out OSH) == false)
        {
            MeshRenderer MR = G.GetComponent<MeshRenderer>();
            if (MR == null)
            {
                return;
            }
            for (int j = 0; j < MR.sharedMaterials.Length; j++)
            {
                // Setting shader on a shared material changes that material itself, so every
                // renderer using it sees the new shader.
                MR.sharedMaterials[j].shader = S;
            }
            return;
        }

        if (OSH.History.Count != 0)
        {
            // Exceptions, such as a null slot, are swallowed, and ReapplyShader still runs.
            try
            {
                ShaderHistoryItem Item = OSH.History[OSH.History.Count - 1];
                if (Item.Materials != null)
                {
                    for (int j = 0; j < Item.Materials.Length; j++)
                    {
                        Item.Materials[j].shader = S;
                    }
                }
            }
            catch
            {
            }

            ReapplyShader(G);

            return;


        }




        MeshRenderer MRA = G.GetComponent<MeshRenderer>();
        if (MRA == null)
        {
            return;
        }

        for (int i = 0; i < MRA.sharedMaterials.Length; i++)
        {
            MRA.sharedMaterials[i].shader = S;
        }


    }


    /// <summary>
    /// Unlike the override entry points, Children defaults to false here and parts are found with
    /// FindIdentity true.
    /// </summary>
    public static void SetBaseMaterial(GameObject G, Material M, bool Children = false)
    {
        GameObject[] Objects = null;

        if (Children)
        {
            Objects = FindParts(G, true);
        }
        else
        {
            Objects = new GameObject[] { G };
        }
        if (Objects == null)
        {
            return;
        }
        foreach (GameObject O in Objects)
        {
            Instance.SetObjectBaseMaterials(O, M);
        }


    }

    public static void UpdateBaseMaterials(GameObject G, bool Children = false, bool doTranslucencyShift = false)
    {
        GameObject[] Objects = null;

        if (Children)
        {
            Objects = FindParts(G, true);
        }
        else
        {
            Objects = new GameObject[] { G };
        }
        if (Objects == null)
        {
            return;
        }
        foreach (GameObject O in Objects)
        {
            Instance.UpdateObjectBaseMaterials(O);
            // OrderRendering acts only when RenderQueueTweaking is on, and only once per object.
            if (doTranslucencyShift) Instance.OrderRendering(O);
        }


    }
    public static void UpdateBaseShader(GameObject G, Shader S, bool Children = false)
    {
        GameObject[] Objects = null;

        if (Children)
        {
            Objects = FindParts(G, true);
        }
        else
        {
            Objects = new GameObject[] { G };
        }
        if (Objects == null)
        {
            return;
        }
        foreach (GameObject O in Objects)
        {
            Instance.UpdateObjectBaseShader(O, S);
        }


    }

    public static bool ShaderInStack(GameObject G, Shader S)
    {
        return Instance.IsShaderInStack(G, S);
    }


    /// <summary>
    /// Scans every entry and compares shader names, not references, so a different Shader object
    /// with the same name counts as present. Entries without a Shaders array, such as tints and
    /// hide or show markers, are skipped.
    /// </summary>
    public bool IsShaderInStack(GameObject Gv, Shader Shd)
    {
        ObjectShaderHistory OSH = null;

        if (Histories.TryGetValue(Gv, out OSH) == false)
        {
            return false;
        }

        for (int i = OSH.History.Count - 1; i >= 0; i--)
        {
            if (OSH.History[i].Shaders != null)
            {
                foreach (Shader S in OSH.History[i].Shaders)
                {
                    if (S.name.Equals(Shd.name))
                    {
                        return true;
                    }
                }
            }

        }

        return false;

    }

    /// <summary>
    /// Removes all of Origin's entries from G and clears their arrays. A null Origin is ignored, so
    /// the base entry, whose origin is null, is never removed this way.
    /// </summary>
    public void RemoveItem(GameObject G, MonoBehaviour Origin)
    {

        if (Origin == null)
        {
            return;
        }
        ObjectShaderHistory OSH = null;

        if (Histories.ContainsKey(G) == false)
        {
            return;
        }
        OSH = Histories[G];
        bool Removed = false;


        List<Material> MaterialsToDelete = new List<Material>();

        // Walking backwards lets RemoveAt run without skipping the element that shifts down.
        for (int i = OSH.History.Count - 1; i >= 0; i--)
        {
            if (OSH.History[i].Origin == Origin)
            {
                ShaderHistoryItem ToDelete = OSH.History[i];
                if (ToDelete.Materials != null)
                {
                    for (int j = 0; j < ToDelete.Materials.Length; j++)
                    {
                        // Materials of entries not marked Shared are collected, then destroyed
                        // only after the renderer has been reapplied.
                        if (!ToDelete.Shared)
                        {
                            MaterialsToDelete.Add(ToDelete.Materials[j]);
                        }
                        ToDelete.Materials[j] = null;
                    }
                }
                ToDelete.Materials = null;
                if (ToDelete.Shaders != null)
                {
                    for (int j = 0; j < ToDelete.Shaders.Length; j++)
                    {
                        ToDelete.Shaders[j] = null;
                    }
                    ToDelete.Shaders = null;
                }
                OSH.History.RemoveAt(i);
                Removed = true;

            }
        }

        if (Removed)
        {
            OSH.History.Sort();
            ReapplyShader(G);
        }



        // When exactly one entry remains and updates are not paused, its arrays are cleared, the
        // list is emptied and AdvancedLOD.Refresh is called for G.
        if (OSH.History.Count == 1 && !m_Paused)
        {
            ShaderHistoryItem ObjectBase = OSH.History[0];
            if (ObjectBase.Materials != null)
            {
                for (int i = 0; i < ObjectBase.Materials.Length; i++)
                {
                    ObjectBase.Materials[i] = null;
                }
            }
            ObjectBase.Materials = null;
            if (ObjectBase.Shaders != null)
            {
                for (int i = 0; i < ObjectBase.Shaders.Length; i++)
                {
                    ObjectBase.Shaders[i] = null;
                }
            }
            ObjectBase.Shaders = null;
            OSH.History.Clear();
            AdvancedLOD.Refresh(G);
        }

        // Only collected materials whose name contains "instance" are destroyed; the others are
        // left in place.
        foreach (Material Mx in MaterialsToDelete)
        {
            if (Mx.name.Contains("instance"))
            {
                DestroyImmediate(Mx);
            }
        }
    }

    /// <summary>
    /// Resolves the sorted list onto the renderer in stages. First the first hide or show sets
    /// visibility. Then a walk from the lowest-ranked entry up picks materials, shaders and tint,
    /// with higher-ranked entries overwriting lower ones. Last, the tint goes into the property
    /// block.
    /// </summary>
    public void ReapplyShader(GameObject G)
    {
        IsVisible = true;
        // While paused the object is only queued; Update replays it after resuming.
        if (m_Paused)
        {
            if (PauseQueue.ContainsKey(G) == false)
            {
                PauseQueue[G] = 1;
            }
            return;
        }
        if (MPB == null)
        {
            MPB = new MaterialPropertyBlock();
        }
        H = null;

        if (Histories.TryGetValue(G, out H) == false)
        {
            return;
        }
        if (H.MR == null)
        {
            H.MR = G.GetComponent<MeshRenderer>();
            if (H.MR == null)
            {
                return;
            }
        }
        MR = H.MR;

        // An empty record drops any property block, so a tint written earlier disappears.
        if (H.History == null || H.History.Count == 0)
        {
            MR.SetPropertyBlock(null);
            return;
        }
        // If the lowest-ranked entry is a hide, the renderer is disabled and nothing else,
        // including the collider, is changed.
        if (H.History[H.History.Count - 1].Class == ShaderHistoryItem.ShaderHistoryType.hide)
        {
            MR.enabled = false;
            return;
        }
        DisplayModeBase.MarkDirty(G);

        // The first hide or show in sorted order decides visibility. With neither present,
        // IsVisible keeps the true set at the top.
        for (indx = 0; indx < H.History.Count; indx++)
        {
            if (H.History[indx].Class == ShaderHistoryItem.ShaderHistoryType.hide)
            {
                IsVisible = false;
                break;
            }
            else if (H.History[indx].Class == ShaderHistoryItem.ShaderHistoryType.show)
            {
                IsVisible = true;
                break;
            }
        }

        if (!IsVisible)
        {
            // The collider is looked up once and cached; HasCollider false stops any further
            // lookups.
            if (H.Collider == null)
            {
                if (H.HasCollider)
                {
                    H.Collider = G.GetComponent<Collider>();
                }
                if (H.Collider == null)
                {
                    H.HasCollider = false;
                }

            }


            if (H.Collider != null && H.Collider.enabled)
            {
                H.Collider.enabled = false;
            }
            MR.enabled = false;
            return;

        }
        else
        {
            MR.enabled = true;

            if (H.Collider != null && !H.Collider.enabled)
            {
                H.Collider.enabled = true;
            }
        }

        // Example: [B material at 5, A tint at 0, base at -999] is visited base, A, B. The base
        // sets materials, A sets the tint, then B replaces the materials and clears the tint, so B
        // shows untinted. With A at 10 instead, A is visited last and its tint stays.
        for (indx = H.History.Count - 1; indx >= 0; indx--)
        {
            SHI = H.History[indx];

            // Hide and show entries reach the else branch with no arrays, so they change nothing
            // here.
            if (H.History[indx].Class == ShaderHistoryItem.ShaderHistoryType.tint)
            {
                ChosenColour = H.History[indx].Tint;
                ApplyColour = true;
            }
            else
            {
                if (SHI.Shaders != null)
                {
                    ChosenShaders = SHI.Shaders;

                }
                if (SHI.Materials != null)
                {
                    ChosenMaterials = SHI.Materials;
                    // Entries with an origin bring their shaders along. The base entry, whose
                    // origin is null, clears the shader choice, so its materials keep their own
                    // shaders.
                    ChosenShaders = SHI.Origin != null ? SHI.Shaders : null;
                    ChosenColour = Color.white;
                    ApplyColour = false;

                }
            }



        }
        if (ChosenMaterials != null)
        {
            MR.sharedMaterials = ChosenMaterials;
        }
        if (ChosenShaders != null)
        {
            // Shaders are swapped slot by slot over the shorter of the two arrays, skipping null
            // slots and slots already using the chosen shader.
            Material[] SMs = MR.sharedMaterials;
            for (int j = 0; j < SMs.Length && j < ChosenShaders.Length; j++)
            {
                if (SMs[j] != null && ChosenShaders[j] != null && SMs[j].shader != ChosenShaders[j])
                {
                    SMs[j].shader = ChosenShaders[j];
                }
            }
        }
        if (ApplyColour)
        {
            // Probes the first material for _Colour, then _Color, then _TintColor. If all three
            // fail, it tries EnableKeyword("_Color") and uses _Color, dropping the tint only if
            // that call throws.
            Mn = "_Colour";
            if (!MR.sharedMaterials[0].HasProperty(Mn))
            {
                Mn = "_Color";
                if (!MR.sharedMaterials[0].HasProperty(Mn))
                {
                    Mn = "_TintColor";
                    if (!MR.sharedMaterials[0].HasProperty(Mn))
                    {
                        try
                        {
                            MR.sharedMaterials[0].EnableKeyword("_Color");
                            Mn = "_Color";
                        }
                        catch
                        {
                            ApplyColour = false;
                        }
                    }
                }
            }
            if (ApplyColour) {

                // The colour goes into the MaterialPropertyBlock rather than the material, so the
                // shared materials keep their own colour. TintKey records which property to
                // restore later.
                MR.GetPropertyBlock(MPB);
                MPB.SetColor(Mn, ChosenColour);
                MR.SetPropertyBlock(MPB);
                H.TintKey = Mn;
            }
            
        }
        // Once no tint applies, the remembered property is reset to the material's own value, or
        // to white if the material lacks it.
        if (!ApplyColour && H.TintKey != null)
        {
            MR.GetPropertyBlock(MPB);
            MPB.SetColor(H.TintKey, MR.sharedMaterials[0].HasProperty(H.TintKey) ? MR.sharedMaterials[0].GetColor(H.TintKey) : Color.white);
            MR.SetPropertyBlock(MPB);
            H.TintKey = null;
        }
        // With only the base left, its captured materials are put back and the list emptied, so
        // the next override captures a fresh base.
        if (H.History.Count == 1)
        {
            MR.sharedMaterials = H.History[0].Materials;
            H.History.Clear();
        }
    }

    /// <summary>
    /// Kept between ReapplyShader calls rather than recreated each time.
    /// </summary>
    Color ChosenColour = Color.white;

    /// <summary>
    /// Colour property name chosen by the most recent tint in ReapplyShader.
    /// </summary>
    string Mn = "_Color";

    /// <summary>
    /// Walks down from the highest-ranked entry past tint, show and hide entries to the first
    /// material or shader entry, which supplies materials, shaders and collider state. The first
    /// tint seen gives the colour, and the first hide or show gives the enabled state.
    /// </summary>
    public void OldReapplyShader(GameObject G, bool Looping = false)
    {

        if (m_Paused)
        {
            if (PauseQueue.ContainsKey(G) == false)
            {
                PauseQueue[G] = 1;
            }
            return;
        }
        if (MPB == null)
        {
            MPB = new MaterialPropertyBlock();
        }
        H = null;

        if (Histories.TryGetValue(G, out H) == false)
        {
            return;
        }
        if (H.MR == null)
        {
            H.MR = G.GetComponent<MeshRenderer>();
            if (H.MR == null)
            {
                return;
            }
        }
        MR = H.MR;

        if (H.History == null || H.History.Count == 0)
        {
            MR.SetPropertyBlock(null);
            return;
        }
        if (H.History[H.History.Count - 1].Class == ShaderHistoryItem.ShaderHistoryType.hide)
        {
            MR.enabled = false;
            return;
        }

        // With only the base entry, its materials are restored and the list emptied before
        // anything else happens.
        if (H.History.Count == 1)
        {
            foreach (Material Matn in MR.materials)
            {

            }
            MR.sharedMaterials = H.History[0].Materials;
            H.History.Clear();
            return;
        }
        DisplayModeBase.MarkDirty(G);


        Color C = Color.white;
        C = H.History[H.History.Count - 1].Tint;
        int indx = -1;
        ShaderHistoryItem SHII = null;
        bool SomeEnabled = false;
        bool Enabled = true;

        bool FlagSubEnable;

        FlagSubEnable = false;
        do
        {
            indx++;
            // If every entry is a tint, show or hide, the walk runs off the end and returns
            // without applying anything.
            if (indx >= H.History.Count)
            {
                return;
            }

            if (SHII == null && H.History[indx].Class == ShaderHistoryItem.ShaderHistoryType.tint)
            {
                SHII = H.History[indx];
                C = H.History[indx].Tint;
            }


            if (!SomeEnabled && H.History[indx].Class == ShaderHistoryItem.ShaderHistoryType.hide)
            {
                SomeEnabled = true;
                Enabled = false;
            }
            if (!SomeEnabled && H.History[indx].Class == ShaderHistoryItem.ShaderHistoryType.show)
            {
                SomeEnabled = true;
                Enabled = true;
            }
            switch (H.History[indx].Class)
            {
                case ShaderHistoryItem.ShaderHistoryType.tint:
                case ShaderHistoryItem.ShaderHistoryType.show:
                case ShaderHistoryItem.ShaderHistoryType.hide:
                    FlagSubEnable = true;
                    break;
                default:
                    FlagSubEnable = false;
                    break;
            }
        } while (FlagSubEnable);
        MR.enabled = Enabled;
        if (SomeEnabled && Enabled == false)
        {
            MR.enabled = false;
            if (RenderQueueTweaking)
            {
                OrderRendering(G);
            }
        }
        // With no tint entry above it, the colour comes from the chosen entry's own Tint.
        if (SHII == null)
        {
            C = H.History[indx].Tint;
        }
        ShaderHistoryItem SHI = H.History[indx];

        string str = "_Color";
        Color CL = Color.white;

        bool Pass = true;

        // Materials are replaced only when the first slot differs. As many slots are copied as the
        // renderer currently has, and the property block is cleared first.
        if (MR.sharedMaterial != SHI.Materials[0])
        {
            Material[] NMS = new Material[MR.sharedMaterials.Length];

            for (int i = 0; i < MR.sharedMaterials.Length; i++)
            {
                NMS[i] = SHI.Materials[i];
            }
            MR.SetPropertyBlock(null);
            MR.sharedMaterials = NMS;
        }
        if (SHI.Shaders != null)
        {
            if (MR.sharedMaterial == null)
            {
                MR.sharedMaterial = MR.material;
            }
            if (MR.sharedMaterial.shader != SHI.Shaders[0])
            {
                int j = -1;
                foreach (Material M in MR.sharedMaterials)
                {
                    j++;
                    if (M.shader != SHI.Shaders[j])
                    {
                        M.shader = SHI.Shaders[j];
                    }
                }

            }
        }

        // Uses _Color, else _TintColor, and clears the block when neither exists. If probing
        // throws, the entry is marked not Shared and the method retries once with Looping true.
        try
        {
            if (MR.sharedMaterials[0].HasProperty(str) == false)
            {
                str = "_TintColor";
                if (MR.sharedMaterials[0].HasProperty(str) == false)
                {
                    Pass = false;
                }
            }
        }
        catch
        {
            SHI.Shared = false;
            if (!Looping)
            {
                OldReapplyShader(G, true);
            }
        }

        if (Pass)
        {
            CL = MR.sharedMaterials[0].GetColor(str);
            MR.GetPropertyBlock(MPB);
            MPB.SetColor(str, C);
            MR.SetPropertyBlock(MPB);
            MR.sharedMaterial.enableInstancing = true;
        }
        else
        {
            MR.GetPropertyBlock(MPB);
            MR.SetPropertyBlock(null);
        }


        // A hidden object loses its collider; a visible one keeps it only when the chosen entry is
        // Collidable.
        Collider Cd = G.GetComponent<Collider>();
        if (Cd != null)
        {
            if (Enabled == false)
            {
                Cd.enabled = false;
            }
            else if (SHI.Collidable)
            {
                Cd.enabled = true;
            }
            else
            {
                Cd.enabled = false;
            }
        }
        if (RenderQueueTweaking)
        {
            OrderRendering(G);
        }

    }
    /// <summary>
    /// Scratch state shared by the methods above. H and MR are overwritten by every Apply, Remove
    /// and Reapply call, so their values only mean something within a single call.
    /// </summary>
    bool IsVisible = true;
    bool IsVisibleSet = false;

    int indx = 0;

    ShaderHistoryItem SHI = null;
    ObjectShaderHistory H = null;
    MeshRenderer MR;
    Collider C;
    Rigidbody RB;
    MaterialPropertyBlock MPB = null;
    Material[] ChosenMaterials = null;
    Shader[] ChosenShaders = null;
    bool ApplyColour = false;

    /// <summary>
    /// One override in an object's stack: who added it, what kind it is, its priority, and the
    /// materials, shaders or colour it carries. Items sort by descending Priority, then by kind.
    /// </summary>
    public class ShaderHistoryItem : System.IComparable<ShaderHistoryItem>
    {


        public enum ShaderHistoryType
        {
            shader,
            material,
            tint,
            hide,
            show
        }

        /// <summary>
        /// Null for the base entry that the Apply methods seed.
        /// </summary>
        public MonoBehaviour Origin;
        public Shader[] Shaders;
        public Material[] Materials;
        public Color Tint = Color.white;

        public ShaderHistoryType Class;
        public int Priority = 0;
        /// <summary>
        /// True when the entry does not own its materials, so RemoveItem leaves them alone. The
        /// Apply methods always set it true on the base entry.
        /// </summary>
        public bool Shared;
        /// <summary>
        /// Read by OldReapplyShader to decide whether a visible object keeps its collider.
        /// </summary>
        public bool Collidable = true;
        /// <summary>
        /// Set when the object had a Rigidbody at the time the entry was made; ApplyShow checks it
        /// on the first entry before restoring one.
        /// </summary>
        public bool Rigid = false;

        /// <summary>
        /// Splits S at SepPoint, skipping Offset separator characters, and hashes the two halves.
        /// For names starting with a digit where both halves parse, "120_45" gives 120 % 1200 = 120
        /// and 45 % 300 = 45, then 120 + (300 - 45) = 375. Otherwise the halves' string hashes are
        /// combined, with + binding before ^, and a failing substring falls back to the whole
        /// string's hash.
        /// </summary>
        public static int ExtendedHash(string S, int SepPoint, int Offset = 0)
        {
            // If the first character of the string is a digit, use that number as a basis instead.
            if (S[0] >= '0' && S[0] <= '9')
            {
                try {
                    poi = int.Parse(S.Substring(0, SepPoint)) % 1200;
                    iterator = int.Parse(S.Substring(SepPoint + Offset)) % 300;
                    if (iterator > 0)
                    {
                        // The numeric route returns values up to 1498, already inside
                        // MaterialHash's range.
                        poi += (300 - iterator);
                    }
                    return poi;
                } catch
                {
                    // Original route.
                }
            }
            try
            {
                return S.Substring(0, SepPoint).GetHashCode() ^ S.Substring(SepPoint + Offset).GetHashCode() + 20; // Offset ahead to discard the separator.
            } catch
            {
                return S.GetHashCode();
            }

        }
        /// <summary>
        /// Static scratch shared by MaterialHash and ExtendedHash. ExtendedHash overwrites poi and
        /// iterator, and MaterialHash only calls it as its final step.
        /// </summary>
        static int clength = 0;
        static int poi = 0;
        static int iterator = 0;

        static int lastchar = 0;
        static char thischar = '\n';


        /// <summary>
        /// Hashes a mesh name into a value strictly between -1500 and 1500. The first '+', '-', '.'
        /// or '_' splits the name, and ExtendedHash combines the two halves; for example, "Cube_5"
        /// splits at index 4 and combines "Cube" with "5".
        /// </summary>
        public static int MaterialHash(string S)
        {
            // In order to better determine materials down the line, hashes will be incredibly greedy to separate materials clearly.
            clength = S.Length;
            poi = 0;
            lastchar = '\n';
            iterator = 0;
            while (iterator < clength)
            {
                thischar = S[iterator];
                switch (thischar)
                {
                    case '+':
                    case '-':
                    case '.':
                    case '_':
                        return ExtendedHash(S, iterator, 1) % 1500;
                    default:
                        if (lastchar != '\n')
                        {
                            if (lastchar <= '9' && thischar > '9')
                            {
                                poi = iterator;
                            }
                            if (lastchar > '9' && thischar <= '9')
                            {
                                poi = iterator;
                            }
                            if (lastchar >= 'a' && thischar <= 'Z')
                            {
                                poi = iterator;
                            }
                            if (thischar == ' ') // Resets after this point, at which the pole has become next char.
                            {
                                poi = iterator + 1;
                                lastchar = '\n';
                            }
                            else
                            {
                                lastchar = thischar;
                            }
                        }
                        break;
                }
                iterator++;
            }
            // When poi is still 0, the whole string's hash is used. C#'s % keeps the sign of the
            // hash, so negative results reach OrderRendering.
            if (poi > 0)
            {
                return ExtendedHash(S, poi, 0) % 1500;
            }
            else
            {

                return S.GetHashCode() % 1500;
            }
        }




        /// <summary>
        /// Base-entry constructor: records the renderer's shared materials, or its instanced
        /// materials when there are none, along with their colour and current shaders. If the first
        /// material is missing, it logs a warning and returns early, leaving Shaders null and
        /// Shared false.
        /// </summary>
        public ShaderHistoryItem(MonoBehaviour O, MeshRenderer MR)
        {
            Class = ShaderHistoryType.material;
            Origin = O;
            Materials = MR.sharedMaterials;
            if (Materials.Length == 0)
            {
                Materials = MR.materials;
            }
            if (Materials.Length != 0 && Materials[0] != null)
            {
                if (Materials[0].HasProperty("_Color"))
                {

                    Tint = Materials[0].color;
                }
                else if (Materials[0].HasProperty("_TintColor"))
                {

                    Tint = Materials[0].GetColor("_TintColor");
                }
            }
            else
            {
                Debug.Log("Warning: " + MR.gameObject.name + " has a NULL material");
                return;
            }




            Shaders = new Shader[Materials.Length];
            Shared = true;
            int i = -1;
            foreach (Material M in Materials)
            {
                i++;
                Shaders[i] = M.shader;
            }

            Rigidbody RB = MR.gameObject.GetComponent<Rigidbody>();
            if (RB != null)
            {
                Rigid = true;
            }

        }
        /// <summary>
        /// Shader constructor: reading MR.materials gives the renderer its own material instances,
        /// so ReapplyShader's later shader swap lands on those instances. Every slot is paired with
        /// S, and Tint is taken from the first material.
        /// </summary>
        public ShaderHistoryItem(MonoBehaviour O, MeshRenderer MR, Shader S)
        {
            Origin = O;
            Class = ShaderHistoryType.shader;
            if (MR.materials[0].HasProperty("_Color"))
            {

                Tint = MR.materials[0].color;
            }
            else if (MR.materials[0].HasProperty("_TintColor"))
            {

                Tint = MR.materials[0].GetColor("_TintColor");
            }


            Materials = new Material[MR.materials.Length];
            int i;
            for (i = 0; i < Materials.Length; i++)
            {

                Materials[i] = MR.materials[i];
            }
            Shaders = new Shader[MR.materials.Length];
            i = -1;
            foreach (Material M in MR.materials)
            {
                i++;
                Shaders[i] = S;
            }

            Rigidbody RB = MR.gameObject.GetComponent<Rigidbody>();
            if (RB != null)
            {
                Rigid = true;
            }

        }

        /// <summary>
        /// Fills every slot with M. With Share false, Tint comes from the renderer's first current
        /// material and Shaders stays null. With Share true, Tint comes from M and every slot gets
        /// M's shader.
        /// </summary>
        public ShaderHistoryItem(MonoBehaviour O, MeshRenderer MR, Material M, bool Share = false)
        {
            Origin = O;
            Shared = Share;
            if (!Shared)
            {
                Materials = new Material[MR.sharedMaterials.Length];
                for (int i = 0; i < Materials.Length; i++)
                {
                    Materials[i] = M;
                }
                if (MR.sharedMaterials[0].HasProperty("_Color"))
                {
                    Tint = MR.sharedMaterials[0].color;
                }
                else if (MR.sharedMaterials[0].HasProperty("_TintColor"))
                {
                    Tint = MR.sharedMaterials[0].GetColor("_TintColor");
                }
            }
            else
            {
                Materials = new Material[MR.sharedMaterials.Length];
                for (int i = 0; i < Materials.Length; i++)
                {
                    Materials[i] = M;
                }
                if (M.HasProperty("_Color"))
                {
                    Tint = M.color;
                }
                else if (M.HasProperty("_TintColor"))
                {
                    Tint = M.GetColor("_TintColor");
                }
                Shaders = new Shader[MR.sharedMaterials.Length];
                for (int i = 0; i < Materials.Length; i++)
                {
                    Shaders[i] = M.shader;
                }
            }
            Rigidbody RB = MR.gameObject.GetComponent<Rigidbody>();
            if (RB != null)
            {
                Rigid = true;
            }

        }
        /// <summary>
        /// Carries only a colour, with no materials or shaders.
        /// </summary>
        public ShaderHistoryItem(MonoBehaviour O, MeshRenderer MR, Color C)
        {
            Origin = O;
            Class = ShaderHistoryType.tint;
            Tint = C;
            Materials = null;
            Shaders = null;
            Rigidbody RB = MR.gameObject.GetComponent<Rigidbody>();
            if (RB != null)
            {
                Rigid = true;
            }
        }

        /// <summary>
        /// Bare item with default priority 0 and no arrays; ApplyHide and ApplyShow change its
        /// Class to hide or show.
        /// </summary>
        public ShaderHistoryItem(MonoBehaviour O)
        {
            Origin = O;
            Class = ShaderHistoryType.tint;
        }
        /// <summary>
        /// Rebuilds the entry from the renderer's own material instances, each paired with shader
        /// S.
        /// </summary>
        public void Update(MeshRenderer MR, Shader S)
        {
            Materials = new Material[MR.materials.Length];
            for (int i = 0; i < Materials.Length; i++)
            {
                Materials[i] = MR.materials[i];
            }
            Shaders = new Shader[MR.materials.Length];
            int t = -1;
            foreach (Material Mat in MR.materials)
            {
                t++;
                Shaders[t] = S;
            }
        }
        /// <summary>
        /// Fills every slot with Mx and its shader, sized to the renderer's current slot count.
        /// </summary>
        public void Update(MeshRenderer MR, Material Mx)
        {
            Materials = new Material[MR.sharedMaterials.Length];
            for (int i = 0; i < Materials.Length; i++)
            {
                Materials[i] = Mx;
            }
            Shaders = new Shader[MR.sharedMaterials.Length];
            int t = -1;
            foreach (Material Mat in MR.sharedMaterials)
            {
                t++;
                Shaders[t] = Mx.shader;
            }
        }

        public void Update(MeshRenderer MR, Color C)
        {
            Tint = C;
        }

        /// <summary>
        /// Tie-breaker rank for equal priorities, where lower sorts first. Hide and show (1) come
        /// before tint (2), which comes before material and shader (50).
        /// </summary>
        public static int GetTypeConstant(ShaderHistoryType T)
        {
            switch (T)
            {
                case ShaderHistoryType.material:
                    return 50;
                case ShaderHistoryType.shader:
                    return 50;
                case ShaderHistoryType.tint:
                    return 2;
                case ShaderHistoryType.hide:
                    return 1;
                case ShaderHistoryType.show:
                    return 1;
                default:
                    return 2;
            }
        }

        /// <summary>
        /// Orders by descending Priority, then by ascending type constant. Example: a base at -999,
        /// a tint at 0 and a hide at 0 sort as hide, tint, base.
        /// </summary>
        public int CompareTo(ShaderHistoryItem other)
        {
            int x = other.Priority.CompareTo(this.Priority);
            if (x == 0)
            {
                return GetTypeConstant(this.Class).CompareTo(GetTypeConstant(other.Class));
            }
            else
            {
                return x;
            }


        }
    }
}
