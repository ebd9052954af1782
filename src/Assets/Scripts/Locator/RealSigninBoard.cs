/*
 * Keeps a vertical list of name labels on this board in step with the people reported by the
 * WebProbePeopleUnifi component on the DataCore object. Start hides the TextLine template. At most
 * once a second, and only while the main camera is within 10 units, Update drops labels whose
 * person has gone, clones the template for each new person, and restacks every label. Targets
 * pairs each clone with the InstanceID it was made for.
 */
using UnityEngine;
using System.Collections.Generic;

public class RealSigninBoard : MonoBehaviour {


    /// <summary>
    /// Time of the last refresh. Starting at 2 means the first refresh can only happen once
    /// Time.time passes 3.
    /// </summary>
    private float LastUpdate = 2f;
    public GameObject TextLine;
    /// <summary>
    /// Holds one entry per visible label, in display order. A label's index here sets its row.
    /// </summary>
    private List<TrackTargets> Targets=new List<TrackTargets>();
    private PeopleList List;
    private WebProbePeopleUnifi Probe;
    private class TrackTargets
    {
        public GameObject GO;
        public int Instance;
        public bool Present;
    }

    

	// Use this for initialization
	void Start () {
        List = DataCore.GetCore().GetComponent<PeopleList>();
        Probe = DataCore.GetCore().GetComponent<WebProbePeopleUnifi>();
        // Only clones are shown, so the template never takes a row of its own.
        TextLine.active = false;
	}
	
	// Update is called once per frame
    void Update()
    {
       
        if ((Camera.main.transform.position - transform.position).magnitude < 10 && Time.time-LastUpdate>1f){
            LastUpdate=Time.time;
   
            for (int i = 0; i < Targets.Count; i++)
            {
                bool Contained = false;
                foreach (WebProbePeopleUnifi.PersonLocation PL in Probe.People)
                {
                    if (PL.InstanceID == Targets[i].Instance)
                    {
                        Contained = true;
                        break;
                    }
                }

                if (Contained == false)
                {
                    Destroy(Targets[i].GO);
                    Targets.RemoveAt(i);
                    // Stepping back after RemoveAt makes sure the element shifted into slot i is
                    // still checked.
                    i--;
                }
            }
            
            // Each new Tg joins Targets before the next person is checked, so a repeated
            // InstanceID in People still gets a single label.
            foreach (WebProbePeopleUnifi.PersonLocation PL in Probe.People)
            {
                bool Contained = false;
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
                    Tg.GO = Instantiate(TextLine) as GameObject;
                    Tg.GO.name = PL.Name;
                    Tg.Instance = PL.InstanceID;
                    Tg.GO.transform.position = new Vector3(Tg.GO.transform.position.x, Tg.GO.transform.position.y, Tg.GO.transform.position.z);
                    Tg.GO.active = true;
                    Tg.GO.transform.parent = transform;
                    Tg.GO.GetComponent<Renderer>().enabled = true;
                    Tg.GO.transform.position = TextLine.transform.position;
                    Tg.GO.transform.rotation = TextLine.transform.rotation;
                    // Clones are drawn at 80% of the template's scale.
                    Tg.GO.transform.localScale = TextLine.transform.localScale*.8f;
                    Tg.GO.GetComponent<TextMesh>().text = PL.Name;
                    Targets.Add( Tg);
                }
            }

            for (int i = 0; i < Targets.Count; i++)
            {
                // Rows step 0.06 down from the template; the third label (i = 2) sits 0.12 below
                // it. Removals shift later names up.
                Targets[i].GO.transform.position =new Vector3( TextLine.transform.position.x, TextLine.transform.position.y-(i*(0.06f)), TextLine.transform.position.z);
            }
        }
    }
}
