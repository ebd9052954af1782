// Stand-in for the Igloo toolkit's stereo control (CameraControl3D, Camera3D): holds the left/right eye pairs; the right
// eyes render only with 3D on; the eyes sit eyeSpacing apart (swapped when inverted) and lensShift shifts them apart.
using System.Collections.Generic;
using UnityEngine;

public class Camera3D {
    public Camera leftEye;
    public Camera rightEye;
}

public class CameraControl3D : MonoBehaviour {
    public List<Camera3D> cameras3D = new List<Camera3D>();
    public bool is3dEnabled;
    public bool isInverted;
    public float eyeSpacing = 0.065f;
    public float lensShift;

    public void AddCamera3D(Camera3D pair) { cameras3D.Add(pair); Apply(); }

    public void Set3dEnabled(bool state) { is3dEnabled = state; Apply(); }

    public void Invert() { isInverted = !isInverted; Apply(); }

    public void SetCullingMasks(LayerMask main, LayerMask mask3D) {
        foreach (Camera3D pair in cameras3D) {
            if (pair.leftEye != null) pair.leftEye.cullingMask = main | mask3D;
            if (pair.rightEye != null) pair.rightEye.cullingMask = main | mask3D;
        }
    }

    void Update() { Apply(); }

    void Apply() {
        float half = (is3dEnabled ? eyeSpacing : 0f) * 0.5f * (isInverted ? -1f : 1f);
        foreach (Camera3D pair in cameras3D) {
            if (pair.leftEye != null) Place(pair.leftEye, -half, -lensShift);
            if (pair.rightEye != null) {
                Place(pair.rightEye, half, lensShift);
                pair.rightEye.enabled = is3dEnabled && (pair.leftEye == null || pair.leftEye.enabled);
            }
        }
    }

    static void Place(Camera eye, float x, float shift) {
        eye.transform.localPosition = new Vector3(x, 0f, 0f);
        eye.lensShift = new Vector2(shift, 0f);
    }
}
