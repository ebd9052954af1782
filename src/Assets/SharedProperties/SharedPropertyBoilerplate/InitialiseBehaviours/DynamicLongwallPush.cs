/*
 * Attaches a LongWallBehaviour3 component to this object and configures it from the string
 * settings above, which are converted into numbers, flags and vectors by the inherited parse
 * helpers. Apply does all the work: it fills the component, adds it to Internals, and returns
 * Internals wrapped in a Created result.
 */
using UnityEngine;

public class DynamicLongwallPush : DynamicBehaviour 
{
	public string Target;
	public string Relationship = "Profile";
	public string Forward = "0,0,1";
    public string PanlinePitchScaling = "-1,0,0";
    public string PanlineRollScaling = "0,1,0";
    public string PanlineYawScaling = "0,0,0";
    public string Multiplier = "0.001";
	public string MaxExtension = "900";
	public string Inverted = "1";
	public string PressureThreshold = "200";
    public string SnakeLength = "10";
	public string BasePath = "Relay Bar/Base";
	public string ExtensionPath = "";
    public string PanlinePitchPath = "";
    public string PanlineForward = "";
	public string Deadband = "0";
	public string FilterUnder = "0";
	public string ConstraintAngle = "12";
    public string Correct = "no";
    public string InvertAngle = "no";
    public string CorrectDistance = "0.5";
    public string FlipPanRoll = "0";

    public override Created Apply()
	{
		GameObject myObj = gameObject;
		// If there is no object, nothing is added, and the result holds only what Internals
		// already contained.
		if (myObj != null)
		{
			LongWallBehaviour3 behaviour = myObj.AddComponent<LongWallBehaviour3>();
			behaviour.Relationship = Relationship;
			behaviour.WorldMultiplier = ParseFloat(Multiplier, "", null, "");		//Converts Prop Units to m
			behaviour.InvertedPush = ParseBool(Inverted, "", null);		//1 is Retracted
			behaviour.MaxStroke = ParseFloat(MaxExtension, "", null, "");		//Maximum Push (Prop Units)
			behaviour.SetThreshold = ParseFloat(PressureThreshold, "", null, "");	//Set Pressure Threshold (Prop Units)
			// The cast truncates toward zero, so a setting of "10.7" becomes a minimum snake
			// length of 10.
			behaviour.MinSnakeLength = (int)ParseFloat(SnakeLength, "", null, "");		//Reset Lower Bound Snake Length
			behaviour.RelativeExtension = ExtensionPath;		//Path to Push Prop
            behaviour.RelativePanlinePitch = PanlinePitchPath;
            behaviour.DistanceThreshold = ParseFloat(CorrectDistance,"",null,"");
            behaviour.Deadband = ParseFloat(Deadband, "", null, "");

            behaviour.BasePath = BasePath;			//Path to Resting Base from Roof Support
            behaviour.Correct = ParseBool(Correct, "", null);
            behaviour.ConstraintAngle = ParseFloat(ConstraintAngle, "",null,"");
            behaviour.InvertAngle = ParseBool(InvertAngle, "", null);
            behaviour.Filter = ParseFloat(FilterUnder, "", null, "");

            behaviour.PanlinePitchScaling = ParseVector3(PanlinePitchScaling);
            behaviour.PanlineRollScaling = ParseVector3(PanlineRollScaling);
            behaviour.PanlineYawScaling = ParseVector3(PanlineYawScaling);
            behaviour.FlipPanRoll = ParseBool(FlipPanRoll, "", null);

            // Setting PanlineForward does two things: it supplies the vector and turns on
            // panline-relative mode. Leaving it empty touches neither, so the component keeps its
            // own defaults for both.
            if (PanlineForward != "")
            {
                behaviour.LFV = ParseVector3(PanlineForward);
                behaviour.PanlineRelative = true;
            }

			// The component must be in Internals before the return, because the array in Created
			// is built from that list.
			Internals.Add(behaviour);
		}

		return new Created(Internals.ToArray(), null);
	}


}
