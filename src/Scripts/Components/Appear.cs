/*
 * Toggles whether a target object is present. Interacting plays a clip forward or reversed, and
 * when the clip finishes the shared property flips between its appear and disappear values and the
 * prompt text swaps; on disappearing, the target and all its descendants are deactivated. Start
 * reads the property to pick the first prompt, Interact shows and reparents the target and sets
 * the clip direction, and Update waits for the clip to end before committing the new value.
 */
using UnityEngine;

public class Appear : Interaction
{
    public string VariableName = "";
    public bool AnimationTurnsOff=true;
    public string AppearText = "Turn On";
    public string AppearValue = "1";
    public string DisappearText = "Turn Off";
    public string DisappearValue = "0";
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
        Prop = InteractionSystem.Connect(gameObject, VariableName);
        string V = Prop.Value;
        // An empty value counts as disappeared, so a new property starts by offering AppearText.
        if (V == "" || V == DisappearValue)
        {
            Name = AppearText;
        }
        else
        {
            Name = DisappearText;
        }
        base.Start();
    }

    public override void Interact(Interactor I)
    {
        WasAnimating = false;
        if (Prop.Value != AppearValue) Activate(Target, true);  // a hidden target's clip only plays once it is shown
        Target.GetComponent<Animation>().Play(Anim.name);
        State = Target.GetComponent<Animation>()[Anim.name];
        // Direction depends on the current state and AnimationTurnsOff: with it true, disappearing
        // plays forward from the start and appearing plays backward from the end; with it false,
        // the directions swap.
        if (Prop.Value == AppearValue)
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
			Activate(Target,true);
			Target.transform.parent = gameObject.transform;
			Debug.Log("Setting Parent!");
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
    }

	/// <summary>
	/// Depth-first: children are switched before the object itself, so the whole hierarchy under GO
	/// is covered.
	/// </summary>
	void Activate(GameObject GO,bool en)
	{
		for (int i=0;i<GO.transform.childCount;i++)
		{
			Activate(GO.transform.GetChild(i).gameObject,en);
		}
		GO.active=en;
	}

    void Update()
    {
        if (State == null)
        {
            return;
        }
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
                if (Prop.Value != AppearValue)
                {
                    Name = DisappearText;
                    Prop.Set(AppearValue);
                    State = null;
                }
                else
                {
                    Name = AppearText;
                    Prop.Set(DisappearValue);
                    State = null;
					Activate(Target,false);
                }
                Running = false;
            }
        }
    }

}
