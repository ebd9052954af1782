/*
 * Detects at Start which VR runtime is present, checking Oculus before SteamVR, and stores the
 * result in the static Style. It then activates the matching rig or falls back to the flat main
 * camera, switching the UI input modules to match. The static accessors resolve the current camera
 * and rig from Style through the singleton Instance, so they depend on Start having run. The
 * helper methods act on the whole set of known cameras to toggle skyboxes, set stereo convergence
 * from the player scale and switch between deferred and forward rendering.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR;

public class VRCameraState : MonoBehaviour {
	public enum VRStyle {none, oculus, steam, Peek, VideoPassthrough};
	public enum CameraMode {none, walker};

	//Force low spec mode even if the hardware is not
	public bool ForceLowSpec;
	//Is the hardware forced into low spec mode?
	public bool LowSpecHardware;
	//Alternate methods for generating the images for the left and right
	public static bool AlternateCamera;
	//The currently active camera (or that all rendering should go through if we do that)
	public static Camera ActiveCam;
	//Disable any post image effects
	public bool DisableEffects;
	//References so any script can get at them
	public GameObject mainCam;
	public UnityEngine.EventSystems.StandaloneInputModule InputMod;
	public UnityEngine.EventSystems.TouchInputModule TouchMod;
	public Camera OculusCameraL;
	public Camera OculusCameraR;
	public Camera OculusCameraCenter;
	public Camera SteamVRCamera;
	public GameObject SteamVRRig;
	public GameObject OculusVRRig;
	/// <summary>
	/// Assigned in Start; every static accessor and helper dereferences it, so calling them before
	/// Start throws a NullReferenceException.
	/// </summary>
	public static VRCameraState Instance;
	public bool EnableVRControls = true;
	public Light[] LightSources;

	public static CameraMode CurrentCamMode;
	public static VRStyle Style;
	public Light PrimaryDirectionalLight;

	/// <summary>
	/// True for any Style except none; Start itself only ever assigns none, oculus or steam.
	/// </summary>
	public static bool VREnabled {
		get {
			if (VRCameraState.Style != VRCameraState.VRStyle.none) {
				return true;
			} else {
				return false;
			}

		}
	}

	/// <summary>
	/// For Oculus this is the left-eye camera; every non-headset style, including Peek and
	/// VideoPassthrough, gets mainCam's Camera.
	/// </summary>
	public static Camera Current {
		get { 
			if (VRCameraState.Style==VRCameraState.VRStyle.steam) {
				return VRCameraState.Instance.SteamVRCamera;
			} else if (VRCameraState.Style == VRCameraState.VRStyle.oculus) {
				return VRCameraState.Instance.OculusCameraL;
			} else {
				return VRCameraState.Instance.mainCam.GetComponent<Camera>();
			}
		}
	}

	/// <summary>
	/// Returns the same object as VRRig; null when no headset style is active.
	/// </summary>
	public static GameObject CurrentRig {
		get { 
			if (VRCameraState.Style == VRCameraState.VRStyle.steam) {
				return VRCameraState.Instance.SteamVRRig;
			} else if (VRCameraState.Style == VRCameraState.VRStyle.oculus) {
				return VRCameraState.Instance.OculusVRRig;
			} else {
				return null;
			}
		}
	}

	public static GameObject VRRig {
		get { 
			if (VRCameraState.Style == VRCameraState.VRStyle.steam) {
				return VRCameraState.Instance.SteamVRRig;
			} else if (VRCameraState.Style == VRCameraState.VRStyle.oculus) {
				return VRCameraState.Instance.OculusVRRig;
			} else {
				return null;
			}
		}
	}

	/// <summary>
	/// The list can contain nulls for unassigned cameras, so callers null-check each entry; after
	/// Start, ActiveCam is mainCam's camera, so that camera appears twice.
	/// </summary>
	public static List<Camera> GetAllCameras() {
		List<Camera> cams = new List<Camera>();
		cams.Add(VRCameraState.Instance.OculusCameraL);
		cams.Add(VRCameraState.Instance.OculusCameraR);
		cams.Add(VRCameraState.Instance.OculusCameraCenter);
		cams.Add(VRCameraState.Instance.mainCam.GetComponent<Camera>());
		cams.Add(VRCameraState.Instance.SteamVRCamera);
		cams.Add(VRCameraState.ActiveCam);
		return cams;
	}

	public static void DisableSkyboxes() {
		List<Camera> allcams = GetAllCameras();
		foreach(Camera cam in allcams) {
			if (cam != null) {
				Skybox skybox = cam.GetComponent<Skybox>();
				if (skybox != null) {
					skybox.enabled = false;
				}
			}
		}
	}

	public static void EnableSkyboxes() {
		List<Camera> allcams = GetAllCameras();
		foreach (Camera cam in allcams) {
			if (cam != null) {
				Skybox skybox = cam.GetComponent<Skybox>();
				if (skybox != null) {
					skybox.enabled = true;
				}
				// Clear flags are set to Skybox even on cameras without a Skybox component;
				// DisableSkyboxes does not reset them.
				cam.clearFlags=CameraClearFlags.Skybox;
			}
		}
	}


	public static void ScaledTo(float Scl) {
		// Convergence is inversely proportional to scale, e.g. scale 2 gives 5 and scale 0.5 gives
		// 20; a scale of 0 gives positive infinity.
		float newSep = (10.0f / Scl);
		List<Camera> allcams = GetAllCameras();
		foreach (Camera cam in allcams) {
			cam.stereoConvergence = newSep;
		}

	}


	void OnEnable() {

	}

	void OnDisable() {

	}

	public static void EnableDeferredRendering() {
		// Falls back to Camera.main's object when mainCam was never assigned.
		if (VRCameraState.Instance.mainCam == null) {
			VRCameraState.Instance.mainCam = Camera.main.gameObject;
		}

		VRCameraState.Instance.mainCam.GetComponent<Camera>().renderingPath = RenderingPath.DeferredShading;

		if (VRCameraState.Style == VRStyle.oculus) {
			VRCameraState.Instance.OculusCameraCenter.renderingPath =RenderingPath.DeferredShading;
			VRCameraState.Instance.OculusCameraL.renderingPath =RenderingPath.DeferredShading;
			VRCameraState.Instance.OculusCameraR.renderingPath = RenderingPath.DeferredShading;
		} else if (VRCameraState.Style == VRStyle.steam) {
			VRCameraState.Instance.SteamVRCamera.renderingPath = RenderingPath.DeferredShading;
		}
		// MSAA is switched off only on the main camera; the headset cameras keep their current
		// setting.
		VRCameraState.Instance.mainCam.GetComponent<Camera>().allowMSAA = false;
	}

	/// <summary>
	/// Mirrors EnableDeferredRendering, and also re-enables MSAA on the main camera and on every
	/// camera of the active headset style.
	/// </summary>
	public static void EnableForwardRendering() {
		if (VRCameraState.Instance.mainCam == null) {
			VRCameraState.Instance.mainCam = Camera.main.gameObject;
		}

		VRCameraState.Instance.mainCam.GetComponent<Camera>().renderingPath = RenderingPath.Forward;
		VRCameraState.Instance.mainCam.GetComponent<Camera>().allowMSAA = true;
		if (VRCameraState.Style == VRStyle.oculus) {
			VRCameraState.Instance.OculusCameraCenter.renderingPath = RenderingPath.Forward;
			VRCameraState.Instance.OculusCameraL.renderingPath = RenderingPath.Forward;
			VRCameraState.Instance.OculusCameraR.renderingPath = RenderingPath.Forward;
			VRCameraState.Instance.OculusCameraCenter.allowMSAA = true;
			VRCameraState.Instance.OculusCameraL.allowMSAA = true;
			VRCameraState.Instance.OculusCameraR.allowMSAA = true;
		} else if (VRCameraState.Style == VRStyle.steam) {
			VRCameraState.Instance.SteamVRCamera.renderingPath = RenderingPath.Forward;
			VRCameraState.Instance.SteamVRCamera.allowMSAA = true;
		}
	}

	/// <summary>
	/// Instance and ActiveCam are set first because the rest of the method and all static members
	/// rely on them. Oculus is chosen only if OVRManager exists, reports a supported platform and
	/// the XR device model contains "oculus" in any case; SteamVR is tried only when that fails, so
	/// Oculus wins when both are present.
	/// </summary>
	void Start() {
		Instance = this;
		ActiveCam = this.mainCam.GetComponent<Camera>();
		Style = VRStyle.none;

		Debug.Log("CHECKING FOR ACTIVE VRCAM!!");
		if (OVRManager.instance != null && OVRManager.instance.isSupportedPlatform && XRDevice.model.ToLower().Contains("oculus")) {
			Style = VRStyle.oculus;
			Debug.LogWarning("Found an Oculus VR Device");
		}

		if (Style == VRStyle.none) {
			Debug.LogWarning("Occulus VR Device Not Found");
			if (SteamVR.active) {
				Style = VRStyle.steam;
				Debug.LogWarning("Found a SteamVR VR Device");
			} else {
				Debug.LogWarning("SteamVR VR Device Not Found");
			}
		}

		if (Style != VRStyle.none) {
			// With a headset found, the flat camera stops rendering and the window is forced to
			// full-screen window mode.
			ActiveCam.enabled =false;
			if (Screen.fullScreenMode != FullScreenMode.FullScreenWindow) {
				Screen.fullScreenMode = FullScreenMode.FullScreenWindow;
			}	
			// Exactly one rig is left active: the Oculus rig for Oculus, and the SteamVR rig for
			// every other headset style.
			if (Style == VRStyle.oculus) {
				if (!OculusVRRig.activeSelf) {
					Debug.Log("Enabling Oculus Rig");
					OculusVRRig.SetActive(true);
				}
				SteamVRRig.SetActive(false);
			} else {
				if (OculusVRRig.activeSelf) {
					Debug.Log("Disabling Oculus Rig");
					OculusVRRig.SetActive(false);
				}
				SteamVRRig.SetActive(true);
			}

			Debug.Log("ACTIVE VRCAM FOUND - "+Style.ToString());
			if (EnableVRControls) {
				if (InputMod != null) {
					InputMod.enabled = false;
				}
				if (TouchMod != null) {
					TouchMod.enabled = false;
				}
				// With VR controls enabled, navigation events and every PointerInputModule on the
				// current EventSystem are turned off along with the mouse and touch modules,
				// leaving UI input to the VR laser code.
				UnityEngine.EventSystems.EventSystem.current.sendNavigationEvents = false;
				UnityEngine.EventSystems.PointerInputModule[] pModules=UnityEngine.EventSystems.EventSystem.current.GetComponents<UnityEngine.EventSystems.PointerInputModule>();
				foreach(UnityEngine.EventSystems.PointerInputModule pMod in pModules) {
					pMod.enabled = false;
				}


			}
		}
		else {
			// No headset: the flat camera and all input modules are restored and both rigs are
			// deactivated, so a scene saved in VR state still works on desktop.
			ActiveCam.enabled = true;
			Debug.Log("ACTIVE VRCAM NOT FOUND!!");
			//Just in case someone leave inputmod out of controlled scene
			if (InputMod != null) {
				InputMod.enabled = true;
			}
			if (TouchMod != null) {
				TouchMod.enabled = true;
			}
			SteamVRRig.SetActive(false);
			OculusVRRig.SetActive(false);
			if (UnityEngine.EventSystems.EventSystem.current != null) {
				UnityEngine.EventSystems.EventSystem.current.sendNavigationEvents = true;
				UnityEngine.EventSystems.PointerInputModule[] pModules = UnityEngine.EventSystems.EventSystem.current.GetComponents<UnityEngine.EventSystems.PointerInputModule>();
				foreach (UnityEngine.EventSystems.PointerInputModule pMod in pModules) {
					pMod.enabled = true;
				}
			}
		}
	}
}
