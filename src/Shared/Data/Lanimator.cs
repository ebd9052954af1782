/*
 * Stores and replays a keyframed animation made of channels, each naming an object path under a
 * root, a channel name, an optional subchannel, a default and keyframes sorted by time.
 * LanimBuilder gathers keyframes per channel, keyed by time. Normalise can rescale those times,
 * Valid reports whether any channel changes value, and Create turns the builders into a
 * Lamination. Apply then resolves each channel's object under a root and reuses or creates one
 * applier per object and channel name in a LanimationApplication. It attaches the keyframes to
 * that applier as a KeySet.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class Lamination
{
	public Channel[] Channels;
	/// <summary>
	/// Largest absolute keyframe time over all channels, set by Create; Apply copies it into each
	/// Application's Duration.
	/// </summary>
	public float TotalTime;

	public class Keyframe
	{
		public float TimeOffset;
		public float Value;

		public Keyframe(float a,float b)
		{
			TimeOffset = a;
			Value = b;
		}
	}

	public class Channel
	{
		public string ObjectName = "";
		public string ChannelName = "";
		public string SubChannelName = "";
		/// <summary>
		/// NaN marks "no default"; the value is carried unchanged into KeySet.Default by Apply.
		/// </summary>
		public float Default = float.NaN;
		public GameObject Obj;
		public Keyframe[] Keyframes;
	}

	public void Debug()
	{
		foreach (Channel C in Channels)
		{
			System.Text.StringBuilder SB = new System.Text.StringBuilder();
			SB.Append("Channel - " + C.ObjectName + " / " + C.ChannelName + " / " + C.SubChannelName + ": ");

			foreach (Keyframe K in C.Keyframes)
			{
				SB.Append("|" + K.Value + " @ " + K.TimeOffset);
			}

			UnityEngine.Debug.LogError(SB);
		}
	}

	/// <summary>
	/// Descends one path segment per level, taking the first direct child whose name matches;
	/// "Body/Arm" finds child Body, then Arm inside Body. If no child matches at some level, it
	/// falls back to any MeshRenderer object under the current object (itself included) named like
	/// the last segment, and returns null if none is found.
	/// </summary>
	private GameObject FindGO(string[] Bits,GameObject G,int indx = 0)
	{
		for (int i = 0;i < G.transform.childCount;i++)
		{
			if (G.transform.GetChild(i).name == Bits[indx])
			{
				if (indx == Bits.Length - 1)
					return G.transform.GetChild(i).gameObject;
				
				return FindGO(Bits,G.transform.GetChild(i).gameObject,indx + 1);
			}
		}

		//Didn't find something, see if the next bit is a mesh name
		MeshRenderer[] MRA = G.GetComponentsInChildren<MeshRenderer>();
		foreach (MeshRenderer MR in MRA)
		{
			if (MR.gameObject.name == Bits[Bits.Length - 1])
				return MR.gameObject;
		}

		return null;
	}

	public void Apply(GameObject GO,ref LanimationApplication BS)
	{
		//Re-use the same (if possible) or add appliers for each object and animation
		foreach (Channel C in Channels)
		{
			GameObject CGO = null;

			// An empty or null object path targets the root object itself.
			if ((C.ObjectName == null)||(C.ObjectName == ""))
			{
				CGO = GO;
			}
			else
			{
				string[] Bits = C.ObjectName.Split('/');
				CGO = FindGO(Bits,GO);
			}

			if (CGO == null)
				continue;

			LanimationApplication.Application Appl = null;
			// Matching on both channel name and resolved object lets "Rotate:X" and "Rotate:Y" on
			// one object share a single Application with two KeySets.
			foreach (LanimationApplication.Application Ftan in BS.Applications)
			{
				if ((Ftan.Name == C.ChannelName)&&(Ftan.GO == CGO))
				{
					Appl = Ftan;
					break;
				}
			}

			if (Appl == null)
			{
				// Only Rotate, Scale and Translate create an applier; any other channel name
				// leaves Appl null and the channel is skipped.
				if (C.ChannelName == "Rotate")
				{
					Appl = new LanimationApplication.Application(new LAnim.RotationApplier(CGO));
					BS.Applications.Add(Appl);
				}

				if (C.ChannelName == "Scale")
				{
					Appl = new LanimationApplication.Application(new LAnim.ScaleApplier(CGO));
					BS.Applications.Add(Appl);
				}

				if (C.ChannelName == "Translate")
				{
					Appl = new LanimationApplication.Application(new LAnim.TranslationApplier(CGO));
					BS.Applications.Add(Appl);
				}
			}

			if (Appl == null)
				continue;

			// A new Application has no Name or GO yet, so these must be set for the reuse lookup
			// above to find it for later channels.
			Appl.Name = C.ChannelName;
			Appl.GO = CGO;

			LanimationApplication.KeySet KS = new LanimationApplication.KeySet();

			// The applier maps the subchannel name to the channel index that Application.Animate
			// matches KeySets against.
			KS.ChannelID = Appl.Applier.MapName(C.SubChannelName);
			KS.KFArray = C.Keyframes;
			KS.Default = C.Default;

			Appl.KeyframeSets.Add(KS);
			Appl.Duration = TotalTime;

		}

	}



	public class ChannelBuilder
	{
		public string ObjectName;
		public string ChannelName;
		public string SubchannelName;

		/// <summary>
		/// True once any value differs from the first value seen; empty or single-keyframe channels
		/// return false, so constant channels count as insignificant.
		/// </summary>
		public bool Significant()
		{
			float Last = float.NaN;
			foreach (KeyValuePair<float,float> K in Keyframes)
			{
				if (float.IsNaN(Last))
				{
					Last = K.Value;
					continue;
				}

				if (K.Value != Last)
					return true;
			}

			return false;
		}

		/// <summary>
		/// Keyed by time, so writing the same time twice keeps only the later value.
		/// </summary>
		public Dictionary<float,float> Keyframes = new Dictionary<float,float>();
		public float Default = float.NaN;
	}

	public class LanimBuilder
	{
		public List<ChannelBuilder> Channels = new List<ChannelBuilder>();

		/// <summary>
		/// Splits at the last '/' and then at ':'; "Arm/Hand/Rotate:X" gives object "Arm/Hand",
		/// channel "Rotate", subchannel "X". Without '/', ObjectName stays null. Anything after a
		/// second ':' is dropped. An existing builder with the same three names is returned instead
		/// of adding a duplicate, so repeated calls accumulate keyframes into one channel.
		/// </summary>
		public ChannelBuilder AddChannel(string Chan)
		{
			ChannelBuilder CB = new ChannelBuilder();

			int Index = Chan.LastIndexOf('/');

			if (Index == -1)
			{
				CB.ChannelName = Chan;
			}
			else
			{
				CB.ObjectName = Chan.Substring(0,Index);
				CB.ChannelName = Chan.Substring(Index + 1);
			}

			string[] strs = CB.ChannelName.Split(':');

			if (strs.Length > 1)
			{
				CB.ChannelName = strs[0];
				CB.SubchannelName = strs[1];
			}

			foreach (ChannelBuilder Old in Channels)
			{
				if ((CB.ObjectName == Old.ObjectName)&&(CB.ChannelName == Old.ChannelName)&&(CB.SubchannelName == Old.SubchannelName))
					return Old;
			}

			Channels.Add(CB);
			return CB;
		}

		public bool Valid()
		{
			foreach (var ks in Channels)
			{
				if (ks.Significant())
					return true;
			}

			return false;
		}

		public Lamination Create()
		{
			Lamination Created = new Lamination();

			Created.Channels = new Channel[Channels.Count];
			Created.TotalTime = 0f;

			int Indx = 0;
			foreach (ChannelBuilder CB in Channels)
			{
				Channel C = new Channel();

				C.ChannelName = CB.ChannelName;
				C.ObjectName = CB.ObjectName;
				C.SubChannelName = CB.SubchannelName;
				C.Default = CB.Default;

				Created.Channels[Indx] = C;
				C.Keyframes = new Keyframe[CB.Keyframes.Count];

				int index = 0;

				List<float> times = new List<float>();
				foreach (KeyValuePair<float,float> K in CB.Keyframes)
				{
					times.Add(K.Key);
				}

				// Sorting is required because Application.Animate scans keyframes in order and
				// stops at the first one not earlier than the current time.
				times.Sort();

				foreach (float T in times)
				{
					Keyframe TheKeyframe = new Keyframe(T,CB.Keyframes[T]);
					C.Keyframes[index] = TheKeyframe;

					// TotalTime uses absolute times, so keyframes at -2 and 1.5 give a TotalTime
					// of 2.
					if (Math.Abs(T) > Created.TotalTime)
						Created.TotalTime = Mathf.Abs(T);

					index++;
				}
				Indx++;
			}

			return Created;
		}

		/// <summary>
		/// Maps every keyframe time, across all channels together, linearly so the earliest becomes
		/// 0 and the latest becomes Multiplier. With times 2, 4 and 6 and Multiplier 3, Range is 4
		/// and the results are 0, 1.5 and 3. Because Min and Range are shared, timing between
		/// channels is kept.
		/// </summary>
		public void Normalise(float Multiplier = 1f)
		{
			float Min = float.MaxValue;
			float Max = float.MinValue;

			foreach (ChannelBuilder CB in Channels)
			{
				foreach (float F in CB.Keyframes.Keys)
				{
					if (F < Min)
						Min = F;
					if (F > Max)
						Max = F;
				}
			}

			float Range = Max - Min;

			foreach (ChannelBuilder CB in Channels)
			{
				Dictionary<float,float> NewKeyframes = new Dictionary<float,float>();

				foreach (KeyValuePair<float,float> K in CB.Keyframes)
				{
					float v = (K.Key - Min) / Range;
					v *= Multiplier;
					NewKeyframes.Add(v,K.Value);
				}

				CB.Keyframes = null;
				CB.Keyframes = NewKeyframes;
			}
		}
	}
}
