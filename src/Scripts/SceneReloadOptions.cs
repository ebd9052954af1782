/*
 * Fills the dropdown with time-of-day labels starting at 00:00 in MinuteIntervals steps. The
 * labels use the HH:MM form SceneReloader parses.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SceneReloadOptions : MonoBehaviour {
    public int MinuteIntervals = 30;
    public Dropdown ReloadOptions;

    // Use this for initialization
    void Start() {
        if (ReloadOptions != null) {
            int Mins = 0;
            int Hours = 0;

            List<Dropdown.OptionData> Data = new List<Dropdown.OptionData>();

            while (Hours < 24) {
                Dropdown.OptionData O = new Dropdown.OptionData();
                O.text = Hours.ToString("00") + ":" + Mins.ToString("00");
                Data.Add(O);

                Mins += MinuteIntervals;

                // Minutes reset to 0 rather than carrying over. With 45, the labels run 00:00,
                // 00:45, 01:00. With 30, there are 48 entries, from 00:00 to 23:30.
                if (Mins >= 60) {
                    Mins = 0;
                    Hours++;
                }
            }

            ReloadOptions.AddOptions(Data);
        }
    }
}
