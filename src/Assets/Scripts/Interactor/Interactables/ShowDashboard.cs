/*
 * Interaction that opens the server's /dashboard/ItemID page through Application.OpenURL and
 * clears Running.
 */
using UnityEngine;

public class ShowDashboard : Interaction
{
    public string ItemID = "0";

    public override void Interact(Interactor I)
    {
        Application.OpenURL(DataCore.GetCore().GetComponent<ARDIServer>().FullURL + "/dashboard/" + ItemID);
        Running = false;
    }
}
