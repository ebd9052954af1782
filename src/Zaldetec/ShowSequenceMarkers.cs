/*
 * Places numbered markers above assets along a relationship chain. BuildMarkers starts at this
 * object, or at Asset when it is set. It follows forward links of the resolved relationship
 * without revisiting assets. It then puts a tinted, scaled, numbered marker on every Frequency-th
 * asset and registers each marker as an indicator. Apply loads a default prefab when none is
 * assigned.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ShowSequenceMarkers : DynamicBehaviour
{
    private List<GameObject> Sequence = new List<GameObject>();

    public GameObject Marker;
    public int Frequency = 10;
    public string Relationship = "Sequence";
    public int UnfadedLayer = 14;

    public string Asset = "0";
    public string Offset = "0,1,0";
    public string Colour = "0.9,0.05,0.55,0.2";

    private GameObject[] BuildMarkers()
    {
        GameObject Starting = gameObject;
        // An Asset of "" or "0" means the chain starts at this object.
        if (Asset != "" && Asset != "0")
        {
            Starting = GetObjectByARDIID(int.Parse(Asset));
        }
        Sequence.Add(Starting);
        GameObject Current = Starting;

        ARDIServer Server = DataCore.GetCore().GetComponent<ARDIServer>();
        ARDIServer.Rel R = Server.GetRelationshipFromName(Relationship);
        Relationship = R.Name;
        while (Current != null)
        {
            RelatedTo[] Related = Current.GetComponents<RelatedTo>();
            Current = null;

            // Every link is scanned and the last matching unvisited target becomes the next step.
            // The Contains check stops the walk at cycles.
            foreach (RelatedTo i in Related)
            {
                if (i.Relationship == Relationship && Sequence.Contains(i.Target) == false && i.Forwards == true)
                {
                    Sequence.Add(i.Target);
                    Current = i.Target;
                }
            }
        }

        Vector3 MarkerSize = Vector3.one;
        Bounds B = OptimisedEnvBuild.GetRendererBoundsFor(Sequence[0]);
        // Markers are sized from the first asset only, at a third of its extents, then scaled by
        // 2.5 when placed.
        MarkerSize = new Vector3(B.extents.x / 3, B.extents.y / 3, B.extents.z / 3);
        Vector3 MarkerOffset = ParseVector3(Offset);
        Color MarkerColour = ParseColour(Colour);

        List<GameObject> Markers = new List<GameObject>();
        // The first step is Frequency - 1, so labels land on multiples. With Frequency 10, indices
        // 0, 9, 19, 29 are labelled 1, 10, 20, 30. Max keeps the step at least 1.
        for (int i = 0; i < Sequence.Count; i += Mathf.Max(1, (i == 0) ? (Frequency - 1) : Frequency))
        {
            GameObject X = Sequence[i];
            Bounds Bounds = OptimisedEnvBuild.GetRendererBoundsFor(X);
            GameObject Z = Instantiate(Marker);
            Z.transform.SetParent(X.transform, true);
            Z.transform.localScale = MarkerSize * 2.5f;
            // Lifted by 1.2 times the asset's bounds height, measured in the parent's local space.
            Z.transform.localPosition = new Vector3(0, 0 + (Bounds.size.y * 1.2f), 0);
            Z.transform.localRotation = Quaternion.Euler(new Vector3(0, 180, 0));
            Markers.Add(Z);

            TextMesh TM = Z.GetComponentInChildren<TextMesh>();
            if (TM != null) TM.text = (i + 1).ToString();

            Z.GetComponent<MeshRenderer>().material.SetColor("_TintColor", MarkerColour);

            PropertyDisplay.RegisterAs(Z, PropertyDisplay.VisionOption.indicators);
        }

        return Markers.ToArray();
    }

    public override Created Apply()
    {
        if (Marker == null) Marker = Resources.Load<GameObject>("Prefabs/AssetPointer");

        // The markers go in Created's second slot.
        return new Created(null, this.BuildMarkers());
    }
}
