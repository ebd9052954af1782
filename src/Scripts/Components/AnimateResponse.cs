/*
 * Plays a legacy Animation clip forward when a shared property takes VarValue and backward when it
 * leaves it, on Target or on this object when none is set. The State flag records which direction
 * was last started, so repeated updates with the same match result do not restart the clip.
 */
using UnityEngine;

public class AnimateResponse : MonoBehaviour, ISharedPropertyUser
{
    public string VarName = "";
    public string VarValue = "";
    public GameObject Target;
    public AnimationClip Anim;
    bool State;
    public float WindDownSpeed = 1;
    public float WindUpSpeed = 2;
    SharedProperty Prop;

    void Start()
    {
        if (Target == null)
        {
            Target = gameObject;
        }
        Prop = InteractionSystem.Depend(gameObject,this, VarName);
    }

    public void PropertyUpdated()
    {
        if (Prop.Value == "^") return;
        if (Prop.Value == VarValue)
        {
            if (!State)
            {
                Target.GetComponent<Animation>().Play(Anim.name);
                Target.GetComponent<Animation>()[Anim.name].time = 0;
                Target.GetComponent<Animation>()[Anim.name].speed = WindDownSpeed;
                State = true;
            }
        }
        else
        {
            if (State)
            {
                Target.GetComponent<Animation>().Play(Anim.name);
                // Rewinding starts at the end with negative speed, e.g. a 2 s clip with
                // WindUpSpeed 2 returns to its start in 1 s.
                Target.GetComponent<Animation>()[Anim.name].normalizedTime = 1.0f;
                Target.GetComponent<Animation>()[Anim.name].speed = -WindUpSpeed;
                State = false;
            }
        }
    }

}
