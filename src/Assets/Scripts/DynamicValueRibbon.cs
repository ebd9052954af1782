using UnityEngine;
public class DynamicValueRibbon : DynamicBehaviour
{
    public string Property = "";
    public string Age = "86400";
    public string Samples = "400";
    public string Size = "1.5";
    public string Movement = "1";
    public override DynamicBehaviour.Created Apply()
    {
        ValueRibbon RT = gameObject.AddComponent<ValueRibbon>();
        RT.enabled = false;

        RT.SampleCount = ParseInt(Samples, 400); // Smaller number here = fewer samples built up
        RT.Timespan = ParseInt(Age, 24 * 60 * 60); // real-time duration of trail at low ages

        RT.Value = ParseFloat("[" + Property + "]", "Value", RT);

        RT.Size = ParseFloat(Size);
        RT.MovementThreshold = ParseFloat(Movement);

        RT.ExtraProperty = 0;
        RT.TrailMaterial = Resources.Load("Materials/RibbonMaterial") as Material; // needed for trail renderer

        string PropString = ParseProperty(Property).ToLower(); // get the actual property we're tracking

        foreach (ARDIServer.Prop P in DataCore.GetCore().GetComponent<ARDIServer>().ARDIProperties)
        {
            if (P.Name.ToLower() == PropString)
            {
                RT.ExtraProperty = P.ID;
                break;
            }
        }

        Internals.Add(RT);
        OnlyActiveWhenEnabled(RT);

        DisplayMode DI = gameObject.AddComponent<DisplayMode>();
        DI.Visible = DisplayMode.Visibility.alternateonly; // display mode, if used, will turn off alternate mesh and enable self
        DI.Name = Property;
        DI.ActiveBehaviours = new System.Collections.Generic.List<MonoBehaviour> { RT }.ToArray();
        DI.BehavioursOnly = true;
        Internals.Add(DI);

        return new DynamicBehaviour.Created(Internals.ToArray(), null);
    }
}
