/*
 * Drives a material colour and a legacy Animation clip from one shared property. Each update looks
 * up the colour listed for the new value in States; while the clip is in its played-forward state,
 * the clip is rewound first and the colour is deferred until Update sees the animation stop, after
 * which the colour is set and the clip plays forward again. Separately, any value other than
 * VarValue plays the clip forward and VarValue rewinds it, with State recording which direction
 * was last started.
 */
using UnityEngine;

[System.Serializable]
public class StateColorStages
{
    public string Value;
    public Color Color;
}

public class StateColorAnimation : MonoBehaviour, ISharedPropertyUser
{
    public string VarName = "";
    public string VarValue = "";
    public StateColorStages[] States;
    public GameObject Target;
    public AnimationClip Anim;
    public float WindDownSpeed = 1;
    public float WindUpSpeed = 1;
    public string MaterialProperty = "";
    /// <summary>
    /// Set while a colour change waits for the rewind to finish; cleared once Update applies it, or
    /// when the value returns to VarValue, in which case the pending colour is dropped.
    /// </summary>
    bool NextColorWhenDone;
    Color NextColor = Color.white;
    bool State;
    SharedProperty Prop;

    void Start()
    {
        if (Target == null)
        {
            Target = gameObject;
        }
        Prop = InteractionSystem.Depend(gameObject,this, VarName);
        PropertyUpdated();
    }

    void Update()
    {
        if (NextColorWhenDone)
        {
            // isPlaying turns false when the reversed clip reaches its start, so the colour
            // changes at the rewound pose before the clip plays forward again.
            if (!Target.GetComponent<Animation>().isPlaying)
            {
                // The renderer is taken from this object, not from Target.
                GetComponent<Renderer>().material.SetColor(MaterialProperty, NextColor);
                Target.GetComponent<Animation>().Play(Anim.name);
                Target.GetComponent<Animation>()[Anim.name].time = 0;
                Target.GetComponent<Animation>()[Anim.name].speed = WindDownSpeed;
                NextColorWhenDone = false;
            }
        }
    }

    public void PropertyUpdated()
    {
        foreach (StateColorStages Stage in States)
        {
            // Only the first stage whose Value matches is used, because both branches break out of
            // the loop.
            if (Prop.Value == Stage.Value)
            {
                if (!State)
                {
                    GetComponent<Renderer>().material.SetColor(MaterialProperty, Stage.Color);
                    break;
                }
                else
                {
                    NextColorWhenDone = true;
                    NextColor = Stage.Color;
                    Target.GetComponent<Animation>().Play(Anim.name);
                    Target.GetComponent<Animation>()[Anim.name].normalizedTime = 1.0f;
                    Target.GetComponent<Animation>()[Anim.name].speed = -WindUpSpeed;
                    break;
                }
            }
        }
        // This runs after the colour lookup, so a value absent from States still plays or rewinds
        // the clip.
        if (Prop.Value != VarValue)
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
                Target.GetComponent<Animation>()[Anim.name].normalizedTime = 1.0f;
                Target.GetComponent<Animation>()[Anim.name].speed = -WindUpSpeed;
                State = false;
                // Returning to VarValue rewinds the clip without any later colour change.
                NextColorWhenDone = false;
            }
        }
    }

}
