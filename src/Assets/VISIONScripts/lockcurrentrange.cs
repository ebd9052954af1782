/*
 * Script step that locks the display mode range on the core object's DisplayModeBase, then
 * finishes; without that component it only logs.
 */
using UnityEngine;
using System;

public class lockcurrentrange : ScriptStep
{

    public override void Begin()
    {


        DisplayModeBase DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
        if (DMB == null)
        {
            Debug.Log("Display Mode Base Not Found");
            return;
        }

        DMB.LockCurrentRange();
        Debug.Log("Locking Display Mode Range!");



        Finished();

    }

}
