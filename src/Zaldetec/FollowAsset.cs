/*
 * Makes this object track another asset by ID at an offset, optionally copying its rotation. It
 * also marks the followed asset with IgnorePosition.
 */
using UnityEngine;

public class FollowAsset : DynamicBehaviour
{
    public string Asset = "";
    public string Offset = "1,1,1";
    public string ROffset = "0,0,0";
    public string MatchRotation = "0";

    public override Created Apply()
    {
        // Asset must parse as an int.
        GameObject Other = GetObjectByARDIID(int.Parse(Asset));
        Vector3 V3 = ParseVector3(Offset);
        Vector3 R3 = ParseVector3(ROffset);
        FollowPosition FP = null;

        MonoBehaviour[] Original = { FP };
        FP = gameObject.AddComponent<FollowPosition>();
        // The array's slot is filled once the component exists, so Created returns the added
        // FollowPosition.
        Original[0] = FP;

        FP.ROffset = R3;
        FP.Offset = V3;
        FP.ToFollow = Other.transform;
        if (MatchRotation == "1") FP.Rotation = true;
        Internals.Add(Other.AddComponent<IgnorePosition>());
        // Positions the object at once instead of waiting for the next Update.
        FP.Apply();
        return new Created(Original, null);
    }
}
