/*
 * Runs an unattended showcase: once the environment has finished loading and the camera has been
 * still for the idle countdown, it spins the orbital camera rig and switches display modes on a
 * timer. For each mode it collects the scene objects whose SharedVariable name matches the mode,
 * passes them to the fader as exceptions, and frames them with scriptperspective. Any camera
 * movement reported by OrbitalCamera stops the cycle and restarts the idle countdown, while
 * CancelOrbital and OnDisable end the mode and restore the range mode and toolbar option.
 */
using UnityEngine;
using System.Collections.Generic;

public class OrbitalAttract : MonoBehaviour
{

    public bool Active;
    public GameObject OrbitalCam;
    public DisplayModeBase DMB;
    public VisionModeUI VMUI;

    private int CurrentDisplay = 0;
    public OrbitalCamera OC;
    public OptimisedEnvBuild Builder;

    public bool DisableIdleTrigger;
    
    void Start()
    {
		// The rig is the parent of the current VR camera, so VRCameraState.Current must already be
		// set when Start runs.
		OrbitalCam = VRCameraState.Current.transform.parent.gameObject;
        DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
        OC = OrbitalCam.GetComponent<OrbitalCamera>();

        // Static handle used by CancelOrbital; if several instances exist, the last one to start
        // is the one cancelled.
        ThisObject = this;
    }

    //Method to cancel an orbital - useful when people try to teleport
    public static void CancelOrbital()
    {
        if (ThisObject != null)
        {
            // Only raises a flag; the next Update turns the component off, which runs OnDisable.
            ThisObject.OrbitalStop = true;
        }
    }
    public static OrbitalAttract ThisObject;
    private bool OrbitalStop = false;

    public void OnDisable()
    {
        OrbitalStop = false;

        DMB.SetRangeMode(DisplayModeBase.RangeMode.free);
        // Turns the "change" option back off only if it was off before Initiate forced it on.
        if (!WasInChangeMode)
        {
            IconToolbar.SetOption("change", false);
        }
        // Reset so the next multi-object mode does not reapply "fadeexcepted" until a single
        // object has been framed.
        OrbitingAll = true;
    }

    public void OnEnable()
    {

    }

    private bool WasInChangeMode;
    public IconToolbar ViewIcons;

    public void StartImmediately()
    {
        Initiate();
    }

    public void ToggleIdleTrigger(bool Val)
    {
        DisableIdleTrigger = Val;
    }

    public void Initiate()
    {
        scriptperspective.Apply("all", "auto");
        OrbitingAll = true;

        Active = true;
        if (!VMUI.gameObject.activeSelf)
        {
            VMUI.gameObject.SetActive(true);
        }
        VMUI.IsPresent();
        DMB.ModeName = "";
        if (ViewIcons != null)
        {
            ViewIcons.DisableVoxels();
        }
        DMB.SetRangeMode(DisplayModeBase.RangeMode.scene);
        DMB.MinMaxMode = DisplayModeBase.ValueMode.Indicators;

        // Saved before being forced on, so OnDisable can restore the earlier state.
        WasInChangeMode = IconToolbar.GetOption("change");
        IconToolbar.SetOption("change", true);
    }

    private void NextDisplayMode()
    {
        CurrentDisplay++;
        if (CurrentDisplay >= DMB.DisplayModes.Length)
        {
            CurrentDisplay = 0;
        }

        int Timeout = DMB.DisplayModes.Length;
        // Skips low-priority modes and the "Dynamic" mode. Timeout stops the loop if every mode is
        // skipped: with 3 modes it counts 3, 2, 1, 0, -1 and breaks after four extra steps.
        while (DMB.DisplayModes[CurrentDisplay].LowPriority || DMB.DisplayModes[CurrentDisplay].Name == "Dynamic")
        {
            CurrentDisplay++;
            if (CurrentDisplay >= DMB.DisplayModes.Length)
            {
                CurrentDisplay = 0;
            }
            Timeout--;
            if (Timeout < 0)
            {
                break;
            }
        }
    }

    public float RotateSpeed = 1.0f;
    public float MaxViewTime = 10.0f;
    /// <summary>
    /// The first switch happens when this starting value runs out; later switches use MaxViewTime.
    /// </summary>
    private float ViewCount = 10.0f;
    public float IdleTime = 10.0f;
    public float IdleMax = 100.0f;

    List<GameObject> Viewables = new List<GameObject>();

    public float MaxObjViewTime = 5.0f;
    private float ObjViewTime = 5.0f;
    private int CurrentViewObj = 0;
    private Bounds AllObjects;
    private bool OrbitingAll;

    void Update()
    {
        if (OrbitalStop)
        {
            OrbitalStop = false;
            enabled = false;
        }

        if (OC != null)
        {
			// Any camera movement ends the cycle and restarts the idle wait at IdleMax seconds.
			if (OC.Moved)
			{
				Active = false;
				IdleTime = IdleMax;
			}
        }

        if (Active)
        {

            OrbitalCam.transform.Rotate(0, RotateSpeed * Time.deltaTime, 0f);
            ViewCount -= Time.deltaTime;
            if (ViewCount <= 0 && DMB != null)
            {
                ViewCount = MaxViewTime;
                NextDisplayMode();

                bool MakeAll = false;

                Viewables.Clear();
                if (CurrentDisplay >= DMB.DisplayModes.Length)
                {
                    CurrentDisplay = 0;
                    MakeAll = true;
                }

                if (!MakeAll)
                {
                    Debug.Log("Switching To " + DMB.DisplayModes[CurrentDisplay].Name);
                    VMUI.SelectDisplayMode(DMB.DisplayModes[CurrentDisplay].Name, DMB.DisplayModes[CurrentDisplay].Name, gameObject, "", false);

                    //Dig out the viewables
                    SharedVariable[] Vars = FindObjectsOfType<SharedVariable>();
                    FaderSystem FS = DataCore.GetCore().GetComponent<FaderSystem>();
                    foreach (SharedVariable Var in Vars)
                    {
                        // A viewable is any object whose SharedVariable name equals the current
                        // mode name.
                        if (Var.Name == DMB.DisplayModes[CurrentDisplay].Name)
                        {
                            Viewables.Add(Var.gameObject);
                        }
                    }

                    // Matching objects are passed to the fader as exceptions, so only they stay
                    // visible while the rest fade.
                    FS.Exceptions = Viewables;

                    // One or two matches: the camera frames the first one on its own. None, or
                    // three or more: it returns to the whole-scene view, applying it only when
                    // coming from a single-object view.
                    if (Viewables.Count > 0 && Viewables.Count < 3)
                    {
						scriptperspective.Standalone(Viewables[0], "auto");
                        OrbitingAll = false;
                    }
                    else
                    {
                        try
                        {
                            if (!OrbitingAll)
                            {
                                scriptperspective.Apply("fadeexcepted", "auto");
                                OrbitingAll = true;
                            }
                        }
                        catch
                        {

                        }
                    }
                }
                else
                {
                    VMUI.SelectDisplayMode("", "", gameObject, "", false);
                }
            }

            // With two to four viewables, the camera steps to the next one every MaxObjViewTime
            // seconds. With three, it frames index 1, then 2, then wraps to 0.
            if (Viewables.Count > 1 && Viewables.Count < 5)
            {
                ObjViewTime -= Time.deltaTime;
                if (ObjViewTime <= 0)
                {
                    ObjViewTime = MaxObjViewTime;

                    CurrentViewObj++;
                    if (CurrentViewObj >= Viewables.Count)
                    {
                        CurrentViewObj = 0;
                    }

					scriptperspective.Standalone(Viewables[CurrentViewObj], "auto");
                    OrbitingAll = false;
                }
            }
        }
        else
        {
            // The idle countdown runs only when the cycle is inactive, loading has finished and
            // the idle trigger is allowed.
            if (Builder.AllLoadingComplete && !DisableIdleTrigger)
            {
                IdleTime -= Time.deltaTime;
                if (IdleTime <= 0)
                {
                    Initiate();
                }
            }
        }
    }
}
