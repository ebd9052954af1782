/*
 * Shows the current alarms as a scrolling list of buttons and raises alarms from user-defined
 * value watchers. Each frame, Update tints the alarm button by whether any alarm exists. It also
 * checks every watcher's properties against its threshold, registering an AlarmDetail and a notice
 * when the condition starts and removing them when it ends. RefreshList rebuilds the button list
 * from the AlarmManager's current alarms by cloning the VMButton template, and it runs whenever
 * the panel is shown or restored. The AlarmManager reference is fetched lazily from the DataCore
 * and cached in Alms.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class AlarmUI : UITransition {

    [System.Serializable]
    public class ValueWatcher
    {
        public enum ValueWatcherTriggerDir
        {
            above,
            below
        }
        public string Name = "";
        public string Property = "";
        public float Value = 100;
        public bool Invert = false;
        public bool Active = false;
        public AlarmDetail Alm=null;
        public ValueWatcherTriggerDir Direction;
        public List<SharedVariable> Properties = new List<SharedVariable>();
        public int NoticeID = -1;
    }

    public GameObject VMButton;

    public List<ValueWatcher> Watchers = new List<ValueWatcher>();

    private AlarmManager Alms;

    public static AlarmUI Instance;
    private int NoticeID = -1;
    public Image AlarmButton;

    /// <summary>
    /// Clears the old buttons, then creates one per current alarm, tinted with the alarm's colour
    /// and labelled with its name. The first clone keeps the template's position and each later one
    /// is placed 46 units further down. For example, with 6 alarms the content grows by (6 - 4) *
    /// 46 = 92 and scrolls to the top; 4 or fewer leave the size unchanged.
    /// </summary>
    public void RefreshList()
    {
        int ActCount = 0;
        int x = 0;
        EraseList();

        if (Alms == null)
        {
            try
            {
                Alms = DataCore.GetCore().GetComponent<AlarmManager>();
            }
            catch
            {
                Debug.LogError("Wierd Error trying to get AlarmManager from Datacore");
            }
        }
        if (Alms != null)
        {
            if (Alms.CurrentAlarms == null) { return; }
        }
        else { return; }

        foreach (AlarmDetail a in Alms.CurrentAlarms)
        {
            GameObject ButtonObj = (GameObject)Instantiate(VMButton);
            ButtonObj.GetComponent<Image>().color = a.AlarmColor;
            ButtonObj.transform.SetParent(VMButton.transform.parent, false);
            RectTransform RT = ButtonObj.GetComponent<RectTransform>();
            RT.transform.GetChild(0).gameObject.GetComponent<Text>().text = a.Name;
            UIAlarmButton aButton = ButtonObj.GetComponent<UIAlarmButton>();

            aButton.Origin = a.Origin;
            aButton.AlarmRef = a;
            // Watcher alarms get their own button style, and minor errors get a button that times
            // out.
            if(a.Priority == AlarmDetail.AlarmPriority.Watcher)
            {
                aButton.Style = "Watcher";
            }

            if (a.Priority == AlarmDetail.AlarmPriority.ErrorMinor)
            {
                aButton.TimeOut = true;
            }

            ButtonObj.SetActive(true);
            if (ActCount != 0)
            {
                RT.anchoredPosition = new Vector2(RT.anchoredPosition.x, -ActCount * 46);
            }
            ActCount += 1;
            x += 1;
        }

        if (ActCount > 4)
        {
            VMButton.transform.parent.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(0, (ActCount - 4) * 46);
            VMButton.transform.parent.parent.GetComponent<ScrollRect>().verticalNormalizedPosition = 1.0f;
        }

    }

    /// <summary>
    /// Sets the display mode to the property of every watcher whose name matches; an unknown name
    /// changes nothing.
    /// </summary>
    public void ActivateWatcher(string S)
    {
        foreach(ValueWatcher VW in Watchers)
        {
            if(S == VW.Name)
            {
                DataCore.GetCore().GetComponent<DisplayModeBase>().ModeName = VW.Property;
                Debug.Log("Switching Display Mode To " + VW.Property);
             }
        }
    }


    /// <summary>
    /// If the watcher is currently firing, its alarm and notice are withdrawn before it is dropped,
    /// so no alarm is left without an owner.
    /// </summary>
    public void RemoveWatcher(ValueWatcher VW)
    {
        foreach (ValueWatcher WA in Watchers)
        {
            if (WA == VW)
            {
                if (WA.Active)
                {
                    if (Alms == null)
                    {
                        try
                        {
                            Alms = DataCore.GetCore().GetComponent<AlarmManager>();
                        }
                        catch
                        {
                            Debug.LogError("Wierd Error trying to get AlarmManager from Datacore");
                        }
                    }
                    if (Alms != null)
                    {
                        Alms.UnregisterAlarm(VW.Alm);
                    }
                    NoticeManager.Remove(VW.NoticeID);
                }
            }
        }
        Watchers.Remove(VW);
    }

    // Update is called once per frame
    void Update () {

        if (Alms == null)
        {
            Alms = DataCore.GetCore().GetComponent<AlarmManager>();
        }
        if (Alms.CurrentAlarms.Count > 0)
        {
            AlarmButton.color = new Color(.8f,0,0,.8f);
        }
        else
        {
            AlarmButton.color = new Color32(133, 133, 133, 75);
        }

        // Properties are looked up once, while the list is empty; a watcher whose name matches
        // nothing is searched again every frame.
        foreach (ValueWatcher VW in Watchers)
        {
            if (VW.Properties.Count == 0)
            {
                foreach (SharedProperty SP in InteractionSystem.ISys.Properties)
                {
                    if(SP.Name == VW.Property && SP.gameObject.GetComponent<MeshRenderer>() != null)
                    {
                        try
                        {
							VW.Properties.Add((SharedVariable)SP);
						}
                        catch {
						}

                    }
                    
                }
            }

            bool Trigger = false;
            GameObject EscObj = null;

            // Any single property past the threshold is enough to fire, e.g. readings 80 and 120
            // against Value 100 with direction above.
            foreach (SharedVariable SV in VW.Properties)
            {
                if (VW.Direction == ValueWatcher.ValueWatcherTriggerDir.above)
                {
                    if (SV.AsFloat > VW.Value)
                    {
                        Trigger = true;
                        if (EscObj != null) { EscObj = SV.gameObject; }
                    }
                }
                else {
                    if (SV.AsFloat < VW.Value)
                    {
                        Trigger = true;
                    }
                }
            }

            if (VW.Invert) { Trigger = !Trigger; }

            if (Trigger) {
                // Runs only on the change from not firing to firing, so the notice and alarm are
                // created once per episode.
                if (VW.Active == false) {

                    ARDIServer SRV = DataCore.GetCore().GetComponent<ARDIServer>();

                    // The icon path comes from the lower-cased name with spaces turned into
                    // underscores, e.g. "High Temp" becomes "high_temp.png". The notice action
                    // carries the property so the matching vision mode can be opened.
                    VW.NoticeID = NoticeManager.Add(VW.Name, SRV.WebURL + "/media/icons/" + VW.Name.ToLower().Replace(" ","_")+".png","VISIONMODE:" + VW.Property);
                    if (Alms == null)
                    {
                        try
                        {
                            Alms = DataCore.GetCore().GetComponent<AlarmManager>();
                        }
                        catch { Debug.LogError("Wierd Error trying to get AlarmManager from Datacore");
                            }
                    }
                    AlarmDetail ad = new AlarmDetail();
                    ad.Name = VW.Name;
                    ad.Type = "alert";
                    ad.State = AlarmDetail.AlarmState.Alarm;
                    ad.Origin = null;
                    ad.Priority = AlarmDetail.AlarmPriority.Watcher;
                    ad.Origin = null;
                    VW.Alm = ad;
                    Alms.RegisterAlarm(ad);
                    VW.Active = true;
					Debug.Log ( "Displaying Warning: " + VW.Name + " / " + SRV.WebURL + "/media/icons/" + VW.Name.ToLower ().Replace ( " ", "_" ) + ".png" );

				}
            }
            else {
                // On the change back to not firing, the alarm and notice are withdrawn and the
                // watcher can fire again.
                if (VW.Active)
                {
                    Alms.UnregisterAlarm(VW.Alm);
                    if (VW.NoticeID != -1)
                    {
                        NoticeManager.Remove(VW.NoticeID);
                    }
                    VW.Active = false;
                }
            }
        }
    }


    public void View(GameObject GO)
    {
        Identity ID = GO.GetComponent<Identity>();
        scriptperspective.Standalone(GO, "auto");
        Camera.main.GetComponent<VEMouseUI>().Select(GO,"Values",true);
    }

    // Use this for initialization
    void Start () {
        Instance = this;
    }

    /// <summary>
    /// Keeps the template and any child named "Style" or "ModeButton". Because Destroy takes effect
    /// at the end of the frame, the child count read before the loop stays valid throughout it.
    /// </summary>
    void EraseList()
    {
        int ActCount = VMButton.transform.parent.childCount;
        for (int i = 0; i < ActCount; i++)
        {
            GameObject GO = VMButton.transform.parent.GetChild(i).gameObject;
            if (GO != VMButton && GO.name != "Style" && GO.name != "ModeButton")
            {
                Destroy(GO);
            }
        }
    }

    protected override void UIIn()
    {
        RefreshList();
        base.UIIn();
    }


    protected override void UIRestore()
    {
        RefreshList();
        base.UIRestore();
    }

    /// <summary>
    /// Deletes the first alarm with this name straight from the manager's list and rebuilds the
    /// buttons.
    /// </summary>
    public void RemoveButton(string aName)
    {
        if (Alms == null)
        {
            Alms = DataCore.GetCore().GetComponent<AlarmManager>();
        }
        if (Alms != null)
        {

            foreach (AlarmDetail a in Alms.CurrentAlarms)
            {
                if (a.Name == aName)
                {
                    Alms.CurrentAlarms.Remove(a);
                    // Leaving the loop right after Remove is required; continuing a foreach over a
                    // list that has just been modified throws.
                    break;
                }
            }
        }

        RefreshList();
    }

}
