/*
 * Reads an environment description from the server and builds its layers. RequestEnvironmentModels
 * waits for EnvironmentAsset, then parses extents, bounds, axis direction, viewer height and north
 * offset. It pushes these into EnvironmentConstraints and the navigation speeds, then turns each
 * child of the levels element into a map or photo object built here, or starts a coroutine that
 * downloads a model. Map and photo objects are grouped by texture URL in PhotoMapTextures.
 * FinishedLoadingEnvironmentPart compares the loaded count with EnvironmentsToLoad and, when they
 * match, starts LoadMapTexture, which downloads each URL once. Running holds the names of
 * coroutines that are in progress.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Xml;
using View360;

public partial class OptimisedEnvBuild : MonoBehaviour
{
    #region Start of Environment Request Section

    /// <summary>
    /// para[0] is the environment id used in the getenvdetail query. The coroutine's name sits in
    /// Running from the start until the last line, so other code can see that the request is still
    /// in progress.
    /// </summary>
    IEnumerator RequestEnvironmentModels(object[] para)
    {
        Running.Add("RequestEnvironmentModels");
        int ID = (int)para[0];
        // Polls every 0.1 seconds until EnvironmentAsset is no longer -1, because every level
        // request below sends EnvironmentAsset as para2[0]. RequestEnvironmentDetails is one place
        // that sets it.
        while (EnvironmentAsset == -1)
        {
            yield return new WaitForSeconds(0.1f);
        }
        Debug.Log("Requesting Environment - " + ServerName + "/api/getenvdetail?id=" + ID);
        WWW www = new WWW(ServerName + "/api/getenvdetail?id=" + ID);
        yield return www;
        XmlDocument Details = new XmlDocument();
        Details.LoadXml(www.text);

        XmlNodeList Sizes = Details.GetElementsByTagName("physicalextents");
        // physicalextents is three comma-separated numbers; "2,2,3" gives a scaling of (2,2,3).
        // Fewer parts or a non-numeric part falls back to unit scaling and sets NativeScaling.
        // These parses use the current culture, unlike the vrheight parse below.
        string[] Parts = Sizes[0].InnerText.Split(',');
        try
        {
            EnvironmentScaling = new Vector3(float.Parse(Parts[0]), float.Parse(Parts[1]), float.Parse(Parts[2]));
        }
        catch
        {
            EnvironmentScaling = new Vector3(1, 1, 1);
            NativeScaling = true;
        }

        // Bounds start at zero, so any child that is missing stays 0. The server's 2D y maps onto
        // Unity z: miny goes to EnvBoundMin.z and height goes to EnvBoundSize.z. A parse failure
        // ends the loop, and any later children are skipped.
        EnvBoundMin = new Vector3(0, 0, 0);
        EnvBoundSize = new Vector3(0, 0, 0);
        Sizes = Details.GetElementsByTagName("bounds");
        try
        {
            foreach (XmlNode item in Sizes[0].ChildNodes)
            {
                if (item.Name == "minx")
                {
                    EnvBoundMin.x = float.Parse(item.InnerText);
                }
                if (item.Name == "miny")
                {
                    EnvBoundMin.z = float.Parse(item.InnerText);
                }
                if (item.Name == "width")
                {
                    EnvBoundSize.x = float.Parse(item.InnerText);
                }
                if (item.Name == "height")
                {
                    EnvBoundSize.z = float.Parse(item.InnerText);
                }
            }
        }
        catch
        {
        }

        // If there is no yaxis element, the indexer yields null and the exception is swallowed, so
        // YAxis keeps whatever value it had before.
        Sizes = Details.GetElementsByTagName("yaxis");
        try
        {
            YAxis = Sizes[0].InnerText;
        }
        catch
        {
        }

        // The "1.8" default stays when vrheight is absent. The invariant culture makes "1.8" parse
        // the same in every locale, and a bad value also falls back to 1.8.
        string User360Pointing;
        string User360Height = "1.8";
        Sizes = Details.GetElementsByTagName("vrheight");
        try
        {
            User360Height = Sizes[0].InnerText;
        }
        catch
        {
        }
        try
        {
            HumanScaling = float.Parse(User360Height, System.Globalization.CultureInfo.InvariantCulture);
        }
        catch
        {
            HumanScaling = 1.8f;
        }

        // A north360 value becomes NorthOffset on the SceneBuilder360 component of the core
        // object. A missing element or bad number leaves NorthOffset unchanged.
        User360Pointing = "0";
        Sizes = Details.GetElementsByTagName("north360");
        try
        {
            User360Pointing = Sizes[0].InnerText;
            View360.SceneBuilder360 PositionStart = DataCore.GetCore().GetComponent<View360.SceneBuilder360>();
            PositionStart.NorthOffset = float.Parse(User360Pointing);
        }
        catch
        {
        }

        DataCore.GetCore().GetComponent<EnvironmentConstraints>();
        // The constraints take the minimum corner and size read from bounds, with the server's y
        // pair (miny, height) stored as OffsetY and Height.
        EnvironmentConstraints.OffsetX = EnvBoundMin.x;
        EnvironmentConstraints.OffsetY = EnvBoundMin.z;
        EnvironmentConstraints.Width = EnvBoundSize.x;
        EnvironmentConstraints.Height = EnvBoundSize.z;
        EnvironmentConstraints.YUp = true;
        // Both flags are reset on every call and flip only when yaxis is exactly "down". The
        // negation happens after OffsetY was assigned, so with miny 50 OffsetY stays 50 while
        // EnvBoundMin.z becomes -50.
        InvertY = false;
        if (YAxis == "down")
        {
            EnvironmentConstraints.YUp = false;
            InvertY = true;
        }
        if (InvertY)
        {
            EnvBoundMin.z = -EnvBoundMin.z;
        }

        OrbitalCamera OMove = Camera.main.transform.parent.GetComponent<OrbitalCamera>();
        if (OMove != null)
        {
            // Speeds follow the smaller horizontal extent. Width 200 and height 100 give a minimum
            // of 100, so FlightSpeed 2, WalkSpeed 2 and RunSpeed 5.
            OMove.FlightSpeed = Mathf.Min(EnvironmentConstraints.Height, EnvironmentConstraints.Width) / 50;
        }
        if (IglooController != null)
        {
            IglooController.WalkSpeed = Mathf.Min(EnvironmentConstraints.Height, EnvironmentConstraints.Width) / 50;
            IglooController.RunSpeed = Mathf.Min(EnvironmentConstraints.Height, EnvironmentConstraints.Width) / 20;
        }
        if (VRCameraState.Style == VRCameraState.VRStyle.steam)
        {
            VRNavigation vm = VRCameraState.Instance.SteamVRRig.GetComponentInChildren<VRNavigation>();
            // VR speed also divides by 25 times the viewer height: a minimum extent of 100 with
            // HumanScaling 1.8 gives 100/45 ≈ 2.22, and MaxAcc ≈ 3.33. The same formula is applied
            // to the Oculus rig below.
            vm.MaxSpeed = Mathf.Min(EnvironmentConstraints.Height, EnvironmentConstraints.Width) / (25 * HumanScaling);
            vm.MaxAcc = vm.MaxSpeed * 1.5f;
        }
        if (VRCameraState.Style == VRCameraState.VRStyle.oculus)
        {
            OculusVRNavigation vm = VRCameraState.Instance.OculusVRRig.GetComponentInChildren<OculusVRNavigation>();
            vm.MaxSpeed = Mathf.Min(EnvironmentConstraints.Height, EnvironmentConstraints.Width) / (25 * HumanScaling);
            vm.MaxAcc = vm.MaxSpeed * 1.5f;
        }

        // EnvironmentsToLoad is set to the number of level nodes before any layer starts, because
        // FinishedLoadingEnvironmentPart compares against it as objects are added. Progressor is
        // the zero-based position of the node.
        Sizes = Details.GetElementsByTagName("levels");
        int Progressor = -1;
        bool LayerLoaded = false;
        EnvironmentsToLoad = Sizes[0].ChildNodes.Count;
        foreach (XmlNode item in Sizes[0].ChildNodes)
        {
            Progressor++;
            Vector3 offset = Vector3.zero;
            // Slot layout read by index in the Request*Model coroutines: [0] asset id, [1] level
            // number or null, [2] inner text plus options, [3] raw inner text, [4] offset, [5] the
            // XML node. Keep this order.
            object[] para2 = new object[6];
            para2[0] = EnvironmentAsset;
            // An inner text of "*" leaves the level null, so the request URL has no level
            // parameter. Otherwise the level defaults to position plus one (the first node gives
            // 1) and is replaced by an integer id attribute if one exists.
            if (item.InnerText == "*")
            {
                para2[1] = null;
            }
            else
            {
                para2[1] = (Progressor + 1);
                try
                {
                    para2[1] = int.Parse(item.Attributes["id"].Value);
                }
                catch
                {
                }
            }
            // Options are appended after a "|". Inner text "Ground" with options "map" gives
            // "Ground|map", which the split further down reads as the tokens "Ground" and "map".
            string ItemPart = item.InnerText;
            try
            {
                try
                {
                    XmlNode MapProj = item.Attributes.GetNamedItem("options");
                    if (MapProj != null)
                    {
                        ItemPart += "|" + MapProj.Value;
                    }
                }
                catch { }
            }
            catch
            {
            }

            // The z, offsetx and offsety attributes each default to 0 independently. LevelZ keeps
            // z before any branch below lowers offset.z.
            try
            {
                offset.z = float.Parse(item.Attributes["z"].Value);
            }
            catch
            {
            }
            float LevelZ = offset.z;
            try
            {
                offset.x = float.Parse(item.Attributes["offsetx"].Value);
            }
            catch
            {
            }
            try
            {
                offset.y = float.Parse(item.Attributes["offsety"].Value);
            }
            catch
            {
            }
            // para2[4] receives a boxed copy of the Vector3, so later changes to offset do not
            // reach it unless it is assigned again, as the svgmap branch does.
            para2[2] = ItemPart;
            para2[3] = item.InnerText;
            para2[4] = offset;
            para2[5] = item;
            // Only the exact value "true" adds the layer's inner text to HiddenLevels.
            XmlNode hid = item.Attributes.GetNamedItem("hidden");
            if (hid != null)
            {
                if (hid.Value == "true")
                {
                    HiddenLevels.Add(item.InnerText);
                }
            }

            // Every "|" token is tested, so one layer can start more than one loader. HasMap
            // suppresses the generic model request at the end of the loop.
            bool HasMap = false;
            foreach (string st in ItemPart.Split('|'))
            {
                if ((st == "photomap") || (st == "map"))
                {
                    // The layer number for the texture URL comes from id, and duplicateof
                    // overrides it. Two layers can therefore share one PNG URL, which is
                    // downloaded only once.
                    int osr = 0;
                    try
                    {
                        osr = int.Parse(item.Attributes["id"].Value);
                    }
                    catch
                    {
                    }
                    XmlNode ArDup = item.Attributes.GetNamedItem("duplicateof");
                    if (ArDup != null)
                    {
                        osr = int.Parse(ArDup.Value);
                    }

                    float Scaling = 1.0f;
                    XmlNode uses = item.Attributes.GetNamedItem("scale");
                    if (uses != null)
                    {
                        Scaling = float.Parse(uses.Value);
                    }

                    Vector3 TL = new Vector3(EnvBoundMin.x, EnvBoundMin.y) + new Vector3(EnvBoundSize.x, EnvBoundSize.z);
                    uses = item.Attributes.GetNamedItem("tlx");
                    if (uses != null)
                    {
                        string zv = "0";
                        try
                        {
                            zv = item.Attributes["z"].Value;
                        }
                        catch { }
                        TL = new Vector3(float.Parse(item.Attributes["tlx"].Value), float.Parse(item.Attributes["tly"].Value), float.Parse(zv));
                        Vector3 BR = new Vector3(float.Parse(item.Attributes["brx"].Value), float.Parse(item.Attributes["bry"].Value), float.Parse(zv));
                    }
                    // The z attribute, default 0, becomes the height at which PrepareMap places
                    // the map.
                    float LocalZ = 0.0f;
                    try
                    {
                        LocalZ = float.Parse(item.Attributes["z"].Value);
                    }
                    catch { }
                    // The texture URL is built from ID, the environment id passed in para[0], and
                    // not from EnvironmentAsset.
                    PrepareMap(ID, osr, LocalZ, item.InnerText, Scaling);
                    HasMap = true;
                }
                else if (st == "photo")
                {
                    // A photo layer needs an integer id attribute. Default corners with OffsetX
                    // 10, OffsetY 20, Width 100, Height 50, LevelZ 3 and OffsetZ 0 are TL
                    // (10,3,20) and BR (110,3,70). The tlx/tly/brx/bry attributes replace them,
                    // with server y going to z.
                    int osr = int.Parse(item.Attributes["id"].Value);
                    XmlNode ArDup = item.Attributes.GetNamedItem("duplicateof");
                    if (ArDup != null)
                    {
                        osr = int.Parse(ArDup.Value);
                    }
                    float Scaling = 1.0f;
                    XmlNode uses = item.Attributes.GetNamedItem("scale");
                    if (uses != null)
                    {
                        Scaling = float.Parse(uses.Value);
                    }
                    Vector3 TL = new Vector3(EnvironmentConstraints.OffsetX, EnvironmentConstraints.OffsetZ + LevelZ, EnvironmentConstraints.OffsetY);
                    Vector3 BR = TL + new Vector3(EnvironmentConstraints.Width, 0, EnvironmentConstraints.Height);
                    uses = item.Attributes.GetNamedItem("tlx");
                    if (uses != null)
                    {
                        TL = new Vector3(float.Parse(item.Attributes["tlx"].Value), LevelZ, float.Parse(item.Attributes["tly"].Value));
                        BR = new Vector3(float.Parse(item.Attributes["brx"].Value), LevelZ, float.Parse(item.Attributes["bry"].Value));
                    }

                    PreparePhoto(ID, osr, TL, BR, item.InnerText, Scaling);                    
                    HasMap = true;
                }
                else if (st == "svgmap")
                {
                    // Raises the offset's y by the environment height, then stores the new copy in
                    // para2[4] so RequestSVGModel sees the change.
                    offset.y += EnvironmentConstraints.Height;
                    para2[4] = offset;
                    StartCoroutine(RequestSVGModel(para2));
                    offset.z -= EnvironmentConstraints.Height;
                    HasMap = true;
                }
                else if (st == "ply")
                {
                    // PLY, FBX and OBJ requests also receive the XML node in para2[5]. FBX passes
                    // the raw response bytes, while the others pass text.
                    StartCoroutine(RequestPLYModel(para2));
                    offset.z -= EnvironmentConstraints.Height;
                    HasMap = true;
                }
                else if (st == "fbx")
                {
                    StartCoroutine(RequestFBXModel(para2));
                    offset.z -= EnvironmentConstraints.Height;
                    HasMap = true;
                }
                else if (st == "obj")
                {
                    StartCoroutine(RequestOBJModel(para2));
                    offset.z -= EnvironmentConstraints.Height;
                    HasMap = true;
                }
            }
            // With zero level nodes the loop body never runs and no loader can complete, so
            // EnvironmentsLoaded is set directly.
            LayerLoaded = true;
            if (HasMap == false)
            {
                StartCoroutine(RequestEnvironmentModel(para2));
            }
        }
        if (LayerLoaded == false)
        {
            EnvironmentsLoaded = true;
        }
        Debug.Log("Considering Loading Objects After Loading Environment(s)");
        // Scene objects are requested only if the configuration has already loaded.
        if (ConfigLoaded == true)
        {
            Debug.Log("  Loading Objects...");
            StartCoroutine(RequestEnvironmentDetails());
        }
        Running.Remove("RequestEnvironmentModels");
    }

    /// <summary>
    /// Builds a map as a cube with its collider disabled, sized from the bounds. Bounds parsing
    /// fills only x and z, so y is 0 unless it is set elsewhere, and it then becomes 1. Example:
    /// bounds 200×100 with yaxis "down" gives (200,1,-100), position (100,Z,-50) and scale
    /// (20,0.1,10). Scaling is applied before the position is computed, so it moves the map as well
    /// as resizing it.
    /// </summary>
    private GameObject PrepareMap(int env, int lyr, float Z, string Name, float Scaling = 1.0f)
    {
        GameObject OutMap = GameObject.CreatePrimitive(PrimitiveType.Cube);
        OutMap.GetComponent<Collider>().enabled = false;
        Vector3 MapScaling = new Vector3(EnvBoundSize.x, EnvBoundSize.y, EnvBoundSize.z);
        if (MapScaling.y == 0)
        {
            MapScaling.y = 1;
        }
        if (YAxis == "down")
        {
            MapScaling.z = -MapScaling.z;
        }
        MapScaling *= Scaling;
        OutMap.transform.position = new Vector3(MapScaling.x / 2, Z, MapScaling.z / 2);
        OutMap.transform.localScale = new Vector3(MapScaling.x / 10, MapScaling.y / 10, Mathf.Abs(MapScaling.z) / 10);
        OutMap.transform.localRotation = Quaternion.Euler(0, 180, 0);
        Debug.LogError("Rotating Map " + OutMap.name);
        OutMap.name = Name;
        OutMap.layer = UnfadedLayer;
        Debug.Log("Layer " + lyr + " is a MAP rather than a 3D model");
        OutMap.tag = "Environment";
        EnvironmentObjects.Add(OutMap);
        LevelControl.GetComponent<LevelUI>().AddLevel(OutMap, OutMap.name, LevelUI.LevelDetail.LayerType.image);
        OutMap.GetComponent<MeshRenderer>().materials = new Material[] { RasterMapMaterial };
        Debug.Log("Environment Load Complete - " + EnvironmentObjects.Count);
        // The dictionary is created lazily and groups every object that shares a texture URL, so
        // LoadMapTexture fetches each image once.
        if (PhotoMapTextures == null)
        {
            PhotoMapTextures = new Dictionary<string, List<GameObject>>();
        }
        string UsedPath = ServerName + "/media/layouts/" + env + "/" + lyr + ".png";
        if (PhotoMapTextures.ContainsKey(UsedPath))
        {
            PhotoMapTextures[UsedPath].Add(OutMap);
        }
        else
        {
            List<GameObject> Items = new List<GameObject>();
            Items.Add(OutMap);
            PhotoMapTextures.Add(UsedPath, Items);
        }
        FinishedLoadingEnvironmentPart();
        return OutMap;
    }

    /// <summary>
    /// This is called when a part of the environment has loaded, if we have had all
    /// we then need to load the background image for the environment.
    /// </summary>
    void FinishedLoadingEnvironmentPart()
    {
        // Equality, not greater-or-equal, so this fires when EnvironmentObjects reaches the number
        // of levels, counting every entry regardless of what added it. The try keeps a missing
        // message target from blocking the completion steps.
        if (EnvironmentsToLoad == EnvironmentObjects.Count)
        {
            Debug.Log("All Environments Done");
            try
            {
                ConnectionDetails.SetMessage("Loading Location");
                VEText.text = "Loading Location";
            }
            catch { }
            EnvironmentsLoaded = true;
            AllEnvironmentsComplete();
            StartCoroutine(LoadMapTexture());
            LoadEnvironmentList();
        }
    }
    /// <summary>
    /// Builds a custom quad between two corners. The corners are given to ARDIToUnity with y and z
    /// swapped back into server order. The vertices carry the world position, so the transform is
    /// left at identity and scale one.
    /// </summary>
    private GameObject PreparePhoto(int env, int lyr, Vector3 TL, Vector3 BR, string Name, float Scaling = 1.0f)
    {
        GameObject OutMap = GameObject.CreatePrimitive(PrimitiveType.Cube);
        OutMap.GetComponent<Collider>().enabled = false;
        Vector3 MapScaling = BR - TL;
        if (MapScaling.y == 0)
        {
            MapScaling.y = 1;
        }
        if (YAxis == "down")
        {
            MapScaling.z = -MapScaling.z;
        }

        Vector3 MinTL = EnvironmentConstraints.ARDIToUnity(new Vector3(TL.x, TL.z, TL.y));
        Vector3 MinBR = EnvironmentConstraints.ARDIToUnity(new Vector3(BR.x, BR.z, BR.y));
        Mesh Custmap = new Mesh();
        List<Vector3> Vertex = new List<Vector3>();
        List<int> Triangles = new List<int>();
        List<Vector2> UVS = new List<Vector2>();

        // All four vertices take TL's height: TL, TL with BR's z, BR, and BR's x with TL's z.
        Vertex.Add(MinTL);
        Vertex.Add(new Vector3(MinTL.x, MinTL.y, MinBR.z));
        Vertex.Add(MinBR);
        Vertex.Add(new Vector3(MinBR.x, MinTL.y, MinTL.z));

        Vector3 norm1 = new Vector3(MinBR.x - MinTL.x, 0, 0).normalized;
        Vector3 norm2 = new Vector3(0, 0, MinBR.z - MinTL.z).normalized;
        // For positive x and z directions the cross product points down, giving the winding 0,1,2
        // and 0,2,3. Flipping one axis mirrors the quad, and the reversed winding keeps its front
        // facing up. A zero-width side normalises to zero and takes the else branch.
        if (Vector3.Cross(norm1, norm2).y < 0)
        {        
            Triangles.Add(0);
            Triangles.Add(1);
            Triangles.Add(2);
            Triangles.Add(0);
            Triangles.Add(2);
            Triangles.Add(3);
        }
        else
        {
            Triangles.Add(0);
            Triangles.Add(2);
            Triangles.Add(1);
            Triangles.Add(0);
            Triangles.Add(3);
            Triangles.Add(2);
        }

        // With yaxis "down" the v coordinate is flipped, so the image is not mirrored top to
        // bottom.
        if (YAxis == "up")
        {
            UVS.Add(new Vector2(0, 0));
            UVS.Add(new Vector2(0, 1));
            UVS.Add(new Vector2(1, 1));
            UVS.Add(new Vector2(1, 0));
        }
        else
        {
            UVS.Add(new Vector2(0, 1));
            UVS.Add(new Vector2(0, 0));
            UVS.Add(new Vector2(1, 0));
            UVS.Add(new Vector2(1, 1));
        }
        Custmap.SetVertices(Vertex);
        Custmap.SetTriangles(Triangles, 0);
        Custmap.SetUVs(0, UVS);
        Custmap.RecalculateBounds();
        Custmap.RecalculateNormals();
        Custmap.name = "CustomImage";

        OutMap.GetComponent<MeshFilter>().mesh = Custmap;

        MapScaling *= Scaling;
        OutMap.transform.localScale = Vector3.one;
        OutMap.transform.localRotation = Quaternion.identity;
        OutMap.name = Name;
        OutMap.layer = UnfadedLayer;
        Debug.Log("Layer " + lyr + " is a MAP rather than a 3D model");
        OutMap.tag = "Environment";
        EnvironmentObjects.Add(OutMap);
        LevelControl.GetComponent<LevelUI>().AddLevel(OutMap, Name, LevelUI.LevelDetail.LayerType.photo);
        OutMap.GetComponent<MeshRenderer>().materials = new Material[] { PhotoMapMaterial };
        Debug.Log("Environment Load Complete - " + EnvironmentObjects.Count);
        if (PhotoMapTextures == null)
        {
            PhotoMapTextures = new Dictionary<string, List<GameObject>>();
        }
        string UsedPath = ServerName + "/media/layouts/" + env + "/" + lyr + ".png";
        if (PhotoMapTextures.ContainsKey(UsedPath))
        {
            PhotoMapTextures[UsedPath].Add(OutMap);
        }
        else
        {
            List<GameObject> Items = new List<GameObject>();
            Items.Add(OutMap);
            PhotoMapTextures.Add(UsedPath, Items);
        }
        FinishedLoadingEnvironmentPart();
        return OutMap;
    }
    /// <summary>
    /// Same cube-based layout as PrepareMap, except the position is taken before Scaling is
    /// applied. Bounds 200×100 with Scaling 2 centre the photo at (100,Z,50) while its scale
    /// doubles to (40,0.2,20).
    /// </summary>
    private GameObject PreparePhoto(int env, int lyr, float Z, string Name, float Scaling = 1.0f)
    {
        GameObject OutMap = GameObject.CreatePrimitive(PrimitiveType.Cube);
        OutMap.GetComponent<Collider>().enabled = false;
        Vector3 MapScaling = new Vector3(EnvBoundSize.x, EnvBoundSize.y, EnvBoundSize.z);
        if (MapScaling.y == 0)
        {
            MapScaling.y = 1;
        }
        if (YAxis == "down")
        {
            MapScaling.z = -MapScaling.z;
        }
        OutMap.transform.position = new Vector3(MapScaling.x / 2, Z, MapScaling.z / 2);
        MapScaling *= Scaling;
        OutMap.transform.localScale = new Vector3(MapScaling.x / 10, MapScaling.y / 10, Mathf.Abs(MapScaling.z) / 10);
        OutMap.transform.localRotation = Quaternion.Euler(0, 180, 0);
        Debug.LogError("Rotating Photo Object");
        OutMap.name = Name;
        OutMap.layer = UnfadedLayer;
        Debug.Log("Layer " + lyr + " is a MAP rather than a 3D model");
        OutMap.tag = "Environment";
        EnvironmentObjects.Add(OutMap);
        LevelControl.GetComponent<LevelUI>().AddLevel(OutMap, Name, LevelUI.LevelDetail.LayerType.photo);
        OutMap.GetComponent<MeshRenderer>().materials = new Material[] { PhotoMapMaterial };
        Debug.Log("Environment Load Complete - " + EnvironmentObjects.Count);
        if (PhotoMapTextures == null)
        {
            PhotoMapTextures = new Dictionary<string, List<GameObject>>();
        }
        string UsedPath = ServerName + "/media/layouts/" + env + "/" + lyr + ".png";
        if (PhotoMapTextures.ContainsKey(UsedPath))
        {
            PhotoMapTextures[UsedPath].Add(OutMap);
        }
        else
        {
            List<GameObject> Items = new List<GameObject>();
            Items.Add(OutMap);
            PhotoMapTextures.Add(UsedPath, Items);
        }
        FinishedLoadingEnvironmentPart();
        return OutMap;
    }

    /// <summary>
    /// Downloads each texture URL in turn. A failed download is skipped, and its objects keep the
    /// untextured photo or map material.
    /// </summary>
    IEnumerator LoadMapTexture()
    {
        if (PhotoMapTextures != null)
        {
            foreach (KeyValuePair<string, List<GameObject>> Keys in PhotoMapTextures)
            {
                string url = Keys.Key;
                Debug.Log("Getting Environment Texture: " + url);
                WWW www = new WWW(url);
                yield return www;
                if (string.IsNullOrEmpty(www.error))
                {
                    Texture2D tex = www.texture;
                    tex.anisoLevel = 4;
                    // Compress(true) uses high-quality compression. The texture is shared by every
                    // object listed under the URL.
                    tex.Compress(true);
                    foreach (GameObject oj in Keys.Value)
                    {
                        Renderer rend = oj.GetComponent<Renderer>();
                        rend.material.SetTexture("_MainTex", tex);
                        // rend.material gives each renderer its own material instance. The queue
                        // is 3010 plus the whole part of the bounds centre's z, so 42.7 gives 3052
                        // and layers further along z draw later. VRForceRenderQueue receives the
                        // same value.
                        rend.material.renderQueue = 3010 + (int)rend.bounds.center.z;
                        rend.gameObject.AddComponent<VRForceRenderQueue>().ForceQueue = 3010 + (int)rend.bounds.center.z;
                        ShaderHistory.UpdateBaseMaterials(rend.gameObject, false);
                    }

                }
            }
        }
    }

    /// <summary>
    /// Shared shape of the five model requests: a null para[1] requests the whole environment and
    /// passes Target 1 to the loader. Otherwise the level number is added to the query.
    /// </summary>
    IEnumerator RequestEnvironmentModel(object[] para)
    {
        int EnvAssetID = (int)para[0];
        int Target = 1;
        string message = "";
        if (para[1] == null)
        {
            message = ServerName + "/api/getenvmodel?id=" + EnvAssetID;
        }
        else
        {
            Target = (int)para[1];
            message = ServerName + "/api/getenvmodel?id=" + EnvAssetID + "&level=" + Target;
        }
        Debug.Log("Requesting Environment Model From " + message);
        WWW www = new WWW(message);
        yield return www;
        LoadEnvironment(www.text, Target, (string)para[2], (string)para[3]);
    }
    IEnumerator RequestPLYModel(object[] para)
    {
        int EnvAssetID = (int)para[0];
        int Target = 1;
        string message = "";
        if (para[1] == null)
        {
            message = ServerName + "/api/getenvmodel?id=" + EnvAssetID;
        }
        else
        {
            Target = (int)para[1];
            message = ServerName + "/api/getenvmodel?id=" + EnvAssetID + "&level=" + Target;
        }
        Debug.Log("Requesting Environment Model From " + message);
        WWW www = new WWW(message);
        yield return www;
        LoadPLYEnvironment(www.text, Target, (string)para[2], (string)para[3], (XmlNode)para[5]);
    }
    IEnumerator RequestFBXModel(object[] para)
    {
        int EnvAssetID = (int)para[0];
        int Target = 1;
        string message = "";
        if (para[1] == null)
        {
            message = ServerName + "/api/getenvmodel?id=" + EnvAssetID;
        }
        else
        {
            Target = (int)para[1];
            message = ServerName + "/api/getenvmodel?id=" + EnvAssetID + "&level=" + Target;
        }
        Debug.Log("Requesting Environment Model From " + message);
        WWW www = new WWW(message);
        yield return www;
        LoadFBXEnvironment(www.bytes, Target, (string)para[2], (string)para[3], (XmlNode)para[5]);
    }
    IEnumerator RequestOBJModel(object[] para)
    {
        int EnvAssetID = (int)para[0];
        int Target = 1;
        string message = "";
        if (para[1] == null)
        {
            message = ServerName + "/api/getenvmodel?id=" + EnvAssetID;
        }
        else
        {
            Target = (int)para[1];
            message = ServerName + "/api/getenvmodel?id=" + EnvAssetID + "&level=" + Target;
        }
        Debug.Log("Requesting Environment Model From " + message);
        WWW www = new WWW(message);
        yield return www;
        LoadOBJEnvironment(www.text, Target, (string)para[2], (string)para[3], (XmlNode)para[5]);
    }
    IEnumerator RequestSVGModel(object[] para)
    {
        int EnvAssetID = (int)para[0];
        int Target = 1;
        string message = "";
        if (para[1] == null)
        {
            message = ServerName + "/api/getenvmodel?id=" + EnvAssetID;
        }
        else
        {
            Target = (int)para[1];
            message = ServerName + "/api/getenvmodel?id=" + EnvAssetID + "&level=" + Target;
        }
        Debug.Log("Requesting Environment Model From " + message);
        WWW www = new WWW(message);
        yield return www;
        // The SVG loader runs only when the Content-Type header contains image/svg+xml, compared
        // in lower case. Any other response is dropped.
        if (www.responseHeaders.ContainsKey("CONTENT-TYPE") && www.responseHeaders["CONTENT-TYPE"].ToLower().IndexOf("image/svg+xml") != -1)
        {
            LoadSVGEnvironment(www.text, Target, (string)para[2], (Vector3)para[4], (string)para[3]);
        }
    }

    IEnumerator RequestDetails(object[] para)
    {
        // Its name stays in Running for the duration of the request.
        Running.Add("RequestDetails");
        Debug.Log("Requesting Details from " + ServerName + "/api/getdetails?id=" + EnvironmentAsset);
        WWW www = new WWW(ServerName + "/api/getdetails?id=" + EnvironmentAsset);
        yield return www;
        Running.Remove("RequestDetails");
    }
    /// <summary>
    /// para[0] is a display mode name and para[1] a gradient id. Every display mode with that name
    /// gets the downloaded gradient, clamped so its ends do not wrap, as its scale image and as the
    /// main texture of its variable material.
    /// </summary>
    IEnumerator RequestScaleTexture(object[] para)
    {
        string ModeName = (string)para[0];
        string gradID = (string)para[1];
        string message = ServerName + "/tools/gradient/getgradient?sp=" + gradID;
        WWW www = new WWW(message);

        yield return www;
        Texture2D tex = www.texture;
        www.texture.wrapMode = TextureWrapMode.Clamp;
        foreach (DisplayModeInfo dm in DataCore.GetCore().GetComponent<DisplayModeBase>().DisplayModes)
        {
            if (dm.Name == ModeName)
            {
                dm.ScaleImage = tex;
                dm.ScaleImage.wrapMode = TextureWrapMode.Clamp;
                dm.VariableMaterial.mainTexture = dm.ScaleImage;
                dm.ScaleImage.name = ModeName + " Scale";
            }
        }
    }
    /// <summary>
    /// Same as RequestScaleTexture but fills the differential scale image. Assigning the material
    /// is wrapped in a try, so a mode without a differential material keeps only the image.
    /// </summary>
    IEnumerator RequestDiffScaleTexture(object[] para)
    {
        string ModeName = (string)para[0];
        string gradID = (string)para[1];
        string message = ServerName + "/tools/gradient/getgradient?sp=" + gradID;
        WWW www = new WWW(message);

        yield return www;
        Texture2D tex = www.texture;
        www.texture.wrapMode = TextureWrapMode.Clamp;
        foreach (DisplayModeInfo dm in DataCore.GetCore().GetComponent<DisplayModeBase>().DisplayModes)
        {
            if (dm.Name == ModeName)
            {
                dm.DifferentialScaleImage = tex;
                dm.DifferentialScaleImage.wrapMode = TextureWrapMode.Clamp;
                dm.DifferentialScaleImage.name = ModeName + " Scale";
                try
                {
                    dm.DifferentialMaterial.mainTexture = dm.DifferentialScaleImage;
                }
                catch { }
            }
        }
    }

    /// <summary>
    /// Tries the getscene endpoint first, and if that returns an error it falls back to
    /// getvedetail. The fallback's result is stored whether it succeeded or not.
    /// </summary>
    IEnumerator RequestEnvironmentDetails()
    {
        Running.Add("RequestEnvironmentDetails");
        Debug.Log("Loading Environment Objects (New Method)...");
        Debug.Log(ServerName + "/api/ve/getscene?rels=no&val=yes&id=" + AroundAsset);
        WWW www = new WWW(ServerName + "/api/ve/getscene?rels=no&val=yes&id=" + AroundAsset);
        yield return www;
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.Log("Server Is Old - Trying Slower Method");
            Debug.Log(ServerName + "/api/getvedetail?rels=no&val=yes&id=" + AroundAsset);
            www = new WWW(ServerName + "/api/getvedetail?rels=no&val=yes&id=" + AroundAsset);
            yield return www;
        }
        // Setting EnvironmentAsset releases the wait loop at the top of RequestEnvironmentModels.
        // VEDetails holds the raw response text.
        EnvironmentAsset = AroundAsset;
        VEDetails = www.text;
        Running.Remove("RequestEnvironmentDetails");
    }

    /// <summary>
    /// Passes the getconfiguration response to LoadSysConfig, then logs success no matter what the
    /// response contained.
    /// </summary>
    IEnumerator RequestSystemDetail(object[] para)
    {
        Running.Add("RequestSystemDetail");
        Debug.Log("Loading System Information From " + ServerName + "/api/getconfiguration");
        WWW www = new WWW(ServerName + "/api/getconfiguration");
        yield return www;
        LoadSysConfig(www.text);
        Debug.Log("System Configuration Successfully Loaded.");
        Running.Remove("RequestSystemDetail");
    }
    #endregion
}
