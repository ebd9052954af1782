// Stand-ins for the Igloo toolkit's per-camera effects: CameraPerspectiveEditor (state only, no rendering),
// HorizontalFieldOfView (sets the camera's vertical field of view from a horizontal one and its aspect) and the
// IglooFisheye image effect (holds its shader; no rendering).
using UnityEngine;

public class CameraPerspectiveEditor : MonoBehaviour { }

public class HorizontalFieldOfView : MonoBehaviour {
    public float horitzonalFieldOfView = 90f;

    void Update() {
        Camera cam = GetComponent<Camera>();
        if (cam == null) return;
        float h = horitzonalFieldOfView * Mathf.Deg2Rad;
        cam.fieldOfView = 2f * Mathf.Atan(Mathf.Tan(h * 0.5f) / cam.aspect) * Mathf.Rad2Deg;
    }
}

namespace UnityStandardAssets.ImageEffects {
    public class IglooFisheye : MonoBehaviour {
        public Shader fishEyeShader;
    }
}
