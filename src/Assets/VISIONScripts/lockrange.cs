/*
 * Parses minimum and maximum as invariant-culture floats and locks the display range to them. The
 * step finishes only when a DisplayModeBase is found on the core.
 */
using UnityEngine;

public class lockrange : ScriptStep
{
    public string minimum = "0";
    public string maximum = "100";

    public override void Begin()
    {

        float Min = float.Parse(minimum, System.Globalization.CultureInfo.InvariantCulture);
        float Max = float.Parse(maximum, System.Globalization.CultureInfo.InvariantCulture);


        DisplayModeBase DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
        if (DMB == null)
        {
            Debug.Log("Display Mode Base Not Found");
            return;
        }

        DMB.LockRange(Min, Max);

        Finished();

    }

}
