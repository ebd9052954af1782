/*
 * Drives two bools on this object's Animator from the shared property named by PropertyName.
 * BooleanName is true for any value other than empty or "0". UnknownName is true only when the
 * value is "^". The lookup is retried in Start, in Update and in PropertyUpdated until it returns
 * a property.
 */
using UnityEngine;

public class BooleanAnimationResponse : MonoBehaviour, ISharedPropertyUser
{
    public string PropertyName;
    public string BooleanName;
    public string UnknownName = "Unknown";

    SharedProperty SP;

    void Start()
    {
        SP = InteractionSystem.DependAlways(gameObject, this, PropertyName);
        PropertyUpdated();        
    }

    // Update is called once per frame
    void Update()
    {
        // Each frame, retries the lookup until it returns non-null, then applies the current value
        // once.
        if(SP==null)
        {
            SP = InteractionSystem.DependAlways(gameObject, this, PropertyName);
            PropertyUpdated();            
        }
    }

    public void PropertyUpdated()
    {
        if (PropertyName == null)
            return;

        if (PropertyName == "")
			return;
			
        Animator target = GetComponent<Animator>();
		if(target==null)
			return;
		
        bool target_state = false;
		
        if (SP == null)
            SP = InteractionSystem.DependAlways(gameObject, this, PropertyName);
		
		if(SP!=null)
		{
        
			// FIXED: Bug 1/1/2020 - Proper boolean transform to allow for float results.
			if (SP.Value != "" && SP.Value != "0")
				target_state = true;
            target.SetBool(BooleanName, target_state);
        
			// "^" also sets BooleanName true, because it is neither empty nor "0"; UnknownName
			// marks that case on its own.
			if(SP.Value=="^")
			{
				target.SetBool(UnknownName, true);
			} else
			{
				target.SetBool(UnknownName, false);
			}
		}
	}

    /// <summary>
    /// OnEnable can run before Start, while SP is still null, so PropertyUpdated attempts the
    /// lookup itself.
    /// </summary>
    void OnEnable()
    {
        PropertyUpdated();
    }
}
