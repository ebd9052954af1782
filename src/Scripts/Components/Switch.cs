/*
 * Toggles a shared property between an on value and an off value through interaction, keeping the
 * prompt text in step with the state. Start binds the property and picks the first prompt.
 * Interact plays the clip in the direction that fits the current state, and Update commits the
 * toggle once the clip ends; if the clip cannot be started, Interact toggles at once instead.
 */
using UnityEngine;

public class Switch : Interaction
{
    public string VariableName = "";
    public bool AnimationTurnsOff=true;
    public string SwitchOnText = "Turn On";
    public string SwitchOnValue = "1";
    public string SwitchOffText = "Turn Off";
    public string SwitchOffValue = "0";
    bool WasAnimating;
    AnimationState State;
    public GameObject Target;
    public AnimationClip Anim;
    SharedProperty SwitchValue;
    string OldVariableName = "";

    void Start()
    {
        if(Target==null)
        {
            Target=gameObject;
        }
		SwitchValue = InteractionSystem.Connect(gameObject, VariableName);
		// Without a property the switch stops here, before the prompt is set and before base.Start
		// runs.
		if (SwitchValue==null)
		{
			Debug.LogError("Switch Function - Invalid Variable : "+VariableName);
			return;
		}
        string V = SwitchValue.Value;
        if (V == "" || V == SwitchOffValue)
        {
            Name = SwitchOnText;
        }
        else
        {
            Name = SwitchOffText;
        }
        base.Start();
    }

    public override void Interact(Interactor I)
    {
        WasAnimating = false;
        try
        {

            Target.GetComponent<Animation>().Play(Anim.name);
            State = Target.GetComponent<Animation>()[Anim.name];

            // Empty counts as off. With AnimationTurnsOff true, switching on plays backward from
            // the end and switching off plays forward; with it false, the directions swap.
            if (SwitchValue.Value == "" || SwitchValue.Value == SwitchOffValue)
            {

                if (!AnimationTurnsOff)
                {
                    State.time = 0.0f;
                    State.speed = 1.0f;
                }
                else
                {
                    State.normalizedTime = 1.0f;
                    State.speed = -1.0f;
                }
            }
            else
            {
                if (!AnimationTurnsOff)
                {
                    State.normalizedTime = 1.0f;
                    State.speed = -1.0f;
                }
                else
                {
                    State.time = 0.0f;
                    State.speed = 1.0f;
                }
            }
            Running = true;
        }
        catch
        {
            // Any failure above, such as no Animation component or no clip, lands here and the
            // value flips immediately.
            if (SwitchValue.Value == "" || SwitchValue.Value == SwitchOffValue)
            {
                Name = SwitchOffText;
                SwitchValue.Set(SwitchOnValue);
                State = null;
            }
            else
            {
                Name = SwitchOnText;
                SwitchValue.Set(SwitchOffValue);
                State = null;
            }
            Running = false;
        }
    }

    void Update()
    {
        if (State == null)
        {
            return;
        }
        // OldVariableName starts empty, so the first animated frame with a non-empty name
        // unsubscribes and reconnects; later edits to VariableName rebind the same way.
        if (VariableName!=OldVariableName)
        {
			if (SwitchValue!=null)
			{
            	SwitchValue.Unsubscribe(gameObject);
            }
            SwitchValue = InteractionSystem.Connect(gameObject,VariableName);
            OldVariableName = VariableName;
        }
        // The end is taken as the first frame normalizedTime is at zero or below after having been
        // positive.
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
                if (SwitchValue.Value == "" || SwitchValue.Value == SwitchOffValue)
                {
                    Name = SwitchOffText;
                    SwitchValue.Set(SwitchOnValue);
                    State = null;
                }
                else
                {
                    Name = SwitchOnText;
                    SwitchValue.Set(SwitchOffValue);
                    State = null;
                }
                Running = false;
            }
        }
    }
}
