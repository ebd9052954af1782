// Stand-in for the Igloo toolkit's IglooCamera, the base of the room's camera rigs: Start creates the wall cameras
// (numberOfCameras of them, turned evenly around the rig), gives each a texture server and applies the field of view;
// sleep, culling mask, tilt and far clip go to every camera.
using System.Collections.Generic;
using UnityEngine;

public class IglooCamera : MonoBehaviour {
    public enum IglooFieldOfView { Standard, Wide, SuperWide }

    public GameObject cameraPrefab;
    public bool useCameraPrefab = false;
    public string cameraName = "IglooCamera";
    public int numberOfCameras = 4;
    public IglooFieldOfView iglooFieldOfView = IglooFieldOfView.Standard;
    public int renderWidth = 7680;
    public int renderHeight = 1080;
    public LayerMask cullingMask = -1;
    public List<GameObject> cameras = new List<GameObject>();

    bool isSleep;
    public bool IsSleep { get { return isSleep; } set { setSleep(value); } }
    public bool IsTilted { get; private set; }

    public virtual void Start() {
        createCameras(cameraPrefab);
        foreach (GameObject camera in cameras) addTextureServer(camera);
        fieldOfViewSet(iglooFieldOfView);
        setCullingMask(cullingMask);
    }

    public virtual void Update() { }
    public virtual void OnDestroy() { }

    /// <summary>The heading of wall camera i (0-based), the walls shared evenly around the circle.</summary>
    public float cameraRotY(int i) { return i * 360f / numberOfCameras; }

    public virtual void createCameras(GameObject cameraPrefab) {
        for (int i = 0; i < numberOfCameras; i++) {
            GameObject camera = useCameraPrefab && cameraPrefab != null ? Instantiate(cameraPrefab) : new GameObject();
            if (camera.GetComponent<Camera>() == null) camera.AddComponent<Camera>();
            camera.name = cameraName + (i + 1);
            camera.transform.SetParent(transform, false);
            camera.transform.localRotation = Quaternion.Euler(0f, cameraRotY(i), 0f);
            camera.SetActive(true);
            cameras.Add(camera);
        }
    }

    public virtual void addTextureServer(GameObject cameraObject) { }

    public virtual void renderTextureSizeSet(int _width, int _height) {
        renderWidth = _width;
        renderHeight = _height;
    }

    /// <summary>Standard, wide and super-wide differ in the wall cameras' vertical field of view.</summary>
    public virtual void fieldOfViewSet(IglooFieldOfView _iglooFieldOfView) {
        iglooFieldOfView = _iglooFieldOfView;
        float degrees = _iglooFieldOfView == IglooFieldOfView.Standard ? 58.7f : _iglooFieldOfView == IglooFieldOfView.Wide ? 67.4f : 75.2f;
        foreach (GameObject camera in cameras) camera.GetComponent<Camera>().fieldOfView = degrees;
        renderTextureSizeSet(renderWidth, renderHeight);
    }

    public virtual void setSleep(bool state) {
        isSleep = state;
        foreach (GameObject camera in cameras) camera.GetComponent<Camera>().enabled = !state;
    }

    public virtual void setCullingMask(LayerMask _cullingMask) {
        cullingMask = _cullingMask;
        foreach (GameObject camera in cameras) camera.GetComponent<Camera>().cullingMask = _cullingMask;
    }

    /// <summary>Tilting turns the wall cameras' parents up by the tilt angle (or back level).</summary>
    public float tiltAngle = 10f;
    public virtual void setTilt(bool state) {
        IsTilted = state;
        foreach (GameObject camera in cameras) {
            Vector3 e = camera.transform.localEulerAngles;
            camera.transform.localEulerAngles = new Vector3(state ? -tiltAngle : 0f, e.y, e.z);
        }
    }

    public virtual void farClipDistance(float value) {
        foreach (GameObject camera in cameras) camera.GetComponent<Camera>().farClipPlane = value;
    }
}
