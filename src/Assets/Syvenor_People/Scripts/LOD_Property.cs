/*
 * Shows or hides all renderers below this object depending on whether a shared property's string
 * value equals VisibleWhen, unless LOD_Exceptions has overridden it. The first Update resolves the
 * property through InteractionSystem.Depend, and later PropertyUpdated calls refresh Matched. Each
 * frame Update works out the wanted visibility and touches renderers only when it differs from
 * Hidden.
 */
#region Namespace(s)
using System;
using System.IO.IsolatedStorage;
using UnityEngine;
#endregion

public class LOD_Property : MonoBehaviour, ILODBehaviour, ISharedPropertyUser
{
	#region Variables and Properties
	private bool Overridden;
	private bool OverrideState;
	
	public string Property;
	public string VisibleWhen;
	private SharedProperty Prop;
	private bool Hidden;
	/// <summary>
	/// Starts true so the object counts as visible until the property is first evaluated.
	/// </summary>
	private bool Matched = true;
	
	#endregion
	#region Methods
	// Update is called once per frame
	void Update()
	{
		if (Prop == null)
		{
			Prop = InteractionSystem.Depend(gameObject, this, Property);
			PropertyUpdated();
		}
		
		// An override, while active, replaces the property match. For example, ForceOff with
		// Matched true still hides the object.
		if (Overridden ? OverrideState : Matched)
		{
			if (Hidden)
			{
				UnApply();
			}
		}
		else
		{
			if (!Hidden)
			{
				Apply();
			}
		}
	}
	
	private void Apply()
	{
		Vanish(gameObject, false);
		Hidden = true;
	}
	
	private void UnApply()
	{
		Vanish(gameObject, true);		
		Hidden = false;
	}
	
	/// <summary>
	/// Recurses through all descendants but never touches a renderer on G itself, so the root
	/// object's own renderer is left as it is.
	/// </summary>
	private void Vanish(GameObject G, bool Dir)
	{
		for (int Index=0; Index<G.transform.childCount; Index++)
		{
			GameObject Child = G.transform.GetChild(Index).gameObject;
			if (Child.GetComponent<Renderer>() != null)
				Child.GetComponent<Renderer>().enabled = Dir;
			Vanish(Child, Dir);
		}
	}
	
	#endregion
	#region Interaction
	public void Override(LOD_Exceptions.LODOverride O)
	{
		Overridden = true;
		if (O == LOD_Exceptions.LODOverride.ForceOn)
		{
			OverrideState = true;
		}
		else
		{
			OverrideState = false;
		}		
	}
	
	public void Return()
	{
		// Clears only the flag, so the next Update goes back to using Matched.
		Overridden = false;
	}
	
	/// <summary>
	/// Compares the values as strings with exact, case-sensitive equality.
	/// </summary>
	public void PropertyUpdated()
	{
		if (Prop.Value == VisibleWhen)
		{
			Matched = true;
		}
		else
		{
			Matched = false;
		}
	}
	#endregion
}
