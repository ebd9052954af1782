using UnityEngine;
using Spout;

public class IglooSpoutCamera : IglooCamera {


    // singleton creation
    private static IglooSpoutCamera instance;
    public static IglooSpoutCamera Instance
    {
        get
        {
            if(instance == null)
            {
                instance = FindObjectOfType<IglooSpoutCamera>();
            }
            return instance;
        }
    }

    public override void Start () {
		base.Start ();
    }

    // Update is called once per frame
    public override void Update () {
        base.Update();
    }

    public override void addTextureServer(GameObject cameraObject){
        
        // checking for Spout Sender component - add one if it is missing
        if(cameraObject.GetComponent<SpoutSender>() == null){
            Debug.Log("Camera does not have Spout Component, adding one now");
            cameraObject.AddComponent<SpoutSender>();
        }
    }

    public override void renderTextureSizeSet(int _width, int _height)
    {
        base.renderTextureSizeSet(_width, _height);

        // Default wall/eye
        foreach (GameObject camera in cameras)
        {
            //resets the Spout Sender so that receivers will anticipate the new frame size, the canvas width shared between the cameras
            camera.GetComponent<SpoutSender>().InitailiseTexture(_width/this.numberOfCameras , _height);  
        }
	}

    public override void fieldOfViewSet(IglooCamera.IglooFieldOfView _iglooFieldOfView)
    {        
        base.fieldOfViewSet(_iglooFieldOfView);
    }

    public override void OnDestroy(){
    }
}
