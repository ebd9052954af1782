/*
 * Moves an object forward along its local z axis as a shared numeric property falls, turning each
 * drop in value into a proportional step. Start registers with InteractionSystem for the main
 * property and an optional phase property, then calls Prepare, which runs PropertyUpdated once.
 * Update also calls PropertyUpdated whenever the transform has moved, and LastValue and
 * CurrentPosition make an outside repositioning reset the baseline instead of causing a step.
 */
using System;
using UnityEngine;

public class CrawlingAnimation : MonoBehaviour, ISharedPropertyUser
{
    public string PropertyName = "";

    public string IPhaseProperty = "";

    public float EstOffset = 700;
    public float Multiplier = 0.001f;

    public int PhaseOverride = -1;
    public bool Inverted = false;

    private SharedVariable Var;
    private SharedVariable PhaseProp;

    private float LastValue;

    private float ResetTime = 0;

    private Vector3 CurrentPosition = Vector3.zero;

    private MotionPhase Phase = MotionPhase.walking;

    private CrawlingConstraints Constraints;

    private Vector3 InitialPosition = Vector3.zero;

    private float ExPoint = 0;

    private string NeighbourRelationship = "Sequence";

    public GameObject Neighbour;

    public void PropertyUpdated()
    {
        if (Var == null) return;
        // -9999 marks a property holding "^" instead of a number; a repositioning is still
        // recorded, but no step is taken.
        float V = -9999;

        if (Var.Value != "^")
        {
            V = Var.AsFloat;

            if (Inverted) V = Var.Maximum - V;
            if (V < 0) V = 0;
        }

        if (transform.position != CurrentPosition)
        {
            if (gameObject.name == "Roof Support #10")
            {
                Debug.Log("Object Repositioned @ " + Time.time + " with value " + V);
            }
            CurrentPosition = transform.position;
            ResetTime = Time.time;

            LastValue = V;
        }

        // In the frame a repositioning was detected only the baseline is refreshed, so a value
        // change arriving in that same frame causes no step.
        if (ResetTime == Time.time)
        {
            if (gameObject.name == "Roof Support #10")
            {
                Debug.Log("OOS Value Update");
            }
            LastValue = V;
            return;
        }

        if (V == -9999) return;

        float Diff = V - LastValue;

        // Only falling values move the object: LastValue 500 and V 300 give Diff -200, and with
        // Multiplier 0.001 a 0.2 step along local +z; rises only update LastValue.
        if (Diff < 0)
        {
            transform.Translate(new Vector3(0, 0, -(Diff * Multiplier)));
            CurrentPosition = transform.position;
        }
        LastValue = V;
    }

    private void Prepare()
    {
        if (Var == null) return;

        // ExPoint lies 20% into the range from Minimum, or 20% from Maximum when inverted; Minimum
        // 0 and Maximum 1000 give 200 or 800.
        ExPoint = Var.Minimum + ((Var.Maximum - Var.Minimum) * 0.2f);
        if (Inverted) ExPoint = Var.Maximum - ((Var.Maximum - Var.Minimum) * 0.2f);

        PropertyUpdated();
    }

    public void ForceForward(float Diff)
    {
        // Takes the same step as a falling value and updates CurrentPosition, so Update does not
        // treat the move as an outside repositioning.
        transform.Translate(new Vector3(0, 0, -(Diff * Multiplier)));
        CurrentPosition = transform.position;
    }
    // Start is called before the first frame update
    void Start()
    {
        Var = (SharedVariable)InteractionSystem.Depend(gameObject, this, PropertyName);
        if (IPhaseProperty != "") PhaseProp = (SharedVariable)InteractionSystem.Depend(gameObject, this, IPhaseProperty);
        if (PhaseProp != null)
        {
            // A phase value of "1" shifts the object at start by EstOffset times Multiplier, which
            // is 700 × 0.001 = 0.7 units with the defaults.
            if (PhaseProp.Value == "1")
            {
                transform.Translate(new Vector3(0, 0, -(EstOffset * Multiplier)));
                CurrentPosition = transform.position;
            }
        }
        
        if (NeighbourRelationship != "")
        {
            foreach (RelatedTo R in GetComponentsInChildren<RelatedTo>())
            {
                if (R.Relationship == NeighbourRelationship && R.Forwards == false)
                {
                    Neighbour = R.Target;
                }
            }
        }

        InitialPosition = gameObject.transform.position;
        Prepare();
    }

    public Vector3 GetPosition()
    {
        if (Var != null)
        {
            return Var.gameObject.transform.position;
        }

        return Vector3.zero;
    }

    private CrawlingConstraints GetBaseCrawlingAsset(CrawlingAnimation A)
    {
        CrawlingAnimation Current = A;
        CrawlingAnimation Base = A;

        // Follows backward relations from one CrawlingAnimation to the next, taking the first
        // match on each object; the walk stops when there is no match or the target has no
        // CrawlingAnimation, and the last one reached supplies the constraints.
        while (Current != null)
        {
            RelatedTo[] Relations = Current.GetComponentsInChildren<RelatedTo>();
            Current = null;

            foreach (RelatedTo R in Relations)
            {
                if (R.Relationship == NeighbourRelationship && R.Forwards == false)
                {
                    Current = R.Target.GetComponent<CrawlingAnimation>();
                    if (Current != null)
                    {
                        Base = Current;
                    }
                    break;
                }
            }
        }
        
        return Base.GetComponent<CrawlingConstraints>();
    }

    // Update is called once per frame
    void Update()
    {
        // Var may be missing at Start, so each frame retries the dependency and reruns Prepare
        // until it is found.
        if (Var == null)
        {
            Var = (SharedVariable)InteractionSystem.Depend(gameObject, this, PropertyName);
            Prepare();
        }

        if (transform.position != CurrentPosition)
        {
            PropertyUpdated();
            CurrentPosition = transform.position;
        }
    }

    private enum MotionPhase { walking, retracting };
}
