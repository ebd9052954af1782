/*
 * Fades a named asset by a parsed amount through the core FaderSystem and finishes at once,
 * including children unless AndChildren parses false. On cleanup, unless Permanent parses true, it
 * finds the asset again and un-fades it.
 */
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR;
using Random = UnityEngine.Random;

public class fade : ScriptStep {
    public string Target;
    public string Amount = "0.1";
    public string AndChildren = "yes";
    public string Permanent = "true";

	public override void Begin () {
        GameObject TA = VEAssetHierarchy.Find(Target);
        if (TA == null)
		{
			// Reports a minor error and still finishes the step, so no fade is applied.
			AlarmManager.AddError ("Unable to locate asset: " + Target, Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);
            Finished();
			return;
		}
        bool _ac = true;
        if (!ParseBool(AndChildren))
        {
            _ac = false;
        }
        float Amt = float.Parse(Amount);
        DataCore.GetCore ().GetComponent<FaderSystem> ().FadeItem(TA, Amt, _ac, false, 250);
		Finished ();
	}
    public override void Cleanup()
    {
        // The fade is only undone when Permanent is false. The target is looked up again by name
        // and silently skipped if it is gone.
        if (!ParseBool(Permanent))
        {
            GameObject TA = VEAssetHierarchy.Find(Target);
            if (TA == null)
            {
                return;
            }
            bool _ac = true;
            if (!ParseBool(AndChildren))
            {
                _ac = false;
            }
            DataCore.GetCore().GetComponent<FaderSystem>().UnFadeItem(TA, _ac);
        }
    }
}
