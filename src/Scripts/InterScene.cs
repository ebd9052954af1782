/*
 * Holds server and asset-selection settings that survive scene changes. Get returns the cached
 * Core, or creates a new InterScene object, stores it as Core and marks it persistent.
 */
using UnityEngine;

public class InterScene : MonoBehaviour {
    public static InterScene Core;

    public string ServerURL = "";
    public string Username = "";
    public string Password = "";
    public string AuthKey = "";
    public int Port = 80;
    public int AssetNumber;
    public int FocusAsset;

    public static InterScene Get() {
        if (Core != null) {
            return Core;
        }
        else {
            GameObject GO = new GameObject();

            GO.name = "InterScene";

            Core = GO.AddComponent<InterScene>();
            DontDestroyOnLoad(Core);

            return Core;
        }
    }

    // Use this for initialization
    void Start() {
        DontDestroyOnLoad(this);
    }
}
