using UnityEngine;

public class lockrange : ScriptStep
{
    public string minimum = "0";
    public string maximum = "100";

    public override void Begin()
    {

        float Min = float.Parse(minimum);
        float Max = float.Parse(maximum);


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
