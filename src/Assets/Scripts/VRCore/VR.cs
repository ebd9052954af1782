using UnityEngine;

// The VR mode the application runs in, as the builders ask for it; follows VRCameraState.
public static class VR
{
	public enum VRMode { none, steamvr, oculus }

	// The display seen as a display: Mono is the plain screen, no VR headset.
	public static class DisplayMode
	{
		public const VRMode Mono = VRMode.none;
	}

	public static VRMode Mode
	{
		get
		{
			switch (VRCameraState.Style)
			{
				case VRCameraState.VRStyle.steam: return VRMode.steamvr;
				case VRCameraState.VRStyle.oculus: return VRMode.oculus;
				default: return VRMode.none;
			}
		}
	}

	// The camera of the active rig.
	public static Camera Cam
	{
		get { return VRCameraState.Current; }
	}
}
