using UnityEngine;
using Igloo;

[RequireComponent(typeof(CameraControl3D))]
public class IglooUnwrapCamera : IglooSpoutCamera3D {

	public int numWalls = 4; //Can be 4 or 6

	public SpoutSenderShaderPass spoutSenderLeft;
	public SpoutSenderShaderPass spoutSenderRight;

    //Private variable to store the head transform object, not yet used.
	private GameObject head;

	public override void Start()
    { 
		//Set up the head transform - not needed yet
		head = new GameObject ();
		head.name = "Head";
		head.transform.parent = gameObject.transform;
		Vector3 newVector = gameObject.transform.localPosition;
		head.transform.position = new Vector3 (newVector.x + 0.1f, newVector.y + 0.1f, newVector.z + 0.1f);

		//allow standard start functionality to happen
		base.Start ();


		//Initilalise the spoutSenders - passed their names - they don't neeed a single cameraName - 
		spoutSenderLeft.CreateSender (cameraName + "Left");
		// The Left and Right suffixes keep the two sender names distinct.
		spoutSenderRight.CreateSender (cameraName + "Right");

    }


    //Update is called once per frame	
    public override void Update()
    {
		base.Update ();
    }

    //Instatiate the cameras and assign spout senders
	public override void createCameras(GameObject cameraPrefab) 
    {
		//Instantiate the cameras and anything they require (parent objects for rotation)

		//Instatiate all of the cameras
		for (int i = 0; i < numWalls * 2; i++) 
        { 
			int cameraNumber = -1;
			// One-based wall number shared by each pair, e.g. i = 6 and i = 7 both give 4.
			cameraNumber = (int)((i*0.5f) + 1);

			//Only instantiate a new parent object attached to the igloo object on even numbers
			if (i % 2 == 0) 
            { 
				// The parent is made only on even i; the odd camera that follows reuses this
				// cameraParent field, so the pair shares one rotation.
				cameraParent = new GameObject (); //Create a new game object, this will be a parent for 2 cameras

				applyParentTransformSettings3D (cameraParent, cameraNumber); //Apply transforms for the new parent object

				cameraParentObjects.Add (cameraParent);
			}


			if (useCameraPrefab && cameraPrefab != null)
			{
                //Instantiate the camera prefab
				GameObject newCamPrefab; 
				newCamPrefab = (GameObject)Instantiate(cameraPrefab, Vector3.zero,  transform.rotation);

				Camera cam = newCamPrefab.GetComponent<Camera>();

                //Disable HDR in the camera because things aren't compatible when it is on, maybe?
				cam.allowHDR = false;


                //Destroy the audio listener component if found (only 1 allowed per scene)
				if(newCamPrefab.GetComponent<AudioListener>())
				{
					// Only one AudioListener is allowed per scene, so each prefab copy drops its
					// own.
					Destroy(newCamPrefab.GetComponent<AudioListener>());
					Debug.Log("IglooSpoutCamera - removing audio listener from camera prefab");
				}

				// Both eyes of a wall get the same strip of their own texture, e.g. wall 3 of 4
				// gives x = 0.5, width 0.25.
				cam.rect = getViewportRect (cameraNumber - 1, numWalls); //I.E. each camera is responsible for rendering a certian percentage of the overall screen


				var horitzonalFOV = newCamPrefab.AddComponent <HorizontalFieldOfView> ();
				horitzonalFOV.horitzonalFieldOfView = 90f;


				if (i % 2 == 0) {
					cam.targetTexture = spoutSenderLeft.camTexture;
				} else {
					cam.targetTexture = spoutSenderRight.camTexture;
				}


                //Apply transforms to the camera
				newCamPrefab.transform.parent = cameraParent.transform;
				newCamPrefab.transform.localRotation = Quaternion.Euler(Vector3.zero);
				newCamPrefab.transform.localPosition = new Vector3(0f,0f,0f);
				// The name must be cameraName followed by digits only, because the pairing step
				// below parses that suffix to pick left or right eye.
				newCamPrefab.name = getCameraName3D_sequencial( i);

				newCamPrefab.SetActive(true);
				cameras.Add(newCamPrefab); //Add the new camera to our cameras list
			}

			//If not using a camera prefab create a new camera object instead
			if (useCameraPrefab == false) {

				GameObject newCamGO = new GameObject (); //Create a new camera object
				Camera cam = newCamGO.AddComponent<Camera> (); //Attach a camera object
				cam.allowHDR = false; //No HDR

				cam.rect = getViewportRect (cameraNumber - 1, numWalls); //I.E. each camera is responsible for rendering a certian percentage of the overall screen

				var horitzonalFOV = newCamGO.AddComponent <HorizontalFieldOfView> (); //Add a field of view controller
				horitzonalFOV.horitzonalFieldOfView = 90f; //Set it to 90 degrees horitzonal field of view by default

                //Assign out the texture of the spout senders
				if (i % 2 == 0) {
					cam.targetTexture = spoutSenderLeft.camTexture;
				} else {
					cam.targetTexture = spoutSenderRight.camTexture;
				}

				//Apply transforms
				newCamGO.transform.parent = cameraParent.transform;
				newCamGO.transform.localRotation = Quaternion.Euler(Vector3.zero);
				newCamGO.transform.localPosition = new Vector3(0f,0f,0f);
				newCamGO.name = getCameraName3D_sequencial( i);

                //Add to camera list
				newCamGO.SetActive(true);
				cameras.Add(newCamGO); //Add the new camera to our cameras list
			}


			// With the prefab missing, no camera is made, but the parent above is still created,
			// and this message logs on every pass.
			if (useCameraPrefab && cameraPrefab == null )
				Debug.Log ("Igloo Camera Controller: You need to attach a Camera to the Camera Prefab");


		}

		//Grab the cameraControl3D object from the parent - which is supposed to me attached
		cameraControl3D = this.GetComponent<CameraControl3D>();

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
						// On a failed parse number is 0, so neither eye is assigned from this
						// child.
						if (int.TryParse (tString.Substring(cameraName.Length,tString.Length - cameraName.Length), out number)) 
						{

						} else 
						{
							Debug.LogError ("IglooSpoutCamera - String could not be parsed" + tString);
						}

						// numberOfCameras equals numWalls here because
						// applyParentTransformSettings3D set it while the parents were built.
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

				cameraControl3D.AddCamera3D (c);

			});
	}

	public override void renderTextureSizeSet (int _width, int _height)
    {

		// Fresh 24-bit depth textures replace the current ones; each sender's texture is then
		// pointed at the new pair so cameras and senders stay in step.
		RenderTexture textureLeft = new RenderTexture (_width, _height, 24);
		RenderTexture textureRight = new RenderTexture (_width, _height, 24);
		//Loop through cameras and change their render texture (there is some redundancy here, as right cams will be setting the spoutsenderleft again, but it helps reduce the number of loops.
		cameraControl3D.cameras3D.ForEach(t =>
            {
                if (t.leftEye.transform.GetComponent<Camera>() != null)
                {
                    t.leftEye.transform.GetComponent<Camera>().targetTexture = textureLeft;
                }
                if (t.rightEye.transform.GetComponent<Camera>() != null)
                {
                    t.rightEye.transform.GetComponent<Camera>().targetTexture = textureRight;
                }
            });
		//Re-Set the actual spoutssenders texture
		spoutSenderLeft.camTexture = textureLeft;
		spoutSenderRight.camTexture = textureRight;
	}


    
	public override void fieldOfViewSet(IglooCamera.IglooFieldOfView _iglooFieldOfView)
	{
		iglooFieldOfView = _iglooFieldOfView;
		switch (iglooFieldOfView) 
        {
            case (IglooFieldOfView.Standard):
				// The width is split across the walls, e.g. 8000 over 4 walls gives 2000 pixels
				// per wall; only the height changes with the field of view.
				renderTextureSizeSet (8000, 1000);
				break;
            case (IglooFieldOfView.Wide):
				renderTextureSizeSet (8000, 1200);
				break;
            case (IglooFieldOfView.SuperWide):
				renderTextureSizeSet (8000, 1400);
				break;
        }
	}


	private void applyParentTransformSettings3D (GameObject parentObject, int i)
	{
        //Set up parent GameObject for the cameras - sets rotation and name
		parentObject.transform.parent = gameObject.transform;
		parentObject.transform.localPosition = new Vector3 (0f, 0f, 0f);
		parentObject.name = "Camera" + i.ToString ();
        //Set cameraPair to face forward
		numberOfCameras = numWalls;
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
			// Right eyes skip past the left range, e.g. with 4 walls i = 1 gives 6 and i = 7 gives
			// 9, while left eyes stay 1 to 4.
			iTemp = iTemp + numWalls + 1;
		}

		return this.cameraName  + (iTemp).ToString();
	}

    //Overide so that the 3d stuff
	public override void setSleep (bool state)
	{
		base.setSleep (state);
		if (state == false) {
			// On waking, the current 3D state is applied again.
			cameraControl3D.Set3dEnabled (cameraControl3D.is3dEnabled);
		}
	}

	public override void setCullingMask(LayerMask _cullingMask)
    {
		cameraControl3D.SetCullingMasks (_cullingMask, cullingMask3D);
	}




    //WE ARE ASSUMING ALL CAMERAS HAVE THE SAME FOV, THIS IS WHY THE RECT IS THE SAME
    public Rect getViewportRect(int i, int numCams)
	{
		float wVar = 1f / numCams;
		float hVar = 1f;
		float xVar = i * wVar; //This is assuming cameras exist in order, so that, for instance camera index 2 is responsible for rendering the portion of screen that is slotting into the 2nd position 
		float yVar = 0f;
		return new Rect (xVar, yVar, wVar, hVar);

	}

	public override void set3dEnabled (bool state)
	{
		base.set3dEnabled (state);
	}
}
