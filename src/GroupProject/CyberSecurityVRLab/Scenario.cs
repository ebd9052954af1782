/*
 * Runs a scripted, step-by-step tutorial in a Unity VR or desktop scene from an ordered list of
 * steps, each naming a target object, an action string, a step style and optional voice-over.
 * Other code reports progress through the static ActionComplete overloads; a step advances only
 * when the report matches the current step, and MoveToNextObjective then clears that step's
 * highlights and moves the CurrentStep index on. Update acts as the driver: it waits for
 * translations and audio clips, and when the NewStep flag is set it builds the current step's
 * captions, indicators, highlights, locks and key or rotation checks. Initialize must run before
 * the scenario is enabled. The static helpers all go through Instance, which is assigned in Start.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Valve.VR.InteractionSystem;

public class Scenario : MonoBehaviour {
	/// <summary>
	/// Singleton set in Start; every static member reads or writes this instance, so none of them
	/// can be called before Start has run.
	/// </summary>
	public static Scenario Instance;

	[System.Serializable]
	public class Step
	{
		public string StepName;
		public string StepTitle;
		/// <summary>
		/// Compared by exact string equality in IsActionAllowed and ActionComplete; the values
		/// WaitForVO, Observe and WaitForTeleport also get special handling in Update.
		/// </summary>
		public string Action = "";
		public StepType Style;
		public string Text = "";
		public AudioClip VO;
		/// <summary>
		/// Pending translated voice-over load; Update moves its clip into VO once it completes and
		/// clears it on completion or failure.
		/// </summary>
		public Translation.ClipLoad CL;
		public GameObject Target;
		public SharedVariable SV;
		public Dependancy variableDependance;
		/// <summary>
		/// Threshold for variableDependance, but also reused as the key hold time for KeyPress
		/// steps and the maximum rotation for Rotation steps.
		/// </summary>
		public float value;
		public bool hasIndicator = true;
		public string IndicatorText = "";
		public float IndicatorScale = 1;
		public Vector3 IndicatorPosition = Vector3.zero;
		public float IndicatorRotation;

		/// <summary>
		/// How SV.AsFloat must compare with value for the step to count as done; NotDependant
		/// completes on any report of SV.
		/// </summary>
		public enum Dependancy
		{
			NotDependant,
			LessThan,
			GreaterThan,
			EqualTo
		}
		/// <summary>
		/// When true, Update advances past this step on the first frame it is current, and
		/// DumpDescriptions leaves it out.
		/// </summary>
		public bool SkipThisStep;
		public string ScriptStep;

		public List<KeyCode> WaitForKey;
		public KeyPressCheck.KeyPressType PressType;
		public GameObject activatedObject;
		public bool deactivateOnComplete;

        public GameObject objectivePoint;
		public GeneratedType GenType;

		public bool LockControls;
		public bool LockMouseWheel;

		public string HighlightObjectName = "";
		public Color HighlightColor;
		public bool HighlightFromTarget;

		public bool LockSelectedUI;
		public bool UINext = true;
		public bool LockUIButtons;
		public bool InteractLock;

		public enum GeneratedType
		{
			Prefab,
			RandomTarget
		}
		public enum StepType
		{
			interaction,
			description,
			ScriptStep,
			KeyPress,
			GeneratedTarget,
			Rotation,
			HighlightImage,
			HighlightUI,
			EndOfTutorial
		}
	}

	/// <summary>
	/// Index into Steps of the active step; MoveToNextObjective never pushes it past the last
	/// index.
	/// </summary>
	public int CurrentStep;
	public List<Step> Steps = new List<Step>();

	public Text Caption;
	public Text CaptionTitle;
	public AudioClip FailureIndicatorAudio;
	public GameObject FailureIndicatorBillboard;
	public Material HighlightMaterial;
	public GameObject IndicatorObject;
	public Teleport teleportSystem;
	public GameObject PlayerObject;
	public GameObject pickedUpItem;

	/// <summary>
	/// Gate for MoveToNextObjective: while true, completion reports are ignored, so steps cannot
	/// advance during audio loading.
	/// </summary>
	private bool WaitingForAudio = true;
	private bool TranslationsLoaded = false;
	public Translation TranslationManager;
	/// <summary>
	/// Initialize fast-forwards this many steps; 0 starts at the first step.
	/// </summary>
	public int skipToStep;
	public AudioSource Audio;
	public scriptindicator Indicator;
	public GameObject VRCamera;
	public bool DisableVoiceOver;

	public GameObject TeleportPointPrefab;
	private GameObject ObjectivePoint;
	public bool DumpStepDescriptions;
	public bool AddStepNumbers;

	public GameObject LeftHandPoint;
	public GameObject RightHandPoint;
	public GameObject LeftHandGrab;
	public GameObject RightHandGrab;
	public enum ReturnButton{
		LeftHand,
		RightHand,
		Both
	}
	public ReturnButton ReturnToObjective = ReturnButton.RightHand;

	public bool ForceNext = true;
	/// <summary>
	/// Set whenever CurrentStep changes; Update builds the step's UI once and then clears it.
	/// </summary>
	private bool NewStep = true;

	public KeyPressCheck KeyCheck;
	public RotateCheck RotCheck;
	/// <summary>
	/// Static so they are shared scene-wide; rewritten from the current step's LockControls and
	/// LockMouseWheel each time a step is built.
	/// </summary>
	public static bool LockKeyboard = false;
	public static bool LockMouseWheel = false;

	public static bool LockUI = false;
	/// <summary>
	/// Image color saved before a HighlightImage step recolors it, restored by MoveToNextObjective.
	/// </summary>
	private Color oldColor;

	public GameObject IndicatorPrefab;
	/// <summary>
	/// A single indicator instance, reused and reparented for each step that shows one.
	/// </summary>
	private GameObject CurrentIndicator;

	/// <summary>
	/// Set by CancelTutorial or an EndOfTutorial step; the next Update runs the shutdown branch and
	/// disables this component.
	/// </summary>
	bool TutorialHasEnded = false;

	// Actions for currently open ui
	public void CancelTutorial()
	{
		// Rewinds to step 0, lifts all locks and re-enables the buttons of the selected desktop
		// UI, then lets the next Update finish the shutdown.
		Debug.Log("Cancelling Tutorial");

		CurrentStep = 0;
		LockKeyboard = false;
		LockMouseWheel = false;
		LockUI = false;

		GameObject ui = VEMouseUI.GetSelectedUI();
		if (ui != null)
		{
			Button[] buttons = ui.GetComponentsInChildren<Button>();
			foreach (Button b in buttons)
			{
				b.enabled = true;
			}
		}

		TutorialHasEnded = true;
	}

	public void Initialize()
	{
		// Resets run state and registers CancelTutorial as the UI's cancel action; call before
		// StartScenario enables the component.
		TutorialHasEnded = false;

		ScriptSystemNewUI UISystem = DataCore.GetCore().GetComponent<ScriptSystemNewUI>();
		UISystem.ReadyButton(false);
		UISystem.CancelAction = CancelTutorial;

		NewStep = true;
		CurrentStep = 0;

		if (CurrentIndicator == null)
		{
			CurrentIndicator = Instantiate(IndicatorPrefab);
			CurrentIndicator.GetComponent<Canvas>().overrideSorting = true;
			CurrentIndicator.SetActive(false);
		}

		WaitingForAudio = true;

		// Prefixes each StepName with its index, e.g. step 3 "Login" becomes "3. Login"; because
		// translations are looked up by StepName, this changes which entries match.
		if (AddStepNumbers)
		{
			for (int X = 0; X < Steps.Count; X++)
			{
				Steps[X].StepName = X + ". " + Steps[X].StepName;
			}
		}
		if (DisableVoiceOver)
		{
			// Iterates backwards so that RemoveAt does not shift indices that have not been
			// visited yet.
			for (int X = Steps.Count - 1; X >= 0; X--)
			{
				if (Steps[X].Action.CompareTo("WaitForVO") == 0)
				{
					Steps.RemoveAt(X);
				}
			}
		}
		if (DumpStepDescriptions)
		{
			DumpDescriptions();
		}
		if (TeleportPointPrefab != null)
		{
			ObjectivePoint = Instantiate(TeleportPointPrefab);
			ObjectivePoint.GetComponentInChildren<MeshRenderer>().enabled = false;
		}

		Indicator = new scriptindicator();

		// Fast-forward: audio gating is switched off so that MoveToNextObjective will advance, and
		// each skipped step's shared variable is forced into a passing value first.
		if (skipToStep > CurrentStep)
		{
			WaitingForAudio = false;
			for (int X = 0; X < skipToStep; X++)
			{
				// Each case picks a value that satisfies the comparison, e.g. GreaterThan with
				// value 3 sets 4, and ForceNotify pushes it out; CurrentStep moves on with each
				// call, so each iteration handles the next step.
				switch (Steps[CurrentStep].variableDependance)
				{
					case Step.Dependancy.GreaterThan:
						Steps[CurrentStep].SV.SetValue(Steps[CurrentStep].value + 1);
						Steps[CurrentStep].SV.ForceNotify();
						break;
					case Step.Dependancy.LessThan:
						Steps[CurrentStep].SV.SetValue(Steps[CurrentStep].value - 1);
						Steps[CurrentStep].SV.ForceNotify();
						break;
					case Step.Dependancy.EqualTo:
						Steps[CurrentStep].SV.SetValue(Steps[CurrentStep].value);
						Steps[CurrentStep].SV.ForceNotify();
						break;
				}
				MoveToNextObjective();
			}
			WaitingForAudio = true;
		}
	}

	public void Start()
	{
		Instance = this;
	}
	/// <summary>
	/// Strips interaction beacons from the current step's target and empties the list; it indexes
	/// the current step, so Steps must be non-empty.
	/// </summary>
	public static void ClearAllSteps()
	{
		int C = Instance.CurrentStep;
		if (Instance.Steps[C].Target != null)
		{
			if (Instance.Steps[C].deactivateOnComplete)
			{
				Instance.Steps[C].activatedObject.SetActive(false);
			}
			Destroy(Instance.Steps[C].Target.GetComponent<InteractionBeacon>());
			InteractionBeacon[] temp = Instance.Steps[C].Target.GetComponentsInChildren<InteractionBeacon>();
			foreach (InteractionBeacon traverse in temp)
			{
				Destroy(traverse);
			}
		}
		Instance.Steps.Clear();
    }
    /// <summary>
    /// Puts stp at index, shifting that step and all later ones one place along.
    /// </summary>
    public static void InsertStep(Step stp, int index)
    {
        Instance.Steps.Insert(index, stp);
    }
    /// <summary>
    /// Inserts at afterStep's present index, so stp lands in front of it; if afterStep is absent,
    /// IndexOf gives -1 and List.Insert throws ArgumentOutOfRangeException.
    /// </summary>
    public static void InsertStep(Step stp, Step afterStep)
    {
        int index = Instance.Steps.IndexOf(afterStep);
        Instance.Steps.Insert(index, stp);
    }

    /// <summary>
    /// Inserts in front of the first step whose Target and Action both match; if none matches,
    /// index stays 0 and stp goes to the front.
    /// </summary>
    public static void InsertStep(Step stp, GameObject FirstTarget, string FirstAction)
    {
        int index = 0;
        foreach(Step traverse in Instance.Steps)
        {
            if(traverse.Target == FirstTarget && traverse.Action == FirstAction)
            {
                index = Instance.Steps.IndexOf(traverse);
                break;
            }
        }
        Instance.Steps.Insert(index, stp);
    }

	public static void AddStep(Step stp)
	{
		Instance.Steps.Add(stp);
	}
	/// <summary>
	/// Enabling the component starts Update, and NewStep makes its first frame build the current
	/// step's UI.
	/// </summary>
	public static void StartScenario()
	{
		Instance.enabled = true;
		Instance.NewStep = true;
	}
	public static void pickUpItem(GameObject item)
	{
		Instance.pickedUpItem = item;
	}
	public static void dropItem()
	{
		Instance.pickedUpItem = null;
	}
	public static GameObject heldItem()
	{
		return Instance.pickedUpItem;
	}
	/// <summary>
	/// True only when both the object and the exact action string match the current step.
	/// </summary>
	public static bool IsActionAllowed(GameObject G, string S)
	{
		int C = Instance.CurrentStep;
		if(G == Instance.Steps[C].Target && Instance.Steps[C].Action == S)
		{
			return true; 
		}
		return false;
	}
	/// <summary>
	/// Returns null when there are no steps instead of indexing an empty list.
	/// </summary>
	public static GameObject getCurrentObjectiveObject()
	{
		int C = Instance.CurrentStep;
		if (Instance.Steps.Count > 0)
		{
			return Instance.Steps[C].Target;
		}
		return null;
	}
	public static string getCurrentObjectiveAction()
	{
		int C = Instance.CurrentStep;
		if (Instance.Steps.Count > 0)
		{
			return Instance.Steps[C].Action;
		}
		return null;
	}
	/// <summary>
	/// Advances only when S equals the current step's action; the target is not checked.
	/// </summary>
	public static void ActionComplete(string S)
	{
		Debug.Log("Action Complete Recieved: " + S);
		if (Instance != null)
		{
			int C = Instance.CurrentStep;
			if (Instance.Steps[C].Action == S)
			{
				Instance.MoveToNextObjective();
				Debug.Log("Moving to next objective: " + S);
			}
		}
	}
	/// <summary>
	/// Requires the current step to have a target; both object and action must match before
	/// MoveToNextObjective is called.
	/// </summary>
	public static void ActionComplete(GameObject G, string S)
	{
		int C = Instance.CurrentStep;
		if (Instance.Steps[C].Target != null)
		{
			Debug.Log("Action Completed: " + G.name + " - " + S + " - Expected: " + Instance.Steps[C].Target.name + " - " + Instance.Steps[C].Action);
			if (Instance.Steps[C].Target == G && Instance.Steps[C].Action == S)
			{
				Debug.Log("Objective Completed");
				Instance.MoveToNextObjective();
			}
		}
	}
	/// <summary>
	/// Ignores reports for any variable other than the current step's SV; EqualTo uses exact float
	/// equality, so 2.0001 does not match a value of 2.
	/// </summary>
	public static void ActionComplete(SharedVariable sV)
	{
		int C = Instance.CurrentStep;
		if (Instance.Steps[C].SV == sV)
		{
			bool completed = false;
			switch (Instance.Steps[C].variableDependance)
			{
				case Step.Dependancy.NotDependant:
					completed = true;
					break;
				case Step.Dependancy.LessThan:
					if (Instance.Steps[C].SV.AsFloat < Instance.Steps[C].value)
					{
						completed = true;
					}
					break;
				case Step.Dependancy.GreaterThan:
					if (Instance.Steps[C].SV.AsFloat > Instance.Steps[C].value)
					{
						completed = true;
					}
					break;
				case Step.Dependancy.EqualTo:
					if (Instance.Steps[C].SV.AsFloat == Instance.Steps[C].value)
					{
						completed = true;
					}
					break;
			}

			if (completed)
			{
				Instance.MoveToNextObjective();
			}
		}
	}
	public static Material GetHighlightMaterial()
	{
		return Instance.HighlightMaterial;
	}
	public static GameObject GetIndicatorObject()
	{
		return Instance.IndicatorObject;
	}
	public static GameObject GetVRCamera()
	{
		if(Instance != null)
		{
			return Instance.VRCamera;
		}
		else
		{
			return null;
		}
	}

	void Update() {
		// Shutdown branch: applies CurrentStep's UI and interaction locks, hides the ScriptUI
		// object if it is active, and disables this component so no later frame runs.
		if (TutorialHasEnded)
		{
			LockUI = Steps[CurrentStep].LockUIButtons;

			if (VRCameraState.Style == VRCameraState.VRStyle.none)
			{
				VEMouseUI.SetInteractLock(Steps[CurrentStep].InteractLock);
			}

			GameObject ui = GameObject.Find("ScriptUI");
			if (ui != null && ui.activeSelf)
			{
				ui.SetActive(false);
			}


			TutorialHasEnded = false;
			enabled = false;
			return;
		}

		// With no AudioSource there is nothing to wait for, so audio gating is dropped at once.
		if(WaitingForAudio && Audio == null)
		{
			WaitingForAudio = false;
		}

		// Translations are applied once, as soon as the Translation manager reports loading is
		// complete, and the captions for the current step are refreshed.
		if(!TranslationsLoaded && TranslationManager!=null)
		{
			if (TranslationManager.LoadingComplete)
			{
				LoadTranslations();
				TranslationsLoaded = true;

				if (Caption != null)
				{
					Caption.text = Steps[CurrentStep].Text;
				}
				if (CaptionTitle != null)
				{
					CaptionTitle.text = Steps[CurrentStep].StepTitle;
					Debug.Log("Set Caption Title to " + Steps[CurrentStep].StepTitle);
				}
				else
				{
					Debug.Log("Failed to set Caption Title to " + Steps[CurrentStep].StepTitle);
				}
			}
		}

		// Polls every step's pending clip; WaitingForAudio stays true while any step still has VO
		// missing and a load outstanding, so steps cannot advance until all loads have finished or
		// failed.
		if (Audio != null && WaitingForAudio && TranslationsLoaded)
		{
			WaitingForAudio = false;
			foreach (Step T in Steps)
			{
				if (T.VO == null && T.CL != null)
				{
					WaitingForAudio = true;
					if (T.CL.State == Translation.ClipLoad.ClipState.complete)
					{
						T.VO = T.CL.Clip;
						T.CL = null;
						Debug.Log("Successfully loaded AudioClip for " + T.StepName);
					}
					else if (T.CL.State == Translation.ClipLoad.ClipState.failed)
					{
						Debug.Log("Error: Audio Clip for " + T.StepName + " failed to load");
						T.CL = null;
					}
				}
			}

			// Once all loads are resolved, the current step's voice-over starts playing.
			if (!WaitingForAudio && Audio != null && Steps[CurrentStep].VO != null && !DisableVoiceOver)
			{
				Audio.clip = Steps[CurrentStep].VO;
				Audio.Play();
			}
		}

		///////////// TELEPORT POINT Code ////////////
		if (Steps.Count > 0 && Steps[CurrentStep].objectivePoint != null)
		{
			// Hands index 0 and 1 are read as left and right; only the hands chosen by
			// ReturnToObjective are polled.
			SteamVR_Controller.Device devLeft = null;
			if (ReturnToObjective == ReturnButton.LeftHand || ReturnToObjective == ReturnButton.Both)
			{
				devLeft = PlayerObject.GetComponent<Valve.VR.InteractionSystem.Player>().hands[0].controller;
			}
			SteamVR_Controller.Device devRight = null;
			if (ReturnToObjective == ReturnButton.RightHand || ReturnToObjective == ReturnButton.Both)
			{
				devRight = PlayerObject.GetComponent<Valve.VR.InteractionSystem.Player>().hands[1].controller;
			}
			// A touchpad press in its lower part (axis y below -0.3) on either polled hand returns
			// the player to the objective point.
			if ((devLeft != null && devLeft.GetPressDown(Valve.VR.EVRButtonId.k_EButton_SteamVR_Touchpad) &&
				 devLeft.GetAxis(Valve.VR.EVRButtonId.k_EButton_Axis0).y < -.3f) ||
				 (devRight != null && devRight.GetPressDown(Valve.VR.EVRButtonId.k_EButton_SteamVR_Touchpad) &&
				 devRight.GetAxis(Valve.VR.EVRButtonId.k_EButton_Axis0).y < -.3f))
			{
				// If we move to the objective using the touchpad
				if(Steps[CurrentStep].Action == "Observe" ||
					Steps[CurrentStep].Action == "WaitForTeleport")
				{
					// The advance runs first, so the rotation and marker below use whichever step
					// is current afterwards.
					MoveToNextObjective();
				}
				Vector3 cameraCurrent = Camera.main.transform.rotation.eulerAngles;
				Vector3 pointingTo = Steps[CurrentStep].objectivePoint.transform.rotation.eulerAngles;
				// Turns the player by the yaw gap between camera and objective, e.g. objective 90
				// degrees and camera 30 degrees gives a 60 degree turn, so the view ends facing
				// the objective's direction.
				PlayerObject.transform.Rotate(0, pointingTo.y - cameraCurrent.y, 0);
				ObjectivePoint.transform.position = Steps[CurrentStep].objectivePoint.transform.position;
				ObjectivePoint.transform.rotation = Steps[CurrentStep].objectivePoint.transform.rotation;
			}
		}
		///////////////////////////////////////////////

		if (Steps.Count > 0 && Steps[CurrentStep].Target != null && Steps[CurrentStep].SV!=null && Steps[CurrentStep].variableDependance != Step.Dependancy.NotDependant)
		{
			ActionComplete(Steps[CurrentStep].SV);
		}

		// A WaitForVO step completes once the clip has stopped playing.
		if(Audio != null && Audio.clip != null && Steps[CurrentStep].Action.CompareTo("WaitForVO") == 0 && !Audio.isPlaying)
		{
			MoveToNextObjective();
		}

		if(Steps.Count == 0)
		{
			Instance.enabled = false;
		}

		// One-time setup for the newly current step, guarded by NewStep.
		if (NewStep && Steps.Count > 0) {
			/////////////// Create the proper hint image part /////////////

			if (CurrentIndicator != null)
			{
				CurrentIndicator.SetActive(false);
			}
			else
			{
				CurrentIndicator = Instantiate(IndicatorPrefab);
				CurrentIndicator.GetComponent<Canvas>().overrideSorting = true;
				CurrentIndicator.SetActive(false);
			}


			/////////////////// Create the new Step's UI ///////////////////

			// If the Selected UI is valid, and we are in desktop mode
			// enable/disable the interaction of its buttons
			if (VRCameraState.Style == VRCameraState.VRStyle.none)
			{
				GameObject selectedUI = VEMouseUI.GetSelectedUI();
				if (selectedUI != null)
				{
					Button[] buttons = selectedUI.GetComponentsInChildren<Button>();
					// LockSelectedUI disables every Button under the selected desktop UI;
					// otherwise they are all re-enabled, which undoes an earlier step's lock.
					if (Steps[CurrentStep].LockSelectedUI)
					{
						// then disable the buttons
						foreach (Button b in buttons)
						{
							b.enabled = false;
						}
					}
					else
					{
						// else enable the buttons
						foreach (Button b in buttons)
						{
							b.enabled = true;
						}
					}
				}
			}

			LockUI = Steps[CurrentStep].LockUIButtons;

			if (VRCameraState.Style == VRCameraState.VRStyle.none)
			{
				VEMouseUI.SetInteractLock(Steps[CurrentStep].InteractLock);
			}

			// EndOfTutorial skips all step building and goes to the else branch.
			if (Steps[CurrentStep].Style != Step.StepType.EndOfTutorial)
			{
				if (Steps[CurrentStep].Style == Step.StepType.HighlightUI)
				{
					// Tints the named toggle; MoveToNextObjective sets it back to half-transparent
					// white.
					FindObjectOfType<ToggleSet>().SetColor(Steps[CurrentStep].HighlightObjectName, Steps[CurrentStep].HighlightColor);
					if (Steps[CurrentStep].hasIndicator)
					{
						CurrentIndicator.SetActive(true);

						Debug.Log(Steps[CurrentStep].Target.name + " , " + Steps[CurrentStep].Target.transform.name);

						// The indicator is parented to the target so that IndicatorPosition,
						// IndicatorScale and IndicatorRotation act in the target's local space.
						CurrentIndicator.transform.SetParent(Steps[CurrentStep].Target.transform);
						CurrentIndicator.GetComponent<Canvas>().overrideSorting = true;
						CurrentIndicator.transform.position = Vector3.zero;

						RectTransform rT = CurrentIndicator.GetComponent<RectTransform>();
						rT.anchoredPosition3D = Steps[CurrentStep].IndicatorPosition;
						rT.localScale = UnityEngine.Vector3.one * Steps[CurrentStep].IndicatorScale;
						float rot = Steps[CurrentStep].IndicatorRotation;
						rT.localRotation = UnityEngine.Quaternion.Euler(new UnityEngine.Vector3(0, 0, rot));

						Text indicatorText = rT.GetComponentInChildren<Text>();
						// Counter-rotates the label by the indicator rotation plus the parent's z
						// rotation so the text stays upright, e.g. rot 45 with parent 0 gives the
						// label -45.
						indicatorText.GetComponent<RectTransform>().localRotation = Quaternion.Euler(new Vector3(0, 0, -rot - CurrentIndicator.transform.parent.transform.rotation.eulerAngles.z));
						if (Steps[CurrentStep].IndicatorText != "")
						{
							indicatorText.text = Steps[CurrentStep].IndicatorText;
						}
						else
						{
							indicatorText.text = "HERE";
						}
					}
					string Next = "";
					// Next is blocked only when neither the step's UINext nor the global ForceNext
					// allows it.
					if(!Steps[CurrentStep].UINext && !ForceNext)
					{
						Next = "AllowNext=\"False\"";
					}
					// Step text is inserted into the script's Caption attribute without escaping,
					// so quotes in Text change the generated tag.
					ScriptQueue.AddScript("<waitforclick Caption=\"" + Steps[CurrentStep].Text + "\" " + Next + " />");
				}
				else if (Steps[CurrentStep].Style == Step.StepType.HighlightImage)
				{
					GameObject Highlight;
					// The highlight root is either the step's target, with the ToggleSet turned
					// off while it shows, or, in desktop mode only, the selected UI.
					if (Steps[CurrentStep].HighlightFromTarget)
					{
						Highlight = Steps[CurrentStep].Target;
						FindObjectOfType<ToggleSet>().enabled = false;
					}
					else
					{
						Highlight = null;
						if (VRCameraState.Style == VRCameraState.VRStyle.none)
						{
							Highlight = VEMouseUI.GetSelectedUI();
						}
					}

					// traverse children until we find that name
					if (Highlight != null)
					{
						// The first descendant, or the root itself, with a matching name becomes
						// the highlight; with no match the root is used.
						Transform[] children = Highlight.transform.GetComponentsInChildren<Transform>();
						foreach (Transform child in children)
						{
							if (child.name == Steps[CurrentStep].HighlightObjectName)
							{
								Highlight = child.gameObject;
								break;
							}
						}

						Image HighlightImg = Highlight.GetComponentInChildren<Image>();
						// The original color is saved so that MoveToNextObjective can restore it
						// when the step ends.
						oldColor = HighlightImg.color;
						HighlightImg.color = Steps[CurrentStep].HighlightColor;

						if (Steps[CurrentStep].hasIndicator)
						{
							CurrentIndicator.SetActive(true);

							CurrentIndicator.transform.SetParent(Highlight.transform);
							CurrentIndicator.GetComponent<Canvas>().overrideSorting = true;
							CurrentIndicator.transform.position = Vector3.zero;

							RectTransform rT = CurrentIndicator.GetComponent<RectTransform>();
							rT.anchoredPosition3D = Steps[CurrentStep].IndicatorPosition;
							rT.localScale = UnityEngine.Vector3.one * Steps[CurrentStep].IndicatorScale;
							float rot = Steps[CurrentStep].IndicatorRotation;
							rT.localRotation = UnityEngine.Quaternion.Euler(new UnityEngine.Vector3(0, 0, rot));

							Text indicatorText = rT.GetComponentInChildren<Text>();
							indicatorText.GetComponent<RectTransform>().localRotation = Quaternion.Euler(new Vector3(0, 0, -rot - CurrentIndicator.transform.parent.transform.rotation.eulerAngles.z));
							if (Steps[CurrentStep].IndicatorText != "")
							{
								indicatorText.text = Steps[CurrentStep].IndicatorText;
							}
							else
							{
								indicatorText.text = "HERE";
							}
						}
					}

					string Next = "";
					if (!Steps[CurrentStep].UINext && !ForceNext)
					{
						Next = "AllowNext=\"False\"";
					}

					ScriptQueue.AddScript("<waitforclick Caption=\"" + Steps[CurrentStep].Text + "\" " + Next + " />");
				}
				else if (Steps[CurrentStep].Target != null && Steps[CurrentStep].Target != null)
				{
					// Shows the step's helper object if it is hidden; deactivateOnComplete hides
					// it again when the step ends.
					if (Steps[CurrentStep].activatedObject != null && !Steps[CurrentStep].activatedObject.activeSelf)
					{
						Steps[CurrentStep].activatedObject.SetActive(true);
					}
					//!!! Make the Object glow:
					MeshFilter[] MF = Steps[CurrentStep].Target.GetComponentsInChildren<MeshFilter>();
					// Targets without any mesh get an IndicatorObject instance at their position,
					// and the mesh search runs again so that the instance's meshes receive
					// beacons.
					if (Steps[CurrentStep].Target.GetComponent<MeshFilter>() == null && MF.Length == 0)
					{
						GameObject Indicator = Instantiate(IndicatorObject);
						Indicator.transform.position = Steps[CurrentStep].Target.transform.position;
						Indicator.transform.SetParent(Steps[CurrentStep].Target.transform);
						Indicator.GetComponent<Canvas>().overrideSorting = true;
						Canvas c = Indicator.GetComponent<Canvas>();
						if (c != null)
						{
							c.overrideSorting = true;
						}
						MF = Steps[CurrentStep].Target.GetComponentsInChildren<MeshFilter>();
					}
					if (MF.Length != 0)
					{
						// Each mesh gets an InteractionBeacon with the highlight material;
						// MoveToNextObjective and ClearAllSteps destroy these beacons.
						foreach (MeshFilter T in MF)
						{
							InteractionBeacon IB = T.gameObject.AddComponent<InteractionBeacon>();
							IB.Highlight = HighlightMaterial;
							IB.Active = true;
						}
					}
				}
				if (Steps[CurrentStep].Style == Step.StepType.ScriptStep)
				{
					ScriptQueue.AddScript(Steps[CurrentStep].ScriptStep);
				}
				if (Steps[CurrentStep].Style == Step.StepType.KeyPress)
				{
					KeyCheck.enabled = true;
					KeyCheck.CheckType = Steps[CurrentStep].PressType;
					KeyCheck.Hold = Steps[CurrentStep].value;
					// A fresh list is filled, so KeyCheck does not share the step's own key list.
					KeyCheck.WaitForKey = new List<KeyCode>();
					foreach (KeyCode K in Steps[CurrentStep].WaitForKey)
					{
						KeyCheck.WaitForKey.Add(K);
					}
					KeyCheck.ActionComplete = Steps[CurrentStep].Action;
					string Next = "";
					if (!Steps[CurrentStep].UINext && !ForceNext)
					{
						Next = "AllowNext=\"False\"";
					}
					ScriptQueue.AddScript("<waitforclick Caption=\"" + Steps[CurrentStep].Text + "\" " + Next + " />");
				}
				if (Steps[CurrentStep].Style == Step.StepType.Rotation)
				{
					RotCheck.enabled = true;
					// Rotation is measured from the camera's orientation at the moment the step
					// starts.
					RotCheck.BeginRotation = Camera.main.transform.rotation;
					RotCheck.RotateObject = Camera.main.gameObject;
					RotCheck.MaxRotate = Steps[CurrentStep].value;
					RotCheck.ActionComplete = Steps[CurrentStep].Action;
					string Next = "";
					if (!Steps[CurrentStep].UINext && !ForceNext)
					{
						Next = "AllowNext=\"False\"";
					}
					ScriptQueue.AddScript("<waitforclick Caption=\"" + Steps[CurrentStep].Text + "\" " + Next + " />");
				}
				if (Steps[CurrentStep].Style == Step.StepType.description)
				{
					string Next = "";
					if (!Steps[CurrentStep].UINext && !ForceNext)
					{
						Next = "AllowNext=\"False\"";
					}
					ScriptQueue.AddScript("<waitforclick Caption=\"" + Steps[CurrentStep].Text + "\" " + Next + " />");
				}
			}
			else
			{
				Debug.Log("End of Tutorial, disabling ScriptUI");
				// Presses the UI's Next button, and the flag makes the next Update run the
				// shutdown branch.
				DataCore.GetCore().GetComponent<ScriptSystemNewUI>().NextButtonPressed();
				TutorialHasEnded = true;
			}

			if (Steps[CurrentStep].LockControls)
			{
				LockKeyboard = true;
			}
			else
			{
				LockKeyboard = false;
			}

			if (Steps[CurrentStep].LockMouseWheel)
			{
				LockMouseWheel = true;
			}
			else
			{
				LockMouseWheel = false;
			}

			if (Steps[CurrentStep].VO != null)
			{
				Camera cam = Camera.main;
				// Attaches the voice-over to the main camera's AudioSource, adding one if none
				// exists; the clip is not played here.
				AudioSource source = cam.gameObject.GetComponent<AudioSource>();
				if (source == null)
				{
					source = cam.gameObject.AddComponent<AudioSource>();
				}
				source.clip = Steps[CurrentStep].VO;
			}
			NewStep = false;
		}

		if (Steps[CurrentStep] != null)
		{
			// Return, SkipThisStep, or a WaitForVO step while voice-over is disabled forces
			// completion the same way as the fast-forward in Initialize.
			if (Input.GetKeyDown(KeyCode.Return) || 
				Steps[CurrentStep].SkipThisStep ||
				(Steps[CurrentStep].Action.CompareTo("WaitForVO") == 0 && DisableVoiceOver))
			{
				if(DisableVoiceOver)
				{
					WaitingForAudio = false;
				}
				switch (Steps[CurrentStep].variableDependance)
				{
					case Step.Dependancy.GreaterThan:
						Steps[CurrentStep].SV.SetValue(Steps[CurrentStep].value + 1);
						Steps[CurrentStep].SV.ForceNotify();
						break;
					case Step.Dependancy.LessThan:
						Steps[CurrentStep].SV.SetValue(Steps[CurrentStep].value - 1);
						Steps[CurrentStep].SV.ForceNotify();
						break;
					case Step.Dependancy.EqualTo:
						Steps[CurrentStep].SV.SetValue(Steps[CurrentStep].value);
						Steps[CurrentStep].SV.ForceNotify();
						break;
				}
				MoveToNextObjective();
			}
		}
		// Space replays the current step's voice-over.
		if (Audio != null && Steps[CurrentStep] != null && Steps[CurrentStep].VO != null && Input.GetKeyDown(KeyCode.Space))
		{
			Audio.clip = Steps[CurrentStep].VO;
			Audio.Play();
		}

	}
	void MoveToNextObjective()
	{
		// The end step is terminal: nothing advances past it.
		if (Steps[CurrentStep].Style == Step.StepType.EndOfTutorial)
		{
			return;
		}

		Debug.Log("WaitingForAudio: " + WaitingForAudio.ToString());
		if (!WaitingForAudio)
		{
			// Undoes the current step's visual changes before the index moves: toggle tint,
			// key-press UI, image color.
			if (Steps[CurrentStep].Style == Step.StepType.HighlightUI)
			{
				FindObjectOfType<ToggleSet>().SetColor(Steps[CurrentStep].HighlightObjectName, new Color(1, 1, 1, .5f));
			}
			if (Steps[CurrentStep].Style == Step.StepType.KeyPress)
			{
				ScriptSystemNewUI UISystem = DataCore.GetCore().GetComponent<ScriptSystemNewUI>();
				UISystem.UI.SetActive(false);
			}
			if (Steps[CurrentStep].Style == Step.StepType.HighlightImage)
			{
				GameObject Highlight;
				if (Steps[CurrentStep].HighlightFromTarget)
				{
					Highlight = Steps[CurrentStep].Target;
					FindObjectOfType<ToggleSet>().enabled = true;
				}
				else
				{
					Highlight = null;
					if (VRCameraState.Style == VRCameraState.VRStyle.none)
					{
						Highlight = VEMouseUI.GetSelectedUI();
					}
				}
				if (Highlight != null)
				{
					Transform[] children = Highlight.transform.GetComponentsInChildren<Transform>();
					foreach (Transform child in children)
					{
						if (child.name == Steps[CurrentStep].HighlightObjectName)
						{
							Highlight = child.gameObject;
							break;
						}
					}
					Image HighlightImg = Highlight.GetComponentInChildren<Image>();
					HighlightImg.color = oldColor;
				}
			}


			// On the last step the index does not move, but captions and audio below are still
			// refreshed.
			if (Steps.Count > 0 && CurrentStep < Steps.Count-1)
			{
				if (Steps[CurrentStep].hasIndicator && CurrentIndicator != null && CurrentIndicator.activeSelf)
				{
					CurrentIndicator.SetActive(false);
				}
				// Beacons are destroyed both on the target and on all its children, matching where
				// the NewStep block added them.
				if (Steps[CurrentStep].Target != null)
				{
					if (Steps[CurrentStep].deactivateOnComplete)
					{
						Steps[CurrentStep].activatedObject.SetActive(false);
					}
					Destroy(Steps[CurrentStep].Target.GetComponent<InteractionBeacon>());
					InteractionBeacon[] temp = Steps[CurrentStep].Target.GetComponentsInChildren<InteractionBeacon>();
					foreach(InteractionBeacon traverse in temp)
					{
						Destroy(traverse);
					}
				}
				CurrentStep++;
				NewStep = true;
			}
			// Plays the new step's voice-over and updates both captions right away instead of
			// waiting for the next frame.
			if(CurrentStep < Steps.Count)
			{ 
				if(Audio != null && Steps[CurrentStep].VO != null && !DisableVoiceOver)
				{
					Audio.clip = Steps[CurrentStep].VO;
					Audio.Play();
				}
				if (Caption != null)
				{
					Caption.text = Steps[CurrentStep].Text;
				}
				if (CaptionTitle != null)
				{
					CaptionTitle.text = Steps[CurrentStep].StepTitle;
				}
			}
		}
	}

	/// <summary>
	/// Matches translations by StepName, replacing title and text; the clip load is stored in CL
	/// and moved into VO by Update later.
	/// </summary>
	public void LoadTranslations()
	{
		// Loop through each step and assign its Translated equivalent
		foreach (Step step in Steps)
		{
			Translation.TranslatedItem TI = TranslationManager.Get(step.StepName);
			if (TI != null)
			{
				Debug.Log("Found Translation: " + TI.Name);
				step.StepTitle = TI.Title;
				step.Text = TI.Description;
				step.CL = TI.GetAudioClip();
			}
		}
	}

    // returns the index of the step with the corresponding name
    public static int GetStepIndex(string StepName)
    {
        // Returns the first step whose name occurs within StepName, so a short name such as "Log"
        // matches "Login" and wins if it comes earlier; -1 when none matches.
        foreach (Step step in Instance.Steps)
        {
            Debug.Log("Comparing " + step.StepName + " to " + StepName);
            if (StepName.Contains(step.StepName))
            {
                Debug.Log("Thats it!");
                return Instance.Steps.IndexOf(step);
            }
            else
            {
                Debug.Log("Not it");
            }
        }
        return -1;
    }

    // set the title of the step with the corresponding index
    public static void SetStepTitle(int index, string StepTitle)
    {
        Instance.Steps[index].StepTitle = StepTitle;
    }

    // set the description of the step with the corresponding index
    public static void SetStepDescription(int index, string StepDescription)
    {
        Instance.Steps[index].Text = StepDescription;
    }

    /// <summary>
    /// Calls Cleanup on the scriptindicator created in Initialize.
    /// </summary>
    public static void RemoveIndicator(GameObject associatedObject)
    {
        Instance.Indicator.Cleanup();
    }

	public void DumpDescriptions()
	{
		// Counts duplicate names so that each repeat gets a numeric suffix, making StepName unique
		// before export.
		System.Collections.Generic.Dictionary<string, int> repeats = new System.Collections.Generic.Dictionary<string, int>();
		foreach(Scenario.Step O in Steps)
		{
			// Unnamed steps fall back to their title.
			if(string.IsNullOrEmpty(O.StepName))
			{
				O.StepName = O.StepTitle;
			}
		}
		for (int X = 0; X < Steps.Count; X++)
		{
			// Trace for names A, A, A: at X=0 the second A is added with count 1 and becomes A1,
			// the third finds the key, counts 2 and becomes A2; later passes find no repeats.
			for (int Y = X; Y < Steps.Count; Y++)
			{
				if(repeats.ContainsKey(Steps[Y].StepName))
				{
					repeats[Steps[Y].StepName]++;
					Steps[Y].StepName += repeats[Steps[Y].StepName].ToString();
				}
				else if(Steps[Y].StepName==Steps[X].StepName && Y != X)
				{
					repeats.Add(Steps[Y].StepName, 1);
					Steps[Y].StepName += repeats[Steps[Y].StepName].ToString();
				}
			}
		}

		System.IO.StreamWriter file = new System.IO.StreamWriter("C:\\Builds\\Steps.txt");
		// Writes ":" plus the name, then title, text and a blank line for each step that is not
		// skipped.
		foreach (Scenario.Step T in Steps)
		{
			if (!T.SkipThisStep)
			{
				if(string.IsNullOrEmpty(T.StepName))

				{
					file.WriteLine(":" + T.StepTitle);
				}
				else
				{
					file.WriteLine(":" + T.StepName);
				}
				file.WriteLine(T.StepTitle);
				file.WriteLine(T.Text);
				file.WriteLine("");
			}
		}
		file.Close();
	}

	/// <summary>
	/// Picks one of the four hand objects, with the pointing pose or the grab pose for the chosen
	/// side.
	/// </summary>
	public static GameObject GetHand(bool leftHand, bool pointing)
	{
		if (leftHand)
		{
			if (pointing)
			{
				return Instance.LeftHandPoint;
			}
			else
			{
				return Instance.LeftHandGrab;
			}
		}
		if (pointing)
		{
			return Instance.RightHandPoint;
		}
		else
		{
			return Instance.RightHandGrab;
		}
	}
}
