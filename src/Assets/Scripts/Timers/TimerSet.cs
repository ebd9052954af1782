/*
 * Holds named timers and steps them together. Update skips any timer whose StartTime is -1, the
 * stopped marker. The Add methods register a new timer without calling Start, while LinearTiming
 * starts a new one or returns an existing one unchanged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class TimerSet
{
	public Dictionary<string,Timer>	Timers = new Dictionary<string, Timer>();

	public Timer GetTimer(string s)
	{
		if(Timers.ContainsKey(s))
		 return Timers[s];
		else
		 return null;
	}

	public void Update()
	{
		// Only timers that are running are updated
		foreach(KeyValuePair<string,Timer> Pair in Timers)
		{
		  if(Pair.Value.StartTime != -1f) Pair.Value.Update();
		}
	}

	public LinearTimer AddLinear(string Name,float Duration)
	{
		LinearTimer	L = new LinearTimer(Duration);
		// Dictionary.Add throws on a duplicate name, and so do StartSection and the other Add
		// methods.
		Timers.Add(Name,L);
		return L;
	}

	public ReverseLinearTimer AddReverse(string Name, float Duration)
	{
		ReverseLinearTimer	L = new ReverseLinearTimer(Duration);
		Timers.Add(Name,L);
		return L;
	}

	public SmoothTimer AddSmooth(string Name, float Duration)
	{
		SmoothTimer	L = new SmoothTimer(Duration);
		Timers.Add(Name,L);
		return L;
	}
		
	// Creates a new timer section and starts it, unless a timer with this name is already present.
	public Timer LinearTiming(string Name,float Duration)
	{
		if(Timers.ContainsKey(Name)) return Timers[Name];
		Timer	T = new LinearTimer(Duration);
		Timers.Add(Name,T);
		T.Start();
		return T;
	}

	public void KillTimer(string Name)
	{
		Timers.Remove(Name);
	}

	public void StartSection(string Name,Timer T)
	{
	  Timers.Add(Name,T);
	}

	public void Reverse(string Name,float Duration)
	{
	  if(Timers.ContainsKey(Name))
	  {
	    Timer	T = Timers[Name];
	    // A timer that is already falling is left alone, so its fall is not restarted from 1.
	    if(T.State != Timer.TimerState.falling)
	    {
	      T.Reverse();
	    }
	  }
	}

	public bool DrawSection(string Name)
	{
		if(Timers.ContainsKey(Name))
		{
			return true;
		}
		else return false;
	}

	/// <summary>
	/// Returns null for unknown names instead of throwing.
	/// </summary>
	public Timer this[string s]
	{
		get { return GetTimer(s); }
	}
}
