/*
 * Keeps the sorted list of current alarms. Static helpers reach it through the DataCore object and
 * do nothing if that object or this component is missing. Registering an Alarm-state entry sets
 * AlarmListChanged, plays a priority-based tone on the current VR camera and marks the origin for
 * the pointer overlay. Update drops expired entries, and LateUpdate clears the flag, so the flag
 * reports only additions since the last LateUpdate.
 */
using System.Collections.Generic;
using UnityEngine;

public class AlarmManager : MonoBehaviour {
    [System.Serializable]
    public class AlarmImage {
        public string Tag;
        public Texture Tex;
    }

    public AlarmImage[] Images;

    public List<AlarmDetail> CurrentAlarms = new List<AlarmDetail>();

    private AudioSource AlarmTone;
    public AudioClip AlarmClip;
    public AudioClip WarnClip;
    public AudioClip NoticeClip;

    public bool AlarmListChanged;

    /// <summary>
    /// Creates an Alarm-state entry with no origin that expires 8 seconds later; with Popup it also
    /// asks ToggleSet to show the "Alarms" screen.
    /// </summary>
    static public void AddError(string Message, Color C, bool Popup = false, AlarmDetail.AlarmPriority priority = AlarmDetail.AlarmPriority.ErrorCritical) {
        Alarm(new AlarmDetail() {
            Priority = priority,
            State = AlarmDetail.AlarmState.Alarm,
            Name = Message,
            Origin = null,
            Stamp = Time.time,
            TimeLimited = Time.time + 8,
            AlarmColor = C
        });

        if (Popup) {
            ToggleSet.SetScreen("Alarms");
        }
    }

    /// <summary>
    /// Like AddError but at Message priority with the default AlarmColor, and no popup.
    /// </summary>
    static public void AddAlert(string Message) {
        Alarm(new AlarmDetail() {
            Priority = AlarmDetail.AlarmPriority.Message,
            State = AlarmDetail.AlarmState.Alarm,
            Name = Message,
            Origin = null,
            Stamp = Time.time,
            TimeLimited = Time.time + 8
        });

    }

    /// <summary>
    /// Images whose tag matches a Connection, Critical, Important or Minor priority are inserted at
    /// the front, and images whose tag equals the alarm's Type are appended. A Critical alarm of
    /// Type "Pump" gives the Critical image first, then the Pump images.
    /// </summary>
    public Texture[] GetIcon(AlarmDetail AD) {
        List<Texture> Searching = new List<Texture>();
        foreach (var I in Images) { 
            if (AD.Priority == AlarmDetail.AlarmPriority.Connection && I.Tag=="Connection") {
                Searching.Insert(0, I.Tex);
            }

            if (AD.Priority == AlarmDetail.AlarmPriority.Critical && I.Tag=="Critical") {
                Searching.Insert(0, I.Tex);
            }

            if (AD.Priority == AlarmDetail.AlarmPriority.Important && I.Tag == "Important") {
                Searching.Insert(0, I.Tex);
            }

            if (AD.Priority == AlarmDetail.AlarmPriority.Minor && I.Tag == "Minor") {
                Searching.Insert(0, I.Tex);
            }


            if (I.Tag==AD.Type) {
                Searching.Add(I.Tex);
            }
        }



        return Searching.ToArray();
    }

	void Start () {
		
	}

    static public void Alarm(AlarmDetail Det) {
        GameObject G = DataCore.GetCore();
        if (G == null) return;
        AlarmManager AM = G.GetComponent<AlarmManager>();
        if (AM == null) return;

        AM.RegisterAlarm(Det);
    }

    static public void Remove(AlarmDetail Det) {
        GameObject G = DataCore.GetCore();
        if (G == null) return;
        AlarmManager AM = G.GetComponent<AlarmManager>();
        if (AM == null) return;

        AM.UnregisterAlarm(Det);
    }


    static public void Remove(string Name, GameObject Ob) {
        GameObject G = DataCore.GetCore();
        if (G == null) return;
        AlarmManager AM = G.GetComponent<AlarmManager>();
        if (AM == null) return;

        AM.UnregisterAlarm(Name, Ob);
    }

    /// <summary>
    /// Nothing is added while VRCameraState.ActiveCam is null. Re-sorting after each addition keeps
    /// Alarm-state entries after acknowledged and suppressed ones.
    /// </summary>
    public void RegisterAlarm(AlarmDetail Det) {
        if (VRCameraState.ActiveCam == null) return;
        CurrentAlarms.Add(Det);
        CurrentAlarms.Sort();

        if (Det.State == AlarmDetail.AlarmState.Alarm) {
            AlarmListChanged = true;
            if (AlarmTone == null) {
                AlarmTone = VRCameraState.Current.gameObject.GetComponent<AudioSource>();
                if (AlarmTone == null) {
                    AlarmTone = VRCameraState.Current.gameObject.AddComponent<AudioSource>();
                }

                AlarmTone.clip = AlarmClip;
                AlarmTone.playOnAwake = false;
            } else {
                // The cached source may sit on an earlier camera, so it is kept only if still on
                // the current one; otherwise a source already holding AlarmClip is adopted, or
                // else a new one is added.
                AudioSource[] Audios = VRCameraState.Current.GetComponents<AudioSource>();
                bool Exists = false;
                for (int i = 0; i < Audios.Length; i++) { 
                    if (Audios[i]==AlarmTone) {
                        Exists = true;
                        break;
                    }
                }

                if (!Exists) {
                    for (int i = 0; i < Audios.Length; i++) { 
                        if (Audios[i].clip == AlarmClip) {
                            Exists = true;
                            AlarmTone = Audios[i];
                            break;
                        }
                    }

                    if (!Exists) {
                        AlarmTone = VRCameraState.Current.gameObject.AddComponent<AudioSource>();
                        AlarmTone.clip = AlarmClip;
                    }
                }
            }

           

            // Later checks win, so Minor ends on NoticeClip. ErrorCritical, ErrorMinor and Watcher
            // keep whatever clip the source already has.
            if (Det.Priority==AlarmDetail.AlarmPriority.Critical || Det.Priority==AlarmDetail.AlarmPriority.Connection) {
                AlarmTone.clip = AlarmClip;
            }
            if (Det.Priority == AlarmDetail.AlarmPriority.Important || Det.Priority == AlarmDetail.AlarmPriority.Minor) {
                AlarmTone.clip = WarnClip;
            }
            if (Det.Priority == AlarmDetail.AlarmPriority.Minor || Det.Priority == AlarmDetail.AlarmPriority.Message) {
                AlarmTone.clip = NoticeClip;
            }
            AlarmTone.Play();
            if (Det.Origin != null) {
                PointerOverlayUI.RegisterAlert(Det.Origin);
            }
        }
    }

    /// <summary>
    /// Removes this exact instance and clears the origin's pointer alert even if other alarms from
    /// that origin remain.
    /// </summary>
    public void UnregisterAlarm(AlarmDetail Det) {
        CurrentAlarms.Remove(Det);

        PointerOverlayUI.UnRegister(Det.Origin, PointerOverlayUI.PointerDetail.PointerStyle.alert);
    }

    /// <summary>
    /// Rebuilds the "Name on X" form used when the alarm was raised, with X the Identity name if
    /// present, else the object name. "Overheat" on an object whose Identity is "Pump 2" matches
    /// "Overheat on Pump 2". The pointer alert is cleared only when no other alarm from that origin
    /// remains.
    /// </summary>
    public void UnregisterAlarm(string Name, GameObject Origin) {
        Identity ID = Origin.GetComponent<Identity>();
        string FullAlarm = "";
        if (ID != null) {
            FullAlarm = Name + " on " + ID.Name;
        } else {
            FullAlarm = Name + " on " + Origin.name;
        }

        Debug.LogWarning("Removing Alert: " + FullAlarm);

        bool FoundMore = false;
        // Iterating backwards keeps the unvisited indices valid across RemoveAt.
        for (int i = CurrentAlarms.Count - 1; i >= 0; i--) {
            if (CurrentAlarms[i].Origin == Origin) {
                if (CurrentAlarms[i].Name == FullAlarm) {
                    CurrentAlarms.RemoveAt(i);
                } else {
                    Debug.LogWarning("  Remaining Alert: "+CurrentAlarms[i].Name);
                    FoundMore = true;
                }
            }
        }
        if (!FoundMore) {
            Debug.LogWarning("All Alerts Removed From " + Origin.name);
            PointerOverlayUI.UnRegister(Origin, PointerOverlayUI.PointerDetail.PointerStyle.alert);
        } else {
            Debug.LogWarning("Alert Removed From " + Origin.name + ", but some still remain");
        }
    }

	/// <summary>
	/// An alarm from AddError made at 10 s is removed on the first frame after 18 s.
	/// </summary>
	void Update () {
		for (int i=CurrentAlarms.Count-1; i>=0; i--) {
            if (CurrentAlarms[i].TimeLimited!=-1 && CurrentAlarms[i].TimeLimited<Time.time) {
                CurrentAlarms.RemoveAt(i);
            }
        }
	}

    void LateUpdate() {
        AlarmListChanged = false;
    }
}
