/*
 * Loads an XML script, turns each element into a ScriptStep object by reflection, and plays the
 * steps one after another in a coroutine on this component. A script arrives either as text
 * through Run or as a URL through RunFile and LoadScriptFrom, whose download ends in StartScript.
 * StartScript expands for loops, flattens if blocks, appends a closing block step and starts
 * RunScript. RunScript begins each step and waits while it reports blocking, while Update keeps
 * ticking unfinished steps; at the end, or on Stop, steps are finished and cleaned in reverse
 * order and the component removes itself. Steps find scene objects through Get and
 * GetObjectByName, read shared Properties, and fetch extra files relative to Folder with
 * GetExternalResource.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Xml;
using System.Reflection;


/*
 * ScriptSystem2
 */
public class ScriptSystem2 : MonoBehaviour
{
    public class ScriptResource
    {
        /// <summary>
        /// Progress of one download: a new instance starts at pending, the first member and so the
        /// default value, and FetchExternal moves it to downloading and then to success or failed.
        /// </summary>
        public enum DownloadState
        {
            pending,
            downloading,
            success,
            failed
        }
        // This class is used to communicate downloads
        // between the client and the script system.
        // Basically it acts as a shared object between them
        // Each external file requires a script resource instance to store
        // results of the file download.
        // We use this as a way to allow steps big and small
        // to request downtime while donwloads are happening.
        public string URL;
        /// <summary>
        /// Holds the request once FetchExternal starts it; its text or bytes are usable only after
        /// State reads success, and its error text is set when State reads failed.
        /// </summary>
        public WWW Content;
        public DownloadState State;
    }
    /// <summary>
    /// Executable steps in play order, built by StartScript; an if step is followed directly by its
    /// sub-steps, and the list ends with a block step.
    /// </summary>
    private List<ScriptStep> Steps = new List<ScriptStep>();
    public ScriptSystemNewUI UI;
    /// <summary>
    /// Top-level nodes of the loaded document, or the children of a leading script element.
    /// </summary>
    private XmlNodeList StepList;
    /// <summary>
    /// Base URL for relative resource paths; FetchExternal adds a trailing slash and may switch it
    /// to https, and both changes are stored here for every later download.
    /// </summary>
    public string Folder = "";
    private bool SelfDestruct = true;
    public GameObject FocusedObject;
    /// <summary>
    /// Marker name to node position, filled by StartScript; a repeated marker name makes
    /// Dictionary.Add throw, which ends loading through the outer catch.
    /// </summary>
    private Dictionary<string, int> Markers = new Dictionary<string, int>();
    /// <summary>
    /// Name/value pairs that scriptif.Condition reads through each step's Parent.
    /// </summary>
    public Dictionary<string, string> Properties = new Dictionary<string, string>();
    /// <summary>
    /// Set to true by a lockcamera option; the next field is set to true by a noreturn option.
    /// </summary>
    private bool FreezeCamera = false;
    private bool ReturnCamera = false;
    /// <summary>
    /// Assigned in Start, so it refers to the component whose Start ran last; SkipAll acts only on
    /// that one.
    /// </summary>
    public static ScriptSystem2 Instance;
    /// <summary>
    /// Steps that were not finished when RunScript moved past them; Update calls OnUpdate on them
    /// each frame and AnyWaiting checks whether any is still running.
    /// </summary>
    private List<ScriptStep> WaitingOn = new List<ScriptStep>();
    /// <summary>
    /// Steps RunScript must not begin, matched by reference; a false if condition replaces its
    /// contents with that if's sub-steps.
    /// </summary>
    public List<ScriptStep> SkipSteps = new List<ScriptStep>();
    /// <summary>
    /// Reset to 0 by Cleanup and used by InsertStep to choose an insert position.
    /// </summary>
    public int CurrentStep = 0;
    private bool isPlaying = false;

    // Start is called before the first frame update
    void Start()
    {
        // Start runs on the frame after AddComponent, so RunScript fetches UI itself when a script
        // starts before this point.
        UI = DataCore.GetCore().GetComponent<ScriptSystemNewUI>();
        Instance = this;
    }

    public int NumSteps()
    {
        return Steps.Count;
    }
    public static ScriptSystem2 RunFile(GameObject GO, string Filename)
    {
        // This is a nice trick to bypass security restrictions on the browser and read local files.

        string method = "http";
        string url = "";
        int n = Filename.IndexOf("//");
        if(n == -1)
        {
            method = "file";
            url = url + method + ":///" + Filename.Replace("\\", "/");
        } else {
            method = Filename.Substring(0, n).ToLower();
            url = Filename;
        }
        int n2 = url.LastIndexOf('/');
        ScriptSystem2 TempSS = GO.AddComponent<ScriptSystem2>();
        TempSS.SelfDestruct = true;
        Debug.LogError("Setting folder to " + url.Substring(0, n2));
        TempSS.Folder = url.Substring(0, n2);
        TempSS.LoadScriptFrom(url);
        return TempSS;
    }

    /// <summary>
    /// Downloads the script text and hands it to StartScript; on an error a critical alarm is
    /// raised and no step is built.
    /// </summary>
    IEnumerator LoadExternalScript(string URL)
    {

        WWW Downloader = new WWW(URL);
        // Yielding the WWW suspends the coroutine until the request completes.
        yield return Downloader;
        if (String.IsNullOrEmpty(Downloader.error))
        {
            StartScript(Downloader.text);
        }
        else
        {
            AlarmManager.AddError("Error: Unable to retrieve script: " + Downloader.error, Color.red, true, AlarmDetail.AlarmPriority.ErrorCritical);
            Debug.LogError("Unable to retrieve script: " + Downloader.error);
        }
    }

    /// <summary>
    /// Downloads one resource relative to Folder and records the outcome in SR.State, so the
    /// requesting step can poll it.
    /// </summary>
    IEnumerator FetchExternal(ScriptResource SR)
    {
        SR.State = ScriptResource.DownloadState.downloading;
        if(Folder!="" && Folder[Folder.Length-1] != '/')
        {
            Folder = Folder + "/";
        }
        Debug.Log("Attempting to load external script resource file: " + Folder + SR.URL);
        // When the server reports https, an http Folder is rewritten so the request uses the same
        // protocol; the rewritten value stays in Folder.
        if (DataCore.GetCore().GetComponent<ARDIServer>().GetProtocol() == "https")
            Folder = Folder.Replace("http:", "https:");
        SR.Content = new WWW(Folder + SR.URL);
        yield return SR.Content;
        if(String.IsNullOrEmpty(SR.Content.error))
        {
            SR.State = ScriptResource.DownloadState.success;
        } else
        {
            SR.State = ScriptResource.DownloadState.failed;
            Debug.LogError("Unable to download external resource " + Folder + SR.URL + " : " + SR.Content.error);
            AlarmManager.AddError("Unable to download external resource " + SR.URL + " : " + SR.Content.error, Color.red, true, AlarmDetail.AlarmPriority.ErrorCritical);
        }
    }
    /// <summary>
    /// Returns before the download completes, so the caller must keep the returned object and wait
    /// until State is success or failed before reading Content.
    /// </summary>
    public ScriptResource GetExternalResource(string URL)
    {
        ScriptResource SR = new ScriptResource();
        SR.URL = URL;
        StartCoroutine(FetchExternal(SR));
        return SR;
    }
    /// <summary>
    /// Download and parsing happen later in a coroutine; StartScript runs only when the text
    /// arrives without error.
    /// </summary>
    public void LoadScriptFrom(string URL)
    {
        StartCoroutine(LoadExternalScript(URL));
    }
    /// <summary>
    /// Parses the XML into Steps and starts RunScript. Empty text or a root with no children
    /// returns without starting anything, and an exception during loading is reported as a critical
    /// alarm; steps built before it stay in Steps but RunScript is not started.
    /// </summary>
    public void StartScript(string Content)
    {
        if (Content == "")
            return;
        // Basically an array of steps
        // NOTE: Rather than using XMLCoroutine, we load steps directly into the class
        //       as it's slightly superior (and uses reflect to configure the steps automatically)
        try
        {
            XmlDocument Script = new XmlDocument();
            Script.LoadXml(Content);
            // Takes the children of the document's first node, normally the root element.
            StepList = Script.ChildNodes[0].ChildNodes;
            if (StepList == null)
                return;
            if (StepList.Count == 0)
                return;
            // If we encounter a script node, get the children
            if (StepList[0].Name == "script")
            {
                StepList = StepList[0].ChildNodes; // Unpack nodes a layer
            }
            // Start looking for special tags
            XmlNodeList Options = Script.GetElementsByTagName("option");
            if (Options != null)
            {
                foreach (XmlNode n in Options)
                {
                    // An option without a name attribute throws here and aborts loading through
                    // the outer catch.
                    string OptionName = n.Attributes["name"].Value;
                    Debug.Log("Processing Option: " + OptionName);
                    switch(OptionName)
                    {
                        case "lockcamera":
                            FreezeCamera = true;
                            break;
                        case "noreturn":
                            ReturnCamera = true;
                            break;
                    }
                }
            }
            // Handle loops
            List<XmlNode> StepListNew = new List<XmlNode>();
            foreach (XmlNode n in StepList) {
                StepListNew.Add(n);
            }
            bool HasTransitionIn = true;
            int StepOffset = -1; // Will be incremented on each add, so needs to start at -1 initially;
            for (int i = 0; i < StepListNew.Count; i++)
            {
                XmlNode Step = StepListNew[i];
                // Incremented before the switch, so every node, including comments, markers,
                // options and for nodes, advances it; it equals i, the position in the expanded
                // node list.
                StepOffset++;
                System.Type StepType = null;
                string TypeName = Step.Name;
                // Structural tags are handled here; every other element name falls to the
                // reflection lookup after the switch.
                switch(TypeName)
                {
                    case "#comment":
                        continue;
                    case "marker":
                            // Stores the marker's position in the expanded node list; the marker
                            // itself adds no step.
                            string MarkerName = Step.Attributes["name"].Value;
                            Markers.Add(MarkerName, StepOffset);
                        continue;
                    case "option":
                        {
                            string OptionName = Step.Attributes["name"].Value;
                                if (OptionName == "transitionin")
                                {
                                    HasTransitionIn = true;
                                }
                        }
                        continue;
                    // Repeats the non-comment children once per value from start to end inclusive.
                    // With start="3", end="5" and children A and B, the nodes A,B,A,B,A,B are
                    // inserted right after the for node, with %INDEX% replaced by 3, 4, 5 and
                    // %LOOP% by 0, 1, 2 in their attribute values. The for node itself becomes no
                    // step, and start greater than end inserts nothing.
                    case "for":
                        try
                        {
                            string StartVal = Step.Attributes["start"].Value;
                            string EndVal = Step.Attributes["end"].Value;
                            try
                            {
                                // A non-numeric start or end is reported as a minor alarm and the
                                // node adds nothing; a failure later in the loop keeps the nodes
                                // already inserted.
                                int start = int.Parse(StartVal);
                                int end = int.Parse(EndVal);
                                int Count = 1;
                                int LoopCount = -1;
                                for (int j = start; j <= end; j++)
                                {
                                    LoopCount++;
                                    foreach (XmlNode n in Step.ChildNodes)
                                    {
                                        if (!(n.Name.Contains("#comment")))
                                        {
                                            // Clones carry only the attributes, not any child
                                            // nodes, so a nested for or if inside a loop arrives
                                            // without children.
                                            XmlNode NewNode = Script.CreateElement(n.Name);
                                            foreach (XmlAttribute na in n.Attributes)
                                            {
                                                if (!(na.Value.Contains("#comment")))
                                                {
                                                    XmlAttribute newAttr = Script.CreateAttribute(na.Name);
                                                    newAttr.Value = na.Value.Replace("%INDEX%", j.ToString());
                                                    newAttr.Value = newAttr.Value.Replace("%LOOP%", LoopCount.ToString());
                                                    NewNode.Attributes.Append(newAttr);
                                                }
                                            }
                                            // Count keeps growing across iterations, so the clones
                                            // stay in loop order after the for node and before the
                                            // next original node.
                                            StepListNew.Insert(i + Count, NewNode);
                                            Count++;
                                        }
                                    }
                                }
                            }
                            catch (System.Exception _e3)
                            {
                                Debug.LogError("Unable to add 'for loop' item " + _e3.Message);
                                AlarmManager.AddError("Error: Unable to add 'for loop' item " + _e3.Message, Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);
                            }
                            continue;
                        }
                        catch
                        {
                        }
                        // A missing start or end attribute throws before the inner try and lands
                        // in the empty catch; break then sends the for node on to the generic type
                        // lookup.
                        break;
                    // An if element becomes a step configured from its attributes, with each child
                    // element built as a sub-step; the if and then its sub-steps are appended to
                    // Steps in that order, and RunScript skips those sub-steps when the condition
                    // is false.
                    case "if":
                        try
                        {
                            try
                            {
                                // Type.GetType with a bare name searches the calling assembly and
                                // mscorlib, so names resolve to classes declared in this project;
                                // the name is tried as written first and then with the script
                                // prefix.
                                StepType = System.Type.GetType(TypeName);
                                if (StepType == null)
                                {
                                    StepType = System.Type.GetType("script" + TypeName);
                                    if (StepType == null)
                                    {
                                        Debug.LogError("Type Not Found: " + TypeName + " - Step Will Be Skipped");
                                        AlarmManager.AddError("Error: Type Not Found: " + TypeName + " - Step Will Be Skipped", Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);
                                        continue;
                                    }
                                }
                            }
                            catch
                            {
                                continue;
                            }
                            // Create an IF statement
                            {
                                if (StepType != null)
                                {
                                    // The cast requires a ScriptStep subclass, and the later cast
                                    // to scriptif requires the resolved type to be scriptif.
                                    ScriptStep NewStep = (ScriptStep)System.Activator.CreateInstance(StepType);
                                    // Correct syntax: if property="xxx" value="yyy"
                                    PropertyInfo[] PIs = StepType.GetProperties();
                                    foreach (PropertyInfo PI in PIs)
                                    {
                                        // Loop through properties for fields (using lower case naming (XML standard))
                                        string varname = PI.Name.ToLower().ToString();
                                        foreach (XmlAttribute la in Step.Attributes)
                                        {
                                            if (la.Name.ToLower() == varname)
                                            {
                                                PI.SetValue(NewStep, la.InnerText, null);
                                                break;
                                            }
                                        }
                                    }
                                    FieldInfo[] FIs = StepType.GetFields();
                                    foreach(FieldInfo FI in FIs)
                                    {
                                        // The same four base members are kept out of reach of XML
                                        // attributes here as in the generic path below.
                                        if (FI.Name != "Persistent" && FI.Name != "Parent" && FI.Name != "Blocking" && FI.Name != "Complete")
                                        {
                                            // Loop through properties for fields (using lower case naming (XML standard))
                                            string varname = FI.Name.ToLower().ToString();
                                            foreach (XmlAttribute la in Step.Attributes)
                                            {
                                                if (la.Name.ToLower() == varname)
                                                {
                                                    try
                                                    {
                                                        switch (FI.FieldType.Name)
                                                        {
                                                            case "Single":
                                                                FI.SetValue(NewStep, float.Parse(la.InnerText, System.Globalization.CultureInfo.InvariantCulture));
                                                                break;
                                                            case "Double":
                                                                FI.SetValue(NewStep, double.Parse(la.InnerText, System.Globalization.CultureInfo.InvariantCulture));
                                                                break;
                                                            case "Int32":
                                                                FI.SetValue(NewStep, int.Parse(la.InnerText));
                                                                break;
                                                            case "Boolean":
                                                                FI.SetValue(NewStep, bool.Parse(la.InnerText));
                                                                break;
                                                            default:
                                                                FI.SetValue(NewStep, la.InnerText);
                                                                break;
                                                        }
                                                        break;
                                                    }
                                                    catch
                                                    {
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // Each child element is built the same way as a top-level
                                    // step; a child whose type is not found is skipped with a
                                    // minor alarm and the other children are still processed.
                                    foreach(XmlNode SubNode in Step.ChildNodes)
                                    {
                                        try
                                        {
                                            StepType = System.Type.GetType(SubNode.Name);
                                            if (StepType == null)
                                            {
                                                StepType = System.Type.GetType("script" + SubNode.Name);
                                                if (StepType == null)
                                                {
                                                    Debug.LogError("Type Not Found: " + SubNode.Name + " - Step Will Be Skipped");
                                                    AlarmManager.AddError("Error: Type Not Found: " + SubNode.Name + " - Step Will Be Skipped", Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);
                                                    continue;
                                                }
                                            }
                                        }
                                        catch
                                        {
                                            continue;
                                        }
                                        if (StepType != null)
                                        {
                                            ScriptStep SubStep = (ScriptStep)System.Activator.CreateInstance(StepType);
                                            // Correct syntax: if property="xxx" value="yyy"
                                            PIs = StepType.GetProperties();
                                            foreach (PropertyInfo PI in PIs)
                                            {
                                                // Loop through properties for fields (using lower case naming (XML standard))
                                                string varname = PI.Name.ToLower().ToString();
                                                foreach (XmlAttribute la in SubNode.Attributes)
                                                {
                                                    if (la.Name.ToLower() == varname)
                                                    {
                                                        PI.SetValue(SubStep, la.InnerText, null);
                                                        break;
                                                    }
                                                }
                                            }
                                            FIs = StepType.GetFields();
                                            foreach (FieldInfo FI in FIs)
                                            {
                                                if (FI.Name != "Persistent" && FI.Name != "Parent" && FI.Name != "Blocking" && FI.Name != "Complete")
                                                {
                                                    // Loop through properties for fields (using lower case naming (XML standard))
                                                    string varname = FI.Name.ToLower().ToString();
                                                    foreach (XmlAttribute la in SubNode.Attributes)
                                                    {
                                                        if (la.Name.ToLower() == varname)
                                                        {
                                                            try
                                                            {
                                                                switch (FI.FieldType.Name)
                                                                {
                                                                    case "Single":
                                                                        FI.SetValue(SubStep, float.Parse(la.InnerText, System.Globalization.CultureInfo.InvariantCulture));
                                                                        break;
                                                                    case "Double":
                                                                        FI.SetValue(SubStep, double.Parse(la.InnerText, System.Globalization.CultureInfo.InvariantCulture));
                                                                        break;
                                                                    case "Int32":
                                                                        FI.SetValue(SubStep, int.Parse(la.InnerText));
                                                                        break;
                                                                    case "Boolean":
                                                                        FI.SetValue(SubStep, bool.Parse(la.InnerText));
                                                                        break;
                                                                    default:
                                                                        FI.SetValue(SubStep, la.InnerText);
                                                                        break;
                                                                }
                                                                break;
                                                            }
                                                            catch
                                                            {
                                                                break;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            ((scriptif)NewStep).SubSteps.Add((ScriptStep)SubStep);
                                        }
                                    }
                                    // Sub-steps are placed immediately after their if step, which
                                    // is the order RunScript relies on when it skips them.
                                    Steps.Add((ScriptStep)NewStep);
                                    foreach(ScriptStep SS in ((scriptif)NewStep).SubSteps)
                                    {
                                        Steps.Add(SS);
                                    }
                                }
                            }
                            // continue bypasses the generic lookup; an exception inside the if
                            // branch is swallowed instead, and break then sends the node through
                            // the generic lookup without sub-steps.
                            continue;
                        }
                        catch
                        {
                        }
                        break;
                    default:
                        break;
                }
                // Any other element name is resolved to a class, first as written and then with a
                // script prefix. An unknown name is reported as a minor alarm and only that node
                // is skipped.
                try
                {
                    StepType = System.Type.GetType(TypeName);
                    if (StepType == null)
                    {
                        StepType = System.Type.GetType("script" + TypeName);
                        if (StepType == null)
                        {
                            Debug.LogError("Type Not Found: " + TypeName + " - Step Will Be Skipped");
                            AlarmManager.AddError("Error: Type Not Found: " + TypeName + " - Step Will Be Skipped", Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);
                            continue;
                        }
                    }
                }catch
                {
                    continue;
                }
                if (StepType != null)
                {
                    // Hooray
                    ScriptStep NewStep = (ScriptStep)System.Activator.CreateInstance(StepType);
                    // Public properties receive the raw attribute text, matched by
                    // case-insensitive name, so a property whose type cannot take a string throws
                    // here and aborts loading.
                    PropertyInfo[] PIs = StepType.GetProperties();
                    // Loop through the properties in our class
                    foreach (PropertyInfo PI in PIs)
                    {
                        // Loop through properties for fields (using lower case naming (XML standard))
                        string varname = PI.Name.ToLower().ToString();
                        foreach (XmlAttribute la in Step.Attributes)
                        {
                            if (la.Name.ToLower() == varname)
                            {
                                PI.SetValue(NewStep, la.InnerText, null);
                                break;
                            }
                        }
                    }
                    // Public fields are matched the same way but parsed by field type: float and
                    // double with the invariant culture, so "0.5" reads the same on every device
                    // locale, then int and bool ("true" or "False"); any other type receives the
                    // string. A parse or type failure is caught, the field keeps its default, and
                    // the first matching attribute ends the search.
                    FieldInfo[] FIs = StepType.GetFields();

                    foreach (FieldInfo FI in FIs)
                    {
                        // Persistent, Parent, Blocking and Complete are excluded so script
                        // attributes cannot overwrite these base members.
                        if (FI.Name != "Persistent" && FI.Name != "Parent" && FI.Name != "Blocking" && FI.Name != "Complete")
                        {
                            // Loop through properties for fields (using lower case naming (XML standard))
                            string varname = FI.Name.ToLower().ToString();
                            foreach (XmlAttribute la in Step.Attributes)
                            {
                                if (la.Name.ToLower() == varname)
                                {
                                    try
                                    {
                                        switch (FI.FieldType.Name)
                                        {
                                            case "Single":
                                                FI.SetValue(NewStep, float.Parse(la.InnerText, System.Globalization.CultureInfo.InvariantCulture));
                                                break;
                                            case "Double":
                                                FI.SetValue(NewStep, double.Parse(la.InnerText, System.Globalization.CultureInfo.InvariantCulture));
                                                break;
                                            case "Int32":
                                                FI.SetValue(NewStep, int.Parse(la.InnerText));
                                                break;
                                            case "Boolean":
                                                FI.SetValue(NewStep, bool.Parse(la.InnerText));
                                                break;
                                            default:
                                                FI.SetValue(NewStep, la.InnerText);
                                                break;
                                        }
                                        break;
                                    }
                                    catch
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    Steps.Add(NewStep);

                }
            }
            // Frames the step list with a fade to white and a fade back, both at the start and at
            // the end; the same two step instances are inserted twice.
            if (!HasTransitionIn)
            {
                // If there's no transition in, we need to add one
                // to avoid the issue of having the screen popping on first step.
                scriptfadeto FadeIn = new scriptfadeto();
                FadeIn.Colour = "white";
                Steps.Insert(0, FadeIn);
                scriptfadefrom FT = new scriptfadefrom();
                Steps.Insert(1, FT);
                Steps.Add(FadeIn);
                Steps.Add(FT);
            }
            // At the end of each step list, create a 'block' step
            // which prevents the 'complete' event earlier than is required
            block BS = new block();
            // RunScript also sets Parent on every step when it reaches it.
            BS.Parent = this;
            Steps.Add(BS);
            // -------------------------------------------------------
            StartCoroutine(RunScript());
        }
        catch (Exception e)
        {
            Debug.LogError("Error: " + e.Message);
            AlarmManager.AddError("Error: " + e.Message, Color.red, true, AlarmDetail.AlarmPriority.ErrorCritical);
        }

    }

    /// <summary>
    /// True while any step in WaitingOn still reports running; steps that are blocking, persistent,
    /// stopped or finished do not count.
    /// </summary>
    public bool AnyWaiting()
    {
        foreach(ScriptStep SS in WaitingOn)
        {
            if(SS.State == ScriptStep.StepStyle.running)
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Depth-first search of the whole subtree, inactive children included: each child is checked
    /// and then its own descendants before the next sibling, so the first match in that order wins.
    /// </summary>
    GameObject GetChildByName(GameObject Par, string Name)
    {
        for(int i=0;i < Par.transform.childCount;i++)
        {
            GameObject Test = Par.transform.GetChild(i).gameObject;
            if (Test.name == Name)
                return Test;
            Test = GetChildByName(Test, Name);
            if (Test != null)
                return Test;
        }
        return null;
    }
    /// <summary>
    /// Handles only names containing a slash: the first segment is found through GetObjectByName
    /// and the second is searched anywhere below it. Segments after the second are ignored, and a
    /// plain name returns null.
    /// </summary>
    public GameObject GetInactiveObjectByName(string Name)
    {
        string[] Targets = Name.Split('/');
        if (Targets.Length > 1)
        {
            // This gameobject is inactive, and therefore will not be picked up by
            // GetObjectByName - we will search the children of its base object instead
            GameObject GO = GetObjectByName(Targets[0]);
            if (GO != null)
                return GetChildByName(GO, Targets[1]);
            else
            {
                Debug.LogError("Unable To Find Base Object " + Targets[0]);
                AlarmManager.AddError("Unable To Find Base Object " + Targets[0], Color.red, true, AlarmDetail.AlarmPriority.ErrorCritical);
            }
        }
        return null;
    }

    /// <summary>
    /// A leading slash hands the whole name to VEAssetHierarchy.Find. A path such as "Rig/Arm/Hand"
    /// finds Rig like a plain name and then each later segment anywhere beneath the previous match,
    /// not only among direct children; any missing segment gives null. A plain name is looked for
    /// first below FocusedObject and then with GameObject.Find.
    /// </summary>
    public GameObject GetObjectByName(string Name)
    {
        if (Name == null)
            return null;
        if (Name!="" && Name[0] == '/')
        {
            return VEAssetHierarchy.Find(Name, null);
        }
        string[] Targets = Name.Split('/');
        if (Targets.Length>1)
        {
            // Stage chain                   
            GameObject GO = GetObjectByName(Targets[0]);
            if(GO!=null)
            {
                GameObject OutGO = GO;
                for (int i=1;i<Targets.Length;i++)
                {
                    OutGO = GetChildByName(OutGO, Targets[i]);
                    if (OutGO == null)
                        return null;
                }
                return OutGO;
            }
            else
                return null;
        } else
        {
            // Children of the focused object win over same-named objects elsewhere in the scene,
            // and this search also reaches inactive children.
            if (FocusedObject != null)
            {
                GameObject FocusedChild = GetChildByName(FocusedObject, Name);
                if (FocusedChild != null)
                    return FocusedChild;
            }
            // Search the root level for the object - will only return active GOs.
            return GameObject.Find(Name);
        }
    }

    /// <summary>
    /// True from the start of RunScript until it finishes or Stop runs.
    /// </summary>
    public bool Playing
    {
        get { return isPlaying; }
    }

    /// <summary>
    /// Returns null for an empty list or an index outside 0 to Count-1 instead of throwing.
    /// </summary>
    public ScriptStep GetStep(int StepNum)
    {
        if (Steps.Count == 0)
            return null;
        if (StepNum >= Steps.Count || StepNum < 0)
            return null;
        return Steps[StepNum];
    }

    /// <summary>
    /// Tries the active-object search first and falls back to the inactive search, which only helps
    /// for names containing a slash.
    /// </summary>
    public GameObject Get(string Name)
    {
        GameObject Target = GetObjectByName(Name);
        if (Target == null)
            Target = GetInactiveObjectByName(Name);
        return Target;
    }

    /// <summary>
    /// Cleans steps from last to first. scriptpauselivedata steps are never cleaned here, and a
    /// persistent step is left alone unless CleanPersistent is true; the exception thrown for it is
    /// only logged and the loop goes on. CurrentStep is reset inside the loop, so an empty list
    /// leaves it unchanged.
    /// </summary>
    public void Cleanup(bool CleanPersistent = false)
    {
        for (int i = Steps.Count-1;i>=0;i--)
        {
            ScriptStep SS = Steps[i];
            try
            {
                if (Steps[i].GetType() == typeof(scriptpauselivedata))
                    continue;
                if (!CleanPersistent && Steps[i].State == ScriptStep.StepStyle.persistent)
                {
                    throw new Exception("Cannot cleanup persistent step: " + Steps[i].ToString());
                }
                Steps[i].Cleanup();
            }
            catch(Exception e)
            {
                Debug.LogError(e.Message);
            }
            CurrentStep = 0;
        }
    }
    /// <summary>
    /// Ends the script at once: steps not yet played or still persistent are finished, every step
    /// is cleaned in reverse order with errors ignored, the UI closes and the list is emptied.
    /// </summary>
    public void Stop()
    {
        foreach (ScriptStep SS in Steps)
        {
            if (SS.State == ScriptStep.StepStyle.pending || SS.State == ScriptStep.StepStyle.persistent)
            {
                // Forcing cleanups on steps that have not been played out or are stuck (fade in/fade out)
                SS.OnFinish();
                SS.State = ScriptStep.StepStyle.finished;
            }
        }
        for (int i = Steps.Count - 1; i >= 0; i--)
        {
            try
            {
                Steps[i].Cleanup();
            }
            catch (Exception)
            {
                // Don't care
            }
        }
        UI.CloseAll();
        // Halts RunScript and any downloads on this component, so RunScript's own finishing pass
        // does not run as well.
        StopAllCoroutines();
        Steps.Clear();
        isPlaying = false;
        // The same shader history release also runs in OnDestroy, so it happens when the component
        // is destroyed without Stop.
        ShaderHistory.RemoveAllHistoryFor(this);
        ShaderHistory.Remove(gameObject, this, true);
        if (SelfDestruct)
            Destroy(this);
    }
    void OnDestroy()
    {
        ShaderHistory.RemoveAllHistoryFor(this);
        ShaderHistory.Remove(gameObject, this, true);
    }

    /// <summary>
    /// Attaches a new component to Home, or to the DataCore object when Home is null, and parses
    /// ScriptXML immediately; Flr becomes the base for relative resources. The returned component
    /// is already playing unless parsing failed.
    /// </summary>
    static public ScriptSystem2 Run(GameObject Home, string ScriptXML, string Flr = "")
    {
        if (Home == null)
            Home = DataCore.GetCore();
        ScriptSystem2 SS = Home.AddComponent<ScriptSystem2>();
        SS.SelfDestruct = true;
        SS.Folder = Flr;
        SS.StartScript(ScriptXML);
        return SS;
    }
    /// <summary>
    /// Skips every blocking or pending step of the component held in Instance; Instance is null
    /// until some ScriptSystem2 has run Start.
    /// </summary>
    public static void SkipAll()
    {
        foreach(ScriptStep SS in Instance.Steps)
        {
            if(SS.State == ScriptStep.StepStyle.blocking || SS.State == ScriptStep.StepStyle.pending)
                SS.Skip();
        }
    }
    /// <summary>
    /// Plays Steps in list order. Each step is begun once, and the coroutine yields one frame at a
    /// time only while that step reports blocking, so non-blocking steps overlap with the ones
    /// after them. After the last step, persistent steps are skipped and finished, everything is
    /// cleaned in reverse order, the UI closes, and one frame later the component destroys itself.
    /// </summary>
    IEnumerator RunScript()
    {
        WaitingOn.Clear();

        isPlaying = true;
        if (UI == null)
            UI = DataCore.GetCore().GetComponent<ScriptSystemNewUI>();
        // Steps must not be added or removed while this loop runs, since changing a List during
        // foreach makes the next iteration throw.
        foreach(ScriptStep SS in Steps)
        {
            ScriptStep Current = SS;
            bool Skip = false;
            foreach(ScriptStep Skipper in SkipSteps)
            {
                if (Skipper == Current)
                {
                    Skip = true;
                    break;
                }
            }
            Current.Parent = this;
            // Special handling of if statements
            if (Current is scriptif)
            {
                scriptif SC = Current as scriptif;
                // A false condition replaces SkipSteps with this if's sub-steps, which sit
                // directly after it in Steps; a true condition leaves SkipSteps unchanged. The if
                // step is only finished, never begun.
                if(SC.Condition()==false)
                {
                    SkipSteps.Clear();
                    foreach (ScriptStep X in SC.SubSteps)
                    {
                        SkipSteps.Add(X);
                    }
                }
                Current.OnFinish();
            }
            else
            {
                try
                {
                    if (Skip)
                    {
                        // The marker exception sends skipped steps through the same Skip and
                        // OnFinish handling as failed steps, while its message keeps them out of
                        // the error report.
                        throw new Exception("Skip");
                    }
                    Current.State = ScriptStep.StepStyle.running;
                    Current.Begin();
                }
                catch (Exception e)
                {
                    try
                    {
                        Current.Skip();
                        Current.OnFinish();
                    }
                    catch
                    {

                    }
                    // Only real failures are forced to finished and reported; a skipped step keeps
                    // whatever state Skip and OnFinish gave it.
                    if (e.Message != "Skip")
                    {
                        Current.State = ScriptStep.StepStyle.finished;
                        Debug.LogWarning("Trouble Running Script: " + Current + ": " + e.Message + " @ " + e.StackTrace);
                        AlarmManager.AddError("Trouble Running Script: " + Current + ": " + e.Message + " @ " + e.StackTrace, Color.red, true, AlarmDetail.AlarmPriority.ErrorCritical);
                    }
                }
                // A step that began but did not finish is tracked so Update keeps calling OnUpdate
                // on it.
                if (Current.State != ScriptStep.StepStyle.finished)
                {
                    // This step has not completed, add it to the waiting list
                    WaitingOn.Add(Current);
                }
                // Each yield waits one frame; the step's own code, its OnUpdate calls or SkipAll
                // must move it out of blocking for the script to continue.
                while (Current.State == ScriptStep.StepStyle.blocking)
                {
                    yield return 0;
                }
            }
        }

        // Persistent steps outlive their turn; they are skipped and finished here once every step
        // has been started.
        for (int i = 0; i < Steps.Count; i++)
        {
            if(Steps[i].State == ScriptStep.StepStyle.persistent)
            {
                try
                {
                    Steps[i].Skip();
                    Steps[i].OnFinish();
                }catch(Exception e)
                {
                    Debug.LogWarning("Trouble Finishing Script: " + e.Message);
                    AlarmManager.AddError("Trouble Finishing Script: " + e.Message, Color.red, true, AlarmDetail.AlarmPriority.ErrorCritical);
                }
            }
        }
        // Cleanup runs from the last step to the first, and an exception from one step does not
        // stop the others.
        for (int i = Steps.Count-1; i >= 0; i--)
        {
            try
            {
                Steps[i].Cleanup();
            }
            catch (Exception)
            {
                // Don't care
            }
        }
        UI.CloseAll();
        isPlaying = false;
        // The component is destroyed one frame after cleanup and after Playing turns false.
        yield return 0;
        if (SelfDestruct)
            Destroy(this); // Bye bye
    }
    /// <summary>
    /// Runs every frame alongside RunScript, ticking waiting steps until they report stopped or
    /// finished; those steps stay in WaitingOn until RunScript clears it at its next start.
    /// </summary>
    private void Update()
    {
        // Check off any steps that have since completed
        foreach(ScriptStep SS in WaitingOn)
        {
            if(SS.State != ScriptStep.StepStyle.stopped && SS.State != ScriptStep.StepStyle.finished)
            {
                SS.OnUpdate();
            }
        }

    }

    /// <summary>
    /// Inserts one position before CurrentStep, clamped at 0: CurrentStep 0 or 1 inserts at the
    /// front, and 5 inserts at index 4.
    /// </summary>
    public void InsertStep(ScriptStep Step)
    {
        // New conditional step type requireds - note: any *new* step typers MUST
        // be accounted for in the sceneparser (at least until reflection is implemented)
        Steps.Insert(Math.Max(CurrentStep - 1, 0), Step);
    }
}

/// <summary>
/// Step made from an if element: Property names an entry in Parent.Properties and Value lists
/// accepted values separated by |. StartScript fills SubSteps with the child steps, and RunScript
/// skips them when Condition returns false.
/// </summary>
class scriptif : ScriptStep
{
    public string Property = "";
    public string Value = "";
    public List<ScriptStep> SubSteps = new List<ScriptStep>();

    /// <summary>
    /// Case-insensitive match against any alternative: with Value "Day|Dusk", a property holding
    /// "dusk" gives true. A missing or null property gives false, an empty Value matches only an
    /// empty property value, and Parent must already be set by RunScript.
    /// </summary>
    public bool Condition()
    {
        string PropertyValue;
        if (!Parent.Properties.TryGetValue(Property, out PropertyValue) || PropertyValue == null)
            return false;
        foreach (String S in Value.Split('|'))
        {
            if (PropertyValue.ToLower() == S.ToLower())
                return true;
        }
        return false;
    }
}
