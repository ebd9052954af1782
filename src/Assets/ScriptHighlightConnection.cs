using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Highlights a connection between two assets if it exists.
/// </summary>
public class scripthighlightconnection : ScriptStep
{
    private string Points;
    public string Reverse = "True";
    public string Name = "LinkedPath";
    public string PathColour = "0,1,0";
    public string Direct = "false";

    public string From = "";
    public string To = "";
    public string Relationship = "Location";
    public string FlowRate = "1";

    List<GameObject> PointObjects = new List<GameObject>();
    GameObject BaseObject;
    List<ShowLinkageSmooth.LinkagePoint> Bases = new List<ShowLinkageSmooth.LinkagePoint>();
    List<Workload> WorkingList = new List<Workload>();

    private ShowLinkageSmooth.LinkagePoint First;

    ShowLinkageSmooth Renderer;

    /// <summary>
    /// Helper class just used to sort a collection
    /// </summary>
    class PointProximity : System.IComparable<PointProximity>
    {
        public int Index;
        public float Score;
        public int CompareTo(PointProximity other)
        {
            return Score.CompareTo(other.Score);
        }

        public PointProximity(int index, float score)
        {
            Index = index;
            Score = score;
        }
    }

    /// <summary>
    /// Returns the point on a line closest to the given point
    /// </summary>
    /// <param name="linePnt"></param>
    /// <param name="lineDir"></param>
    /// <param name="pnt"></param>
    /// <returns></returns>
    public static Vector3 NearestPointOnLine(Vector3 linePnt, Vector3 lineDir, Vector3 pnt)
    {
        lineDir.Normalize();//this needs to be a unit vector
        var v = pnt - linePnt;
        var d = Vector3.Dot(v, lineDir);
        return linePnt + lineDir * d;
    }

    /// <summary>
    /// Finds the quared distance from the transform to a given pipe element. Note this doesn't calculate the distance
    /// to a direct point, but the distance to a point on the line if it's between the points
    /// </summary>
    /// <param name="T"></param>
    /// <param name="E"></param>
    /// <returns></returns>
    float FindClosestPoint(Transform T, PipeSystem.PipeSystem_SuperpipeElement E)
    {
        float ClosestDist = float.MaxValue;

        if (E.Children != null)
        {
            foreach (GameObject G in E.Children)
            {
                var Start = G.transform.position;
                var End = E.transform.position;
                var ClosestPoint = NearestPointOnLine(End, (Start - End).normalized, T.position);

                //Out makes inverted x,y and y,z work the same as x,y and y,z
                float delta = float.MaxValue;
                if (Start.x < End.x)
                {
                    if (ClosestPoint.x >= Start.x && ClosestPoint.x <= End.x)
                        delta = (ClosestPoint - T.position).sqrMagnitude;
                }
                else
                {
                    if (ClosestPoint.x >= End.x && ClosestPoint.x <= Start.x)
                        delta = (ClosestPoint - T.position).sqrMagnitude;
                }



                if (delta == float.MaxValue)    //The point was outside of the line. Default to any of the endpoints whichever is nearer
                {
                    delta = (Start - T.position).sqrMagnitude;
                    if (delta < ClosestDist)
                        ClosestDist = delta;

                    delta = (End - T.position).sqrMagnitude;
                    if (delta < ClosestDist)
                        ClosestDist = delta;
                }
                else if (delta < ClosestDist)
                {
                    ClosestDist = delta;
                }
            }
        }

        return ClosestDist;
    }

    /// <summary>
    /// Given an asset check to see if the given pipe leads towards a pipeelement.
    /// </summary>
    /// <param name="?"></param>
    /// <param name="rv"></param>
    /// <returns></returns>
    bool IsAssetInsidePipe(GameObject G, PipeSystem.PipeSystem_SuperpipeElement E)
    {
        if (E.gameObject == G)
            return true;

        //Check connections
        if (E.ConnectedAssetID != null && E.ConnectedAssetID.gameObject == G)
            return true;


        if (E.Children != null)
        {
            foreach (GameObject C in E.Children)
            {
                if (IsAssetInsidePipe(G, C.GetComponent<PipeSystem.PipeSystem_SuperpipeElement>()))
                    return true;
            }
        }

        return false;
    }

    public override void Begin()
    {
        BaseObject = GameObject.CreatePrimitive(PrimitiveType.Cube);
        GameObject DynaBase = GameObject.Find("Dynamic Object Base");

        if (DynaBase != null)
        {
            BaseObject.transform.SetParent(DynaBase.transform);
            BaseObject.AddComponent<ScriptedObject>();
        }
        BaseObject.name = Name;

        First = null;


        if (Relationship == "")
        {
            Finished();
            return;
        }

        GameObject FromObject = VEAssetHierarchy.Find(From);
        GameObject ToObject = VEAssetHierarchy.Find(To);

        if (FromObject == null)
        {
            Debug.LogWarning("Unable to find 'from' asset.");
            Finished();
            return;
        }

        if (ToObject == null)
        {
            Debug.LogWarning("Unable to find 'to' asset.");
            Finished();
            return;
        }


        var FromPipes = PipeSystem.PipeSystem_Superpipe.GetAllPipesFromAsset(FromObject, false);
        var ToPipes = PipeSystem.PipeSystem_Superpipe.GetAllPipesFromAsset(ToObject, false);
        List<PipeSystem.PipeSystem_Superpipe> AllPipes = new List<PipeSystem.PipeSystem_Superpipe>();
        foreach (var P in FromPipes)
        {
            AllPipes.Add(P);
        }
        foreach (var P in ToPipes)
        {
            AllPipes.Add(P);
        }

        //Find connections between the points, preferring pipes where the assets are directly connected to
        //from and to ends

        PipeSystem.PipeSystem_Superpipe Chosen = null;
        foreach (var RV in AllPipes)
        {
            if (RV.Relationship != Relationship) //If we're looking for affiliation, don't try location
                continue;

            var rv = RV;
            if (rv.ConnectedAsset == FromObject && IsAssetInsidePipe(ToObject, rv.SuperBaseElement))
                Chosen = RV;

            if (rv.ConnectedAsset == ToObject && IsAssetInsidePipe(FromObject, rv.SuperBaseElement))
                Chosen = RV;
        }

        //We havent found a route going from the root of one node to the root of the other
        //Find a pipe system that one is inside the other and is nearest
        if (Chosen == null)
        {
            List<PointProximity> Proximities = new List<PointProximity>();
            int index = -1;
            foreach (var RV in AllPipes)    //for each pipe
            {
                index++;

                if (RV.Relationship != Relationship) //If we're looking for affiliation, don't try location
                    continue;

                float Distance = float.MaxValue;
                if (RV.gameObject == ToObject)   //If it's to.. from something
                {
                    Distance = FindClosestPoint(FromObject.transform, RV.SuperBaseElement);
                }
                else    //from something in to
                {
                    Distance = FindClosestPoint(ToObject.transform, RV.SuperBaseElement);
                }

                Proximities.Add(new PointProximity(index, Distance));
            }

            //Sort the list by score
            if (Proximities.Count > 0)
            {
                Proximities.Sort();
                Chosen = AllPipes[Proximities[0].Index];
            }
        }


        if (Chosen == null)
        {
            Debug.LogWarning("Unable to find pipework/connection between given points");
            Finished();
            return;
        }

        //Link the position from the first point
        var NextPoint = new ShowLinkageSmooth.LinkagePoint();
        NextPoint.position = Chosen.SuperBaseElement.transform.position;
        Bases.Add(NextPoint);
        if (First == null)
            First = NextPoint;

        var Workload1 = new Workload();
        Workload1.P = NextPoint;
        Workload1.Element = Chosen.SuperBaseElement;
        WorkingList.Add(Workload1);

        Workload Workload2 = null;



        BaseObject.transform.position = Vector3.zero;
        BaseObject.transform.SetParent(Workload1.Element.transform.parent, true);
        if (ParseBool(Direct))
        {
            //find the route through the chosen pipe to the asset at its far end
            Vector3[] RouteBack = null;
            if (Chosen.ConnectedAsset == ToObject)
                RouteBack = Chosen.FindRouteTo(FromObject);
            else
                RouteBack = Chosen.FindRouteTo(ToObject);

            foreach (Vector3 I in RouteBack)
            {
                NextPoint.Children = new ShowLinkageSmooth.LinkagePoint[1];
                var NP = new ShowLinkageSmooth.LinkagePoint();
                NP.Parent = NextPoint;
                NP.position = I;
                NP.rotation = Quaternion.identity;
                NextPoint.Children[0] = NP;
                NextPoint = NP;
            }
        }
        else
        {
            while (WorkingList.Count > 0)
            {
                int WorkingIndex = WorkingList.Count - 1;
                Workload2 = WorkingList[WorkingIndex];
                WorkingList.RemoveAt(WorkingIndex);

                if (Workload2.Element.Children != null)
                {
                    Workload2.P.Children = new ShowLinkageSmooth.LinkagePoint[Workload2.Element.Children.Count];

                    if (Workload2.Element.Children != null)
                        for (int n = 0; n < Workload2.Element.Children.Count; n++)
                        {
                            NextPoint = new ShowLinkageSmooth.LinkagePoint();
                            NextPoint.Parent = Workload2.P;
                            NextPoint.position = Workload2.Element.Children[n].transform.position;
                            NextPoint.rotation = Quaternion.identity;
                            Workload2.P.Children[n] = NextPoint;
                            var NewWorkload = new Workload();

                            NewWorkload.Element = Workload2.Element.Children[n].GetComponent<PipeSystem.PipeSystem_SuperpipeElement>();
                            NewWorkload.P = NextPoint;
                            WorkingList.Insert(WorkingIndex, NewWorkload);
                        }
                }
            }
        }

        var SLS = BaseObject.AddComponent<ShowLinkageSmooth>();
        SLS.BaseElement = First;
        SLS.UpdateNeeded = true;

        SLS.Faces = 6;  //number of sides
        SLS.Radius = Workload1.Element.Radius * 0.45f;
        SLS.Capped = false;
        SLS.TerminationPoint = DataCore.GetCore().GetComponent<RelationshipVis>().TerminationMesh;
        SLS.OriginPoint = DataCore.GetCore().GetComponent<RelationshipVis>().OriginMesh;
        SLS.PointMaterial = DataCore.GetCore().GetComponent<RelationshipVis>().PointMaterial;
        SLS.Label = false;
        SLS.TexOffset = PointObjects.Count * 0.1f;
        SLS.Generate();
        SLS.ReverseDirection = ParseBool(Reverse);


        BaseObject.GetComponent<MeshRenderer>().material = DataCore.GetCore().GetComponent<RelationshipVis>().LineMaterial;

        //Colour the cylinder

        string[] colors = PathColour.Split(',');
        var colourise = BaseObject.AddComponent<Colourise>();
        colourise.ShaderProperty = "_Color";
        colourise.Colour = new Color(float.Parse(colors[0]), float.Parse(colors[1]), float.Parse(colors[2]));


        Finished();
    }

    private class Workload
    {
        public ShowLinkageSmooth.LinkagePoint P;
        public PipeSystem.PipeSystem_SuperpipeElement Element;
    }

    public override void Cleanup()
    {
        Destroy(BaseObject);
        base.Cleanup();
    }
}
