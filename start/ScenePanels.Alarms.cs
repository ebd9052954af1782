// The alarm list among the side panels ("Alarms", where a popping alarm switches them) and its button.
using UnityEngine;
using UnityEngine.UI;

public static partial class ScenePanels {
    /// <summary>The "Alarms" side panel (AlarmUI, static Instance once started; left on, as its watchers run while it is
    /// closed): a scrolled list whose row template is an image with its text first and a UIAlarmButton a click activates;
    /// the panel's button, which AlarmUI colours while alarms are current.</summary>
    public static AlarmUI Alarms(ToggleSet set, Transform overlay) {
        GameObject panel = Part("Alarms", set.transform, 300, false);
        panel.AddComponent<Animator>();
        AlarmUI alarms = panel.AddComponent<AlarmUI>();
        Transform content = Scrolled("Scroll", panel.transform);
        alarms.VMButton = Part("Alarm Row", content, 46, false);
        alarms.VMButton.AddComponent<Image>();
        Label("Text", alarms.VMButton.transform);
        UIAlarmButton press = alarms.VMButton.AddComponent<UIAlarmButton>();
        Click(alarms.VMButton, press, "Activate");
        alarms.AlarmButton = Part("Alarms Button", overlay, 40).AddComponent<Image>();
        alarms.AlarmButton.gameObject.AddComponent<Button>().onClick.AddListener(() => ToggleSet.ToggleScreen("Alarms"));   // opens and closes the list
        set.Items.Add(new ToggleSet.ToggleItem { Name = "Alarms", Screen = alarms, Button = alarms.AlarmButton });
        panel.SetActive(true);
        return alarms;
    }
}
