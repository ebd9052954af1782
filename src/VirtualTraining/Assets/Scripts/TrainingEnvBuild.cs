/*
 * Builds the scene's environment and asset details from text the server supplies. XML detail
 * documents add DynamicPath components and cameras to assets that were already created, and
 * persistent data adds saved cameras. The OBJ, PLY, FBX and SVG loaders each turn one model into a
 * level object, register it in EnvironmentObjects and the level UI, and end by calling
 * FinishedLoadingEnvironmentPart. AllEnvironmentsComplete runs once after loading, guarded by
 * EnvironmentsLoaded. ReloadAround resets the shared loading flags and collections, stores the
 * server and focus asset in InterScene, and reloads the scene.
 */
#define MINIMAPONLY

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;
using System;
using System.Net.Sockets;
using System.Xml;

public partial class TrainingEnvBuild : MonoBehaviour
{
    /// <summary>
    /// Reads a details document made of asset elements. Each asset id is looked up in Created, and
    /// an unknown id is logged and skipped. Under each asset, detail children with a non-empty
    /// source hold path items, which add a DynamicPath to the asset, and camera items, which add a
    /// view to UIPersp. No exception is caught here, so one malformed attribute ends the whole load
    /// before the UI lists are refreshed.
    /// </summary>
    private void LoadDetails(string S)
    {
        XmlDocument doc = new XmlDocument();
        doc.LoadXml(S);

        // GetElementsByTagName matches asset elements at any depth, so nested assets are found as
        // well as top-level ones.
        foreach (XmlNode asset in doc.GetElementsByTagName("asset"))
        {
            int assetID = int.Parse(asset.Attributes["id"].Value);

            GameObject target = null;
            // Linear search: if two entries share an ID, the first one wins.
            foreach (ObjectIndex oi in Created)
            {
                if (oi.ID == assetID)
                {
                    target = oi.G;
                    break;
                }
            }

            if (target == null)
            {
                Debug.LogError("Unable to locate asset ID " + assetID);
                continue;
            }

            foreach (XmlNode detail in asset.ChildNodes)
            {
                // Every child of an asset is read as a detail element. A child with no source
                // attribute throws and stops the method.
                string source = detail.Attributes["source"].Value;
                Debug.Log("    Located " + source);
                if (source == "")
                    continue;

                foreach (XmlNode item in detail.ChildNodes)
                {
                    if (item.Name == "path")
                    {
                        Debug.LogWarning("Adding Dynamic Path");
                        // The component is added before its driving property is known. If no
                        // property is found, it is destroyed again in the else branch below.
                        DynamicPath path = target.AddComponent<DynamicPath>();

                        Debug.Log("Searching Variables...");
                        // The property name is chosen in three passes, each able to override the
                        // one before. First, a Location or Position shared variable sets it only
                        // if it is still null. Next, a PropertyList entry with the same name whose
                        // ID as text equals source sets it. Last, the asset's binding instructions
                        // below set it.
                        foreach (SharedVariable sv in target.GetComponents<SharedVariable>())
                        {
                            if (sv.Name == "Location" || sv.Name == "Position")
                            {
                                if (path.PropertyName == null)
                                    path.PropertyName = sv.Name;
                            }
                            foreach (PropertyInfo pi in PropertyList)
                            {
                                if (pi.Name == sv.Name && pi.ID.ToString() == source)
                                    path.PropertyName = pi.Name;
                            }
                            if (path.PropertyName != "")
                                break;
                        }

                        // Bindings take final precedence. A BindingProperty whose ARDIProperty as
                        // text equals source replaces any name found above, and the first such
                        // match per instruction set wins. Exceptions here, such as from a null BP,
                        // are swallowed, and the earlier name is kept.
                        foreach (BindingInstructions bi in ToBind)
                        {
                            if (bi.AssetID == assetID)
                            {
                                try
                                {
                                    foreach (BindingProperty bp in bi.BP)
                                    {
                                        if (bp.ARDIProperty.ToString() == source)
                                        {
                                            path.PropertyName = bp.ModelProperty;
                                            break;
                                        }
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }

                        // The shared offset is read when relative and followrel points are
                        // created, and steps are handled in document order. An offsets step
                        // therefore only affects the points that come after it. For example,
                        // points listed before it get Vector3.zero.
                        Vector3 offset = Vector3.zero;
                        Vector3 rotationOffset = Vector3.zero;

                        // Point steps are parsed only when a driving property was resolved.
                        // Otherwise the path is logged as unprocessable and removed.
                        if (path.PropertyName != "")
                        {
                            foreach (XmlNode step in item.ChildNodes)
                            {
                                if (step.Name == "offsets")
                                {
                                    // The roll, pitch and yaw attributes are stored in the x, y
                                    // and z of rotationOffset, in that order.
                                    offset.x = float.Parse(step.Attributes["x"].Value);
                                    offset.y = float.Parse(step.Attributes["y"].Value);
                                    offset.z = float.Parse(step.Attributes["z"].Value);
                                    rotationOffset.x = float.Parse(step.Attributes["roll"].Value);
                                    rotationOffset.y = float.Parse(step.Attributes["pitch"].Value);
                                    rotationOffset.z = float.Parse(step.Attributes["yaw"].Value);
                                }

                                if (step.Name == "relative")
                                {
                                    DynamicPath.Point pt = new DynamicPath.Point();
                                    // perc is a percentage along the path. For example, perc="25"
                                    // gives a Percentage of 0.25.
                                    pt.Percentage = float.Parse(step.Attributes["perc"].Value) / 100f;
                                    // An offset attribute on the point itself takes the place of
                                    // the shared offset for this point only.
                                    XmlNode offsetAttr = step.Attributes.GetNamedItem("offset");
                                    if (offsetAttr != null)
                                        pt.Position = StrToVector(offsetAttr.Value);
                                    else
                                        pt.Position = offset;
                                    pt.RelativeTo = GetObjectByARDIID(int.Parse(step.Attributes["target"].Value));
                                    path.Points.Add(pt);
                                }

                                // An absolute point has a fixed position from StrToVector and no
                                // RelativeTo object.
                                if (step.Name == "point")
                                {
                                    DynamicPath.Point pt = new DynamicPath.Point();
                                    pt.Percentage = float.Parse(step.Attributes["perc"].Value) / 100f;
                                    pt.Position = StrToVector(step.Attributes["position"].Value);
                                    path.Points.Add(pt);
                                }

                                // followrel walks a chain of assets joined by a named
                                // relationship, starting from the asset attribute, and adds one
                                // point per asset visited.
                                if (step.Name == "followrel")
                                {
                                    int relationshipID = int.Parse(step.Attributes["relationship"].Value);
                                    int startID = int.Parse(step.Attributes["asset"].Value);

                                    string relationName = "";
                                    // The relationship ID is turned into a name by a lookup. With
                                    // no match, continue skips only this step and the other steps
                                    // still load.
                                    foreach (RelationInfo ri in Relationships)
                                    {
                                        if (ri.ID == relationshipID)
                                        {
                                            relationName = ri.Name;
                                            break;
                                        }
                                    }

                                    if (relationName == "")
                                    {
                                        Debug.LogError("Failed To Find Matching Relationship ID");
                                        continue;
                                    }

                                    GameObject start = GetObjectByARDIID(startID);
                                    if (start == null)
                                    {
                                        Debug.LogError("Unable To Follow Relationship - Asset Not Found ( " + startID + " )");
                                        continue;
                                    }

                                    // Each asset visited gets a point at the shared offset
                                    // relative to that asset. The next asset is the target of the
                                    // first forward RelatedTo with the same relationship name that
                                    // does not point back at the asset itself. The walk ends when
                                    // no such link is found.
                                    GameObject current = start;
                                    while (current != null)
                                    {
                                        DynamicPath.Point pt = new DynamicPath.Point();
                                        // This is a placeholder percentage. All percentages are
                                        // spaced out again after the buffers are applied.
                                        pt.Percentage = 0f;
                                        pt.Position = offset;
                                        pt.RelativeTo = current;
                                        path.Points.Add(pt);

                                        GameObject previous = current;
                                        current = null;
                                        foreach (RelatedTo rel in previous.GetComponents<RelatedTo>())
                                        {
                                            if (rel.Relationship == relationName && rel.Forwards && rel.Target != previous)
                                            {
                                                current = rel.Target;
                                                break;
                                            }
                                        }
                                    }

                                    // nearbuffer removes that many points from the front of
                                    // path.Points, which also holds points added by earlier steps.
                                    // A bad number, or more removals than there are points, throws
                                    // and is ignored, and any removals already made stay.
                                    try
                                    {
                                        int nearBuffer = 0;
                                        XmlNode near = step.Attributes.GetNamedItem("nearbuffer");
                                        if (near != null && near.Value != null)
                                            nearBuffer = int.Parse(near.Value);
                                        for (int i = 0; i < nearBuffer; i++)
                                            path.Points.RemoveAt(0);
                                    }
                                    catch
                                    {
                                    }

                                    // farbuffer trims from the end in the same way, with the same
                                    // silent stop on failure.
                                    try
                                    {
                                        int farBuffer = 0;
                                        XmlNode far = step.Attributes.GetNamedItem("farbuffer");
                                        if (far != null && far.Value != null)
                                            farBuffer = int.Parse(far.Value);
                                        for (int i = 0; i < farBuffer; i++)
                                            path.Points.RemoveAt(path.Points.Count - 1);
                                    }
                                    catch
                                    {
                                    }

                                    // Spreads every point in the path evenly, including points
                                    // from earlier steps. For example, 4 points get 0, 0.25, 0.5
                                    // and 0.75, so the last point stays below 1. With 0 points the
                                    // loop does not run.
                                    int count = path.Points.Count;
                                    float spacing = 1f / count;
                                    for (int i = 0; i < count; i++)
                                        path.Points[i].Percentage = spacing * i;

                                    Debug.Log("Loaded A Path Following A Relationship Through " + count + " Assets");
                                }
                            }

                            // Once a path is set up, the rotation binding and the combined
                            // position and rotation bindings on the same object are disabled.
                            RotationBinding rotBinding = path.gameObject.GetComponent<RotationBinding>();
                            if (rotBinding != null)
                                rotBinding.enabled = false;

                            PositionBindingCombined posCombined = path.gameObject.GetComponent<PositionBindingCombined>();
                            if (posCombined != null)
                                posCombined.enabled = false;

                            RotationBindingCombined rotCombined = path.gameObject.GetComponent<RotationBindingCombined>();
                            if (rotCombined != null)
                                rotCombined.enabled = false;
                        }
                        else
                        {
                            Debug.LogError("Unable To Process Path Detail!");
                            Destroy(path);
                        }
                    }

                    if (item.Name == "camera")
                    {
                        // A detail camera gets a fixed distance of 50 and LockedTo 0, and is added
                        // with the flag set to false, unlike persistent cameras. Its position is a
                        // comma-separated x,y,z triple.
                        PerspectiveUI.CameraDetails cam = new PerspectiveUI.CameraDetails();
                        cam.Name = item.Attributes["name"].Value;
                        cam.Distance = 50f;
                        // Needs at least three comma-separated numbers. Fewer throws and stops the
                        // whole detail load.
                        string[] parts = item.Attributes["position"].Value.Split(',');
                        cam.Position = new Vector3(float.Parse(parts[0]), float.Parse(parts[1]), float.Parse(parts[2]));
                        cam.Direction = Quaternion.Euler(float.Parse(parts[0]), float.Parse(parts[1]), float.Parse(parts[2]));
                        cam.LockedTo = 0;
                        UIPersp.AddCamera(cam, false);
                    }
                }
            }
        }

        Debug.Log("Detail Load Complete!");
        UIPlayList.RefreshList();
        UIPersp.RefreshList();
    }

    /// <summary>
    /// Adds saved cameras from a persistent-data document. Only data elements of type "1" are read.
    /// Their text is pipe-separated: name|x,y,z|euler x,y,z|distance|lockedTo. For example,
    /// "Front|0,10,-5|30,0,0|20|3" puts the view at (0,10,-5), turned 30 degrees about x, at
    /// distance 20. Any parse failure silently ends processing, including the list refresh. A null
    /// S still refreshes.
    /// </summary>
    private void PersistentCallback(string S)
    {
        try
        {
            if (S != null)
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(S);

                foreach (XmlNode data in doc.GetElementsByTagName("data"))
                {
                    if (data.Attributes["type"].Value == "1")
                    {
                        string[] fields = data.InnerText.Split('|');
                        PerspectiveUI.CameraDetails cam = new PerspectiveUI.CameraDetails();
                        cam.Name = fields[0];
                        // The distance must be an integer string here. A value like "20.5" throws
                        // and ends the whole callback.
                        cam.Distance = int.Parse(fields[3]);

                        string[] parts = fields[1].Split(',');
                        cam.Position = new Vector3(float.Parse(parts[0]), float.Parse(parts[1]), float.Parse(parts[2]));
                        parts = fields[2].Split(',');
                        cam.Direction = Quaternion.Euler(float.Parse(parts[0]), float.Parse(parts[1]), float.Parse(parts[2]));

                        // The source attribute only needs to be present; its value is not read.
                        if (data.Attributes.GetNamedItem("source") != null)
                            cam.Fixed = true;

                        // The fifth field is optional. When it is missing or not a number, the
                        // exception is ignored and LockedTo keeps its default.
                        try
                        {
                            cam.LockedTo = int.Parse(fields[4]);
                        }
                        catch
                        {
                        }

                        UIPersp.AddCamera(cam, true);
                    }
                }
            }
            UIPersp.RefreshList();
        }
        catch
        {
        }
    }

    /// <summary>
    /// Loads an OBJ level. Options is pipe-separated: the first field is the display name, and
    /// later fields are the flags doublesided, floor and map. For example, "Ground|floor" names the
    /// level Ground and tints it as a floor.
    /// </summary>
    private void LoadEnvironment(string S, int Level, string Options, string Name)
    {
        Debug.Log("Loading Environment from OBJ Model File...");

        try
        {
            // A failure while building the model is swallowed. Registration, the option handling
            // and the completion call below still run.
            Environment = OBJCreator.CreateFromText(S, "Floor " + Level.ToString(), false);
            // Multi-part models get DrawnIn on every child renderer. Single-mesh models get it on
            // their own renderer.
            if (Environment.transform.childCount > 0)
            {
                foreach (Renderer r in Environment.GetComponentsInChildren<Renderer>())
                    r.material = DrawnIn;
            }
            else
            {
                Environment.GetComponent<Renderer>().material = DrawnIn;
            }

            Environment.transform.position = Vector3.zero;
            Environment.transform.rotation = Quaternion.identity;
            Environment.transform.localScale = new Vector3(1f, 1f, 1f);
            // This loader puts the model on EnvironmentLayerNumber, while the PLY, FBX and OBJ
            // loaders below use UnfadedLayer.
            Environment.layer = EnvironmentLayerNumber;
            Environment.tag = "Environment";
            Environment.name = "Env " + Level;
        }
        catch
        {
        }

        // EnvLoaded is set whether or not the model loaded.
        EnvLoaded = true;

        try
        {
            // A collider is added only when the root carries a MeshFilter. Models whose meshes sit
            // only in children throw here and get no root collider.
            MeshFilter mf = Environment.GetComponent<MeshFilter>();
            Environment.AddComponent<MeshCollider>().sharedMesh = mf.sharedMesh;
        }
        catch
        {
        }

        EnvironmentObjects.Add(Environment);
        // The level is registered with the level UI under the caller's Name as a mesh layer.
        LevelControl.GetComponent<LevelUI>().AddLevel(Environment, Name, LevelUI.LevelDetail.LayerType.mesh);

        if (Environment == null)
        {
            Environment = new GameObject();
            Environment.transform.position = Vector3.zero;
            Environment.transform.rotation = Quaternion.identity;
            Environment.transform.localScale = new Vector3(1f, 1f, 1f);
            Environment.name = "Dynamic Objects";
        }

        bool first = true;
        foreach (string opt in Options.Split('|'))
        {
            if (first)
            {
                // The first option field replaces the "Env" name given above, and an empty field
                // gives "Env Level" plus the level number.
                if (opt != "")
                    Environment.name = opt;
                else
                    Environment.name = "Env Level " + Level;
                first = false;
            }
            else
            {
                // Flags are applied in the order they appear, so later ones act on the result of
                // earlier ones. For example, "X|doublesided|floor" swaps in BackFacingMaterial and
                // then tints that copy GroundColour, while a trailing map replaces all renderer
                // materials with VectorMapMaterial.
                if (opt == "doublesided")
                    SetDoubleSided(Environment);
                if (opt == "floor")
                    SetFloor(Environment);
                if (opt == "map")
                {
                    foreach (Renderer r in Environment.GetComponentsInChildren<Renderer>())
                        r.material = VectorMapMaterial;
                }
            }
        }

        Debug.Log("Environment Load Complete - " + EnvironmentObjects.Count);
        FinishedLoadingEnvironmentPart();
    }

    /// <summary>
    /// Same flow as the OBJ loader but from PLY text. A null import is logged and returns early,
    /// and FinishedLoadingEnvironmentPart is still called so the completion step is reached.
    /// </summary>
    private void LoadPLYEnvironment(string S, int Level, string Options, string Name)
    {
        Debug.Log("Loading Environment from PLY Model File...");

        try
        {
            Environment = PLYImport.ImportPLYFile(S, true);
            if (Environment == null)
            {
                Debug.LogError("ERROR: Unable to load PLY file.");
                FinishedLoadingEnvironmentPart();
                return;
            }
            // This name is temporary; it is overwritten with the "Env" name below.
            Environment.name = "Floor " + Level.ToString();

            if (Environment.transform.childCount > 0)
            {
                foreach (Renderer r in Environment.GetComponentsInChildren<Renderer>())
                    r.material = DrawnIn;
            }
            else
            {
                Environment.GetComponent<Renderer>().material = DrawnIn;
            }

            Environment.transform.position = Vector3.zero;
            Environment.transform.rotation = Quaternion.identity;
            Environment.transform.localScale = new Vector3(1f, 1f, 1f);
            Environment.layer = UnfadedLayer;
            Environment.tag = "Environment";
            Environment.name = "Env " + Level;
        }
        catch (Exception e)
        {
            Debug.LogError("ERROR: Unable to load PLY file: " + e.Message + " / " + e.StackTrace);
        }

        EnvLoaded = true;

        try
        {
            MeshFilter mf = Environment.GetComponent<MeshFilter>();
            Environment.AddComponent<MeshCollider>().sharedMesh = mf.sharedMesh;
        }
        catch
        {
        }

        EnvironmentObjects.Add(Environment);
        LevelControl.GetComponent<LevelUI>().AddLevel(Environment, Name, LevelUI.LevelDetail.LayerType.mesh);

        if (Environment == null)
        {
            Environment = new GameObject();
            Environment.transform.position = Vector3.zero;
            Environment.transform.rotation = Quaternion.identity;
            Environment.transform.localScale = new Vector3(1f, 1f, 1f);
            Environment.name = "Dynamic Objects";
        }

        Debug.Log("Environment Load Complete - " + EnvironmentObjects.Count);
        FinishedLoadingEnvironmentPart();
    }

    /// <summary>
    /// Loads an FBX level from raw bytes through a MemoryStream. After the collider step, every
    /// MeshRenderer is switched to HoloBuildingMaterial, replacing the DrawnIn material set inside
    /// the try.
    /// </summary>
    private void LoadFBXEnvironment(byte[] buf, int Level, string Options, string Name)
    {
        Debug.Log("Loading Environment from FBX Model File...");

        try
        {
            System.IO.MemoryStream stream = new System.IO.MemoryStream(buf);
            Environment = FBXCreator.CreateFromBinary(stream, false);
            // A null result is logged and ends the method early, after
            // FinishedLoadingEnvironmentPart is called.
            if (Environment == null)
            {
                Debug.LogError("ERROR: Unable to load FBX file.");
                FinishedLoadingEnvironmentPart();
                return;
            }
            Environment.name = "Floor " + Level.ToString();

            if (Environment.transform.childCount > 0)
            {
                foreach (Renderer r in Environment.GetComponentsInChildren<Renderer>())
                    r.material = DrawnIn;
            }
            else
            {
                Environment.GetComponent<Renderer>().material = DrawnIn;
            }

            Environment.transform.position = Vector3.zero;
            Environment.transform.rotation = Quaternion.identity;
            Environment.transform.localScale = new Vector3(1f, 1f, 1f);
            Environment.layer = UnfadedLayer;
            Environment.tag = "Environment";
            Environment.name = "Env " + Level;
        }
        catch (Exception e)
        {
            Debug.LogError("ERROR: Unable to load FBX file: " + e.Message + " / " + e.StackTrace);
        }

        EnvLoaded = true;

        try
        {
            MeshFilter mf = Environment.GetComponent<MeshFilter>();
            Environment.AddComponent<MeshCollider>().sharedMesh = mf.sharedMesh;
        }
        catch
        {
        }

        // The material swap runs only when an Environment object exists.
        if (Environment != null)
        foreach (MeshRenderer mr in Environment.GetComponentsInChildren<MeshRenderer>())
            mr.material = HoloBuildingMaterial;

        EnvironmentObjects.Add(Environment);
        LevelControl.GetComponent<LevelUI>().AddLevel(Environment, Name, LevelUI.LevelDetail.LayerType.mesh);

        if (Environment == null)
        {
            Environment = new GameObject();
            Environment.transform.position = Vector3.zero;
            Environment.transform.rotation = Quaternion.identity;
            Environment.transform.localScale = new Vector3(1f, 1f, 1f);
            Environment.name = "Dynamic Objects";
        }

        Debug.Log("Environment Load Complete - " + EnvironmentObjects.Count);
        FinishedLoadingEnvironmentPart();
    }

    /// <summary>
    /// OBJ loader that applies HoloBuildingMaterial inside the try, so a failure partway through
    /// leaves the DrawnIn materials in place.
    /// </summary>
    private void LoadOBJEnvironment(string S, int Level, string Options, string Name)
    {
        Debug.Log("Loading Environment from OBJ Model File...");

        try
        {
            Environment = OBJCreator.CreateFromText(S, "Environment", false);
            if (Environment == null)
            {
                Debug.LogError("ERROR: Unable to load OBJ file.");
                FinishedLoadingEnvironmentPart();
                return;
            }
            Environment.name = "Floor " + Level.ToString();

            if (Environment.transform.childCount > 0)
            {
                foreach (Renderer r in Environment.GetComponentsInChildren<Renderer>())
                    r.material = DrawnIn;
            }
            else
            {
                Environment.GetComponent<Renderer>().material = DrawnIn;
            }

            Environment.transform.position = Vector3.zero;
            Environment.transform.rotation = Quaternion.identity;
            Environment.transform.localScale = new Vector3(1f, 1f, 1f);
            Environment.layer = UnfadedLayer;
            Environment.tag = "Environment";
            Environment.name = "Env " + Level;

            foreach (MeshRenderer mr in Environment.GetComponentsInChildren<MeshRenderer>())
                mr.material = HoloBuildingMaterial;
        }
        catch (Exception e)
        {
            Debug.LogError("ERROR: Unable to load OBJ file: " + e.Message + " / " + e.StackTrace);
        }

        EnvLoaded = true;

        try
        {
            MeshFilter mf = Environment.GetComponent<MeshFilter>();
            Environment.AddComponent<MeshCollider>().sharedMesh = mf.sharedMesh;
        }
        catch
        {
        }

        EnvironmentObjects.Add(Environment);
        LevelControl.GetComponent<LevelUI>().AddLevel(Environment, Name, LevelUI.LevelDetail.LayerType.mesh);

        if (Environment == null)
        {
            Environment = new GameObject();
            Environment.transform.position = Vector3.zero;
            Environment.transform.rotation = Quaternion.identity;
            Environment.transform.localScale = new Vector3(1f, 1f, 1f);
            Environment.name = "Dynamic Objects";
        }

        Debug.Log("Environment Load Complete - " + EnvironmentObjects.Count);
        FinishedLoadingEnvironmentPart();
    }

    /// <summary>
    /// Builds a flat level from SVG text into a new object rather than into Environment. The
    /// offsets are given with z as the vertical axis, so y and z are swapped. For example, Offsets
    /// (10,2,5) places the level at (10,5,2).
    /// </summary>
    private void LoadSVGEnvironment(string S, int Level, string Options, Vector3 Offsets, string Name)
    {
        Debug.Log("Loading Environment from 2D SVG Vector File...");

        GameObject level = null;
        try
        {
            SVGMesh svg = new SVGMesh();
            level = new GameObject();
            level.name = "Floor " + Level.ToString();
            svg.FromText(level, S);
            level.GetComponent<MeshRenderer>().material = SVGMaterial;

            level.transform.position = new Vector3(Offsets.x, Offsets.z, Offsets.y);
            level.transform.rotation = Quaternion.identity;
            level.transform.localScale = new Vector3(1f, 1f, 1f);
            level.layer = EnvironmentLayerNumber;
            level.tag = "Environment";
            level.name = Name;

            // Only direct children get the Environment tag and layer; deeper descendants keep
            // theirs.
            foreach (Transform child in level.transform)
            {
                child.gameObject.tag = "Environment";
                child.gameObject.layer = EnvironmentLayerNumber;
            }
        }
        catch
        {
        }

        EnvLoaded = true;
        EnvironmentObjects.Add(level);
        LevelControl.GetComponent<LevelUI>().AddLevel(level, level.name, LevelUI.LevelDetail.LayerType.vector);

        // An empty "Dynamic Objects" Environment is created only when no other loader has set one.
        if (Environment == null)
        {
            Environment = new GameObject();
            Environment.transform.position = Vector3.zero;
            Environment.transform.rotation = Quaternion.identity;
            Environment.transform.localScale = new Vector3(1f, 1f, 1f);
            Environment.name = "Dynamic Objects";
        }

        // Only the first option field is used here, as the level name. Other fields are ignored
        // for SVG levels.
        bool first = true;
        foreach (string opt in Options.Split('|'))
        {
            if (first)
            {
                if (opt != "")
                    level.name = opt;
                else
                    level.name = "Env Level " + Level;
                first = false;
            }
        }

        Debug.Log("SVG Environment Load Complete - " + EnvironmentObjects.Count);
        FinishedLoadingEnvironmentPart();
    }

    private void FadeVEUI()
    {
        // Stores the current time in VEFade.
        VEFade = Time.time;
    }

    /// <summary>
    /// Runs once per load: the EnvironmentsLoaded guard returns at once on later calls. The flag is
    /// set even when the body throws. The combined bounds come from each level's root Renderer, and
    /// levels without one are skipped.
    /// </summary>
    private void AllEnvironmentsComplete()
    {
        if (EnvironmentsLoaded)
            return;

        try
        {
            Debug.Log("Scaling Environments To Match Specified Dimensions...");

            // These sentinel limits mean bounds beyond plus or minus 9999 on an axis are not
            // captured.
            Vector3 min = new Vector3(9999f, 9999f, 9999f);
            Vector3 max = new Vector3(-9999f, -9999f, -9999f);

            foreach (GameObject env in EnvironmentObjects)
            {
                Renderer r = env.GetComponent<Renderer>();
                if (r == null)
                    continue;

                Bounds b = r.bounds;
                Vector3 v = b.min;
                if (v.x < min.x) min.x = v.x;
                if (v.y < min.y) min.y = v.y;
                if (v.z < min.z) min.z = v.z;

                v = b.max;
                if (v.x > max.x) max.x = v.x;
                if (v.y > max.y) max.y = v.y;
                if (v.z > max.z) max.z = v.z;
            }

            Debug.Log("Original Scaling: " + EnvironmentScaling.ToString());
            Vector3 size = max - min;
            Debug.Log("Object Size: " + size);

            float scale = 1f;
            // Each positive axis setting overrides the one before it. For example,
            // EnvironmentScaling (100,0,0) with a size.x of 50 gives a scale of 2.
            if (EnvironmentScaling.x > 0f)
                scale = EnvironmentScaling.x / size.x;
            if (EnvironmentScaling.y > 0f)
                scale = EnvironmentScaling.z / size.y;
            if (EnvironmentScaling.z > 0f)
                scale = EnvironmentScaling.y / size.z;
            scale = Mathf.Abs(scale);

            // When InvertY is set, created objects that are not bound and sit directly under
            // ObjectBase have their z position negated. Objects under any other parent are only
            // logged.
            if (InvertY)
            {
                foreach (ObjectIndex oi in Created)
                {
                    if (oi.G != null && !oi.Bound)
                    {
                        if (oi.G.transform.parent != ObjectBase.transform)
                        {
                            Debug.Log("Rejected Because " + oi.G.transform.parent.name + " <> " + ObjectBase.transform.name);
                        }
                        else
                        {
                            oi.G.transform.position = new Vector3(oi.G.transform.position.x, oi.G.transform.position.y, -oi.G.transform.position.z);
                        }
                    }
                }
            }
        }
        catch
        {
        }

        EnvironmentsLoaded = true;
    }

    /// <summary>
    /// With more than one level, the level UI is shown and each name in HiddenLevels is
    /// quick-hidden. With one level or none, the first child of LevelControl is hidden instead.
    /// </summary>
    private void LoadEnvironmentList()
    {
        if (EnvironmentObjects.Count > 1)
        {
            LevelUI levels = LevelControl.GetComponent<LevelUI>();
            foreach (string hidden in HiddenLevels)
                levels.QuickHide(hidden);
            levels.gameObject.SetActive(true);
            return;
        }

        LevelControl.transform.GetChild(0).gameObject.SetActive(false);
    }

    /// <summary>
    /// Recursively gives every renderer in the hierarchy a single material slot holding
    /// BackFacingMaterial, whatever slots it had before.
    /// </summary>
    private void SetDoubleSided(GameObject G)
    {
        Renderer r = G.GetComponent<Renderer>();
        if (r != null)
        {
            Material[] mats = new Material[1];
            mats[0] = BackFacingMaterial;
            r.materials = mats;
        }

        for (int i = 0; i < G.transform.childCount; i++)
            SetDoubleSided(G.transform.GetChild(i).gameObject);
    }

    /// <summary>
    /// Recursively tints every renderer's materials GroundColour. Reading r.materials gives that
    /// renderer its own material instances, so shared material assets are not recoloured.
    /// </summary>
    private void SetFloor(GameObject G)
    {
        Renderer r = G.GetComponent<Renderer>();
        if (r != null)
        {
            Material[] mats = new Material[r.materials.Length];
            for (int i = 0; i < mats.Length; i++)
                mats[i] = r.materials[i];
            r.materials = mats;
            for (int i = 0; i < mats.Length; i++)
                mats[i].color = GroundColour;
        }

        for (int i = 0; i < G.transform.childCount; i++)
            SetFloor(G.transform.GetChild(i).gameObject);
    }

    /// <summary>
    /// Switches to a new load. An empty AssetID means no focus asset (-1) and clears the
    /// DynamicServerSource. Otherwise the ID must be numeric, and a non-numeric ID throws before
    /// any state is reset. All loading state is then cleared, InterScene is filled with the focus
    /// asset and server details, and the scene is reloaded.
    /// </summary>
    public void ReloadAround(string AssetID, string Name)
    {
        if (AssetID == "")
        {
            AroundAsset = -1;
            DataCore.GetCore().GetComponent<DynamicServerSource>().Clear();
        }
        else
        {
            AroundAsset = int.Parse(AssetID);
        }

        Debug.LogWarning("Detected New Server Load - Switching To " + Srv.WebServerURL + " and asset " + AroundAsset);

        // Destroy takes effect at the end of the frame, and the list and reference are cleared now
        // so nothing in this method uses the old levels.
        foreach (GameObject env in EnvironmentObjects)
            Destroy(env);
        EnvironmentObjects.Clear();
        Environment = null;

        UIPlayList.Playlist.Clear();
        // Every flag and collection the loaders check is reset, so the next scene starts loading
        // from scratch.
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

        // The property display is fetched again from the data core and re-initialised, and the
        // mouse UI is pointed at no object.
        PDisp = DataCore.GetCore().GetComponent<PropertyDisplay>();
        PDisp.Init();
        Camera.main.GetComponent<VEMouseUI>().InteractWith(null, "Values", true);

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

        // InterScene must be filled before the scene loads, because it is the only state here that
        // is not reset for the new scene.
        InterScene inter = InterScene.Get();
        inter.FocusAsset = AroundAsset;
        inter.AssetNumber = AroundAsset;
        inter.Port = Srv.WebPortNumber;
        inter.ServerURL = Srv.WebServerURL;
        inter.Username = Srv.Username;
        inter.Password = Srv.Password;

        Application.LoadLevel("Virtual Environment");
    }
}
