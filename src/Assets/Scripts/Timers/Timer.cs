using UnityEngine;
public abstract class Timer  {

	public float Percentage;
	public float StartTime = -1f;
	public float Duration = 1f;

	public enum TimerState {unused,rising,high,falling,low}
	public TimerState State = TimerState.unused;

	public abstract bool Update();

	public bool HasStarted
	{	
		get
		{
			if(State == TimerState.low) return false;
			else return true;
		}
	}
	public bool HasFinished
	{
		get
		{
			if(State == TimerState.high) return true;
			if(State == TimerState.low) return true;
			return false;
		}
	}
	
	// -------------------- Control ----------------
	
	// Sets a timer running up to high
	public void Start()
	{
		State = TimerState.rising;
		Percentage = 0;
		StartTime = Time.time;
	}

	// Sets a timer to high instantly
	public void Stop()
	{
		State = TimerState.high;
		Percentage = 1f;
		StartTime = 1f;
	}

	// If timer is calm, starts rising
	public void Upwards()
	{
		if(State != TimerState.high
			&& State != TimerState.rising
			&& Percentage != 1f )
		{
			State = TimerState.rising;
			StartTime = Time.time;
		}
	}

	// If timer is high or rising, starts falling
	public void Downwards()
	{
		if(State != TimerState.low
			&& State != TimerState.falling
			&& Percentage != 0f)
		{
			State = TimerState.falling;
			StartTime = Time.time;
		}
	}

	// reset timer
	public void Reset()
	{
		State = TimerState.low;
		Percentage = 0;
		StartTime = -1f;
	}

	public void Reverse()
	{
	  State = TimerState.falling;
	  Percentage = 1f;
	  StartTime = Time.time;
	}
}
