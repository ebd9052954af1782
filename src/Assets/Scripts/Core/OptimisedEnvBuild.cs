using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using System.Reflection;
using System;
using System.Runtime.InteropServices;


public partial class OptimisedEnvBuild : MonoBehaviour {

    /// <summary>
    /// Applies model-internal behaviours to every created and ID-mapped object. It then builds one
    /// DynamicBehaviour per Behaviours entry and target object, sorts them, applies them, and
    /// records each on its asset's ObjectIndex for later reverting. Frames are yielded every 100
    /// items to keep the build responsive.
    /// </summary>
    private IEnumerator ApplyBehaviours() {
        // We should iterate through the list of behaviour-enhanced items and modify them.

        Running.Add("ApplyBehaviours");

        UnityEngine.Debug.LogWarning("Applying Behaviours!");

        yield return null;
        string Property;
        string Value;
        Type T = null;

        DynamicBehaviour db = null;
        DynamicBehaviour.Created created;

        foreach (ObjectIndex Ob in Created)
        {
            ModelInternalBehaviours mb = new ModelInternalBehaviours(this);
            mb.Apply(Ob.G, false);
        }
        foreach (GameObject Ob in IDMapping.Values)
        {
            ModelInternalBehaviours mb = new ModelInternalBehaviours(this);
            mb.Apply(Ob, false);            
        }


        // First we gather all the dynamic behaviours, define them, and link them with items.

        List<DynamicBehaviour> StepsToRun = new List<DynamicBehaviour>();

        int acount = 0;
        int TotalCount = Behaviours.Count;

        // OK, The behaviours are not in the order of the environment.   The earlier behaviours may include nudges and contours that are required in order for materials to change. This is why materials
        // may momentarily fail to change, so what we need to do is add all the behaviours here, then sort them in the correct order (probably with a comparer using the priority value in the dynamic objects)

        Property = "";
        Value = "";

        GameObject TargetObject = null;
        string S = "";
        GameObject OverrideTarget = null;
        GameObject SourceObject = null;
        List<GameObject> ToAttach = new List<GameObject>();

        foreach (BehaviourDetails BD in Behaviours)
        {
            TargetObject = null;

            OverrideTarget = null;
            ToAttach.Clear();


            //Try to make multiple assettargets work, I know it technically goes against the current behaviour, but sometimes its helpful.
            foreach (ObjectIndex OI in Created)
            {
                // Every Created entry sharing the target ID gets the behaviour, not just the
                // first. ToAttach holds each object once.
                if (OI.ID == BD.TargetAsset)
                {
                    TargetObject = OI.G;
                    if (!ToAttach.Contains(TargetObject)) {
                        ToAttach.Add(OI.G);
                    }
                }
            }

            try
            {
                if (IDMapping.ContainsKey(BD.TargetAsset))
                {
                    TargetObject = IDMapping[BD.TargetAsset];

                    if (TargetObject != null)
                    {
                        if (!ToAttach.Contains(TargetObject)) {

                            ToAttach.Add(TargetObject);

                        }
                    }
                } else if(TargetObject == null && BD.TargetAsset!=0) {
                    // An ID found in neither Created nor IDMapping skips the entry. With ID 0
                    // nothing is attached anyway, because ToAttach stays empty.
                    continue;
                }
            }
            catch
            {

            }

            S = BD.Name;

            foreach(GameObject AttachTo in ToAttach) {

                TargetObject = AttachTo;

                // Entries named #text or #comment carry no behaviour.
                if (S == "#text" || S == "#comment") { continue; }

                if (S == "Override")
                {
                    // This isn't a dynamic behaviour - its a special case where we change a value on some asset in the scene permanently. 
                    // This is used to - for example - allow systems that generate meshes to apply materials to their children.
                    try
                    {


                        // Type.GetType resolves a plain name only from the calling assembly or
                        // mscorlib. Types elsewhere need an assembly-qualified name in
                        // "behaviour".
                        T = Type.GetType(BD.Properties["behaviour"]);


                        OverrideTarget = TargetObject;
                        if (BD.Properties.ContainsKey("appliesto")) {
                            string[] OverridePath = BD.Properties["appliesto"].Split('/');
                            OverrideTarget = FollowPath(TargetObject, 0, ref OverridePath);
                        }


                        if (OverrideTarget != null)
                        {

                            MonoBehaviour mono = null;

                            // The first component that is an instance of T receives the value. If
                            // none matches, mono stays null, the field write fails inside the
                            // empty catch, and the scene is unchanged.
                            MonoBehaviour[] Monos = OverrideTarget.GetComponents<MonoBehaviour>();

                            foreach (MonoBehaviour m in Monos)
                            {
                                if (T.IsInstanceOfType(m))
                                {
                                    mono = m;
                                    break;
                                }
                            }

                            string TargetProperty = BD.Properties["property"].ToLower();

                            // GetFields returns public fields only, so only those can be
                            // overridden. Names match case-insensitively.
                            FieldInfo[] Fields = T.GetFields();
                        
                            foreach (FieldInfo fi in Fields)
                            {
                                Property = fi.Name.ToLower();
                                if (Property == TargetProperty)
                                {
                                    Value = BD.Properties["value"];
                                    try
                                    {

                                        // Values are converted by the field's type name. Single,
                                        // Double, Int32 and Boolean are parsed. Any other type
                                        // receives the raw string, which only succeeds for string
                                        // fields. Booleans accept "0", "1", or anything bool.Parse
                                        // takes, such as "True".
                                        switch (fi.FieldType.Name)
                                        { // I'm a bit amazed this actually works. 
                                            case "Single":
                                                fi.SetValue(mono, float.Parse(Value));
                                                break;
                                            case "Double":
                                                fi.SetValue(mono, double.Parse(Value));
                                                break;
                                            case "Int32":
                                                fi.SetValue(mono, Int32.Parse(Value));
                                                break;
                                            case "Boolean":
                                                bool Setting;
                                                if (Value == "0")
                                                {
                                                    Setting = false; ;
                                                }
                                                else if (Value == "1")
                                                {
                                                    Setting = true;
                                                }
                                                else
                                                {
                                                    Setting = bool.Parse(Value);
                                                }

                                                fi.SetValue(mono, Setting);


                                                break;
                                            default:
                                                fi.SetValue(mono, Value);
                                                break;
                                        }
                                    }
                                    catch
                                    {

                                    }
                                }
                            }
                        }

                    } catch(Exception oe) {
                        Debug.LogWarning("Override Failed - "+oe.Message+" @ "+ oe.Source+" / "+oe.StackTrace);
                    }
                    // Override entries stop here and never become a DynamicBehaviour.
                    continue;


                }


                // LightingSet is raised as soon as the name is seen, even if the type later fails
                // to resolve.
                if (S.ToLower() == "lightingfollow" || S.ToLower()=="dynamiclightingfollow")
                {
                    LightingSet = true;
                }
                try {

                    // Try to get the type 

                    // First with the Dynamic prefix.
                    T = Type.GetType("Dynamic" + S);

                    if (T == null)
                    {
                        // Then as a direct type (We want to be able to use both the normal Type.Name and Type.FullName - See I've renamed a few of these classes, but I don't want to have to remove the dynamic prefix on the XML which seems anal)
                        T = Type.GetType(S);
                    }
                    if (T == null)
                    {

                        // An empty behaviour name makes Substring throw here, and the outer catch
                        // skips the entry.
                        T = Type.GetType("Dynamic" + S.Substring(0, 1).ToUpper() + S.Substring(1).ToLower());
                            if (T == null)
                            {
                                T = Type.GetType(S.Substring(0, 1).ToUpper() + S.Substring(1).ToLower());
                                if (T == null)
                                {
                                    // Okay, now throw a toys-out lobbed at me.
                                    Debug.LogError("Type Not Found: " + S + " - Behaviour Will Be Skipped");
                                    AlarmManager.AddError("Type Not Found: " + S + " - Behaviour Will Be Skipped", Color.red, false, AlarmDetail.AlarmPriority.ErrorMinor);
                                    continue;
                                }
                            }
                        }
                } catch {
                    continue;
                }

                // The asset is kept so the warning below can name it when the 'appliesto' path
                // finds nothing.
                SourceObject = TargetObject;

                if (BD.Properties.ContainsKey("appliesto")) {
                    // If we are defining a path to the target asset we want to track it here.

                    string[] parts = BD.Properties["appliesto"].Split('/');


                    TargetObject = FollowPath(TargetObject, 0, ref parts);
                }


                // Apply Behaviour
                if (TargetObject == null) {
                    Debug.LogWarning("Couldn't find 'appliesto' asset when applying options to " + BD.Properties["appliesto"] + " on " + SourceObject.name);
                } else {

                    // Fetch the other options to use when constructing the object - 

                    int ConditionSource = 0;
                    if (BD.Properties.ContainsKey("conditionsource"))
                    {
                        ConditionSource = int.Parse(BD.Properties["conditionsource"]);
                    }


                    try {
                        // Activator.CreateInstance needs a public parameterless constructor. Types
                        // without one are skipped.
                        db = (DynamicBehaviour)Activator.CreateInstance(T);
                    } catch {
                        continue;
						// Failed To Apply Dynamic Behaviour.					
					}

                    db.Parent = this;
                    db.gameObject = TargetObject;
                    // AssetID is what the run loop below uses to find the owning document.
                    db.AssetID = BD.TargetAsset;

                    // Check all Properties - do they exist in this Dynamic Behaviour? If so, assign 'em.

                    foreach (System.Reflection.PropertyInfo pi in T.GetProperties())
                    {
                        Property = pi.Name.ToLower();
                        foreach (KeyValuePair<string, string> KP in BD.Properties)
                        {
                            if (KP.Key.ToLower() == Property)
                            {
                                // Property values are assigned as the translated string with no
                                // conversion.
                                pi.SetValue(db, TranslateProperties(KP.Value), null);
                                break;
                            }
                        }
                    }

                    // All raw, untranslated pairs are copied to other, including those already
                    // mapped to properties or fields.
                    foreach (KeyValuePair<string, string> KP in BD.Properties)
                    {
                        db.other.Add(KP.Key, KP.Value);
                    }

                    // Do the same for fields.

                    foreach (FieldInfo fi in T.GetFields())
                    {
                        // Field names match keys case-insensitively. Only the first matching key
                        // is used for each field.
                        Property = fi.Name.ToLower();
                        foreach (KeyValuePair<string, string> KP in BD.Properties)
                        {
                            if (KP.Key.ToLower() == Property)
                            {
                                Value = TranslateProperties(KP.Value);
                                try
                                {

                                    switch (fi.FieldType.Name)
                                    { // I'm a bit amazed this actually works. 
                                        case "Single":
                                            fi.SetValue(db, float.Parse(Value));
                                            break;
                                        case "Double":
                                            fi.SetValue(db, double.Parse(Value));
                                            break;
                                        case "Int32":
                                            fi.SetValue(db, Int32.Parse(Value));
                                            break;
                                        case "Boolean":
                                            bool Setting;
                                            if (Value == "0")
                                            {
                                                Setting = false; ;
                                            }
                                            else if (Value == "1")
                                            {
                                                Setting = true;
                                            }
                                            else
                                            {
                                                Setting = bool.Parse(Value);
                                            }

                                            fi.SetValue(db, Setting);
                                            break;
                                        default:
                                            fi.SetValue(db, Value);
                                            break;
                                    }
                                }
                                catch
                                {

                                }
                                break;
                            }
                        }
                    }


                    if (BD.Properties.ContainsKey("enabled"))
                    {
                        db.EnabledValue = TranslateProperties(BD.Properties["enabled"]);
                    }



                    // Add it to the list to run on the next step.
                    StepsToRun.Add(db);


                    acount = acount + 1;

                    // Progress is reported and a frame yielded once every 100 created behaviours.
                    if (acount % 100 == 0)
                    {
                        // Update Progress
                        ConnectionDetails.SetPercentage((float)(acount) / ((float)TotalCount));
                        yield return null;

                    }
                }
            }
        }

        // List.Sort uses DynamicBehaviour's own comparison. This is what lets nudges and contours
        // run before the material changes that depend on them. The sort is not stable, so
        // behaviours that compare equal may run in any order.
        StepsToRun.Sort();

        yield return null;

        acount = 0;
        TotalCount = StepsToRun.Count;


        // Now we run those behaviours, and sort objects instances of those behaviours in order.

        TotalCount = StepsToRun.Count;




        System.Diagnostics.Stopwatch SW = new System.Diagnostics.Stopwatch();

        foreach (DynamicBehaviour DB in StepsToRun) { // Actually run the behaviours now they're ordered.
            // Check that the owning document exists, create it if it doesn't.

            ObjectIndex BBDoc = null;
            // The owning document is the first Created entry with the same AssetID. Otherwise a
            // new ObjectIndex is built for the target object.
            foreach (ObjectIndex docs in Created) {
                if (docs.ID == DB.AssetID) {
                    BBDoc = docs;
                    break;
                }
            }
            if (BBDoc == null) {
                BBDoc = new ObjectIndex(DB.AssetID,DB.gameObject);
            }

            if (BBDoc == null) {
                Debug.LogWarning("Asset Dynamics is EMPTY!");
            }


            // Apply changes before adding it to the document so we can put the document with changes in it.

            try {

                    SW.Reset();
                    SW.Start();
                    created = DB.Apply();
                    SW.Stop();
                    // && binds tighter than ||, so a result is kept when either array is
                    // non-empty. These are the components and objects RevertBehaviours later
                    // destroys.
                    if (created.Behaviours != null && created.Behaviours.Length>0 || created.Objects != null && created.Objects.Length>0) {
                        if (BBDoc.BehaviourChildren == null)
                        {
                            BBDoc.BehaviourChildren = new List<DynamicBehaviour.Created>();
                        }


                        BBDoc.BehaviourChildren.Add(created);
                    }


                if (BBDoc.Behaviours == null) {
                    BBDoc.Behaviours = new List<DynamicBehaviour>();
                }
                // A behaviour is recorded on its document only if Apply did not throw, so
                // RevertBehaviours calls Unapply only on behaviours that were applied.
                BBDoc.Behaviours.Add(DB);
            } catch(Exception oe) {

                Debug.LogError("Problem Applying Behaviour "+DB.GetType().Name+" to asset "+DB.gameObject.name+" : "+oe.Message+" / "+oe.StackTrace);

            }

            // Update Progress
            acount = acount + 1;
            if (acount % 100 == 0)
            {
                ConnectionDetails.SetPercentage((float)(acount) / ((float)TotalCount));
                yield return null;

            }
        }


        // Running is cleared before pipe flow is applied, so anything waiting on this step resumes
        // while ApplyFlow runs.
        Running.Remove("ApplyBehaviours");
        try
        {
            DynamicPipework.ApplyFlow();
        }
        catch {
            Debug.LogError("Unable to apply connection flow");
        }
    }

    /// <summary>
    /// Reverts every Created entry with this id; several entries can share one.
    /// </summary>
    public static void RevertBehavioursOnAsset(int id) {

        OptimisedEnvBuild OEB = DataCore.GetCore().GetComponent<OptimisedEnvBuild>();

        foreach (ObjectIndex OI in OEB.Created) {
            if (OI.ID == id) {
                OEB.RevertBehaviours(OI);
            }
        }

    }

    public static void RevertBehaviourOnGameObject(GameObject G) {

        OptimisedEnvBuild OEB = DataCore.GetCore().GetComponent<OptimisedEnvBuild>();

        foreach (ObjectIndex OI in OEB.Created) {
            if (OI.G == G) {
                OEB.RevertBehaviours(OI);
            }
        }

    }

    /// <summary>
    /// Undo runs in two stages: first Unapply on each behaviour, then destruction of what Apply
    /// created, newest first. Both lists are cleared, so a second call does nothing.
    /// </summary>
    private void RevertBehaviours(ObjectIndex OI) {

        // Unapply dynamic behaviours.
        if (OI.Behaviours != null) {
            // We check this because we want to remove things which directly change on the asset.

            foreach (DynamicBehaviour d in OI.Behaviours) {
                d.Unapply();
            }

            OI.Behaviours.Clear();

        }
        // Objects this system has created.
        if (OI.BehaviourChildren != null) {

            for (int bc = OI.BehaviourChildren.Count - 1; bc >= 0; bc--) {

                if (OI.BehaviourChildren[bc].Behaviours !=null) {
                    foreach (MonoBehaviour m in OI.BehaviourChildren[bc].Behaviours) {
                        try {
                            // Destroy only takes effect at the end of the frame, so the component
                            // is disabled first to stop it acting in between.
                            m.enabled = false;
                            Destroy(m);
                        } catch {
                        }
                    }
                }

                if (OI.BehaviourChildren[bc].Objects !=null) {
                    foreach (GameObject G in OI.BehaviourChildren[bc].Objects) {
                        try {
                            // Deactivating hides the object at once, since Destroy is deferred to
                            // the end of the frame.
                            G.SetActive(false);
                            Destroy(G);
                        } catch {

                        }
                    }
                }

            }


            OI.BehaviourChildren.Clear();
        }

    }

    /// <summary>
    /// Adds IgnorePosition to G and every descendant. Calling it twice adds a second component to
    /// each.
    /// </summary>
    private void IgnorePosition(GameObject G) {
        G.AddComponent<IgnorePosition>();
        for (int i = 0; i < G.transform.childCount; i++) {
            IgnorePosition(G.transform.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// para[0] must be the int skin ID and para[1] the List&lt;TextureDetail&gt;; other types fail
    /// the casts. IsInCache returns "" when no cached png or jpg exists.
    /// </summary>
    private IEnumerator RequestSkinDiffuse(object[] para) {
        int ID = (int)para[0];
        var G = (List<TextureDetail>)para[1];
        


        WWW www;

        string availableItem = IsInCache("diff_" + ID, new string[] { "png", "jpg" });
        if (availableItem != "")
        {
            // We can load this item from cache - no request to transfer:

            www = new WWW(availableItem);
            yield return www;
        }
        else
        {
            // We need to request this item from the server.
            www = new WWW(ServerName + "/media/models/skins/diffuse/" + ID + ".png");
            yield return www;
        }
        // The counter drops on success and failure alike. This releases a slot in LoadAllTextures'
        // throttle even when a download fails.
        TexWaitingOn--;
        if (string.IsNullOrEmpty(www.error))
        {
            Texture2D t = www.texture;
            t.Compress(false);
            t.name = "Diffuse " + ID;

            foreach (TextureDetail T in G)
            {

                try { 

                foreach (Renderer r in T.Ob.GetComponentsInChildren<Renderer>(true))
                {
                    
                    if (r.gameObject.layer != 14 && r.gameObject.layer != 20)
                    {

                        // Instead of applying it to the sharedMaterial - we should create a new material, and cache it in a dictionary so that we can apply it to all items with a material of that type
                        if (SkinMaterials.ContainsKey(ID.ToString())) {

                            r.sharedMaterial = SkinMaterials[ID.ToString()];

                        } else {

                            Material createFrom = new Material(r.sharedMaterial);
                            createFrom.name = createFrom.name + " Skin " + ID.ToString();

                            SkinMaterials[ID.ToString()] = createFrom;
                            r.sharedMaterial = createFrom;
                        }
                           
                        // The texture is set after the swap, so both the cached and the new
                        // material carry it.
                        r.sharedMaterial.SetTexture("_MainTex", t);

                        ShaderHistory.UpdateBaseMaterials(r.gameObject);    // One of the problems I encoutnered here was that it can replace material with an existing one. This needs to be reapplied - although all the materials will ideally be replaced individually     (which is a bit mega).
                        AdvancedLOD.UpdateBaseMaterial("_MainTex", r);

                    }
                }} catch(Exception oe) {
                        Debug.LogError(oe.Message+" / "+oe.StackTrace);
                    }
                }
            }
        else
        {
            Debug.LogWarning("Failed To Load Texture " + ServerName + "/media/models/skins/diffuse/" + ID + ".png");
        }
    }


    /// <summary>
    /// Path is relative to ServerName, and no cache is checked. The texture goes onto the shared
    /// material, so every object sharing it changes.
    /// </summary>
    private IEnumerator LoadBoardTexture(GameObject[] G, string Path)
    {


        Debug.Log("Loading Simple Object Texture: " + ServerName + "/" + Path);
        WWW www = new WWW(ServerName + "/" + Path);
        
        yield return www;
        TexWaitingOn--;
        if (string.IsNullOrEmpty(www.error))
        {
            Texture2D t = www.texture;
            t.Compress(true);
            foreach (GameObject g in G)
            {
                foreach (Renderer r in (g.GetComponentsInChildren<Renderer>()))
                {
                    if (r.gameObject.layer != 14 && r.gameObject.layer != 20)
                    {
                       
                        r.sharedMaterial.SetTexture("_MainTex", t);

                        ShaderHistory.UpdateBaseMaterials(r.gameObject); // See Comment on previous call for an explanation.
                        AdvancedLOD.UpdateBaseMaterial("_MainTex", r);
                    }
                }
            }
        }
    }

    private IEnumerator RequestSkinSurface(object[] para)
    {
        int ID = (int)para[0];
        var G = (List<TextureDetail>)para[1];

        WWW www;

        string availableItem = IsInCache("surf_" + ID, new string[] { "png", "jpg" });
        if (availableItem != "")
        {
            // We can load this item from cache - no request to transfer: 

            www = new WWW(availableItem);
            yield return www;
        }
        else
        {

            // We need to request this item from the server.
            www = new WWW(ServerName + "/media/models/skins/surface/" + ID + ".png");
            yield return www;
        }
        TexWaitingOn--;
        if (string.IsNullOrEmpty(www.error))
        {
            Texture2D t = www.texture;
            t.Compress(true);
            t.name = "Surface " + ID;
            // One try covers all objects, so the first failure stops the remaining ones.
            try
            {
                foreach (TextureDetail T in G)
                {
                    foreach (Renderer r in T.Ob.GetComponentsInChildren<Renderer>(true))
                    {
                        if (r.gameObject.layer != 14 && r.gameObject.layer!=20)
                        {
                            
                                r.sharedMaterial.SetTexture("_Surfacing", t);

                            ShaderHistory.UpdateBaseMaterials(r.gameObject);    // One of the problems I encoutnered here was that it can replace material with an existing one. This needs to be reapplied - although all the materials will ideally be replaced individually     (which is a bit mega).
                            AdvancedLOD.UpdateBaseMaterial("_Surfacing", r);
                        }
                    }
                }
                // yield break is allowed inside a try that has a catch, whereas yield return is
                // not.
                yield break;
            }
            catch
            {
            }
        }
    }


    /* It strikes me that this list keeps getting longer, but I can't think of a way to easily simplify it.  */
    private IEnumerator LoadAllTextures() {

        Running.Add("LoadAllTextures");

        Debug.LogWarning("Loading All Textures - Performance May Drop Here.");

        // Once TextureLoading is set, later calls skip loading and only log.
        if (!TextureLoading)
        {
            TextureLoading = true;

            // Load Simple Textures (The BBoard really)
            foreach (KeyValuePair<string, List<GameObject>> kvp in SimpleTextures)
            {
                // Simple textures start with no throttle; only skin requests wait on TexMax.
                TexWaitingOn = TexWaitingOn + 1;
                StartCoroutine(LoadBoardTexture(kvp.Value.ToArray(), kvp.Key));
            }
            yield return false;

            // It says board, but its really a generic texture loader - it results in the original creation pass not adding the stuff 6 times.

            foreach (KeyValuePair<int, List<TextureDetail>> kvp in TextureList)
            {
                // Each pass adds two requests, so the count can exceed TexMax by one. With TexMax
                // 4 and 3 waiting, the loop passes and the count becomes 5.
                while (TexWaitingOn >= TexMax) {
                    yield return 0;
                }

                // Key 0 is skipped. Key -1 gets the editor invisible material in editing mode,
                // then is coloured and requested like any other key.
                if (kvp.Key != 0)
                {
                    if(kvp.Key == -1)
                    {
                        foreach(TextureDetail td in kvp.Value)
                        {
                            if(Mode == BuildMode.Editing)
                            {
                                td.Ob.GetComponent<Renderer>().material = EditorInvisibleMaterial;
                            }
                        }
                    }

                    try
                    {
                        foreach (TextureDetail td in kvp.Value) {
                            foreach (Renderer r in td.Ob.GetComponentsInChildren<Renderer>()) { 
                                if (r.sharedMaterial.HasProperty("_Colour"))
                                {
                                    // Colours go onto the shared material, so every renderer
                                    // sharing it takes the last colour set.
                                    r.sharedMaterial.SetColor("_Colour", td.Colour);
                                }
                                if (r.sharedMaterial.HasProperty("_Paint"))
                                {
                                    r.sharedMaterial.SetColor("_Paint", td.Colour);
                                }

                                AdvancedLOD.UpdateBaseColour("_Paint", r);
                            }
                        }

                        TexWaitingOn = TexWaitingOn + 1;
                        object[] o = new object[] { kvp.Key, kvp.Value };
                        StartCoroutine(RequestSkinDiffuse(o));
                        TexWaitingOn = TexWaitingOn + 1;
                        o = new object[] { kvp.Key, kvp.Value };
                        StartCoroutine(RequestSkinSurface(o));
                    }
                    catch
                    {
                        Debug.Log("Unable To Load Texture for Item");
                    }

                }
            }




        }

        // Logged once every request has started; downloads may still be running.
        Debug.LogWarning("Texture Load Complete");

        Running.Remove("LoadAllTextures");
    }

    /// <summary>
    /// Unthrottled form of LoadAllTextures. It starts every request at once, ignores
    /// TextureLoading, and does not raise TexWaitingOn.
    /// </summary>
    private void LoadTextures()
    {
        // It says board, but its really a generic texture loader - it results in the original creation pass not adding the stuff 6 times.
        foreach (KeyValuePair<string, List<GameObject>> kvp in SimpleTextures)
        {
            StartCoroutine(LoadBoardTexture(kvp.Value.ToArray(), kvp.Key));
        }

        foreach (KeyValuePair<int, List<TextureDetail>> kvp in TextureList)
        {

            if (kvp.Key != 0)
            {
                if (kvp.Key == -1)
                {
                    foreach (TextureDetail td in kvp.Value)
                    {
                        if (Mode == BuildMode.Editing)
                        {
                            td.Ob.GetComponent<Renderer>().material = EditorInvisibleMaterial;
                        }
                    }
                }

                try
                {

                    foreach (TextureDetail td in kvp.Value)
                    {
                        foreach (Renderer r in td.Ob.GetComponentsInChildren<Renderer>())
                        {
                            if (r.sharedMaterial.HasProperty("_Colour"))
                            {
                                r.sharedMaterial.SetColor("_Colour", td.Colour);
                            }
                            if (r.sharedMaterial.HasProperty("_Paint"))
                            {
                                r.sharedMaterial.SetColor("_Paint", td.Colour);
                            }

                            AdvancedLOD.UpdateBaseColour("_Paint", r);
                        }
                    }


                    object[] o = new object[] { kvp.Key, kvp.Value };
                    StartCoroutine(RequestSkinDiffuse(o));
                    o = new object[] { kvp.Key, kvp.Value };
                    StartCoroutine(RequestSkinSurface(o));
                }
                catch
                {
                    Debug.Log("Unable To Load Texture for Item");
                }

            }
        }
    }

    public GameObject GetObjectForID(int ID) {
        foreach (ObjectIndex OI in Created) {
            if (OI.ID == ID) {
                return OI.G;
            }
        }
        // Returns the first match, or null when no object has this ID.
        return null;
    }

    public int GetIDForName(string Name) {
        foreach (ObjectIndex OI in Created) {
            if (OI.G.name == Name) {
                return OI.ID;
            }
        }
        // -1 means no created object has this name.
        return -1;

    }


    /// <summary>
    /// Drains UpdateQueue. The first item is the one added here, and UpdateInPlace appends others
    /// while this runs. Each item is removed only after it is processed.
    /// </summary>
    private IEnumerator UpdateAssetInPlace(GameObject G, int AssetID) {
        Updating = true;

        UpdateQueue.Add(new UpdateQueueItem(AssetID, G));

        while (UpdateQueue.Count > 0) {


            AssetID = UpdateQueue[0].AssetID;
            G = UpdateQueue[0].Asset;


            Debug.LogWarning("Updating Asset " + AssetID + " In Place!");

            Reloaded = true; // This changes a number of things so that it doesn't determine material changes etc. based upon the values in the XML. 
                             // Or more accurately, it allows the materials to change post definition

            // Store Linkages to other assets.

            List<BURel> Links = new List<BURel>();

            // Links are recorded before G is destroyed. The reverse RelatedTo on each target is
            // removed so no link points at the destroyed object.
            if (G != null)
            foreach (RelatedTo rel in G.GetComponents<RelatedTo>()) {
                BURel Rel = new BURel();
                Rel.Obj = rel.Target;
                Rel.Name = rel.Relationship;
                // Upstream is the inverse of Forwards and decides which side is passed first when
                // the link is restored.
                Rel.Upstream = !rel.Forwards;

                // Remove the relationship to this asset form it's target.
                foreach (RelatedTo RT in rel.Target.GetComponents<RelatedTo>()) {
                    if (RT.Target == G) {
                        Destroy(RT);
                    }
                }
                Links.Add(Rel);
            }

            // Remove Old Asset from scene and allow the GC to collect it.
            if (G != null) {
                Debug.LogWarning("Destroy Existing Item");

                // Remove From Createdlist
                ObjectIndex OI = null;
                foreach (ObjectIndex o1 in Created) {
                    if (o1.G == G) {
                        OI = o1;
                    }
                }
                if (OI != null) {
                    Created.Remove(OI);
                }
                Destroy(G);
            }

            GameObject Test = GameObject.CreatePrimitive(PrimitiveType.Cube);

            // I think we need to yield this to let us destroy the model before we have to understand it - if I destroy the model below the connection system isn't getting the info without an extra call.

            yield return true;

            Destroy(Test);

            WWW www = new WWW(ServerName + "/api/getvedetail?rels=no&val=yes&onlyid=" + AssetID + "&inenv=" + EnvironmentAsset);
            yield return www;

            // Shared build state is emptied so construction and ApplyBehaviours see only this
            // asset's data.
            Behaviours.Clear();
            CachedModels.Clear();
            ObjectsPresent.Clear();
            ToBind.Clear();

            SimpleTextures.Clear();
            TextureList.Clear();
            InPlaceLoading = AssetID;

            // Without an "<asset " element the old item stays removed and the queue moves on.
            if (www.text.IndexOf("<asset ")!=-1)
            {

                yield return StartCoroutine(StartConstruction(www.text));

                


                if (ObjectsPresent != null && ObjectsPresent.Count > 0)
                {
                    ObjectDetail d = ObjectsPresent[0];

                    int CreatedPoints = Created.Count;

                    GetObjectModel(d);

                    // Waits frame by frame until GetObjectModel has added an entry to Created.
                    while (CreatedPoints == Created.Count) {
                        yield return true;
                    }
                }

                // The new item is taken to be the last entry in Created.
                GameObject NewItem = Created[Created.Count - 1].G;

                // This also reapplies model-internal behaviours to every created and mapped
                // object, while dynamic behaviours come only from this asset's entries.
                yield return StartCoroutine(ApplyBehaviours());



                Relations.Clear();

                Reloaded = true;

                NewItem.SetActive(true);

                // Restore the stored linkages on the new item and its related assets.
                foreach (BURel Rel in Links)
                    if (Rel.Upstream) RelatedTo.DefineRelationship(Rel.Name, Rel.Obj, NewItem);
                    else RelatedTo.DefineRelationship(Rel.Name, NewItem, Rel.Obj);

                Debug.LogWarning("Updating In-Place Asset...");


                // Now we deal with the connections
                InteractionSystem isys = DataCore.GetCore().GetComponent<InteractionSystem>();
                    if (isys != null)
                    {
                        isys.UpdateList();
                    }

                    DynamicServerSource DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
                
                    DataCore.GetCore().GetComponent<DisplayModeBase>().ReloadObjectList();


                    SearchIndex.Refresh();

                    foreach(ObjectIndex OI in Created) {
                        ShaderHistory.Instance.OrderRendering(OI.G);
                    }

                    // y and z are swapped before conversion: a position of (1, 2, 3) is passed as
                    // (1, 3, 2).
                    Vector3 ReturnPosition = EnvironmentConstraints.ARDIToUnity(new Vector3(NewItem.transform.position.x, NewItem.transform.position.z, NewItem.transform.position.y));
                    NewItem.transform.position = ReturnPosition;


                // Not awaited. If TextureLoading is already set, this only logs.
                StartCoroutine(LoadAllTextures());

                Debug.Log("Placement Complete");
            }
            UpdateQueue.RemoveAt(0);
        }

        Updating = false;
    }

    public void UpdateInPlace(GameObject G, int AssetID) {

        // Updating is set before the coroutine starts, so a second call in the same frame queues
        // instead of starting a second loop.
        if (!Updating) {
            Updating = true;
            StartCoroutine(UpdateAssetInPlace(G, AssetID));
        } else {
            UpdateQueue.Add(new UpdateQueueItem(AssetID, G));
        }
        return;

    }

    /// <summary>
    /// Looks for the child whose name contains the first word of Relationship with a compatible
    /// direction. Otherwise it uses the last child with a compatible direction, and To itself if
    /// none is compatible. Forwards accepts inputs and unmarked children; otherwise outputs and
    /// unmarked ones.
    /// </summary>
    private GameObject GetAnchor(GameObject To, bool Forwards, string Relationship) {
        // We want to find a named connection.
        string[] parsed = Relationship.ToUpper().Split(' ');

        string look = parsed[0];

        GameObject ChildCon = To;

        for (int i = 0; i < To.transform.childCount; i++) {
            // First we check if the name contains the full string.

            string checkname = To.transform.GetChild(i).name.ToUpper();

            string[] names = checkname.Split(' ');

            int Type = 0;

            // When a name holds several direction words, the last one decides.
            foreach (string n in names) {



                switch (n) {
                    case "IN":
                    case "INLET":
                    case "ENTRY":
                    case "SOURCE":
                    case "SUPPLY":
                    case "INPUT":

                        Type = 1; // Input
                        break;
                    case "OUT":
                    case "OUTLET":
                    case "EXIT":
                    case "OUTPUT":
                    case "REGULATED":

                        Type = -1; // Output

                        break;
                    default:
                        break;
                }
            }

            // This is a substring test, so "FEED" also matches "FEEDER". If Relationship starts
            // with a space, look is empty and the first compatible child matches.
            if (checkname.IndexOf(look) != -1) {
                // Check the connection is actually a direction match.

                // This should handle testing for a possitive kind
                if ((Forwards && Type != -1) || (!Forwards && Type != 1)) {
                    return To.transform.GetChild(i).gameObject;
                }
            }

            // Otherwise just do a direction match like we did before.
            if ((Forwards && Type != -1) || (!Forwards && Type != 1)) {
                ChildCon = To.transform.GetChild(i).gameObject;
            }
        }

        return ChildCon;

    }

    // Loads relationships - goes off and gets them, then handles actually assigning relationships for you - so you can delegate it to read them on actual connection.
    private void LoadRelationships(int ardiid = 0) {
        // 0 means the whole environment.
        if (ardiid == 0) { ardiid = EnvironmentAsset; }


        if (!Reloaded) {
            ConnectionDetails.SetMessage("Downloading Connections");
            VEText.text = "Downloading Connections";

        }

        Debug.Log("Loading All Relationships...");

        // Fetching is asynchronous; relationships are assigned when FetchRelationships completes.
        StartCoroutine(FetchRelationships(ardiid));



    }


}
