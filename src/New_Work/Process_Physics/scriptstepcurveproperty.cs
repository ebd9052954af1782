/*
 * These script steps drive a PropertyAnimationManager on the DataCore object and add that
 * component on first use. scriptcurveproperty starts a named curve on a target with a numeric
 * offset. It finishes when the curve reports finished or could not be created. The pause and
 * resume steps call the manager once and finish immediately.
 */
using UnityEngine;


public class scriptcurveproperty : ScriptStep
{
    public string Target;
    public string Curve;
    public string Offset = "0";

	PropertyAnimationManager.Curve Cv;

    public override void Begin()
    {
        base.Begin();

        PropertyAnimationManager PAM = DataCore.GetCore().GetComponent<PropertyAnimationManager>();

        if (PAM == null)
        {
            PAM = DataCore.GetCore().AddComponent<PropertyAnimationManager>();
        }


		// Offset is text and must parse as a float; the default "0" parses to 0.
		float Of = float.Parse (Offset);
        Cv = PAM.AddCurve(Target, Curve,Of);
		// A null curve ends the step at once instead of waiting on it.
		if (Cv == null) {
			Finished ();
		}
    }

    public override void OnUpdate()
    {
        if (Cv.Finished)
        {
            Finished();
        }
    }
}
public class scriptcurvepause : ScriptStep
{
	PropertyAnimationManager.Curve Cv;

	public override void Begin()
	{
		base.Begin();

		PropertyAnimationManager PAM = DataCore.GetCore().GetComponent<PropertyAnimationManager>();

		if (PAM == null)
		{
			PAM = DataCore.GetCore().AddComponent<PropertyAnimationManager>();
		}

		PAM.Pause ();

		Finished ();
	}
}
public class scriptcurveresume : ScriptStep
{
	PropertyAnimationManager.Curve Cv;

	public override void Begin()
	{
		base.Begin();

		PropertyAnimationManager PAM = DataCore.GetCore().GetComponent<PropertyAnimationManager>();

		if (PAM == null)
		{
			PAM = DataCore.GetCore().AddComponent<PropertyAnimationManager>();
		}

		PAM.Resume ();

		Finished ();
	}
}
