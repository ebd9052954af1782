/*
 * Builds a DynamicPath through a chain of assets linked by a named relationship. Apply first
 * replaces Relationship and BasedOnProperty with the server's resolved names. BuildPath then
 * configures the path from the string fields and walks forward links from StartingAsset, adding
 * one point per asset. It trims points from both ends and spreads percentages evenly along what
 * remains.
 */
using System.Collections.Generic;
using UnityEngine;

public class FollowARelationship : DynamicBehaviour
{
    public string Relationship = "Sequence";
    public string Offset = "0,0,0";
    public string ROffset = "0,0,0";
    public string ConnectorAOffset = "0";
    public string ConnectorBOffset = "0";
    public string OnBadData = "zero";

    public string Minimum = "";
    public string Maximum = "";
    public string BasedOnProperty = "";

    public int StartingAsset = 0;

    public float StartOffset = 0;
    public float EndOffset = 0;

    public bool InvertRotation = false;

    private List<GameObject> Sequence = new List<GameObject>();

    private MonoBehaviour[] BuildPath()
    {
        GameObject Starting = GetObjectByARDIID(StartingAsset);
        Vector3 PositionalOffset = Vector3.zero;

        DynamicPath P = gameObject.AddComponent<DynamicPath>();

        P.PropertyName = BasedOnProperty;

        P.Offset = ParseVector3(Offset);
        P.ROffset = ParseVector3(ROffset);
        P.ConnectorAOffset = ParseInt(ConnectorAOffset, 0);
        P.ConnectorBOffset = ParseInt(ConnectorBOffset, 0);

        // Minimum and Maximum are applied only when non-empty and parseable. Otherwise the
        // DynamicPath keeps its own values.
        if (Minimum != "") {
            try
            {
                P.MinValue = float.Parse(Minimum);
            }
            catch { }
        }
        if (Maximum != "")
        {
            try
            {
                P.MaxValue = float.Parse(Maximum);
            }
            catch { }
        }
        
        // If the start asset isn't found, this returns null after the DynamicPath has already been
        // added and configured.
        if (Starting == null) return null;

        GameObject Ending = null;

        GameObject Current = Starting;
        // Each step follows the first forward RelatedTo on the current asset whose relationship
        // matches and whose target is another asset. The walk stops when no such link exists.
        while (Current != null)
        {
            DynamicPath.Point P1 = new DynamicPath.Point();
            P1.Percentage = 0;
            P1.Position = PositionalOffset;
            P1.RelativeTo = Current;

            P.Points.Add(P1);
            Ending = Current;

            Current = null;
            RelatedTo[] Related = Ending.GetComponents<RelatedTo>();
            foreach (RelatedTo i in Related)
            {
                if (i.Relationship == Relationship && i.Forwards == true)
                {
                    if (i.Target != Ending)
                    {
                        Current = i.Target;
                        break;
                    }
                }
            }
        }

        int Count = P.Points.Count;
        // The offsets are floats, so each loop runs ceiling(offset) times; a StartOffset of 1.5
        // removes 2 points.
        for (int i = 0; i < StartOffset; i++)
        {
            P.Points.RemoveAt(0);
        }

        for (int i = 0; i < EndOffset; i++)
        {
            P.Points.RemoveAt(P.Points.Count - 1);
        }

        Count = P.Points.Count;

        // Points are spaced evenly from 0 to 1; 5 points get 0, 0.25, 0.5, 0.75 and 1.
        for (int i = 0; i < Count; i++)
        {
            P.Points[i].Percentage = i / (Count - 1f);
        }

        Debug.Log("Loaded A Path On " + gameObject.name + " Following A Relationship Through " + Count + " Assets");
        return new MonoBehaviour[] { P };
    }

    public override Created Apply()
    {
        ARDIServer Server = DataCore.GetCore().GetComponent<ARDIServer>();
        ARDIServer.Rel Relation = Server.GetRelationshipFromName(Relationship);
        string ResolvedProperty = ParseProperty(BasedOnProperty);
        ARDIServer.Prop Resolved = Server.GetPropertyFromName(ResolvedProperty);

        // The names are overwritten with the server's own names, so the comparison in BuildPath
        // uses the same form as the RelatedTo components.
        Relationship = Relation.Name;
        BasedOnProperty = Resolved.Name;

        return new Created(BuildPath(), null);
    }
}
