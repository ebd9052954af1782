/*
 * Switches a first-person controller between rotation inputs, movement inputs and movement modes,
 * driven by OSC messages, optional keyboard shortcuts and the save system. Start takes the shared
 * OSC receiver from IglooOSC and maps addresses to handlers, most of which read the first message
 * argument and forward to a public setter. The setters write onto a stored player, which comes
 * from the inspector field in Awake or from registerPlayer. The OnLoad and OnSave events copy the
 * same four settings between that player and IglooSaveController's data.
 */
using UnityEngine;

public class IglooInputController : MonoBehaviour
{
	//SINGLETON BOILER PLATE
	private static IglooInputController instance;
	/// <summary>
	/// Finds the first IglooInputController in the scene on first access and caches it. It returns
	/// null while none exists and searches again on the next access.
	/// </summary>
	public static IglooInputController Instance
	{
		get
		{
			if (instance == null)
			{
				instance = (IglooInputController) FindObjectOfType(typeof(IglooInputController));
			}
			return instance;
		}
	}

    //If this is on, then input is captured and sends some inputs to the player - might not want this functionality forever (Update() function is whats blocking this in)
	public bool useKeyboardInput = false;


    //A Specific Player can be asigned which is only required
	public IglooFirstPersonController playerPublic; //Used to force assignment of the game object in the inspector.
	/// <summary>
	/// The three setPlayer setters log and skip when this is null.
	/// </summary>
	private IglooFirstPersonController player;

	/// <summary>
	/// Set in Start from IglooOSC and used again in OnDisable to remove the mappings.
	/// </summary>
	private OscIn oscIn;


	/// <summary>
	/// Subscribing here and unsubscribing in OnDisable keeps a disabled controller from being
	/// called on load or save.
	/// </summary>
	private void OnEnable()
	{
		IglooSaveController.OnLoad += LoadSettings;
		IglooSaveController.OnSave += SaveSettings;
	}

	private void OnDisable()
	{
		

		IglooSaveController.OnLoad -= LoadSettings;
		IglooSaveController.OnSave -= SaveSettings;

		// Removes the handlers for the nine input-setting addresses that Start maps.
		oscIn.UnmapAll ("/gameEngine/rotationInput/mouse");
		oscIn.UnmapAll("/gameEngine/rotationInput/gyrOSC");
		oscIn.UnmapAll ("/gameEngine/rotationInput/XIMU");
		oscIn.UnmapAll ("/gameEngine/invertPitch");
		oscIn.UnmapAll ("/gameEngine/movementInput/unity");
		oscIn.UnmapAll ("/gameEngine/movementInput/gyrOSC");
		oscIn.UnmapAll ("/gameEngine/movementMode/walking");
		oscIn.UnmapAll ("/gameEngine/movementMode/flying");
		oscIn.UnmapAll ("/gameEngine/movementMode/ghost");
	}


	/// <summary>
	/// An inspector-assigned player replaces any earlier registration here. registerPlayer never
	/// replaces a set player, so the inspector choice wins in either order.
	/// </summary>
	private void Awake()
	{
		//If a player has been assigned in the inspector, use that as our player object.
		if (playerPublic != null)
		{
			player = playerPublic;
		}
	}


	/// <summary>
	/// Rotation input is chosen by mouse, gyrOSC and XIMU, movement input by unity and gyrOSC, and
	/// the movement mode by walking, flying and ghost.
	/// </summary>
	private void Start()
	{
		//Set Up Mappings For OSC
		oscIn = IglooOSC.Instance.oscIn;
		

		//Input Normalization
		oscIn.Map ("/gameEngine/rotationInput/mouse", setRotationOSCMouse);
		oscIn.Map("/gameEngine/rotationInput/gyrOSC", setRotationOSCGyrOSC);
		oscIn.Map ("/gameEngine/rotationInput/XIMU", setRotationOSCXIMU);
		oscIn.Map ("/gameEngine/invertPitch", setInvertPitchOSC);

		oscIn.Map ("/gameEngine/movementInput/unity", setMovementOSCUnity);
		oscIn.Map ("/gameEngine/movementInput/gyrOSC", setMovementOSCGyrOSC);

		oscIn.Map ("/gameEngine/movementMode/walking", setMovementOSCWalking);
		oscIn.Map ("/gameEngine/movementMode/flying", setMovementOSCFlying);
		oscIn.Map ("/gameEngine/movementMode/ghost", setMovementOSCGhost);
			
		//Map that to a method of yours:
		oscIn.Map("/unity/quit", quit);
	}

	private void Update()
    {
		// The plain-key checks also fire when Shift is held. Shift+U or Shift+G therefore sets the
		// rotation input first and then the movement input in the same frame.
		if (useKeyboardInput) {

			//Buttons for user Rotation Inputs
			if (Input.GetKeyDown (KeyCode.U))
				setPlayerRotationInput (IglooFirstPersonController.ROTATION_INPUT.STANDARD);

			if (Input.GetKeyDown (KeyCode.G))
				setPlayerRotationInput (IglooFirstPersonController.ROTATION_INPUT.GYROSC);

			if (Input.GetKeyDown (KeyCode.X))
				setPlayerRotationInput (IglooFirstPersonController.ROTATION_INPUT.XIMU);


			//Buttons for user movement Inputs
			if (Input.GetKeyDown (KeyCode.G) && Input.GetKey (KeyCode.LeftShift))
				setPlayerMovementInput (IglooFirstPersonController.MOVEMENT_INPUT.GYROSC);

			if (Input.GetKeyDown (KeyCode.U) && Input.GetKey (KeyCode.LeftShift))
				setPlayerMovementInput (IglooFirstPersonController.MOVEMENT_INPUT.STANDARD);


			//Buttons for user Movement Mode
			if (Input.GetKeyDown (KeyCode.F) && Input.GetKey (KeyCode.LeftShift))
				setPlayerMovementMode (IglooFirstPersonController.MOVEMENT_MODE.FLYING);

			if (Input.GetKeyDown (KeyCode.W) && Input.GetKey (KeyCode.LeftShift))
				setPlayerMovementMode (IglooFirstPersonController.MOVEMENT_MODE.WALKING);
		}
	}

    //Allow other scripts to give the igloo input controller a reference on thier awake method.
    public void registerPlayer(IglooFirstPersonController _player)
    {
        // Once a player is set, later calls are ignored.
        if(player == null)
        {
            player = _player;
        }
    }


    //Save settings 
	private void LoadSettings()
	{
		// Saved values go through the same setters that OSC and keyboard input use, so the same
		// logging applies.
		IglooData data = IglooSaveController.Instance.iglooSaveData;
		setPlayerMovementInput (data.playerMovementInput);
		setPlayerMovementMode (data.playerMovementMode);
		setPlayerRotationInput (data.playerRotationInput);
		setInvertPitch (data.invertPitch);
	}

	private void SaveSettings()
	{
		// Reads straight from the player, so a player must be set when OnSave fires.
		IglooSaveController.Instance.iglooSaveData.playerRotationInput = player.rotationInput;
		IglooSaveController.Instance.iglooSaveData.playerMovementInput = player.movementInput; 
		IglooSaveController.Instance.iglooSaveData.playerMovementMode = player.movementMode;
		IglooSaveController.Instance.iglooSaveData.invertPitch = player.m_invertPitch;
	}

	public void setPlayerRotationInput(IglooFirstPersonController.ROTATION_INPUT input)
	{
		if (player != null) {
			// Each case assigns the value it matched, and any value outside the three cases is
			// ignored.
			switch (input) {
			case IglooFirstPersonController.ROTATION_INPUT.STANDARD:
				Debug.Log ("IglooController - setting player rotation to MOUSE input");
				player.rotationInput = IglooFirstPersonController.ROTATION_INPUT.STANDARD;
				break;

			case IglooFirstPersonController.ROTATION_INPUT.GYROSC:
				Debug.Log ("IglooController - setting player rotation to GyrOSC input");
				player.rotationInput = IglooFirstPersonController.ROTATION_INPUT.GYROSC;
				break;

			case IglooFirstPersonController.ROTATION_INPUT.XIMU:
				Debug.Log ("IglooController - setting player rotation to XIMU input");
				player.rotationInput = IglooFirstPersonController.ROTATION_INPUT.XIMU;
				break;

			default:break;
			}
		} else {
			Debug.Log ("Igloo Controller - Player has not been set");
		}
	}

	public void setPlayerMovementInput(IglooFirstPersonController.MOVEMENT_INPUT input)
	{
		if (player != null) {
			// Only STANDARD and GYROSC are handled; any other value leaves movementInput
			// unchanged.
			switch (input) {
			case IglooFirstPersonController.MOVEMENT_INPUT.STANDARD:
				Debug.Log ("IglooController - setting player movement to Unity input");
				player.movementInput = IglooFirstPersonController.MOVEMENT_INPUT.STANDARD;
				break;

			case IglooFirstPersonController.MOVEMENT_INPUT.GYROSC:
				Debug.Log ("IglooController - setting player movement to GyrOSC input");
				player.movementInput = IglooFirstPersonController.MOVEMENT_INPUT.GYROSC;
				break;
			}
		}
		else
		{
			Debug.Log ("Igloo Controller - Player has not been set");
		}
	}

	public void setPlayerMovementMode(IglooFirstPersonController.MOVEMENT_MODE input)
	{
		if (player != null) {
			// Unlike the other two setters, this one assigns any mode value as given.
			player.movementMode = input;
			Debug.Log ("Igloo Controller - setting movement mode to :  " + input);
		}
		else
		{
			Debug.Log ("Igloo Controller - Player has not been set");
		}
	}

	/// <summary>
	/// Passes straight through to the player with no null check, so it needs a player to be set.
	/// </summary>
	public bool PlayerFrozen
	{
		get{return player.PlayerFrozen;}
		set{player.PlayerFrozen = value;}
	}
	

	//Isolated OSC Methods
	private void setRotationOSCMouse (OscSimpl.OscMessage message)
	{

		Debug.Log (message);
		// The first argument is unboxed as a float, so the cast only succeeds when a float was
		// sent. The switch happens only when that value equals exactly 1; a 0 does nothing.
		if((float)message.args[0] == 1)
			setPlayerRotationInput (IglooFirstPersonController.ROTATION_INPUT.STANDARD);
		
	}

	private void setRotationOSCGyrOSC (OscSimpl.OscMessage message)
	{
		Debug.Log (message);
		if((float)message.args[0] == 1)
			setPlayerRotationInput (IglooFirstPersonController.ROTATION_INPUT.GYROSC);

	}

	private void setRotationOSCXIMU (OscSimpl.OscMessage message)
	{
		Debug.Log (message);
		if((float)message.args[0] == 1)
			setPlayerRotationInput (IglooFirstPersonController.ROTATION_INPUT.XIMU);

	}

	private void setInvertPitchOSC (OscSimpl.OscMessage message)
	{
		Debug.Log (message);
		// The first argument is unboxed as a bool and applied whether true or false, so the sender
		// must send a boolean rather than a number.
		bool pitch = (bool)message.args [0];
		setInvertPitch (pitch);
	}

    //Non OSC Method
	public void setInvertPitch (bool value)
	{
		Debug.Log ("Invert Pitch set to: " + value.ToString());
		// Writes to the player directly, without the null check used by the setPlayer setters.
		player.m_invertPitch = value;

	}

	private void setMovementOSCUnity (OscSimpl.OscMessage message)
	{
		Debug.Log (message);
		// Follows the same rule as the rotation handlers: a float argument of 1 selects the input,
		// and anything else is ignored.
		if((float)message.args[0] == 1)
			setPlayerMovementInput (IglooFirstPersonController.MOVEMENT_INPUT.STANDARD);

	}

	private void setMovementOSCGyrOSC (OscSimpl.OscMessage message)
	{
		Debug.Log (message);
		if((float)message.args[0] == 1)
			setPlayerMovementInput (IglooFirstPersonController.MOVEMENT_INPUT.GYROSC);

	}

	private void setMovementOSCWalking (OscSimpl.OscMessage message)
	{
		Debug.Log (message);
		if((float)message.args[0] == 1)
			setPlayerMovementMode (IglooFirstPersonController.MOVEMENT_MODE.WALKING);

	}

	private void setMovementOSCFlying (OscSimpl.OscMessage message)
	{
		Debug.Log (message);
		if((float)message.args[0] == 1)
			setPlayerMovementMode (IglooFirstPersonController.MOVEMENT_MODE.FLYING);

	}

	private void setMovementOSCGhost (OscSimpl.OscMessage message)
	{
		Debug.Log (message);
		// Ghost selects FLYING_GHOST, the one mode with no keyboard shortcut in Update.
		if((float)message.args[0] == 1)
			setPlayerMovementMode (IglooFirstPersonController.MOVEMENT_MODE.FLYING_GHOST);

	}

	/// <summary>
	/// Mapped to /unity/quit, but it only logs the message.
	/// </summary>
	private void quit (OscSimpl.OscMessage message)
	{
		Debug.Log (message);

	}
}
