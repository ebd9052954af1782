/*
 * Picks, builds and replaces the active Igloo camera rig from a prefab array indexed by
 * CameraType, and reports rig changes over OSC. Start wires OSC handlers on IglooOSC's input, then
 * creates a default rig chosen by a command-line argument or the defaultCamera field. Each
 * creation destroys any existing IglooCamera, instantiates the new prefab, points its
 * FollowObjectTransform at a target, and announces the new source. The isSetup flag, set only
 * after that first creation, decides whether a /spout/reset message follows.
 */
using UnityEngine;
using UnityEngine.Events;
using OscSimpl;

public class IglooCameraCreator : MonoBehaviour
{
    /// <summary>
    /// The integer values double as indexes into iglooCameras, so the array must list prefabs in
    /// this order.
    /// </summary>
    public enum CameraType {Cylinder=0, Cube=1, Unwrap=2, Cylinder6=3, Cube3=4, None=5};
    CameraType activeCamera = CameraType.None;

    public CameraType defaultCamera;
    public GameObject[] iglooCameras;
    
    public Transform followTransform;
    
    OscIn oscIn;
    OscOut oscOut;

    private bool isSetup = false;
    /// <summary>
    /// Set from the -iglooSpoutReset argument; lets the first creation at startup send the reset
    /// that isSetup would otherwise hold back.
    /// </summary>
    bool isSendSpoutResetOnStart = false;

    // Use this for initialization
    void Start () {
        // DoesSpoutSenderExist returns false, so the default camera is always created.
        bool spoutExists = DoesSpoutSenderExist();

        // Float messages on setCameraType go to CreateCamera(float), and int messages on
        // getSourceInfo go to SendCameraData, so a request carrying 1 answers with /sourceCreated
        // and 0 with /sourceClosed.
        oscIn = IglooOSC.Instance.oscIn;

        // map the OSC message to set the camera type
        oscIn.MapFloat("/gameEngine/setCameraType", CreateCamera);
        // send camera info on request
        oscIn.MapInt("/gameEngine/getSourceInfo", SendCameraData);

        // Must be set before CreateDefaultCamera, which sends source messages through it.
        oscOut = IglooOSC.Instance.oscOutWarper;

        if(!spoutExists)
        {
            CreateDefaultCamera();
        }
        // Set only after the default camera exists, so startup creation sends no reset unless
        // requested.
        isSetup = true;

    }

    void CreateDefaultCamera(){     
        isSendSpoutResetOnStart = ReadCommandLineArgs.ArgumentExists("-iglooSpoutReset");
        // The vsync flags are checked in order, so when several are given the last one present
        // wins; -setVsync0 with -setVsync2 gives 2.
        if(ReadCommandLineArgs.ArgumentExists("-setVsync0")) QualitySettings.vSyncCount = 0;
        if(ReadCommandLineArgs.ArgumentExists("-setVsync1")) QualitySettings.vSyncCount = 1;
        if(ReadCommandLineArgs.ArgumentExists("-setVsync2")) QualitySettings.vSyncCount = 2;
        string commandLineCameraType = ReadCommandLineArgs.GetValueFollowingArgument("-iglooCameraType");
        // Only exact matches are accepted; any other value, such as "cube", falls through to
        // defaultCamera.
        if(!string.IsNullOrEmpty(commandLineCameraType))
		{
            if(commandLineCameraType == "Cylinder") {
                Debug.Log("CylinderCam argument found");
                CreateCamera(0);
                return;
            } else if(commandLineCameraType == "Cube") {
                Debug.Log("CubeCam argument found");
                CreateCamera(1);
                return;
            } else if(commandLineCameraType == "Unwrap") {
                Debug.Log("Unwrap argument found");
                CreateCamera(2);
                return;
            } else if(commandLineCameraType == "Cylinder6") {
                Debug.Log("Cylinder6 argument found");
                CreateCamera(3);
                return;
            } else if(commandLineCameraType == "Cube3") {
                Debug.Log("Cube3 argument found");
                CreateCamera(4);
                return;
            }
		}
        switch(defaultCamera){
            case(CameraType.None):
                Debug.Log("IglooCameraCreator - DefaultCamera is - None");
                break;
            case(CameraType.Cylinder):
                Debug.Log("IglooCameraCreator - DefaultCamera is - Cylinder");
                CreateCamera(0);
                break;
            case(CameraType.Cube):
                Debug.Log("IglooCameraCreator - DefaultCamera is - Cube");
                CreateCamera(1);
                break;
            case(CameraType.Unwrap):
                Debug.Log("IglooCameraCreator - DefaultCamera is - CylinderUnwrap");
                CreateCamera(2);
                break;
            case(CameraType.Cylinder6):
                Debug.Log("IglooCameraCreator - DefaultCamera is - Cylinder6");
                CreateCamera(3);
                break;
            case(CameraType.Cube3):
                Debug.Log("IglooCameraCreator - DefaultCamera is - Cube3");
                CreateCamera(4);
                break;

        }

    }
    public void CreateCamera(int index){
        // Recreating the active type is skipped; activeCamera starts at None, so index 5 is
        // skipped from the start too.
        if((int)activeCamera == index) {
            Debug.Log("Camera already exists");

            return;
        }

        CreateCamera(iglooCameras[index]);
        activeCamera = (CameraType)index;

        // don't want to send the reset message unnecessarly on startup - also dont want too much osc traffic at startup
        if(isSetup){
            oscOut.Send("/spout/reset", 1);
        } else if(isSendSpoutResetOnStart){
            // send Spout Reset Command on initiation - one time message
            oscOut.Send("/spout/reset", 1);
        }
    }

    void CreateCamera(float index){
        // OSC delivers floats; negatives are ignored and the cast truncates, so 1.9 selects Cube.
        if(index < 0) return;
        CreateCamera((int)index);
    }
    void CreateCamera(GameObject camera){
        // DestroyCamera uses DestroyImmediate, so the old rig is gone at once and the
        // FindObjectOfType in SendCameraData below finds the new rig.
        DestroyCamera();
        
        GameObject newCamera = Instantiate(camera,Vector3.zero, Quaternion.identity);
        
        // Follow target priority: the camera under an IglooFirstPersonController, then
        // followTransform; with neither, following is switched off.
        if(FindObjectOfType<IglooFirstPersonController>()){
            Transform followCameraTransform = FindObjectOfType<IglooFirstPersonController>().gameObject.GetComponentInChildren<Camera>().transform;
            if(newCamera.GetComponent<FollowObjectTransform>()){
                newCamera.GetComponent<FollowObjectTransform>().objectTransform = followCameraTransform;
            }
        }
        else if (followTransform){
            if(newCamera.GetComponent<FollowObjectTransform>()){
                newCamera.GetComponent<FollowObjectTransform>().objectTransform = followTransform;
            }
        }
        else if (newCamera.GetComponent<FollowObjectTransform>()){
            newCamera.GetComponent<FollowObjectTransform>().enabled = false;
        }
        SendCameraData(1);
    }

    void SendCameraData(int opened){
        IglooCamera iglooCamera = (IglooCamera)FindObjectOfType(typeof(IglooCamera));
        if(!iglooCamera){
            Debug.Log("No Active camera");
            return;
        }

        //send info on openeing and closing the camera
        string cameraName = iglooCamera.cameraName;

        string cameraType = "";
        // Any IglooCamera outside these types is reported with an empty type string.
        if(iglooCamera is IglooUnwrapCamera) {
            cameraType = "singleCanvas";
        } else if(iglooCamera is IglooSpoutCamera || iglooCamera is IglooSpoutCamera3D || iglooCamera is IglooCubeCameraBasic) {
            cameraType = "multiCanvas";
        }
        // Values other than 0 and 1 send nothing.
        if(opened == 1) {
            oscOut.Send( "/sourceCreated", cameraName, cameraType);    
        } else if (opened == 0){
            oscOut.Send( "/sourceClosed", cameraName, cameraType);    
        }
    }

    bool DoesSpoutSenderExist(){
        return false;
    }

    public void DestroyCamera(){
        IglooCamera existingCamera = (IglooCamera)FindObjectOfType(typeof(IglooCamera));
        if(existingCamera){
            SendCameraData(0);
            Debug.Log("IglooCamera object found: " + existingCamera.name + "about to destroy");
            DestroyImmediate(existingCamera.gameObject);
        }
        else {
            Debug.Log("No IglooCamera exists in scene already");
        }
    }
    

    void OnDisable(){
        SendCameraData(0);
        // Only the setCameraType mapping is removed; getSourceInfo stays mapped.
        oscIn.UnmapAll("/gameEngine/setCameraType");
    }
}
