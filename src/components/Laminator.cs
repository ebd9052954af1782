/*
 * LanimationApplication holds one Application per object and channel name, and Animate passes a
 * 0–1 progress to each of them. Each Application interpolates its KeySets' keyframes per channel
 * index, sets the applier's channels, then applies them. Laminator builds the Applications from
 * its anim in Start. Each frame it advances Perc from Speed, clamps or wraps Perc at 0 and 1, and
 * re-animates only when Perc changed.
 */
using System.Collections.Generic;
using System.Text;
using System.Linq;
using UnityEngine;

public class LanimationApplication
{

	public List<Application> Applications = new List<Application>();

	public void Animate(float Time)
	{
		foreach (Application A in Applications)
		{
			A.Animate(Time);
		}
	}

	public class KeySet
	{
		public Lamination.Keyframe[] KFArray;
		public int ChannelID;
		public float Default;

		public void Debug()
		{
			System.Text.StringBuilder SB = new System.Text.StringBuilder();
			SB.Append("Channel - " + ChannelID + ": ");

			foreach (Lamination.Keyframe K in KFArray)
			{
				SB.Append("|" + K.Value + " @ " + K.TimeOffset);
			}

			UnityEngine.Debug.LogError(SB);
		}
	}

	public class Application
	{
		public string Name;
		public float Duration = 1f;
		public GameObject GO;
		public ILAnimationApplier Applier;
		public float[] BaseChannelValues;
		public float[] PreviousChannelValues;
		public float Default = float.NaN;

		public List<KeySet> KeyframeSets = new List<KeySet>();

		public float AnimLength = 1f;

		/// <summary>
		/// Records the applier's current channel values as the starting values.
		/// </summary>
		public Application(ILAnimationApplier App)
		{
			Applier = App;
			BaseChannelValues = new float[App.GetChannelCount()];
			PreviousChannelValues = new float[App.GetChannelCount()];

			for (int i = 0;i < BaseChannelValues.Length;i++)
			{
				BaseChannelValues[i] = App.GetChannel(i);
				PreviousChannelValues[i] = BaseChannelValues[i];
			}
		}
		
		/// <summary>
		/// Progress becomes time via Duration. For each channel index, the last keyframe strictly
		/// before that time is the lower bound, and the first at or after it is the upper bound.
		/// With keyframes (0,10) and (2,20), Duration 2 and Perc 0.25, the time is 0.5 and the
		/// value is 12.5. Mathf.Lerp clamps, so past the last keyframe (time2 stays -1, t negative)
		/// the last value holds. At time 0, t is 1 and the first keyframe's value is used.
		/// </summary>
		public void Animate(float Perc)
		{
			float CurrTime = Perc * Duration;

			for (int chanIndx = 0; chanIndx < BaseChannelValues.Length; chanIndx++)
			{
				float time1 = -1f;
				float minvalue = BaseChannelValues[chanIndx];
				float time2 = -1f;
				float maxvalue = BaseChannelValues[chanIndx];
				float default2 = BaseChannelValues[chanIndx];
				//Find the channel that's applying

				foreach (KeySet KS in KeyframeSets)
				{
					if (KS.ChannelID == chanIndx)
					{
						if (!float.IsNaN(KS.Default))
						{
							default2 = KS.Default;
						}
						
						foreach (Lamination.Keyframe kf in KS.KFArray)
						{
							if (kf.TimeOffset < CurrTime)
							{
								time1 = kf.TimeOffset;
								minvalue = kf.Value;
							} else
							{
								time2 = kf.TimeOffset;
								maxvalue = kf.Value;
								break;
							}
						}

						default2 = Mathf.Lerp(minvalue,maxvalue,(CurrTime - time1) / (time2 - time1));
						// If several KeySets share a channel index, the last one set wins.
						Applier.SetChannel(chanIndx,default2);
					}
				}
			}

			Applier.Apply();
		}
	}
}

public class Laminator : MonoBehaviour
{
	private Lamination Anim;
	public float Perc;
	private float LastPerc;
	public float Speed;
	private float LastSpeed;
	public bool Loop;
	private LanimationApplication Applies;
	private float InternalSpeed;
	public Lamination anim;

	/// <summary>
	/// Builds the Applications once and poses the object at the starting Perc.
	/// </summary>
	private void Start()
	{
		Applies = new LanimationApplication();

		anim.Apply(gameObject,ref Applies);
		Applies.Animate(Perc);
	}

	// Update is called once per frame
	private void Update()
	{
		if (anim == null)
			return;

		if (float.IsNaN(Perc))
			return;

		// Speed is in keyframe-time units per second; Speed 1 with TotalTime 4 gives 0.25 of
		// progress per second. It is recomputed only when Speed changes.
		if (LastSpeed != Speed)
		{
			LastSpeed = Speed;
			InternalSpeed = Speed / anim.TotalTime;
		}

		if (InternalSpeed != 0)
			Perc += InternalSpeed * Time.deltaTime;

		// Without Loop, progress clamps at the end and forward speed is zeroed, which stops
		// playback. With Loop, it wraps to 0 and drops any overshoot.
		if (Perc > 1f)
		{
			Perc = 1f;
			
			if (Loop)
			{
				Perc = 0f;
			}
			else
			{
				if (InternalSpeed > 0)
					InternalSpeed = 0;

				if (Speed > 0)
					Speed = 0;
			}
		}

		// Mirrors the forward case for reverse playback, wrapping to 1 when looping.
		if (Perc < 0f)
		{
			Perc = 0f;

			if (Loop)
			{
				Perc = 1f;
			}
			else
			{
				if (InternalSpeed < 0)
					InternalSpeed = 0;

				if (Speed < 0)
					Speed = 0;
			}
		}

		// Skips re-applying the animation on frames where progress did not change.
		if (Perc != LastPerc)
		{
			Applies.Animate(Perc);

			LastPerc = Perc;
		}
	}
}
