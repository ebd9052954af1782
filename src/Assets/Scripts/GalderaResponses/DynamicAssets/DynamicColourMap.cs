/*
 * Adds a ColourMapResponse bound to the parsed property, records it in Internals and returns every
 * tracked internal as created.
 */
using UnityEngine;

public class DynamicColourMap : DynamicBehaviour
{
	public string property = "";

	private ColourMapResponse CMR;

	public override DynamicBehaviour.Created Apply()
	{
		CMR = gameObject.AddComponent<ColourMapResponse>();
		CMR.SetProperty(ParseProperty(property));
		Internals.Add(CMR);	
		
		return new Created(Internals.ToArray(),null);
	}
	
	public override void Unapply()
	{
		base.Unapply();
	}
}
