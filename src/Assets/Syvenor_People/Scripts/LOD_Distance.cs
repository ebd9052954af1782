/*
 * Hides renderers based on distance from the main camera. Each Update measures the camera's
 * distance to the object's position plus PivotOffset. When that distance exceeds
 * DistanceFromCamera the rule applies and renderers are disabled; the rule lifts only once the
 * camera is back inside ResetPoint. Override pins the visible or hidden state until Return hands
 * control back to the distance test. Able records in HiddenBy each renderer it turns off, so
 * lifting the rule turns on only those.
 */
#region Namespace(s)
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using UnityEngine;
#endregion

public class LOD_Distance : MonoBehaviour, ILODBehaviour
{
	#region Variables and Properties
	public enum LODMode
	{
		ThisObject,
		ObjectContents,
		ObjectAndContents
	}
	
	public enum LODAction
	{
		Dissapear,
		Replace
	}
	
	public LODMode Mode;
	public LODAction Action;
	public GameObject[] Exceptions;
	public Vector3 PivotOffset = Vector3.zero;
	public float DistanceFromCamera = 50f;
	public Mesh ReplacementMesh;
	private bool RuleActive; //True if rule is applied, false otherwise
	private float ResetPoint;
	private bool Overriden;
	private bool OverrideState; //True if enabled, false if disabled
	private List<GameObject> HiddenBy = new List<GameObject>();
	#endregion
	#region Methods
	void Start()
	{
		// Ten percent hysteresis: with DistanceFromCamera 50 the rule applies beyond 50 and lifts
		// below 45, so between 45 and 50 the current state holds and the object does not flicker
		// at the boundary.
		ResetPoint = DistanceFromCamera * 0.9f;
	}
	
	void Update()
	{
		float Dist = (Camera.main.transform.position - (transform.position + PivotOffset)).magnitude;
		// While overridden the distance is ignored; ForceOn lifts the rule and any other override
		// applies it, each only if the state differs.
		if (Overriden)
		{
			if ((OverrideState == false) && (RuleActive == false))
			{
				Apply();
			}
			
			if ((OverrideState == true) && (RuleActive == true))
			{
				UnApply();
			}
			return;
		}

		if (Dist > DistanceFromCamera)
		{
			if (RuleActive == false)
			{
				Apply();
			}
		}
		else if (RuleActive && (Dist < ResetPoint))
		{
			UnApply();
		}
	}
	
	void Apply()
	{
		if (Action == LODAction.Dissapear)
		{
			if (Mode == LODMode.ThisObject)
			{
				// ThisObject switches only this object's own renderer, without recursing into its
				// children.
				Able(gameObject, false, false);
			}
			else if (Mode == LODMode.ObjectAndContents)
			{
				Able(gameObject, false);
			}
			else
			{	
				// ObjectContents leaves this object's renderer alone and switches each direct
				// child together with its whole subtree.
				int Count = this.transform.childCount;
				for (int Index = 0; Index<Count; Index++)
				{
					Able(this.transform.GetChild(Index).gameObject, false);
				}
			}
		}
		RuleActive = true;
	}
	
	void UnApply()
	{
		if (Action == LODAction.Dissapear)
		{
			if (Mode == LODMode.ThisObject)
			{
				Able(gameObject, true, false);
			}
			else if (Mode == LODMode.ObjectAndContents)
			{
				Able(gameObject, true);
			}
			else
			{
				int Count = this.transform.childCount;
				for (int Index = 0; Index<Count; Index++)
				{
					Able(this.transform.GetChild(Index).gameObject, true);
				}
			}
		}
		RuleActive = false;
	}
	
	void Able(GameObject G, bool Ab, bool Recurse = true)
	{
		
		// An object listed in Exceptions is skipped together with its entire subtree, because the
		// return comes before the recursion.
		if (Exceptions!=null)
			for (int Index = 0; Index < Exceptions.Length; Index++)
				if (Exceptions[Index] == G)
					return;
		
		int Count = G.transform.childCount;
		if (Recurse)
		for (int Index = 0; Index<Count; Index++)
		{
			Able(G.transform.GetChild(Index).gameObject, Ab);
		}
		
		{
		if (G.GetComponent<Renderer>() != null)
			if (G.GetComponent<Renderer>().enabled != Ab)
			{
				if (Ab == false)
				{
					HiddenBy.Add(G);
					G.GetComponent<Renderer>().enabled = Ab;
				}
			}
		
		if (G.GetComponent<Renderer>() != null)
			if (G.GetComponent<Renderer>().enabled != Ab)
			{
				if (Ab == true)
				{
					// Only renderers this component disabled are re-enabled, so a renderer turned
					// off elsewhere stays off.
					if (HiddenBy.Contains(G))
					{
						G.GetComponent<Renderer>().enabled = Ab;
						HiddenBy.Remove(G);
					}
				}
			}
		}
	}
	
	
	#endregion
	
	#region Unity Interface
	void OnDrawGizmosSelected()
	{
		if (PivotOffset != Vector3.zero)
			Gizmos.DrawWireSphere(transform.position + PivotOffset, 0.5f);
	}
	#endregion
	
	#region Interaction
	public void Override(LOD_Exceptions.LODOverride O)
	{
		Overriden = true;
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
		Overriden = false;
		
		float Dist = (Camera.main.transform.position - (transform.position + PivotOffset)).magnitude;
		if (Dist > DistanceFromCamera)
		{
			if (RuleActive == false)
			{
				Apply();
			}
		}
		else if (RuleActive && (Dist < ResetPoint))
		{
			UnApply();
		}
	}
	#endregion
}
