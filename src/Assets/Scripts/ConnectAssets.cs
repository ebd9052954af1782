using UnityEngine;

/// <summary>
/// Keeps an asset placed relative to the asset it is connected to (position offset and rotation offset),
/// the way EditorMode adjusts and saves connected assets ("offsets" field of setlocation).
/// </summary>
public class ConnectAssets : MonoBehaviour
{
    public GameObject ConnectedTo;
    public Vector3 Offset = Vector3.zero;
    public Vector3 ROffset = Vector3.zero;

    void Update()
    {
        if (ConnectedTo == null) return;

        transform.position = ConnectedTo.transform.position + Offset;
        transform.rotation = ConnectedTo.transform.rotation * Quaternion.Euler(ROffset);
    }
}
