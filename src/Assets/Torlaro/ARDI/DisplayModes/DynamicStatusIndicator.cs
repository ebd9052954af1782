/*
 * Builds a status-icon overlay for this object. It instantiates the StatusDisplay prefab and
 * centres it on the object's bounds, plus an offset turned and scaled by the object's transform.
 * It then registers the overlay in the level's "Image Overlays" group and hands its StatusIcons
 * the property list and owner before activating it.
 */
using UnityEngine;

public class DynamicStatusIndicator : DynamicBehaviour {
    public string properties = "";
    public string offset = "0,0,0";
    public override Created Apply()
    {
        GameObject SamplePlane = (GameObject)Instantiate(Resources.Load("Prefabs/StatusDisplay"));

        SamplePlane.name = gameObject.name + " Status Icons";
        Bounds b = scriptperspective.GetAssetBounds(gameObject);
        SamplePlane.transform.position = b.center;

        SamplePlane.transform.localScale = Vector3.one;
        SamplePlane.transform.localPosition += gameObject.transform.TransformVector(ParseVector3(offset));
        AddAssetToLevel A = SamplePlane.AddComponent<AddAssetToLevel>();
        bool MoveToGroundOnLoad = true;
        bool IgnoreHeight = false;
        A.AddToLevel("Image Overlays", Parent.LevelControl,MoveToGroundOnLoad,IgnoreHeight);
        StatusIcons A1 = SamplePlane.GetComponent<StatusIcons>();
        // StatusIcons.Start reads Code and Parent. An empty string makes it pick every matching
        // display mode that has icons.
        A1.Code = properties;
        A1.Parent = gameObject;
        Internals.Add(A1);
        OnlyActiveWhenEnabled(A1, gameObject);
        SamplePlane.SetActive(true);
        return new Created(Internals.ToArray(), new GameObject[] { SamplePlane });
    }
}
