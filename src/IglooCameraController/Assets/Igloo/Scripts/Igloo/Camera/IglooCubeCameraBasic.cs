/*
 * Builds a stereo rig of numWalls parent objects, each turned by cameraRotY and holding a left-eye
 * and a right-eye camera with a Spout sender, either cloned from a prefab or made fresh. After
 * creation, the cameras under each parent are paired by the number in their names, and each pair
 * is registered with the required CameraControl3D. Later, culling masks and the 3D toggle are
 * passed to that CameraControl3D rather than set on the cameras here. Setting the field of view
 * gives every camera a full viewport and a fixed angle, while resizing render textures is a no-op.
 */
using UnityEngine;

/// <summary>
/// CameraControl3D must sit on the same object, because createCameras fetches it with GetComponent
/// and setSleep and setCullingMask call it without a null check.
/// </summary>
[RequireComponent(typeof(CameraControl3D))]


public class IglooCubeCameraBasic : IglooSpoutCamera3D {
    
    /// <summary>
    /// Number of parent objects; createCameras makes twice this many cameras, one per eye, and this
    /// value is copied into numberOfCameras.
    /// </summary>
    public int numWalls = 4;
    GameObject head;

    public override void Start () {
        // The head is parented to this rig and placed at the rig's local position plus 0.1 on each
        // axis, assigned as a world position.
        head = new GameObject();
        head.name = "Head";
        head.transform.parent = this.gameObject.transform;
        Vector3 localPosition = this.gameObject.transform.localPosition;
        head.transform.position = new Vector3(localPosition.x+0.1f, localPosition.y+0.1f, localPosition.z+0.1f);

        base.Start();
    }

    // Update is called once per frame
    public override void Update () {
        
        base.Update();
    }

    public override void createCameras(GameObject cameraPrefab)
    {
        // Two passes per wall: even i makes the wall's parent and its left camera, and the next
        // odd i reuses that parent for the right camera. With numWalls 4, i runs 0 to 7 and
        // cameraNameIndex goes 1,1,2,2,3,3,4,4.
        for(int i=0; i<numWalls*2; i++)
        {
            int cameraNameIndex = -1;
            cameraNameIndex = (int)((i*.5f)+1);
            if(i % 2 == 0){
                cameraParent = new GameObject();
                applyParentTransformSettings3D(cameraParent, cameraNameIndex);
                cameraParentObjects.Add(cameraParent);
            }


            // If camera prefab assigned - instantiate the prefab at zero and reset local rotation and position

            if(useCameraPrefab && cameraPrefab != null){ 
                

                // Spawned with this rig's rotation, then reset to zero local rotation and position
                // once parented, so it points exactly along its parent's turn.
                GameObject camera = Instantiate(cameraPrefab, Vector3.zero, this.transform.rotation);
                if(camera.GetComponent<Spout.SpoutSender>() == null){
                    Debug.Log("Camera Prefab does not have Spout Component, adding one now");
                    camera.AddComponent<Spout.SpoutSender>();
                }
                // Any AudioListener carried by the prefab is removed, so the clones add no
                // listeners to the scene.
                if(camera.GetComponent<AudioListener>()){
                    Destroy(camera.GetComponent<AudioListener>());
                    Debug.Log("IglooSpoutCamera - removing audio listener from camera prefab");
                }

                camera.transform.parent = cameraParent.transform;
                camera.transform.localRotation = Quaternion.Euler(Vector3.zero);
                camera.transform.localPosition = new Vector3(0,0,0);
                camera.name = getCameraName3D_sequencial(i);
                camera.SetActive(true);
                cameras.Add(camera);
            }

            // If camera prefab not assigned - create a new camera using AddComponent<>

            if(useCameraPrefab == false ){

                GameObject camera = new GameObject();
                camera.AddComponent<Camera>();
                camera.AddComponent<Spout.SpoutSender>();
                

                camera.transform.parent = cameraParent.transform;
                camera.transform.localRotation = Quaternion.Euler(Vector3.zero);
                camera.transform.localPosition = new Vector3(0,0,0);
                camera.name = getCameraName3D_sequencial(i);
                camera.SetActive(true);
                cameras.Add(camera);
            }

            // if camera prefab is not assigned. Show a log message
            if(useCameraPrefab && cameraPrefab == null)
            {
                // With a prefab expected but none set, this iteration creates no camera, although
                // the parent was still made, and the message repeats on every iteration.
                Debug.Log("Igloo Camera Controller: You need to attach a Camera to the Camera Prefab");
            }

        }
        cameraControl3D = GetComponent<CameraControl3D>();

         // Pairs the cameras under each parent by the number after cameraName: 1 to
         // numberOfCameras become left eyes, larger numbers right eyes. With numWalls 4 the right
         // cameras are named 6 to 9.
         cameraParentObjects.ForEach( t =>
        {
            
            Camera3D cameraChildren = new Camera3D();

            foreach (Transform child in t.transform)
            {                
                if (child.name.Contains(cameraName))//group of "mainCameras"
                {   
                    string camNum = child.name;
                    int camNumInt;
                    // On a failed parse camNumInt is 0, so neither eye is assigned from that
                    // child.
                    if(!int.TryParse(camNum.Substring(cameraName.Length, camNum.Length - cameraName.Length), out camNumInt)){
                        Debug.LogError("IglooSpoutCamera - String could not be parsed" + camNum);
                    }
                    


                    if (camNumInt > 0 && camNumInt <= numberOfCameras)
                        cameraChildren.leftEye = child.GetComponent<Camera>();

                    if ( camNumInt > 0 && camNumInt > numberOfCameras)
                        cameraChildren.rightEye = child.GetComponent<Camera>();
                }


            }
             //create a new object on the cameraControl3D
            cameraControl3D.AddCamera3D(cameraChildren);
        } );
    }
    

    /// <summary>
    /// Empty override: render texture sizes are not changed here, so the call inside fieldOfViewSet
    /// does nothing for this rig.
    /// </summary>
    public override void renderTextureSizeSet(int _width, int _height)
    {
	}

    /// <summary>
    /// Names the parent "Camera" plus its 1-based wall index and turns it by cameraRotY of the
    /// 0-based index.
    /// </summary>
    void applyParentTransformSettings3D(GameObject parentObject, int i)
    {
        // set the parent
        parentObject.transform.parent = this.gameObject.transform;
        // set the parents local position
        parentObject.transform.localPosition = new Vector3(0, 0, 0);
        // set the parents name
        parentObject.name = "Camera" + i.ToString();

        // Reassigned for every parent; numberOfCameras counts walls, not total cameras, and the
        // eye split in createCameras depends on that.
        numberOfCameras = numWalls;

        // set the parents rotation
        parentObject.transform.localRotation = Quaternion.Euler(0, cameraRotY(i - 1), 0);
    }

    /// <summary>
    /// Builds a name with an eye suffix: i 0 gives 1 with L, i 1 gives 1 with R, i 2 gives 2 with
    /// L.
    /// </summary>
    string getCameraName3D_leftRight(int i){
        string _lor;
        int num;
        
        if(i % 2 == 0){
            _lor = "L";
            num = (int)((i*.5f)+1);
        } else {
            _lor = "R";
            num = (int)((i*.5f)+1);
        }

        return cameraName + num + _lor;
    }
    /// <summary>
    /// Even i gives 1 to numWalls; odd i adds numWalls+1, so with numWalls 4, i 1 gives (int)1.5 =
    /// 1, plus 5, making 6.
    /// </summary>
    string getCameraName3D_sequencial(int i){
        
        int num = (int)((i*.5f)+1);
        if(i % 2 != 0){
            num += numWalls + 1;
        }

        return cameraName + num;
    }
    
    public override void setSleep(bool state)
	{
        base.setSleep(state);
        // On waking, reapplies CameraControl3D's current 3D state after the base class has handled
        // sleep.
        if(!state){
            cameraControl3D.Set3dEnabled(cameraControl3D.is3dEnabled);
        }
	}
    public override void setCullingMask(LayerMask _cullingMask){    

        // The given mask and cullingMask3D are both handed to CameraControl3D instead of being set
        // on the cameras here.
        cameraControl3D.SetCullingMasks(_cullingMask, cullingMask3D);
    }

	public override void fieldOfViewSet(IglooCamera.IglooFieldOfView _iglooFieldOfView)
    {
        iglooFieldOfView = _iglooFieldOfView;

        foreach (GameObject camera in cameras)
        {
            // default wall/eye
            Rect cameraRect;

            // Each camera covers the full viewport.
            cameraRect = new Rect(0f, 0f, 1f, 1f);

            float fieldOfViewDegrees = 0;

            // All three options give 58.7 degrees and height 1080, so the choice only changes the
            // stored iglooFieldOfView.
            if(_iglooFieldOfView == IglooCamera.IglooFieldOfView.Standard ){
                
                fieldOfViewDegrees = 58.7f;
                renderHeight = 1080;
            } 
            else if (_iglooFieldOfView == IglooCamera.IglooFieldOfView.Wide ){
                fieldOfViewDegrees = 58.7f;
                renderHeight = 1080;
            } 
            else if ( _iglooFieldOfView == IglooCamera.IglooFieldOfView.SuperWide ) {
                fieldOfViewDegrees = 58.7f;
				renderHeight = 1080;
            }

            camera.GetComponent<Camera>().rect = cameraRect;
            camera.GetComponent<Camera>().fieldOfView = fieldOfViewDegrees;

            renderTextureSizeSet(renderWidth, renderHeight);
        } 
    }
}
