/*
 * Moves Percentage linearly between 0 and 1 over Duration. Update returns true once rising reaches
 * the end, and while falling is still above zero.
 */
using UnityEngine;
public class LinearTimer : Timer	{

	public LinearTimer(float Dur)
	{
		Duration = Dur;
		StartTime = -2f;		// flag start as unset
	}
	
	// returns true or response is triggered, false otherwise
	public override bool Update()
	{
		// StartTime -1 marks a stopped timer. The value -2 set by the constructor is replaced by
		// the current time on the first update.
		if(StartTime == -1f)
		{
			return false;
		}
		
		if(StartTime == -2f)
		{
			StartTime = Time.time;
		}
		if(State == TimerState.rising)
		{
			Percentage = (Time.time-StartTime)/Duration;
			if(Percentage >= 1f)
			{
				StartTime = -1f;
				State = TimerState.high;
				return true;
			}
			else return false;
		}
		if(State == TimerState.falling)
		{
			Percentage = 1f-(Time.time-StartTime)/Duration;
			if(Percentage <= 0f)
			{
				State = TimerState.low;
				StartTime = -1f;
				return false;
			}
			else
				return true;
		}
		if(State == TimerState.low)
			return false;
		
		return true;
	}
}
