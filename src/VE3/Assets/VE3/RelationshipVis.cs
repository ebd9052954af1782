/*
 * Draws tube-shaped links between a focused GameObject and the objects its RelatedTo components
 * point at, while the FaderSystem and a level-of-detail helper keep the focus and its relations
 * visible. ShowRelationships starts a session, Refocus moves it to another object by fading the
 * old focus's relations back and redrawing, and Clear, also reached through Escaped, undoes the
 * fading, links, labels and panel swap. Every drawing path goes through CreateLink, which appends
 * its new GameObject to Links so later clears can destroy it. Target, Links, Alerters and Multiple
 * are the state these calls share, and Refocus depends on the Target left by the previous call.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Controller that governs the relationship visualisation and user interactions with it.
/// </summary>
public class RelationshipVis : MonoBehaviour, EscapableAction {

    /// <summary>
    /// End-point meshes handed to each ShowLinkageSmooth in CreateLink as its termination and
    /// origin shapes.
    /// </summary>
    public Mesh TerminationMesh;
    public Mesh OriginMesh;

    /// <summary>
    /// PointMaterial goes to ShowLinkageSmooth for its end points, while LineMaterial is put on the
    /// link's own MeshRenderer.
    /// </summary>
    public Material PointMaterial;
    public Material LineMaterial;

    public RelationshipStyle[] Styles;

    /// <summary>
    /// Cached in Start, and fetched again in DisplayRelationship and ShowRelationship if it is
    /// still null there.
    /// </summary>
    private RelationshipDetails Details;
    /// <summary>
    /// Holds every GameObject CreateLink has made and not yet forgotten, so BeginRefocus, Refocus
    /// and Clear can destroy them.
    /// </summary>
    public List<GameObject> Links;

    /// <summary>
    /// Applied only when this script has to add the RelationshipOverlay to the main camera itself.
    /// </summary>
    public GUISkin Skin;

    public bool UseConduit = true;

    /// <summary>
    /// Objects forced here stay forced until Refocus releases them one by one or Clear resets them
    /// all.
    /// </summary>
    private LOD_Exceptions LevelOfDetail = new LOD_Exceptions();

    /// <summary>
    /// Shown while a session is active, with Sidebar hidden in its place; Clear swaps them back.
    /// </summary>
    public RelationshipList RelList;
    public GameObject Sidebar;
    /// <summary>
    /// Hide Relationships Not In Chain
    /// </summary>
    [HideInInspector]
    public bool DontFade;

    /// <summary>
    /// False until the first ShowRelationships or VisionModeRelationships call. It makes Refocus
    /// fall back to a full ShowRelationships, lets later ShowRelationships calls unfade related
    /// targets in the first loop, and makes Clear cancel the FaderSystem.
    /// </summary>
    private bool Multiple = false;
    /// <summary>
    /// The current object that center context is being displayed around, i.e. only relationships directly pertaining to "Target" will be explicitally drawn.
    /// </summary>
    private GameObject Target;

    private RelationshipOverlay Ovr;

    void Start()
    {
        // DataCore.GetCore() must already hold a RelationshipDetails component when this runs, or
        // Details stays null until the lazy fetches below.
        Details = DataCore.GetCore().GetComponent<RelationshipDetails>();
    }

    /// <summary>
    /// Shows all relationships of the given gameobject.
    /// </summary>
    /// <param name="G">The gameobject to show, or center other relationships around.</param>
    public void ShowRelationships(GameObject G)
    {
        // Stored so a later Refocus knows whose relations to fade back.
        Target = G;

        // Registering means an escape reaches Escaped, which calls Clear.
        Escapable.AddEscapable(this, true);

        RelatedTo[] RT = G.GetComponents<RelatedTo>();

        FaderSystem FS = DataCore.GetCore().GetComponent<FaderSystem>();

        // Refocus later fades the previous focus's relations to this value, so after this call
        // they go fully transparent.
        FS.DefaultAlpha = 0.0f;

        // Exceptions are rebuilt from scratch: the focus now, and each related target in the loop
        // below, before AllBut is applied.
        FS.Exceptions.Clear();
        FS.AddException(G);

        FS.UnFadeItem(G, true);

        LevelOfDetail.Force(G);

        RelList.gameObject.SetActive(true);
        Sidebar.SetActive(false);
        
        RelList.Prepare(G);

        // Here the ARDIServer must sit on this component's own GameObject, whereas Refocus looks
        // it up on DataCore.
        ARDIServer ARDI = base.gameObject.GetComponent<ARDIServer>();

        //Relationship Details
        foreach (RelatedTo Rel in RT)
        {
            FS.AddException(Rel.Target);
            // On the first call the related targets are only excepted from fading. Whether each
            // one gets unfaded or dimmed is decided in the second loop.
            if (Multiple)
            {
                FS.UnFadeItem(Rel.Target, true);

                LevelOfDetail.Force(G);
            }
        }

        // When DontFade is set, AllBut is skipped and the rest of the scene keeps its current
        // opacity.
        if(!DontFade)
        {
            FS.AllBut(true);
            
        }
        

        Multiple = true;

        //Now draw the links.
        List<String> Connections = new List<string>();

        // The overlay is added to the main camera only once and reused afterwards.
        Ovr = Camera.main.gameObject.GetComponent<RelationshipOverlay>();

        if (Ovr == null)
        {
            Ovr = Camera.main.gameObject.AddComponent<RelationshipOverlay>();
            Ovr.OverlaySkin = Skin;
        }

        ShowLabels = false;

        // Counts how many relations to each target have been seen so far. For example, two
        // RelatedTo components pointing at the same object give CreateLink an Offset of 1 for the
        // first link and 2 for the second.
        Dictionary<GameObject, int> OffSDictionary = new Dictionary<GameObject, int>();

        List<GameObject> Frendlies = new List<GameObject>();

        foreach (RelatedTo Rel in RT)
        {
            int OffS = 0;

            // Check is the "focus-target" name pair; OffS counts earlier links with the same pair,
            // because Connections is only appended at the end of each pass.
            string Check = G.name + "-" + Rel.Target.name;
            foreach (String C in Connections)
            {
                if (C == Check)
                {
                    OffS++;
                }
            }

            Offset = new Vector3(0, OffS * 0.2f, 0);

            // A null result means the server has no relationship by that name. That case is
            // treated like ShowInWalker being false: no link is drawn and the target is dimmed.
            ARDIServer.Rel ModelRel = ARDI.GetRelationshipFromName(Rel.Relationship);

            if (OffSDictionary.ContainsKey(Rel.Target))
            {
                OffSDictionary[Rel.Target]++;
            }
            else
            {
                OffSDictionary.Add(Rel.Target, 1);
            }

            if (ModelRel != null && ModelRel.ShowInWalker)
            {
                // Links point the way the relation runs. A forward relation is drawn from the
                // focus to the target, and a backward one from the target to the focus.
                if (!Rel.Forwards)
                {
                    CreateLink(Rel.Target, G, Rel, OffSDictionary[Rel.Target]);
                }
                else
                {
                    CreateLink(G, Rel.Target, Rel, OffSDictionary[Rel.Target]);
                }
            }

            //Now if we can tell the FaderSystem to display or not.
            if (ModelRel == null || !ModelRel.ShowInWalker)
            {
                // Relations hidden from the walker still keep their target faintly visible at 0.2
                // alpha.
                FS.FadeItem(Rel.Target, 0.2f, true);
            }
            else
            {
                if (!Frendlies.Contains(Rel.Target))
                {
                    FS.UnFadeItem(Rel.Target, true);
                }
            }

            // Every related target is forced, whether or not a link was drawn for it.
            LevelOfDetail.Force(Rel.Target);

            Connections.Add(Check);
        }
    }

    /// <summary>
    /// Cancels the destruction of the current relationship vis construction.
    /// </summary>
    public void CancelRelationships()
    {
        // Only forgets the link objects: they stay in the scene, and BeginRefocus, Refocus and
        // Clear can no longer destroy them.
        Links.Clear();
    }

    //This function just returns the line gameobject. So that we can do other stuff with it.
    public GameObject[] VisionModeRelationships(GameObject G, int[] Relationships, string[] Variables, Material VisionModeMat)
    {
        // A local lookup that shadows the Details field.
        RelationshipDetails Details = DataCore.GetCore().GetComponent<RelationshipDetails>();

        List<GameObject> lGO = new List<GameObject>();

        Target = G;

        RelatedTo[] RT = G.GetComponents<RelatedTo>();

        // Adds the focus straight to the exception list without clearing it, so earlier exceptions
        // remain.
        DataCore.GetCore().GetComponent<FaderSystem>().Exceptions.Add(G);

        LevelOfDetail.Force(G);

        // Setting this means a later Refocus will not fall back to ShowRelationships, and Clear
        // will cancel the FaderSystem.
        Multiple = true;

        List<String> Connections = new List<string>();

        ShowLabels = false;

        //The integer is the name of the relationship, RELATIONSHIP INT from the collected vars.
        Dictionary<GameObject, int> OffSDictionary = new Dictionary<GameObject, int>();

        foreach (RelatedTo Rel in RT)
        {
            // Only forward relations are considered here.
            if (Rel.Forwards)
            {
                Boolean Accept = false;

                int Current = 0;
                //Yes only accept ones that we detail
                foreach (int i in Relationships)
                {
                    if (Details.Relationships[i].Name == Rel.Relationship)
                    {
                        Accept = true;
                        Current = i;
                        break;
                    }
                }
                if (Accept)
                {
                    //Find the shared property.
                    SharedProperty[] Properties = Rel.Target.GetComponents<SharedProperty>();

                    SharedProperty Property = null;

                    //Now find if theres an item that we can use!
                    String[] GoodVariables = Details.Relationships[Current].FlowVariables;

                    // Picks the first SharedProperty on the target whose name appears both in the
                    // relation's FlowVariables and in the caller's Variables. For example, with
                    // FlowVariables {"Flow","Pressure"} and Variables {"Pressure"}, the property
                    // named Pressure is chosen.
                    foreach (SharedProperty P in Properties)
                    {
                        for (int i = 0; i < GoodVariables.Length; i++)
                        {
                            if (P.Name == GoodVariables[i])
                            {
                                for (int ii = 0; ii < Variables.Length; ii++)
                                {
                                    if (Variables[ii] == P.Name)
                                    {
                                        Property = P;
                                    }
                                }
                            }
                        }
                        if (Property != null)
                            break;
                    }

                    // A relation whose target has no such property gets no line at all.
                    if (Property == null)
                    {
                        Debug.Log("No Variable Found!");
                        continue;
                    }

                    int OffS = 0;

                    string Check = G.name + "-" + Rel.Target.name;
                    foreach (String C in Connections)
                    {
                        if (C == Check)
                        {
                            OffS++;
                        }
                    }

                    Offset = new Vector3(0, OffS * 0.2f, 0);

                    if (OffSDictionary.ContainsKey(Rel.Target))
                    {
                        OffSDictionary[Rel.Target]++;
                    }
                    else
                    {
                        OffSDictionary.Add(Rel.Target, 1);
                    }

                    GameObject Line = null;
                    
                    if (!Rel.Forwards)
                    {
                        // The count is decremented so the first link to a target passes 0 and the
                        // second passes 1.
                        Line = CreateLink(Rel.Target, G, Rel, OffSDictionary[Rel.Target] - 1);
                    }
                    else
                    {
                        Line = CreateLink(G, Rel.Target, Rel, OffSDictionary[Rel.Target] - 1);
                    }
                    
                    LevelOfDetail.Force(Rel.Target);

                    Connections.Add(Check);

                    // This explicit cast throws InvalidCastException if the matched property is
                    // not a SharedVariable.
                    SharedVariable O = (SharedVariable)Property;

                    // The line gets its own hidden copy of the variable, and
                    // PropertyFlowManager.Flow then ties the copy to the original.
                    SharedVariable Copy = Line.AddComponent<SharedVariable>();
                    Copy.Name = O.Name;
                    Copy.Value = O.Value;
                    Copy.Format = O.Format;
                    Copy.Minimum = O.Minimum;
                    Copy.Maximum = O.Maximum;
                    Copy.Visible = false;

                    //New! Property Flow!
                    PropertyFlowManager PM = DataCore.GetCore().GetComponent<PropertyFlowManager>();

                    PM.Flow(O, Copy);

                    // The caller's material replaces LineMaterial, and the Colourise component
                    // that CreateLink added with the relationship colour is removed.
                    Line.GetComponent<Renderer>().material = VisionModeMat;

                    Destroy(Line.GetComponent<Colourise>());

                    lGO.Add(Line);
                }
            }
        }

        // These lines are also in Links, so Clear and Refocus destroy them along with the rest.
        return lGO.ToArray();
    }

    /// <summary>
    /// This displays relationship vis on a specific relationship type focused around the given object.
    /// </summary>
    /// <param name="G"></param>
    /// <param name="Name"></param>
    /// <returns></returns>
    /// 
    public GameObject[] DisplayRelationship(GameObject G, String Name, Direction Dir)
    {
        List<GameObject> L = new List<GameObject>();

        RelatedTo[] RT = G.GetComponents<RelatedTo>();

        if (Details == null)
        {
            Details = DataCore.GetCore().GetComponent<RelationshipDetails>();
        }

        foreach (RelatedTo RI in RT)
        {
            if (RI.Relationship == Name)
            {
                // Upstream draws only forward links out of G, Downstream only backward links into
                // G, and Both draws all of them. Nothing is faded and no escape is registered; the
                // caller gets the links back.
                if (!RI.Forwards)
                {
                    //Skip if downwards specific
                    if (Dir != Direction.Upstream)
                    {
                        //Create Link, yellow please
                        L.Add(CreateLink(RI.Target, G, RI, 0));
                    }
                }
                else
                {
                    //Skip if upwards specific
                    if (Dir != Direction.Downstream)
                    {
                        // A fixed offset of 0 is passed for every link here.
                        L.Add(CreateLink(G, RI.Target, RI, 0));
                    }
                }
            }
        }
        return L.ToArray();
    }

    /// <summary>
    /// This displays relationship vis on a specific relationship type focused around the given object.
    /// </summary>
    /// <param name="G"></param>
    /// <param name="Name"></param>
    /// <returns></returns>
    public void ShowRelationship(GameObject G, String Name, bool IncludeLabels = true)
    {
        // Registering means an escape reaches Escaped, which calls Clear and removes the labels
        // added below.
        Escapable.AddEscapable(this, true);

        RelatedTo[] RT = G.GetComponents<RelatedTo>();

        ShowLabels = true;

        if (Details == null)
        {
            Details = DataCore.GetCore().GetComponent<RelationshipDetails>();
        }

        RelDetail Rel = null;

        // If no RelDetail has this name, Rel stays null and building a label below throws, so Name
        // must exist in Details whenever labels are on.
        foreach(RelDetail R in Details.Relationships)
        {
            if(R.Name == Name)
            {
                Rel = R;
                break;
            }
        }

        foreach (RelatedTo RI in RT)
        {
            if (RI.Relationship == Name)
            {
                // Label precedence: a non-empty SubComponent first, then the target's Identity
                // name, and otherwise the target GameObject's name.
                string Label = RI.Target.name;

                if (RI.SubComponent != "")
                {
                    Label = RI.SubComponent;
                }
                else
                {
                    Identity Ident = RI.Target.GetComponent<Identity>();
                    if (Ident != null)
                    {
                        Label = Ident.Name;
                    }
                }

                // A backward relation is drawn from the target to G and labelled with
                // BackwardsString; a forward one is drawn from G to the target and labelled with
                // ForwardsString. In each case the label is added to the target, for example
                // BackwardsString followed by a space and "Pump 2".
                if (!RI.Forwards)
                {
                    //Create Link, yellow please
                    CreateLink(RI.Target, G, RI);

                    ShowLabels = IncludeLabels;

                    if (ShowLabels)
                    {
                        //Create An Alerter
                        Alerter A = RI.Target.AddComponent<Alerter>();
                        A.Name = Rel.BackwardsString + " " + Label;

                        A.EvenWhenDisabled = true;
                        A.State = Alerter.AlertState.Active;

                        // Kept so Clear can unregister and destroy the label.
                        Alerters.Add(A);

                        // For an inactive target the Alerter is also handed to the
                        // AlertOverlayCamera.
                        if (!RI.Target.active)
                        {
                            AlertOverlayCamera AOC = DataCore.GetCore().GetComponent<AlertOverlayCamera>();
                            AOC.AddAlerter(A);
                        }
                    }
                }
                else
                {
                    //Create Link, GREEN

                    CreateLink(G, RI.Target, RI);

                    ShowLabels = IncludeLabels;

                    if (ShowLabels)
                    {
                        //Create An Alerter
                        Alerter A = RI.Target.AddComponent<Alerter>();
                        A.Name = Rel.ForwardsString + " " + Label;

                        A.EvenWhenDisabled = true;
                        A.State = Alerter.AlertState.Active;

                        Alerters.Add(A);

                        if (!RI.Target.active)
                        {
                            AlertOverlayCamera AOC = DataCore.GetCore().GetComponent<AlertOverlayCamera>();
                            AOC.AddAlerter(A);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Alerts list of items being used to show relationship vis for purposes of clear and refocus
    /// </summary>
    public List<Alerter> Alerters = new List<Alerter>();

    //Are we showing the labels on the lines?
    private Boolean ShowLabels = true;

    /// <summary>
    /// Begins the process of refocussing context to the given object.
    /// </summary>
    /// <param name="G"></param>
    public void BeginRefocus(GameObject G)
    {
        // Destroys and forgets the current links but leaves fading, LOD forcing and Target as they
        // are; G is not read.
        foreach (GameObject GO in Links)
        {
            Destroy(GO);
        }
        Links.Clear();
    }

    /// <summary>
    /// Refocusses the context around the given object.
    /// </summary>
    /// <param name="G"></param>
    public void Refocus(GameObject G)
    {
        // A Refocus before any session has started becomes a full ShowRelationships.
        if (!Multiple)
        {
            ShowRelationships(G);
            return;
        }

        RelatedTo[] RT = G.GetComponents<RelatedTo>();

        //Get Our Fader SYstem
        FaderSystem FS = DataCore.GetCore().GetComponent<FaderSystem>();

        // The old links are destroyed first so only the new focus's links remain.
        foreach (GameObject GO in Links)
        {
            Destroy(GO);
        }
        Links.Clear();
        //Now draw the links.
        List<String> Connections = new List<string>();

        Ovr = Camera.main.gameObject.GetComponent<RelationshipOverlay>();

        if (Ovr == null)
        {
            Ovr = Camera.main.gameObject.AddComponent<RelationshipOverlay>();
            Ovr.OverlaySkin = Skin;
        }

        RelList.Prepare(G);

        ShowLabels = false;

        //Now go through existing vis, and fade them back.

        List<GameObject> Frendlies = new List<GameObject>();

        // Fades the previous focus's related objects back to DefaultAlpha and releases their LOD
        // forcing, skipping the new focus itself. This step needs Target to still hold the old
        // focus.
        foreach(RelatedTo R in Target.GetComponents<RelatedTo>())
        {
            if(R.Target == G)
            {
                continue;
            }
            if(Frendlies.Contains(R.Target))
            {
                continue;
            }
            FS.FadeItem(R.Target, FS.DefaultAlpha, true);

            //Re-Calculate LOD, since its back to normal opacitys
            LevelOfDetail.UnForce(R.Target);
        }

        List<GameObject> FriendliesSoFar = new List<GameObject>();

        // Unlike ShowRelationships, the ARDIServer here comes from DataCore.
        ARDIServer ARDI = DataCore.GetCore().GetComponent<ARDIServer>();

        foreach (RelatedTo Rel in RT)
        {
            int OffS = 0;

            string Check = G.name + "-" + Rel.Target.name;
            foreach (String C in Connections)
            {
                if (C == Check)
                {
                    OffS++;
                }
            }

            Offset = new Vector3(0, OffS * 0.2f, 0);

            ARDIServer.Rel ModelRel = ARDI.GetRelationshipFromName(Rel.Relationship);

            if (ModelRel != null && ModelRel.ShowInWalker)
            {

                if (!Rel.Forwards)
                {
                    CreateLink(Rel.Target, G, Rel);
                }
                else
                {
                    CreateLink(G, Rel.Target, Rel);
                }
            }

            Connections.Add(Check);

            // Frendlies is filled only after the fade-back pass above has finished.
            Frendlies.Add(Rel.Target);

            //Now if we can tell the FaderSystem to display or not.
            if (ModelRel == null || !ModelRel.ShowInWalker)
            {
                // Relations hidden from the walker keep their target at 0.2 alpha, as in
                // ShowRelationships.
                FS.FadeItem(Rel.Target, 0.2f, true);
            }
            else
            {
                if (!FriendliesSoFar.Contains(Rel.Target))
                {
                    FS.UnFadeItem(Rel.Target, true);
                }
            }

            LevelOfDetail.Force(Rel.Target);
        }

        // The new focus is unfaded and forced after the loop. This way it stays fully visible even
        // if it is one of its own related targets and was dimmed to 0.2 above.
        FS.UnFadeItem(G, true);

        // Target is updated only after this, because the fade-back pass above needed the old
        // focus.
        LevelOfDetail.Force(G);

        //Set Target
        Target = G;
    }
    
    /// <summary>
    /// Clears all relationship vis!.
    /// </summary>
    public void Clear()
    {

        // Cancelling only happens once a session has set Multiple. Any exception is swallowed so
        // the link and label cleanup below still runs.
        try
        {
            if (Multiple)
            {
                FaderSystem FSystem = DataCore.GetCore().GetComponent<FaderSystem>();

                FSystem.Cancel();
            }
        }
        catch { }

        // Destroys every tracked link, including lines returned earlier by VisionModeRelationships
        // and DisplayRelationship.
        foreach(GameObject G in Links)
        {
            Destroy(G);
        }
        Links.Clear();

        try
        {
            // If the AlertOverlayCamera is missing, the first RemoveAlerter throws and the
            // remaining labels are not destroyed. The Alerters list is still emptied afterwards.
            AlertOverlayCamera AOC = DataCore.GetCore().GetComponent<AlertOverlayCamera>();

            foreach(Alerter A in Alerters)
            {
                AOC.RemoveAlerter(A);
                Destroy(A);
            }

            AOC.Clear();
        }
        catch { }
        Alerters.Clear();

        // Releases every object the LOD helper was forcing.
        LevelOfDetail.Clear();

        RelList.gameObject.SetActive(false);

        Sidebar.gameObject.SetActive(true);
    }

    /// <summary>
    /// Used by DisplayRelationship to pick which directions of a relationship get drawn.
    /// </summary>
    public enum Direction {  Both, Upstream, Downstream}
    /// <summary>
    /// Passed through TraceConduit's recursion so a trace keeps going one way once it has started.
    /// </summary>
    enum TraceDirection { Forwards, Backwards, Both}

   
    private Vector3 Offset = new Vector3(0, 0, 0);

    /// <summary>
    /// Visited set for TraceConduit, shared across its recursive calls.
    /// </summary>
    List<GameObject> TraceCircleAvoid = new List<GameObject>();

    /// <summary>
    /// Returns the first RelationshipConduit for the named relationship found on G, or else on
    /// objects reached by following same-named RelatedTo links. A call with Both clears the visited
    /// list, so it acts as the entry point. Recursive calls pass Forwards or Backwards and keep the
    /// list. For example, with A linked forward to B and B forward to C, which holds the conduit, a
    /// call on A with Both visits A, then B, then returns C's conduit. It returns null on a revisit
    /// or when nothing is found.
    /// </summary>
    RelationshipConduit TraceConduit(GameObject G, String Relationship, TraceDirection Dir)
    {
        if(Dir == TraceDirection.Both)
        {
            TraceCircleAvoid.Clear();
        }

        if (TraceCircleAvoid.Contains(G))
            return null;

        TraceCircleAvoid.Add(G);

        foreach (RelationshipConduit RC in G.GetComponents<RelationshipConduit>())
        {
            if(RC.Relationship == Relationship)
            {
                return RC;
            }
        }

        foreach(RelatedTo RT in G.GetComponents<RelatedTo>())
        {
            if(RT.Relationship == Relationship)
            {
                RelationshipConduit rRC = null;

                if(RT.Forwards)
                {
                    if (Dir == TraceDirection.Forwards || Dir == TraceDirection.Both)
                    {
                        rRC = TraceConduit(RT.Target, Relationship, TraceDirection.Forwards);
                    }
                }

                if(!RT.Forwards)
                {
                    if (Dir == TraceDirection.Backwards || Dir == TraceDirection.Both)
                    {
                        rRC = TraceConduit(RT.Target, Relationship, TraceDirection.Backwards);
                    }
                }

                if (rRC != null)
                {
                    return rRC;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Returns one sixteenth of the diagonal of the combined bounds of the enabled MeshRenderers
    /// under A. For example, bounds of 2 by 2 by 1 give a diagonal of 3 and a radius of 0.1875.
    /// With no enabled renderer the size stays zero and the fallback 0.075 is returned.
    /// </summary>
    float GetMaxRadius(GameObject A)
    {
        float i = 0.075f;
        MeshRenderer[] LA = A.GetComponentsInChildren<MeshRenderer>();
        Bounds bb = new Bounds();
        Boolean first = true;
        foreach(MeshRenderer mr in LA)
        {
            if(mr.enabled)
            {
                // The first enabled renderer seeds the bounds, so the default box at the origin is
                // never encapsulated.
                if (first)
                {
                    bb = new Bounds(mr.bounds.center, mr.bounds.size);
                    first = false;
                }
                else
                {
                    bb.Encapsulate(mr.bounds);
                }
            }
        }
        float nb = bb.size.magnitude / 16.0f;
        if(nb != 0)
        {
            return nb;
        }
        else
        {
            return i;
        }
    }

    /// <summary>
    /// Creates the link.
    /// </summary>
    /// <returns>The link.</returns>
    /// <param name="Source">Source.</param>
    /// <param name="Target">Target.</param>
    /// <param name="R">The relationship being drawn.</param>
    private GameObject CreateLink(GameObject Source, GameObject Target, RelatedTo R, float Offset = 0)
    {
        //Look up in our RelationshipDetails for the local definition of this object.
        RelationshipDetails RD = DataCore.GetCore().GetComponent<RelationshipDetails>();

        // If no RelDetail has R's relationship name, Rel stays null and the path lookup below
        // throws outside the try.
        RelDetail Rel = null;

        //Let's find the Local Definition
        foreach (RelDetail Detail in RD.Relationships)
        {
            if (Detail.Name == R.Relationship)
            {
                Rel = Detail;
                break;
            }
        }

        //Offsets are currently disabled.

        Offset = 0;

        Debug.LogWarning("Drawing Line With Zero Offset");

        Vector3 O = Vector3.zero;
        
        // O is only added to two-point paths, below.
        O.y += Offset * Mathf.Min(GetMaxRadius(Source), GetMaxRadius(Target));

        GameObject G = new GameObject(R.Relationship + " Link");

        // Parenting to R.Target, zeroing the local position and then unparenting with world
        // positions kept leaves the link's origin at R.Target's world position.
        G.transform.SetParent(R.Target.transform, true);
        G.transform.localPosition = Vector3.zero;
        G.layer = 14;

        G.transform.SetParent(null, true);

        // The link is tracked before its mesh is built, so even if generation fails, the object is
        // still destroyed by later clears.
        Links.Add(G);

        G.transform.SetParent(null, true);

        //Add A Squiggly Line

        G.AddComponent<MeshFilter>();

        MeshRenderer MR = G.AddComponent<MeshRenderer>();

        //Normal Path
        Vector3[] Path = DataCore.GetCore().GetComponent<RelationshipPathCollection>().GetPath(Source, Target, Rel.ID);

        if(Path.Length == 2)
        {
            for(int i = 0;i<Path.Length;i++)
            {
                Path[i] += O;
            }
        }

        // Failures while building the tube are logged, and the link still gets its material and
        // colour below.
        try { 
            ShowLinkageSmooth SLS = G.AddComponent<ShowLinkageSmooth>();
            SLS.BaseElement = new ShowLinkageSmooth.LinkagePoint();
            ShowLinkageSmooth.LinkagePoint Cur = SLS.BaseElement;

            // backwards is true when the path's first point is nearer R.Target than the GameObject
            // holding R.
            bool backwards = false;

            //Work out which end the path starts from.
            float g = (R.gameObject.transform.position - Path[0]).magnitude;
            if ((R.Target.gameObject.transform.position - Path[0]).magnitude < g)
            {
                backwards = true;
            }

            if (backwards)
                SLS.BaseElement.position = R.gameObject.transform.position;
            else
                SLS.BaseElement.position = R.Target.gameObject.transform.position;


            // Builds a single chain of points from the path's last point back to its first. For
            // example, path P0, P1, P2 gives BaseElement at P2, its child at P1, and then P0. On
            // the first pass BaseElement's position is replaced by the last path point.
            for (int i = 0; i < Path.Length; i++)
            {
                int ai = i;
                ai = Path.Length - (i + 1);

                if (i > 0)
                {
                    Cur.Children = new ShowLinkageSmooth.LinkagePoint[1];
                    Cur.Children[0] = new ShowLinkageSmooth.LinkagePoint();
                    Cur = Cur.Children[0];
                }
                Cur.position = Path[ai];
            }

            SLS.UpdateNeeded = true;
            SLS.Faces = 6;
            // The tube takes the smaller of the two ends' radii, so it fits the thinner object.
            SLS.Radius = Mathf.Min(GetMaxRadius(Source), GetMaxRadius(Target));
            SLS.Capped = false;
            SLS.TerminationPoint = TerminationMesh;
            SLS.OriginPoint = OriginMesh;
            SLS.PointMaterial = PointMaterial;

            SLS.Label = false;

            // Links already includes this link, so the third link gets 0.3 and each one starts its
            // texture at a different offset.
            SLS.TexOffset = Links.Count * 0.1f;

            SLS.Generate();

            
        }
        catch (Exception exc)
        {
            Debug.Log("Screwed Up: " + exc.Message + " @ " + exc.StackTrace);
        }

        MR.material = LineMaterial;

        MR.castShadows = false;
        MR.receiveShadows = false;

        // Tints the link's "_Color" shader property with the colour from the relationship's
        // RelDetail.
        Colourise Colour = G.AddComponent<Colourise>();
        Colour.ShaderProperty = "_Color";
        Colour.Colour = Rel.Colour;
        return MR.gameObject;
    }

    /// <summary>
    /// Called through Escapable. It unregisters first, then clears everything the session drew.
    /// </summary>
    public void Escaped()
    {
        Escapable.RemoveEscapable(this);

        Clear();
    }
}
