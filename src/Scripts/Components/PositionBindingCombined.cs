/*
 * Moves the object to a position read from a comma-separated shared property and, during history
 * playback, shows a preview trail between two recorded positions. Start subscribes to the property
 * and registers with the playback system. RenderPreview sets an override value that
 * PropertyUpdated uses in place of the live one and draws a two-point trail, while RenderCancel
 * drops the override and the trail.
 */
using System;
using UnityEngine;

public class PositionBindingCombined : MonoBehaviour, ISharedPropertyUser, ARDIHistoryPlayback.IComparisonRenderer
{
    public SharedProperty ComparisonProperty { get { return Prop; } }
    public string PropertyName;
    SharedProperty Prop;
    string PrimaryValue;
    public float xoffset, yoffset, zoffset;

    public bool InvertedY;

    public void PropertyUpdated()
    {
        string Value = Prop.Value;
        if (PrimaryValue != null) Value = PrimaryValue;
        if (Value == "^") return;
        string[] Parts = Value.Split(new char[] { ',' });
        double[] Offsets = new double[3];
        // Parse errors are swallowed, so missing or malformed components stay 0: for "4,5" the
        // third coordinate is 0.
        try
        {
            Offsets[0] = Double.Parse(Parts[0]);
            Offsets[1] = Double.Parse(Parts[1]);
            Offsets[2] = Double.Parse(Parts[2]);

        }
        catch
        {
        }
        // The second and third components are swapped into Unity's y and z, each minus its offset:
        // "1,2,3" with zero offsets gives (1, 3, 2).
        Vector3 Position = new Vector3((float)(Offsets[0] - xoffset), (float)(Offsets[2] - yoffset), (float)(Offsets[1] - zoffset));
        transform.position = Position;
    }

    bool ScanForBase(GameObject G)
    {
        if (G.name == "Base")
        {
            Debug.LogWarning("Moving Asset Base To: "+G.transform.localPosition);
            return true;
        }
        foreach (Transform T in G.transform)
        {
            ScanForBase(T.gameObject);
        }
        return false;
    }

    private void Start()
    {

        Prop = InteractionSystem.Depend(gameObject, this, PropertyName);
        ARDIHistoryPlayback.RegisterComparitor(this);

    }

    private void OnDestroy()
    {
        ARDIHistoryPlayback.UnregisterComparitor(this);
    }

    GameObject Trail = null;
    
    public void RenderPreview(string A, string B)
    {
        PrimaryValue = A;
        MovementTracking3D Motion=null;
        // The trail is created once and reused across previews until RenderCancel destroys it.
        if (Trail == null)
        {
            GameObject tmp = (GameObject)Resources.Load("Prefabs/Trail");
            Trail = GameObject.Instantiate(tmp);
            Trail.name = "Movement Trail for " + gameObject.name;
            Trail.transform.parent = transform;
            Trail.transform.localScale = Vector3.one;
        }
        Motion = Trail.GetComponent<MovementTracking3D>();
        string[] Parts = B.Split(new char[] { ',' });
        double[] Offsets = new double[3];
        try
        {
            Offsets[0] = Double.Parse(Parts[0]);
            Offsets[1] = Double.Parse(Parts[1]);
            Offsets[2] = Double.Parse(Parts[2]);

        }
        catch
        {
        }
        Vector3 Position = new Vector3((float)(Offsets[0] - xoffset), (float)(Offsets[2] - yoffset), (float)(Offsets[1] - zoffset));
        // The trail runs from the current position, stamped two seconds back, to the position
        // parsed from B, stamped now.
        Motion.DataPoints.Add(new MovementTracking3D.SRecord(transform.position, Quaternion.identity, System.DateTime.Now.AddSeconds(-2)));
        Motion.DataPoints.Add(new MovementTracking3D.SRecord(Position, Quaternion.identity, System.DateTime.Now));
        Motion.ChangedPoints();
    }

    public void RenderDetail(string[] Values)
    {
    }

    public void RenderCancel()
    {
        Debug.Log("Cancelling Preview!");
        PrimaryValue=null;
        if (Trail!=null)
        {
            GameObject.Destroy(Trail);
            Trail = null;
        }
    }
}
