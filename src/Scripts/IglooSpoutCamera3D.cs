using System.Collections.Generic;
using UnityEngine;
using Spout;

/*
 * Base class that wraps the Spout plugin
 * */

[RequireComponent(typeof(CameraControl3D))]
public class IglooSpoutCamera3D : IglooSpoutCamera 
{
	public LayerMask cullingMask3D;
	private bool startComplete = false;
	protected CameraControl3D cameraControl3D;
	protected GameObject cameraParent;
	protected List<GameObject> cameraParentObjects = new List<GameObject>();

	public override void Start()
    { 
		base.Start ();
		startComplete = true;

    }


    //Update is called once per frame	
    public override void Update()
    {
		base.Update ();
		if (startComplete && !(cameraControl3D != null))
		{
			Debug.LogError ("cameraControl3D object is null");
        }
    }

	public CameraControl3D CameraControl3D
	{
		get{ return cameraControl3D;}
	}

    //Instatiate the cameras and assign spout senders
	public override void createCameras(GameObject cameraPrefab) 
    {
		//Instantiate the cameras and anything they require (parent objects for rotation)

		//Instatiate all of the cameras
		for (int i = 0; i < numberOfCameras * 2; i++) 
        { 
			//Only instantiate a new parent object attached to the igloo object on even numbers
			if (i % 2 == 0) 
            { 
				cameraParent = new GameObject (); //Create a new game object, this will be a parent for 2 cameras

				int cameraNumber = (int)((i*0.5f) + 1);

				applyParentTransformSettings3D (cameraParent, cameraNumber); //Apply transforms for the new parent object

				cameraParentObjects.Add (cameraParent);
			}


			if (useCameraPrefab && cameraPrefab != null)
			{
				Debug.Log("Using Prefab");

                //Instantiate the camera prefab
				GameObject newCamPrefab; 
				newCamPrefab = (GameObject)Instantiate(cameraPrefab, Vector3.zero, transform.rotation);


                //Set some non-configurable settings
                //Check the camera as a spout component, if not then add one (needed for the application to work).
				if (newCamPrefab.GetComponent<Spout.SpoutSender>() == null)
                {
					Debug.Log("Camera Prefab does not have Spout Component, adding one now");
					newCamPrefab.AddComponent<Spout.SpoutSender>();
				}


                //Ensure the camera has a Fish-eye shader added
				if (cameraPrefab.GetComponent<UnityStandardAssets.ImageEffects.IglooFisheye>() == null)
				{
					Debug.Log("Camera Prefab does not have FishEye Component, adding one now");
					UnityStandardAssets.ImageEffects.IglooFisheye fishEye = newCamPrefab.AddComponent<UnityStandardAssets.ImageEffects.IglooFisheye>();
					fishEye.fishEyeShader = Shader.Find ("IglooFisheyeShader");
				}



                //Destroy the audio listener component if found (only 1 allowed per scene)
				if (newCamPrefab.GetComponent<AudioListener>())
				{
					Destroy(newCamPrefab.GetComponent<AudioListener>());
					Debug.Log("IglooSpoutCamera - removing audio listener from camera prefab");
				}

                //Disable HDR in the camera because things aren't compatible when it is on, maybe?
                newCamPrefab.GetComponent<Camera>().allowHDR = false;

                //Add the perspective editor, this adjusts the perspective of the camera. we are using an azimuthal projection not a perspective projection.
				newCamPrefab.AddComponent<CameraPerspectiveEditor> ();

                //Apply transforms to the camera
				newCamPrefab.transform.parent = cameraParent.transform;
				newCamPrefab.transform.localRotation = Quaternion.Euler (Vector3.zero);
				newCamPrefab.transform.localPosition = new Vector3 (0f, 0f, 0f);
				newCamPrefab.name = getCameraName3D_sequencial (i);

				newCamPrefab.SetActive (true);
				cameras.Add(newCamPrefab); //Add the new camera to our cameras list
			}

			//If not using a camera prefab create a new camera object instead
			if (useCameraPrefab == false)
			{
                //Create a new camera object
                GameObject newCamGO = new GameObject();
                newCamGO.AddComponent<Camera>().allowHDR = false; //Attach a camera object
				newCamGO.AddComponent<CameraPerspectiveEditor>(); //Attach the pers editor
				//Attach the fish-eye
				UnityStandardAssets.ImageEffects.IglooFisheye fishEye = newCamGO.AddComponent<UnityStandardAssets.ImageEffects.IglooFisheye>();
				fishEye.fishEyeShader = Shader.Find ("IglooFisheyeShader");

                //Attach the Spout Sender
                newCamGO.AddComponent<Spout.SpoutSender>();


                //Apply transforms
                newCamGO.transform.parent = cameraParent.transform;
				newCamGO.transform.localRotation = Quaternion.Euler (Vector3.zero);
				newCamGO.transform.localPosition = new Vector3 (0f, 0f, 0f);
				newCamGO.name = getCameraName3D_sequencial (i);

				newCamGO.SetActive (true);
				cameras.Add(newCamGO); //Add the new camera to our cameras list
			}

			if (useCameraPrefab && cameraPrefab == null )
			{
				Debug.Log ("Igloo Camera Controller: You need to attach a Camera to the Camera Prefab");
			}


		}


        //If the igloo spout camera has a camera control object attached to it
		if(this.GetComponent<CameraControl3D>())
		{
			cameraControl3D = this.GetComponent<CameraControl3D>();	
		}

		//Set the cameraControl3D cameras
		cameraParentObjects.ForEach( t => 
		{
			Camera3D c = new Camera3D();
			foreach (Transform child in t.transform) 
			{
				if (child.name.Contains(cameraName))
				{
					string tString = child.name;

					int number;
					if (int.TryParse (tString.Substring(cameraName.Length,tString.Length - cameraName.Length), out number)) 
					{
						
					} else 
					{
						Debug.LogError ("IglooSpoutCamera - String could not be parsed" + tString);
					}

					if (number > 0 && number <= numberOfCameras) 
					{
						c.leftEye = child.GetComponent<Camera>();
					}
					if (number > 0 && number > numberOfCameras) 
					{
						c.rightEye = child.GetComponent<Camera>();
					}
				}
			}

			if(c != null)
			    cameraControl3D.AddCamera3D (c);
            else
            {
                Debug.LogError("cameraControl3D is NULL");
                return;
            }

        });
	}

    //Initilalise the spout senders
   
    public virtual void spoutDimensionsSet(int _Width, int _Height)
    {
        int horizRes = _Width / numberOfCameras;
        int vertRes = _Height;

        //Loop through existing cameras and update their spout senders
        foreach (GameObject obj in cameras)
        {
            Spout.SpoutSender ss = obj.GetComponent<Spout.SpoutSender>();
            ss.InitailiseTexture(horizRes, vertRes);
        }
    }

    //Re-Initlialise the spout send - this is a virtual function as seperate logic might be required
    public override void renderTextureSizeSet(int _width, int _height)
    {
        spoutDimensionsSet(_width, _height);
    }

    //Re-Set the field of view
    public override void fieldOfViewSet(IglooCamera.IglooFieldOfView _iglooFieldOfView)
    {
        base.fieldOfViewSet(_iglooFieldOfView);

    }

    //Set the position transform of the parent gameObjects
	private void applyParentTransformSettings3D (GameObject parentObject, int i)
	{
		//Set up parent GameObject for the cameras - sets rotation and name
		parentObject.transform.parent = gameObject.transform;
		parentObject.transform.localPosition = new Vector3 (0f, 0f, 0f);
		parentObject.name = "Camera" + i.ToString ();
		//Set cameraPair to face forward

		parentObject.transform.localRotation = Quaternion.Euler (0, cameraRotY (i-1), 0);

	}


    //Old nameing convention
	private string getCameraName3D_leftRight (int i)
	{
        string prefix;
		int iTemp = -1;
		//Set the cameraName to its correct index
		if (i % 2 == 0) 
		{
            prefix = "L";
			iTemp = (int)((i*0.5f) + 1);
		} else {
            prefix = "R";
			iTemp = (int)((i*0.5f) + 1);
		}

		return cameraName + (iTemp).ToString() + prefix;
	}

    //New naming convention
	private string getCameraName3D_sequencial (int i)
	{
		int iTemp = (int)((i*0.5f) + 1); //Set the cameraName to its correct index
		if (i % 2 != 0) 
        {
			iTemp = iTemp + numberOfCameras;
		}

		return cameraName  + (iTemp).ToString();
	}

    //Setter methods - passing values to iglooCameraControl Components
    public virtual void set3dEnabled (bool state)
	{
		if (IsSleep == false) 
		{
			cameraControl3D.Set3dEnabled (state);
		} 
		else if (IsSleep == true)
		{
			cameraControl3D.is3dEnabled = state;
		}
	}

	public void set3dSeparation (float value)
	{
		if (cameraControl3D != null) {
			cameraControl3D.eyeSpacing = value;
		} else {
			Debug.LogError ("cameraControl3D object is null");
		}
	}

	public void set3dLensShift (float value)
	{
		cameraControl3D.lensShift = value;
	}

	public void set3dInvert ()
	{
		cameraControl3D.Invert ();
	}

	//Overide so that the 3d stuff
	public override void setSleep (bool state)
	{
		base.setSleep (state);
		if (state == false) {
			cameraControl3D.Set3dEnabled (cameraControl3D.is3dEnabled);
		}
	}

	public override void setCullingMask(LayerMask _cullingMask)
    {
		cameraControl3D.SetCullingMasks (_cullingMask, cullingMask3D);
	}
}
