/*
 * Fetches environment models, object models, details and configuration from the server in
 * ServerName using WWW coroutines, then hands each response to a matching Load method. Object
 * placement works through placeholder GameObjects held in ObjectDetail.Temporary: a placeholder is
 * either kept, turned into a flat quad, or replaced by a downloaded or cached model that takes
 * over its transform and children. Downloaded models are stored in CachedModels with a
 * compensating scale, so later objects sharing a model ID are cloned instead of fetched again.
 * Each finished object is recorded in Created, and the Loading flag is raised while a model fetch
 * is in progress.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System;
using System.Globalization;

public partial class TrainingEnvBuild : MonoBehaviour {

    /// <summary>
    /// Expects para as [asset id (int), level (int or null), two strings passed through to
    /// LoadEnvironment]. A null level omits the level query parameter and passes 1 to the loader.
    /// </summary>
    private IEnumerator RequestEnvironmentModel(object[] para)	{
        int A = (int)para[0];
        int Target = 1;
        string U = "";
        if (para[1] == null) {
            U = "http://" + ServerName + "/api/getenvmodel?id=" + A;
        } else {
            Target = (int)para[1];
            U = "http://" + ServerName + "/api/getenvmodel?id=" + A +"&level="+Target;
        }
      
        Debug.Log("Requesting Environment Model From " + U);
        WWW www = new WWW(U);
        yield return www;

        // Runs once the download finishes; the response body is passed on as text whether or not
        // the request succeeded.
        LoadEnvironment(www.text, Target, (string)para[2], (string)para[3]);
	}

    /// <summary>
    /// Same request and parameter layout as RequestEnvironmentModel; only the loader that receives
    /// the text differs.
    /// </summary>
    private IEnumerator RequestPLYModel(object[] para)
    {
        int A = (int)para[0];
        int Target = 1;
        string U = "";
        if (para[1] == null)
        {
            U = "http://" + ServerName + "/api/getenvmodel?id=" + A;
        }
        else
        {
            Target = (int)para[1];
            U = "http://" + ServerName + "/api/getenvmodel?id=" + A + "&level=" + Target;
        }

        Debug.Log("Requesting Environment Model From " + U);
        WWW www = new WWW(U);
        yield return www;

         LoadPLYEnvironment(www.text, Target, (string)para[2], (string)para[3]);
    }

    /// <summary>
    /// Same request as the other environment model coroutines, but the response is passed as raw
    /// bytes, since the loader takes binary data.
    /// </summary>
    private IEnumerator RequestFBXModel(object[] para)
    {
        int A = (int)para[0];
        int Target = 1;
        string U = "";
        if (para[1] == null)
        {
            U = "http://" + ServerName + "/api/getenvmodel?id=" + A;
        }
        else
        {
            Target = (int)para[1];
            U = "http://" + ServerName + "/api/getenvmodel?id=" + A + "&level=" + Target;
        }

        Debug.Log("Requesting Environment Model From " + U);
        WWW www = new WWW(U);
        yield return www;

        LoadFBXEnvironment(www.bytes, Target, (string)para[2], (string)para[3]);
    }

    /// <summary>
    /// Same parameter layout and request; the text response goes to LoadOBJEnvironment.
    /// </summary>
    private IEnumerator RequestOBJModel(object[] para)
    {
        int A = (int)para[0];
        int Target = 1;
        string U = "";
        if (para[1] == null)
        {
            U = "http://" + ServerName + "/api/getenvmodel?id=" + A;
        }
        else
        {
            Target = (int)para[1];
            U = "http://" + ServerName + "/api/getenvmodel?id=" + A + "&level=" + Target;
        }

        Debug.Log("Requesting Environment Model From " + U);
        WWW www = new WWW(U);
        yield return www;

        LoadOBJEnvironment(www.text, Target, (string)para[2], (string)para[3]);
    }

    /// <summary>
    /// Uses para[4] as a Vector3 in addition to the usual four entries, so callers must supply five
    /// elements.
    /// </summary>
    private IEnumerator RequestSVGModel(object[] para)
    {
        int A = (int)para[0];
        int Target = 1;
        string U = "";
        if (para[1] == null)
        {
            U = "http://" + ServerName + "/api/getenvmodel?id=" + A;
        }
        else
        {
            Target = (int)para[1];
            U = "http://" + ServerName + "/api/getenvmodel?id=" + A + "&level=" + Target;
        }

        Debug.Log("Requesting Environment Model From " + U);
        WWW www = new WWW(U);
        yield return www;

        // The response is loaded only when its Content-Type contains image/svg+xml; any other
        // response is dropped without a log message.
        if (www.responseHeaders.ContainsKey("CONTENT-TYPE") && www.responseHeaders["CONTENT-TYPE"].ToLower().IndexOf("image/svg+xml") != -1)
        {
            LoadSVGEnvironment(www.text, Target, (string)para[2], (Vector3)para[4], (string)para[3]);
        }
    }

    private IEnumerator RequestDetails(object[] para)
    {
        // Requests details for EnvironmentAsset as it stands when the coroutine starts; para is
        // not read.
        Debug.Log("Requesting Details from http://" + ServerName + "/api/getdetails?id=" + EnvironmentAsset);
        WWW www = new WWW("http://" + ServerName + "/api/getdetails?id=" + EnvironmentAsset);
        yield return www;

        LoadDetails(www.text);
    }
    
    /// <summary>
    /// Expects para as [display mode name, gradient spec]; the spec is appended to the gradient
    /// tool query unchanged.
    /// </summary>
    private IEnumerator RequestScaleTexture(object[] para)
    {
        string ModeName = (string)para[0];
        string ScaleTextURL = (string)para[1];
        string URL = "http://" + ServerName + "/tools/gradient/getgradient?sp=" + ScaleTextURL;
        WWW www = new WWW(URL);
        yield return www;

        Texture2D IMG = www.texture;
        // Clamp keeps sampling at the ends of the scale from wrapping round to the opposite
        // colour.
        www.texture.wrapMode = TextureWrapMode.Clamp;
        DisplayModeBase DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
        // Every display mode whose Name matches gets the same Texture2D instance and uses it as
        // the main texture of its VariableMaterial.
        foreach (DisplayModeInfo item in DMB.DisplayModes)
        {
            if (item.Name == ModeName)
            {
                item.ScaleImage = IMG;
                item.ScaleImage.wrapMode = TextureWrapMode.Clamp;
                item.VariableMaterial.mainTexture = item.ScaleImage;
                item.ScaleImage.name = ModeName + " Scale";
            }
        }
    }

    /// <summary>
    /// Downloads the environment detail for AroundAsset and only stores the raw text in VEDetails;
    /// EnvironmentAsset is switched to AroundAsset after the download, not before.
    /// </summary>
    private IEnumerator RequestEnvironmentDetails()
    {
        Debug.Log("Loading Environment Objects...");
        Debug.Log("http://" + ServerName + "/api/getvedetail?rels=no&val=yes&id=" + AroundAsset);
        WWW www = new WWW("http://" + ServerName + "/api/getvedetail?rels=no&val=yes&id=" + AroundAsset);
        yield return www;

        EnvironmentAsset = AroundAsset;
        VEDetails = www.text; 
    }

    private IEnumerator RequestSystemDetail(object[] para)
    {
        Debug.Log("Loading System Information From http://" + ServerName + "/api/getconfiguration");
        WWW www = new WWW("http://" + ServerName + "/api/getconfiguration");
        yield return www;

        LoadSysConfig(www.text);
        Debug.Log("System Configuration Successfully Loaded.");
    }

    

    /// <summary>
    /// Chooses by ModelID: 0 keeps the placeholder as the object, -1 builds a flat quad on it, and
    /// any other value swaps in a cached model or starts a download. Only the cached path and the
    /// two special cases finish synchronously; the download path leaves Loading true for
    /// RequestObjectModel to clear.
    /// </summary>
    private void GetObjectModel(ObjectDetail OB)
    {
        if (OB.ModelID == 0)
        {
            Debug.Log("This asset doesn't HAVE a model. Try again");
            Loading = false;

            Created.Add(new ObjectIndex(OB.ID, OB.Temporary));

            Identity Idd = OB.Temporary.GetComponent<Identity>();
            if (Idd == null)
            {
                Idd = OB.Temporary.AddComponent<Identity>();
            }

            Idd.ARDIID = OB.ID;
            Idd.Name = OB.Name;
            Idd.TagName = OB.ERN;

            // FocusOn and ShowDashboard are added together, and only when no FocusOn exists, so a
            // placeholder that already has FocusOn gets no dashboard action here.
            if (OB.Temporary.GetComponent<FocusOn>() == null)
            {
                FocusOn F1 = OB.Temporary.AddComponent<FocusOn>();
                F1.Name = "Focus";

                //add dashboard exec 
                ShowDashboard SD1 = OB.Temporary.AddComponent<ShowDashboard>();
                SD1.ItemID = OB.ID.ToString();
                SD1.Name = "Show Dashboard";
            }
        }
        else if (OB.ModelID == -1)   //flat portal
        {
            MeshFilter MF = OB.Temporary.GetComponent<MeshFilter>();
            Mesh M = null;

            if (M == null)
            {
                // Builds a 1x1 quad centred on the origin in the XY plane. The UVs are mirrored
                // horizontally: vertex 0 at x = -0.5 takes u = 1 and vertex 1 at x = 0.5 takes u =
                // 0.
                M = new Mesh();

                Vector3[] newVertices = new Vector3[4];
                newVertices[0] = new Vector3(-0.5f, -0.5f, 0);
                newVertices[1] = new Vector3(0.5f, -0.5f, 0);
                newVertices[2] = new Vector3(0.5f, 0.5f, 0);
                newVertices[3] = new Vector3(-0.5f, 0.5f, 0);

                M.vertices = newVertices;

                Vector2[] newUVs = new Vector2[4];
                newUVs[0] = new Vector2(1, 0);
                newUVs[1] = new Vector2(0, 0);
                newUVs[2] = new Vector2(0, 1);
                newUVs[3] = new Vector2(1, 1);

                M.uv = newUVs;

                // Two triangles, 0-1-2 and 2-3-0, share the diagonal between vertices 0 and 2 to
                // cover the square.
                int[] newTriangles = new int[6] { 0, 1, 2, 2, 3, 0 };

                M.SetTriangles(newTriangles, 0);
                M.RecalculateNormals();
            }

            // Assumes the placeholder already carries a MeshFilter and, further down, a
            // MeshRenderer.
            MF.sharedMesh = M;

            Created.Add(new ObjectIndex(OB.ID, OB.Temporary));

            Identity IDD = OB.Temporary.GetComponent<Identity>();
            if (IDD == null)
            {
                IDD = OB.Temporary.AddComponent<Identity>();
            }

            Bounds LE = GetRendererBoundsFor(OB.Temporary);
            // The inverse of the measured size on each axis, stored as OriginalScale in the same
            // way RequestObjectModel does for downloaded models.
            Vector3 LossyScale = new Vector3(1 / (LE.extents.x * 2), 1 / (LE.extents.y * 2), 1 / (LE.extents.z * 2));
            OB.Temporary.AddComponent<OriginalScaling>().OriginalScale = LossyScale;

            IDD.ARDIID = OB.ID;
            IDD.Name = OB.Name;
            IDD.TagName = OB.ERN;

            ApplyObjectXML(OB.Temporary, OB.Data, null);

            //Apply Holographic Material

            MeshRenderer MR = OB.Temporary.GetComponent<MeshRenderer>();
            // Setting both the main colour and _TintColor to alpha 0.8 covers shaders that read
            // either property.
            MR.material = Holographic;
            MR.material.color = new Color(1, 1, 1, 0.8f);
            MR.material.SetColor("_TintColor", new Color(1, 1, 1, 0.8f));

            Loading = false;
        }
        else
        {
            Loading = true;

            Debug.Log("Getting Object Model " + OB.ModelID + " For Asset " + OB.ID);

            // Cache hit: the stored model is cloned and sized like a fresh download, with no
            // network request.
            if (CachedModels.ContainsKey(OB.ModelID))
            {
                Debug.Log("Using Cached Model");

                ModelCacheDetail MC = CachedModels[OB.ModelID];

                GameObject G = Instantiate(MC.Model);

                G.transform.parent = OB.Temporary.transform.parent;
                G.transform.position = OB.Temporary.transform.position;
                G.transform.rotation = OB.Temporary.transform.rotation;
                G.transform.localScale = OB.Temporary.transform.localScale;
                G.name = OB.Name;

                // Multiplies the placeholder's scale by the compensation stored when the model was
                // first downloaded. For example, a placeholder scale of (2,2,2) with compensation
                // (0.5,0.5,0.5) gives (1,1,1).
                G.transform.localScale = new Vector3(G.transform.localScale.x * MC.CompensatingScale.x, G.transform.localScale.y * MC.CompensatingScale.y, G.transform.localScale.z * MC.CompensatingScale.z);


                // Iterates backwards because each reparented child leaves the placeholder, which
                // shifts the indices of the children still there.
                for (int i = OB.Temporary.transform.childCount - 1; i >= 0; i--)
                {
                    OB.Temporary.transform.GetChild(i).transform.parent = G.transform;
                }
                Destroy(OB.Temporary);

                //push back out
                OB.Temporary = G;
                OB.Temporary.tag = "Visualisation";
                // The new object is left inactive; it is recorded in Created for later activation.
                G.SetActive(false); ;


                Loading = false;

                CopyProperties(G, OB);

                Created.Add(new ObjectIndex(OB.ID, G));
            }
            else
            {
                Debug.Log("Fetching Remote Model");

                object[] parameter1 = new object[1];
                parameter1[0] = OB;
                StartCoroutine(RequestObjectModel(parameter1));
            }			
		}
	}

    /// <summary>
    /// Copies the anim reference of A's Laminator to B, adding a Laminator to B if it has none.
    /// Does nothing when A has no Laminator.
    /// </summary>
    private void CopyAnimations(GameObject A, GameObject B)
    {
        Laminator L = A.GetComponent<Laminator>();
        if (L != null)
        {
            Laminator LL = B.GetComponent<Laminator>();
            if (LL == null)
            {
                LL = B.AddComponent<Laminator>();
            }
            LL.anim = L.anim;
        }
    }

    /// <summary>
    /// Downloads the model for para[0] (an ObjectDetail), picks a loader from the response
    /// Content-Type, then replaces the placeholder with the result. It also serves every other
    /// object in ObjectsPresent waiting on the same model ID by cloning the new model.
    /// </summary>
    private IEnumerator RequestObjectModel(object[] para)
    {
        ObjectDetail OB = (ObjectDetail)para[0];

        int IDn = OB.ModelID;
        string ID = OB.ModelID.ToString();
        XmlNode N = OB.Data;

        Loading = true;

        // The Ticks timestamp makes each URL unique, so an earlier response is not reused for the
        // same model.
        string URL = "http://" + ServerName + "/api/getobjmodel?id=" + ID + "&ver=" + Application.unityVersion + "&ts=" + DateTime.Now.Ticks;

        if (OptimisedEnvBuild.LQModels)
        {
            URL += "&lq=true";
        }

        Debug.Log("Fetching " + URL);
        WWW www = new WWW(URL);
        yield return www;

        // When there is no Content-Type header the string is empty, and the response is treated as
        // an asset bundle by the final else branch.
        string ContentType = www.responseHeaders.ContainsKey("CONTENT-TYPE") ? www.responseHeaders["CONTENT-TYPE"] : "";
        Debug.Log("Fetched http://" + ServerName + "/api/getobjmodel?id=" + ID + "&ts=" + DateTime.Now.Ticks + " - " + ContentType);

        GameObject G = null;
        // HTML content is only logged; it still falls through to the bundle branch below, as it
        // matches neither text/plain nor octet-stream.
        if (ContentType.ToLower().IndexOf("text/html") != -1)
        {
            Debug.Log("Returned HTML Content: " + www.text);
        }

        if (ContentType.ToLower().IndexOf("text/plain") != -1)
        {
            Debug.Log("Loading Object...");
            G = LoadObject(www.text, N, null);
            try
            {
                // Dictionary.Add throws on a duplicate key, which is swallowed here, so the first
                // cached entry for a model ID is kept.
                CachedModels.Add(IDn, new ModelCacheDetail(G, false));
            }
            catch
            {
            }
        }
        else if (ContentType.ToLower().IndexOf("octet-stream") != -1)
        {
            Debug.Log("Loading Object...");
            G = LoadObjectBinary(www.bytes, N, null);
            try
            {
                CachedModels.Add(IDn, new ModelCacheDetail(G, false));
            }
            catch
            {
            }
        }
        else
        {
            Debug.Log("Loading Bundle Object!");
            G = LoadBundleObject(www.assetBundle, OB, null);
            if (G == null)
            {
                Debug.LogError("Bundle Object Failed To Load!");
            }
            else
            {
                // Turns every collider in the bundle into a solid collider and sets animators to
                // CullUpdateTransforms before caching.
                Collider[] CL = G.GetComponentsInChildren<Collider>();
                foreach (Collider C in CL)
                {
                    C.isTrigger = false;
                }

                Animator[] AL = G.GetComponentsInChildren<Animator>();
                foreach (Animator A in AL)
                {
                    A.cullingMode = AnimatorCullingMode.CullUpdateTransforms;
                }

                try
                {
                    CachedModels.Add(IDn, new ModelCacheDetail(G, true));
                }
                catch
                {
                }
            }
        }

        Debug.Log("Finishing Model Load");

        if (G == null)
        {
            // A cube primitive stands in when no loader produced an object. It has no cache entry,
            // so the CachedModels lookup below fails.
            G = GameObject.CreatePrimitive(PrimitiveType.Cube);
        }

        string OriginalObjectName = "";

        if (G != null)
        {
            G.transform.parent = OB.Temporary.transform.parent;
            G.transform.position = OB.Temporary.transform.position;
            G.transform.rotation = OB.Temporary.transform.rotation;
            G.transform.localScale = Vector3.one;

            // Bounds are measured with the model at unit scale. LossyScale is 1 / size per axis,
            // so a mesh spanning -1..1 on x (extents.x = 1) gives 0.5 and ends up one unit wide
            // times the placeholder's scale.
            Bounds LE = GetRendererBoundsFor(G);
            Vector3 LossyScale = new Vector3(1 / (LE.extents.x * 2), 1 / (LE.extents.y * 2), 1 / (LE.extents.z * 2));

            G.transform.localScale = OB.Temporary.transform.localScale;

            if (LossyScale != Vector3.one)
            {
                // RS receives the rescale entry even when the cache lookup below fails.
                RS.Add(new RescaleInfo(G, LossyScale));

                try
                {
                    // Throws KeyNotFoundException when this model was never cached, for example
                    // the cube primitive. The catch then logs Unloaded Model Detected and skips
                    // both the scaling and OriginalScaling.
                    CachedModels[IDn].CompensatingScale = LossyScale;

                    try
                    {
                        G.transform.localScale = new Vector3(G.transform.localScale.x * LossyScale.x, G.transform.localScale.y * LossyScale.y, G.transform.localScale.z * LossyScale.z);
                    }
                    catch
                    {
                        Debug.LogError("WARNING: This model may be empty!");
                    }

                    G.AddComponent<OriginalScaling>().OriginalScale = LossyScale;
                }
                catch
                {
                    Debug.Log("Unloaded Model Detected");
                }
            }


            OriginalObjectName = OB.Name;

            G.name = OB.Name;
            G.layer = LayerNumber;
            G.tag = "Visualisation";

            Identity ID1 = G.GetComponent<Identity>();

            if (ID1 == null)
            {
                ID1 = G.AddComponent<Identity>();
            }
            ID1.Name = OB.Name;
            ID1.ARDIID = OB.ID;
            ID1.Searchable = true;
            ID1.TagName = OB.ERN;

            //Do All Sub Components Anywhere
            foreach (Identity I in G.GetComponentsInChildren<Identity>())
            {
                if (I != ID1)
                {
                    I.Name = ID1.Name + " " + I.Name;
                }
            }

            // G stays inactive, and so are the clones made from it below.
            G.SetActive(false);

            Created.Add(new ObjectIndex(OB.ID, G));

            // Children of the placeholder move onto the model before the placeholder is destroyed;
            // backwards order keeps the indices valid.
            for (int i = OB.Temporary.transform.childCount - 1; i >= 0; i--)
            {
                OB.Temporary.transform.GetChild(i).transform.parent = G.transform;
            }

            Destroy(OB.Temporary);

            Debug.Log("Model Load Complete - " + Created.Count + " Items In Queue");
        }

        Debug.Log("Scanning For Other Objects Using Model # " + OB.ModelID);
        //Also scan for any other objects waiting on this model
        for (int W = 0; W < ObjectsPresent.Count; W++)
        {
            if (ObjectsPresent[W].ModelID != 0 && ObjectsPresent[W].ID != OB.ID)
            {
                if (OB.ModelID == ObjectsPresent[W].ModelID)
                {
                    try
                    {
                        ObjectDetail Orig = ObjectsPresent[W];
                        GameObject D = Instantiate(G);

                        D.transform.parent = Orig.Temporary.transform.parent;
                        D.transform.position = Orig.Temporary.transform.position;
                        D.transform.rotation = Orig.Temporary.transform.rotation;
                        D.transform.localScale = Orig.Temporary.transform.localScale;

                        D.layer = LayerNumber;
                        D.tag = "Visualisation";
                        D.name = Orig.Name;

                        // Throws when the model has no cache entry. The catch below swallows this,
                        // so that entry is left in ObjectsPresent unprocessed.
                        Vector3 Compensation = (CachedModels[OB.ModelID].CompensatingScale);
                        D.transform.localScale = new Vector3(D.transform.localScale.x * Compensation.x, D.transform.localScale.y * Compensation.y, D.transform.localScale.z * Compensation.z);


                        for (int i = Orig.Temporary.transform.childCount - 1; i >= 0; i--)
                        {
                            Orig.Temporary.transform.GetChild(i).transform.parent = D.transform;
                        }

                        Destroy(Orig.Temporary);

                        Orig.Temporary = D;


                        Identity IDDD = D.GetComponent<Identity>();
                        if (IDDD == null)
                        {
                            IDDD = D.AddComponent<Identity>();
                        }
                        IDDD.Name = Orig.Name;
                        IDDD.ARDIID = Orig.ID;
                        IDDD.Searchable = true;
                        IDDD.TagName = Orig.ERN;

                        foreach (Identity I in D.GetComponentsInChildren<Identity>())
                        {
                            if (I != IDDD)
                            {
                                // Replaces the source object's prefix with this object's name.
                                // With OriginalObjectName Pump and Orig.Name Tank, Pump Valve
                                // becomes Tank Valve.
                                I.Name = Orig.Name + " " + I.Name.Replace(OriginalObjectName + " ", "");
                            }
                        }

                        CopyAnimations(G,D);
                        CopyProperties(D, Orig);
                        D.SetActive(false);

                        ObjectsPresent.RemoveAt(W);
                        W--;

                        Created.Add(new ObjectIndex(Orig.ID, D));
                    }
                    catch
                    {
                    }
                }
            }
        }

        Loading = false;
        yield break;
    }

    /// <summary>
    /// Expects para[0] as the asset id and optionally para[1] as a GameObject. With a GameObject
    /// the response goes to LoadBoundDetails, otherwise to LoadObjectDetails. ItemID is set only
    /// after the download.
    /// </summary>
    private IEnumerator RequestObjectDetails(object[] para)
    {
        Loading = true;
        int ID = (int)para[0];
        WWW www = new WWW("http://" + ServerName + "/api/getall?asset=" + ID);
        yield return www;

        ItemID = ID;

        if (para.Length > 1)
        {
            GameObject GG = (GameObject)para[1];
            LoadBoundDetails(GG, www.text);

        }
        else
        {
            LoadObjectDetails(www.text);
        }
    }

    /// <summary>
    /// Returns a box in G's local space that encloses the mesh bounds of its active renderers. Only
    /// the min and max corners of each mesh's bounds are transformed, so each renderer contributes
    /// two points. Renderers on layer 14 or on inactive objects are left out. With no qualifying
    /// renderer, the result is a zero-size box at the origin.
    /// </summary>
    public static Bounds GetRendererBoundsFor(GameObject G)
    {
        bool F = true;
        Bounds B = new Bounds();
        foreach (Renderer R in G.GetComponentsInChildren<Renderer>())
        {
            try
            {
                if (R.gameObject.activeSelf)
                {
                    
                    // The try/catch skips any renderer whose object has no MeshFilter, because
                    // MfiR is then null and its access throws.
                    if (R.gameObject.layer != 14)
                    {
                        MeshFilter MfiR = (MeshFilter)R.gameObject.GetComponent(typeof(MeshFilter));
                        Mesh MR = MfiR.sharedMesh;

                        if (MR == null)
                        {
                            MR = MfiR.mesh;
                        }

                        Vector3 Min = R.gameObject.transform.TransformPoint(MR.bounds.min);
                        Vector3 Max = R.gameObject.transform.TransformPoint(MR.bounds.max);

                        Min = G.transform.InverseTransformPoint(Min);
                        Max = G.transform.InverseTransformPoint(Max);

                        // The first point found starts the box with zero size, so the default box
                        // at the origin does not widen the result.
                        if (F)
                        {
                            F = false;
                            B = new Bounds(Min, Vector3.zero);
                        }
                        else
                        {
                            B.Encapsulate(Min);
                        }
                        B.Encapsulate(Max);
                    }
                }
            }
            catch
            {

            }
        }

        //Whole object bounds
        Renderer RP = G.GetComponent<Renderer>();
        // G's own renderer is measured again here without the active and layer checks; points it
        // already added leave the box unchanged.
        if (RP != null && RP.gameObject.GetComponent(typeof(MeshFilter)) != null)
        {
                   MeshFilter MfiR = (MeshFilter)RP.gameObject.GetComponent(typeof(MeshFilter));
                        Mesh MRw = MfiR.sharedMesh;

                        if (MRw == null)
                        {
                            MRw = MfiR.mesh;
                        }

                        Vector3 Min = RP.gameObject.transform.TransformPoint(MRw.bounds.min);
                        Vector3 Max = RP.gameObject.transform.TransformPoint(MRw.bounds.max);

                        Min = G.transform.InverseTransformPoint(Min);
                        Max = G.transform.InverseTransformPoint(Max);

                        if (F)
                        {
                            B = new Bounds(Min, Vector3.zero);
                        }
                        else
                        {
                            B.Encapsulate(Min);
                        }
                        B.Encapsulate(Max);
        }

        return B;
    }

    /// <summary>
    /// Returns world-space renderer bounds for G and all its descendants, recursing through each
    /// child. When G has no Renderer, the starting box is a zero-size box at the world origin, so
    /// the result always includes the origin.
    /// </summary>
    Bounds GetBoundsFor(GameObject G)
    {
        Bounds B = new Bounds();

        if (G.GetComponent<Renderer>() != null)
        {
            B = G.GetComponent<Renderer>().bounds;
        }

        int CCount = G.transform.childCount;
        for (int i = 0; i < CCount; i++)
        {
            Bounds BChild = GetBoundsFor(G.transform.GetChild(i).gameObject);
            B.Encapsulate(BChild);
        }

        return B;
    }

    /// <summary>
    /// Parses "x,y,z" with invariant culture, so '.' is the decimal separator. Any component
    /// containing an uppercase E is replaced by 0 before parsing: "1.5E-07,2,3" becomes (0,2,3).
    /// Fewer than three parts throws IndexOutOfRangeException.
    /// </summary>
    public static Vector3 StrToVector(string S)
    {
        string[] parts = S.Split(new char[] { ',' });

        if (parts[0].IndexOf('E') > -1)
        {
            parts[0] = "0";
        }
        if (parts[1].IndexOf('E') > -1)
        {
            parts[1] = "0";
        }
        if (parts[2].IndexOf('E') > -1)
        {
            parts[2] = "0";
        }

        return new Vector3(float.Parse(parts[0], CultureInfo.InvariantCulture), float.Parse(parts[1], CultureInfo.InvariantCulture), float.Parse(parts[2], CultureInfo.InvariantCulture));
    }

    //Get object by ARDID
    GameObject GetObjectByARDIID(int id)
    {
        // Linear search of Created that returns the first entry with a matching ID, or null when
        // there is none.
        foreach (ObjectIndex Oi in Created)
        {
            if (Oi.ID == id)
                return Oi.G;
        }

        return null;
    }
}
