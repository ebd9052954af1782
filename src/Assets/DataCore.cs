/*
 * Applies a frame-rate cap on start and can keep its object alive across scene loads. Static
 * helpers load resources from one fixed default folder and find a shared core GameObject.
 */
using UnityEngine;


public class DataCore : MonoBehaviour {
    public int FPSCap = 60;

    public static GameObject Core;
    public static bool LoadedBaseScene;

    public bool KeepAlive = false;


    void Start() {
        if (KeepAlive) {
            GameObject.DontDestroyOnLoad(this);
        }

        if (FPSCap != 0) {
            Application.targetFrameRate = FPSCap;
        }
    }


    public static GameObject LoadDefaultPrefab(string Pth) {
        return Resources.Load<GameObject>("Ixvolix/Default/" + Pth);
    }

    public static Material LoadDefaultMaterial(string Pth) {
        return Resources.Load<Material>("Ixvolix/Default/" + Pth);
    }

    public static GameObject GetCore() {
        if (Core != null) {
            return Core;
        }

        GameObject Temp = GameObject.Find("DataCore");

        if (Temp != null) {
            Core = Temp;
            return Core;
        }

        // GetCore checks the cached Core first, then an object named DataCore, then the main
        // camera. With no main camera, this access throws and the method returns null while Core
        // stays unset.
        try {
            Core = Camera.main.gameObject;
        }
        catch {
            return null;
        }

        return Core;
    }
}
