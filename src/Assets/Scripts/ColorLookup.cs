/*
 * Subscribes to the variable at Start, then paints once straight away so the row is coloured
 * before any change arrives; each later change calls PropertyUpdated, and OnDestroy drops the
 * subscription.
 */
using UnityEngine;
using UnityEngine.UI;

// Colours a status row's Circle by the status variable's value, through the colour table of the status property.
public class ColorLookup : MonoBehaviour, ISharedPropertyUser
{
    public string PropertyName;
    public SharedVariable Var;
    public Image Circle;
    public ColourLookupTable Tab;

    void Start()
    {
        if (Var != null)
        {
            Var.Depend(gameObject, this);
        }
        PropertyUpdated();
    }

    public void PropertyUpdated()
    {
        if (Var == null || Circle == null || Tab == null)
        {
            return;
        }
        try
        {
            // The value is truncated to an int key, so 2.7 looks up entry 2; a key missing from
            // the table is logged and the circle keeps its previous colour.
            Circle.color = Tab.Get((int)Var.GetNumeric());
        }
        catch (System.Collections.Generic.KeyNotFoundException)
        {
            Debug.LogWarning("No colour for " + PropertyName + " = " + Var.Value);
        }
    }

    void OnDestroy()
    {
        if (Var != null)
        {
            Var.Unsubscribe(this);
        }
    }
}
