/*
 * Each interaction flips State and sets every listed behaviour's enabled flag to match. It then
 * renames the interaction to the action the next interaction will take.
 */
using System;
using UnityEngine;

public class ToggleEffects : Interaction {

    public Boolean State = false;

    public MonoBehaviour[] Behaviours;

    public String OnName = "Turn On";
    public String OffName = "Turn Off";

    public override void Interact(Interactor I)
    {
        if(State == false)
        {
            State = true;
        }
        else
        {
            State = false;
        }

        foreach(MonoBehaviour M in Behaviours)
        {
            M.enabled = State;
        }

        if(State == false)
        {
            Name = OnName;
        }
        else
        {
            Name = OffName;
        }
    }
}
