/*
 * Counts Percentage down from 1 to 0 over Duration from construction, then sets high and returns
 * true.
 */
using UnityEngine;
public class ReverseLinearTimer : Timer {


	public ReverseLinearTimer(float Dur)
	{
		Duration = Dur;
		StartTime = Time.time;
	}

	public override bool Update()
	{
		if(StartTime == -1f)
		{
			return false;
		}
		Percentage = 1f-(Time.time-StartTime)/Duration;
		if(Percentage <= 0f)
		{
			this.State = TimerState.high;
			return true;
		}
		else
			return false;
	}
}
