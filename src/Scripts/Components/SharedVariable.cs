/*
 * Shared property extended with a numeric range, display format and visibility; AsString renders
 * the value through a lookup table or a String.Format pattern.
 */
using UnityEngine;
using System;

public class SharedVariable : SharedProperty
{
	public string					Format;
	public float					Minimum,Maximum;
	public bool						Secondary=false;

	public string AsString()
	{
		if (Format==null || Format=="") return Value;
		// A format such as "|0=Off|1=On" is a lookup table: a numeric Value is normalized through
		// float parsing and stored back, then matched against each key, giving "Unknown" when none
		// matches.
		if (Format[0]=='|')
		{
			try
			{
				string V = Single.Parse(Value).ToString();
				Value=V;
			}
			catch
			{
			}
			string[] Parts = Format.Split(new char[]{'|'});
			for (int i=1;i<Parts.Length;i++)
			{
				string[] Parts2 = Parts[i].Split(new char[]{'='});
				if (Parts2.Length>1 && Value==Parts2[0])
				{
					return Parts2[1];	
				}
			}
			return "Unknown";
		}
		else
		{
			// Other formats receive the value as a float, or as the raw string when it is not
			// numeric.
			try
			{
				float V = Single.Parse(Value);
				return String.Format(Format,V);
			}
			catch
			{
				return String.Format(Format,Value);
			}
		}
	}

	public bool						Visible = true;
}
