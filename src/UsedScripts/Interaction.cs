/*
 * Defines conditions on shared properties and a base component that checks them before an
 * interaction may run. Start links each condition to its property by variable name. isReady
 * relinks any property still missing and combines the condition results according to the Action
 * mode. Subclasses supply Interact.
 */
using UnityEngine;

[System.Serializable]
public class InteractionLink
{
    public string Variable;
    public string Value;
    public ComparisonType Comparison;
    public SharedProperty Prop;

    public enum ComparisonType
    {
        equal = 0,
        notequal = 1,
        greater = 2,
        greaterequal = 3,
        less = 4,
        lessequal = 5
    }
}

public abstract class Interaction : MonoBehaviour
{
    public InteractionLink[] Conditions;
    public string Name = "";

    public enum ConditionType
    {
        all = 0,
        any = 1,
        none = 2,
        remaining = 3
    }

    public ConditionType Action;

    public bool OnSelect;
    protected bool Running = false;

    public bool isRunning() {
        return Running;
    }



    public abstract void Interact(Interactor I);

    public void Start()
    {
        if(Conditions != null)
        { 
            for(int i = 0; i < Conditions.Length; i++)
            {
                // A link can fail here; isReady retries any condition whose Prop is still null.
                Conditions[i].Prop = InteractionSystem.Link(gameObject, Conditions[i].Variable);
            }
        }
    }

    public virtual bool isReady()
    {
        if (!enabled) { return false; }
        if (Conditions == null) { return true; }
        if(Conditions.Length == 0) { return true; }

        // Any missing or unmet condition clears GotAny, so it ends true only when every condition
        // was met.
        bool GotAny = true;
        int ConditionMet = 0;
        foreach (InteractionLink C in Conditions)
        {
            bool Met = true;
            if (C.Prop == null)
            {
                C.Prop = InteractionSystem.Link(gameObject, C.Variable);
                if(C.Prop == null)
                {
                    Debug.Log("Unable To Find Property " + C.Variable);
                    // A missing property makes the all mode fail and is not counted as met for the
                    // none mode.
                    GotAny = false;
                    continue;
                }

            }
            // Only the equal comparison is evaluated; a condition with any other Comparison counts
            // as met.
            if (C.Comparison == InteractionLink.ComparisonType.equal && C.Value != C.Prop.Value)
            {
                GotAny = false;
                Met = false;
            }
            if(Action == ConditionType.any) { if (Met) { return true; } }
            if (Met) { ConditionMet++; }
        }
        if(Action == ConditionType.all) { if (GotAny) { return true; } }
        if(Action == ConditionType.none)
        {
            if(ConditionMet == 0)
            {
                return true;
            }
        }
        // The remaining mode, and the any mode with nothing met, fall through to false.
        return false;
    }
}
