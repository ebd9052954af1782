/*
 * Enables one behaviour while a shared variable's float value sits inside that variable's own
 * Minimum and Maximum, optionally inverted, and disables it when the value is NaN.
 */
using UnityEngine;

public class BehaviourEnabledInRangeResponse : MonoBehaviour,ISharedPropertyUser {

	public string Property;
	public MonoBehaviour ToEnable;
	public bool Invert;

	private SharedVariable	Prop;
	private LatePropertyBinding	Bind;
	
	void Start () {
		Bind= InteractionSystem.DependLate(gameObject,this,Property,false);
	}

	public void PropertyUpdated()
	{
		if(Prop == null) Prop = (SharedVariable)Bind.Prop;

		bool Able = true;
		float v = 0f;

		// If AsFloat throws, v stays 0 and is range-checked as 0.
		try
		{
			v = Prop.AsFloat;
		}
		catch
		{

		}

		if(float.IsNaN(v)) 
		{
			ToEnable.enabled = false;
			return;
		}
		if(v < Prop.Minimum) Able = false;
		if(v > Prop.Maximum) Able = false;
		if(Invert) Able = !Able;

		if(Able)
		{
			ToEnable.enabled = true;
		}
		else
		{
			ToEnable.enabled = false;
		}
	
	}
}
