/*
 * Eases Percentage from 0 to 1 with SmoothStep over Duration from construction, then sets high and
 * returns true.
 */
using UnityEngine;
public class SmoothTimer : Timer {

	public bool Done;

	public SmoothTimer(float Dur)
	{
		Duration = Dur;
		StartTime = Time.time;
	}
	
	public override bool Update()
	{
		if(StartTime == -1f) return false;
		Percentage = Mathf.SmoothStep(0,1,(Time.time-StartTime)/Duration);
		if(Percentage >= 1f)
		{
			this.State = TimerState.high;
			return true;
		}
		else
			return false;
	}
}
