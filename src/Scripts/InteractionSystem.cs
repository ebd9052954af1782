/*
 * Keeps a registry of SharedProperty components, resolves names to them, and wires objects to
 * properties through Connect, Link, Depend and their variants. Names are either "object.property"
 * keys matched against the registry, or '@', '/' or '.' paths walked by ResolvePath from
 * BaseObject or a given object. A time-stamped cache of values supports replay. While Preload is
 * positive and replay is off, Update keeps a snapshot plus a rolling window of changes, and
 * StartPlayback rewinds to the window's start so Update reapplies entries as PlaybackTime
 * advances. Update also flushes queued PropertyUpdated calls and retries late bindings.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Start and Update also run in the editor, so the registry and late bindings work outside play
/// mode.
/// </summary>
[ExecuteInEditMode]
public class InteractionSystem : MonoBehaviour
{
    /// <summary>
    /// Set in Start and fetched lazily from DataCore by GetValue and GetProp. SetBaseObject and
    /// Unsubscribe read it directly, so one of those must have run first.
    /// </summary>
    static public InteractionSystem ISys;
    public List<SharedProperty> Properties = new List<SharedProperty>();
    public string Section = "Locks";
    public bool Recording = false;
    /// <summary>
    /// Seconds of cached history kept before replay; zero drops the cache.
    /// </summary>
    public float Preload = 1.0f;
    public float PlaySpeed = 1.0f;
    /// <summary>
    /// Replay clock in Time.time units, set by StartPlayback and PlaybackReposition and advanced in
    /// Update.
    /// </summary>
    private float PlaybackTime = -1.0f;
    private float PreloadInitTime = -1.0f;
    /// <summary>
    /// Index of the next Cache entry Update checks during replay.
    /// </summary>
    private int LastPlaybackIndex = 0;
    private bool WasRecording = false;
    private bool WasPreloading = false;
    /// <summary>
    /// Cache entries before this index form the snapshot, one entry per registered property, taken
    /// when preloading began.
    /// </summary>
    private int PreloadCopyIndex = 0;
    private List<CacheEntry> Cache = new List<CacheEntry>();
    private List<ISharedPropertyUser> UpdateNextFrame = new List<ISharedPropertyUser>();
    public GameObject BaseObject;
    [HideInInspector]
    public bool IsCaching = false;

    private class CacheEntry
    {
        public float Timestamp;
        public SharedProperty Prop;
        public string Value;
        public CacheEntry(float T, SharedProperty P, string V)
        {
            Timestamp = T;
            Prop = P;
            Value = V;
        }
    }

    public List<LatePropertyBinding> LateBindings = new List<LatePropertyBinding>();

    /// <summary>
    /// Makes every registered property on the DataCore object's InteractionSystem notify its users
    /// again.
    /// </summary>
    public static void Resync()
    {
        DataCore.GetCore().GetComponent<InteractionSystem>().rsync();
    }

    protected void rsync()
    {
        foreach(SharedProperty prop in Properties)
        {
            if(prop != null) { prop.ForceNotify(); }
        }
    }

    /// <summary>
    /// Returns "" when no property matches, so an empty value and a missing property look the same.
    /// </summary>
    public static string GetValue(string Name)
    {
        if (ISys == null)
        {
            ISys = DataCore.GetCore().GetComponent<InteractionSystem>();
        }
        SharedProperty Ret = ISys.GetProperty(Name);
        if(Ret == null) { return ""; }
        else { return Ret.Value; }
    }

    /// <summary>
    /// Lookup order is an exact "object.property" key in Properties, then a path form, then a
    /// dotted name found through VEAssetHierarchy. Name must be non-empty, since its first
    /// character is read.
    /// </summary>
    public static SharedProperty GetProp(string Name)
    {
        if (ISys == null)
        {
            ISys = DataCore.GetCore().GetComponent<InteractionSystem>();
        }
        foreach (SharedProperty prop in ISys.Properties)
        {
            if ((prop != null) && (prop.gameObject.name + "." + prop.Name == Name))
            {
                return prop;
            }
        }
        // The path form splits at the later of the last '/' and last '.'. For example,
        // "@/Pump/Valve.Open" resolves "@/Pump/Valve" from BaseObject, then looks for "Open" on
        // it, then among its SVRenamer aliases, then in its children by the whole Name.
        if (Name[0] == '.' || Name[0] == '/' || Name[0] == '@')
        {
            int x = Name.LastIndexOf("/");
            int y = Name.LastIndexOf(".");
            if (y > x) { x = y; }
            if (x > -1)
            {
                string EffectiveName = Name.Substring(0, x);
                string PropName = Name.Substring(x + 1);
                GameObject OBJ = ISys.ResolvePath(EffectiveName, null);
                if (OBJ != null)
                {
                    foreach (SharedProperty prop in OBJ.GetComponents<SharedProperty>())
                    {
                        if (prop.Name == PropName) { return prop; }
                    }
                    foreach (SVRenamer n in OBJ.GetComponents<SVRenamer>())
                    {
                        if (n.NewName == PropName) { return n.Property; }
                    }
                    foreach (SharedProperty prop in OBJ.GetComponentsInChildren<SharedProperty>())
                    {
                        if (prop.Name == Name) { return prop; }
                    }
                }
            }
        }
        // Splits at the last dot, so "Pump.Valve.Open" finds object "Pump.Valve" and resolves
        // "Open" against it with the two-argument GetProperty.
        if (Name.Contains("."))
        {
            int x = Name.LastIndexOf(".");
            string objname = Name.Substring(0, x);
            string VarName = Name.Substring(x + 1, Name.Length - (x + 1));
            GameObject G = VEAssetHierarchy.Find(objname, null);
            SharedProperty P = ISys.GetProperty(VarName, G);
            if (P != null) { return P; }
        }
        return null;
    }

    public static void SetBaseObject(GameObject G)
    {
        ISys.BaseObject = G;
    }
    /// <summary>
    /// Walks Path one '/' segment at a time from Base. A leading "@" starts at BaseObject, a
    /// leading empty segment keeps Base, ".." moves to the parent and "." stays put. Returns null
    /// when a segment is missing, when ".." passes the root, or when a later segment is empty, as
    /// in "a//b".
    /// </summary>
    public GameObject ResolvePath(string Path, GameObject Base)
    {
        GameObject Ret = Base;
        string[] Parts = Path.Split('/');
        bool First = true;
        foreach(string s in Parts)
        {
            if (First)
            {
                First = false;
                if(s == "@") { Ret = BaseObject; continue; }
                if(s == "") { continue; }
            }
            if(s == "..")
            {
                if(Ret.transform.parent == null)
                {
                    return null;
                }else
                {
                    Ret = Ret.transform.parent.gameObject;
                }
            }else if(s == ".")
            {
                continue;
            }else
            {
                if (s == "") { Ret = null; return null; }
                // With no starting object the walk ends here and Ret stays null.
                if (Ret == null) { break; }
                Transform T = Ret.transform.Find(s);
                if(T != null)
                {
                    Ret = T.gameObject;
                }else
                {
                    return null;
                }
            }
        }
        // A rooted path that found nothing from Base is retried from BaseObject, so "/Pump" with
        // Base null becomes "@/Pump".
        if (Ret == null && Parts[0] == "") { return ResolvePath("@" + Path, Base); }
        return Ret;
    }

    /// <summary>
    /// Same lookup as GetProp, without its VEAssetHierarchy fallback.
    /// </summary>
    public SharedProperty GetProperty(string Name)
    {

        foreach (SharedProperty prop in Properties)
        {
            if((prop != null) && (prop.gameObject.name + "." + prop.Name == Name))
            {
                return prop;
            }
        }
        if (Name[0] == '.' || Name[0] == '/' || Name[0] == '@')
        {
            int x = Name.LastIndexOf("/");
            int y = Name.LastIndexOf(".");
            if (y > x) { x = y; }
            if (x > -1)
            {
                string EffectiveName = Name.Substring(0, x);
                string PropName = Name.Substring(x + 1);
                GameObject OBJ = ResolvePath(EffectiveName, null);
                if (OBJ != null)
                {
                    foreach (SharedProperty prop in OBJ.GetComponents<SharedProperty>())
                    {
                        if (prop.Name == PropName) { return prop; }
                    }
                    foreach (SVRenamer n in OBJ.GetComponents<SVRenamer>())
                    {
                        if(n.NewName == PropName) { return n.Property; }
                    }
                    foreach (SharedProperty prop in OBJ.GetComponentsInChildren<SharedProperty>())
                    {
                        if (prop.Name == Name) { return prop; }
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Resolves Name relative to G, falling back to the registry and then to G's ancestors. With G
    /// null, only the registry key match runs.
    /// </summary>
    public SharedProperty GetProperty(string Name, GameObject G)
    {
        string OldName = Name;
        if (G != null)
        {
            if(Name == null || Name == "") { return null; }
            // Path names split at the last '/' only and never fall back to the registry. For
            // example, "../Open" resolves ".." from G, compares "Open" case-insensitively, checks
            // aliases, then checks G's own children against the whole Name.
            if (Name[0] == '.' || Name[0] == '/' || Name[0] == '@')
            {
                int x = Name.LastIndexOf("/");
                if (x > -1)
                {
                    string EffectiveName = Name.Substring(0, x);
                    string PropName = Name.Substring(x + 1);
                    GameObject OBJ = ResolvePath(EffectiveName, G);
                    if (OBJ != null)
                    {
                        foreach (SharedProperty prop in OBJ.GetComponents<SharedProperty>())
                        {
                            if (prop.Name.ToLower() == PropName.ToLower()) { return prop; }
                        }
                        foreach (SVRenamer n in OBJ.GetComponents<SVRenamer>())
                        {
                            if (n.NewName == PropName) { return n.Property; }
                        }
                        foreach (SharedProperty prop in G.GetComponentsInChildren<SharedProperty>())
                        {
                            if (prop.Name.ToLower() == Name.ToLower()) { return prop; }
                        }
                    }
                }
                return null;
            }
            // Plain names try G itself, then its SVRenamer aliases, then its children;
            // GetComponentsInChildren also covers G.
            foreach (SharedProperty prop in G.GetComponents<SharedProperty>())
            {
                if (prop.Name == Name)
                {
                    return prop;
                }
            }
            if(G != null)
            {
                foreach (SVRenamer n in G.GetComponents<SVRenamer>())
                {
                    if (n.NewName == Name) { return n.Property; }
                }
            }
            if (G != null)
            {
                foreach (SharedProperty prop in G.GetComponentsInChildren<SharedProperty>())
                {
                    if (prop.Name == Name)
                    {
                        return prop;
                    }
                }
            }
            // An unqualified name becomes a registry key: "Open" on an object named "Valve"
            // becomes "Valve.Open", which matches a registered property on any object with that
            // name.
            if (Name.IndexOf(".") == -1)
            {
                Name = G.name + "." + Name;
            }
        }
        for (int x = 0; x < Properties.Count; x++)
        {
            // An entry whose check throws is dropped, and x is stepped back so the next entry is
            // not skipped.
            try
            {
                if ((Properties[x] != null) && (Properties[x].gameObject.name + "." + Properties[x].Name == Name))
                {
                    return Properties[x];
                }
            }
            catch
            {
                Properties.RemoveAt(x);
                x--;
            }
        }
        // Last, ancestors are searched nearest first using the name as originally given, before
        // qualification.
        if (G != null)
        {
            for (Transform P = G.transform.parent; P != null; P = P.gameObject.transform.parent)
            {
                foreach(SharedProperty prop in P.gameObject.GetComponents<SharedProperty>())
                {
                    if(prop.Name == OldName) { return prop; }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Dotted names such as "Pump.Valve.Open" split at the last dot and use P.SetValue. Other names
    /// go through GetProp and P.Set(Value, true), raising an alarm when not found. A path like
    /// "@/Pump/Open" has no dot and so takes the GetProp branch.
    /// </summary>
    public static void SetValue(string Name, string Value)
    {
        InteractionSystem C = DataCore.GetCore().GetComponent<InteractionSystem>();
        if (Name.Contains("."))
        {
            int x = Name.LastIndexOf(".");
            string objname = Name.Substring(0, x);
            string VarName = Name.Substring(x + 1, Name.Length - (x + 1));
            GameObject G = VEAssetHierarchy.Find(objname, null);
            if (G == null)
            {
                Debug.Log("Unable To Find Asset Named " + objname);
                return;
            }
            SharedProperty P = C.GetProperty(VarName, G);
            if (P == null)
            {
                Debug.Log("Unable To Set Property " + VarName + " On " + G.name);
                return;
            }
            else
            {
                P.SetValue(Value);
            }
        }
        else
        {
            SharedProperty P = GetProp(Name);
            if(P == null)
            {
                Debug.LogError("Accessing Invalid Property: " + Name);
                AlarmManager.AddError("Accessing Invalid Property: " + Name, Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);
                return;
            }
            P.Set(Value, true);
        }
    }

    /// <summary>
    /// Resolves Name from G and connects G to it. A miss is logged, raised as a minor alarm, and
    /// returns null.
    /// </summary>
    public static SharedProperty Connect(GameObject G, string Name)
    {
        SharedProperty P = DataCore.GetCore().GetComponent<InteractionSystem>().GetProperty(Name, G);
        if (P == null)
        {
            Debug.LogError(G.name + " Is Accessing Invalid Property: " + Name);
            AlarmManager.AddError(G.name + " Is Accessing Invalid Property: " + Name, Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);
            return null;
        }
        P.Connect(G);
        return P;
    }
    /// <summary>
    /// Same as Connect, but calls P.Link.
    /// </summary>
    public static SharedProperty Link(GameObject G, string Name)
    {
        SharedProperty P = DataCore.GetCore().GetComponent<InteractionSystem>().GetProperty(Name, G);
        if (P == null)
        {
            Debug.LogError(G.name + " Is Accessing Invalid Property: " + Name);
            AlarmManager.AddError(G.name + " Is Accessing Invalid Property: " + Name, Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);
            return null;
        }
        P.Link(G);
        return P;
    }
    /// <summary>
    /// An unqualified name not found from G is looked up from each ancestor in turn, nearest first.
    /// The dependency is still registered for G itself. Returns null with no alarm when nothing
    /// matches.
    /// </summary>
    public static SharedProperty Depend(GameObject G, ISharedPropertyUser I, string Name)
    {
        InteractionSystem C = DataCore.GetCore().GetComponent<InteractionSystem>();
        SharedProperty P = C.GetProperty(Name, G);

        if (P == null && G.transform.parent != null && Name.IndexOf('.') == -1)
        {
            Transform T = G.transform;
            while (P == null && T.parent != null)
            {
                T = T.parent;
                P = C.GetProperty(Name, T.gameObject);
            }
            if(P == null)
            {
                return null;
            }
        }

        if(P == null)
        {
            return null;
        }

        P.Depend(G, I);
        return P;
    }

    public static LatePropertyBinding DependLate(GameObject G, ISharedPropertyUser I, string Name, bool Always = false)
    {
        InteractionSystem IS = DataCore.GetCore().GetComponent<InteractionSystem>();
        SharedProperty P = IS.GetProperty(Name, G);

        if (P == null && G.transform.parent != null && Name.IndexOf('.') == -1)
        {
            Transform T = G.transform;
            while (P == null && T.parent != null)
            {
                T = T.parent;
                P = IS.GetProperty(Name, T.gameObject);
            }
        }
        if (P == null)
        {
            LatePropertyBinding B = new LatePropertyBinding();
            B.Obj = G;
            B.User = I;
            B.Path = Name;
            B.Always = Always;
            IS.LateBindings.Add(B);
            return B;
        }

        LatePropertyBinding Ln = new LatePropertyBinding();
        Ln.Obj = G;
        Ln.User = I;
        Ln.Path = Name;
        Ln.Prop = P;
        Ln.Always = Always;

        if (Always)
        {
            P.DependAlways(G, I);
        }
        else
        {
            P.Depend(G, I);
        }
        IS.UpdateNextFrame.Add(Ln.User);
        return Ln;
    }

    /// <summary>
    /// Unlike Depend, there is no ancestor search here.
    /// </summary>
    public static SharedProperty DependAlways(GameObject G, ISharedPropertyUser I, string Name)
    {
        InteractionSystem C = DataCore.GetCore().GetComponent<InteractionSystem>();
        SharedProperty P = C.GetProperty(Name, G);
        if (P == null)
        {
            return null;
        }

        P.DependAlways(G, I);
        return P;
    }

    /// <summary>
    /// Appends a value stamped with the current Time.time. Entries stay in call order, which replay
    /// in Update treats as time order.
    /// </summary>
    public void CacheSet(SharedProperty P, string Value, bool NewData = true)
    {
        Cache.Add(new CacheEntry(Time.time, P, Value));
    }

    public string CacheGet(SharedProperty P)
    {
        // Scans from the end so the newest cached value for P wins, falling back to P.Value.
        for(int i = Cache.Count - 1; i >= 0; i--)
        {
            if(Cache[i].Prop == P) { return Cache[i].Value; }
        }
        return P.Value;
    }

    /// <summary>
    /// Rebuilds the registry from scratch. FindObjectsOfType returns only active objects, so
    /// properties on inactive objects are left out.
    /// </summary>
    public void UpdateList()
    {
        Properties.Clear();

        GameObject[] Objs = (GameObject[])FindObjectsOfType(typeof(GameObject));
        foreach (GameObject G in Objs)
        {
            SharedProperty[] prp = G.GetComponents<SharedProperty>();
            if (prp != null)
            {
                foreach (SharedProperty prop in prp)
                {
                    if (prop != null)
                    {
                        Properties.Add(prop);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Removes G's own properties from the registry and G's user entries from every other property.
    /// An exception while handling one property is swallowed, and the loop moves on.
    /// </summary>
    public static void Unsubscribe(GameObject G)
    {
        int x = 0;
        int i = 0;
        SharedProperty p = null;
        for(i = 0; i < ISys.Properties.Count; i++)
        {
            try
            {
                p = ISys.Properties[i];
                if(p.gameObject == G)
                {
                    ISys.Properties.RemoveAt(i);
                    i--;
                    continue;
                }
                for(x = 0; x < p.Users.Count; x++)
                {
                    if(p.Users[x].Obj == G)
                    {
                        p.Users.RemoveAt(x);
                        x--;
                    }
                }
            }
            catch { }
        }
    }

    /// <summary>
    /// Adds properties of Par and all its descendants that are not yet registered, keeping existing
    /// entries.
    /// </summary>
    public void UpdateListUnder(GameObject Par)
    {
        SharedProperty[] ps = Par.GetComponents<SharedProperty>();
        if (ps != null)
        {
            foreach (SharedProperty p in ps)
            {
                bool Add = false;
                foreach (SharedProperty prop in Properties)
                {
                    if (prop == p) { Add = true; break; }
                }
                if (!Add)
                {
                    if (p != null)
                    {
                        Properties.Add(p);
                    }
                }
            }

            for (int i = 0; i < Par.transform.childCount; i++)
            {
                UpdateListUnder(Par.transform.GetChild(i).gameObject);
            }
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        // Becomes the shared instance and builds the registry before this object's first Update.
        ISys = this;
        UpdateList();
    }

    public void StartPlayback()
    {
        // Replay starts Preload seconds in the past. With Preload 1 at Time.time 10, PlaybackTime
        // is 9, and the window's changes replay over the next second at PlaySpeed 1.
        float PlaybackTime = Time.time - Preload;
        Recording = true;
        this.PlaybackTime = PlaybackTime;
        // Snapshot entries are restamped to the replay start so they are applied first, restoring
        // each property's value at the window's start.
        for(int i = 0; i < PreloadCopyIndex; i++)
        {
            Cache[i].Timestamp = PlaybackTime;
        }
        PreloadInitTime = PlaybackTime;
        LastPlaybackIndex = 0;
        PlaySpeed = 1.0f;
    }

    public void StopPlayback()
    {
        List<SharedProperty> Done = new List<SharedProperty>();
        // Clearing WasRecording as well keeps Update from reapplying the whole cache afterwards.
        Recording = false;
        WasRecording = false;
        // Walks newest to oldest and calls Set once per distinct cached property, with its current
        // value.
        for(int i = Cache.Count - 1; i >= 0; i--)
        {
            if (!Done.Contains(Cache[i].Prop))
            {
                Cache[i].Prop.Set(Cache[i].Prop.Value, true);
                Done.Add(Cache[i].Prop);
            }
        }
    }

    /// <summary>
    /// Restarts the scan at the first cache entry, so the next Update reapplies everything stamped
    /// at or before TargetTime that differs from the current value.
    /// </summary>
    public void PlaybackReposition(float TargetTime)
    {
        LastPlaybackIndex = 0;
        PlaybackTime = TargetTime;
        PlaySpeed = 1.0f;
    }

    // Update is called once per frame
    void Update()
    {
        // Users queued by DependLate get PropertyUpdated here, one frame after subscribing.
        foreach (ISharedPropertyUser i in UpdateNextFrame)
        {
            i.PropertyUpdated();
        }
        UpdateNextFrame.Clear();

        // While Recording is set, replay is running and Update applies cached values.
        if (Recording)
        {
            if (!WasRecording)
            {
                WasRecording = true;
                LastPlaybackIndex = 0;
            }
            PlaybackTime += Time.deltaTime * PlaySpeed;
            int i = 0, j = 0;
            // Applies entries in order until one is later than PlaybackTime, so Cache must be in
            // time order. Entries already equal to the property's value are skipped.
            for (j = LastPlaybackIndex; j < Cache.Count; j++)
            {
                if (Cache[j].Timestamp > PlaybackTime) { break; } //Events After Now

                if (Cache[j].Value != Cache[j].Prop.Value) //Do Not Update Initial Values
                {
                    Cache[j].Prop.SetFromCache(Cache[j].Value);
                }

                i++;
            }
            LastPlaybackIndex = j;
        }
        else
        {
            // When Recording was turned off without StopPlayback, every cached value is applied in
            // order, leaving each property at its newest cached value.
            if (WasRecording)
            {
                foreach(CacheEntry C in Cache)
                {
                    C.Prop.SetFromCache(C.Value);
                }
                WasRecording = false;
            }
        }
        if(Preload > 0 && Recording == false)
        {
            float CutoffTime;
            // On the first preloading frame, the current value of every registered property is
            // snapshotted at the head of Cache.
            if (!WasPreloading)
            {
                PreloadInitTime = Time.time;
                foreach(SharedProperty P in Properties)
                {
                    Cache.Add(new CacheEntry(PreloadInitTime, P, P.Value));
                }
                WasPreloading = true;
                PreloadCopyIndex = Cache.Count;
            }
            CutoffTime = Time.time - Preload;
            int i = 0;
            for (i = PreloadCopyIndex; i < Cache.Count; i++)
            {
                // A change older than the window is folded into its property's snapshot entry and
                // removed, with i stepped back. With Preload 1 at time 12, a change stamped 10.5
                // is folded in; entries sharing the snapshot's timestamp are kept.
                if (Cache[i].Timestamp < CutoffTime && Cache[i].Timestamp != PreloadInitTime)
                {
                    for (int j = 0; j < PreloadCopyIndex; j++)
                    {
                        if (Cache[i].Prop == Cache[j].Prop)
                        {
                            Cache[j].Value = Cache[i].Value;
                            break;
                        }
                    }
                    Cache.RemoveAt(i);
                    i--;
                }
            }
        }
        else if(Preload == 0.0f && WasPreloading)
        {
            // Setting Preload to zero discards the cache and snapshot, so the next positive
            // Preload takes a fresh snapshot.
            Cache.Clear();
            Cache = new List<CacheEntry>();
            WasPreloading = false;
        }

        List<int> RLate = new List<int>();
        int LI = -1;
        //Late Bindings
        foreach(LatePropertyBinding P in LateBindings)
        {
            LI++;
            // Each pending binding retries resolution through Depend or DependAlways, according to
            // Always.
            if (!P.Always)
            {
                P.Prop = Depend(P.Obj, P.User, P.Path);
            }
            else
            {
                P.Prop = DependAlways(P.Obj, P.User, P.Path);
            }
            // Once the binding reports OK, its user is subscribed and notified, and the binding is
            // marked for removal. A Timing of -2.0 also removes it.
            if (P.OK)
            {
                P.Prop.Depend(P.Obj, P.User);
                P.User.PropertyUpdated();
                RLate.Add(LI);
            }else if(P.Timing == -2.0f)
            {
                RLate.Add(LI);
            }
        }
        // Indices are removed highest first, so the ones still to be removed keep their positions.
        LI = RLate.Count - 1;
        for (; LI >= 0; LI--)
        {
            LateBindings.RemoveAt(RLate[LI]);
        }
    }
}
