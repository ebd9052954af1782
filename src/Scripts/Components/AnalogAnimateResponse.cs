/*
 * Drives a legacy Animation clip like a gauge: each change of the shared variable is mapped onto
 * the clip's normalized time, and the clip is played briefly so that it shows the matching pose.
 */
using UnityEngine;

public class AnalogAnimateResponse : MonoBehaviour, ISharedPropertyUser
{
    public string VarName="";
    public AnimationClip Anim;
    public bool Reverse;
    AnimationState ActiveAnim;
    int FrameDelay;
    SharedVariable Prop;

    void Start()
    {
        Prop = (SharedVariable)InteractionSystem.Depend(gameObject, this, VarName);
        PropertyUpdated();
    }

    public void Update()
    {
        if (FrameDelay > 0)
        {
            FrameDelay--;
            if (FrameDelay <= 0)
            {
                gameObject.GetComponent<Animation>().Stop();
            }
        }
    }

    public void PropertyUpdated()
    {
		if (Prop.Value=="^") return;
        // The value is scaled between Minimum and Maximum, e.g. 25 with range 0 to 100 gives 0.25,
        // which Reverse turns into 0.75.
        float F = (Prop.AsFloat - Prop.Minimum) / (Prop.Maximum - Prop.Minimum);
        if (ActiveAnim==null)
        {
            ActiveAnim=gameObject.GetComponent<Animation>()[Anim.name];
        }
        ActiveAnim.speed=0.1f;
        if (Reverse)
        {
            ActiveAnim.normalizedTime = 1.0f-F;
        }
        else
        {
            ActiveAnim.normalizedTime = F;
        }
        gameObject.GetComponent<Animation>().Play(Anim.name);
        // Update counts this down and stops the Animation at zero, so the pose is held after three
        // frames instead of running on.
        FrameDelay = 3;
    }
}
