/*
 * Maps a shared variable's numeric value onto a playback position in an Animator state, so the
 * pose of ToOperate follows the value between the variable's Minimum and Maximum.
 */
using UnityEngine;

public class MechanimAnalogAnimateResponse : MonoBehaviour, ISharedPropertyUser
{

    public string VarName = "";
    public string StateName;
    public int Layer;
    public bool Reverse;
    public Animator ToOperate;
    Animator Anm;
    int FrameDelay;
    SharedVariable Prop;

    void Start()
    {
        Prop = (SharedVariable)InteractionSystem.Depend(gameObject, this, VarName);
        Anm = gameObject.GetComponent<Animator>();
        if (Prop != null)
        {
            PropertyUpdated();
        }
    }
    public void PropertyUpdated()
    {
        if (Prop.Value == "^") return;
        float Value = float.Parse(Prop.Value);
        float F = (Value - Prop.Minimum) / (Prop.Maximum - Prop.Minimum);
        if (float.IsNaN(Value))
        {
            return;
        }
        else
        {
            if (Reverse)
            {
                F = 1.0f - F;
            }
        }
        // Exact endpoints are moved inward, e.g. a value equal to Maximum plays at 0.99 rather
        // than 1.
        if (F == 0) F = 0.01f;
        if (F == 1.0f) F = 0.99f;
        // Layer -1 plays the first state found with StateName, starting at normalized time F.
        ToOperate.Play(StateName, -1, F);
        FrameDelay = 3;
    }
}
