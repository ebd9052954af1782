using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.IO;
using System.Diagnostics;
using System.Xml;
using System.Xml.XPath;
using ICSharpCode.SharpZipLib.Zip;
using System.Xml.Serialization;

#if UNITY_EDITOR
using UnityEditor;
#endif

public partial class OptimisedEnvBuild : MonoBehaviour
{
    private void GetObjectModel(ObjectDetail OB)
    {
        if (OB.ModelID == 0)
        {
            // This is an invisable object that just has data associated, so RETURN

            Loading = false;
            Created.Add(new ObjectIndex(OB.ID, OB.Temporary));

            Identity OBID = OB.Temporary.GetComponent<Identity>();
            if (OBID == null)
            {
                OBID = OB.Temporary.AddComponent<Identity>();
            }

            OBID.ARDIID = OB.ID;
            OBID.Name = OB.Name;
            OBID.TagName = OB.ERN;

            var MR = OB.Temporary.GetComponent<MeshRenderer>();
            if (MR != null)
            {
                MR.enabled = false;
            }
            var C = OB.Temporary.GetComponent<Collider>();
            if (C != null)
            {
                C.enabled = false;
            }
            var MF = OB.Temporary.GetComponent<MeshFilter>();
            if (MF != null)
            {
                MF.sharedMesh = null;
            }

            if (OB.Temporary.GetComponent<FocusOn>() == null)
            {
                var F = OB.Temporary.AddComponent<FocusOn>();
                F.Name = "Focus";

                var S = OB.Temporary.AddComponent<ShowDashboard>();
                S.ItemID = OB.ID + "";
                S.Name = "Show Dashboard";
            }

            return;
        }

        // This object doesn't have a model - create one on the fly
        if (OB.ModelID == -1)
        {
            var MFf = OB.Temporary.GetComponent<MeshFilter>();

            Mesh m = null;
            if (m == null)
            {
                m = new Mesh();
                m.vertices = new Vector3[]
                {
                    new Vector3 (-0.5f, -0.5f, 0f),
                    new Vector3 ( 0.5f, -0.5f, 0f ),
                    new Vector3 (0.5f, 0.5f, 0f ),
                    new Vector3 (-0.5f, 0.5f, 0f)
                };
                m.uv = new Vector2[]
                {
                    new Vector2 (1, 0),
                    new Vector2 (0, 0),
                    new Vector2 (0, 1),
                    new Vector2 (1, 1)
                };
                m.SetTriangles(new int[]
                {
                    0, 1, 2, 2, 3, 0
                }, 0);
                m.RecalculateNormals();
            }
            MFf.sharedMesh = m;

            UnityEngine.Debug.Log("This asset doesn't HAVE a model. Try again");
            Loading = false;
            Created.Add(new ObjectIndex(OB.ID, OB.Temporary));

            Identity OBID = OB.Temporary.GetComponent<Identity>();
            if (OBID == null)
            {
                OBID = OB.Temporary.AddComponent<Identity>();
            }

            var TheBounds = GetRendererBoundsFor(OB.Temporary);
            var Scl = new Vector3(1.0f / (TheBounds.extents.x * 2), 1.0f / (TheBounds.extents.y * 2), 1.0f / (TheBounds.extents.z * 2));
            var OS = OB.Temporary.AddComponent<OriginalScaling>();
            OS.OriginalScale = Scl;

            OBID.ARDIID = OB.ID;
            OBID.Name = OB.Name;
            OBID.TagName = OB.ERN;

            ApplyObjectXML(OB.Temporary, OB.Data, null);

            var MRen = OB.Temporary.GetComponent<MeshRenderer>();
            MRen.material = Holographic;
            MRen.material.color = new Color(1f, 1f, 1f, 0.8f);
            MRen.material.SetColor("_TintColor", new Color(1f, 1f, 1f, 0.8f));

            Loading = false;

            return;
        }

        Loading = true;

        // Just use the cached model
        if (CachedModels.ContainsKey(OB.ModelID))
        {
            UnityEngine.Debug.Log("Using Cached Model");
            // We've already loaded this (recently), so no need to do anything expensive, just instantiate it
            ModelCacheDetail MCD = CachedModels[OB.ModelID];
            var MC = UnityEngine.Object.Instantiate(MCD.Model);

            MC.transform.parent = OB.Temporary.transform.parent;
            MC.transform.position = OB.Temporary.transform.position;
            MC.transform.rotation = OB.Temporary.transform.rotation;
            MC.transform.localScale = OB.Temporary.transform.localScale;
            MC.name = OB.Name;

            MC.transform.localScale = new Vector3(
                MC.transform.localScale.x * MCD.CompensatingScale.x,
                MC.transform.localScale.y * MCD.CompensatingScale.y,
                MC.transform.localScale.z * MCD.CompensatingScale.z);

            // Any child objects from the place holder need to be transferred to the actual model
            for (var C = OB.Temporary.transform.childCount - 1; C >= 0; C--)
            {
                OB.Temporary.transform.GetChild(C).transform.parent = MC.transform;
            }

            // Remove the place holder
            Destroy(OB.Temporary);

            OB.Temporary = MC;
            OB.Temporary.tag = "Visualisation";

            MC.SetActive(false);

            Loading = false;

            CopyProperties(MC, OB);

            UnityEngine.Debug.Log("This asset doesn't HAVE a model. Try again");
            Loading = false;
            Created.Add(new ObjectIndex(OB.ID, MC));

            return;
        }

        object[] para = { OB };
        StartCoroutine(RequestObjectModel(para));
    }

    private void CopyAnimations(GameObject A, GameObject B)
    {
        var LamA = A.GetComponent<Laminator>();
        if (LamA != null)
        {
            var LamB = B.GetComponent<Laminator>();
            if (LamB == null)
            {
                LamB = B.AddComponent<Laminator>();
            }
            LamB.anim = LamA.anim;
        }
    }

    private void SimplifyBundleObject(GameObject G)
    {
        return;
    }

    private void InstantiateMaterials(GameObject G, string ID)
    {
        int Cnt = 0;
        MeshRenderer[] MR = G.GetComponentsInChildren<MeshRenderer>();

        if (MR.Length < 10)
        {
            foreach (MeshRenderer M in MR)
            {
                if (M.sharedMaterial == null)
                {
                    Material NM = Instantiate(Asset);
                    NM.name = "Model " + ID + " Material " + Cnt;
                    M.sharedMaterial = NM;
                    Cnt++;
                }
            }
        }
        else
        {
            Material NM = Instantiate(Asset);
            NM.name = "Model " + ID + " Common Material";

            foreach (MeshRenderer M in MR)
            {
                M.sharedMaterial = NM;
            }
        }
    }

    string FileNameClean(string S)
    {
        S = S.Replace("http://", "");
        S = S.Replace("https://", "");

        return S.Replace(":", "_");
    }

    protected string GetMD5HashFromFile(string fileName)
    {
        using (var md5 = System.Security.Cryptography.MD5.Create())
        {
            using (var stream = File.OpenRead(fileName))
            {
                return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty);
            }
        }
    }

    /// <summary>
    /// A method that will access an ARDI site and download + extract bundle files
    /// </summary>
    /// <returns></returns>
    private IEnumerator RequestModelBundle()
    {
        var CacheBundleInfo = CacheFolder + Path.DirectorySeparatorChar + FileNameClean(ServerName + Path.DirectorySeparatorChar + "bundle.md5");
        var ZipFileLocation = CacheFolder + Path.DirectorySeparatorChar + FileNameClean(ServerName + Path.DirectorySeparatorChar + "bundle.zip");
        var UnzipFileLocation = CacheFolder + Path.DirectorySeparatorChar + FileNameClean(ServerName + Path.DirectorySeparatorChar + "cache");

        UnityEngine.Debug.LogWarning("Downloading Model Bundle To " + ZipFileLocation);

        string req = ServerName + "/api/getmodelbundle";
        if (File.Exists(CacheBundleInfo))
        {
            string MD5 = File.ReadAllText(CacheBundleInfo);
            req = req + "?md5=" + MD5;
        }

        UnityEngine.Debug.Log("Fetching Bundle @ " + req);

        // Get the request, so we can get the model
        WWW www = new WWW(req);

        // Wait for the data
        yield return www;

        // Copy the data to cache
        Dictionary<string, string> Headers = www.responseHeaders;
        bool PerformFileSave = false;
        if (Headers.ContainsKey("STATUS"))
        {
            if (Headers["STATUS"].IndexOf("304") > -1)
            {
                PerformFileSave = true;
            }

            if (Headers["STATUS"].IndexOf("404") > -1)
            {
                UnityEngine.Debug.LogWarning("Old (<2023) Server - No Model Bundle Available");
                PerformFileSave = true;
            }
        }

        if (PerformFileSave == false)
        {
            try
            {
                Directory.CreateDirectory(CacheFolder + Path.DirectorySeparatorChar + FileNameClean(ServerName));
            }
            catch { }

            try
            {
                // Write the bytes to the cache file
                File.WriteAllBytes(ZipFileLocation, www.bytes);

                string MD5 = "";
                try
                {
                    MD5 = Headers["xardi-MD5"];
                }
                catch
                {
                    UnityEngine.Debug.LogError("No Bundle MD5 Hash Found");
                }
                File.WriteAllText(CacheBundleInfo, MD5);

                // Use SharpZipLib to unzip
                ZipConstants.DefaultCodePage = 0;

                if (!Directory.Exists(UnzipFileLocation))
                {
                    Directory.CreateDirectory(UnzipFileLocation);
                }
                ExtractBundle(ZipFileLocation, UnzipFileLocation);

                try
                {
                    File.Delete(ZipFileLocation);
                }
                catch
                {
                }
            }
            catch
            {
                UnityEngine.Debug.LogWarning("Unable to unzip model bundle");
            }
        }

        Loading = false;
    }

    private static void ExtractBundle(string zipPath, string targetDir)
    {
        string baseDir = Path.GetFullPath(targetDir);
        if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
        {
            baseDir += Path.DirectorySeparatorChar;
        }

        using (var zf = new ZipFile(zipPath))
        {
            byte[] buffer = new byte[4096];
            foreach (ZipEntry entry in zf)
            {
                string dest = Path.GetFullPath(Path.Combine(baseDir, entry.Name));
                if (!dest.StartsWith(baseDir, StringComparison.Ordinal))
                {
                    continue;
                }

                if (entry.IsDirectory)
                {
                    Directory.CreateDirectory(dest);
                    continue;
                }

                if (!entry.IsFile)
                {
                    continue;
                }

                Directory.CreateDirectory(Path.GetDirectoryName(dest));
                using (var input = zf.GetInputStream(entry))
                using (var output = File.Create(dest))
                {
                    int read;
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, read);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Checks if an item is in cache - looks for particular file types to check cache for
    /// </summary>
    /// <param name="name"></param>
    /// <param name="extensions"></param>
    /// <returns></returns>
    private string IsInCache(string name, string[] extensions)
    {
        if (CacheFolder == "")
        {
            // Cache not available
            return "";
        }

        string UnzipFileLocation = CacheFolder + Path.DirectorySeparatorChar + FileNameClean(ServerName + Path.DirectorySeparatorChar + "cache" + Path.DirectorySeparatorChar);
        foreach (string E in extensions)
        {
            if (File.Exists(UnzipFileLocation + name + "." + E))
            {
                return UnzipFileLocation + name + "." + E;
            }
        }

        // No cache is available
        return "";
    }

    /// <summary>
    /// Performs the request for the XML Data for a given Object ID
    /// </summary>
    /// <param name="para"></param>
    /// <returns></returns>
    private IEnumerator RequestObjectDetails(object[] para)
    {
        Running.Add("RequestObjectDetails");

        Loading = true;
        int ID = (int)para[0];

        WWW www = new WWW(ServerName + "/api/getall?asset=" + ID);
        yield return www;

        ItemID = ID;

        if (para.Length > 1)
        {
            GameObject G = (GameObject)para[1];
            LoadBoundDetails(G, www.text);
        }
        else
        {
            LoadObjectDetails(www.text);
        }

        Running.Remove("RequestObjectDetails");
    }

    public static Bounds GetRendererBoundsFor(GameObject G)
    {
        bool B = true;
        Bounds Bn = new Bounds();
        var Mrs = G.GetComponentsInChildren<Renderer>();
        foreach (var renderer in Mrs)
        {
            try
            {
                if (renderer.gameObject.activeSelf == false)
                {
                    continue;
                }

                if (renderer.gameObject.layer == 14)
                {
                    continue;
                }

                if (renderer.gameObject.layer == 20)
                {
                    continue;
                }

                var MF = renderer.gameObject.GetComponent<MeshFilter>();
                var Mesh = MF.sharedMesh;
                if (Mesh == null)
                {
                    Mesh = MF.mesh;
                }

                var A = renderer.gameObject.transform.TransformPoint(Mesh.bounds.min);
                var Z = renderer.gameObject.transform.TransformPoint(Mesh.bounds.max);

                A = G.transform.InverseTransformPoint(A);
                Z = G.transform.InverseTransformPoint(Z);

                if (B == true)
                {
                    B = false;
                    Bn = new Bounds(A, Vector3.zero);
                }
                else
                {
                    Bn.Encapsulate(A);
                }
                Bn.Encapsulate(Z);
            }
            catch { }
        }

        var SelfMr = G.GetComponent<Renderer>();
        if (SelfMr != null)
        {
            var MF = SelfMr.gameObject.GetComponent<MeshFilter>();
            var Mesh = MF.sharedMesh;
            if (Mesh == null)
            {
                Mesh = MF.mesh;
            }

            var A = SelfMr.gameObject.transform.TransformPoint(Mesh.bounds.min);
            var Z = SelfMr.gameObject.transform.TransformPoint(Mesh.bounds.max);

            A = G.transform.InverseTransformPoint(A);
            Z = G.transform.InverseTransformPoint(Z);

            if (B == true)
            {
                Bn = new Bounds(A, Vector3.zero);
            }
            else
            {
                Bn.Encapsulate(A);
            }
            Bn.Encapsulate(Z);
        }

        return Bn;
    }

    private Bounds GetBoundsFor(GameObject G)
    {
        Bounds B = new Bounds();

        if (G.GetComponent<Renderer>() != null)
        {
            B = G.GetComponent<Renderer>().bounds;
        }

        var C = G.transform.childCount;
        for (int i = 0; i < C; i++)
        {
            var CB = GetBoundsFor(G.transform.GetChild(i).gameObject);
            B.Encapsulate(CB);
        }

        return B;
    }

    public static Vector3 StrToVector(string S)
    {
        string[] Parts = S.Split(new char[] { ',' });
        if (Parts[0].IndexOf('E') > -1)
        {
            Parts[0] = "0";
        }
        if (Parts[1].IndexOf('E') > -1)
        {
            Parts[1] = "0";
        }
        if (Parts[2].IndexOf('E') > -1)
        {
            Parts[2] = "0";
        }
        return new Vector3(float.Parse(Parts[0], System.Globalization.CultureInfo.InvariantCulture), float.Parse(Parts[1], System.Globalization.CultureInfo.InvariantCulture), float.Parse(Parts[2], System.Globalization.CultureInfo.InvariantCulture));
    }

    public GameObject GetObjectByARDIID(int id)
    {
        foreach (var O in Created)
        {
            if (O.ID == id)
            {
                return O.G;
            }
        }

        return null;
    }

    // Get the in world object from a given ID
    public GameObject GetGameObjectFromID(int id)
    {
        foreach (var O in Created)
        {
            if (O.ID == id)
            {
                return O.G;
            }
        }

        if (IDMapping.ContainsKey(id))
        {
            return IDMapping[id];
        }

        return null;
    }

    private void PersistentCallback(string S)
    {
        try
        {
            if (S != null)
            {
                XmlDocument X = new XmlDocument();
                X.LoadXml(S);

                // Do perpsectives
                var NL = X.GetElementsByTagName("data");
                foreach (XmlNode N in NL)
                {
                    if (N.Attributes["type"].Value == "1")
                    {
                        var Bts = N.InnerText.Split(new char[] { '|' });
                        PerspectiveUI.CameraDetails CD = new PerspectiveUI.CameraDetails();

                        CD.Name = Bts[0];
                        CD.Distance = int.Parse(Bts[3]);

                        var Posl = Bts[1].Split(new char[] { ',' });
                        CD.Position = new Vector3(float.Parse(Posl[0]), float.Parse(Posl[1]), float.Parse(Posl[2]));

                        Posl = Bts[2].Split(new char[] { ',' });
                        CD.Direction = Quaternion.Euler(float.Parse(Posl[0]), float.Parse(Posl[1]), float.Parse(Posl[2]));

                        if (N.Attributes.GetNamedItem("source") != null)
                        {
                            CD.Fixed = true;
                        }

                        try
                        {
                            CD.LockedTo = int.Parse(Bts[4]);
                        }
                        catch { }

                        this.UIPersp.AddCamera(CD, true);
                    }
                }
            }
            this.UIPersp.RefreshList();
        }
        catch
        {
        }
    }

    // Env ( Contents, Level, Option )
    // Env assumes the contents are in OBJ format
    private void LoadEnvironment(string S, int Level, string Options, string Name)
    {
        UnityEngine.Debug.Log("Loading Environment from OBJ Model File...");

        try
        {
            Environment = OBJCreator.CreateFromText(S, "Floor " + Level.ToString(), false);

            UnityEngine.Debug.Log("Got OBJ Environment: " + Environment.name);

            // Set all the children to have the correct material as well
            if (Environment.transform.childCount > 0)
            {
                foreach (var CR in Environment.GetComponentsInChildren<Renderer>())
                {
                    CR.material = DrawnIn;
                }
            }
            else
            {
                Environment.GetComponent<Renderer>().material = DrawnIn;
            }

            Vector3 Scale = new Vector3(1, 1, 1);
            Vector3 CenterPoint = new Vector3(0, 0, 0);
            try
            {
                CenterPoint = Environment.GetComponent<Renderer>().bounds.center;
            }
            catch { }

            Environment.transform.position = new Vector3(0, 0, 0);

            Environment.transform.rotation = Quaternion.identity;
            Environment.transform.localScale = new Vector3(1f, 1f, 1f);
            Environment.layer = EnvironmentLayerNumber;
            Environment.tag = "Environment";
            Environment.name = "Env " + Level;
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogWarning("Error Processing Environment - " + e.Message + " / " + e.StackTrace);
        }

        EnvLoaded = true;

        try
        {
            var EMF = Environment.GetComponent<MeshFilter>();
            var EC = Environment.AddComponent<MeshCollider>();
            EC.sharedMesh = EMF.sharedMesh;
        }
        catch { }

        EnvironmentObjects.Add(Environment);
        LevelControl.GetComponent<LevelUI>().AddLevel(Environment, Name, LevelUI.LevelDetail.LayerType.mesh);

        if (Environment == null)
        {
            this.Environment = new GameObject();
            this.Environment.transform.position = new Vector3(0, 0, 0);
            this.Environment.transform.rotation = Quaternion.identity;
            this.Environment.transform.localScale = new Vector3(1f, 1f, 1f);
            this.Environment.name = "Dynamic Objects";
        }

        string[] envopts = Options.Split(new char[] { '|' });

        bool First = true;
        foreach (string O in envopts)
        {
            if (First == true)
            {
                if (O != "")
                {
                    Environment.name = O;
                }
                else
                {
                    Environment.name = "Env Level " + Level;
                }
                First = false;
                continue;
            }

            // options can be floor, doublesided or map for now
            if (O == "doublesided")
            {
                SetDoubleSided(Environment);
            }
            if (O == "floor")
            {
                SetFloor(Environment);
            }
            if (O == "map")
            {
                foreach (var MR in Environment.GetComponentsInChildren<Renderer>())
                {
                    MR.material = VectorMapMaterial;
                }
            }
        }

        UnityEngine.Debug.Log("Environment Load Complete - " + EnvironmentObjects.Count);

        FinishedLoadingEnvironmentPart();
    }

    // Env ( Contents, Level, Option )
    // Env assumes the contents are in PLY format
    private void LoadPLYEnvironment(string S, int Level, string Options, string Name, XmlNode N)
    {
        UnityEngine.Debug.Log("Loading Environment from PLY Model File...");

        try
        {
            try
            {
                // PLY import
                this.Environment = PLYImport.ImportPLYFile(S, true);
            }
            catch (System.Exception)
            {
                this.Environment = null;
            }

            if (this.Environment == null)
            {
                UnityEngine.Debug.LogError("ERROR: Unable to load PLY file.");

                FinishedLoadingEnvironmentPart();
                return;
            }

            // Set the level name
            this.Environment.name = "Floor " + Level.ToString();

            // Set all the children to have the correct material as well
            if (this.Environment.transform.childCount > 0)
            {
                foreach (var CR in this.Environment.GetComponentsInChildren<Renderer>())
                {
                    CR.material = DrawnIn;
                }
            }
            else
            {
                this.Environment.GetComponent<Renderer>().material = DrawnIn;
            }

            Vector3 Scale = new Vector3(1, 1, 1);
            Vector3 CenterPoint = new Vector3(0, 0, 0);
            try
            {
                CenterPoint = this.Environment.GetComponent<Renderer>().bounds.center;
            }
            catch { }

            Environment.transform.position = new Vector3(0, 0, 0);

            Environment.transform.rotation = Quaternion.identity;
            Environment.transform.localScale = new Vector3(1f, 1f, 1f);
            Environment.layer = UnfadedLayer;

            Environment.tag = "Environment";
            Environment.name = "Env " + Level;
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError("ERROR: Unable to load PLY file: " + e.Message + " / " + e.StackTrace);
        }

        EnvLoaded = true;

        try
        {
            var EMF = Environment.GetComponent<MeshFilter>();
            var EC = Environment.AddComponent<MeshCollider>();
            EC.sharedMesh = EMF.sharedMesh;
        }
        catch { }

        // Set the layers
        foreach (Transform T in this.Environment.transform)
        {
            T.gameObject.layer = UnfadedLayer;
            T.gameObject.tag = "Environment";
        }

        EnvironmentObjects.Add(Environment);

        if (Environment == null)
        {
            this.Environment = new GameObject();
            this.Environment.transform.position = new Vector3(0, 0, 0);
            this.Environment.transform.rotation = Quaternion.identity;
            this.Environment.transform.localScale = new Vector3(1f, 1f, 1f);
            this.Environment.name = "Dynamic Objects";
        }

        UnityEngine.Debug.Log("Environment Load Complete - " + EnvironmentObjects.Count);

        FinishedLoadingEnvironmentMesh(this.Environment, Options, Name, N);

        FinishedLoadingEnvironmentPart();
    }

    // Env ( Contents, Level, Option )
    // Env assumes the contents are in FBX format
    private void LoadFBXEnvironment(byte[] buf, int Level, string Options, string Name, XmlNode N)
    {
        UnityEngine.Debug.Log("Loading Environment from FBX Model File...");

        try
        {
            MemoryStream MS = new MemoryStream(buf);
            Environment = FBXCreator.CreateFromBinary(MS, false);

            if (Environment == null)
            {
                UnityEngine.Debug.LogError("ERROR: Unable to load FBX file.");

                FinishedLoadingEnvironmentPart();
                return;
            }

            // Set the level name
            Environment.name = "Floor " + Level.ToString();

            // Set all the children to have the correct material as well
            if (Environment.transform.childCount > 0)
            {
                foreach (var CR in Environment.GetComponentsInChildren<Renderer>())
                {
                    CR.material = DrawnIn;
                }
            }
            else
            {
                Environment.GetComponent<Renderer>().material = DrawnIn;
            }

            Vector3 Scale = new Vector3(1, 1, 1);
            Vector3 CenterPoint = new Vector3(0, 0, 0);
            try
            {
                CenterPoint = Environment.GetComponent<Renderer>().bounds.center;
            }
            catch { }

            Environment.transform.position = new Vector3(0, 0, 0);

            Environment.transform.rotation = Quaternion.identity;
            Environment.transform.localScale = new Vector3(1f, 1f, 1f);
            Environment.layer = UnfadedLayer;

            Environment.tag = "Environment";
            Environment.name = "Env " + Level;
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError("ERROR: Unable to load PLY file: " + e.Message + " / " + e.StackTrace);
        }

        EnvLoaded = true;

        try
        {
            var EMF = Environment.GetComponent<MeshFilter>();
            var EC = Environment.AddComponent<MeshCollider>();
            EC.sharedMesh = EMF.sharedMesh;
        }
        catch { }

        if (Environment != null)
        foreach (var MR in Environment.GetComponentsInChildren<MeshRenderer>())
        {
            MR.material = HoloBuildingMaterial;
        }

        EnvironmentObjects.Add(Environment);

        if (Environment == null)
        {
            this.Environment = new GameObject();
            this.Environment.transform.position = new Vector3(0, 0, 0);
            this.Environment.transform.rotation = Quaternion.identity;
            this.Environment.transform.localScale = new Vector3(1f, 1f, 1f);
            this.Environment.name = "Dynamic Objects";
        }

        UnityEngine.Debug.Log("Environment Load Complete - " + EnvironmentObjects.Count);

        FinishedLoadingEnvironmentMesh(Environment, Options, Name, N);

        FinishedLoadingEnvironmentPart();
    }

    // Env ( Contents, Level, Option )
    // Env assumes the contents are in OBJ format
    private void LoadOBJEnvironment(string S, int Level, string Options, string Name, XmlNode N)
    {
        UnityEngine.Debug.Log("Loading Environment from OBJ Model File...");

        try
        {
            Environment = OBJCreator.CreateFromText(S, "Environment", false);

            if (Environment == null)
            {
                UnityEngine.Debug.LogError("ERROR: Unable to load OBJ file.");
                FinishedLoadingEnvironmentPart();
                return;
            }

            Environment.name = "Floor " + Level.ToString();
            // Set all the children to have the correct material as well
            if (Environment.transform.childCount > 0)
            {
                foreach (var CR in Environment.GetComponentsInChildren<Renderer>())
                {
                    CR.material = DrawnIn;
                }
            }
            else
            {
                Environment.GetComponent<Renderer>().material = DrawnIn;
            }

            Vector3 Scale = new Vector3(1, 1, 1);
            Vector3 CenterPoint = new Vector3(0, 0, 0);
            try
            {
                CenterPoint = Environment.GetComponent<Renderer>().bounds.center;
            }
            catch { }

            Environment.transform.position = new Vector3(0, 0, 0);

            Environment.transform.rotation = Quaternion.identity;
            Environment.transform.localScale = new Vector3(1f, 1f, 1f);
            Environment.layer = UnfadedLayer;
            Environment.tag = "Environment";
            Environment.name = "Env " + Level;

            foreach (var MR in Environment.GetComponentsInChildren<MeshRenderer>())
            {
                MR.material = HoloBuildingMaterial;
            }
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError("ERROR: Unable to load OBJ file: " + e.Message + " / " + e.StackTrace);
        }

        EnvLoaded = true;

        try
        {
            var EMF = Environment.GetComponent<MeshFilter>();
            var EC = Environment.AddComponent<MeshCollider>();
            EC.sharedMesh = EMF.sharedMesh;
        }
        catch { }

        EnvironmentObjects.Add(Environment);

        if (Environment == null)
        {
            this.Environment = new GameObject();
            this.Environment.transform.position = new Vector3(0, 0, 0);
            this.Environment.transform.rotation = Quaternion.identity;
            this.Environment.transform.localScale = new Vector3(1f, 1f, 1f);
            this.Environment.name = "Dynamic Objects";
        }

        UnityEngine.Debug.Log("Environment Load Complete - " + EnvironmentObjects.Count);

        FinishedLoadingEnvironmentMesh(Environment, Options, Name, N);

        FinishedLoadingEnvironmentPart();
    }

    private void FinishedLoadingEnvironmentMesh(GameObject E, string Opts, string Nm, XmlNode N)
    {
        // Options for UI - this can be extended to more options at a later date!

        E.name = Nm;

        Material M = HoloBuildingMaterial;
        var MA = N.Attributes.GetNamedItem("shader");
        if (MA != null)
        {
            // Search through for shader change
            foreach (var MM in EnvironmentMaterials)
            {
                if (MM.Name == MA.Value)
                {
                    M = MM.Mat;
                    break;
                }
            }

            // Apply to the model
            foreach (var MMM in E.GetComponentsInChildren<MeshRenderer>())
            {
                MMM.sharedMaterial = M;
            }
        }

        MA = N.Attributes.GetNamedItem("z");
        if (MA != null)
        {
            E.transform.localPosition = new Vector3(E.transform.localPosition.x, float.Parse(MA.Value), E.transform.localPosition.z);
        }

        // Add level to UI
        LevelControl.GetComponent<LevelUI>().AddLevel(E, Nm, LevelUI.LevelDetail.LayerType.mesh);

        E.layer = UnfadedLayer;
    }
}

