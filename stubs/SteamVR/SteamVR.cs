// Stand-in for the SteamVR 1.x plugin's SteamVR class: no headset is present, so SteamVR is never active.
using UnityEngine;
using UnityEngine.XR;

public class SteamVR {
    public static bool active { get { return XRDevice.isPresent; } }
}
