/*
 * Each frame marks keyboard input as consumed in the core ControlSystem, which is fetched once and
 * cached.
 */
using UnityEngine;

public class KeepKeyboardFocus : MonoBehaviour {
    ControlSystem IS;
    void Update()
    {
        if(IS==null)
        {
            IS = DataCore.GetCore().GetComponent<ControlSystem>();
        }
        IS.Consumed = ControlSystem.ConsumeType.keyboard;
    }
}
