/*
 * Base for responses that react to their conditions turning on or off, rather than to direct
 * interaction. Start subscribes to each condition's variable, reports the initial state through
 * StatusChanged, then calls Init. After that, PropertyUpdated calls StatusChanged only when the
 * base readiness check changes its result.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// For Responses That Require Updates Based On Property Changed
public abstract class ComplexResponse : Interaction, ISharedPropertyUser
{
    private bool WasActive;
    public abstract void StatusChanged(bool f);

    /// <summary>
    /// Reports never ready, and Interact does nothing, so derived classes act only through
    /// StatusChanged.
    /// </summary>
    public override bool isReady()
    {
        return false;
    }
    public override void Interact(Interactor I)
    {
    }
    
    public virtual void Init()
    {
    }

    void Start()
    {
        // Setup Updated Requirements
        foreach (InteractionLink L in Conditions)
        {
            L.Prop = InteractionSystem.Depend(gameObject, this, L.Variable);
        }
        if (base.isReady())
        {
            WasActive = true;
            StatusChanged(true);
        }
        else
        {
            WasActive = false;
            StatusChanged(false);
        }
        Init();
    }

    public void PropertyUpdated()
    {
        // While disabled, updates are ignored and WasActive is not refreshed. After re-enabling,
        // the next update compares against the state from before.
        if (!enabled)
        {
            return;
        }
        Debug.Log("Subscribed Property Has Been Updated!");
        if (base.isReady())
        {
            if (!WasActive)
            {
                StatusChanged(true);
            }
            WasActive = true;
        }
        else
        {
            if (WasActive)
            {
                StatusChanged(false);
            }
            WasActive = false;
        }
    }


}
