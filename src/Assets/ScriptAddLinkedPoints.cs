/*
 * Builds a coloured tube along a user-given chain of points when the step begins. Begin splits
 * Points on spaces and turns each entry into a world position, either an x,y,z triple converted
 * from ARDI coordinates or the position of a named asset. It links these into a single-child chain
 * of LinkagePoints rooted at First. That chain is handed to a ShowLinkageSmooth on a new cube
 * object, which then gets the line material and the PathColor colour. Cleanup destroys the cube
 * created by Begin.
 */
using UnityEngine;
using System.Collections.Generic;

public class scriptaddlinkedpoints : ScriptStep
{
    /// <summary>
    /// Space-separated entries, each either an x,y,z triple in ARDI coordinates or an asset name;
    /// for example "0,0,0 1,0,2" gives a two-point path.
    /// </summary>
    public string Points;
    public string Reverse = "True";
    public string Name = "LinkedPath";
    /// <summary>
    /// Comma-separated red, green and blue floats, parsed at the end of Begin; the default is pure
    /// green.
    /// </summary>
    public string PathColor = "0,1,0";
    List<GameObject> PointObjects = new List<GameObject>();

    GameObject BaseObject;
    public override void Begin()
    {
        // The primitive supplies the MeshRenderer whose material is replaced later, and it also
        // carries the ShowLinkageSmooth and Colourise components added below.
        BaseObject = GameObject.CreatePrimitive(PrimitiveType.Cube);
        GameObject DynaBase = GameObject.Find("Dynamic Object Base");

        if ( DynaBase != null)
        {
            BaseObject.transform.SetParent(DynaBase.transform);
            BaseObject.AddComponent<ScriptedObject>();
        }
        BaseObject.name = Name;

        First = null;
        ShowLinkageSmooth.LinkagePoint LastPoint = null;


        //Points are given in ARDI coords, so swap the Y and Z coordinates, and then convert from ARDI unit scale to Unity unit scale.
        string[] PNTS = Points.Split(' ');
        
        foreach (string Pnt in PNTS)
        {
            string[] parts = Pnt.Split(',');

            // An entry without exactly three comma parts is treated as an asset name, and a failed
            // lookup aborts the whole step.
            if (parts.Length != 3) //It's not an xyz coordinate. Attempt to resolve it as an asset tagged with '!<pointtag>'
            {
                if (VEAssetHierarchy.Find(Pnt) == null)
                {
                    Debug.LogError("Error: point is not proper x,y,z format");
                    AlarmManager.AddError("Error: point is not proper x,y,z format", Color.red);

                    //Destroy all of the pipe points
                    foreach (GameObject G in PointObjects)
                        GameObject.Destroy(G);
                    PointObjects.Clear();

                    Finished();
                    return;
                }
            }

            Vector3 P;
            if (parts.Length != 3)
                P = VEAssetHierarchy.Find(Pnt).transform.position;
            else
                P = EnvironmentConstraints.ARDIToUnity(new Vector3(float.Parse(parts[0]), float.Parse(parts[1]), float.Parse(parts[2])));

            var LP = new ShowLinkageSmooth.LinkagePoint();
            LP.position = P;
            LP.rotation = BaseObject.transform.rotation;

            // The first resolved point becomes the root handed to ShowLinkageSmooth as
            // BaseElement.
            if (First == null) //Store the first
            {
                First = LP;
            }

            // Each new point becomes the only child of the previous one, so the path never
            // branches and the last point has no Children array.
            if (LastPoint != null)
            {
                LP.Parent = LastPoint;
                LastPoint.Children = new ShowLinkageSmooth.LinkagePoint[1];
                LastPoint.Children[0] = LP;
            }
            LastPoint = LP;
        }

        var SLS = BaseObject.AddComponent<ShowLinkageSmooth>();
        SLS.BaseElement = First;
        SLS.UpdateNeeded = true;

        SLS.Faces = 6;  //number of sides
        SLS.Radius = 0.075f;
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

        string[] colors = PathColor.Split(',');
        var colourise = BaseObject.AddComponent<Colourise>();
        colourise.ShaderProperty = "_Color";
        // PathColor needs at least three comma parts, since parts 0 to 2 are read directly.
        colourise.Colour = new Color(float.Parse(colors[0]), float.Parse(colors[1]), float.Parse(colors[2]));

        
        Finished();
    }


    /// <summary>
    /// Root of the chain built in Begin, reset to null at the start of every Begin.
    /// </summary>
    ShowLinkageSmooth.LinkagePoint First;

    public override void Cleanup()
    {
        // Destroying the cube also removes its ShowLinkageSmooth and Colourise components along
        // with it.
        Destroy(BaseObject);
        base.Cleanup();
    }
}
