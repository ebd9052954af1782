/*
 * Each frame while enabled, a ray from this camera through the mouse moves ToRelocate to the
 * nearest hit not on the asset itself. A left click starts a coroutine that posts its transform to
 * the server and then switches this component off.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Relocates an asset (EditorMode's Relocate tool): while enabled the asset follows the mouse over the scene;
/// a left click drops it there and saves the new location of ARDIID to the server.
/// </summary>
public class AssetPlacementUI : MonoBehaviour
{
    public int ARDIID;
    public GameObject ToRelocate;

    void Update()
    {
        if (ToRelocate == null) return;

        RaycastHit Hit;
        Ray R = GetComponent<Camera>().ScreenPointToRay(Input.mousePosition);
        RaycastHit[] Hits = Physics.RaycastAll(R);
        // RaycastAll gives hits in no set order, so they are sorted by distance to take the
        // nearest first.
        System.Array.Sort(Hits, (a, b) => a.distance.CompareTo(b.distance));
        foreach (RaycastHit H in Hits)
        {
            // Hits on the asset's own colliders are skipped; otherwise it would land on itself and
            // creep toward the camera each frame.
            if (H.transform.IsChildOf(ToRelocate.transform)) continue;
            Hit = H;
            ToRelocate.transform.position = Hit.point;
            break;
        }

        if (Input.GetMouseButtonDown(0))
        {
            StartCoroutine(SavePosition(ARDIID, ToRelocate.transform));
            ToRelocate = null;
            // Disabling the component does not stop the coroutine just started, so the save still
            // completes.
            this.enabled = false;
        }
    }

    IEnumerator SavePosition(int id, Transform T)
    {
        ARDIServer ARDI = DataCore.GetCore().GetComponent<ARDIServer>();
        WWWForm Form = new WWWForm();
        Form.AddField("id", id);
        // Local values are sent, so they are relative to the asset's parent.
        Form.AddField("position", DynamicObjectPlacement.FormatValues(T.localPosition.x, T.localPosition.y, T.localPosition.z));
        // The rotation is sent as its four quaternion components, not as Euler angles.
        Form.AddField("rotation", DynamicObjectPlacement.FormatValues(T.localRotation.x, T.localRotation.y, T.localRotation.z, T.localRotation.w));
        Form.AddField("scale", DynamicObjectPlacement.FormatValues(T.localScale.x, T.localScale.y, T.localScale.z));
        Form.AddField("authcode", ARDI.AuthCode);
        WWW webby = new WWW(ARDI.FullURL + "/api/setlocation", Form);
        yield return webby;
        Debug.Log("Saved Item Position - " + webby.text);
    }

    /// <summary>
    /// Drops the first and last character, e.g. "(1,2)" becomes "1,2"; a string shorter than two
    /// characters throws.
    /// </summary>
    string Shave(string S)
    {
        return S.Substring(1, S.Length - 2);
    }
}
