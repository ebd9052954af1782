/*
 * Animates shared properties along piecewise-linear keyframe curves. AddCurve parses a definition
 * such as "0=1:2=5" into points timed from the current time. While not paused, Update steps each
 * curve: it waits for the first point, interpolates across the current pair of points, and moves
 * to the next pair once its end time has passed. At the last point it writes the final value,
 * marks the curve finished and removes it.
 */
using UnityEngine;
using System.Collections.Generic;

public class PropertyAnimationManager : MonoBehaviour {

	public class CurvePoint
	{
		public float Time;
		public float Value;
	}

	public class Curve
	{
		public List<CurvePoint> Point;
		public SharedProperty Prop;
		public float AnimatingFromValue;
		public float AnimatingFromTime;
		public float AnimatingToValue;
		public float AnimatingToTime;
		public float AnimationSpan;
		public bool Finished;
		public int LastIndex=-1;

		/// <summary>
		/// Shifts the current segment and every point by Amt seconds; the span stays the same.
		/// </summary>
		public void Bump(float Tm,float Amt)
		{
			AnimatingFromTime += Amt;
			AnimatingToTime += Amt;
			AnimationSpan = AnimatingToTime - AnimatingFromTime;
			foreach(CurvePoint C in Point)
			{
				C.Time += Amt;
			}
		}
	}

	public List<Curve> Curves = new List<Curve>();


	bool m_Paused;

    public bool Playing
    {
        get
        {
            return !m_Paused;
        }
    }

	public void Pause()
	{
		m_Paused = true;
	}

	public void Resume()
	{
		m_Paused = false;
	}

	void Start () {
	}

    /// <summary>
    /// "A.B.prop" splits at the last dot: the object is looked up at "A.B" and "prop" is the
    /// property name. A name without a dot gives null and adds no curve.
    /// </summary>
    public Curve AddCurve(string Name, string CurveDef,float Offset=0f)
    {
        InteractionSystem IS = DataCore.GetCore().GetComponent<InteractionSystem>();

        if (Name.Contains("."))
        {
            int li = Name.LastIndexOf(".");
            string strname = Name.Substring(li + 1, Name.Length - (li + 1));
            string stroname = Name.Substring(0, li);
            GameObject OGO = VEAssetHierarchy.Find(stroname, null);
            SharedProperty SP = IS.GetProperty(strname, OGO);
            return AddCurve(SP, CurveDef, Offset);
        }

        return null;
    }

    public Curve AddCurve(SharedProperty P, string CurveDef, float Offset = 0f)
    {
        Curve C = new Curve(); 

        float Now = Time.time;

        // With an offset, an extra point at Now holds the current value. Example: Offset 2 and
        // "0=5" ramp from the current value to 5 over 2 seconds.
        if (Offset > 0f)
        {
            /// Add an initial point
            /// 
            
            if (C.Point == null) C.Point = new List<CurvePoint>();
            CurvePoint CP = new CurvePoint();
            CP.Time = Now;
            CP.Value = P.AsFloat;
            C.Point.Add(CP);
        }
        C.Prop = P;

        try
        {
            string[] Pairs = CurveDef.Split(':');
            foreach (string PP in Pairs)
            {

                // A pair with no "=" or an unparsable time throws; the error is logged and the
                // curve is returned without being added to Curves.
                string[] Pair = PP.Split('=');
                CurvePoint CP = new CurvePoint();
                float Tm = float.Parse(Pair[0]);
                float Vl = 0f;
                if (!float.IsNaN(P.AsFloat))
                {
                    Vl = P.AsFloat;
                }
                // "*" keeps the property's value at parse time (0 if that is NaN); any other
                // unparsable value becomes 0.
                if (Pair[1] != "*")
                {
                    try
                    {
                        Vl = float.Parse(Pair[1]);
                    }
                    catch
                    {
                        Vl = 0f;
                    }
                }

                CP.Time = Tm + Now + Offset;
                CP.Value = Vl;
                if (C.Point == null) C.Point = new List<CurvePoint>();
                C.Point.Add(CP);
            }

            Curves.Add(C);
        }
        catch (System.Exception E)
        {
            Debug.LogError(E.Message + " / " + E.StackTrace);
        }

        return C;
    }

	// Update is called once per frame
	void Update () {
		if (m_Paused) return;

		List<int> Elim = new List<int>();

		float Now = Time.time;

		int i=-1;
		foreach(Curve C in Curves)
		{
			i++;
			if (C.LastIndex == -1)
			{
				// The curve stays idle until its first point's time arrives.
				if (C.Point[0].Time > Now) continue;
				C.LastIndex = 0;
				if (C.Point[0].Time <= Now)
				{
					C.AnimatingFromTime = C.Point[0].Time;
					if (float.IsNaN(C.AnimatingFromValue))
					{
						C.AnimatingFromValue = C.Prop.AsFloat;
					}
					else
					{
						C.AnimatingFromValue = C.Point[0].Value;
					}
					// With a single point, ToIdx is 0, so start and end share a time and the curve
					// finishes as soon as Now is past it.
					int ToIdx = Mathf.Min(1, C.Point.Count - 1);
					C.AnimatingToTime = C.Point[ToIdx].Time;
					if (float.IsNaN(C.AnimatingToValue))
					{
						C.AnimatingToValue = C.Prop.AsFloat;
					}
					else
					{
						C.AnimatingToValue = C.Point[ToIdx].Value;
					}
					C.AnimationSpan = C.AnimatingToTime - C.AnimatingFromTime;
					C.LastIndex = ToIdx;
				}
			}
			// Moves forward at most one segment per frame, writing the start value of the new
			// segment.
			if (Now > C.AnimatingToTime)
			{
				if (C.LastIndex == C.Point.Count - 1)
				{
					/// We're done with this one.
					///

					Elim.Add(i);
					C.Prop.SetNumeric(C.AnimatingToValue,true);
					C.Finished = true;
					continue;
				}

				{
					C.AnimatingFromTime = C.AnimatingToTime;
					C.AnimatingFromValue = C.AnimatingToValue;

					C.LastIndex++;
					C.AnimatingToValue = C.Point[C.LastIndex].Value;
					C.AnimatingToTime = C.Point[C.LastIndex].Time;
				}

				C.AnimationSpan = C.AnimatingToTime - C.AnimatingFromTime;
				C.Prop.SetNumeric(C.AnimatingFromValue,true);
			}

			// Compute between Value and To.

			if (C.AnimatingFromValue != C.AnimatingToValue)
			{
				// Mathf.Lerp clamps Thru to 0..1. Example: from 1 at 10s to 5 at 12s, with Now at
				// 11s, Thru is 0.5 and the value is 3. Nothing is written when the two values are
				// equal.
				float Thru = (Now - C.AnimatingFromTime) / C.AnimationSpan;
				C.Prop.SetNumeric(Mathf.Lerp(C.AnimatingFromValue, C.AnimatingToValue, Thru),true);
			}
		}

		// Indexes are stored in ascending order, so removing from the end keeps the earlier ones
		// valid.
		for (int i2 = Elim.Count - 1; i2 >= 0; i2--)
		{
			Curves.RemoveAt(Elim[i2]);
		}
	}
}
