/*
 * Raises a Critical alarm when a bound shared property reaches a trigger value and removes the
 * alarm when the value moves away. Start binds the property through InteractionSystem.DependLate
 * and evaluates it once. PropertyUpdated repeats the check on each update and uses AlarmActive so
 * that raising and removal happen only on transitions.
 */
using System.Collections.Generic;
using UnityEngine;

public class DigitalAlarmResponse : MonoBehaviour, ISharedPropertyUser {
    public AlarmDetail.AlarmPriority Priority = AlarmDetail.AlarmPriority.Important;

    

    public string Property;

    public float AlarmIf;

    public string ARDIID;
    public string AlarmName;
    public string Description;
    public string Relationship;
    public Shader AlarmShader;
    public string AlarmAnimation;

    public bool OrNear = true;

    /// <summary>
    /// One instance is refilled and raised again each time the alarm trips.
    /// </summary>
    private AlarmDetail Det = new AlarmDetail();

    private bool AlarmActive;
    private bool Tripped;
    private float Val;
    private LatePropertyBinding Prop;
    private Identity I;

    void Start() {
        Prop = InteractionSystem.DependLate(gameObject, this, Property, false);
        if (Prop.OK) {
            PropertyUpdated();
        }
        I = gameObject.GetComponent<Identity>();
    }

    public void PropertyUpdated() {
        Tripped = false;
        Val = Prop.Prop.AsFloat;
        // A NaN value returns early and leaves AlarmActive unchanged, so a raised alarm stays up.
        if (float.IsNaN(Val)) return;

        if (AlarmIf == Val) {
            Tripped = true;
        }
        if (OrNear) { 
            // With AlarmIf 1, a value of 0.2 trips (difference 0.8), but 0.04 does not (difference
            // 0.96).
            if (Mathf.Abs(Val-AlarmIf) < 0.95f) {
                Tripped = true;
            }
        }

        if (Tripped) {
            if (!AlarmActive) {
                I = gameObject.GetComponent<Identity>();
                if (I == null) {
                    Det.Name = AlarmName + " on " + gameObject.name;
                } else {
                    Det.Name = AlarmName + " on " + I.Name;
                }
                Det.Comment = Description;
                Det.Type = Relationship;
                Det.Stamp = Time.time;
                Det.Priority = AlarmDetail.AlarmPriority.Critical;
                Det.State = AlarmDetail.AlarmState.Alarm;
                Det.Origin = gameObject;
                Det.Offset = Vector3.zero;
                
                if (gameObject.GetComponent<Renderer>()!=null) { 
                    // Offset moves the display point from the pivot to the renderer's bounds
                    // centre.
                    Det.Offset = gameObject.GetComponent<Renderer>().bounds.center - gameObject.transform.position;
                }

                AlarmManager.Alarm(Det);

                AlarmActive = true;
            }

        } else {
            if (AlarmActive) {
                // Removal goes by name, which AlarmManager rebuilds in the same "AlarmName on ..."
                // form used above.
                AlarmManager.Remove(AlarmName, gameObject);
                AlarmActive = false;
            }
        }

    }

}
