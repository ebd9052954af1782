/*
 * Keeps a scene-wide list of camera objects, each tagged by camera type and reached through the
 * static Instance set in Awake. Both static methods read Instance, so they only work after Awake
 * has run.
 */
using System.Collections.Generic;
using UnityEngine;

public class InSceneCameras : MonoBehaviour
{

    public enum Type: int
    {
        Camera360=0,
        CameraVideo
    }

    [System.Serializable]
    public class SceneCamera
    {
        public GameObject G;
        public Type CamType;
    }

    public static InSceneCameras Instance;
    public List<SceneCamera> Cameras=new List<SceneCamera>();
    public static void RegisterCamera(GameObject G, Type T)
    {
        SceneCamera C = Instance.Cameras.Find(x => x.G == G && x.CamType==T);
        if (C != null)
        {
            return;
        }
        C = new SceneCamera();
        C.G = G;
        C.CamType = T;
        Instance.Cameras.Add(C);
    }

    public static void UnRegisterCamera (GameObject G)
    {
        // Removes only the first entry for this object, whatever its type, so an object listed
        // under both types needs two calls.
        SceneCamera C = Instance.Cameras.Find(x => x.G == G);
        if (C == null) return;
        Instance.Cameras.Remove(C);
    }

    // Start is called before the first frame update
    void Awake()
    {
        Instance = this;
    }
}
