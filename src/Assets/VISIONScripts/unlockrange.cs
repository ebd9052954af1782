/*
 * Script step that puts the core DisplayModeBase back on automatic ranging and finishes; if the
 * component is absent, it logs and returns.
 */
using UnityEngine;
using System;

public class unlockrange : ScriptStep
{

    public override void Begin()
    {

        DisplayModeBase DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
        if (DMB == null)
        {
            Debug.Log("Display Mode Base Not Found");
            return;
        }

        DMB.AutoRange();
        Debug.Log("Unlocking Display Mode Range!");

        Finished();

    }

}
