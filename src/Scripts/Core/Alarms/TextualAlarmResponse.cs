using System.Collections.Generic;
using UnityEngine;

public class TextualAlarmResponse : MonoBehaviour, ISharedPropertyUser {
    public AlarmDetail.AlarmPriority Priority = AlarmDetail.AlarmPriority.Important;

    

    public string Property;

    public float AlarmIf;

    public string ARDIID;
    public string AlarmName;
    public string Description;
    public string Relationship;
    public Shader AlarmShader;
    public string AlarmAnimation;

    private AlarmDetail Det = new AlarmDetail();

    private bool AlarmActive;
    private bool Tripped;
    private string Val;
    private string LastValue = "";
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
        Val = Prop.Prop.Value;
        if (Val != "") {
            Tripped = true;
        }

        if (Tripped) {
            if ((Val != LastValue) || !AlarmActive) {
                if (AlarmActive) {
                    AlarmManager.Remove(AlarmName, gameObject);
                    AlarmActive = false;
                }
                I = gameObject.GetComponent<Identity>();
                AlarmName = Val;
                if (I == null) {
                    Det.Name = Val + " on " + gameObject.name;
                } else {
                    Det.Name = Val + " on " + I.Name;
                }
                Det.Comment = Description;
                Det.Type = Relationship;
                Det.Stamp = Time.time;
                Det.Priority = AlarmDetail.AlarmPriority.Critical;
                Det.State = AlarmDetail.AlarmState.Alarm;
                Det.Origin = gameObject;
                Det.Offset = Vector3.zero;

                if (gameObject.GetComponent<Renderer>() != null) {
                    Det.Offset = gameObject.GetComponent<Renderer>().bounds.center - gameObject.transform.position;
                }

                AlarmManager.Alarm(Det);

                AlarmActive = true;
                LastValue = Val;
            }

        } else {
            if (AlarmActive) {
                AlarmManager.Remove(AlarmName, gameObject);
                AlarmActive = false;
            }
            LastValue = "";
        }

    }

}
