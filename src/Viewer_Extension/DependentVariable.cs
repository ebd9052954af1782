/*
 * A shared variable that mirrors a parent variable found by name. It registers as a dependent
 * through InteractionSystem in Start, or in each Update until that succeeds. Whenever
 * PropertyUpdated runs, it copies the parent's format, range and value, and it unsubscribes on
 * destroy. AsString renders the value through Format, either as a lookup table or as a format
 * string.
 */
using UnityEngine;
using System;

public class DependentVariable : SharedVariable, ISharedPropertyUser
{
	public string Parent;

	SharedVariable ParVar;

	public void SetParent(SharedVariable V)
	{
		ParVar = V;
	}

	/// <summary>
	/// Returns the name of the parent property if the given property is a dependent variable.
	/// </summary>
	/// <returns>The trace.</returns>
	/// <param name="Real">Real.</param>
	public static string Trace(string Real)
	{
		try
		{
			// A failed cast to DependentVariable throws and falls into the catch, so a property
			// that is not dependent returns its name unchanged.
			DependentVariable DV = (DependentVariable)InteractionSystem.GetProp(Real);
			if (DV != null)
			{
				return DV.Parent;
			}
			else
			{
				return Real;
			}
		}
		catch
		{
			return Real;
		}
	}

	// Update is called once per frame
	void Update () {
		if (ParVar == null)
		{
			ParVar = (SharedVariable)InteractionSystem.Depend(gameObject,this,Parent);

			if (ParVar != null)
			{
				PropertyUpdated ();
			}
		}
	}

	void OnDestroy()
	{
		if (ParVar != null)
		{
			ParVar.Unsubscribe(this);
		}
	}

	void Start()
	{
		if (ParVar == null)
		{
			ParVar = (SharedVariable)InteractionSystem.Depend(gameObject,this,Parent);

			if (ParVar != null)
			{
				PropertyUpdated ();
			}
		}
		else
		{
			PropertyUpdated();
		}
	}

	public string AsString()
	{
		if (Format == null || (Format == ""))
		{
			return Value;
		}

		// A format such as "|0=Off|1=On" maps exact values to labels. The empty first split entry
		// is skipped, and values with no match give "Unknown".
		if (Format[0] == '|')
		{
			string[] S = Format.Split('|');
			for(int i=1;i<S.Length;i++)
			{
				string[] De = S[i].Split('=');
				if (De.Length > 1)
				{
					if (Value == De[0])
					{
						return De[1];
					}
				}
			}
			return "Unknown";
		}

		try{

			float F = float.Parse(Value);

			// Numeric values are rounded to a whole number first; for example, "2.6" with Format
			// "{0} m" gives "3 m".
			return string.Format(Format,string.Format("{0:0}",F));
		}catch{
			return string.Format(Format,Value);
		}
	}

	public void PropertyUpdated ()
	{
		Format = ParVar.Format;
		Minimum = ParVar.Minimum;
		Maximum = ParVar.Maximum;
		Set (ParVar.Value,true);
	}
}
