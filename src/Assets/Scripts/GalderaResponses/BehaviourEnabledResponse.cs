/*
 * Turns a behaviour on or off by comparing a property's string value with a list, either by
 * membership or numerically against each entry, then optionally inverting. Start binds the
 * property and applies it once if the binding is OK, otherwise disables the behaviour; later
 * changes arrive through PropertyUpdated.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class BehaviourEnabledResponse : MonoBehaviour,ISharedPropertyUser
{
	public string Property;
	public List<string> EnableValues = new List<string>();
	public MonoBehaviour ToEnable;
	public bool Invert;
	public enum ComparisonType {equal,notequal,greater,less,geq,leq};
	public ComparisonType Compare;

	private LatePropertyBinding	Prop;

	private void Start ()
	{
		Prop = InteractionSystem.DependLate(this.gameObject,this,Property,true);
		if(Prop.OK) PropertyUpdated();
		else ToEnable.enabled = false;
	}

	public void PropertyUpdated()
	{
		bool	AbleFlag = false;
		if(Prop.Prop == null) return;
		string PVal = Prop.Prop.Value;
		// A value of "^" disables the behaviour unless "^" is itself listed, in which case it
		// falls through to the normal comparison.
		if(PVal == "^")
		{
			// Test for unspecified value missing
			if(!EnableValues.Contains("^"))
			{
				ToEnable.enabled = false;
				return;	
			}
		}

		// Everything from the first '.' is dropped, so "3.7" is compared as "3" in both the string
		// and the numeric cases.
		int	DecimalPoint = PVal.IndexOf('.');
		if(DecimalPoint != -1) PVal = PVal.Substring(0,DecimalPoint);

		float	PValNum = 0;

		switch(Compare)
		{
		case ComparisonType.equal:
			if(EnableValues.Contains(PVal)) AbleFlag = true;
			break;
		case ComparisonType.notequal:
			if(!EnableValues.Contains(PVal)) AbleFlag = true;
			break;
		// Numeric cases enable as soon as any one entry passes. Entries that fail to parse are
		// skipped, but a property value that fails to parse throws here.
		case ComparisonType.greater:
			PValNum = float.Parse(PVal);

			foreach(string s in EnableValues)
			{
				try
				{
					if(PValNum > float.Parse(s)) 
					{
						AbleFlag = true;
						break;
					}
				}
				catch
				{}
			}
			break;
		case ComparisonType.geq:
			PValNum = float.Parse(PVal);
			foreach(string s in EnableValues)
			{
				try
				{
					if(PValNum >= float.Parse(s)) 
					{
						AbleFlag = true;
						break;
					}
				}
				catch
				{}
			}
			break;
		case ComparisonType.less:
			PValNum = float.Parse(PVal);
			foreach(string s in EnableValues)
			{
				try
				{
					if(PValNum < float.Parse(s)) 
					{
						AbleFlag = true;
						break;
					}
				}
				catch
				{}
			}
			break;
		case ComparisonType.leq:
			PValNum = float.Parse(PVal);
			foreach(string s in EnableValues)
			{
				try
				{
					if(PValNum <= float.Parse(s)) 
					{
						AbleFlag = true;
						break;
					}
				}
				catch
				{}
			}
			break;
		}

		if(Invert)
			AbleFlag = !AbleFlag;

		if(AbleFlag)
		{
			ToEnable.enabled = true;
		}
		else
		{
			ToEnable.enabled = false;
		}
	}
}
