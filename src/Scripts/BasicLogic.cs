/*
 * Sets a shared property according to how many of its conditions match. Start connects to the
 * output variable and subscribes to each condition's variable. Every update then reevaluates all
 * conditions under the chosen Expression and writes ValueIfTrue or ValueIfFalse.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One test: the name of the watched variable, the string it must equal, and the property handle
/// that Start fills in.
/// </summary>
[System.Serializable]
public class BasicCondition
{
    public string Variable;
    public string Value;
    public SharedProperty Property;
    public BasicCondition()
    {
    }
}

public class BasicLogic : MonoBehaviour, ISharedPropertyUser
{
    public BasicCondition[] Conditions;
    public enum Expression { and, or, nor, xor };
    public Expression Comparison;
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
            // One pass sets three flags: isAnd stays true only if all conditions match, foundTrue
            // becomes true if any match, and isNor stays true only if none match. With no
            // conditions, and and nor come out true, while or and xor come out false.
            bool foundTrue = false;
            bool isAnd = true;
            bool isNor = true;
            bool wasTrue = false;
            foreach (BasicCondition C in Conditions)
            {
                if (C.Property.Value != C.Value)
                {
                    isAnd = false;
                }
                else
                {
                    foundTrue = true;
                    isNor = false;
                }
            }
            switch (Comparison)
            {
                case Expression.and:
                    if (isAnd)
                    {
                        wasTrue = true;
                    }
                    break;
                case Expression.or:
                    if (foundTrue)
                    {
                        wasTrue = true;
                    }
                    break;
                case Expression.nor:
                    if (isNor)
                    {
                        wasTrue = true;
                    }
                    break;
                case Expression.xor:
                    // True when some but not all conditions match. For example, with three
                    // conditions and two matching, and and nor are false while or and xor are
                    // true.
                    if (foundTrue && !isAnd)
                    {
                        wasTrue = true;
                    }
                    break;

            }
            if (wasTrue)
            {
                Prop.Set(ValueIfTrue, true);
            }
            else
            {

                // With SetIfFalse off, a false result leaves the property at its previous value.
                if (SetIfFalse)
                {
                    Prop.Set(ValueIfFalse, true);
                }
            }

        }
    }
}
