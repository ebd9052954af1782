using UnityEngine;

public class DisableForMobile : MonoBehaviour {
    /// <summary>
    /// Public, so Unity serializes it and the Inspector can set it per object.
    /// </summary>
    public string[] Behaviours;

    // Use this for initialization
    void Start() {
    }
}
