/*
 * Translates an incoming shared property into a component property through a table of integer
 * ranges. Start wires up the target binding and a late dependency, and PropertyUpdated does the
 * mapping.
 */
using UnityEngine;
using System;

public class BindingEnumResponse : MonoBehaviour, ISharedPropertyUser
{
	[Serializable]
	public class BindInfo
	{
		public int InValueMin;
		public int InValueMax;
		public float OutputValue;

		public BindInfo(int st, int en, float outval)
		{
			InValueMin = st;
			InValueMax = en;
			OutputValue = outval;
		}
	};

	public BindInfo[] Bindings;


	public string IncomingProperty;
	public Component Comp;
	public string ComponentProperty;

	BindingDetail BD;
	LatePropertyBinding PB;

	public void PropertyUpdated()
	{
		float Incoming = PB.Prop.AsFloat;
		// A NaN value leaves the component untouched.
		if (Single.IsNaN(Incoming))
		{
			return;
		}

		// The first matching range wins and bounds are inclusive; a value no range covers is
		// written unchanged, so 7 with only 0..5 gives "7".
		foreach (BindInfo B in Bindings)
		{
			if (Incoming >= B.InValueMin && Incoming <= B.InValueMax)
			{
				Incoming = B.OutputValue;
				break;
			}
		}


		BD.SetValue(Incoming.ToString());
	}

	void Start()
	{
		BD = new BindingDetail();
		BD.Property = ComponentProperty;
		BD.Target = Comp;
		BD.ErrorValue = "0";
		BD.Parent = this;

		PB = InteractionSystem.DependLate(this.gameObject, this, IncomingProperty, false);
		if (PB.OK == true)
		{
			PropertyUpdated();
		}
	}
}
