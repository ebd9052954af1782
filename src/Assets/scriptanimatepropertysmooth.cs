/*
 * Script step that eases a shared property from its current numeric value to Value over Duration
 * seconds. It writes the property on every update and finishes when the curve reaches 1.
 */
using UnityEngine;

public class animatepropertysmooth : ScriptStep
{
    public string Target;
    public string Value = "100";
    public string Duration = "2";
    float Timing = 2.0f;
    public override void Begin()
    {
         Prop = InteractionSystem.GetProp(Target);
        
        if (Prop == null)
            Finished();

        // Parse errors are swallowed, and any field not yet parsed keeps its default.
        try
        {
            Timing = float.Parse(Duration);
            ToValue = float.Parse(Value);
            FromValue = float.Parse(Prop.Value);
        }
        catch
        {
        }

        StartTime = Time.time;
    }

    float StartTime = -1;
    float ToValue = 100;
    SharedProperty Prop;
    float FromValue;
    public override void OnUpdate()
    {
        var delta = (Time.time - StartTime) / Timing;

        var smooth = Mathf.SmoothStep(0, 1, delta);

        // Smoothing twice strengthens the ease. For example, delta 0.25 gives about 0.156 and then
        // about 0.066.
        var fake = Mathf.SmoothStep(0, 1, smooth);

        // SmoothStep clamps delta, so fake is exactly 1 once the duration has passed and the last
        // value set is ToValue.
        if (fake >= 1)
        {
            Prop.Set(Mathf.Lerp(FromValue, ToValue, fake).ToString());
            Finished();
            return;
        }
    
        Prop.Set(Mathf.Lerp(FromValue, ToValue, fake).ToString());
    }
}
