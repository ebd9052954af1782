/*
 * Prepare deletes the buttons from the last call, keeping only the template, then clones one
 * button for each distinct Relationship name among G's RelatedTo components. Each button calls
 * ShowRelationship on the RelationshipVis found on DataCore.
 */
using UnityEngine;
using UnityEngine.UI;

// The side list of an asset's relationships: one button per relationship type, showing it when clicked.
public class RelationshipList : MonoBehaviour
{
    public GameObject ButtonTemplate;

    public void Prepare(GameObject G)
    {
        Transform P = ButtonTemplate.transform.parent;
        for (int i = P.childCount - 1; i >= 0; i--)
        {
            // The template is kept because every new button is cloned from it.
            if (P.GetChild(i).gameObject != ButtonTemplate)
                Destroy(P.GetChild(i).gameObject);
        }

        RelationshipVis RV = DataCore.GetCore().GetComponent<RelationshipVis>();
        System.Collections.Generic.List<string> Done = new System.Collections.Generic.List<string>();
        foreach (RelatedTo R in G.GetComponents<RelatedTo>())
        {
            // Several RelatedTo components with the same type still give one button.
            if (Done.Contains(R.Relationship))
                continue;
            Done.Add(R.Relationship);

            string Name = R.Relationship;
            GameObject B = Instantiate<GameObject>(ButtonTemplate);
            B.transform.SetParent(P, false);
            B.name = Name;
            B.SetActive(true);
            Text T = B.GetComponentInChildren<Text>();
            if (T != null)
                T.text = Name;
            // Name and G are captured per iteration, so each button shows its own type.
            B.GetComponentInChildren<Button>().onClick.AddListener(delegate { RV.ShowRelationship(G, Name); });
        }
        // The clones were activated one by one above, so hiding the template leaves them shown.
        ButtonTemplate.SetActive(false);
    }
}
