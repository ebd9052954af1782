/*
 * Routes OSC control messages and saved settings to the scene's Igloo camera, and reports camera
 * state back over OSC at a fixed interval. Awake finds the camera, OnEnable subscribes to the save
 * controller's load and save events, Start maps OSC addresses to handlers, and OnDisable undoes
 * both the subscriptions and the mappings. Every 3D handler first checks that the camera is an
 * IglooSpoutCamera3D and otherwise does nothing, except separation, which logs an error. Update
 * sends the 3D enabled, 3D invert and sleep states to the warper output.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using OscSimpl;

public class IglooCameraController : MonoBehaviour
{
    /// <summary>
    /// Seconds between state broadcasts, measured against frame time that Update adds up.
    /// </summary>
    public float sendMessageInterval = 3.0f;
    IglooCamera iglooCamera;
    OscIn oscIn;
    OscOut oscOut;
    float sendMessageTimer = 0;
    Camera mainCamera;

    /// <summary>
    /// Scales the far-clip value received over OSC, e.g. 0.5 with the default 1500 gives a distance
    /// of 750.
    /// </summary>
    [ Range(0.1f, 2000)]
    public float maxClipDistance = 1500f; 

    private static IglooCameraController instance;
    public static IglooCameraController Instance{
        get
        {
            if(instance == null)
            {
                instance = FindObjectOfType<IglooCameraController>();
            }
            return instance;
        }
    }

    /// <summary>
    /// These are removed in OnDisable, so a disabled controller gets no load or save callbacks.
    /// </summary>
    void OnEnable(){
        IglooSaveController.OnLoad += LoadSettings;
		IglooSaveController.OnSave += SaveSettings;
    }

    void Awake(){
        mainCamera = Camera.main;

		Debug.Log("Stand Alone Windows");
        // 3D features work only when the found object is an IglooSpoutCamera3D; if no camera
        // exists this stays null.
        iglooCamera = IglooSpoutCamera.Instance;
    }

    // Use this for initialization
    void Start () {
        // IglooOSC must already hold its OSC objects; commands come in on oscIn and state reports
        // go out through the warper output.
        oscIn = IglooOSC.Instance.oscIn;
        oscOut = IglooOSC.Instance.oscOutWarper;

        oscIn.Map("/gameEngine/camera/standardFOV", setFOVStandardOSC);
        oscIn.Map("/gameEngine/camera/wideFOV", setFOVWideOSC);
        oscIn.Map("/gameEngine/camera/superWideFOV", setFOVSuperWideOSC);
        
        oscIn.Map("/gameEngine/3D/separation", set3dSeparationOSC);
        oscIn.Map("/gameEngine/3D/lensShift", set3dLensShiftOSC);
		oscIn.Map("/gameEngine/3D/enabled", set3dEnabledOSC);
		oscIn.Map("/gameEngine/3D/invert", set3dInvertOSC);

        oscIn.Map("/gameEngine/cameraTilting", setTiltOSC);
        // This one uses MapFloat, so its handler receives the first float argument directly rather
        // than the whole message.
        oscIn.MapFloat("/gameEngine/camera/farClipDistance", setFarClipDistanceOSC);

        oscIn.Map("/unity/sleep", setSleepOSC);

		StartCoroutine(ReadCommandLineArgsAfterTime(3.0f));
    }

	IEnumerator ReadCommandLineArgsAfterTime(float time)
	{
        Debug.Log("Read Command Line start",this.gameObject);

        yield return new WaitForSeconds(time);
       
		// If the flag is missing, 3D is explicitly turned off rather than left as it was.
		bool igloo3DEnabled = ReadCommandLineArgs.ArgumentExists("-igloo3DEnabled");

        if(iglooCamera is IglooSpoutCamera3D){
            ((IglooSpoutCamera3D)iglooCamera).set3dEnabled(igloo3DEnabled);
        }
	}

	// Update is called once per frame
	void Update () {
        // The timer is reset to zero rather than reduced by the interval, so any overshoot is
        // dropped; with a 3 s interval and 0.02 s frames it fires on the first frame at or past
        // 3.0 s.
        sendMessageTimer += Time.deltaTime;
        if(sendMessageTimer >= sendMessageInterval)
        {
            send3DInvertState();
            send3DState();
            sendSleepState();
            sendMessageTimer = 0;
        }
    }

    /// <summary>
    /// Runs on the OnLoad event; the separation and lens shift values take effect only on a 3D
    /// camera.
    /// </summary>
    void LoadSettings()
    {
        Debug.Log("IglooCameraController - Gettings Settings");

        IglooData iglooData = IglooSaveController.Instance.iglooSaveData;
                
        set3dSeparation(iglooData.cameraSeparation3D);
        set3dLensShift(iglooData.cameraLensShift3D);
        
        setFOV(iglooData.cameraFOV);
    }

    void SaveSettings()
    {
        // Unity's object check is false for both a null camera and a destroyed one.
        if(iglooCamera){
            IglooSaveController.Instance.iglooSaveData.cameraFOV = iglooCamera.iglooFieldOfView;
            if(iglooCamera is IglooSpoutCamera3D){
                IglooSpoutCamera3D igloo3Dcamera = (IglooSpoutCamera3D)iglooCamera;
                IglooSaveController.Instance.iglooSaveData.cameraSeparation3D = igloo3Dcamera.CameraControl3D.eyeSpacing;
                IglooSaveController.Instance.iglooSaveData.cameraLensShift3D = igloo3Dcamera.CameraControl3D.lensShift;
            }
        }
        else {
            Debug.LogError("IglooCameraController - SaveSettings - iglooCamera null");
        }
    }
    #region FOV//////////////////////////////////////////////////////////////////////
    public void setFOV(IglooCamera.IglooFieldOfView fov)
    {
        if(iglooCamera != null){
            iglooCamera.fieldOfViewSet(fov);
            Debug.Log("IglooCameraControl - Igloo Camera FOV set to: " + fov);
        }
    }
    void setFOVStandardOSC(OscMessage message)
    {
        // Only an argument equal to 1 selects this field of view, and any other value is ignored;
        // the argument must be a boxed float or the cast throws.
        if((float)message.args[0] == 1 ){
            Debug.Log(message);
            setFOV(IglooCamera.IglooFieldOfView.Standard);
        }
    }
    void setFOVWideOSC(OscMessage message)
    {
        if((float)message.args[0] == 1 ){
            Debug.Log(message);
            setFOV(IglooCamera.IglooFieldOfView.Wide);
        }
    }

    void setFOVSuperWideOSC(OscMessage message)
    {
        if((float)message.args[0] == 1){
            Debug.Log(message);
            setFOV(IglooCamera.IglooFieldOfView.SuperWide);
        }
    }
#endregion FOV
#region SLEEP//////////////////////////////////////////////////////////////////////
    /// <summary>
    /// 1 puts the camera to sleep, 0 wakes it, and other values do nothing; this argument is cast
    /// to int, not float.
    /// </summary>
    void setSleepOSC(OscMessage message)
    {
        Debug.Log(message);
        if(iglooCamera != null){
            if((int)message.args[0] == 1){
                iglooCamera.IsSleep = true;
                if(mainCamera != null){
                    mainCamera.enabled = false;
                }
                // With timeScale at 0, Time.deltaTime is also 0, so the timer in Update stops and
                // the periodic state broadcasts pause until wake.
                Time.timeScale = 0;
            } else if((int)message.args[0] == 0){
                iglooCamera.IsSleep = false;
                if(mainCamera != null){
                    mainCamera.enabled = true;
                }
                Time.timeScale = 1;
            }
        }
    }
#endregion SLEEP
#region 3D//////////////////////////////////////////////////////////////////////
    /// <summary>
    /// Flips whichever 3D state CameraControl3D currently reports.
    /// </summary>
    void toggle3dState()
    {
        if(iglooCamera is IglooSpoutCamera3D){
            IglooSpoutCamera3D igloo3Dcamera = (IglooSpoutCamera3D)iglooCamera;
            igloo3Dcamera.set3dEnabled(!igloo3Dcamera.CameraControl3D.is3dEnabled);
        }
    }

    void set3dEnabledOSC(OscMessage message)
    {
        Debug.Log(message);
		// Any value other than exactly 1 turns 3D off.
		bool is3dEnabled = ((float)message.args[0] == 1) ? true : false;
        if(iglooCamera is IglooSpoutCamera3D){
            ((IglooSpoutCamera3D)iglooCamera).set3dEnabled(is3dEnabled);
        }
	}

    public void set3DEnabled(bool state){
        if(iglooCamera is IglooSpoutCamera3D){
            ((IglooSpoutCamera3D)iglooCamera).set3dEnabled(state);
        }
    }

    void set3dSeparationOSC(OscMessage message)
    {
        if(iglooCamera is IglooSpoutCamera3D){
            (( IglooSpoutCamera3D)iglooCamera).set3dSeparation((float)message.args[0]);
        }else {
            Debug.LogError("igloo camera is not of type iglooSpoutCamera3D");
        }
    }

    public void set3dSeparation(float f){
        if(iglooCamera is IglooSpoutCamera3D){
            (( IglooSpoutCamera3D)iglooCamera).set3dSeparation(f);
        }
    }

    void set3dLensShiftOSC(OscMessage message)
    {
        Debug.Log(message);
        if(iglooCamera is IglooSpoutCamera3D){
            (( IglooSpoutCamera3D)iglooCamera).set3dLensShift(((float)message.args[0]));
        }
    }

    public void set3dLensShift(float f){
        if(iglooCamera is IglooSpoutCamera3D){
            (( IglooSpoutCamera3D)iglooCamera).set3dLensShift(f);
        }
    }

    void set3dInvertOSC(OscMessage message)
    {
        if((float)message.args[0] == 1 ){
            if(iglooCamera is IglooSpoutCamera3D){
                (( IglooSpoutCamera3D)iglooCamera).set3dInvert();
            }
        }
    }

    public void set3dInvert(){
        if(iglooCamera is IglooSpoutCamera3D){
            (( IglooSpoutCamera3D)iglooCamera).set3dInvert();
        }
    }
#endregion 3D
#region TILT//////////////////////////////////////////////////////////////////////
    void setTiltOSC(OscMessage message){
        Debug.Log(message);
        // As with 3D enabled, only 1 turns tilt on and any other value turns it off.
        bool isOn = ((float)message.args[0] == 1) ? true : false;
        setTilt(isOn);
    }
    
    public void setTilt(bool state){
        iglooCamera.setTilt(state);
    }
#endregion TILT
#region CLIP//////////////////////////////////////////////////////////////////////
    public void setFarClipDistanceOSC(float value)
    {
        // The OSC value is treated as a fraction of maxClipDistance, while setFarClipDistance
        // passes its value through unscaled.
        value = value * maxClipDistance;
		iglooCamera.farClipDistance(value);
    }
    
    
    public void setFarClipDistance(float value)
    {
		iglooCamera.farClipDistance(value);
    }
#endregion CLIP
#region SEND3DSTATE//////////////////////////////////////////////////////////////////////
    /// <summary>
    /// Sends 1 or 0; nothing is sent when the camera is not 3D.
    /// </summary>
    void send3DState()
    {
        if(iglooCamera is IglooSpoutCamera3D){
            int _3dEnabled = 
                (( IglooSpoutCamera3D)iglooCamera).CameraControl3D.is3dEnabled ? 1 : 0;
            string path = "/3D/GE3DEnabled";
		    oscOut.Send(path, _3dEnabled);
        }
    }
    void send3DInvertState()
    {
        if(iglooCamera is IglooSpoutCamera3D){
            int _3dInvertState = 
                (( IglooSpoutCamera3D)iglooCamera).CameraControl3D.isInverted ? 1 : 0;
            string path = "/3D/inverted";
		    oscOut.Send(path, _3dInvertState);
        }
    }

    void sendSleepState()
    { 
        // Unlike the 3D reports, the sleep state is sent for any camera type.
        int sleepState = iglooCamera.IsSleep ? 1 : 0;
        string path = "/unity/sleep";
        oscOut.Send(path, sleepState);
    }
#endregion

    /// <summary>
    /// Unmaps every address that Start mapped, including the MapFloat one, so handlers don't
    /// outlive the component.
    /// </summary>
    void OnDisable(){
        IglooSaveController.OnLoad -= LoadSettings;
		IglooSaveController.OnSave -= SaveSettings;

        oscIn.UnmapAll("/gameEngine/camera/standardFOV");
        oscIn.UnmapAll("/gameEngine/camera/wideFOV");
        oscIn.UnmapAll("/gameEngine/camera/superWideFOV");

        oscIn.UnmapAll("/gameEngine/3D/separation");
        oscIn.UnmapAll("/gameEngine/3D/lensShift");
		oscIn.UnmapAll("/gameEngine/3D/enabled");
		oscIn.UnmapAll("/gameEngine/3D/invert");
		oscIn.UnmapAll("/gameEngine/cameraTilting");
		oscIn.UnmapAll("/gameEngine/camera/farClipDistance");
        oscIn.UnmapAll("/unity/sleep");
    }
}
