/*
 * Interaction that lists named documents as sub-items when none is selected, and opens the
 * selected document's URL once one is chosen.
 */
using UnityEngine;
using System;

public class Documentation : Interaction
{
    public DocumentationDoc[] Documents;

    public override void Interact(Interactor I)
    {
        if (I.ActiveSubItem == -1)
        {
            foreach (DocumentationDoc D in Documents)
            {
                I.Subs.Add(new InteractionSubItem(D.Name));
            }
        }
        else
        {
            // The sub-item index matches the order in which the documents were added above.
            Application.OpenURL(Documents[I.ActiveSubItem].URL);
        }
    }
}

[Serializable]
public class DocumentationDoc
{
    public string Name;
    public string URL;
}
