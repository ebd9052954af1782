using UnityEngine;

// On DataCore: the relationship types of the environment and the relationship walker around one target asset.
public class RelationshipDetails : MonoBehaviour
{
    public RelDetail[] Relationships { get; set; } = new RelDetail[0];

    public GameObject Target;

    public int GetIDForName(string Name)
    {
        foreach (RelDetail R in Relationships)
        {
            if (R.Name == Name)
                return R.ID;
        }
        return -1;
    }

    // Shows every relationship of Target.
    public void LoadDetail()
    {
        if (Target == null)
            return;
        GetComponent<RelationshipVis>().ShowRelationships(Target);
    }

    // Moves the walker on to G; Offset shifts the links drawn around it.
    public void RefocusOn(GameObject G, Vector3 Offset)
    {
        RelationshipVis RV = GetComponent<RelationshipVis>();
        RV.BeginRefocus(G);
        RV.Refocus(G);
        foreach (GameObject L in RV.Links)
            L.transform.position += Offset;
        Target = G;
    }

    // Closes the walker; ClearVis also takes the drawn links, labels and fading away.
    public void Close(bool ClearVis)
    {
        if (ClearVis && Target != null)
            GetComponent<RelationshipVis>().Escaped();
        Target = null;
    }

    public void Escaped()
    {
        Close(true);
    }
}
