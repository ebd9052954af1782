/*
 * Builds floor meshes from SVG text, finishes environment loading, shows the level list, restyles
 * renderers, tears state down to reload the scene around another asset, and parses XML.
 * LoadSVGEnvironment adds each built object to EnvironmentObjects, registers it with the LevelUI
 * on LevelControl, then calls FinishedLoadingEnvironmentPart. AllEnvironmentsComplete later reads
 * the renderer bounds of those objects, and LoadEnvironmentList checks their count. ReloadAround
 * clears that list along with the other load flags and caches, then passes server and asset
 * details through InterScene and reloads the scene. LoadXml takes an object argument and nulls
 * XmlProcessThread once parsing ends.
 */
using System;
using System.IO;
using System.Xml;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public partial class OptimisedEnvBuild : MonoBehaviour
{
    private void LoadSVGEnvironment(string S, int Level, string Options, Vector3 Offsets, string Name)
    {
        Debug.Log("Loading Environment from 2D SVG Vector File...");
        GameObject G = null;
        // Errors during mesh building and setup are swallowed here, so the registration steps
        // after this block still run with whatever G holds.
        try
        {
            SVGMesh MeshGet = new SVGMesh();
            G = new GameObject();
            G.name = "Floor " + Level;

            // The material line below expects FromText to have given G a MeshRenderer; if it has
            // not, the exception lands in the outer catch.
            MeshGet.FromText(G, S);
            G.GetComponent<MeshRenderer>().material = SVGMaterial;

            Vector3 Size = Vector3.one;

            Vector3 Offset = new Vector3();
            try
            {
                Offset = G.GetComponent<Renderer>().bounds.center;
            } catch
            {
            }

            // The incoming y and z are swapped, so Offsets (1, 2, 3) puts the object at (1, 3, 2)
            // and Offsets.z sets the height.
            G.transform.position = new Vector3(Offsets.x, Offsets.z, Offsets.y); // Vertical Intrusion;
            G.transform.rotation = Quaternion.identity;
            G.transform.localScale = new Vector3(1f,1f,1f);
            G.layer = EnvironmentLayerNumber;
            G.tag = "Environment";
            G.name = "Env " + Level;
            G.name = Name;
            // Only direct children are retagged; deeper descendants keep their own tag and layer.
            foreach (Transform T in G.transform)
            {
                T.gameObject.tag = "Environment";
                T.gameObject.layer = EnvironmentLayerNumber;
            }
        } catch
        {
        }

        // EnvLoaded is set whether or not the build above succeeded.
        EnvLoaded = true;
        EnvironmentObjects.Add(G);

        // The level panel receives the name G has at this moment; the Options loop below may
        // rename G afterwards.
        LevelControl.GetComponent<LevelUI>().AddLevel(G, G.name, LevelUI.LevelDetail.LayerType.vector);
        

        // The shared "Dynamic Objects" parent is created once, at the origin with unit scale;
        // ReloadAround nulls it so the next load makes a new one.
        if (Environment == null)
        {
            Environment = new GameObject();
            Environment.transform.position = Vector3.zero;
            Environment.transform.rotation = Quaternion.identity;
            Environment.transform.localScale = new Vector3(1, 1, 1);
            Environment.name = "Dynamic Objects";
        }

        // Set filename by Option
        bool First = true;
        // Only the first '|' field is used: Options "Ground|a|b" names G "Ground", while an empty
        // Options or a leading '|' gives "Env Level " + Level.
        foreach (string S2 in Options.Split('|'))
        {
            if (First)
            {
                if (S2 != "")
                {
                    G.name = S2;
                }
                else
                {
                    G.name = "Env Level " + Level;
                }
                First = false;
            }
        }

        Debug.Log("SVG Environment Load Complete - " + EnvironmentObjects.Count);
        // Called once per SVG part.
        FinishedLoadingEnvironmentPart();
    }

    private void FadeVEUI()
    {
        // Records the request time in seconds since startup.
        VEFade = Time.time;
    }

    private void AllEnvironmentsComplete()
    {
        // Runs once per load; ReloadAround clears EnvironmentsLoaded so it can run again.
        if (EnvironmentsLoaded)
        {
            return;
        }
        try
        {
            Debug.Log("Scaling Environments To Match Specified Dimensions...");

            // Find bounds.
            Vector3 Min = new Vector3(9999, 9999, 9999);
            // Sentinels let the first renderer's bounds replace them; objects without a Renderer
            // are skipped, and if none has one Delta comes out as -19998 on every axis.
            Vector3 Max = new Vector3(-9999, -9999, -9999);
            foreach (GameObject G in EnvironmentObjects)
            {
                Renderer Rend = G.GetComponent<Renderer>();
                if (Rend != null)
                {
                    Bounds Extent = Rend.bounds;
                    Vector3 Min2 = Extent.min;
                    if (Min2.x < Min.x) Min.x = Min2.x;
                    if (Min2.y < Min.y) Min.y = Min2.y;
                    if (Min2.z < Min.z) Min.z = Min2.z;
                    Min2 = Extent.max;
                    if (Min2.x > Max.x) Max.x = Min2.x;
                    if (Min2.y > Max.y) Max.y = Min2.y;
                    if (Min2.z > Max.z) Max.z = Min2.z;
                }
            }

            Debug.Log("Original Scaling: " + EnvironmentScaling);

            Vector3 Delta = Max - Min;
            Debug.Log("Object Size: " + Delta);

            float Scale = 1;
            // Each later positive test overrides the earlier one, so with all three components
            // positive the z test decides; for example, EnvironmentScaling (100, 0, 0) with
            // Delta.x 50 gives Scale 2.
            if (EnvironmentScaling.x > 0)
            {
                Scale = EnvironmentScaling.x / Delta.x;
            }
            if (EnvironmentScaling.y > 0)
            {
                Scale = EnvironmentScaling.z / Delta.y;
            }
            if (EnvironmentScaling.z > 0)
            {
                Scale = EnvironmentScaling.y / Delta.z;
            }
            Scale = Mathf.Abs(Scale);

            // Mirrors z for created objects that are not Bound and sit directly under ObjectBase,
            // so z 5 becomes -5; objects with any other parent are only logged.
            if (OptimisedEnvBuild.InvertY)
            {
                foreach (ObjectIndex OI in Created)
                {
                    if (OI.G != null && OI.Bound == false)
                    {
                        if (OI.G.transform.parent != ObjectBase.transform)
                        {
                            Debug.Log("Rejected Because " + OI.G.transform.parent.name + " <> " + ObjectBase.transform.name);
                        }
                        else
                        {
                            OI.G.transform.position = new Vector3(OI.G.transform.position.x, OI.G.transform.position.y, -OI.G.transform.position.z);
                            Debug.Log("Placing " + OI.G.name + " @ " + OI.G.transform.position);
                        }
                    }
                }
            }
        }
        catch
        {

        }
        // Set even if an exception cut the work short, so a failed pass is not retried.
        EnvironmentsLoaded = true;
    }

    private void LoadEnvironmentList()
    {
        LevelUI LUI = LevelControl.GetComponent<LevelUI>();
        // With no loaded objects and no LevelDict entries, the panel's first child is hidden and
        // the panel itself is left inactive.
        if (EnvironmentObjects.Count < 1 && LUI.LevelDict.Count < 1)
        {
            LevelControl.transform.GetChild(0).gameObject.SetActive(false);
            return;
        }
        // Hidden levels are applied before the panel is shown.
        foreach (string S in HiddenLevels)
        {
            LUI.QuickHide(S);
        }
        LUI.gameObject.SetActive(true);
        LUI.PanelButton.SetActive(true);
        LUI.gameObject.transform.GetChild(0).gameObject.SetActive(true);
    }

    /// <summary>
    /// Replaces every material slot with one BackFacingMaterial on G and, recursively, on all its
    /// descendants.
    /// </summary>
    private void SetDoubleSided(GameObject G)
    {
        Renderer R2 = G.GetComponent<Renderer>();
        if (R2 != null)
        {
            R2.materials = new Material[] { BackFacingMaterial };
        }
        for (int a = 0; a < G.transform.childCount; a++)
        {
            SetDoubleSided(G.transform.GetChild(a).gameObject);
        }
    }

    /// <summary>
    /// Tints every material on G and its descendants to GroundColour; reading Renderer.materials
    /// gives this renderer its own instances, so shared materials elsewhere keep their colour.
    /// </summary>
    private void SetFloor(GameObject G)
    {
        Renderer R2 = G.GetComponent<Renderer>();
        if (R2 != null)
        {
            int a = 0;
            Material[] NewMaterial = new Material[R2.materials.Length];
            for (a = 0; a < NewMaterial.Length; a++)
            {
                NewMaterial[a] = R2.materials[a];
            }
            R2.materials = NewMaterial;
            for (a = 0; a < NewMaterial.Length; a++)
            {
                NewMaterial[a].color = GroundColour;
            }
        }

        for (int a = 0; a < G.transform.childCount; a++)
        {
            SetFloor(G.transform.GetChild(a).gameObject);
        }

    }

    public void ReloadAround(string AssetID, string Name)
    {
        // An empty AssetID means no focus asset (-1) and clears the dynamic server source; a
        // non-numeric ID makes int.Parse throw before any teardown happens.
        if (AssetID == "")
        {
            AroundAsset = -1;
            DataCore.GetCore().GetComponent<DynamicServerSource>().Clear();
        }
        else
        {
            int Asset = int.Parse(AssetID);
            AroundAsset = Asset;
        }

        Debug.LogWarning("Detected New Server Load - Switching To " + Srv.WebServerURL + " and asset " + AroundAsset);

        // Destroys the built objects and resets every flag and cache the loading steps check, so
        // the reloaded scene starts from scratch.
        foreach (GameObject G in EnvironmentObjects)
        {
            Destroy(G);
        }
        EnvironmentObjects.Clear();
        Environment = null;

        UIPlayList.Playlist.Clear();
        ConstructionStarted = false;
        Destroy(ObjectBase);
        ObjectBase = null;
        Initialised = false;
        EnvironmentsLoaded = false;
        EnvLoaded = false;
        Created.Clear();
        ConfigLoaded = false;
        Complete = false;
        Assets.Clear();
        CachedModels.Clear();
        IsLoading = false;
        Loading = false;
        ObjectsPresent.Clear();
        ObjectsShown = false;
        RelationshipsAdded = false;
        TextureLoading = false;
        EnvBoundMin = Vector3.zero;
        EnvBoundSize = Vector3.zero;
        Faded = false;
        Reloaded = true;
        AllDone = false;

        ServerName = "";

        PDisp = DataCore.GetCore().GetComponent<PropertyDisplay>();
        PDisp.Init();


        if (VEMouseUI.Instance != null)
        {
            VEMouseUI.Instance.InteractWith(null, "Values", true);
        }

        if (Name == "")
        {
            ConnectionDetails.SetMessage("Loading New Environment");
            VEText.text = "Loading New Environment";
        }
        else
        {
            ConnectionDetails.SetMessage("Zooming In On " + Name);
            VEText.text = "Zooming In On";
        }

        // InterScene carries the focus asset, server address and credentials across the scene load
        // that follows.
        InterScene InterComm = InterScene.Get();
        InterComm.FocusAsset = AroundAsset; // Should now load the VE in a zoomed in state.
        InterComm.AssetNumber = AroundAsset;
        InterComm.ServerURL = Srv.FullServerName;
        InterComm.Username = Srv.Username;
        InterComm.Password = Srv.Password;
        InterComm.Port = Srv.WebPortNumber;
        Application.LoadLevel("Virtual Environment");
    }

    /// <summary>
    /// The object parameter matches a parameterised thread start; X must be a string.
    /// </summary>
    private void LoadXml(object X)
    {
        string S = (string)X;
        try
        {
            ProcessedXML = new XmlDocument();
            ProcessedXML.LoadXml(S);
        }
        catch
        {
            // A parse failure leaves ProcessedXML null, and XmlProcessThread is cleared in both
            // cases to mark parsing as finished.
            ProcessedXML = null;
        }
        XmlProcessThread = null;
    }
}
