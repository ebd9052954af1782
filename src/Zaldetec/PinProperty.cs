/*
 * Pins one shared variable to the pinned UI. property reads as "ID:PropertyName". The first search
 * hit for the ID is scanned for a SharedVariable whose name matches the server's resolved property
 * name.
 */
using UnityEngine;

public class PinProperty : DynamicBehaviour
{
    public string property = "";

    public override Created Apply()
    {
        SharedVariable V = null;
        // Parts[0] must parse as an int, and a second part must be present.
        string[] Parts = property.Split(':');

        SearchIndex.SearchResult[] Feedback = DataCore.GetCore().GetComponent<SearchIndex>().SearchForID(int.Parse(Parts[0]));
        if (Feedback.Length > 0)
        {
            ARDIServer.Prop P = DataCore.GetCore().GetComponent<ARDIServer>().GetPropertyFromName(Parts[1]);
            foreach (SharedVariable S in Feedback[0].GO.GetComponents<SharedVariable>())
            {
                if (S.Name == P.Name)
                {
                    V = S;
                    break;
                }
            }

            if (V != null)
            {
                PinnedUI.Pinnie.AddTag(V, true);
            }
        }

        // Returns an empty Created, since the pin is held by the pinned UI.
        return new Created(null, null);
    }
}
