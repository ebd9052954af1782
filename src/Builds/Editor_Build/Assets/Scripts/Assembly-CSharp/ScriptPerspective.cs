/*
 * Moves the main camera rig to frame a chosen object, a group of objects or the whole scene, as
 * one step of a script. Begin resolves the target from a keyword, a name, an identity or a given
 * object, gathers renderer bounds into a box, turns the box size into a viewing distance through
 * the camera's field of view, and picks an orientation from the angle keyword or the object's
 * front. OnUpdate then eases the camera's parent pivot and the camera's local distance from their
 * starting values to those targets over two seconds, follows the target if it moves, and on
 * completion snaps, tares the control system, unlocks orbiting and calls Finished. The static
 * Apply methods run the step instantly, Standalone hands it to StandaloneScriptPoint, and
 * FilterObject and GetAssetBounds supply scene-wide bounds.
 */
using UnityEngine;
using UnityEngine.XR;
using System.Threading;

public class scriptperspective : ScriptStep
{
    /// <summary>
    /// Layer index excluded from every bounds-gathering pass, both for whole objects and for
    /// individual renderers.
    /// </summary>
    const int ArrowLayer = 14;

    /// <summary>
    /// Settings arrive as strings and are parsed in Begin. target is either a keyword (everything,
    /// all, fadeexcepted, first, given, selected), a name prefixed with '*' for an Identity name,
    /// '#' for a numeric identity id, or plain text looked up in the asset hierarchy and then in
    /// the search index.
    /// </summary>
    public string target = "Everything";
    /// <summary>
    /// Matched case-insensitively in the switch; "auto" derives the view from the target's front
    /// vector, while other keywords turn the view relative to it.
    /// </summary>
    public string angle = "auto";
    /// <summary>
    /// A positive number overrides the computed viewing distance; "-1" or any value not above zero
    /// keeps the computed one.
    /// </summary>
    public string Distance = "-1";
    public string Lock = "0";
    /// <summary>
    /// When active and the target was resolved explicitly, the resolved object is replaced by its
    /// ancestor just below the scene root before bounds are measured.
    /// </summary>
    public string WholeObject = "0";
    /// <summary>
    /// Yaw (lroffset) and pitch (udoffset) offsets in degrees; "default" becomes 20 when angle is
    /// "auto" and 0 otherwise.
    /// </summary>
    public string lroffset = "default";
    public string udoffset = "default";
    /// <summary>
    /// When active, renderers under the target that share the target's layer are added to its
    /// bounds.
    /// </summary>
    public string children = "1";
    /// <summary>
    /// Multiplies the fitted distance, so 1.75 leaves a margin around the framed box.
    /// </summary>
    public string ZoomFactor = "1.75";

    /// <summary>
    /// Last seen world position of TrackChanges; OnUpdate adds each change since then to
    /// TargetPosition.
    /// </summary>
    Vector3 TrackLastPos = Vector3.zero;

    /// <summary>
    /// Time the transition started; OnUpdate divides elapsed time by two, so the move lasts two
    /// seconds. It is set to -1 once the move completes.
    /// </summary>
    float Timing = -1;
    float MovementThreshold = 1;

    /// <summary>
    /// Start and end values for the pivot's world position and rotation, and for the camera's
    /// distance along the pivot's local -Z axis.
    /// </summary>
    Vector3 TargetPosition;
    Vector3 OriginalPosition;

    float OriginalDistance;
    float TargetDistance;

    /// <summary>
    /// Transform of the resolved target, watched so the framing follows it while the transition
    /// runs.
    /// </summary>
    Transform TrackChanges;

    Quaternion TargetOrientation;
    Quaternion OriginalOrientation;

    public GameObject specifictarget;

    /// <summary>
    /// The camera's parent pivot receives position and rotation; the camera itself only gets a
    /// local Z offset.
    /// </summary>
    Transform ObjectToMove;
    Transform CameraToMove;

    /// <summary>
    /// Fetched lazily from the camera pivot; it is held locked during the move and switched to
    /// click-and-drag at the end.
    /// </summary>
    OrbitalCamera OC;

    /// <summary>
    /// Runs the step synchronously. Begin sets Timing to now, then Timing is moved two seconds
    /// back, so the single OnUpdate call computes n = 1 and jumps straight to the final pose and
    /// Finished.
    /// </summary>
    static public void Apply(string Target, string Angle = "auto")
    {
        scriptperspective SPS = new scriptperspective();
        SPS.target = Target;
        SPS.angle = Angle;

        SPS.Begin();
        SPS.Timing = Time.time - 2;
        SPS.OnUpdate();

        SPS.WholeObject = "1";

        ControlSystem.Tare();
    }

    /// <summary>
    /// Same instant jump as the string overload, for a known object. The "given" target makes Begin
    /// use specifictarget and lock the camera to it.
    /// </summary>
    static public void Apply(GameObject Target, string Angle = "auto")
    {
        Debug.LogError("ScriptPerspective Applied");
        scriptperspective SPS = new scriptperspective();
        SPS.specifictarget = Target;
        SPS.angle = Angle;
        SPS.target = "given";

        SPS.Begin();
        SPS.Timing = Time.time - 2;

        SPS.WholeObject = "1";

        SPS.OnUpdate();

        ControlSystem.Tare();
    }

    /// <summary>
    /// Does nothing when a non-default VR camera style is active or the mouse interaction lock is
    /// held. Otherwise it builds a step for the object and leaves running it to
    /// StandaloneScriptPoint, so the two-second eased move plays.
    /// </summary>
    static public void Standalone(GameObject Target, string Angle = "auto")
    {
        if (VRCameraState.Style != default(VRCameraState.VRStyle))
        {
            return;
        }

        if (VEMouseUI.GetInteractLock() == false)
        {
            scriptperspective s = new scriptperspective();
            s.specifictarget = Target;
            s.angle = Angle;
            s.target = "given";
            s.WholeObject = "0";
            StandaloneScriptPoint.RunScriptStep(s);
        }
    }

    /// <summary>
    /// String counterpart of the object overload. It checks only the interaction lock; the VR style
    /// check happens later in Begin.
    /// </summary>
    static public void Standalone(string Target, string Angle = "auto")
    {
        Debug.LogError("ScriptPerspective Standalone Applied");

        if (VEMouseUI.GetInteractLock() == false)
        {
            scriptperspective s = new scriptperspective();
            s.target = Target;
            s.angle = Angle;
            s.WholeObject = "0";
            StandaloneScriptPoint.RunScriptStep(s);
        }
    }

    /// <summary>
    /// Returns true only for an object that is active itself and in the hierarchy, is not on
    /// ArrowLayer, has no IgnorePosition component on its top ancestor below the scene root, and
    /// has no Identity on its grandparent, if it has one.
    /// </summary>
    static public bool FilterObject(GameObject G)
    {
        if (G.activeInHierarchy == false)
        {
            return false;
        }

        if (G.activeSelf == false)
        {
            return false;
        }

        if (G.layer == ArrowLayer)
        {
            return false;
        }

        // Climbs to the ancestor whose parent is a scene root. For Root/A/B/C starting at C, P
        // goes C to B to A and stops because A's parent has no parent; a root object or a direct
        // child of a root stays itself.
        Transform P = G.transform;

        if (P.parent != null)
        {
            while (P.parent.parent != null)
            {
                P = P.parent;
            }
        }

        if (P.gameObject.GetComponent<IgnorePosition>() != null)
        {
            return false;
        }

        // Objects two levels below an Identity holder are excluded.
        if (G.transform.parent != null)
        {
            if (G.transform.parent.parent != null)
            {
                if (G.transform.parent.parent.GetComponent<Identity>() != null)
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Builds a box around the assets in the scene, or around the objects listed in
    /// AutoFocusRegister when that list is not empty. Returns a zero-size box at the origin when
    /// nothing qualifies.
    /// </summary>
    static public Bounds GetAssetBounds()
    {
        Bounds b = new Bounds();

        GameObject[] AllObjects = GameObject.FindObjectsOfType<GameObject>();

        AutoFocusRegister AFR = DataCore.GetCore().GetComponent<AutoFocusRegister>();

        if (AFR != null)
        {
            if (AFR.Objects.Count > 0)
            {
                AllObjects = AFR.Objects.ToArray();
            }
        }

        // An object counts only if it passes FilterObject, carries a tag other than Environment,
        // Untagged or MainCamera, is not a root object and is not reported dependent by
        // OptimisedEnvBuild. Its enabled child renderers then contribute.
        foreach (GameObject G in AllObjects)
        {
            if (FilterObject(G))
            {
                if (G.tag != "Environment")
                {
                    if (G.tag != "Untagged")
                    {
                        if (G.tag != "MainCamera")
                        {
                            if (G.layer != ArrowLayer)
                            {
                                if (G.transform.parent != null)
                                {
                                    if (OptimisedEnvBuild.IsDependent(G))
                                    {
                                        continue;
                                    }

                                    Renderer[] Renderers = G.GetComponentsInChildren<Renderer>();

                                    foreach (Renderer R in Renderers)
                                    {
                                        if (R.enabled)
                                        {
                                            Bounds Part = R.bounds;

                                            if (R.gameObject.name != "Main Camera")
                                            {
                                                if (R.gameObject.layer != ArrowLayer)
                                                {

                                                    // Renderer boxes centred more than 10000 units from
                                                    // the origin are skipped, as are boxes whose
                                                    // diagonal is under 0.1 units (squared size below
                                                    // 0.01).
                                                    if (Part.center.magnitude <= 10000.0f)
                                                    {
                                                        if (Part.size.sqrMagnitude >= 0.01f)
                                                        {
                                                            // The first accepted box seeds b; encapsulating into
                                                            // the default empty Bounds would instead stretch the
                                                            // result to include the origin. Later boxes widen it
                                                            // by their min and max corners.
                                                            if (b.size.magnitude == 0.0f)
                                                            {
                                                                b = new Bounds(Part.center, Part.size);
                                                            }
                                                            else
                                                            {
                                                                b.Encapsulate(Part.min);
                                                                b.Encapsulate(Part.max);
                                                            }
                                                        }
                                                    }

                                                }
                                            }

                                        }
                                    }

                                }
                            }
                        }
                    }
                }
            }
        }

        Debug.Log("Final Asset Bounds: " + b);

        return b;
    }

    /// <summary>
    /// Builds a box around every renderer under parent, including the parent's own. The only filter
    /// is the minimum-size test, the seeding rule is the same, and disabled renderers count too.
    /// </summary>
    static public Bounds GetAssetBounds(GameObject parent)
    {
        Bounds b = new Bounds();

        Renderer[] Renderers = parent.GetComponentsInChildren<Renderer>();

        foreach (Renderer R in Renderers)
        {
            Bounds Part = R.bounds;

            if (Part.size.sqrMagnitude >= 0.01f)
            {
                if (b.size.magnitude == 0.0f)
                {
                    b = new Bounds(Part.center, Part.size);
                }
                else
                {
                    b.Encapsulate(Part.min);
                    b.Encapsulate(Part.max);
                }
            }
        }
        return b;
    }

    /// <summary>
    /// Sets TargetOrientation so the pivot looks back along the object's forward direction
    /// flattened onto the horizontal plane, keeping world up as up; the returned string is always
    /// empty. For an object facing +Z, forwardA is (0,0,1), nA is (-1,0,0) and nB is (0,1,0). The
    /// result looks along -Z, which puts a camera at local -Z in front of the object.
    /// </summary>
    public string ReverseEngineer(GameObject G)
    {
            Vector3 maskCross = new Vector3(1f - Vector3.up.x, 1f - Vector3.up.y, 1f - Vector3.up.z);
            Vector3 forwardA = Vector3.Scale(G.transform.forward, maskCross);
            Vector3 nA = Vector3.Cross(forwardA.normalized, Vector3.up);
            Vector3 nB = Vector3.Cross(-forwardA.normalized, nA);
            TargetOrientation = Quaternion.LookRotation(-forwardA.normalized, nB);
        return "";
    }

    public override void Begin()
    {
        // With a non-default VR camera style the step ends at once and no camera state is
        // captured.
        if (VRCameraState.Style != default(VRCameraState.VRStyle))
        {
            Finished();
            return;
        }

        Timing = Time.time;

        // Any earlier lock is released first; branches below may lock again onto the new target.
        if (PerspectiveUI.Instance != null)
        {
            PerspectiveUI.Instance.UnlockCameraFromAsset();
        }

        GameObject TargetGameObject = null;
        bool Assigned = false;

        if (target == "given")
        {
            TargetGameObject = specifictarget;
            // Exceptions from locking are ignored, so a null PerspectiveUI.Instance does not stop
            // the step.
            try { PerspectiveUI.Instance.LockCameraToAsset(TargetGameObject); }
            catch { }
            Assigned = true;
        }

        if (target == "selected")
        {
            // The selection is always framed at 45 degrees. With nothing selected, the text
            // "selected" falls through to the name lookups below.
            angle = "45deg";

            VEMouseUI mui = VEMouseUI.Instance;

            if (mui != null)
            {
                TargetGameObject = mui.GetSelection();
            }

            if (TargetGameObject != null)
            {
                Assigned = true;
                PerspectiveUI.Instance.LockCameraToAsset(TargetGameObject);
            }
        }

        // Name lookups run only when no object was given or selected. A '*' or '#' prefix marks
        // the target as assigned even without a match, so if both that lookup and the asset
        // hierarchy fail, the step ends with the not-found error rather than trying the search
        // index.
        if (Assigned == false)
        {
            if (target[0] == '*')
            {
                Assigned = true;
                // Stripping the '*' means later uses of target, including the keyword comparison
                // and the asset hierarchy lookup, see the bare name. The first Identity with that
                // Name wins.
                target = target.Substring(1);

                Identity[] AllIdentities = GameObject.FindObjectsOfType<Identity>();

                foreach (Identity I in AllIdentities)
                {
                    if (I.Name == target)
                    {
                        TargetGameObject = I.gameObject;
                        break;
                    }
                }
            }

            if (target[0] == '#')
            {
                Assigned = true;
                // int.Parse throws if the text after '#' is not an integer. The first
                // non-secondary Identity with that id wins; secondary ones are passed over.
                int id = int.Parse(target.Substring(1));

                Identity[] AllIdentities = GameObject.FindObjectsOfType<Identity>();

                foreach (Identity I in AllIdentities)
                {
                    if (I.ARDIID == id)
                    {
                        if (I.Secondary == false)
                        {
                            TargetGameObject = I.gameObject;
                            break;
                        }
                    }
                }
            }

            if (TargetGameObject == null) TargetGameObject = VEAssetHierarchy.Find(target);

            if (TargetGameObject != null)
            {
                Assigned = true;
            }
        }

        if (Assigned == false)
        {

            // Last resort: the first search index hit. Assigned stays false here, so a hit skips
            // the WholeObject climb and a miss skips the not-found error; search exceptions are
            // swallowed.
            SearchIndex SI = DataCore.GetCore().GetComponent<SearchIndex>();

            if (SI != null)
            {
                try
                {
                    SearchIndex.SearchResult[] results = SI.SearchFor(target, false, true);
                    if (results != null)
                    {
                        if (results.Length > 0)
                        {
                            TargetGameObject = results[0].GO;
                        }
                    }
                }
                catch (System.Exception e)
                {

                }
            }
        }


        if (Assigned)
        {
            // Ends the step and raises a minor alarm when an explicitly named target could not be
            // resolved.
            if (TargetGameObject == null)
            {

                Finished();
                Debug.LogError("Unable To Find Specified Object");
                AlarmManager.AddError("Unable To Find Specified Object: " + target, Color.red, false, AlarmDetail.AlarmPriority.ErrorMinor);


                return;
            }

            // Climbs to the same root-child ancestor that FilterObject finds.
            if (BoolActive(WholeObject))
            {
                if (TargetGameObject.transform.parent != null)
                {
                    while (TargetGameObject.transform.parent.parent != null)
                    {
                        TargetGameObject = TargetGameObject.transform.parent.gameObject;
                    }
                }
            }

        }

        // A second hierarchy lookup for targets that reach this point still unresolved.
        if (TargetGameObject == null)
        {
            TargetGameObject = VEAssetHierarchy.Find(target);

        }

        // When XR is enabled and a device is present, the view is always from the front.
        if (XRSettings.enabled && XRDevice.isPresent)
        {
            angle = "front";
        }

        if (BoolActive(Lock))
        {
            PerspectiveUI.Instance.LockCameraToAsset(TargetGameObject);
        }

        // Captured before any movement: the pivot position, the camera's world rotation and the
        // camera's distance from the pivot. OnUpdate interpolates from these.
        OriginalPosition = Camera.main.transform.parent.position;
        OriginalOrientation = Camera.main.transform.rotation;
        OriginalDistance = Camera.main.transform.localPosition.magnitude;


        // Unrecognised keywords leave TargetOrientation unchanged. Without a target this value is
        // used as is; with a target and a non-auto angle it is composed with the target's front.
        switch (angle.ToLower())
        {
            case "45deg":
                TargetOrientation = Quaternion.Euler(new Vector3(45, 45, 0));
                break;
            case "auto":
                TargetOrientation = Quaternion.Euler(new Vector3(45, 45, 0));
                break;
            case "above":
            case "top":
                TargetOrientation = Quaternion.Euler(90, 0, 0);
                break;
            case "below":
            case "under":
                TargetOrientation = Quaternion.Euler(-90, 0, 0);
                break;
            case "right":
                TargetOrientation = Quaternion.Euler(0, 90, 0);
                break;
            case "left":
                TargetOrientation = Quaternion.Euler(0, -90, 0);
                break;
            case "front":
                TargetOrientation = Quaternion.Euler(0, 0, 0);
                break;
            case "rear":
                TargetOrientation = Quaternion.Euler(0, 180, 0);
                break;
            default:
                break;
        }

        string T = target.ToLower();

        TargetPosition = OriginalPosition;

        TargetDistance = OriginalDistance;

        // Sentinel box: Min starts far positive and Max far negative, so the first real bounds
        // replace both. If Max.x is still -99999 later, nothing was measured.
        Vector3 Min = new Vector3(99999, 99999, 99999);
        Vector3 Max = new Vector3(-99999, -999999, -999999);

        if (TargetGameObject != null)
        {

            GameObject AbsoluteTarget = TargetGameObject;

            // The target's own renderer counts only if its box diagonal exceeds 0.01.
            if (AbsoluteTarget.GetComponent<Renderer>() != null)
            {
                Bounds BoundsOfObject = AbsoluteTarget.GetComponent<Renderer>().bounds;

                if (BoundsOfObject.size.magnitude > 0.01f)
                {
                    if (BoundsOfObject.min.x < Min.x)
                    {
                        Min.x = BoundsOfObject.min.x;
                    }
                    if (BoundsOfObject.max.x > Max.x)
                    {
                        Max.x = BoundsOfObject.max.x;
                    }
                    if (BoundsOfObject.min.z < Min.z)
                    {
                        Min.z = BoundsOfObject.min.z;
                    }
                    if (BoundsOfObject.max.z > Max.z)
                    {
                        Max.z = BoundsOfObject.max.z;
                    }
                    if (BoundsOfObject.min.y < Min.y)
                    {
                        Min.y = BoundsOfObject.min.y;
                    }
                    if (BoundsOfObject.max.y > Max.y)
                    {
                        Max.y = BoundsOfObject.max.y;
                    }
                }
            }

            if (ParseBool(children))
            {
                // GetComponentsInChildren also returns the target's own renderer, so that renderer
                // is merged again, which leaves the box unchanged.
                Renderer[] Renderers = AbsoluteTarget.GetComponentsInChildren<Renderer>();

                foreach (Renderer r in Renderers)
                {
                    if (r.gameObject.layer == TargetGameObject.layer)
                    {
                        Bounds BoundsOfObject = r.bounds;

                        if (BoundsOfObject.size.magnitude >= 0.01f)
                        {
                            if (BoundsOfObject.min.x < Min.x)
                            {
                                Min.x = BoundsOfObject.min.x;
                            }
                            if (BoundsOfObject.max.x > Max.x)
                            {
                                Max.x = BoundsOfObject.max.x;
                            }
                            if (BoundsOfObject.min.z < Min.z)
                            {
                                Min.z = BoundsOfObject.min.z;
                            }
                            if (BoundsOfObject.max.z > Max.z)
                            {
                                Max.z = BoundsOfObject.max.z;
                            }
                            if (BoundsOfObject.min.y < Min.y)
                            {
                                Min.y = BoundsOfObject.min.y;
                            }
                            if (BoundsOfObject.max.y > Max.y)
                            {
                                Max.y = BoundsOfObject.max.y;
                            }
                        }
                    }
                }
            }

            // A box with zero extent in both x and y collapses to the target's pivot point; the
            // framing then has zero size and falls back to a distance of 15.
            if ((Min.x == Max.x) && (Min.y == Max.y))
            {
                Min = TargetGameObject.transform.position;
                Max = TargetGameObject.transform.position;

                Debug.LogError("Asset Has No Bounds - Center on it's specific position.");
            }

        }

        Debug.Log("ScriptPerspective Target = " + T);

        // Widens the box with every filtered object in the scene that has a renderer, on top of
        // whatever the target contributed. Setting angle here affects only the offset defaults and
        // the later orientation branch, because the switch above has already run.
        if (T == "everything")
        {
            angle = "45deg";

            GameObject[] ParentGameObjects = GameObject.FindObjectsOfType<GameObject>();

            foreach (GameObject G in ParentGameObjects)
            {
                if (FilterObject(G))
                {

                    if (G.GetComponent<Renderer>() != null)
                    {
                        Bounds BoundsOfObject = G.GetComponent<Renderer>().bounds;

                        if (BoundsOfObject.size.magnitude >= 0.01f)
                        {
                            if (BoundsOfObject.min.x < Min.x)
                            {
                                Min.x = BoundsOfObject.min.x;
                            }
                            if (BoundsOfObject.max.x > Max.x)
                            {
                                Max.x = BoundsOfObject.max.x;
                            }
                            if (BoundsOfObject.min.z < Min.z)
                            {
                                Min.z = BoundsOfObject.min.z;
                            }
                            if (BoundsOfObject.max.z > Max.z)
                            {
                                Max.z = BoundsOfObject.max.z;
                            }
                            if (BoundsOfObject.min.y < Min.y)
                            {
                                Min.y = BoundsOfObject.min.y;
                            }
                            if (BoundsOfObject.max.y > Max.y)
                            {
                                Max.y = BoundsOfObject.max.y;
                            }
                        }
                    }

                }
            }
        }

        // Replaces the box with GetAssetBounds and drops the target, so there is no tracking, no
        // identity lookup and no front-vector orientation. An empty scene yields a zero box at the
        // origin, which is framed at distance 15.
        if (T == "all")
        {
            angle = "45deg";

            Bounds B = GetAssetBounds();

            Max = B.max;
            Min = B.min;
            TargetGameObject = null;
        }

        // Frames the objects that FaderSystem lists as exceptions, skipping Environment-tagged
        // ones.
        if (T == "fadeexcepted")
        {
            angle = "45deg";

            FaderSystem FS = DataCore.GetCore().GetComponent<FaderSystem>();

            GameObject[] Items = FS.Exceptions.ToArray();

            foreach (GameObject G in Items)
            {
                if (FilterObject(G))
                {
                    if (G.tag != "Environment")
                    {
                        if (G.GetComponent<Renderer>() != null)
                        {
                            Bounds BoundsOfObject = G.GetComponent<Renderer>().bounds;

                            if (BoundsOfObject.size.magnitude >= 0.01f)
                            {
                                if (BoundsOfObject.min.x < Min.x)
                                {
                                    Min.x = BoundsOfObject.min.x;
                                }
                                if (BoundsOfObject.max.x > Max.x)
                                {
                                    Max.x = BoundsOfObject.max.x;
                                }

                                if (BoundsOfObject.min.z < Min.z)
                                {
                                    Min.z = BoundsOfObject.min.z;
                                }
                                if (BoundsOfObject.max.z > Max.z)
                                {
                                    Max.z = BoundsOfObject.max.z;
                                }

                                if (BoundsOfObject.min.y < Min.y)
                                {
                                    Min.y = BoundsOfObject.min.y;
                                }
                                if (BoundsOfObject.max.y > Max.y)
                                {
                                    Max.y = BoundsOfObject.max.y;
                                }
                            }
                        }
                    }
                }
            }
        }





        // Compared against angle as now stored, so the keyword branches that switched angle to
        // "45deg" get zero offsets.
        if (lroffset == "default")
        {
            if (angle == "auto")
            {
                lroffset = "20";
            }
            else
            {
                lroffset = "0";
            }
        }

        if (udoffset == "default")
        {
            if (angle == "auto")
            {
                udoffset = "20";
            }
            else
            {
                udoffset = "0";
            }
        }

        // Fits the box into the view. With fieldOfView 60, aspect 1.5 and a box of (4, 2, 6):
        // sizey = 2 / tan 30° ≈ 3.46, sizex = 1 / tan 20° ≈ 2.75 and sizez = 3 / tan 30° ≈ 5.20.
        // The largest, 5.20, times ZoomFactor 1.75 gives about 9.09, and the pivot moves to the
        // box centre.
        if (Max.x != -99999)
        {
            Vector3 Size = Max - Min;

            float sizey = (Size.x * 0.5f) / Mathf.Tan(Camera.main.fieldOfView * 0.5f * Mathf.Deg2Rad);
            float sizex = (Size.y * 0.5f) / Mathf.Tan(Camera.main.fieldOfView / Camera.main.aspect * 0.5f * Mathf.Deg2Rad);
            float sizez = (Size.z * 0.5f) / Mathf.Tan(Camera.main.fieldOfView * 0.5f * Mathf.Deg2Rad);

            float ZF = ParseFloat(ZoomFactor);

            TargetDistance = Mathf.Max(sizey, Mathf.Max(sizez, sizex)) * ZF;
                
            // A zero-size box, such as one collapsed to a point, would put the camera on the
            // pivot, so 15 is used instead.
            if (TargetDistance == 0)
            {
                TargetDistance = 15;
            }

            TargetPosition = new Vector3(Min.x + (Size.x / 2), Min.y + (Size.y / 2), Min.z + (Size.z / 2));
        }

        // Keeps the pivot where it is and pulls the camera onto it.
        if (T == "first")
        {
            TargetDistance = 0;
            TargetPosition = OriginalPosition;
        }

        GameObject FrontVectorModel = TargetGameObject;

        // For a secondary Identity, the front vector comes from the nearest ancestor, the object
        // itself included, whose Identity is not secondary, and the distance grows by a quarter.
        // If there is no such ancestor, the target's own front is kept.
        if (TargetGameObject != null)
        {
            Identity ID = TargetGameObject.GetComponent<Identity>();

            if (ID == null)
            {
                Debug.LogWarning("Target Asset Does Not Have An Identity! - " + TargetGameObject.name);
            }
            else
            {
                if (ID.Secondary == true)
                {
                    Debug.Log("Target Is Secondary!");
                    Transform t = TargetGameObject.transform;

                    while (t != null)
                    {
                        ID = t.gameObject.GetComponent<Identity>();
                        if (ID != null)
                        {
                            if (ID.Secondary == false)
                            {
                                break;
                            }
                        }

                        t = t.parent;
                    }

                    if (ID != null)
                    {if (ID.Secondary == false)
                        {
                            FrontVectorModel = ID.gameObject;
                            TargetDistance *= 1.25f;
                        }
                    }
                }
            }
        }

        if (Distance != "-1")
        {
            // float.Parse throws on a non-numeric value.
            float vit = float.Parse(Distance);
            if (vit > 0)
            {
                TargetDistance = vit;
            }
        }

        // Tracking starts from the target's current position, so only later moves shift the
        // framing.
        if (TargetGameObject != null)
        {
            TrackChanges = TargetGameObject.transform;
            TrackLastPos = TrackChanges.transform.position;
        }

        // This if wraps the whole auto/non-auto choice; with no target, the orientation from the
        // switch stands.
        if (TargetGameObject != null)
            if (angle.ToLower() == "auto")
            {
                // Same flattened-front construction as ReverseEngineer; maskCross is (1,0,1),
                // which drops the vertical part.
                Vector3 maskCross = new Vector3(1f - Vector3.up.x, 1f - Vector3.up.y, 1f - Vector3.up.z);
                Vector3 forwardA = Vector3.Scale(FrontVectorModel.transform.forward, maskCross);
                Vector3 nA = Vector3.Cross(forwardA.normalized, Vector3.up);
                Vector3 nB = Vector3.Cross(-forwardA.normalized, nA);

                Bounds BO = new Bounds();
                MeshFilter[] MFS = TargetGameObject.GetComponents<MeshFilter>();
                if (MFS.Length > 0)
                {
                    if (MFS[0].sharedMesh != null)
                    {
                        BO = MFS[0].sharedMesh.bounds;

                        // A mesh whose local bounds centre lies below -0.02 gets its pitch offset
                        // mirrored, e.g. "20" becomes "-20", so the camera views from the other
                        // vertical side.
                        if (BO.center.y < -0.02)
                        {
                            udoffset = (-float.Parse(udoffset)).ToString();
                        }
                    }
                }

                // FlipFrontVector reverses the viewing side. nB was computed before the flip, but
                // for a horizontal front it is world up either way, so the up hint is unaffected.
                if (TargetGameObject.GetComponent<FlipFrontVector>() != null)
                {
                    forwardA = -forwardA;
                }


                // After facing the front, the view pitches by udoffset degrees about the local X
                // axis and yaws by lroffset degrees about the local Y axis.
                TargetOrientation = Quaternion.LookRotation(-forwardA.normalized, nB) * Quaternion.Euler(float.Parse(udoffset), float.Parse(lroffset), 0);

            }
            else
            {
                // Starts from the object's front with its own up, applies the offsets, then
                // applies the keyword rotation from the switch, so "right" or "top" is relative to
                // the object's orientation.
                Quaternion previousRot = TargetOrientation;

                if (FrontVectorModel == null)
                {
                    TargetOrientation = Quaternion.LookRotation(-Vector3.forward, Vector3.up);
                }
                else
                {
                    TargetOrientation = Quaternion.LookRotation(-FrontVectorModel.transform.forward, FrontVectorModel.transform.up);

                }

                TargetOrientation *= Quaternion.Euler(float.Parse(udoffset), float.Parse(lroffset), 0);

                TargetOrientation *= previousRot;
            }

        // The pivot is the camera's parent; OnUpdate writes only the pivot's world pose and the
        // camera's local Z.
        CameraToMove = Camera.main.transform;
        ObjectToMove = CameraToMove.parent;

        if (TrixBehaviour.Instance != null && TargetGameObject != null)
        {
            TrixBehaviour.Instance.ArmsAway();
            TrixBehaviour.Instance.PointRightAngled(TargetGameObject, 30f, 50);
            TrixBehaviour.Instance.PointLaserAt(TargetGameObject);

            TrixBehaviour.Instance.LookAtCam();
        }
    }

    public override void OnUpdate()
    {
        // Elapsed seconds divided by two give the raw progress; SmoothStep then clamps it to 0..1
        // and eases it. For example, 0.5 s gives 0.25 raw and 0.156 eased, and 1 s gives 0.5
        // eased.
        float n = (Time.time - Timing) / 2;

        if (OC == null)
        {
            OC = Camera.main.transform.parent.GetComponent<OrbitalCamera>();
        }

        n = Mathf.SmoothStep(0, 1, n);

        // Shifts the goal by however far the target moved since the last frame, keeping the
        // framing on a moving object.
        if (TrackChanges != null)
            if (TrackChanges.position != TrackLastPos)
            {
                TargetPosition += TrackChanges.position - TrackLastPos;
                TrackLastPos = TrackChanges.position;
            }

        // Completion snaps to the exact targets, clears Timing, re-tares the control system, hands
        // orbit control back as click-and-drag and ends the step. Returning here skips
        // base.OnUpdate.
        if (n >= 1 && ObjectToMove != null)
        {
            n = 1;
            this.Timing = -1;

            ObjectToMove.position = TargetPosition;
            ObjectToMove.rotation = TargetOrientation;

            // The camera's local x and y become zero, so any sideways offset it had is removed.
            CameraToMove.localPosition = new Vector3(0, 0, -TargetDistance);

            ControlSystem.Tare();

            if (OC != null)
            {
                OC.Mode = OrbitalCamera.OrbitMode.ClickAndDrag;
            }

            Finished();
            return;
        }
        else
        {
            // Orbit input stays locked while the transition runs, so it does not compete with the
            // interpolation.
            if (OC != null)
            {
                OC.Mode = OrbitalCamera.OrbitMode.Locked;
            }

            if (ObjectToMove != null)
            {
                // Interpolates from the captured originals each frame rather than from the current
                // pose, so only target tracking changes the path.
                ObjectToMove.position = Vector3.Lerp(OriginalPosition, TargetPosition, n);
                ObjectToMove.rotation = Quaternion.Slerp(OriginalOrientation, TargetOrientation, n);

            }

            if (CameraToMove != null)
            {
                // Distance is interpolated separately, along the pivot's local -Z.
                CameraToMove.localPosition = new Vector3(0, 0, -Mathf.Lerp(OriginalDistance, TargetDistance, n));

            }

        }

        base.OnUpdate();
    }
}
