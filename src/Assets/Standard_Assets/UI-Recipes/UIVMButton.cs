/*
 * Forwards a press to VisionModeUI, selecting a display mode when VMMode is set, otherwise
 * toggling tree item TreeID.
 */
using UnityEngine;

public class UIVMButton : MonoBehaviour {
	public string VMName="";
	public string VMMode="";
	public string Compare="";
	public VisionModeUI VMUI;
	public int TreeID;

	public void Activate()
	{
		// With TreeID 0 and an empty VMMode, SelectDisplayMode is still called.
		if (TreeID!=0)
		if (VMMode=="")
		{
			Toggle();
			return;
		}

		VMUI.SelectDisplayMode(VMName,VMMode,gameObject,Compare,true);

	}
	public void DeActivate()
	{

	}
	public void Toggle()
	{
		if (VMMode!="")
			VMUI.SelectDisplayMode(VMName,VMMode,gameObject,Compare,true);

		else
			VMUI.ToggleItem(TreeID);
	}
}
