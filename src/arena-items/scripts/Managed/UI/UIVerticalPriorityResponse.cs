/*
 * Keeps this object's priority in a UIVerticalManager in step with a shared property: any value
 * other than "0" raises priority and shows it, while "0" only lowers priority.
 */
using UnityEngine;
public class UIVerticalPriorityResponse : MonoBehaviour, ISharedPropertyUser
{
    public UIVerticalManager Manager;
    public string PropertyName;
    SharedProperty SP;

    // Start is called before the first frame update
    void Start()
    {
        SP = InteractionSystem.DependAlways(gameObject, this, PropertyName);
        PropertyUpdated();
    }

    // Update is called once per frame
    void Update()
    {
        // Retries the dependency each frame until it is obtained, then applies its value once.
        if (SP == null)
        {
            SP=InteractionSystem.DependAlways(gameObject, this, PropertyName);
            PropertyUpdated();
        }
    }

    public void PropertyUpdated()
    {
        // Exceptions, such as reading Value while SP is null, are swallowed and leave the manager
        // unchanged.
        try
        {
            if (SP.Value != "0")
            {
                Manager.SetPriority(gameObject, true);
                Manager.Show(gameObject);
            }
            else
            {
                Manager.SetPriority(gameObject, false);
            }
        }
        catch
        {
        }
    }
}
