/*
 * Script step that turns indicators on when On is exactly "yes" and turns them off for any other
 * value.
 */
using UnityEngine;

public class indicators : ScriptStep
{
	
	DisplayModeBase Bs;
	
	public string On = "yes";
		
	
	public override void Begin()
	{
		if(On == "yes")
		{
			IndicatorVis.On();
		}
		else
		{
			IndicatorVis.Off();
		}
		
		
		Finished();
	}
}
