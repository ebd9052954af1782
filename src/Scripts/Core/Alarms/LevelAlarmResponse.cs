/*
 * Raises an alarm when a shared property, parsed as a float, crosses a threshold set by
 * Comparison, PointA and PointB. It clears the alarm when the value no longer trips. Property
 * lookup, the pulse, shader swapping and the "Alarm" clip work in the same way as in
 * AlarmResponse. Here the visual changes happen only when AlarmShader is set.
 */
using System.Collections.Generic;
using UnityEngine;

public class LevelAlarmResponse : MonoBehaviour, ISharedPropertyUser {
    public AlarmDetail.AlarmPriority Priority = AlarmDetail.AlarmPriority.Important;

    private SharedProperty Prop;

    public string Property;

    /// <summary>
    /// Rules: High is value &gt; PointA, Low is value &lt; PointA, and Equal is exact float
    /// equality with PointA. Within and Outside use both points.
    /// </summary>
    public enum ComparisonFunction {
        High,
        Low,
        Equal,
        Within,
        Outside
    }

    public ComparisonFunction Comparison;
    public float PointA;
    /// <summary>
    /// Only Within and Outside read PointB, which should be at least PointA for those ranges to
    /// make sense.
    /// </summary>
    public float PointB;


    public string AlarmName;
    public string Description;
    public string Relationship;
    public Shader AlarmShader;
    public AnimationClip AlarmAnimation;

    private Shader[] BackupShaders;

    private bool AlarmActive;

    void Start() {
        Prop = InteractionSystem.Depend(gameObject, this, Property);
        if (Prop != null) {
            PropertyUpdated();
        }
    }

    void Update() {
        if (Prop == null) {
            Prop = InteractionSystem.Depend(gameObject, this, Property);
            if (Prop != null) {
                PropertyUpdated();
            }
        }

        if (AlarmActive && GetComponent<Renderer>() != null) {
            for (int i = 0; i < GetComponent<Renderer>().materials.Length; i++) {
                GetComponent<Renderer>().materials[i].SetFloat("_Pulse", Time.time % 1);
            }
        }
    }

    public void PropertyUpdated() {
        bool Trip = false;
        // Prop.Value must parse as a float; float.Parse throws FormatException otherwise, and no
        // alarm state changes.
        float Eval = float.Parse(Prop.Value);
       
        Debug.Log("Alarm Comparison for " + Eval + " against " + PointA);
        if (Comparison == ComparisonFunction.High) {
            if (Eval > PointA) Trip = true;
        }
        if (Comparison == ComparisonFunction.Low) {
            if (Eval < PointA) Trip = true;
        }
        if (Comparison == ComparisonFunction.Equal) {
            if (Eval == PointA) Trip = true;
        }
        // Both ends are exclusive: with PointA 10 and PointB 20, the value 25 trips, while 10 and
        // 20 do not.
        if (Comparison == ComparisonFunction.Outside) {
            if (Eval < PointA || Eval > PointB) Trip = true;
        }
        // This is also strict, so with 10 and 20 the value 15 trips, but 10 is neither Within nor
        // Outside.
        if (Comparison == ComparisonFunction.Within) {
            if (Eval > PointA && Eval < PointB) Trip = true;
        }



        // An alarm is raised or cleared only when Trip disagrees with AlarmActive, so a steady
        // value causes no repeat calls.
        if (Trip) {
            if (!AlarmActive) {
                Debug.Log("Tripping Alarm! Awwwoooogah!");
                AlarmManager.Alarm(new AlarmDetail() {
                    Name = AlarmName + " on " + (GetComponent<Identity>() != null ? GetComponent<Identity>().Name : gameObject.name),
                    Comment = Description,
                    Type = Relationship,
                    Stamp = Time.time,
                    Priority = AlarmDetail.AlarmPriority.Critical,
                    State = AlarmDetail.AlarmState.Alarm,
                    Origin = gameObject
                });

                AlarmActive = true;

                // If AlarmShader is missing, no shaders are saved or swapped and the clip is not
                // played either.
                if (GetComponent<Renderer>() != null && AlarmShader != null) {
                    BackupShaders = new Shader[GetComponent<Renderer>().materials.Length];
                    for (int i = 0; i < GetComponent<Renderer>().materials.Length; i++) {
                        BackupShaders[i] = GetComponent<Renderer>().materials[i].shader;
                        GetComponent<Renderer>().materials[i].shader = AlarmShader;
                    }

                    if (AlarmAnimation != null) {
                        if (GetComponent<Animation>() == null) {
                            var B = gameObject.AddComponent<Animation>();
                            B.AddClip(AlarmAnimation, "Alarm");
                        }

                        // An existing Animation component may not hold the clip, so it is added
                        // under "Alarm" before Play.
                        if (GetComponent<Animation>().GetClip("Alarm") == null) {
                            GetComponent<Animation>().AddClip(AlarmAnimation, "Alarm");
                        }

                        GetComponent<Animation>().Play("Alarm");

                    }
                }
            }
        } else {
            if (AlarmActive) {
                AlarmManager.Remove(AlarmName, gameObject);
                AlarmActive = false;
                if (AlarmAnimation != null && GetComponent<Animation>() != null) {
                    GetComponent<Animation>().Stop("Alarm");
                }
                // BackupShaders stays null when no shader swap took place, and this check skips
                // the restore in that case.
                if (GetComponent<Renderer>() != null && BackupShaders != null) {
                    for (int i = 0; i < GetComponent<Renderer>().materials.Length; i++) {
                        GetComponent<Renderer>().materials[i].shader = BackupShaders[i];
                    }
                }
            }
        }

    }

}
