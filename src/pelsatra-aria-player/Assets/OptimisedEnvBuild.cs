/*
 * Finishes a loaded scene over several frames. StartFade runs once per Faded flag: it measures the
 * world from the positions of the Created assets, sets orbital, Igloo and VR travel speeds from
 * that size, and frames the camera. It then connects camera services, builds 360 images, places
 * the light, ends LOD building, adds colliders and starts tag loading. When FinishCounter reaches
 * exactly 2, UpdateCameraPosition waits for the dynamic server and repeats the sizing and camera
 * setup using only auto-focus assets. MaskMobileBehaviours tags follow-driven assets with
 * IgnorePosition so both measuring loops skip them, and OnGUI reports load progress.
 */
using UnityEngine;
using System;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using View360;
using System.Xml.Serialization;

public partial class OptimisedEnvBuild : MonoBehaviour {

    /// <summary>
    /// Each bare yield return true pauses for one frame, so the status text set just before it can
    /// be drawn before the next stage runs.
    /// </summary>
    IEnumerator StartFade()
    {
        // Faded is set before the first yield, so while it stays true any later start of this
        // coroutine ends at once.
        if (Faded)
            yield break;

        Faded = true;


        string TheMessage = "Finalising Scene";
        ConnectionDetails.SetMessage(TheMessage);
        VEText.text = TheMessage;

        GameObject Focus = null;


        if (AwaitingFade == false)
        {
            try
            {
                // The empty catch keeps the coroutine going if Created is empty or its first entry
                // has no object, since this line is only a log.
                Debug.Log("Ready for display. Item #0 is at " + Created[0].G.transform.position);
            }
            catch
            {

            }
        }
       

        AwaitingFade = true;

        AwaitingFade = false;
        Debug.Log("Closing Display");


        TheMessage = "Finalising Scene";
        ConnectionDetails.SetMessage(TheMessage);
        VEText.text = TheMessage;

        FadeComplete = true;

        Debug.Log("Calculating Camera Speed");
        // Min starts at float max and Max at float min, so the first accepted position sets both
        // ends of each axis.
        Vector3 Min = new Vector3(Single.MaxValue, Single.MaxValue, Single.MaxValue);
        Vector3 Max = new Vector3(Single.MinValue, Single.MinValue, Single.MinValue);


        // An asset counts towards the world size only if it is not Bound and has no
        // IgnorePosition, DynamicPath or FollowPosition component. It must also not be nested
        // below its parent's parent.
        foreach (ObjectIndex Obj in Created)
        {
            if (!Obj.Bound)
            {
                Vector3 Scan = Obj.G.transform.position;

                if (Obj.G.GetComponent<IgnorePosition>() != null)
                    continue;

                if (Obj.G.GetComponentsInChildren<Identity>().Length <= 1)
                {
                    MeshRenderer[] MRs = Obj.G.GetComponentsInChildren<MeshRenderer>();
                    if (MRs.Length > 1)
                    {
                        Bounds bound = MRs[0].bounds;

                        for (int i = 1; i < MRs.Length; i++)
                        {
                            bound.Encapsulate(MRs[i].bounds);
                        }
                    }
                }


                if (Obj.G.GetComponent<DynamicPath>() != null)
                    continue;

                if (Obj.G.GetComponent<FollowPosition>() != null)
                    continue;

                // Requires each counted object to have a parent transform; anything with a
                // grandparent is left out, so only objects directly under a root count.
                if (Obj.G.transform.parent.parent != null)
                    continue;

                // Height (position y) is kept in the z slot and depth (position z) in the y slot;
                // the diagonal length used below is the same whatever order the components take.
                if (Scan.y < Min.z)
                {
                    Min.z = Scan.y;
                }

                if (Scan.y > Max.z)
                {
                    Max.z = Scan.y;
                }



                if (Scan.x < Min.x)
                    Min.x = Scan.x;

                if (Scan.z < Min.y)
                    Min.y = Scan.z;


                if (Scan.x > Max.x)
                    Max.x = Scan.x;

                if (Scan.z > Max.y)
                    Max.y = Scan.z;


            }
        }

        // The scene-wide asset bounds replace the scanned extents only when their diagonal is over
        // 10 units; for example, bounds of 8 by 6 by 0 have a diagonal of exactly 10 and are not
        // used.
        Bounds Borders = scriptperspective.GetAssetBounds();

        if (Borders.size.magnitude > 10.0f)
        {
            Min = Borders.min;
            Max = Borders.max;
        }

        Debug.Log("Total World Size: " + Min + " / " + Max + " = " + (Max - Min).magnitude);
        WorldSize = (Max - Min).magnitude;


        // Travel speed is the world diagonal divided by SideToSideTiming, with a floor of 1. For
        // example, a diagonal of 300 and a timing of 30 gives 10. The orbital camera's flight
        // speed is only ever lowered to this value, never raised.
        float Speed = ((Max - Min).magnitude) / SideToSideTiming;

        if (Speed < 1.0f)
            Speed = 1.0f;

        OrbitalCamera Orb = VRCameraState.Instance.mainCam.transform.parent.GetComponent<OrbitalCamera>();

        if (Orb != null)
        {
            if (Speed < Orb.FlightSpeed)
                Orb.FlightSpeed = Speed;
        }



        Debug.Log("Checking for Igloo");
        if (IglooController != null)
        {
            // Igloo walking is four times and running eight times the base speed, so a speed of 10
            // gives 40 and 80.
            IglooController.WalkSpeed = Speed * 4.0f;
            IglooController.RunSpeed = Speed * 8.0f;
        }



        Debug.Log("Checking VR Cameras");

        if (VRCameraState.Style == VRCameraState.VRStyle.steam)
        {
            VRNavigation Nav = VRCameraState.Instance.SteamVRCamera.transform.parent.gameObject.GetComponentInChildren<VRNavigation>();

            float WorldSize = (Max - Min).magnitude;

            // VR top speed is the diagonal divided by 25 times the square root of HumanScaling,
            // and acceleration is 1.5 times that. For example, a diagonal of 300 and a scaling of
            // 4 give 300 / 50 = 6 and 9. The local WorldSize hides the field inside this block.
            Nav.MaxSpeed = WorldSize / (25.0f * Mathf.Sqrt(HumanScaling));
            Nav.MaxAcc = Nav.MaxSpeed * 1.5f;
        }

        if (VRCameraState.Style == VRCameraState.VRStyle.oculus)
        {
            OculusVRNavigation Nav = VRCameraState.Instance.OculusCameraCenter.transform.parent.gameObject.GetComponentInChildren<OculusVRNavigation>();

            float WorldSize = (Max - Min).magnitude;

            Nav.MaxSpeed = WorldSize / (25.0f * Mathf.Sqrt(HumanScaling));
            Nav.MaxAcc = Nav.MaxSpeed * 1.5f;
        }


        Debug.LogWarning("Starting Fade - Checking For Focus Object");

        yield return true;


        TheMessage = "Finalising Scene II";
        VEText.text = TheMessage;

        // The first Created entry whose ID equals AroundAsset becomes the focus; if none matches,
        // FocusTarget is set to null.
        foreach (ObjectIndex Obj in Created)
        {
            if (Obj.ID == AroundAsset)
            {
                Focus = Obj.G;
                break;
            }
        }

        FocusTarget = Focus;


        // Camera framing here applies only to the non-VR display.
        if (VRCameraState.Style == VRCameraState.VRStyle.none)
        {
            if (FocusTarget == null)
            {

                Debug.Log("Unable to locate Focus asset - focusing camera on the ASSETS instead");

                // Apply receives "everything" when no assets were created and "all" otherwise.
                string WhichRange = "all";

                if (Created == null || Created.Count == 0)
                {
                    WhichRange = "everything";
                }


                // Marks follow-driven assets with IgnorePosition before the camera is set up.
                // UpdateCameraPosition later skips assets that carry that marker.
                MaskMobileBehaviours();

                bool Success = false;

                try
                {
                    // An exception from the default camera is treated as failure. Automatic
                    // framing runs only when no default camera took over and no alternate camera
                    // is in use.
                    Success = UIPersp.ActivateDefaultCamera();
                }
                catch
                {

                }

                if (Success == false)
                {
                    if (VRCameraState.AlternateCamera == false)
                    {

                        if (Reloaded == false)
                        {
                            if (VRCameraState.Style == VRCameraState.VRStyle.none)
                            {
                                scriptperspective.Apply(WhichRange, "auto");
                            }
                        }
                        else
                        {
                            if (VRCameraState.Style == VRCameraState.VRStyle.none)
                            {
                                scriptperspective.Apply(WhichRange, "auto");
                            }
                        }
                    }
                }

            }
            else
            {
                if (VRCameraState.Style == VRCameraState.VRStyle.none)
                {
                    scriptperspective.Apply(FocusTarget, "auto");
                }
            }
        }

        TheMessage = "Finalising Scene II";
        VEText.text = TheMessage;





        // In VR, the Steam or Oculus rig's VRRestoreLost gets the environment extents, the Y
        // inversion and a height of 35 times HumanScaling; a scaling of 2 gives 70. The rig must
        // carry that component.
        if (VRCameraState.Style != VRCameraState.VRStyle.none)
        {
            Debug.Log("VR Active");
            Debug.LogWarning("SteamVR is active - adjusting camera scale and size once it is available.");

            Transform The = null;

            if(VRCameraState.Style == VRCameraState.VRStyle.steam)
            {
                The = VRCameraState.Instance.SteamVRRig.transform;
            } else if (VRCameraState.Style == VRCameraState.VRStyle.oculus)
            {
                The = VRCameraState.Instance.OculusVRRig.transform;
            }


            if (The != null)
            {
                VRRestoreLost VRRestore = The.gameObject.GetComponent<VRRestoreLost>();
                VRRestore.enabled = true;
                VRRestore.EnvironmentSize = (Max - Min);
                VRRestore.EnvironmentMin = Min;
                VRRestore.FlipY = InvertY;
                VRRestore.Height = HumanScaling * 35.0f;
            }



            // Every vrscale child of any mapping element sets the rig's VRControls MinScale to the
            // reciprocal of its number, so 4 gives 0.25. A parse failure, or a missing rig or
            // controls, logs an error and moves on to the next node. Single.Parse uses the current
            // culture.
            foreach (System.Object NMapping in LoadingDoc.GetElementsByTagName("mapping"))
            {
                foreach (XmlNode N in ((XmlNode)NMapping).ChildNodes)
                {
                    if (N.Name == "vrscale")
                    {
                        try
                        {
                            float Scale = Single.Parse(N.InnerText);

                            Transform t = null;

                            if (VRCameraState.Style == VRCameraState.VRStyle.steam)
                            {
                                t = VRCameraState.Instance.SteamVRRig.transform;
                            } else if (VRCameraState.Style == VRCameraState.VRStyle.oculus)
                            {
                                t = VRCameraState.Instance.OculusVRRig.transform;
                            }

                            t.GetComponentInChildren<VRControls>().MinScale = (1.0f / Scale);
                        }
                        catch
                        {
                            Debug.LogError("Error: invalid value for vrscale");
                        }
                    }
                }
            }
        }






        TheMessage = "Connecting to Camera Server(s)";
        ConnectionDetails.SetMessage(TheMessage);
        VEText.text = TheMessage;

        yield return true;

        // Each service named videofeed points the core CameraSystem at its connect parameter,
        // enables it and flags cameras present on the perspective UI. A whengine service turns on
        // global time comparison.
        Srv = DataCore.GetCore().GetComponent<ARDIServer>();

        foreach (var Svc in Srv.Services)
        {
            if (Svc.Name == "videofeed")
            {
                string Addr = Svc.Parameters["connect"];
                Debug.Log("Video Feed Detected: Connecting to " + Addr);
                CameraSystem cm = DataCore.GetCore().GetComponent<CameraSystem>();
                if (cm != null)
                {
                    cm.ConnectString = Addr;
                    cm.Connect(Addr);
                    cm.enabled = true;

                    UIPersp.CamerasPresent = true;
                }
            }

            if(Svc.Name == "whengine")
            {
                TimeControl.GlobalCompareWhen = true;
            }
        }

        TheMessage = "Connecting to Cameras";
        ConnectionDetails.SetMessage(TheMessage);
        VEText.text = TheMessage;

        yield return true;

        TheMessage = "Loading 360 Images";
        ConnectionDetails.SetMessage(TheMessage);
        VEText.text = TheMessage;
        yield return true;



        // Builds the 360 image scene from the same loaded document.
        ThreeSixtyBuilder.BuildScene(LoadingDoc);

        TheMessage = "Adjusting Lighting";
        ConnectionDetails.SetMessage(TheMessage);
        VEText.text = TheMessage;


        // Unless lighting was already set, the light goes above the asset centre by a sixth of the
        // diagonal and reaches twice the diagonal. For example, a diagonal of 120 gives 20 units
        // up and a range of 240. Any failure leaves the light unchanged.
        if (!LightingSet)
        {
            try
            {
                Bounds MapBounds = scriptperspective.GetAssetBounds();
                Lightbulb.transform.position = MapBounds.center + (Vector3.up * (MapBounds.size.magnitude / 6.0f));
                Lightbulb.GetComponent<Light>().range = (MapBounds.size.magnitude * 2.0f);
            }
            catch
            {

            }
        }


        TheMessage = "Finalising Scene";
        ConnectionDetails.SetMessage(TheMessage);
        VEText.text = TheMessage;

        yield return true;


        AdvancedLOD lod = DataCore.GetCore().GetComponent<AdvancedLOD>();

        // Building is cleared before GlobalRefresh, so the refresh runs with building finished.
        lod.Building = false;

        AdvancedLOD.GlobalRefresh();

		Debug.Log("Adding Base Colliders to Assets");

		// Every created asset's object is passed to AddBaseCollider, including those skipped while
		// measuring.
		foreach(ObjectIndex Obj in Created)
		{
			AddBaseCollider(Obj.G);
		}


        // FadeIn records the time the scene became ready; AllDone and AwaitingFade mark loading as
        // finished.
        FadeIn = Time.time;
        AllDone = true;
        AwaitingFade = false;

        yield return true;


        TheMessage = "Loading Tags";
        ConnectionDetails.SetMessage(TheMessage);
        VEText.text = "Loading Asset Tags";

        yield return true;

        // LoadTags runs as its own coroutine and is not awaited, so the code below runs in the
        // same frame.
        StartCoroutine(LoadTags());


        Debug.LogWarning("Fade Complete");

		// At 2 or more the status text is cleared. Exactly 2 starts UpdateCameraPosition and shows
		// the background indicator with Loading true, while any higher count sets Loading false.
		FinishCounter++;
		
		if(FinishCounter >= 2)
		{
            VEText.text = "";
            FadeComplete = true;

            if(FinishCounter == 2)
            {
                StartCoroutine(UpdateCameraPosition());
                BGLoadingIndicator.gameObject.SetActive(true);
                BGLoadingIndicator.SetBool("Loading", true);
            } else
            {
                BGLoadingIndicator.SetBool("Loading", false);
            }
			
		}


    }


    /// <summary>
    /// Waits for the dynamic server, then fades the loading UI, runs any auto script, re-measures
    /// the world from auto-focus assets and repeats the speed, camera and VR setup from StartFade.
    /// </summary>
    IEnumerator UpdateCameraPosition()
    {
        DynamicServerSource Src = DataCore.GetCore().GetComponent<DynamicServerSource>();

        Debug.LogWarning("Load Complete - Updating Camera Position!");

        float Tm = Time.time;

        while(true)
        {
            // Yields one frame at a time until the dynamic source reports Subscribed or more than
            // 10 seconds have passed.
            if (Time.time - Tm > 10 || Src.Subscribed == true)
                break;

            yield return 0;
        }


        Vector3 Min = new Vector3(Single.MaxValue, Single.MaxValue, Single.MaxValue);
        Vector3 Max = new Vector3(Single.MinValue, Single.MinValue, Single.MinValue);

        GameObject MinObj = null;
        GameObject MaxObj = null;
        
        // Marks loading complete, fades the loading UI and clears the connection message.
        AllLoadingComplete = true;
        FadeVEUI();

        ConnectionDetails.SetMessage("");

        // A non-empty AutoScript is handed to DisplayUI.RunWebScript once the scene is shown.
        if(AutoScript != null && AutoScript != "")
        {
            Debug.LogWarning("Running Auto Script... - " + AutoScript);

            Debug.LogWarning(AutoScript);
            DataCore.GetCore().GetComponent<DisplayUI>().RunWebScript(AutoScript);
            Debug.LogWarning(AutoScript);
        }


        AutoFocusRegister AutoFocus = DataCore.GetCore().GetComponent<AutoFocusRegister>();

        // VRBoundary starts as a zero-size box at the origin, so after Encapsulate it always
        // includes the origin; it is only logged.
        Bounds VRBoundary = new Bounds();
        bool First = true;

        foreach (ObjectIndex Obj in Created)
        {
            if (!Obj.Bound)
            {
                Vector3 Scan = Obj.G.transform.position;

                if (Obj.G.GetComponent<IgnorePosition>() != null)
                    continue;

                // With no AutoFocusRegister or a null list, every asset is skipped. Min and Max
                // then keep their starting values unless the asset bounds take over. A non-empty
                // list admits only its own objects, while an empty list admits all of them.
                if (AutoFocus == null)
                    continue;

                if (AutoFocus.Objects == null)
                    continue;

                if (AutoFocus.Objects.Count > 0)
                {
                    if (AutoFocus.Objects.Count > 0)
                    {
                        if (AutoFocus.Objects.Contains(Obj.G) == false)
                            continue;
                    }
                }
                    
                // Assets on UnfadedLayer are left out of the measurement.
                if (Obj.G.layer == UnfadedLayer)
                    continue;

                if (Obj.G.GetComponentsInChildren<Identity>().Length <= 1)
                {
                    First = true;
                    MeshRenderer[] MRs = Obj.G.GetComponentsInChildren<MeshRenderer>();
                    if (MRs.Length > 1)
                    {
                        Bounds bound = new Bounds();
                        for (int i = 1; i < MRs.Length; i++)
                        {
                            if (MRs[i].gameObject.layer == UnfadedLayer)
                                continue;

                            if (First)
                            {
                                bound = new Bounds(MRs[i].bounds.center, MRs[i].bounds.size);
                                First = false;
                            }
                            else
                            {
                                bound.Encapsulate(MRs[i].bounds);
                            }
                        }
                    }
                }

                if (Obj.G.GetComponent<DynamicPath>() != null)
                    continue;

                if (Obj.G.GetComponent<FollowPosition>() != null)
                    continue;

                // VRBoundary takes positions before the nesting check, so nested assets still
                // widen it while being left out of Min and Max.
                VRBoundary.Encapsulate(Scan);

                if (Obj.G.transform.parent.parent != null)
                    continue;

                if (Scan.x < Min.x)
                    Min.x = Scan.x;

                if (Scan.z < Min.y)
                    Min.y = Scan.z;

                // MinObj and MaxObj record the lowest and highest assets by height, and are used
                // only in the size log below.
                if (Scan.y < Min.z)
                {
                    MinObj = Obj.G;
                    Min.z = Scan.y;
                }

                if (Scan.x > Max.x)
                    Max.x = Scan.x;

                if (Scan.z > Max.y)
                    Max.y = Scan.z;

                if (Scan.y > Max.z)
                {
                    MaxObj = Obj.G;
                    Max.z = Scan.y;
                }
            }
        }

        Bounds Borders = scriptperspective.GetAssetBounds();

        if (Borders.size.magnitude > 10.0f)
        {
            Min = Borders.min;
            Max = Borders.max;
        }


        // The size log is written only when both extreme assets were found.
        if (MinObj != null && MaxObj != null)
            Debug.Log("Total World Size: " + Min + " / " + Max + " = " + (Max - Min).magnitude + " ( " + MinObj.name + " to " + MaxObj.name + ")");

        float Speed = ((Max - Min).magnitude) / SideToSideTiming;

        if (Speed < 1.0f)
            Speed = 1.0f;

        OrbitalCamera Orb = VRCameraState.Instance.mainCam.transform.parent.GetComponent<OrbitalCamera>();

        if (Orb != null)
        {
            if (Speed < Orb.FlightSpeed)
                Orb.FlightSpeed = Speed;
        }


        if (IglooController != null)
        {
            IglooController.WalkSpeed = Speed * 4.0f;
            IglooController.RunSpeed = Speed * 8.0f;
        }






        if (VRCameraState.Style == VRCameraState.VRStyle.steam)
        {
            VRNavigation Nav = VRCameraState.Instance.SteamVRCamera.transform.parent.gameObject.GetComponentInChildren<VRNavigation>();

            float WorldSize = (Max - Min).magnitude;

            Nav.MaxSpeed = WorldSize / (25.0f * Mathf.Sqrt(HumanScaling));
            Nav.MaxAcc = Nav.MaxSpeed * 1.5f;
        }

        if (VRCameraState.Style == VRCameraState.VRStyle.oculus)
        {
            OculusVRNavigation Nav = VRCameraState.Instance.OculusCameraCenter.transform.parent.gameObject.GetComponentInChildren<OculusVRNavigation>();

            float WorldSize = (Max - Min).magnitude;

            Nav.MaxSpeed = WorldSize / (25.0f * Mathf.Sqrt(HumanScaling));
            Nav.MaxAcc = Nav.MaxSpeed * 1.5f;
        }
        Debug.Log("Making Everything Visible");

        GameObject Focus = null;
        foreach (ObjectIndex Obj in Created)
        {
            if (Obj.ID == AroundAsset)
            {
                Focus = Obj.G;
                break;
            }
        }

        FocusTarget = Focus;


        if (VRCameraState.Style == VRCameraState.VRStyle.none)
        {
            if (FocusTarget == null)
            {

                Debug.Log("Unable to locate Focus asset - focusing camera on the ASSETS instead");

                string WhichRange = "all";

                if (Created == null || Created.Count == 0)
                {
                    WhichRange = "everything";
                }


                MaskMobileBehaviours();

                bool Success = false;

                try
                {
                    Success = UIPersp.ActivateDefaultCamera();
                }
                catch
                {

                }

                if (Success == false)
                {
                    if (VRCameraState.AlternateCamera == false)
                    {

                        if (Reloaded == false)
                        {
                            scriptperspective.Apply(WhichRange, "auto");
                        }
                        else
                        {
                            scriptperspective.Apply(WhichRange, "auto");
                        }
                    }
                }
                else
                {
                    // A true result means the default camera already placed the view, so no
                    // automatic framing is applied.
                    Debug.Log("Apparently I already moved?");
                }
            }
            else
            {
                Debug.LogWarning("Focusing On: " + FocusTarget);
                scriptperspective.Apply(FocusTarget, "auto");
            }
        }

        Bounds B = VRBoundary;

        Debug.Log("VR Boundary: " + B);

        if (VRCameraState.Style != VRCameraState.VRStyle.none)
        {
            Debug.Log("VR Active");
            Debug.LogWarning("SteamVR is active - adjusting camera scale and size once it is available.");

            Transform The = null;

            if (VRCameraState.Style == VRCameraState.VRStyle.steam)
            {
                The = VRCameraState.Instance.SteamVRRig.transform;
            }
            else if (VRCameraState.Style == VRCameraState.VRStyle.oculus)
            {
                The = VRCameraState.Instance.OculusVRRig.transform;
            }

            if (The != null)
            {
                VRRestoreLost VRRestore = The.gameObject.GetComponent<VRRestoreLost>();
                VRRestore.EnvironmentSize = (Max - Min);
                VRRestore.EnvironmentMin = Min;
                VRRestore.FlipY = InvertY;
                VRRestore.Height = HumanScaling * 35.0f;
                // Here the component is enabled after its fields are set, so it starts with the
                // new extents.
                VRRestore.enabled = true;
            }
        }
    }

    /// <summary>
    /// Marks assets driven by position-following behaviours so that their
    /// positions are ignored when sizing the environment.
    /// </summary>

    void MaskMobileBehaviours()
    {
        // Linear search: each behaviour scans Created for its target asset by ID.
        foreach (BehaviourDetails BD in Behaviours)
        {
            GameObject G = null;

            foreach (ObjectIndex Obj in Created)
            {
                if (Obj.ID == BD.TargetAsset)
                {
                    G = Obj.G;
                    break;
                }
            }


            if (G == null)
            {
                // A target of 0 means the behaviour belongs to the Environment object; any other
                // unmatched target is skipped.
                if (BD.TargetAsset == 0)
                {
                    Debug.Log("Applying Environmental Behaviours");
                    G = Environment;
                }
                else
                    continue;
            }


            switch (BD.Name)
            {
                case "FollowARelationship":
                case "FollowParent":
                case "FollowPosition":
                    {
                        // The check stops a second follow behaviour on the same asset from adding
                        // a duplicate IgnorePosition.
                        if (G.GetComponent<IgnorePosition>() == null)
                            G.AddComponent<IgnorePosition>();

                        break;
                    }
            }
        }

    }

    /// <summary>
    /// Returns a Collider from G's descendants, never from G itself. It first checks direct
    /// children without an Identity component, in order. It then recurses into every child,
    /// including those with Identity, so their own sub-objects are still searched. It returns null
    /// when none is found.
    /// </summary>
    Collider FindChildCollider(GameObject G)
    {
        foreach (Transform T in G.transform)
        {
            if(T.gameObject.GetComponent<Identity>() == null)
            {
                Collider c = T.gameObject.GetComponent<Collider>();

                if (c != null)
                    return c;
            }
        }

        foreach (Transform T in G.transform)
        {
            Collider c = FindChildCollider(T.gameObject);

            if (c != null)
                return c;
        }

        return null;
    }


    /// <summary>
    /// OnGUI can run several times per frame. While objects remain, it reports the fraction already
    /// handled; for example, 25 remaining of 100 reports 0.75.
    /// </summary>
    void OnGUI()
	{


        if(ObjectsPresent.Count > 0)
        {
            ConnectionDetails.SetPercentage( 1.0f - ( (float)ObjectsPresent.Count / (float)InitialTotal) );
        }
    }
}
