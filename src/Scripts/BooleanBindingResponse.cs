/*
 * Writes "1" or "0" to a component property, depending on whether an incoming shared variable cast
 * to int is one of AcceptedValues. Start sets up the binding and tries to resolve the property.
 * Update retries each frame until the property resolves and logs each failure. The first
 * successful lookup pushes an initial value.
 */
using UnityEngine;

public class BooleanBindingResponse : MonoBehaviour, ISharedPropertyUser
{
	public string IncomingProperty;
	public Component Comp;
	public string ComponentProperty;
	public int[] AcceptedValues;
	public bool Formatted = false;
	
	BindingDetail BD;
	SharedProperty Prop;
	
	public void PropertyUpdated()
	{
        SharedVariable SV = Prop as SharedVariable;
        bool valid = false;
		// The cast truncates toward zero, so 2.9 counts as 2.
		int PropVal = (int)SV.AsFloat;

		foreach (int A in AcceptedValues)
		{
			if (PropVal == A)
			{
				valid = true;
				break;
			}
		}

		if (valid == true)
		{
			BD.SetValue("1");
		}
		else
		{
			BD.SetValue("0");
		}
	}

	void Start()
	{
		BD = new BindingDetail();
		BD.Property = ComponentProperty;
		BD.Target = Comp;
		BD.ErrorValue = "0";
		BD.Parent = this;
        
        Prop = InteractionSystem.Depend(this.gameObject, this, IncomingProperty);
		if (Prop != null)
		{
			PropertyUpdated();
		}
	}

	void Update()
	{
        
        if (Prop == null)
        {
            Prop = InteractionSystem.Depend(this.gameObject, this, IncomingProperty);
            if (Prop != null)
            {
                PropertyUpdated();
            }
            else
            {
                Debug.Log("Unable To Find Property " + IncomingProperty);
            }
        }
        
	}
}
