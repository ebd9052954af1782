using ARDI;
using UnityEngine;

public class FocusOnDynamic : Interaction
{
    public override void Interact(Interactor I)
    {
        string ScriptCamFocus = "<script><scriptperspective target=\"*" + gameObject.name + "\" angle=\"auto\"/>";

        ScriptCamFocus += "<block/></script>";
        Debug.Log("Running " + ScriptCamFocus);
        ScriptSystem2.Run(gameObject, ScriptCamFocus, "");

        DynamicLayoutManager dLayout = DataCore.GetCore().GetComponent<DynamicLayoutManager>();

        Debug.Log("Dynamic Layout Focus On");

        // Get the ID of the object if one exists
        Identity i = gameObject.GetComponent<Identity>();
        if (i != null) {
            // Inform the layout manager the ID of the object to be focussed on
            dLayout.FocusOn(i.ARDIID, "");
        }

        Running = false;
    }

    public override bool isReady()
    {
        return true;
    }
}
