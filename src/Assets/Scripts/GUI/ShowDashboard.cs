/*
 * When run, opens a dashboard popup through DataDisplaysManager, passing "Item=" plus ItemID, e.g.
 * "Item=A7".
 */
using UnityEngine;

public class ShowDashboard : FocusOn
{
    public string ItemID;
    public override void Run()
    {
        string Param = "Item=" + ItemID;
        DataCore.GetCore().GetComponent<DataDisplaysManager>().OpenDashboardPopup(Param);
    }
}
