/*
 * Base component with empty virtual Apply and Unapply hooks for subclasses to override.
 */
using UnityEngine;

public class VisionModeEffect : MonoBehaviour
{
    

    public virtual void Apply()
    {

    }

    public virtual void Unapply()
    {

    }
}
