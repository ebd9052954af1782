/*
 * Tracks an ordered checklist of objectives, each met when a shared property equals a given value,
 * and draws the list with IMGUI. Start registers every element's property; PropertyUpdated then
 * reveals the outstanding objectives of the first group with anything unmet, by activating an
 * ObjectiveObject and optional Alerter on each target, and hides the groups after it. A non-empty
 * Heading keeps the list live: Update sorts by Sequence when it appears, and clearing it once
 * everything is met stops drawing. ProcessXML fills the list and heading from XML.
 */
using System;
using System.Xml;
using UnityEngine;

/// <summary>
/// Ordering uses Sequence alone, which is what Array.Sort in Update relies on; elements with equal
/// sequences form one group.
/// </summary>
[System.Serializable]
public class ObjectiveElement : System.IComparable<ObjectiveElement>
{

    public string Name;
    public string ConditionProperty;
    public string ConditionValue;
    public GameObject Target;
    public string Description;
    public bool Label;
    public int Sequence;
    public bool Lock;

    /// <summary>
    /// State is true while the objective is outstanding, that is while its property differs from
    /// ConditionValue; PreviousState holds the value last acted on, so targets change only on a
    /// transition.
    /// </summary>
    [HideInInspector]
    public bool State;
    [HideInInspector]
    public bool PreviousState;
    [HideInInspector]
    public SharedProperty Prop;
    [HideInInspector]
    public Interaction Int;
    [HideInInspector]
    public string InteractionName = "";

    public int CompareTo(ObjectiveElement other){
        return this.Sequence.CompareTo(other.Sequence);
    }
}

public class Objective : MonoBehaviour, ISharedPropertyUser{

    public string Heading;
    public ObjectiveElement[] Objectives;
    public float DefaultScale = 0.2f;
    public GUISkin Skin;
    public Shader DefaultShader;
    public AnimationClip DefaultAnimation;
    public Color DefaultColour;
    bool PreviouslyActive;
    /// <summary>
    /// Index of the last met element marked Lock; PropertyUpdated skips it and every element before
    /// it from then on, and -1 means none.
    /// </summary>
    int LockedAt = -1;

	// Use this for initialization
	void Start () {
        foreach(ObjectiveElement OE in Objectives){
            OE.Prop = InteractionSystem.Depend(this.gameObject, this, OE.ConditionProperty);
        }
        PropertyUpdated();
	}
	
	void OnGUI () {

        if (Heading == "")
        {
            return;
        }

        if (Skin != null)
        {
            GUI.skin = Skin;
        }

        //Background panel
        GUI.Box(new Rect(10, 20, 150, Objectives.Length * 25 + 30), "");

        GUIStyle HeadingSt = GUI.skin.GetStyle("Header");
        GUI.Label(new Rect(10, 10, 150, 30), Heading, HeadingSt);

        // Rows start 40 down and step 25, in line with the background box's height of 30 plus 25
        // per objective.
        float Top = 40;

        GUIStyle Inc = GUI.skin.GetStyle("Incomplete");
        GUIStyle Comp = GUI.skin.GetStyle("Complete");


        foreach (ObjectiveElement OE in Objectives)
        {
            GUIStyle St = Inc;
            // Outstanding elements (State true) use the Incomplete style and met ones the Complete
            // style.
            if (!OE.State)
            {
                St = Comp;
            }
            GUI.Label(new Rect(15, Top+5, 140, 25), OE.Name, St);
            Top += 25;
        }
    }

    void Update(){
        if (Heading != ""){
            // Runs once each time the heading turns non-empty, such as after ProcessXML, so the
            // array is sorted before it is evaluated.
            if (!PreviouslyActive){
                PreviouslyActive = true;
                Array.Sort(Objectives);
                PropertyUpdated();
            }
        }
        else{
            PreviouslyActive = false;
        }
    }

    public void PropertyUpdated(){
        if (Heading == "")
            return;

        int ActiveSequence=Objectives[0].Sequence;
        bool NewObjectiveReleased = false;

        int Index = -1;
        bool AllComplete=true;

        foreach(ObjectiveElement OE in Objectives){
            Index++;
            // Elements at or before LockedAt, and those with no registered property, are skipped
            // and never count against completion.
            if(LockedAt<Index && OE.Prop!=null){
                
                // Entering a new sequence group stops the scan if the previous group still has
                // anything outstanding; otherwise the new group becomes active. With sequences 1,
                // 1, 2 the scan breaks at the 2 while either 1 is unmet.
                if(OE.Sequence!=ActiveSequence){
                    if(NewObjectiveReleased)
                        break;
                    ActiveSequence = OE.Sequence;
                }

                if(OE.Prop.Value!=OE.ConditionValue){
                    OE.State=true;
                    if(OE.PreviousState!=OE.State){
                        NewObjectiveReleased=true;

						// A target with no ObjectiveObject gets one with the default shader,
						// colour and scale.
						ObjectiveObject OBJ = OE.Target.GetComponent<ObjectiveObject>();
						
						if(OBJ == null){
							OBJ = OE.Target.AddComponent<ObjectiveObject>();
							OBJ.ReplacementShader = DefaultShader;
							OBJ.Colour = DefaultColour;
							OBJ.Scale = DefaultScale;
						}

                        if (OBJ != null){
                            // A label is added once per target, taking its text from Description,
                            // else the target's Identity name, else the object's name.
                            if (OE.Label && OBJ.Alert == null){
                                OBJ.Alert = OBJ.gameObject.AddComponent<Alerter>();
                                if (OE.Description != ""){
                                    OBJ.Alert.Name = OE.Description;
                                }
                                else{
                                    Identity I = OBJ.gameObject.GetComponent<Identity>();
                                    if (I != null){
                                        OBJ.Alert.Name = I.Name;
                                    }
                                    else{
                                        OBJ.Alert.Name = OBJ.name;
                                    }
                                }
                            }
                            OBJ.Active = true;
                            if (OBJ.Alert != null){
                                OBJ.Alert.State = Alerter.AlertState.Active;
                            }

                            NewObjectiveReleased = true;
                        }
                        OE.PreviousState = OE.State;
                    }
                    else if(OE.State){
                        NewObjectiveReleased = true;
                    }
                    AllComplete=false;
                }
                else{
                    // Meeting a Lock element freezes it and everything before it.
                    if (OE.Lock){
                        LockedAt = Index;
                    }
                    OE.State = false;
                    if (OE.PreviousState != OE.State){
                        ObjectiveObject OBJ = OE.Target.GetComponent<ObjectiveObject>();
                        if (OBJ != null){
                            OBJ.Active = false;
                            if (OBJ.Alert != null){
                                OBJ.Alert.State = Alerter.AlertState.OK;
                            }
                        }
                        OE.PreviousState = OE.State;
                    }
                }
            }
        }

        if(NewObjectiveReleased){
            // Every element after the active group is hidden and marked outstanding with
            // PreviousState false, so it counts as newly released once its group is reached.
            foreach(ObjectiveElement OE in Objectives){
                if (OE.Sequence > ActiveSequence){
                    ObjectiveObject OBJ = OE.Target.GetComponent<ObjectiveObject>();
                    if (OBJ != null){
                        OBJ.Active = false;
                        if (OBJ.Alert != null){
                            OBJ.Alert.State = Alerter.AlertState.OK;
                        }
                    }
                    OE.State = true;
                    OE.PreviousState = false;   // hidden again: shown once its turn comes back
                }
            }
        }

        // Clearing the heading stops drawing and updating, and lets Update sort again if a heading
        // is set later.
        if(AllComplete){
            Heading = "";
        }
    }

    public void LoadObjectives(string File)
    {
        ProcessXML(@"<objectives name=""Open and Close""><objective name=""Open Door"" object=""C2DoorA"" property=""C2DoorA.Open"" value=""1"" sequence=""1"" interaction=""Open Door""/><objective name=""Close Door"" object=""C2DoorA"" property=""C2DoorA.Open"" value=""0"" sequence=""2"" interaction=""Close Door""/></objectives>");
    }

    void ProcessXML(string Content)
    {

        XmlDocument doc = new XmlDocument();
        doc.LoadXml(Content);
        System.Collections.Generic.List<ObjectiveElement> ObjLst = new System.Collections.Generic.List<ObjectiveElement>();

        // Each objective element supplies name, object, property and value attributes, with object
        // naming a scene object found through GameObject.Find.
        XmlNodeList Objs = doc.GetElementsByTagName("objective");

        foreach (XmlNode N in Objs)
        {

            
            ObjectiveElement OE = new ObjectiveElement();
            OE.Name = N.Attributes["name"].Value;
            OE.Target = GameObject.Find(N.Attributes["object"].Value);
            OE.ConditionProperty = N.Attributes["property"].Value;
            OE.ConditionValue = N.Attributes["value"].Value;
            // A missing sequence attribute throws on Value and is caught, and an unparsable one
            // leaves TryParse's 0, so either way the element lands in sequence 0.
            try{
                int.TryParse(N.Attributes["sequence"].Value, out OE.Sequence);
            }
            catch{
                OE.Sequence= 0;
            }
            OE.State = false;
            
            
            
            ObjLst.Add(OE);
        }

        Objectives = ObjLst.ToArray();
        // Setting Heading last makes the next Update sort the new list and evaluate it.
        Heading = doc.DocumentElement.Attributes["name"].Value;

    }
}
