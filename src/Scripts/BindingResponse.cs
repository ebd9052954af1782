/*
 * Pushes a shared variable into a named property of a chosen component through a BindingDetail.
 * Start builds the BindingDetail and registers a late dependency. PropertyUpdated resolves the
 * variable on first use, then writes a formatted, copied, offset-and-scaled or range-mapped value.
 * In error mode it writes Alpha only when the value is "^". Setting Rebind re-resolves the
 * dependency in the next Update.
 */
using UnityEngine;

public class BindingResponse : MonoBehaviour, ISharedPropertyUser
{

	public enum BindingMode
	{
		copy,
		direct,
		range,
		error
	}
	public BindingMode Mode = BindingMode.direct;

	string ErrorValue = "^";

	public string IncomingProperty;
	public Component Comp;
	public string ComponentProperty;
	public bool Formatted = false;
	public bool Rebind = false;




	public float Alpha;
	public float Beta;
	float Delta;



	BindingDetail BD;
	LatePropertyBinding Prop;

	SharedVariable SV = null;


	public void PropertyUpdated()
	{
		if (SV == null)
		{
			// The cached variable is reused until a rebind clears it.
			SV = (SharedVariable)Prop.Prop;
		}


		if (SV.Value == "^")
		{
			if (Mode == BindingMode.error)
			{
				BD.SetValue(Alpha.ToString());
			}
			else
			{
				if (ErrorValue != "^")
				{
					BD.SetValue(ErrorValue);
				}
			}
		}
		else
		{


			if (Mode == BindingMode.error)
			{
				return;
			}
			// Formatted output takes precedence over every non-error mode.
			if (Formatted == true)
			{
				BD.SetValue(SV.AsString());
				return;
			}

			if (Mode == BindingMode.copy)
			{
				BD.SetValue(SV.Value);
				return;
			}
			if (Mode == BindingMode.direct)
			{
				// The defaults Alpha 0 and Beta 1 pass the raw text through. Otherwise the value
				// is (v + Alpha) × Beta: 10 with Alpha 2 and Beta 3 gives 36.
				if (Alpha == 0 && Beta == 1)
				{
					BD.SetValue(SV.Value);
					return;
				}
				BD.SetValue(((SV.AsFloat + Alpha) * Beta).ToString());
				return;
			}
			if (Mode == BindingMode.range)
			{
				// Maps Minimum..Maximum onto Alpha..Beta. Example: range 0–100, value 25, Alpha 10
				// and Beta 20 give 12.5.
				float Progress = (SV.AsFloat - SV.Minimum) / (SV.Maximum - SV.Minimum);
				BD.SetValue((Alpha + (Beta - Alpha) * Progress).ToString());
				return;
			}
		}

	}

	void Start()
	{

		BD = new BindingDetail();
		BD.Property = ComponentProperty;
		BD.Target = Comp;
		BD.ErrorValue = "0";
		BD.Parent = this;
		Delta = Beta - Alpha;


		// The final false is passed through to DependLate.
		Prop = InteractionSystem.DependLate(this.gameObject, this, IncomingProperty, false);
	}


	void Update(){

		// Useful for dynamic hotswapping properties
		if (Rebind == true) {
			Prop.Prop = InteractionSystem.Depend (this.gameObject, this, IncomingProperty);
			if (Prop.Prop == null) {
				Debug.Log ("Couldn't Find It");
			} else {
				Debug.Log ("Found It! - " + Prop.Prop.Value);
				// Clearing SV makes the next PropertyUpdated read the newly bound variable.
				SV = null;
			}
			Rebind = false;
		}


	}
}
