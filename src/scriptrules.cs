/*
 * Shows or hides the "Plant Rules" object (only On "yes" shows it), caching it statically because
 * GameObject.Find cannot find inactive objects.
 */
using UnityEngine;
using UnityEngine.UI;
using static ScriptSystem2;

public class rulesystem : ScriptStep {

	public string On = "yes";

	private static GameObject knownRuleObj;
	
	public override void Begin(){

		GameObject ruleObj = GameObject.Find ("Plant Rules");
		if (ruleObj != null) knownRuleObj = ruleObj; else ruleObj = knownRuleObj;
		if (ruleObj != null) 
		{
			if(On == "yes"){
				ruleObj.active = true;
			}
			else{
				ruleObj.active = false;
			}
		}


		Finished ();
	}
}
