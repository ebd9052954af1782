using UnityEngine;
using UnityEngine.UI;

// Keeps a UI Text showing a live variable (with its format), after a Prefix, in the info panel's value rows.
public class TextUIUpdateResponse : MonoBehaviour, ISharedPropertyUser
{
    public string Prefix;
    public Text ToUpdate;

    SharedVariable Var;

    public void SetProperty(SharedVariable V)
    {
        Var = V;
        Var.Depend(gameObject, this);
        PropertyUpdated();
    }

    public void PropertyUpdated()
    {
        if (Var != null && ToUpdate != null)
        {
            ToUpdate.text = Prefix + Var.AsString();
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
