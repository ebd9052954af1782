using UnityEngine;

/// <summary>
/// Plays AnimTwo when the condition exceeds PlayTwoWhenOver, otherwise AnimOne. It then holds the
/// clip at Position's fraction of its Minimum to Maximum range.
/// </summary>
public class ConditionalAnimationSplitter : MonoBehaviour, ISharedPropertyUser
{
    int Pause = 0;
    AnimationClip Current;
    public AnimationClip AnimOne;
    public AnimationClip AnimTwo;
    public bool Invert;
    public string AnimateProperty;
    public string ConditionProperty;
    public float PlayTwoWhenOver = 100;
    SharedVariable Condition;
    SharedVariable Position;
    public float Offset;

    public void PropertyUpdated()
    {
        if (Condition == null || Position == null)
        {
            return;
        }
        // Check our condition, and see if we have a new animation
        // to be playing as a base.
        if (float.Parse(Condition.Value) > PlayTwoWhenOver)
        {
            if (Current != AnimTwo)
            {
                if (Current!=null)
                {
                    GetComponent<Animation>().Stop(Current.name);
                }
                Current = AnimTwo;
                GetComponent<Animation>().Play(Current.name);
                // Update counts this down and stops the Animation two frames after a clip switch.
                Pause = 2;
            }
        }
        else
        {
            if (Current != AnimOne)
            {
                if (Current != null)
                {
                    GetComponent<Animation>().Stop(Current.name);
                }
                Current = AnimOne;
                GetComponent<Animation>().Play(Current.name);
                Pause = 2;
            }
        }
        // Now we can work out our position in the animation,
        // invert if required, and then pause to it.
        float Travel = (float.Parse(Position.Value)-Position.Minimum)/(Position.Maximum-Position.Minimum);
        if (Invert)
        {
            Travel = 1.0f - Travel;
        }
        // Speed 0 holds the clip at normalizedTime instead of letting it play on.
        GetComponent<Animation>()[Current.name].speed = 0;
        GetComponent<Animation>()[Current.name].normalizedTime = Travel;
    }

    /// <summary>
    /// Depend can return null; Update keeps retrying until both variables are found.
    /// </summary>
    private void Start()
    {
        if (Condition == null || Position == null)
        {
            if (Condition == null)
                Condition = (SharedVariable)InteractionSystem.Depend(gameObject, this, ConditionProperty);
            if (Position == null)
                Position = (SharedVariable)InteractionSystem.Depend(gameObject, this, AnimateProperty);
            if (Condition != null && Position != null)
            {
                PropertyUpdated();
            }
        }
    }

    private void Update()
    {
        // We only need to obtain dependencies if we don't have our
        // watched item, we don't need to even use our animations
        // as they are a pure function of the watched parameter.
        if (Condition == null || Position == null)
        {
            if (Condition == null)
                Condition = (SharedVariable)InteractionSystem.Depend(gameObject, this, ConditionProperty);
            if (Position == null)
                Position = (SharedVariable)InteractionSystem.Depend(gameObject, this, AnimateProperty);
            if (Condition != null && Position != null)
            {
                PropertyUpdated();
            }
        }
        if (Pause > 0)
        {
            Pause--;
            if (Pause == 0)
            {
                GetComponent<Animation>().Stop();
            }
        }
    }
}
