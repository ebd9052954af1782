using System.Collections.Generic;

// The samples handed to an INonTrivialHistory: one channel per property, each with its timestamped values.
public class NTHistoryPackage
{
	public class Channel
	{
		public SharedProperty Prop;
		public HistoryPlayback.HistoryPoint Samples;
	}

	public List<Channel> Channels = new List<Channel>();
}
