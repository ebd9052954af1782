/*
 * Finishes at once, then un-fades the named asset through the core FaderSystem, including children
 * unless AndChildren parses false.
 */
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR;
using Random = UnityEngine.Random;

public class unfade : ScriptStep {
    public string Target;
    public string AndChildren = "yes";

	public override void Begin () {
        Finished();
        GameObject TA = VEAssetHierarchy.Find(Target);
        // A missing asset is skipped with no alarm.
        if (TA == null)
        {
			return;
        }
        bool _ac = true;
        if (!ParseBool(AndChildren))
        {
            _ac = false;
        }
        DataCore.GetCore ().GetComponent<FaderSystem> ().UnFadeItem(TA, _ac);
		
	}
}
