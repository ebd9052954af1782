/*
 * Enables the linked Scenario component when off, then initializes it.
 */
using UnityEngine;

public class BeginTutorial : MonoBehaviour {

    public Scenario Tut;

    public void Begin()
    {
        if(Tut.enabled == false)
        {
            Tut.enabled = true;
        }
        Tut.Initialize();
    }

}
