/*
 * Keyframe code finds a channel's index with MapName, sets values with SetChannel, then calls
 * Apply to write them to the object. Vector appliers start from the object's current local value,
 * so any channel left unset keeps it.
 */
using System;
using UnityEngine;

//Applies keyframe channels (e.g. X, Y, Z of a rotation) to an object
public interface ILAnimationApplier
{
	int GetChannelCount();
	float GetChannel(int Channel);
	void SetChannel(int Channel, float Value);
	void Apply();
	int MapName(string SubChannel);
}

namespace LAnim
{
	//Channels X, Y, Z of one transform vector
	public abstract class VectorApplier : ILAnimationApplier
	{
		protected GameObject GO;
		protected Vector3 Value;

		protected VectorApplier(GameObject G, Vector3 Start)
		{
			GO = G;
			Value = Start;
		}

		public int GetChannelCount() { return 3; }
		public float GetChannel(int Channel) { return Value[Channel]; }
		public void SetChannel(int Channel, float V) { Value[Channel] = V; }
		/// <summary>
		/// Names are case-sensitive; any other name, such as "x" or "W", gives -1.
		/// </summary>
		public int MapName(string SubChannel) { return Array.IndexOf(new string[] { "X", "Y", "Z" }, SubChannel); }
		public abstract void Apply();
	}

	public class RotationApplier : VectorApplier
	{
		/// <summary>
		/// localEulerAngles reads angles as 0 to 360, so a rotation of -90 starts as 270.
		/// </summary>
		public RotationApplier(GameObject G) : base(G, G.transform.localEulerAngles) { }
		public override void Apply() { GO.transform.localRotation = Quaternion.Euler(Value); }
	}

	public class ScaleApplier : VectorApplier
	{
		public ScaleApplier(GameObject G) : base(G, G.transform.localScale) { }
		public override void Apply() { GO.transform.localScale = Value; }
	}

	public class TranslationApplier : VectorApplier
	{
		public TranslationApplier(GameObject G) : base(G, G.transform.localPosition) { }
		public override void Apply() { GO.transform.localPosition = Value; }
	}
}
