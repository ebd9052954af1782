// Stand-in for Oculus Utilities' OVRManager: the instance exists only when a scene holds one; no headset is present,
// so the platform is never a supported one.
using UnityEngine;
using UnityEngine.XR;

public class OVRManager : MonoBehaviour {
    public static OVRManager instance { get; private set; }
    public bool isSupportedPlatform { get { return XRDevice.isPresent; } }

    void Awake() { instance = this; }
    void OnDestroy() { if (instance == this) instance = null; }
}
