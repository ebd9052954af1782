/*
 * Reloads the active scene at a daily hour and minute stored in PlayerPrefs as "never" or "HH:MM".
 * Update first counts down ResetBufferMax seconds, then compares the wall clock every frame.
 */
using UnityEngine;

using System;

public class SceneReloader : MonoBehaviour {
    public bool Never = true;
    public int ReloadHrs;
    public int ReloadMins;

    float Delay = 3600;
    public float ResetBufferMax = 3600;
    
    // Use this for initialization
    void Start() {
        string Time = PlayerPrefs.GetString("IntervalMode", "never");
        SetReloadInterval(Time);

        // Set after SetReloadInterval, which zeroes Delay, so the startup buffer still applies.
        Delay = ResetBufferMax;
    }
    
    // Update is called once per frame
    void Update() {
        if (Delay > 0) {
            Delay -= Time.deltaTime;
            return;
        }

        if (!Never) {
            DateTime TimeNow = DateTime.Now;

            // A match holds for a whole minute. Reloading again within it is prevented by the
            // reloaded scene's Start restoring the buffer.
            if (TimeNow.Hour == ReloadHrs && TimeNow.Minute == ReloadMins) {
                UnityEngine.SceneManagement.SceneManager.LoadScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name, UnityEngine.SceneManagement.LoadSceneMode.Single);
            }
        }
    }

    public void SetReloadInterval(string ReloadMode)
    {
        // When called later, this clears the countdown so the new time is checked from the next
        // frame.
        Delay = 0;
        
        if (ReloadMode.ToLower() == "never") {
            Never = true;
            PlayerPrefs.SetString("IntervalMode", ReloadMode);
            return;
        }
        
        Never = false;

        // "07:30" gives ReloadHrs 7 and ReloadMins 30. Text without a colon, or with non-numbers,
        // throws here before anything is saved.
        string[] Times = ReloadMode.Split(':');
        ReloadHrs = int.Parse(Times[0]);
        ReloadMins = int.Parse(Times[1]);
        
        PlayerPrefs.SetString("IntervalMode", ReloadMode);
    }

    public string GetReloadInterval()
    {
        return ReloadHrs.ToString("00") + ":" + ReloadMins.ToString("00");
    }
}
