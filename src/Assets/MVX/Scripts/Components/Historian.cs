using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

// The recorded-history reader that PlaybackUI plays back: a provider reads records (a time stamp and one numeric value
// per field) from a source, and InterHistory finds the record in force at a chosen time.
namespace Historian
{
	public class Field
	{
		public string Name;
	}

	public class FieldValue
	{
		public float Value;
	}

	public class HistoryRecord
	{
		public DateTime Stamp;
		public FieldValue[] Values;
	}

	public abstract class HistoryProvider
	{
		public string Address;
		public Field[] Fields = new Field[0];

		public abstract void Open(string Address);
		/// <summary>The next record in time order, or null at the end.</summary>
		public abstract HistoryRecord Next();
		public abstract void Close();
	}

	/// <summary>Tab-delimited text: a header line "time TAB field TAB field...", then one line per record.</summary>
	public class TDHistoryProvider : HistoryProvider
	{
		StreamReader Reader;

		public override void Open(string Addr)
		{
			Address = Addr;
			Reader = new StreamReader(Addr);
			string[] Header = Reader.ReadLine().Split('\t');
			Fields = new Field[Header.Length - 1];
			for (int i = 1; i < Header.Length; i++)
				Fields[i - 1] = new Field { Name = Header[i].Trim() };
		}

		public override HistoryRecord Next()
		{
			string Line;
			while ((Line = Reader.ReadLine()) != null)
			{
				if (Line.Trim() == "")
					continue;
				string[] Parts = Line.Split('\t');
				HistoryRecord R = new HistoryRecord();
				R.Stamp = DateTime.Parse(Parts[0], CultureInfo.InvariantCulture);
				R.Values = new FieldValue[Fields.Length];
				for (int i = 0; i < Fields.Length; i++)
				{
					R.Values[i] = new FieldValue();
					if (i + 1 < Parts.Length)
						float.TryParse(Parts[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out R.Values[i].Value);
				}
				return R;
			}
			return null;
		}

		public override void Close()
		{
			if (Reader != null)
				Reader.Close();
			Reader = null;
		}
	}

	/// <summary>Plays a provider's records: Update picks the record in force at CurrentTime (stepped by Granularity seconds).</summary>
	public class InterHistory
	{
		public enum RecordingState
		{
			before,
			during,
			after
		}

		public DateTime CurrentTime;
		public int Granularity;
		public RecordingState State = RecordingState.before;
		public HistoryRecord Record;

		HistoryProvider Provider;
		List<HistoryRecord> Records = new List<HistoryRecord>();

		public InterHistory(HistoryProvider P)
		{
			Provider = P;
		}

		/// <summary>Reads the provider's records; false when there are none.</summary>
		public bool Begin()
		{
			Records.Clear();
			HistoryRecord R;
			while ((R = Provider.Next()) != null)
				Records.Add(R);
			Provider.Close();
			return Records.Count > 0;
		}

		public void Update()
		{
			if (Records.Count == 0)
				return;

			DateTime T = CurrentTime;
			if (Granularity > 0)
			{
				double Steps = Math.Floor((T - Records[0].Stamp).TotalSeconds / Granularity);
				T = Records[0].Stamp.AddSeconds(Steps * Granularity);
			}

			if (T < Records[0].Stamp)
			{
				State = RecordingState.before;
				Record = Records[0];
				return;
			}
			if (T > Records[Records.Count - 1].Stamp)
			{
				State = RecordingState.after;
				Record = Records[Records.Count - 1];
				return;
			}

			State = RecordingState.during;
			int i = 0;
			while (i + 1 < Records.Count && Records[i + 1].Stamp <= T)
				i++;
			Record = Records[i];
		}
	}
}
