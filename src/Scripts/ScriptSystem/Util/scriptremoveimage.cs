/*
 * Script step that destroys the panel with the given Name; if no panel matches, nothing changes.
 */
using UnityEngine;

public class scriptremoveimage : ScriptStep
{
	public string Name;

	public override void Begin()
	{
		base.Begin();
		DynamicPanelHandler.RemovePanel(DynamicPanelHandler.FindPanelByName(Name));
		Finished();
	}
}
