/*
 * Scrubs an Animator state to a position given as a 0 to 100 Percentage, and replays it only when
 * Percentage changes.
 */
using System;
using UnityEngine;

public class MechanimAnimate : MonoBehaviour
{
	public string StateName;

	public int Layer;

	public bool Reverse;

	public Animator ToOperate;

	private Animator Anm;

	public float Percentage;

	private int FrameDelay;

	private SharedVariable Prop;

	private float Last;

	private void Start()
	{
		this.Anm = base.gameObject.GetComponent<Animator>();
		this.PropertyUpdated();
	}

	public void Update()
	{
		if (this.FrameDelay > 0)
		{
			this.FrameDelay--;
		}
		if (this.Percentage != this.Last)
		{
			this.PropertyUpdated();
			this.Last = this.Percentage;
		}
	}

	public void PropertyUpdated()
	{
		if (float.IsNaN(this.Percentage))
		{
			return;
		}
		float NormalizedTime = this.Percentage / 100f;
		if (this.Reverse)
		{
			NormalizedTime = 1f - NormalizedTime;
		}
		// Exact ends are moved inward to 0.01 and 0.99; for example 100 with Reverse gives 0,
		// which becomes 0.01.
		if (NormalizedTime == 0f)
		{
			NormalizedTime = 0.01f;
		}
		if (NormalizedTime == 1f)
		{
			NormalizedTime = 0.99f;
		}
		// Layer -1 makes the Animator play the first state with this name.
		this.ToOperate.Play(this.StateName, -1, NormalizedTime);
		this.FrameDelay = 3;
	}
}
