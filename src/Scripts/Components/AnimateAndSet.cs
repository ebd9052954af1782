/*
 * Writes a fixed value into a shared property when the object is interacted with. Without a clip
 * it writes at once; with a clip it writes only after the clip has played on the target, where
 * Interact starts the clip and Update watches its state for the end.
 */
using UnityEngine;

public class AnimateAndSet : Interaction
{
    public string VariableName = "";
    public string VariableValue = "";
    bool WasAnimating;
    AnimationState State;
    public GameObject Target;
    public AnimationClip Anim;
    SharedProperty Prop;

    void Start()
    {
        if (Target == null)
        {
            Target = gameObject;
        }
        Prop = InteractionSystem.Link(gameObject, VariableName);
    }

    public override void Interact(Interactor I)
    {
        if (Anim != null)
        {
            Target.GetComponent<Animation>().Play(Anim.name);
            State = Target.GetComponent<Animation>()[Anim.name];
            Running = true;
        }
        else
        {
            Prop.Set(VariableValue);
        }
    }

    void Update()
    {
        if (State == null)
        {
            return;
        }
        // The end is taken as the first frame normalizedTime is back at zero after having been
        // positive; clearing State then makes Update idle again.
        if (State.normalizedTime > 0.0f)
        {
            if (!WasAnimating)
            {
                WasAnimating = true;
            }
        }
        else
        {
            if (WasAnimating)
            {
                Prop.Set(VariableValue);
                Running = false;
                WasAnimating = false;
                State = null;
            }
        }
    }
}
