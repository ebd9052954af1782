/*
 * Forces level-of-detail behaviours on or off, overriding their own visibility logic, and
 * remembers each one it touched so Clear can hand control back. ForcedOn and ForcedOff are plain
 * lists with no duplicate check, so a behaviour forced twice is stored twice and gets Return once
 * per entry. The GameObject overloads and HideOthers use LOD_Property when an object has both a
 * LOD_Property and a LOD_Distance, because that assignment comes second.
 */
#region Namespace(s)
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using UnityEngine;
#endregion

public class LOD_Exceptions
{
	public enum LODOverride
	{
		ForceOn,
		ForceOff
	}
	
	/// <summary>
	/// Behaviours this instance made visible, kept so UnForce and Clear can release them.
	/// </summary>
	private List<ILODBehaviour> ForcedOn = new List<ILODBehaviour>();
	/// <summary>
	/// Behaviours this instance hid through Hide or HideOthers, released only by Clear.
	/// </summary>
	private List<ILODBehaviour> ForcedOff = new List<ILODBehaviour>();
	
	public void Force(ILODBehaviour LOD)
	{
		LOD.Override(LODOverride.ForceOn);
		ForcedOn.Add(LOD);
	}
	
	public void UnForce(ILODBehaviour LOD)
	{
		LOD.Return();
		ForcedOn.Remove(LOD);
	}
	
	/// <summary>
	/// Does nothing if the object carries neither LOD component.
	/// </summary>
	public void Force(GameObject G)
	{
		ILODBehaviour LOD = null;
		
		LOD_Distance LOD1 = G.GetComponent<LOD_Distance>();
		if (LOD1 != null)
			LOD = LOD1;
		
		LOD_Property LOD2 = G.GetComponent<LOD_Property>();
		if (LOD2 != null)
			LOD = LOD2;
		
		if (LOD!=null)
			Force(LOD);
		
	}
	
	public void UnForce(GameObject G)
	{
		ILODBehaviour LOD = null;
		
		LOD_Distance LOD1 = G.GetComponent<LOD_Distance>();
		if (LOD1 != null)
			LOD = LOD1;
		
		LOD_Property LOD2 = G.GetComponent<LOD_Property>();
		if (LOD2 != null)
			LOD = LOD2;
		
		if (LOD!=null)
			UnForce(LOD);
	}
	
	public void Hide(ILODBehaviour LOD)
	{
		LOD.Override(LODOverride.ForceOff);
		ForcedOff.Add(LOD);
	}
	
	public void HideOthers()
	{
		// Scans every active GameObject in the loaded scenes, so the cost grows with scene size.
		UnityEngine.Object[] All = UnityEngine.Object.FindObjectsOfType(typeof(GameObject));
		for (int Index = 0; Index<All.Length; Index++)
		{
			ILODBehaviour LOD = null;
			
			LOD_Distance LOD1 = ((GameObject)All[Index]).GetComponent<LOD_Distance>();
			if (LOD1 != null)
				LOD = LOD1;
			
			LOD_Property LOD2 = ((GameObject)All[Index]).GetComponent<LOD_Property>();
			if (LOD2 != null)
				LOD = LOD2;
			
			if (LOD!=null)
			{
				LOD.Override(LODOverride.ForceOff);
				ForcedOff.Add(LOD);
			}
			
		}
	}
	
	/// <summary>
	/// Calls Return on every recorded behaviour before emptying both lists, so the lists themselves
	/// stay unchanged while they are being iterated.
	/// </summary>
	public void Clear()
	{
		foreach(ILODBehaviour LOD in ForcedOn)
		{
			LOD.Return();
		}
		foreach(ILODBehaviour LOD in ForcedOff)
		{
			LOD.Return();
		}
		ForcedOn.Clear();
		ForcedOff.Clear();
	}
}
