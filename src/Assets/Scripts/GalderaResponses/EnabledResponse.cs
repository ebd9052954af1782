/*
 * Activates or deactivates this GameObject depending on whether the property's value is in
 * ActiveValues, optionally inverted.
 */
using UnityEngine;
using System.Collections.Generic;
public class EnabledResponse : MonoBehaviour,ISharedPropertyUser
{
	public string Property;
	public List<string> ActiveValues = new List<string>();
	public bool Invert;

	public bool IncludeChildren = true;

	SharedProperty	Prop;

	// Use this for initialization
	void Start ()
	{
		Prop = InteractionSystem.DependAlways(gameObject,this,Property);
	}

	void Able(GameObject G,bool Dir)
	{
		G.SetActive(Dir);
		// The recursion sets each descendant's active flag as well as the root's.
		if(IncludeChildren)
		{
			for(int i=0;i<G.transform.childCount;i++)
			{
				Able(G.transform.GetChild(i).gameObject,Dir);
			}
		}
	}

	public void PropertyUpdated()
	{
		bool AbleFlag = false;
		// Matching is exact string equality against the list.
		if(ActiveValues.Contains(Prop.Value))
		{
			AbleFlag = true;
		}
		if(Invert) AbleFlag = !AbleFlag;
		if(AbleFlag) 
		{
			Able(gameObject,true);
			
		}
		else
		{
			Able(gameObject,false);
		}
	}
}
