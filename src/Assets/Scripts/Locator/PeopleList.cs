/*
 * Mirrors the people reported by the WebProbePeopleUnifi component on the DataCore object as
 * tracker objects in the scene, and lists them by name in an expandable menu panel. Each Update
 * matches the Targets list against Probe.People by InstanceID: matched trackers are moved and
 * re-tinted, unmatched ones are destroyed, and new people get a tracker made from TrackerPrefab.
 * OnExpand and OnCollapse switch this component, the tracker hierarchy and the floor highlight on
 * or off. Disabling destroys every tracker, so they are rebuilt from the probe after the next
 * enable.
 */
using UnityEngine;
using System.Collections.Generic;

public class PeopleList : MonoBehaviour , AdditionalMenuFunction {

    public GUISkin Skin;   
    private float LastUpdate=-1f;
    private WebProbePeopleUnifi Probe;
    /// <summary>
    /// One entry per tracked person, keyed by the probe's InstanceID; removals and additions in
    /// Update keep it free of duplicates.
    /// </summary>
    private List<TrackTargets> Targets = new List<TrackTargets>();
    public GameObject TrackerPrefab;
    public Transform TrackerParent;
    public Material TargetMaterial;
    public Material FloorMaterial;
    private class TrackTargets
    {
        public GameObject GO;
        public int Instance;
        public bool Present;
    }

    void Start()
    {
        Probe = DataCore.GetCore().GetComponent<WebProbePeopleUnifi>();
    }



    void Update()
    {
        //Remove Points That Do Not Exist
        for (int i = 0; i < Targets.Count; i++)
        {
            bool Contained = false;
            foreach (WebProbePeopleUnifi.PersonLocation PL in Probe.People)
            {
                if (PL.InstanceID == Targets[i].Instance)
                {
                    Contained = true;
                    // An existing tracker follows its person's latest location and colour every
                    // frame.
                    Targets[i].GO.transform.position = PL.Location;
                    Targets[i].GO.GetComponent<Renderer>().material.SetColor("_TintColor", PL.Colour);
                    break;
                }
            }
            
            if (Contained == false)
            {
                Destroy(Targets[i].GO);
                Targets.RemoveAt(i);
                // RemoveAt shifts later entries down one place, so stepping back keeps the entry
                // that moved into slot i from being skipped.
                i--;
            }
        }

        // This runs after the removal pass, so the loop below only scans trackers for people who
        // are still present.
        foreach (WebProbePeopleUnifi.PersonLocation PL in Probe.People)
        {
           bool Contained=false;
           for (int i = 0; i < Targets.Count; i++)
           {
               if (Targets[i].Instance == PL.InstanceID)
               {
                   Contained = true;
                   break;
               }            
           } 
           if (Contained == false)
           {
               TrackTargets Tg = new TrackTargets();
               Tg.GO = Instantiate(TrackerPrefab) as GameObject;
               Tg.GO.transform.parent=TrackerParent;
               Tg.GO.name = PL.Name;
               Tg.GO.transform.position = PL.Location;
               // The tracker renderer gets TargetMaterial, and the person's colour goes to its
               // TrackTarget component.
               Tg.GO.GetComponent<Renderer>().material = TargetMaterial;
               TrackTarget TGP=Tg.GO.GetComponent<TrackTarget>();
               TGP.Colour = PL.Colour;
               TGP.Name = PL.Name;
               Tg.Instance = PL.InstanceID;
               Targets.Add( Tg);
           }
        }
    }


    private void OnDisable()
    {
        //Remove Trackers, and point
        foreach (TrackTargets Tg in Targets)
        {
            Destroy(Tg.GO);
        }
        // Update rebuilds a tracker for each person the probe still reports once the component is
        // enabled again.
        Targets.Clear();
    }

    //
    //Expandable Menu Stuff
    //

    public void Draw(float Width)
    {
        GUI.Box(new Rect(0, 0, Width, GetHeight() + 10), "");
        // Each person takes 30 pixels of height, plus 20, matching GetHeight.
        GUILayout.BeginArea(new Rect(10, 15, Width, Probe.People.Count * 30 + 20));
        foreach (WebProbePeopleUnifi.PersonLocation PL in Probe.People){
            GUI.color = PL.Colour;
            GUILayout.Label (PL.Name);
        }
        // An empty list shows a status line instead, chosen by whether the probe is connected.
        if (Probe.People.Count == 0)
        {
            if (Probe.Connected == false) {
                GUILayout.Label("Connection Error");
            }else {
                GUILayout.Label("Nobody Detected");
            }
        }
        GUILayout.EndArea();
    }

    public float GetHeight()
    {
        // The menu may ask for the height before Start has run, so the probe is fetched here on
        // demand.
        if (Probe == null)
        {
            Probe = DataCore.GetCore().GetComponent<WebProbePeopleUnifi>();
           
        }
        if (Probe.People.Count == 0)
            return 50;
        // For example, 3 people give 3*30+20 = 110; an empty list gives 50, which leaves room for
        // one status line.
        return Probe.People.Count*30+20;        

    }
    public float GetWidth()
    {
        return 250;
    }

    public void OnExpand()
    {
        //Display Dust On The Floors        
        enabled = true;
        ShowTagged TShow = DataCore.GetCore().GetComponent<ShowTagged>();
        TShow.HighlightMaterial = FloorMaterial;
        if (enabled)
        {
            // Shows the tracker objects and lets ShowTagged display objects tagged "Floor" using
            // FloorMaterial.
            Activate(TrackerParent.gameObject, true);
            TShow.Add("Floor", TagVis.VisMode.shown);
        }
        else
        {
            Activate(TrackerParent.gameObject, false);
            TShow.Remove("Floor");
        }

    }

    public void OnCollapse()
    {
        // Disabling the component triggers OnDisable, which destroys all trackers and stops
        // Update.
        enabled = false;
        ShowTagged TShow = DataCore.GetCore().GetComponent<ShowTagged>();
        TShow.HighlightMaterial = FloorMaterial;
        if (enabled)
        {
            Activate(TrackerParent.gameObject, true);
            TShow.Add("Floor", TagVis.VisMode.shown);
        }
        else
        {
            Activate(TrackerParent.gameObject, false);
            TShow.Remove("Floor");
        }

    }

    /// <summary>
    /// Sets the active flag on G and then on each of its descendants, depth first.
    /// </summary>
    private void Activate(GameObject G, bool Mode)
    {
        G.active = Mode;
        //Traverse
        for (int i = 0; i < G.transform.childCount; i++)
        {
            Activate(G.transform.GetChild(i).gameObject, Mode);
        }


    }
    
}
