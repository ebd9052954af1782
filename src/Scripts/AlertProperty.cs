/*
 * Raises or clears an alarm with AlarmManager depending on whether one shared property's float
 * value meets a configured comparison. Start binds the property through
 * InteractionSystem.DependLate, and PropertyUpdated evaluates the bound value whenever it is
 * called. The AlarmActive flag means Alarm is sent only when the state changes to triggered, and
 * Remove is issued only while an alarm is outstanding. OnDestroy also removes an alarm that is
 * still active. The alarm key is Name plus " on " plus the Identity name, or the GameObject name
 * when there is no Identity.
 */
using System.Collections.Generic;
using UnityEngine;

public class AlertProperty : MonoBehaviour,ISharedPropertyUser
{
    /// <summary>
    /// ge and le include ReferenceValue. The window modes treat ReferenceValue as the lower bound
    /// and ReferenceValueB as the upper bound.
    /// </summary>
    public enum ValueComparison {
        greater,
        lower,
        ge,
        le,
        equal,
        notequal,
        window_in,
        window_out
    }
    public string Property;
    public float ReferenceValue;
    /// <summary>
    /// Read only by window_in and window_out.
    /// </summary>
    public float ReferenceValueB;
    public ValueComparison Function;
    
    private LatePropertyBinding LP;
    private bool AlarmActive = false;
    public string Name = "Alarm";
    /// <summary>
    /// One instance is reused, and its fields are rewritten each time the alarm is raised.
    /// </summary>
    private AlarmDetail Det = new AlarmDetail();
    // Start is called before the first frame update
    void Start()
    {
        // LP stays null until Start runs, and PropertyUpdated dereferences it without a check.
        LP = InteractionSystem.DependLate(gameObject, this, Property, false);
    }

    private void OnDestroy()
    {
        InteractionSystem.Unsubscribe(gameObject);

        // The key is rebuilt the same way as Det.Name, so it matches the alarm that was raised.
        if (AlarmActive)
        {
            Identity id = gameObject.GetComponent<Identity>();
            string Key = "";
            if (id == null)
            {
                Key = Name + " on " + gameObject.name;
            } else
            {
                Key = Name + " on " + id.Name;
            }

            AlarmManager.Remove(Key, gameObject);
        }
    }

    public void PropertyUpdated()
    {
        bool TriggerOn = false;
        float V = LP.Prop.AsFloat;
        // NaN always triggers, whatever Function is. Without this check, every comparison except
        // notequal would be false and would clear the alarm.
        if (float.IsNaN(V))
        {
            TriggerOn = true;
        } else
        {
            switch (Function)
            {
                case ValueComparison.equal:
                    if (V == ReferenceValue)
                    {
                        TriggerOn = true;
                    }
                    break;
                case ValueComparison.greater:
                    if (V > ReferenceValue)
                    {
                        TriggerOn = true;
                    }
                    break;
                case ValueComparison.lower:
                    if (V < ReferenceValue)
                    {
                        TriggerOn = true;
                    }
                    break;
                case ValueComparison.ge:
                    if (V >= ReferenceValue)
                    {
                        TriggerOn = true;
                    }
                    break;
                case ValueComparison.le:
                    if (V <= ReferenceValue)
                    {
                        TriggerOn = true;
                    }
                    break;
                case ValueComparison.notequal:
                    if (V != ReferenceValue)
                    {
                        TriggerOn = true;
                    }
                    break;
                case ValueComparison.window_in:
                    // With ReferenceValue 10 and ReferenceValueB 20, a value of 20 triggers here,
                    // while 20.5 falls through to window_out's strict test.
                    if (V >= ReferenceValue && V <= ReferenceValueB)
                    {
                        TriggerOn = true;
                    }
                    break;
                case ValueComparison.window_out:
                    if (V < ReferenceValue || V > ReferenceValueB)
                    {
                        TriggerOn = true;
                    }
                    break;
                default:
                    break;
            }
        }

        if (TriggerOn)
        {
            // A value that stays in the triggering range does not re-raise the alarm, so its Stamp
            // keeps the time of the first trigger.
            if (!AlarmActive)
            {
                // First Trigger
                Identity id = gameObject.GetComponent<Identity>();
                if (id == null)
                {
                    Det.Name = Name + " on " + gameObject.name;
                }
                else
                {
                    Det.Name = Name + " on " + id.Name;
                }
                Det.Comment = "";
                Det.Type = "";
                Det.Stamp = Time.time;
                Det.Priority = AlarmDetail.AlarmPriority.Critical;
                Det.State = AlarmDetail.AlarmState.Alarm;
                Det.Origin = gameObject;
                Det.Offset = new Vector3(0, 0, 0);
                // The offset is the renderer bounds centre relative to the transform position, and
                // it stays zero when there is no Renderer.
                if (gameObject.GetComponent<Renderer>() != null)
                {
                    Det.Offset = gameObject.GetComponent<Renderer>().bounds.center - gameObject.transform.position;
                }

                AlarmManager.Alarm(Det);
                AlarmActive = true;
            }
        } else
        {
            if (AlarmActive)
            {

                // Alarm no longer triggered, remove
                string Key = Name;

                // Removal is tried under the bare Name first, then again under the composed key
                // that matches Det.Name.
                AlarmManager.Remove(Key, gameObject);
                AlarmActive = false;

                Identity id = gameObject.GetComponent<Identity>();
                if (id == null)
                {
                    Key = Name + " on " + gameObject.name;
                }
                else
                {
                    Key = Name + " on " + id.Name;
                }

                AlarmManager.Remove(Key, gameObject);
            }
        }
    }
}
