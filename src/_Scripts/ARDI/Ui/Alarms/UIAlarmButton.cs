using UnityEngine;

/// <summary>
/// One row of the alarm list (AlarmUI): clicking it shows the alarm's origin, or for a value watcher switches
/// to the watcher's vision mode; a timed-out row takes its alarm off the list once the alarm's time has passed.
/// </summary>
public class UIAlarmButton : MonoBehaviour {
    public GameObject Origin;
    public AlarmDetail AlarmRef;
    public string Style = "";
    public bool TimeOut = false;

    public void Activate() {
        if (Style == "Watcher") {
            AlarmUI.Instance.ActivateWatcher(AlarmRef.Name);
        } else if (Origin != null) {
            AlarmUI.Instance.View(Origin);
        }
    }

    void Update() {
        if (TimeOut && AlarmRef.TimeLimited != -1 && AlarmRef.TimeLimited < Time.time) {
            TimeOut = false;
            AlarmUI.Instance.RemoveButton(AlarmRef.Name);
        }
    }
}
