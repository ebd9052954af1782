/*
 * Writes ValueIfTrue to a shared property when every condition's variable equals its expected
 * value; otherwise it writes ValueIfFalse if SetIfFalse is on. Start connects the output and
 * subscribes to each input.
 */
using UnityEngine;

public class CalculatedSharedProperty : MonoBehaviour, ISharedPropertyUser
{
    // Sets A Given Property If Conditions Are Met.
    public BasicCondition[] Conditions;
    public string VariableName = "";
    public string ValueIfTrue = "";
    public string ValueIfFalse = "";
    public bool SetIfFalse = true;
    private SharedProperty Prop;

    void Start()
    {
        Prop = InteractionSystem.Connect(gameObject, VariableName);
        for (int i = 0; i < Conditions.Length; i++)
        {
            Conditions[i].Property = InteractionSystem.Depend(gameObject, this, Conditions[i].Variable);

        }
    }

    public void PropertyUpdated()
    {
        if (Conditions != null)
        {
            bool foundFalse = false;
            // Stops at the first mismatch. An empty array counts as all matching, so ValueIfTrue
            // is written.
            foreach (BasicCondition C in Conditions)
            {
                if (C.Property.Value != C.Value)
                {
                    foundFalse = true;
                    break;
                }
            }
            if (foundFalse == false)
            {
                Prop.Set(ValueIfTrue, true);
            }
            else
            {

                if (SetIfFalse)
                {
                    Prop.Set(ValueIfFalse, true);
                }
            }

        }
    }

}
