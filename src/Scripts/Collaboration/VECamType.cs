/// <summary>A sub-camera's kind as the collaboration shares read it (cast from RoamingCameras.CameraType): the user's own VR/world view.</summary>
public enum VECamType
{
    ARDI_VRCamera
}
