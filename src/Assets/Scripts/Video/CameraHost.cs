using UnityEngine;

// A source of security-camera video (Milestone XProtect, a local folder of images): connects from the parts of
// CameraSystem's connection string, lists its cameras and hands out one by name.
public interface CameraHost
{
    bool Connect(string[] parts, GameObject host);
    string[] GetCameraList();
    NetworkCamera GetCamera(string name);
    bool IsConnected();
}
