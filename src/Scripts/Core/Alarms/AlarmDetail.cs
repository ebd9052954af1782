/*
 * Holds one alarm's data and defines the order in which alarm lists are sorted.
 */
using UnityEngine;

public class AlarmDetail : System.IComparable<AlarmDetail> {
    public enum AlarmPriority : int {
        ErrorCritical = 0,
        ErrorMinor = 1,
        Message=2,
        Connection = 3,
        Minor = 4,
        Important = 5,
        Critical = 6,
        Watcher = 7
    }

    public enum AlarmState : int {
        Acknowledged = 0,
        Supressed = 1,
        Alarm = 2
    }

    public string Name;
    public string Comment;
    public GameObject Origin;
    public Vector3 Offset = Vector3.zero;
    public string Type;
    public float Stamp;
    public AlarmState State;
    public AlarmPriority Priority;
    /// <summary>
    /// -1 means no expiry; otherwise this is the Time.time after which AlarmManager drops the
    /// alarm.
    /// </summary>
    public float TimeLimited=-1;
    public Color AlarmColor=new Color32(221, 185, 33, 255);


    /// <summary>
    /// Sorts ascending by State, then Priority, then Stamp, so Acknowledged entries come before
    /// Alarm ones and, within a state, ErrorCritical (0) precedes Watcher (7).
    /// </summary>
    public int CompareTo(AlarmDetail other) {
        int check = State.CompareTo(other.State);
        if (check != 0) return check;
        check = Priority.CompareTo(other.Priority);
        if (check != 0) return check;
        return Stamp.CompareTo(other.Stamp);
    }
}
