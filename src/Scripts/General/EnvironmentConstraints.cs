using UnityEngine;

// The site's bounds in ARDI coordinates (x east, y north, z up), set by the environment builders, and the conversion
// to and from Unity's (x, y up, z north) relative to the site's corner. YUp false: the site's y axis points south.
public class EnvironmentConstraints : MonoBehaviour
{
    public static float OffsetX = 0;
    public static float OffsetY = 0;
    public static float OffsetZ = 0;
    public static float Width = 0;
    public static float Height = 0;
    public static bool YUp = true;

    public static Vector3 ARDIToUnity(Vector3 V)
    {
        return new Vector3(V.x - OffsetX, V.z - OffsetZ, YUp ? V.y - OffsetY : OffsetY - V.y);
    }

    public static Vector3 UnityToARDI(Vector3 V)
    {
        return new Vector3(V.x + OffsetX, YUp ? V.z + OffsetY : OffsetY - V.z, V.y + OffsetZ);
    }
}
