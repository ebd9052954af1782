/*
 * Loads a model and its asset metadata from a server, or from a local file when ServerName does
 * not start with 'h'. The user clicks parts to bind asset properties and scripted behaviours to
 * them, sees a live preview, and the edited binding is posted back. LoadAll parses the XML into
 * Doc and passes geometry to LoadM. PrepModel and FinishProcessingXML each set a loaded flag and,
 * when the other is already set, build PartBindings, restore saved bindings and call Apply. Apply
 * runs Unapply first so generated components never stack. LoadPropertyAdjustmentList and
 * LoadBPanel redraw the side panels from that shared state.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;
using System.Xml;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine.Events;
using System.Reflection;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ModelTweakClicker : MonoBehaviour
{
	public string ServerName = "http://localhost";
	/// <summary>
	/// Sent as the id query value on fetch and as the id form field on save. After metadata is
	/// sorted, the asset with this ID is moved to Assets[0], which ProcessModel and
	/// LoadPropertyAdjustmentList treat as the default asset for the root part.
	/// </summary>
	public int BaseID = 237;
    public string AuthCode = "";
    /// <summary>
    /// AssetMaterial replaces every MeshRenderer material on a parsed model; HolographicMaterial is
    /// used only for the generated quad when the geometry text is "-1".
    /// </summary>
    public Material AssetMaterial;
    public Material HolographicMaterial;
	
	/// <summary>
	/// The part the user last clicked. Nearly every editing method finds its PartBinding by
	/// comparing ModelPart with this object, so while it is null those methods find no binding and
	/// change nothing.
	/// </summary>
	private GameObject ActiveSelection;
    public GameObject DeselectButton;

	private Transform OriginalCameraBase;
	
	/// <summary>
	/// Start and end points of the one-second camera glide that Update interpolates; FocusOn and
	/// KillFocus set both before stamping CameraMovementTiming.
	/// </summary>
	private Vector3 StartingPos;
	private Vector3 EndPos;
	
	/// <summary>
	/// Time.time when the current camera glide began; -1 means no glide is running. Update sets it
	/// back to -1 once more than one second has passed.
	/// </summary>
	private float CameraMovementTiming=-1;

	/// <summary>
	/// Colour fade state for the newly selected part: Update blends the renderer's _Paint from
	/// InitialColor to FinalColor over one second starting at ColorFadeTiming, with -1 meaning no
	/// fade is running.
	/// </summary>
	private MeshRenderer ColorFadeRenderer;
	private Color InitialColor;
	private Color FinalColor;
	private float ColorFadeTiming = -1;
	
	/// <summary>
	/// Assets holds metadata sorted by name with the BaseID asset first. Behaviours holds the
	/// template catalogue built by InitScriptedBehaviours. PartBindings holds one entry per
	/// renderer of the model plus the root, each carrying its attached variables and behaviour
	/// instances.
	/// </summary>
	public List<Asset> Assets = new List<Asset>();
    public List<ScriptedBehaviour> Behaviours = new List<ScriptedBehaviour>();
    public List<PartBinding> PartBindings = new List<PartBinding>();

    //Editing UI items
    public static GameObject Model3D;

	public GameObject AssetPanel;
	public GameObject PropertyList;
	public GameObject ActionList;
    public Dropdown AssetNameDropdown;
	
	/// <summary>
	/// Filled lazily from Camera.main on the first Update, so clicks and focus animation use
	/// whatever camera is tagged main at that point.
	/// </summary>
	private Camera TrackCamera=null;
    /// <summary>
    /// Next UID handed to a new ScriptedBehaviour instance. Each creation site increments it, which
    /// keeps UIDs distinct within a session. UI callbacks that capture a UID therefore act on one
    /// exact instance even when a part carries several instances of the same behaviour type.
    /// </summary>
    private int MaxUID = 0;
	
	/// <summary>
	/// XMLLoaded and ModelLoaded form a join: the XML side and the model side each set their own
	/// flag and run ProcessModel only if the other flag is already true.
	/// </summary>
	private bool Started = false;
	private bool XMLLoaded=false;
	private bool ModelLoaded=false;
	
	/// <summary>
	/// Parsed model document, kept so later steps can still read its metadata, binding and
	/// behaviours elements after the geometry has arrived.
	/// </summary>
	XmlDocument Doc = new XmlDocument();

    /// <summary>
    /// Raised while code rebuilds AssetNameDropdown so that SetPartAsset, which that dropdown
    /// drives, ignores value changes the rebuild itself causes.
    /// </summary>
    private bool RebuildingList = false;
    public Button AnimationButton;

    /// <summary>
    /// Maps a lookup key to a texture; a skin string beginning with '#' selects one of these by key
    /// instead of downloading an image.
    /// </summary>
    [System.Serializable]
    public class ImageLookup
    {
        public string Lookup;
        public Texture2D Image;
    }

    public List<ImageLookup> Images = new List<ImageLookup>();
    /// <summary>
    /// Property ID most recently passed to BindProperty; ApplyBinding logs it.
    /// </summary>
    [HideInInspector]
    public int AssigningProperty = -1;

    /// <summary>
    /// AssigningAsset, AssigningProp, AssigningVariable and AssigningPart describe the property
    /// currently being bound. BindProperty sets them and FinishedBinding clears them. LoadBPanel,
    /// BindEnable, BindAnalogue and AddNewInstance read AssigningProp to decide whether Link
    /// buttons appear and how new instances are enabled.
    /// </summary>
    [HideInInspector]
    public Asset AssigningAsset = null;
    [HideInInspector]
    public Asset.Property AssigningProp = null;
    [HideInInspector]
    public SharedVariable AssigningVariable = null;
    [HideInInspector]
    public PartBinding AssigningPart = null;

    public GameObject AssetPanel_Asset;
    public GameObject AssetPanel_Property;
    public GameObject AssetPanel_Region;
    /// <summary>
    /// PropAdjust_Analogue, PropAdjust_Digital and PropAdjust_Enum are templates that
    /// LoadPropertyAdjustmentList clones once per property. Its redraw destroys each child of
    /// PropAdjust_Region except these three.
    /// </summary>
    public GameObject PropAdjust_Analogue;
    public GameObject PropAdjust_Digital;
    public GameObject PropAdjust_Enum;
    public GameObject PropAdjust_Region;
    public GameObject SaveButton;
    public GameObject CancelButton;

    /// <summary>
    /// Builds the text by hand rather than through Doc. It writes a binding element with one
    /// identity per part bound to an asset and one property entry per attached variable, followed
    /// by a sibling behaviours element with one element per enabled behaviour instance. The result
    /// is posted asynchronously; closing happens only once the post succeeds.
    /// </summary>
    public void Save()
    {
        //OK, we're going to build a final XML file for saving...

        System.Text.StringBuilder XMLOut = new System.Text.StringBuilder();
        // Output example for a part at path "Body/Arm" bound to asset 12, with property 3 of that
        // asset attached. It produces an identity element with path "Body/Arm" and boundasset
        // "12", then a property element with the same path, boundasset "12" and boundproperty "3".
        // LoadBindings reads these same attribute names back.
        XMLOut.Append("<binding>\r\n");

        foreach (PartBinding P in PartBindings)
        {
            if (P.BoundTo != null)
            {
                // SecurityElement.Escape turns quotes, ampersands and angle brackets in part names
                // into entities, so a name cannot break out of the attribute.
                XMLOut.Append("  <identity path=\"" + System.Security.SecurityElement.Escape(P.GetPath()) + "\" ");
                XMLOut.Append("boundasset=\"" + P.BoundTo.ID + "\">\r\n");
                XMLOut.Append("  </identity>\r\n");
            }

            // Variables are matched back to asset properties by reference across every asset. A
            // variable that is not the Var of any asset property produces no element.
            foreach (SharedVariable P2 in P.Properties)
            {
                foreach (Asset A in Assets)
                {
                    foreach (Asset.Property P3 in A.Properties)
                    {
                        if (P3.Var == P2)
                        {
                            XMLOut.Append("  <property path=\"" + System.Security.SecurityElement.Escape(P.GetPath()) + "\" ");
                            XMLOut.Append("boundasset=\"" + A.ID + "\" ");
                            XMLOut.Append("boundproperty=\"" + P3.ID + "\"/>\r\n");
                        }
                    }
                }
            }
        }

        XMLOut.Append("</binding>\r\n");
        XMLOut.Append("<behaviours>\r\n");
        foreach(PartBinding P in PartBindings)
        {
            foreach (ScriptedBehaviour B in P.Behavours)
            {
                // Instances disabled with "0" are left out entirely, so they are gone after the
                // next load. The plain "1" state writes no enabled attribute because a fresh
                // ScriptedBehaviour already defaults Enabled to "1". Any other state, such as a
                // bracketed condition, is written as it stands.
                if (B.Enabled != "0")
                {
                    XMLOut.Append("   <" + B.XML + " ");

                    foreach (ScriptedBehaviour.Property P2 in B.Properties)
                    {
                        // Each stored property becomes an attribute named by its Node, which
                        // LoadBehaviours turns back into a property of the same name.
                        XMLOut.Append(P2.Node + "=\"" + System.Security.SecurityElement.Escape(P2.Value) + "\" ");
                    }
                    if (B.Enabled != "1")
                        XMLOut.Append("enabled=\"" + B.Enabled + "\"");

                    // The root part omits appliesto because LoadBehaviours assigns any element
                    // without that attribute to the First binding; every other part names its
                    // path.
                    if (!P.First)
                        XMLOut.Append(" appliesto=\"" + System.Security.SecurityElement.Escape(P.GetPath()) + "\"");

                    XMLOut.Append("/>\r\n");
                }
            }
        }

        XMLOut.Append("</behaviours>");

        // SaveInformation runs as a coroutine, so Save returns before the server answers.
        StartCoroutine(SaveInformation(XMLOut.ToString()));
    }

    /// <summary>
    /// Relies on SaveInformation to leave the scene once the post succeeds; a failed post keeps the
    /// editor open.
    /// </summary>
    public void SaveAndClose()
    {
        Save();
    }

    public void Close()
    {
        // Leaves the editor by loading the "Virtual Environment" scene; edits not yet posted are
        // discarded.
        Application.LoadLevel("Virtual Environment");
    }

    /// <summary>
    /// Posts the XML as the content field and BaseID as the id field to the same endpoint FetchXML
    /// reads from. On error only a log entry is made and the scene stays, so the user can retry. On
    /// success the response text is logged and Close is called.
    /// </summary>
    IEnumerator SaveInformation(string XML)
    {
        WWWForm form = new WWWForm();
        form.AddField("content", XML);
        form.AddField("id",BaseID);
        WWW www = new WWW(ServerName + "/api/vemodeldetails", form);
        yield return www;

        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.LogError("Failed To Submit Updates: " + www.error);
        }
        else
        {
            Debug.Log("Submitted: " + www.text);
            Close();
        }
    }

	/// <summary>
	/// Appends one Asset per asset child and one Property per property child. Existing entries in
	/// Assets are kept, so a second call adds duplicates. The id, name, min, max and type
	/// attributes are required, and a missing one throws from the Attributes lookup. Min and Max
	/// stay strings because digital properties use them as labels, while analogue ones are parsed
	/// as numbers later.
	/// </summary>
	public void LoadAssetMetadata(XmlNode Nd)
	{
		foreach(XmlNode N2 in Nd.ChildNodes)
		{
			if (N2.Name=="asset")
			{
				int ID=int.Parse(N2.Attributes["id"].Value);
				string Name=N2.Attributes["name"].Value;
				
				Asset A=new Asset();
				A.Name=Name;
				A.ID=ID;
				
				foreach(XmlNode N3 in N2.ChildNodes)
				{
					if (N3.Name=="property")
					{
						Asset.Property P=new Asset.Property();
						
						P.ID=int.Parse(N3.Attributes["id"].Value);
						P.Name=N3.Attributes["name"].Value;
						P.Min=N3.Attributes["min"].Value;
						P.Max=N3.Attributes["max"].Value;
                        // origin is optional; when it is absent the lookup throws, and the catch
                        // falls back to the owning asset's ID.
                        try
                        {
                            P.Origin = int.Parse(N3.Attributes["origin"].Value);
                        }
                        catch { P.Origin = ID; }
						
						string Type=N3.Attributes["type"].Value;
						
						// Types outside this switch leave Style at the enum's first member,
						// analogue, so LoadPropertyAdjustmentList later parses their Min and Max
						// as numbers.
						switch(Type)
						{
							case "MEASUREMENT":
								P.Style=Asset.Property.StyleOption.analogue;
							break;
							case "STATUS":
							case "STATE":
								P.Style=Asset.Property.StyleOption.digital;
							break;
							case "ENUM":
								P.Style=Asset.Property.StyleOption.enumeration;
								// The enum attribute holds '^'-separated "key=label" entries whose
								// key may be a single value or a "lo-hi" range, for example
								// "0=Off^1-3=Low^4=High". LoadBPanel, EnumOptionIndex,
								// LoadPropertyAdjustmentList and AddNewInstance all parse this
								// format.
								P.Options=N3.Attributes["enum"].Value;
							break;
						}
						
						A.Properties.Add(P);
					}
				}
				
				Assets.Add(A);
			}
		}
		
		// Sorting uses Asset.CompareTo, so the list is ordered by name before the base asset is
		// pulled to the front.
		Assets.Sort();
		
    	// Example with BaseID 7 and sorted assets Boiler(3), Pump(7), Valve(9): the loop picks
    	// Pump and the list becomes Pump, Boiler, Valve. If several assets share the ID the last
    	// one wins; if none matches, the sorted order stays.
    	Asset BaseAsset=null;
    	foreach(Asset PX in Assets)
    	{
    		if (PX.ID==BaseID)
    		{
    			BaseAsset=PX;
    		}
    	}
    	
    	//Move to index 0
    	if (BaseAsset!=null)
    	{
    	Assets.Remove(BaseAsset);
    	Assets.Insert(0, BaseAsset);
    	}
	}

    /// <summary>
    /// Resolves a slash-split path below Base depth-first. At each level every child whose name
    /// equals Route[Depth] is tried in turn, so when siblings share a name a failing branch
    /// backtracks to the next one. Reaching the last segment returns that child. A blank segment
    /// stops the walk at the current object, so an empty path resolves to Base itself. Example:
    /// "Body/Arm" splits to {"Body","Arm"}; child Body matches, the recursive call matches Arm,
    /// Depth reaches 2 and Arm is returned.
    /// </summary>
    GameObject FollowPath(GameObject Base,int Depth, ref string[] Route)
    {
        if (Route[Depth].Trim() == "")
            return Base;
        for (int i = 0; i < Base.transform.childCount; i++)
        {
            if (Base.transform.GetChild(i).name==Route[Depth])
            {   //Match!
                // Depth is raised only for the recursive call and restored afterwards, so the loop
                // keeps comparing this level's remaining children with the same segment.
                Depth++;
                if (Depth>=Route.Length)
                {   return Base.transform.GetChild(i).gameObject;   }
                GameObject G = (FollowPath(Base.transform.GetChild(i).gameObject, Depth, ref Route));
                Depth--;
                if (G != null)
                    return G;
            }
        }
        // When no full path matches from the top, the whole tree is searched for the first
        // segment's name alone, and the remaining segments are ignored.
        if (Depth == 0)
            return SearchForName(Base, Route[0]);
        return null;
    }

    /// <summary>
    /// Pre-order depth-first search that checks Base itself first and returns the first object with
    /// the name, or null.
    /// </summary>
    GameObject SearchForName(GameObject Base,string Name)
    {
        if (Base.name == Name)
            return Base;
        
        for (int i = 0; i < Base.transform.childCount; i++)
        {
            GameObject b = SearchForName(Base.transform.GetChild(i).gameObject, Name);
            if (b != null)
                return b;
        }
        return null;
    }

    /// <summary>
    /// Restores saved links onto existing PartBindings, so ProcessModel must have run first.
    /// Identity entries set a part's BoundTo; property entries add the asset property's Var to the
    /// part's Properties without checking for duplicates. The Vars already exist because XMLLoaded
    /// is set only after LoadPropertyAdjustmentList has created them. An unresolved path or an
    /// unknown asset or property ID is skipped silently.
    /// </summary>
    public void LoadBindings(XmlNode Nd)
    {
        if (Nd == null)
            return;

        foreach (XmlNode N2 in Nd.ChildNodes)
        {
            if (N2.Name == "identity")
            {
                int ID = int.Parse(N2.Attributes["boundasset"].Value);
                // The path splits on '/' into the Route that FollowPath consumes; the binding is
                // then matched by the GameObject that the path resolves to.
                string[] Route = N2.Attributes["path"].Value.Split(new char[] { '/' });
                GameObject G = FollowPath(Model3D, 0, ref Route);
                if (G != null)
                {
                    foreach (PartBinding P in PartBindings)
                    {
                        if (P.ModelPart == G)
                        {
                            foreach (Asset A in Assets)
                            {
                                if (A.ID == ID)
                                {
                                    P.BoundTo = A;
                                    break;
                                }
                            }
                            break;
                        }
                    }
                }
            }
            if (N2.Name == "property")
            {
                int ID1 = int.Parse(N2.Attributes["boundasset"].Value);
                int ID2 = int.Parse(N2.Attributes["boundproperty"].Value);
                string[] Route = N2.Attributes["path"].Value.Split(new char[] { '/' });
                GameObject G = FollowPath(Model3D, 0, ref Route);
                if (G != null)
                {
                    foreach (PartBinding P in PartBindings)
                    {
                        if (P.ModelPart == G)
                        {
                            foreach (Asset A in Assets)
                            {
                                if (A.ID == ID1)
                                {
                                    foreach (Asset.Property P2 in A.Properties)
                                    {
                                        if (P2.ID == ID2)
                                        {
                                            P.Properties.Add(P2.Var);
                                            break;
                                        }
                                    }
                                }
                            }
                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Each child element becomes one behaviour instance. Its element name goes to XML, which Apply
    /// later resolves as a type name; enabled goes to Enabled; every other attribute except
    /// appliesto becomes a property. Elements without appliesto attach to the First binding. Others
    /// attach to the binding whose part the path resolves to, and are dropped when none matches.
    /// </summary>
    public void LoadBehaviours(XmlNode Nd)
    {
        if (Nd == null)
            return;

        foreach (XmlNode N2 in Nd.ChildNodes)
        {
            PartBinding PB = null;
            if (N2.Attributes.GetNamedItem("appliesto") == null)
            {   //Is assigned to the first part
                foreach (PartBinding P in PartBindings)
                {
                    if (P.First)
                    {   PB = P;
                        break;
                    }
                }
            }
            else
            {
                string[] Route = N2.Attributes["appliesto"].Value.Split(new char[] { '/' });
                GameObject G = FollowPath(Model3D, 0, ref Route);
                foreach (PartBinding P in PartBindings)
                {
                    if (P.ModelPart == G)
                    {
                        PB = P;
                        break;
                    }
                }
            }

            if (PB != null)
            {
                ScriptedBehaviour SB = new ScriptedBehaviour();
                SB.XML = N2.Name;
                // A fresh UID per loaded instance lets UI callbacks address this instance even if
                // its part has several of the same type.
                SB.UID = MaxUID++;
                for (int j = 0; j < N2.Attributes.Count; j++)
                {
                    if (N2.Attributes[j].Name == "enabled")
                    {
                        SB.Enabled = N2.Attributes[j].Value;
                    }
                    else
                        if (N2.Attributes[j].Name != "appliesto")
                    {
                        ScriptedBehaviour.Property P = new ScriptedBehaviour.Property();
                        P.Node = N2.Attributes[j].Name;
                        P.Value = N2.Attributes[j].Value;
                        SB.Properties.Add(P);
                    }
                }
                PB.Behavours.Add(SB);
            }
        }
    }

    /// <summary>
    /// Makes sure the behaviour templates exist, then loads either synchronously from a file path
    /// or asynchronously over HTTP. In the file case LoadAll runs before Load returns; in the HTTP
    /// case it runs when the coroutine resumes.
    /// </summary>
    public void Load()
    {
        if (Behaviours.Count == 0)
            InitScriptedBehaviours();


        Debug.Log("Loading Resource: " + ServerName);

        if (ServerName[0] != 'h') //file
        {
            Debug.Log("Opening FILE source...");
            StreamReader Reader = File.OpenText(ServerName);
            string F = Reader.ReadToEnd();
            Reader.Close();
            LoadAll(F);
            return;
        }

        Debug.Log("Opening HTTP Source");

        StartCoroutine(FetchXML());
    }

    /// <summary>
    /// Requests the model details with BaseID as the id query value and hands the response body to
    /// LoadAll after the request completes.
    /// </summary>
    IEnumerator FetchXML()
    {
        Debug.Log("Loading " + ServerName + "/api/vemodeldetails?id=" + BaseID);

        WWW Request = new WWW(ServerName + "/api/vemodeldetails?id=" + BaseID);

        yield return Request;

        Debug.Log(Request.text);

        LoadAll(Request.text);
    }

    /// <summary>
    /// Parse errors from LoadXml are caught and logged by the inner handler, and execution
    /// continues. The first model element supplies the geometry text and a skin. skin and skinpath
    /// write the same variable, so whichever comes later in the element wins. Example: a model with
    /// geometry "-1" and skin "#panel" calls LoadM("-1", "#panel").
    /// </summary>
    void LoadAll(String S)
    {
        try
        {   
        	try{
        		Doc.LoadXml(S);
        	}catch(Exception E){ Debug.LogError ("Error Parsing Asset XML: "+E.Message);}
    	}catch(Exception E)
    	{
    		Debug.LogError ("Unable To Load Saved Details: "+E.Message);
    		
    		return;
    	}

        XmlNodeList nodeList = Doc.GetElementsByTagName("model");
        string geometry = "";
        string skin = "";
        foreach (XmlNode Nd in nodeList[0].ChildNodes)
            if (Nd.Name == "geometry")
                geometry = Nd.InnerText;
            else
                if (Nd.Name == "skin")
                skin = Nd.InnerText;
            else
                if (Nd.Name == "skinpath")
                skin = Nd.InnerText;
        LoadM(geometry, skin);
    }
    
    /// <summary>
    /// Runs after geometry handling. Metadata must come first because LoadPropertyAdjustmentList
    /// creates one SharedVariable per property on its first call, and ProcessModel and LoadBindings
    /// then attach those variables to parts. XMLLoaded is set only afterwards, so PrepModel's join
    /// branch also finds the variables ready. Apply(false) then builds the preview from the
    /// restored state.
    /// </summary>
    void FinishProcessingXML()
    {
        XmlNodeList nodeList = Doc.GetElementsByTagName("metadata");
        LoadAssetMetadata(nodeList[0]);

        LoadPropertyAdjustmentList();

        XMLLoaded = true;
        if (ModelLoaded)
        {
            ProcessModel();
            nodeList = Doc.GetElementsByTagName("binding");

            if (nodeList.Count > 0)
                LoadBindings(nodeList[0]);
            Apply(false);
        }
    }

    /// <summary>
    /// Handles the part-asset dropdown; the id argument is replaced by the dropdown's current
    /// value. Index 0 is the "No Name" entry and clears BoundTo. Index n binds Assets[n-1], because
    /// the dropdown holds that placeholder followed by Assets in order; options No Name, Pump,
    /// Valve with value 2 bind Valve. Does nothing while RebuildingList is set.
    /// </summary>
    public void SetPartAsset(int id)
    {
        if (RebuildingList)
            return;
        if (PartBindings == null)
            return;

        id = AssetNameDropdown.value;
        foreach (PartBinding P in PartBindings)
        {
            if (P.ModelPart == ActiveSelection)
            {
                if (id == 0)
                    P.BoundTo = null;
                else
                {
                    // The previously bound asset's variables are detached first, so they do not
                    // linger next to the new asset's variables; variables already attached are not
                    // added twice.
                    if (P.BoundTo != null)
                        foreach (Asset.Property PR in P.BoundTo.Properties)
                            P.Properties.Remove(PR.Var);
                    P.BoundTo = Assets[id - 1];
                    foreach (Asset.Property PR in Assets[id - 1].Properties)
                    {
                        if (!P.Properties.Contains(PR.Var))
                            P.Properties.Add(PR.Var);
                    }

                    LoadPropertyAdjustmentList();
                }

            }
        }
    }

    // Use this for initialization
    void Start()
    {
        if (Behaviours.Count == 0)
        {
            InitScriptedBehaviours();

            Started = true;
            InterScene Scene = InterScene.Get();
            if (Scene.ServerURL != "")
            {
                ServerName = "http://" + Scene.ServerURL;
                BaseID = Scene.FocusAsset;
            }
            if (ServerName != "")
                Load();
        }
    }

    /// <summary>
    /// Calls Load and then Apply(false) at once. With an HTTP source the download has not finished
    /// yet, so that Apply works on the state present before the new data arrives.
    /// </summary>
    public void LoadNewAsset()
    {
    	Debug.Log("Starting Loading Process...");
        Load();
        Apply(false);
    }

    /// <summary>
    /// Creates one PartBinding per Renderer under Model3D. Each records the part's local position,
    /// rotation and scale so Unapply can restore them after behaviours move things. PartBindings is
    /// appended to, not cleared.
    /// </summary>
    void ProcessModel()
    {
        foreach (Renderer R in Model3D.GetComponentsInChildren<Renderer>())
        {
            PartBinding PB = new PartBinding();
            PB.ModelPart = R.gameObject;
            PB.InitialPos = R.transform.localPosition;
            PB.InitialRot = R.transform.localRotation;
            PB.InitialScale = R.transform.localScale;
            PartBindings.Add(PB);
        }

        // A model with a single renderer binds it to Assets[0], the BaseID asset when present,
        // together with every variable of that asset.
        if (PartBindings.Count == 1)
        {   if (Assets.Count>0)
            {   PartBindings[0].BoundTo = Assets[0];
                foreach (Asset.Property PR in Assets[0].Properties)
                {
                    PartBindings[0].Properties.Add(PR.Var);
                }
            }
        }

        //Potentially need something for empty parents.
        bool Found = false;
        // The root is marked First; it is found here only if it carries its own Renderer.
        // Otherwise an extra binding is made for Model3D, bound to Assets[0] with no variables
        // attached, so root-level behaviours have a binding to land on.
        foreach (PartBinding P in PartBindings)
        {
            if (P.ModelPart == Model3D)
            {
                Found = true;
                P.First = true;
            }
        }
        if (!Found)
        {
            PartBinding PB = new PartBinding();
            PB.ModelPart = Model3D;
            PB.First = true;
            if (Assets.Count>0)
                PB.BoundTo = Assets[0];
            PartBindings.Add(PB);
        }

        // Behaviours load last because elements without appliesto need the First binding, and the
        // other elements need every part binding already in place.
        XmlNodeList nodeList = Doc.GetElementsByTagName("behaviours");
        if (nodeList.Count > 0)
            LoadBehaviours(nodeList[0]);
    }

    void LoadM(string Geometry, string Skin)
    {
        //Overrides for final scene
        if (ServerName[0] != 'h') //file
        {
            StreamReader Reader = File.OpenText(Geometry);
            Reader.ReadToEnd();
            Reader.Close();
            FinishProcessingXML();
            return;
        }
        // A geometry value of "-1" means no mesh download. A 1 by 1 quad is built in the XY plane,
        // centred on the origin, with UVs covering the whole texture. PrepModel then sizes and
        // centres it.
        if (Geometry == "-1")
        {
            Model3D = new GameObject();
            Model3D.name = "Model Preview";
            Model3D.transform.localPosition = Vector3.zero;
            Model3D.transform.localScale = Vector3.one;
            Model3D.transform.localRotation = Quaternion.identity;

            MeshFilter M = Model3D.AddComponent<MeshFilter>();
            Mesh MX = new Mesh();

            Vector3[] V = new Vector3[4];
            V[0] = new Vector3(-0.5f, -0.5f, 0);
            V[1] = new Vector3(0.5f, -0.5f, 0);
            V[2] = new Vector3(0.5f, 0.5f, 0);
            V[3] = new Vector3(-0.5f, 0.5f, 0);
            MX.vertices = V;

            Vector2[] U = new Vector2[4];
            U[0] = new Vector2(0, 0);
            U[1] = new Vector2(1, 0);
            U[2] = new Vector2(1, 1);
            U[3] = new Vector2(0, 1);
            MX.uv = U;

            // Two triangles, 0-2-1 and 3-2-0, share the diagonal from vertex 0 to vertex 2 and
            // together cover all four corners.
            int[] T = new int[6];
            T[0] = 0; T[1] = 2; T[2] = 1;
            T[3] = 3; T[4] = 2; T[5] = 0;
            MX.SetTriangles(T, 0);

            MX.RecalculateNormals();

            M.sharedMesh = MX;

            MeshRenderer MR = Model3D.AddComponent<MeshRenderer>(); ;
            MR.material = HolographicMaterial;
            // _Tint is set to a mid grey at 0.8 alpha. Reading MR.material gives the renderer its
            // own material instance, so the tint does not change HolographicMaterial itself.
            MR.material.SetColor("_Tint",new Color(0.5f, 0.5f, 0.5f, 0.8f));

            // A skin beginning with '#' picks a built-in texture. "#panel+x" splits into
            // {"panel","x"}, and the Images entry whose Lookup is "panel" becomes _MainTex. The
            // part after '+' is not used here, and a key with no entry leaves _MainTex unchanged.
            // Any other skin is a server path fetched by FetchSingleTexture.
            if (Skin[0] == '#')
            {
                string[] ST = Skin.Substring(1).Split(new char[] { '+' });
                foreach (ImageLookup IL in Images)
                {
                    if (IL.Lookup == ST[0])
                    {
                        MR.material.SetTexture("_MainTex", IL.Image);
                    }
                }
            }
            else
            {
                StartCoroutine(FetchSingleTexture(ServerName + Skin));
            }

            // The collider gives Update's raycast something to hit on the quad.
            BoxCollider BC = Model3D.AddComponent<BoxCollider>();


            // PrepModel runs before FinishProcessingXML, so ModelLoaded is already true when the
            // XML side reaches its join and builds the part bindings.
            PrepModel(Model3D);
            FinishProcessingXML();
            return;
        }
        FetchRemoteModel(ServerName + Geometry);
    }

    void FetchRemoteInfo(String URL)
    {
        WWW Request = new WWW(URL);
        do
        {
        } while (!Request.isDone);
        //Load in our document
        LoadAll(Request.text);
    }

    void FetchRemoteModel(String URL)
    {
        StartCoroutine(FetchModel(URL));
    }

    /// <summary>
    /// Downloads the model text, builds the GameObject tree from it, then finishes the XML side.
    /// This order makes ModelLoaded true before FinishProcessingXML checks it.
    /// </summary>
    IEnumerator FetchModel(String URL)
    {
        WWW Request = new WWW(URL);
        yield return Request;
        ParseModel(Request.text);
		
		FinishProcessingXML();
    }

    /// <summary>
    /// Assigns the downloaded image to the root renderer's material once the request completes,
    /// after the quad has already been built and processed.
    /// </summary>
    IEnumerator FetchSingleTexture(string URL)
    {
        WWW Request = new WWW(URL);
        yield return Request;
        
        Model3D.GetComponent<MeshRenderer>().material.SetTexture("_MainTex", Request.texture);
    }

    void CompleteStartup()
    {   
    }

    /// <summary>
    /// Text starting with ';' is handed to FBXCreator, anything else to OBJCreator. Both branches
    /// replace every MeshRenderer material with AssetMaterial and parent the model under this
    /// object at local zero. They also add a MeshCollider per renderer so parts can be clicked. The
    /// FBX branch also requires a Renderer on the root itself.
    /// </summary>
    void ParseModel(String S)
    {
        GameObject NewModel = null;
        if (S[0] == ';') //FBX
        {
            Model3D = FBXCreator.CreateFromText(S, false);
            NewModel = Model3D;
            foreach (MeshRenderer MR in NewModel.GetComponentsInChildren<MeshRenderer>())
            {
                MR.material = AssetMaterial;
            }
            NewModel.GetComponent<Renderer>().material = AssetMaterial;
            NewModel.transform.parent = gameObject.transform;
            NewModel.transform.localPosition = Vector3.zero;
            
            foreach (MeshRenderer MR in NewModel.GetComponentsInChildren<MeshRenderer>())
            {
                GameObject G=MR.gameObject;
            	MeshFilter MF=G.GetComponent<MeshFilter>();
            	// Each collider reuses its renderer's shared mesh, so the clickable shape matches
            	// the drawn one.
            	G.AddComponent<MeshCollider>().sharedMesh=MF.sharedMesh;
            }
            
        }
        else
        {
            NewModel = OBJCreator.CreateFromText(S, "ModelSample", false);
            foreach (MeshRenderer MR in NewModel.GetComponentsInChildren<MeshRenderer>()) MR.material = AssetMaterial;
            NewModel.transform.parent = gameObject.transform;
            NewModel.transform.localPosition = Vector3.zero;
            foreach (MeshRenderer MR in NewModel.GetComponentsInChildren<MeshRenderer>()) MR.gameObject.AddComponent<MeshCollider>();
            Model3D = NewModel;
        }

        PrepModel(NewModel);
    }

    /// <summary>
    /// Scales the model so the largest side of the root renderer's world bounds becomes 10 units,
    /// and resets rotation. It paints every renderer mid grey through _Paint, then moves the model
    /// so those bounds are centred on the world origin. Example: bounds of 2 by 5 by 1 give Size 5
    /// and Scale 2. Only the root renderer's bounds are measured, and the root must have a
    /// Renderer. Finally it sets ModelLoaded and, if the XML side is already done, completes the
    /// join.
    /// </summary>
    void PrepModel(GameObject G)
    {
        //Set up a default scale
        float Scale = 1;
        float Size = G.GetComponent<Renderer>().bounds.size.x;
        if (G.GetComponent<Renderer>().bounds.size.y > Size)
            Size = G.GetComponent<Renderer>().bounds.size.y;
        if (G.GetComponent<Renderer>().bounds.size.z > Size)
            Size = G.GetComponent<Renderer>().bounds.size.z;
        
        Scale = 10 / Size;

        G.transform.localScale = new Vector3(Scale, Scale, Scale);
        G.transform.rotation = Quaternion.identity;

        MeshRenderer RN = G.GetComponent<MeshRenderer>();
        RN.material.SetColor("_Paint", new Color(0.5f,0.5f,0.5f,1));
        
        foreach(MeshRenderer MR in G.GetComponentsInChildren<MeshRenderer>())
        {
        	MR.material.SetColor("_Paint", new Color(0.5f,0.5f,0.5f,1));
        }

        // Subtracting the bounds centre from the position places the centre of the root's bounds
        // on the world origin.
        Bounds bnd = RN.bounds;
        G.transform.position = G.transform.position - bnd.center;
        
        ModelLoaded=true;
        
        // Join point with FinishProcessingXML: whichever side finishes while the other flag is
        // already set builds the bindings. Apply here uses its default argument.
        if (XMLLoaded)
        {
            ProcessModel();
            XmlNodeList nodeList = Doc.GetElementsByTagName("binding");
            if (nodeList.Count > 0)
                LoadBindings(nodeList[0]);

            Apply();
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Clicks over a UI element are ignored. Otherwise a ray up to 1000 units long from the
        // cursor selects the first collider hit, and a miss keeps the current selection.
        if (TrackCamera==null)
            TrackCamera = Camera.main;
		
		if (Input.GetMouseButtonDown(0))
		{
            if (EventSystem.current.IsPointerOverGameObject())
                return;

			Ray R=TrackCamera.ScreenPointToRay(new Vector3(Input.mousePosition.x,Input.mousePosition.y,0));
			RaycastHit RCH=new RaycastHit();
			if (Physics.Raycast(R, out RCH,1000))
			{
				FocusOn(RCH.collider.gameObject);
			}
		}
		
		// The camera glide and the colour fade both run for one second through SmoothStep, which
		// eases in and out. At 0.25 s the factor is 3·0.25² − 2·0.25³ = 0.15625; at 0.5 s it is
		// 0.5. SmoothStep clamps, so the frame that passes one second lands exactly on the target
		// before the timer resets.
		if (CameraMovementTiming!=-1)
		{
			float Diff=Time.time-CameraMovementTiming;
			Camera.main.transform.position=Vector3.Lerp(StartingPos,EndPos,Mathf.SmoothStep(0,1,Diff));
			if (Diff>1)
			{
				CameraMovementTiming=-1;
			}
		}
		
		if (ColorFadeTiming!=-1)
		{
			float Diff=Time.time-ColorFadeTiming;
			ColorFadeRenderer.material.SetColor("_Paint", Color.Lerp(InitialColor,FinalColor,Mathf.SmoothStep(0,1,Diff)));
			if (Diff>1)
			{
				ColorFadeTiming=-1;
			}
		}
    }
    
    /// <summary>
    /// Returns the previous selection's _Paint to grey, shows the part editing controls and aims
    /// the camera. The camera moves to a point in front of the part along -Z, at 2.5 times the
    /// largest half-extent of its bounds. Example: extents 1, 0.4 and 2 give a distance of 5, so
    /// the camera ends at the bounds centre plus (0, 0, -5). A part without a MeshRenderer uses its
    /// transform position and distance 10. The part's MeshRenderer then fades to green and the
    /// property list is redrawn.
    /// </summary>
    void FocusOn(GameObject G)
    {
        if (ActiveSelection != null)
            ActiveSelection.GetComponent<MeshRenderer>().material.SetColor("_Paint", new Color(0.5f, 0.5f, 0.5f));        
        if (G == null)
        {
            KillFocus();
            return;
        }
        AssetNameDropdown.gameObject.SetActive(true);
        AnimationButton.interactable = true;
				
		ActiveSelection = G;
		Transform BaseCamera = TrackCamera.transform;
		
		if (OriginalCameraBase==null)
		{
			OriginalCameraBase = BaseCamera.parent.parent;
		}
		
		Vector3 objPos=ActiveSelection.transform.position;
		float ObjDepth=10;
		
		//Run through the model's bounding box
		MeshRenderer MR=ActiveSelection.GetComponent<MeshRenderer>();
		if (MR!=null)
		{
			float MostToAdd=MR.bounds.extents.x;
			if (MR.bounds.extents.y>MostToAdd)
				MostToAdd=MR.bounds.extents.y;
			if (MR.bounds.extents.z>MostToAdd)
				MostToAdd=MR.bounds.extents.z;
			ObjDepth=MostToAdd * 2.5f;
			objPos=MR.bounds.center;
		}

        StartingPos = BaseCamera.position;
        EndPos = objPos + new Vector3(0, 0, -ObjDepth);

        if (DeselectButton != null)
            DeselectButton.SetActive(true);

        //Animate shifting colour!
        ColorFadeRenderer = G.GetComponent<MeshRenderer>();
        InitialColor = ColorFadeRenderer.material.GetColor("_Paint");
        FinalColor = new Color(0.1f, 0.8f, 0.1f);
        ColorFadeTiming = Time.time;
			
		CameraMovementTiming = Time.time;
        PropertyList.SetActive(true);
        ActionList.SetActive(false);
        LoadPropertyAdjustmentList();
    }

    /// <summary>
    /// Returns the previous selection's _Paint to grey, hides the per-part controls and glides the
    /// camera back to (0, 0, -15). The property list is redrawn with no selection, which hides its
    /// Display and Add buttons.
    /// </summary>
    public void KillFocus()
    {
        if (ActiveSelection != null)
            ActiveSelection.GetComponent<MeshRenderer>().material.SetColor("_Paint", new Color(0.5f, 0.5f, 0.5f));
        AssetNameDropdown.gameObject.SetActive(false);
        AnimationButton.interactable=false;
        
        ActiveSelection = null;
        StartingPos = Camera.main.transform.position;
        EndPos = new Vector3(0, 0, -15);

        if (DeselectButton != null)
            DeselectButton.SetActive(false);
        
        CameraMovementTiming = Time.time;
        PropertyList.SetActive(true);
        AssetPanel.SetActive(false);
        ActionList.SetActive(false);

        LoadPropertyAdjustmentList();
    }

    public bool IsSafeToRemove(int assetid, int propertyid, SharedVariable Var)
    {
        return true;
    }

    /// <summary>
    /// Attaches one asset property's variable to the selected part. If the variable is already
    /// attached, Toggle true removes it and Toggle false leaves it; either way the search stops at
    /// the first matching property. The list is redrawn only when something changed, and nothing
    /// happens while no part is selected.
    /// </summary>
    public void AddProperty(int assetid,int propertyid,bool Toggle=false)
    {
        foreach (PartBinding P in PartBindings)
        {
            if (P.ModelPart == ActiveSelection)
            {
                foreach (Asset A in Assets)
                {
                    if (A.ID == assetid)
                    {
                        foreach (Asset.Property P2 in A.Properties)
                        {
                            if (P2.ID == propertyid)
                            {
                                if (!P.Properties.Contains(P2.Var))
                                {
                                    P.Properties.Add(P2.Var);
                                    LoadPropertyAdjustmentList();
                                    return;
                                }
                                if (Toggle)
                                if (IsSafeToRemove(A.ID, P2.ID, P2.Var))
                                    {
                                        P.Properties.Remove(P2.Var);
                                        LoadPropertyAdjustmentList();
                                    }
                                return;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Ends a binding session. Clearing AssigningProp makes LoadBPanel drop the Link buttons it
    /// shows only while a binding is in progress.
    /// </summary>
    public void FinishedBinding()
    {
        AssigningProp = null;
        AssigningVariable = null;
        AssigningAsset = null;
        AssigningPart = null;
        LoadBPanel();
    }

    /// <summary>
    /// Starts a binding session for one property. It attaches the property to the selected part
    /// without toggling, and records the property, its asset, its variable and the part's binding.
    /// It then switches to the action list and redraws it. When no property matches, an error is
    /// logged but the panels still switch.
    /// </summary>
    public void BindProperty(int aid,int id)
    {
        AssigningProperty = id;
        AddProperty(aid, id,false);

        //Find the shared variable
        foreach (Asset AX in Assets)
        {
            if (AX.ID == aid)
            {
                foreach (Asset.Property PX in AX.Properties)
                {
                    if (PX.ID == id)
                    {
                        AssigningVariable=PX.Var;
                        AssigningProp=PX;
                        AssigningAsset=AX;
                        foreach(PartBinding PB in PartBindings)
                            if (PB.ModelPart==ActiveSelection)
                            {
                                AssigningPart=PB;
                            }
                        Debug.Log("Found Variable and Property");
                    }
                }
            }
        }

        if (AssigningProp == null)
        {
            Debug.LogError("No Variable Found");
        }


        AssetPanel.SetActive(false);
        PropertyList.SetActive(false);
        ActionList.SetActive(true);
        LoadBPanel();
    }

    //Script List UI
    public Dropdown BPanel_ScriptSelect;
    /// <summary>
    /// BPanel_Connection is the hidden template for one behaviour instance entry. The other
    /// BPanel_* objects are templates for a single property control each, chosen by property kind.
    /// </summary>
    public GameObject BPanel_Connection;
    public GameObject BPanel_Region;
    public GameObject BPanel_Input;
    public GameObject BPanel_Bool;
    public GameObject BPanel_Select;
    public GameObject BPanel_Vec3;
    public GameObject BPanel_Colour;

    /// <summary>
    /// Only logs the request and flips back to the property list. ActiveSelection must not be null,
    /// because its name is part of the log text.
    /// </summary>
    public void ApplyBinding(string BindingInfo)
    {
        Debug.Log("Applying Binding " + BindingInfo + " For Asset " + ActiveSelection.name + ", property " + AssigningProperty);

        ActionList.SetActive(false);
        PropertyList.SetActive(true);
    }
    
    /// <summary>
    /// Rebuilds the action list for the selected part. It destroys every entry except the template
    /// and refills the behaviour dropdown. It then creates one entry per behaviour instance on the
    /// part whose type matches a template, with its enabled status, a delete button and one control
    /// per template property showing that instance's value.
    /// </summary>
    void LoadBPanel()
    {
        //Kill all the crud
        for (int i = 0; i < BPanel_Region.transform.childCount; i++)
        {
            GameObject G = BPanel_Region.transform.GetChild(i).gameObject;
            if (G != BPanel_Connection)
            {
                Destroy(G);
            }
        }

        float Drop = 0;

        string Select = BPanel_ScriptSelect.options[BPanel_ScriptSelect.value].text;
        BPanel_ScriptSelect.ClearOptions();
        List<string> LST = new List<string>();
        int j = 0;
        int ii = 0;
        foreach (ScriptedBehaviour B in Behaviours)
        {
            LST.Add(B.Name);
            if (B.Name == Select)
                j = ii;
            ii++;
        }
        LST.Sort();
        // The previous choice is kept by name across the rebuild: names are sorted and the old
        // name's new index is selected, and a name no longer present falls back to 0.
        // AddNewInstance relies on this same sorting to map the index back to a template.
        j = Mathf.Max(0, LST.IndexOf(Select));
        BPanel_ScriptSelect.AddOptions(LST);
        BPanel_ScriptSelect.value = j;

        Dictionary<string, string> Props = new Dictionary<string, string>();

        string Status = "Inactive";

        foreach(PartBinding PB in PartBindings)
        {
            if (PB.ModelPart==ActiveSelection)
            {
                //Gather up all the properties - awfully heavy-handed, but should work
                foreach (ScriptedBehaviour X in PB.Behavours)
                {
                    foreach (ScriptedBehaviour BB in Behaviours)
                    {
                        if (X.XML == BB.XML)
                        {

                            // The bare "1" state is shown as Always. Any other Enabled text,
                            // including "0" or a bracketed condition, is shown or parsed as it
                            // stands.
                            if (X.Enabled == "1")
                                Status = "Always";
                            else
                                Status = X.Enabled;

                            foreach (ScriptedBehaviour.Property P in X.Properties)
                            {
                                Props[P.Node] = P.Value;
                            }

                            GameObject G = null;
                            RectTransform R = null;

                            G = Instantiate<GameObject>(BPanel_Connection);
                            G.transform.SetParent(BPanel_Connection.transform.parent, false);
                            R = BPanel_Connection.GetComponent<RectTransform>();
                            G.SetActive(true);

                            ScriptOptions SO = G.GetComponent<ScriptOptions>();

                            SO.Behaviour = BB;
                            SO.UID = X.UID;
                            SO.ValueLookup.Clear();


                            //Special catch

                            if (Status[0]=='[')
                            {
                                // A bracketed status names the property that switches this
                                // instance. "[12]", "[!12]" and "[12|3]" all give VID 12 after
                                // stripping the brackets, a leading '!' and anything after '|'.
                                // ValueLookup is then filled with readable labels for that
                                // property's values. A digital property maps "0" to its Min text
                                // and "1" to its Max text; otherwise the options string is
                                // expanded, with "lo-hi" keys producing one entry per integer.
                                string SV=Status.Substring(1,Status.Length-2);
                                if (SV[0] == '!')
                                    SV = SV.Substring(1);
                                string[] SVV=SV.Split(new char[]{'|'});
                                int VID=int.Parse(SVV[0]);

                                foreach (Asset AX in Assets)
                                {
                                    foreach (Asset.Property PX in AX.Properties)
                                    {
                                        if (PX.ID == VID)
                                        {
                                            if (PX.Style==Asset.Property.StyleOption.digital)
                                            {
                                                if (SO.ValueLookup.ContainsKey("0")==false)
                                                {
                                                    SO.ValueLookup.Add("0", PX.Min);
                                                    SO.ValueLookup.Add("1", PX.Max);
                                                }
                                            }
                                            else
                                            {
                                                //Split by carret
                                                string[] Variants=PX.Options.Split(new char[]{'^'});
                                                // Example: "0=Off^1-3=Low^4=High" yields 0→Off,
                                                // 1→Low, 2→Low, 3→Low and 4→High. Entries without
                                                // '=' are skipped. A key with nothing before its '-'
                                                // is stored under the text after it. The first label
                                                // given to a key wins.
                                                foreach(string V in Variants)
                                                {
                                                    string[] VV=V.Split(new char[]{'='});
                                                    if (VV.Length>1)
                                                    {   //There's a valid value and text in here!
                                                        string[] Vals=VV[0].Split(new char[]{'-'});
                                                        if (Vals.Length==1 || Vals[0]=="")
                                                        {
                                                            if (SO.ValueLookup.ContainsKey(Vals[Vals.Length-1])==false)
                                                                SO.ValueLookup.Add(Vals[Vals.Length-1],VV[1]);
                                                        }
                                                        else
                                                        {
                                                            int A=int.Parse(Vals[0]);
                                                            int B=int.Parse(Vals[1]);
                                                            for(int C=A;C<=B;C++)
                                                            {
                                                                string D=C.ToString();
                                                                if (SO.ValueLookup.ContainsKey(D)==false)
                                                                    SO.ValueLookup.Add(D,VV[1]);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                    // Passes the controlling property ID to this entry's
                                    // ScriptOptions component alongside the value labels.
                                    SO.TogglePropID=VID;
                            }

                            //End of special catch

                            //Write in the heading
                            foreach (Text T in G.GetComponentsInChildren<Text>())
                            {
                                if (T.name == "Heading")
                                {
                                    T.text = BB.Name;
                                }
                                // The link text is "When" plus the label of the triggering value.
                                // "[!12]" looks up "0", "[12|3]" looks up "3", and a plain "[12]"
                                // looks up "1". With the lookup above, "[12|3]" reads "When Low".
                                // Unconditional states show the status text itself. The template's
                                // EnableControl is left pointing at this text.
                                if (T.name == "Linktext")
                                {
                                    BB.EnableControl = T;
                                    if (Status[0]=='[')
                                    {
                                        string told="1";
                                        string tnew=Status.Substring(1,Status.Length-2);
                                        if (Status[1] == '!')
                                        {
                                            told="0";
                                            tnew=Status.Substring(2,Status.Length-2);
                                        }else
                                        {
                                            string[] tn=tnew.Split(new char[]{'|'});
                                            if (tn.Length>1)
                                            {
                                                told=tn[1];
                                            }
                                        }

                                        T.text="When "+SO.ValueLookup[told];
                                    }
                                    else
                                    {
                                        T.text = Status;
                                    }
                                }
                            }

                            //Lose the properties
                            GameObject PropObj = null;
                            // The entry's "Properties" child is emptied except for its
                            // DeleteButton, which is wired to remove this exact instance by UID.
                            // The UID is copied to a local so each button keeps its own value.
                            for (int jj = 0; jj < G.transform.childCount; jj++)
                            {
                                if (G.transform.GetChild(jj).gameObject.name == "Properties")
                                {
                                    PropObj = G.transform.GetChild(jj).gameObject;
                                    break;
                                }
                            }

                            for (int jj = 0; jj < PropObj.transform.childCount; jj++)
                            {
                                if (PropObj.transform.GetChild(jj).gameObject.name == "DeleteButton")
                                {
                                    Button Btn = PropObj.transform.GetChild(jj).gameObject.GetComponent<Button>();
                                    int UID = X.UID;
                                    Btn.onClick.AddListener(() => { DeleteScript(UID); });
                                }
                                else
                                    Destroy(PropObj.transform.GetChild(jj).gameObject);
                            }

                            // Property controls stack downward from -15, each one moving the next
                            // down by its template's height.
                            float PropYPos = -15;

                            foreach (ScriptedBehaviour.Property P in BB.Properties)
                            {
                                GameObject NewDrop = null;
                                RectTransform NewR = null;


                                if (P.Kind == ScriptedBehaviour.Property.Kinds.value)
                                {
                                    NewDrop = Instantiate<GameObject>(BPanel_Input);
                                    NewR = BPanel_Input.GetComponent<RectTransform>();
                                }

                                if (P.Kind == ScriptedBehaviour.Property.Kinds.boolean)
                                {
                                    NewDrop = Instantiate<GameObject>(BPanel_Bool);
                                    NewR = BPanel_Bool.GetComponent<RectTransform>();
                                }

                                if (P.Kind == ScriptedBehaviour.Property.Kinds.selection)
                                {
                                    NewDrop = Instantiate<GameObject>(BPanel_Select);
                                    NewR = BPanel_Select.GetComponent<RectTransform>();
                                }

                                if (P.Kind == ScriptedBehaviour.Property.Kinds.vector3)
                                {
                                    NewDrop = Instantiate<GameObject>(BPanel_Vec3);
                                    NewR = BPanel_Vec3.GetComponent<RectTransform>();
                                }

                                if (P.Kind == ScriptedBehaviour.Property.Kinds.colour)
                                {
                                    NewDrop = Instantiate<GameObject>(BPanel_Colour);
                                    NewR = BPanel_Colour.GetComponent<RectTransform>();
                                }

                                // The instance's stored value overrides the template default, so a
                                // fresh control shows the saved setting.
                                string CurrVal = P.Value;
                                if (Props.ContainsKey(P.Node))
                                    CurrVal = Props[P.Node];

                                foreach (Text Part in NewDrop.GetComponentsInChildren<Text>())
                                {
                                    if (Part.name == "Title")
                                    {
                                        Part.text = P.Name;
                                    }
                                }

                                if (P.Kind == ScriptedBehaviour.Property.Kinds.selection)
                                {
                                    //Dropdown
                                    Dropdown DD = NewDrop.GetComponentInChildren<Dropdown>();

                                    // Selection options are '|'-separated and may take the form
                                    // "value:text"; the dropdown shows the text, so "0:Off|1:On"
                                    // lists Off and On. The caption is set to the last part of the
                                    // first option.
                                    DD.options.Clear();
                                    P.Control = DD.gameObject;

                                    bool First = true;
                                    foreach (string Opt in P.Options.Split(new char[] { '|' }))
                                    {
                                        Dropdown.OptionData DO;
                                        string[] Part = Opt.Split(new char[] { ':' });
                                        //Change the displayed value to the option text
                                        if (Part.Length == 1)
                                            DO = new Dropdown.OptionData(Part[0]);
                                        else
                                            DO = new Dropdown.OptionData(Part[1]);
                                        DD.options.Add(DO);
                                        //Make the first option active
                                        if (First)
                                        {
                                            DD.itemText.text = Part[Part.Length - 1];
                                            First = false;
                                        }
                                    }
                                }

                                // Typing writes through ChangeScriptValue on every change. Copies
                                // of the behaviour, property and UID are captured so each
                                // control's callback keeps its own targets.
                                if (P.Kind == ScriptedBehaviour.Property.Kinds.value)
                                {
                                    InputField IF = NewDrop.GetComponentInChildren<InputField>();
                                    IF.text = CurrVal;
                                    int UID = X.UID;
                                    ScriptedBehaviour SSB = BB;
                                    ScriptedBehaviour.Property SSP = P;
                                    IF.onValueChanged.AddListener((string value) => { ChangeScriptValue(value, SSB, SSP, UID); });
                                    P.Control = IF.gameObject;

                                    // The Link button survives only while an analogue property is
                                    // being bound. Clicking it binds this node through
                                    // BindAnalogue, with an ID of the form "XML.node" such as
                                    // "DynamicSpin.speed".
                                    if (AssigningProp==null || AssigningProp.Style!=Asset.Property.StyleOption.analogue)
                                    {
                                        foreach (Button But in NewDrop.GetComponentsInChildren<Button>())
                                        {
                                            if (But.name == "Link")
                                            {
                                                Destroy(But.gameObject);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        foreach (Button But in NewDrop.GetComponentsInChildren<Button>())
                                        {
                                            if (But.name == "Link")
                                            {
                                                int ID=AssigningProp.ID;
                                                string VID=BB.XML+"."+P.Node;
                                                int MUID = X.UID;
                                                But.onClick.AddListener(()=>{BindAnalogue(ID,VID, null,MUID);});
                                            }
                                        }
                                    }
                                    
                                }
                                
                                if (P.Kind == ScriptedBehaviour.Property.Kinds.vector3)
                                {
                                    // The value is stored as "x,y,z", and missing Y or Z parts
                                    // show as "0". Any axis edit rebuilds the whole triple through
                                    // ChangedScriptVector.
                                    string[] Ps=CurrVal.Split(new char[]{','});

                                    int UID=X.UID;
                                    ScriptedBehaviour SSB = BB;
                                    ScriptedBehaviour.Property SSP = P;
                                    foreach(InputField IF in NewDrop.GetComponentsInChildren<InputField>())
                                    {
                                        if (IF.name=="X")
                                        {
                                            IF.text=Ps[0];
                                            IF.onValueChanged.AddListener((string value) => { ChangedScriptVector(IF, SSB, SSP, UID); });
                                        }
                                        if (IF.name=="Y")
                                        {
                                            if (Ps.Length>1)
                                                IF.text=Ps[1];
                                            else                                               
                                                IF.text="0";
                                            IF.onValueChanged.AddListener((string value) => { ChangedScriptVector(IF, SSB, SSP, UID); });
                                        }
                                        if (IF.name=="Z")
                                        {
                                            if (Ps.Length>2)
                                                IF.text=Ps[2];
                                            else                                               
                                                IF.text="0";
                                            IF.onValueChanged.AddListener((string value) => { ChangedScriptVector(IF, SSB, SSP, UID); });
                                        }
                                    }
                                }
                                
                                if (P.Kind == ScriptedBehaviour.Property.Kinds.colour)
                                {
                                    // The value is stored as "r,g,b,a", and a value with no comma
                                    // is replaced by four zeros. When only three parts exist the
                                    // alpha box shows the third part, so "0.5,0.5,1" shows A as 1.
                                    string[] Ps=CurrVal.Split(new char[]{','});
                                    if (Ps.Length==1)
                                    {
                                        Ps=new string[4];
                                        Ps[0]="0";Ps[1]="0";Ps[2]="0";Ps[3]="0";
                                    }

                                    ScriptedBehaviour SSB = BB;
                                    ScriptedBehaviour.Property SSP = P;

                                    int UID=X.UID;
                                    foreach(InputField IF in NewDrop.GetComponentsInChildren<InputField>())
                                    {
                                        if (IF.name=="R")
                                        {
                                            IF.text=Ps[0];
                                            IF.onValueChanged.AddListener((string value) => { ChangedScriptColour(IF, SSB, SSP, UID); });
                                        }
                                        if (IF.name=="G")
                                        {
                                            IF.text=Ps[1];
                                            IF.onValueChanged.AddListener((string value) => { ChangedScriptColour(IF, SSB, SSP, UID); });
                                        }
                                        if (IF.name=="B")
                                        {
                                            IF.text=Ps[2];
                                            IF.onValueChanged.AddListener((string value) => { ChangedScriptColour(IF, SSB, SSP, UID); });
                                        }
                                        if (IF.name=="A")
                                        {
                                            if (Ps.Length>3)
                                                IF.text=Ps[3];
                                            else
                                                IF.text=Ps[2];
                                            IF.onValueChanged.AddListener((string value) => { ChangedScriptColour(IF, SSB, SSP, UID); });
                                        }
                                    }
                                }
                                
                                if (P.Kind==ScriptedBehaviour.Property.Kinds.boolean)
                                {
                                    //We need to do this dynamically because if we don't...well, it doesn't work.
                                    Button BoolBut=NewDrop.GetComponentInChildren<Button>();
                                    // The button's first child is the tick mark. It is shown when
                                    // the stored value is "1" and flipped by ChangedScriptBoolean
                                    // on each click.
                                    ScriptedBehaviour SSB = BB;
                                    ScriptedBehaviour.Property SSP = P;
                                    int UID = X.UID;
                                    BoolBut.onClick.AddListener(()=>{ChangedScriptBoolean(BoolBut,SSB,SSP,UID);});
                                    if (CurrVal=="1")
                                        BoolBut.transform.GetChild(0).gameObject.SetActive(true);
                                }

                                // Controls are parented with worldPositionStays false, so their
                                // anchored layout is kept. They are then placed at the template's
                                // x and the running y.
                                NewDrop.transform.SetParent(PropObj.transform, false);
                                NewDrop.SetActive(true);

                                NewDrop.GetComponent<RectTransform>().anchoredPosition = new Vector3(NewR.anchoredPosition.x, PropYPos, 0);
                                PropYPos -= NewR.sizeDelta.y;
                            }

                            // The property area's height is the stacked height plus 20. With two
                            // 30-unit controls, PropYPos ends at -75 and the height becomes 95.
                            RectTransform R2 = PropObj.GetComponent<RectTransform>();
                            R2.sizeDelta = new Vector2(R2.sizeDelta.x, Mathf.Abs(PropYPos) + 20);
                            // Entries whose status is not "Inactive" are opened through their
                            // Expandable host.
                            if (Status != "Inactive")
                            {
                                PropObj.SetActive(true);
                                Expandable E = PropObj.transform.parent.GetComponent<Expandable>();
                                E.Host.ToggleElement(E);
                            }


                            // Entries stack downward by the connection template's height.
                            G.GetComponent<RectTransform>().anchoredPosition = new Vector3(R.anchoredPosition.x, Drop, 0);
                            Drop -= R.sizeDelta.y;

                        }
                    }
                }
            }
        }


    }

    /// <summary>
    /// UIDs are distinct per instance, so the first match across all parts is the one to remove
    /// before redrawing.
    /// </summary>
    void DeleteScript(int UID)
    {
        //Get the matching scripted behaviour, if present
        foreach (PartBinding P2 in PartBindings)
        {
            for (int i = 0; i < P2.Behavours.Count; i++)
            {
                if (P2.Behavours[i].UID == UID)
                {
                    P2.Behavours.RemoveAt(i);
                    LoadBPanel();
                    return;
                }
            }
        }

    }

    void ChangedScriptValue(InputField IF,ScriptedBehaviour B, ScriptedBehaviour.Property P,int UID)
    {
        ChangeScriptValue(IF.text, B, P, UID);
    }

    /// <summary>
    /// Rebuilds the vector from every X, Y and Z field under the edited field's parent, using "0"
    /// for any missing one, and stores it as "x,y,z".
    /// </summary>
    void ChangedScriptVector(InputField IF,ScriptedBehaviour B, ScriptedBehaviour.Property P,int UID)
    {
        string NX = "0";
        string NY = "0";
        string NZ = "0";
        foreach (InputField IX in IF.transform.parent.gameObject.GetComponentsInChildren<InputField>())
        {
            if (IX.name == "X")
            {   NX = IX.text;   }
            if (IX.name == "Y")
            {   NY = IX.text;   }
            if (IX.name == "Z")
            {   NZ = IX.text;   }
        }
        ChangeScriptValue(NX + "," + NY + "," + NZ, B, P, UID);
    }

    /// <summary>
    /// Works like the vector handler with R, G, B and A fields, storing "r,g,b,a".
    /// </summary>
    void ChangedScriptColour(InputField IF, ScriptedBehaviour B, ScriptedBehaviour.Property P, int UID)
    {
        string NX = "0";
        string NY = "0";
        string NZ = "0";
        string NA = "0";
        foreach (InputField IX in IF.transform.parent.gameObject.GetComponentsInChildren<InputField>())
        {
            if (IX.name == "R")
            {   NX = IX.text;   }
            if (IX.name == "G")
            {   NY = IX.text;   }
            if (IX.name == "B")
            {   NZ = IX.text;   }
            if (IX.name == "A")
            {   NA = IX.text;   }
        }
        ChangeScriptValue(NX + "," + NY + "," + NZ + "," + NA, B, P, UID);
    }

    /// <summary>
    /// Shows or hides the tick mark, then stores "1" when it becomes visible and "0" when it is
    /// hidden.
    /// </summary>
    void ChangedScriptBoolean(Button Btn, ScriptedBehaviour B, ScriptedBehaviour.Property P, int UID)
    {
        bool B2 = false;
        if (Btn.transform.GetChild(0).gameObject.activeSelf==false)
            B2=true;

        Btn.transform.GetChild(0).gameObject.SetActive(B2);

        
        if (B2)
            ChangeScriptValue("1", B, P, UID);
        else
            ChangeScriptValue("0", B, P, UID);
    }

    /// <summary>
    /// Writes one property value into the matching instance on the selected part, found by both
    /// type and UID. If none exists, a new instance is created from the template with Enabled "1",
    /// copying only node names and defaults. Every call ends in a full Apply, so each keystroke
    /// rebuilds the preview.
    /// </summary>
    void ChangeScriptValue(string Value,ScriptedBehaviour B,ScriptedBehaviour.Property P,int UID)
    {
        foreach (PartBinding PB in PartBindings)
        {
            if (PB.ModelPart == ActiveSelection)
            {
                //Find the correct property or create it
                ScriptedBehaviour SBB = null;
                for (int i = 0; i < PB.Behavours.Count; i++)
                {
                    if (PB.Behavours[i].XML == B.XML && PB.Behavours[i].UID==UID)
                    {   SBB = PB.Behavours[i];
                        break;
                    }
                }
                if (SBB == null)
                {
                    SBB = new ScriptedBehaviour();
                    SBB.XML = B.XML;
                    SBB.Enabled = "1";
                    SBB.UID = MaxUID;
                    MaxUID++;

                    foreach (ScriptedBehaviour.Property PX in B.Properties)
                    {
                        ScriptedBehaviour.Property PX2 = new ScriptedBehaviour.Property();
                        PX2.Node = PX.Node;
                        PX2.Value = PX.Value;
                        SBB.Properties.Add(PX2);
                    }

                    PB.Behavours.Add(SBB);
                }
                if (SBB == null)
                    return;

                for (int i = 0; i < SBB.Properties.Count; i++)
                {
                    if (SBB.Properties[i].Node == P.Node)
                    {
                        SBB.Properties[i].Value = Value;
                    }
                }
            }
        }
        Apply();
    }

    /// <summary>
    /// Sets how a behaviour instance is enabled. Action "Inactive" sets the matching instance to
    /// "0". Any other Action stores Txt as the instance's Enabled text, creating the instance from
    /// the template when the part has none with that UID. A property being bound is attached to the
    /// part first, and the preview is rebuilt afterwards.
    /// </summary>
    public void BindEnable(ScriptedBehaviour B,string Action,string Txt,int UID)
    {

        if (AssigningProp!=null)
        Debug.Log("Binding "+AssigningProp.Name+" to "+B.XML+" Enabled State");
        
        if (AssigningProp!=null)
        {      
            AddProperty(AssigningAsset.ID, AssigningProp.ID,false);
        }
        
        if (Action != "Inactive")
        {
            PartBinding PB = null;
            foreach (PartBinding Bj in PartBindings)
            {
                if (Bj.ModelPart == ActiveSelection)
                {   PB = Bj;
                    break;
                }
            }

            if (PB == null)
                return;

            ScriptedBehaviour SBB = null;
            foreach (ScriptedBehaviour BX in PB.Behavours)
            {
                if (BX.XML == B.XML && BX.UID==UID)
                {
                    SBB = BX;
                    break;
                }
            }

            if (SBB == null)
            {
                SBB = new ScriptedBehaviour();
                SBB.XML = B.XML;
                SBB.Enabled = Txt;
                SBB.UID = MaxUID;
                MaxUID++;

                foreach (ScriptedBehaviour.Property PX in B.Properties)
                {
                    ScriptedBehaviour.Property PX2 = new ScriptedBehaviour.Property();
                    PX2.Node = PX.Node;
                    PX2.Value = PX.Value;
                    SBB.Properties.Add(PX2);
                }

                PB.Behavours.Add(SBB);
            }
            else
            {
                SBB.Enabled = Txt;
            }
            if (AssigningProp!=null)
            {
                SBB.Enabled = Txt;
            }
        }
        else
        {   PartBinding PB = null;
            foreach (PartBinding Bj in PartBindings)
            {
                if (Bj.ModelPart == ActiveSelection)
                {   PB = Bj;
                    break;
                }
            }

            for (int i = 0; i < PB.Behavours.Count; i++)
            {
                if (PB.Behavours[i].XML == B.XML && PB.Behavours[i].UID == UID)
                {
                    PB.Behavours[i].Enabled = "0";
                    break;
                }
            }
        }

        Apply();
    }

    /// <summary>
    /// Links one value property of a behaviour to an analogue asset property, with Node in the form
    /// "XML.node". The template control for that node is locked showing "[ID]". The part's instance
    /// is found or created and re-enabled if it was "0", and its value becomes Value or
    /// "[AssigningProp.ID]". Example: ID 12 with "DynamicSpin.speed" stores "[12]", which
    /// TranslateProperties turns into the property name when applying. AssigningProp and
    /// AssigningAsset must be set.
    /// </summary>
    void BindAnalogue(int ID,string Node,string Value=null,int UID=0)
    {
        Debug.Log("Binding "+AssigningProp.Name+" to "+Node);
        
        AddProperty(AssigningAsset.ID, ID,false);

        string[] N=Node.Split(new char[]{'.'});
        foreach(ScriptedBehaviour B in Behaviours)
        {
            if (N[0]==B.XML)
            {
                foreach(ScriptedBehaviour.Property P in B.Properties)
                {
                    if (P.Node==N[1])
                    {
                        InputField IF=P.Control.GetComponent<InputField>();
                        IF.text="["+ID+"]";
                        IF.interactable=false;
                        
                        PartBinding PB = null;
                        foreach (PartBinding Bj in PartBindings)
                        {
                            if (Bj.ModelPart == ActiveSelection)
                            {   PB = Bj;
                                break;
                            }
                        }

                        ScriptedBehaviour SBB = null;
                        foreach (ScriptedBehaviour BX in PB.Behavours)
                        {
                            if (BX.XML == N[0] && BX.UID==UID)
                            {
                                SBB = BX;
                                break;
                            }
                        }

                        if (SBB == null)
                        {
                            SBB = new ScriptedBehaviour();
                            SBB.XML = N[0];
                            SBB.Enabled= "1";
                            SBB.UID=MaxUID;
                            MaxUID++;
                            
                            foreach (ScriptedBehaviour.Property PX in B.Properties)
                            {
                                ScriptedBehaviour.Property PX2 = new ScriptedBehaviour.Property();
                                PX2.Node = PX.Node;
                                PX2.Value = PX.Value;
                                SBB.Properties.Add(PX2);
                            }

                            PB.Behavours.Add(SBB);
                        }
                        if (SBB.Enabled=="0")
                            SBB.Enabled="1";
                        foreach (ScriptedBehaviour.Property PX2 in SBB.Properties)
                        {
                            if (PX2.Node == P.Node)
                            {
                                if (Value != null)
                                    PX2.Value = Value;
                                else
                                {
                                    PX2.Value = "[" + AssigningProp.ID + "]";
                                }
                            }
                        }
                    }
                }
            }
        }
        Apply();

    }

	/// <summary>
	/// Toggles between the property and action lists, redrawing the action list whenever it becomes
	/// visible.
	/// </summary>
	public void SwitchPanel()
	{
		if (PropertyList.activeSelf==false)
		{
			ActionList.SetActive(false);
			PropertyList.SetActive(true);
		}
		else
		{
			PropertyList.SetActive(false);
			ActionList.SetActive(true);
            LoadBPanel();
		}
	}
	
	void LoadAssetPanel()
	{
        //Kill all the crud
        for (int i = 0; i < AssetPanel_Region.transform.childCount; i++)
        {
            GameObject G = AssetPanel_Region.transform.GetChild(i).gameObject;
            if (G!=AssetPanel_Asset && G!=AssetPanel_Property)
            {
                Destroy(G);
            }
        }

        //Load the adjustment list
        float Drop=0;
        
        //Clear the combo box
        List<string> LST = new List<string>();
        LST.Add("No Name");

        AssetNameDropdown.ClearOptions();
        
        RebuildingList = true;
        
        foreach(Asset A in Assets)
        {
            GameObject G = null;
            RectTransform R = null;
            
            //Add the name to the combo
			LST.Add(A.Name);
            
            foreach(Asset.Property Property in A.Properties)
            {
                G = Instantiate<GameObject>(AssetPanel_Property);
                G.transform.SetParent(AssetPanel_Property.transform.parent, false);
                R = AssetPanel_Property.GetComponent<RectTransform>();
                G.SetActive(true);

                Text T=G.GetComponentInChildren<Text>();
                T.text=A.Name+" <b>"+Property.Name+"</b>";
                
                foreach(PartBinding PB in PartBindings)
                {
                	if (PB.ModelPart==ActiveSelection)
                	{
                		foreach(SharedVariable SV in PB.Properties)
                		{
                			if (Property.Var==SV)
                			{
                				T.color = new Color(0.2f, 0.9f, 0.2f, 1);
                			}
                		}
                	}
                }

                
                foreach (Button But in G.GetComponentsInChildren<Button>())
                {
                    if (But.name == "DisplayButton")
                    {
                        int TheID = Property.ID;
                        int AssetID = A.ID;
                        But.onClick.AddListener(()=>{BindProperty(AssetID,TheID);});
                    }
                    if (But.name == "AddButton")
                    {
                        int TheID = Property.ID;
                        int AssetID = A.ID;
                        But.onClick.AddListener(()=>{AddProperty(AssetID,TheID);});
                    }
                }

                    
                G.GetComponent<RectTransform>().anchoredPosition = new Vector3(R.anchoredPosition.x, Drop, 0);
                Drop -= R.sizeDelta.y;
            }
        }
        AssetNameDropdown.AddOptions(LST);
        RebuildingList = false;
	}

    /// <summary>
    /// Destroys every component and object recorded by earlier applies and clears the record. Each
    /// part then goes back to its recorded local transform, so the next Apply starts from the
    /// loaded pose.
    /// </summary>
    public void Unapply()
    {
    	foreach (DynamicBehaviour.Created C in Applied)
    	{
    		if (C.Behaviours!=null)
    			for (int i = 0;i<C.Behaviours.Length;i++)
    			{
    				Destroy (C.Behaviours[i]);
    			}
    		if (C.Objects!=null)
    			for (int i = 0;i<C.Objects.Length;i++)
    			{
    				Destroy (C.Objects[i]);
    			}
    	}
    	
    	Applied.Clear();
    	foreach (PartBinding PB in PartBindings)
        {
        	PB.ModelPart.transform.localPosition=PB.InitialPos;
            PB.ModelPart.transform.localRotation=PB.InitialRot;
            PB.ModelPart.transform.localScale=PB.InitialScale;
    	}
    }

    /// <summary>
    /// Turns bracketed property IDs in a stored value into property names for runtime behaviours;
    /// text not starting with '[' is returned unchanged. A leading '!' is removed before
    /// translating and put back afterwards. Example with property 12 named Pump Speed: "[!12]"
    /// becomes "[12]", then "[Pump Speed]", then "[!Pump Speed]". The "[12|3]" form swaps only the
    /// ID and keeps the value, giving "[Pump Speed|3]".
    /// </summary>
    string TranslateProperties(string S)
    {
    	if (S[0]=='[')
    	{
            bool Inverted=false;
            if (S[1] == '!')
            {   Inverted = true;
                S = "[" + S.Substring(2);
            }
            
    		string[] SS=S.Substring(1,S.Length-2).Split(new char[]{'|'});    		
    		if (SS.Length==1)
    		{
		    	foreach(Asset A in Assets)
		    	{
		    		foreach(Asset.Property P in A.Properties)
		    		{
		    			S=S.Replace("["+P.ID+"]","["+P.Name+"]");
		    		}
		    	}
	    	}
	    	else
	    	//Enumerated type
	    	{
	    		int ID=int.Parse(SS[0]);
		    	foreach(Asset A in Assets)
		    	{
		    		foreach(Asset.Property P in A.Properties)
		    		{
		    			if (ID==P.ID)
		    				SS[0]=P.Name;
		    		}
		    	}
		    	S="[";
		    	for (int i = 0;i<SS.Length;i++)
		    	{
		    		if (i!=0)
		    			S+="|";
		    		S+=SS[i];
		    	}
		    	S+="]";
	    	}

            if (Inverted)
            S = "[!" + S.Substring(1);

    	}
    	return S;
    }
    
    /// <summary>
    /// Adds a DependentVariable for each variable a part shows. A part with nothing attached gets
    /// one per property of its bound asset, placed on the root model and copying format, range and
    /// value from the same-named SharedVariable on the DataCore object. A part with attached
    /// variables gets one per non-null variable on the part itself, named after the last
    /// dot-separated segment, so "Pump.Flow" becomes Flow. The recorded components go into one
    /// Applied entry that Unapply destroys.
    /// </summary>
    private void ApplyBindings()
    {
    	List<MonoBehaviour> Behav = new List<MonoBehaviour>();
    	//Add Dynamic Behaviour for matching 
        foreach (PartBinding PB in PartBindings)
        {
            if (PB.Properties.Count == 0)
            {
            	//Easy case, we'll add everything
                
            	foreach(Asset AX in Assets)
            	{
            		if (AX==PB.BoundTo)
            		{
            			foreach(Asset.Property P in AX.Properties)
            			{
            				DependentVariable DV=Model3D.AddComponent<DependentVariable>();
            				DV.Parent="DataCore."+AX.Name+"."+P.Name;
                            foreach (SharedVariable V in DataCore.GetCore().GetComponents<SharedVariable>())
                            {
                                if (V.Name==AX.Name+"."+P.Name)
                                {
                                    DV.Format = V.Format;
                                    DV.Minimum = V.Minimum;
                                    DV.Maximum = V.Maximum;
                                    DV.Value = V.Value;
                                    DV.Name=P.Name;
                                    Behav.Add(DV);
                                }
                            }
            				
            			}
            		}
            	}
            }
            else
            {
            	//Add only variables we're bound to
            	foreach(SharedVariable s in PB.Properties)
            	{
            		if (s!=null)
            		{
	            		DependentVariable DV=PB.ModelPart.AddComponent<DependentVariable>();
	            		DV.Parent="DataCore."+s.Name;
                        DV.Format = s.Format;
                        DV.Minimum = s.Minimum;
                        DV.Maximum = s.Maximum;
                        DV.Value = s.Value;
	            		string[] sv=s.Name.Split(new char[]{'.'});
	            		DV.Name=sv[sv.Length-1];
	            		Behav.Add(DV);
	            	}
            	}
            }
		}
    	Applied.Add(new DynamicBehaviour.Created(Behav.ToArray(),null));
    }
    
    /// <summary>
    /// Rebuilds the preview from scratch. Each instance not set to "0" whose type matches a
    /// template is created by type name, attached to its part and filled by reflection, with public
    /// properties and fields matched to stored nodes case-insensitively. Its Enabled text is
    /// translated and its Apply result is recorded for the next Unapply. Finally the interaction
    /// system is resynced.
    /// </summary>
    public void Apply(bool SaveChanges=true)
    {
        //Get rid of applied stuff

        Unapply();
        ApplyBindings();
        foreach(PartBinding PB in PartBindings)
        {
            foreach(ScriptedBehaviour SB in PB.Behavours)
            {
                if (SB.Enabled!="0")
                {
                    bool Found=false;
                    foreach(ScriptedBehaviour B2 in Behaviours)
                    {
                        if (B2.XML==SB.XML)
                        {Found=true;break;}
                    }

                    if (Found)
                    {
                        string Style = SB.XML;
                        Type T;
                        try
                        {
                            // Type.GetType with a bare name such as "DynamicSpin" searches only
                            // the calling assembly and the core library. An unresolved name is
                            // logged and that instance is skipped.
                            T = Type.GetType(Style);
                            {

                                if (T == null)
                                {
                                    Debug.LogError("Type Not Found: " + Style + " - Behaviour Will Be Skipped");
                                    continue;
                                }
                            }
                        }
                        catch
                        {
                            continue;
                        }
                        DynamicBehaviour Obj = (DynamicBehaviour)Activator.CreateInstance(T);

                        Obj.gameObject = PB.ModelPart;

                        //Assign properties
                        foreach (PropertyInfo PI in T.GetProperties())
                        {
                            string VarName = PI.Name.ToLower();

                            foreach (ScriptedBehaviour.Property P in SB.Properties)
                            {
                                if (P.Node.ToLower() == VarName)
                                {
                                    string TreatedValue = TranslateProperties(P.Value);
                                    // Properties receive the translated string directly, so a
                                    // matched property must accept a string.
                                    PI.SetValue(Obj, TreatedValue, null);
                                    break;
                                }
                            }
                        }

                        foreach (FieldInfo FI in T.GetFields())
                        {
                            string VarName = FI.Name.ToLower();
                            foreach (ScriptedBehaviour.Property P in SB.Properties)
                            {
                                if (P.Node.ToLower() == VarName)
                                {
                                    try
                                    {
                                        string TreatedValue = TranslateProperties(P.Value);
                                        // Fields are converted by their type name from the raw,
                                        // untranslated value: float, double, int and bool are
                                        // parsed, and anything else gets the translated string.
                                        // bool.Parse accepts only true or false text. Any parse
                                        // failure is swallowed, leaving the field at its default.
                                        switch (FI.FieldType.Name)
                                        {   
                                            
                                            case "Single":
                                                FI.SetValue(Obj,float.Parse(P.Value));
                                                break;
                                            case "Double":
                                                FI.SetValue(Obj,Double.Parse(P.Value));
                                                break;
                                            case "Int32":
                                                FI.SetValue(Obj,int.Parse(P.Value));
                                                break;
                                            case "Boolean":
                                                FI.SetValue(Obj,bool.Parse(P.Value));
                                                break;
                                            default:
                                                FI.SetValue(Obj, TreatedValue);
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

                        Obj.EnabledValue = TranslateProperties(SB.Enabled);

                        DynamicBehaviour.Created Result = Obj.Apply();
                        Applied.Add(Result);
                    }
                }
            }
        }

        GameObject DC = DataCore.GetCore();
        InteractionSystem IS = DC.GetComponent<InteractionSystem>();
        InteractionSystem.Resync();
    }

    /// <summary>
    /// Stores the slider position as text in the variable.
    /// </summary>
    void ChangedSliderValue(float v, SharedVariable Var)
    {
        Var.Set(v.ToString(), true);
    }

    /// <summary>
    /// Dropdown labels are built as "label (key)", so the text after the last '(' minus the ')' is
    /// the key. "High (4)" stores "4" and "Low (1-3)" stores "1-3".
    /// </summary>
    void ChangedDropdownValue(int v, Dropdown D, SharedVariable Var)
    {
        string s = D.options[v].text;
        int a = s.LastIndexOf("(");
        string b = s.Substring(a + 1);
        b = b.Replace(")", "");
        Var.Set(b, true);
    }

    /// <summary>
    /// Inverse of the enum label list. It returns the position of the entry whose key equals Value,
    /// or whose "lo-hi" range contains it numerically, counting only entries that contain '='.
    /// Example: with "0=Off^1-3=Low^4=High", the value "2" falls in 1-3 and gives 1. No match gives
    /// 0.
    /// </summary>
    private int EnumOptionIndex(string Options, string Value)
    {
        int Index = 0;
        int V;
        bool Numeric = int.TryParse(Value, out V);
        foreach (string PG in Options.Split(new char[] { '^' }))
        {
            string[] PG2 = PG.Split(new char[] { '=' });
            if (PG2.Length > 1)
            {
                if (PG2[0] == Value)
                    return Index;
                string[] PG3 = PG2[0].Split(new char[] { '-' });
                int Lo, Hi;
                if (Numeric && PG3.Length == 2 && PG3[0] != "" && int.TryParse(PG3[0], out Lo) && int.TryParse(PG3[1], out Hi) && V >= Lo && V <= Hi)
                    return Index;
                Index++;
            }
        }
        return 0;
    }

    /// <summary>
    /// Stores "1" or "0", then shows the chosen sibling button opaque and dims the other to
    /// half-transparent grey.
    /// </summary>
    void ChangedDigitalValue(bool t, SharedVariable Var, GameObject Btn)
    {
        if (!t)
            Var.Set("0", true);
        else
            Var.Set("1", true);

        foreach (Button But in Btn.transform.parent.gameObject.GetComponentsInChildren<Button>())
        {
            if (But.name == "Zero")
            {
                Image I = But.gameObject.GetComponent<Image>();
                if (t==false)
                    I.color = new Color(1, 1, 1, 1);
                else
                    I.color = new Color(0.9f, 0.9f, 0.9f, 0.5f);
            }
            if (But.name == "One")
            {
                Image I = But.gameObject.GetComponent<Image>();
                if (t==true)
                    I.color = new Color(1, 1, 1, 1);
                else
                    I.color = new Color(0.9f, 0.9f, 0.9f, 0.5f);
            }
            
        }


    }

    /// <summary>
    /// Redraws the property list and asset dropdown for the selected part. On the first call, while
    /// Variables is empty, it creates one SharedVariable component on this object per analogue,
    /// enumeration or digital property. Each is named "Asset.Property" and linked through the
    /// property's Var. Later calls find those variables by name and show their current values. A
    /// row is tinted when its property is attached to the part or the part is bound to its asset.
    /// </summary>
    void LoadPropertyAdjustmentList()
    {
        PartBinding PartB = null;
        foreach (PartBinding PB in PartBindings)
        {
            if (PB.ModelPart == ActiveSelection)
            {
                PartB = PB;
                AssetNameDropdown.gameObject.SetActive(true);
                break;
            }
        }

        //Kill all the crud
        for (int i = 0; i < PropAdjust_Region.transform.childCount; i++)
        {
            GameObject G = PropAdjust_Region.transform.GetChild(i).gameObject;
            if (G != PropAdjust_Analogue && G!=PropAdjust_Digital && G!=PropAdjust_Enum)
            {
                Destroy(G);
            }
        }
        
        // The dropdown is refilled with "No Name" followed by every asset in list order, which
        // matches the Assets[id-1] lookup in SetPartAsset. A part bound to the second asset
        // selects index 2. RebuildingList blocks SetPartAsset meanwhile.
        RebuildingList = true;
        AssetNameDropdown.options.Clear();
		AssetNameDropdown.options.Add(new Dropdown.OptionData("No Name"));
		AssetNameDropdown.value = 0;
		AssetNameDropdown.itemText.text = "No Name";
		int DropSel = 1;
		bool Selected=false;
		foreach(Asset A in Assets)
		{
			AssetNameDropdown.options.Add(new Dropdown.OptionData(A.Name));
			if (PartB!=null && PartB.BoundTo==A)
			{
				AssetNameDropdown.value=DropSel;
				Selected=true;
			}
			DropSel++;
		}
		if (!Selected)
			AssetNameDropdown.value=0;


        bool CreateVariable = false;
        if (Variables.Count == 0)
            CreateVariable = true;
		RebuildingList=false;

        List<string> LST = new List<string>();

        //Load the adjustment list
        float Drop = 0;
        foreach(Asset A in Assets)
        {
        	foreach(Asset.Property P in A.Properties)
        	{
	            GameObject G=null;
	            RectTransform R=null;
	            
	            if (P.Style==Asset.Property.StyleOption.analogue)
	            {
	                G = Instantiate<GameObject>(PropAdjust_Analogue);
	                G.transform.SetParent(PropAdjust_Analogue.transform.parent, false);
	                R = PropAdjust_Analogue.GetComponent<RectTransform>();
	                G.SetActive(true);

	                foreach (Text Tex in G.GetComponentsInChildren<Text>())
	                {	
	                	switch(Tex.name)
	                	{
	                		case "AssetTitle":
	                			Tex.text=A.Name;
	                		break;
	                		case "PropertyTitle":
                                // Names of the form "A - B" are shown as "B A", so "Flow - Inlet"
                                // reads "Inlet Flow".
                                string[] XY=P.Name.Split(new char[] { '-' });
                                if (XY.Length == 2)
                                {
                                    Tex.text = XY[1].Trim() + " " + XY[0].Trim();
                                }
                                else
                                {
                                    Tex.text = P.Name;
                                }
	                		break;
	                	}
	                }
	                
	                // Min and Max must parse as numbers for analogue properties. The slider value
	                // is set before the listener is added, so restoring a saved value does not
	                // write back into the variable.
	                Slider SLI=G.GetComponentInChildren<Slider>();
	                SLI.minValue = float.Parse(P.Min);
	                SLI.maxValue = float.Parse(P.Max);
	                SLI.value=0;

                    SharedVariable SV = null;
	                if (CreateVariable)
	                {
	                    SV = gameObject.AddComponent<SharedVariable>();
	                    SV.Minimum = float.Parse(P.Min);
	                    SV.Maximum = float.Parse(P.Max);
	                    SV.Value = "0";
	                    SV.Format = "{0}";
	                    SV.Name = A.Name + "." + P.Name;

	                    P.Var = SV;

	                    Variables.Add(SV);
                    }
	                else
                    {
                        foreach (SharedVariable SV2 in Variables)
                        {
                            if (SV2.Name == A.Name+"."+P.Name)
                            {
                                SV = SV2;
                                SLI.value = float.Parse(SV2.Value);
                                break;
                            }
                        }
                    }

                    SLI.onValueChanged.AddListener((float val) => { ChangedSliderValue(val, SV); });

	            }
	            if (P.Style == Asset.Property.StyleOption.enumeration)
	            {
                    G = Instantiate<GameObject>(PropAdjust_Enum);
                    G.transform.SetParent(PropAdjust_Enum.transform.parent, false);
                    R = PropAdjust_Enum.GetComponent<RectTransform>();
                    G.SetActive(true);
                    foreach (Text Tex in G.GetComponentsInChildren<Text>())
                    {
                        switch (Tex.name)
                        {
                            case "AssetTitle":
                                Tex.text = A.Name;
                                break;
                            case "PropertyTitle":
                                string[] XY = P.Name.Split(new char[] { '-' });
                                if (XY.Length == 2)
                                {
                                    Tex.text = XY[1].Trim() + " " + XY[0].Trim();
                                }
                                else
                                {
                                    Tex.text = P.Name;
                                }
                                break;
                        }
                    }
                    List<string> LST2 = new List<string>();
                    Dropdown D = G.GetComponentInChildren<Dropdown>();
                    D.ClearOptions();

                    // Each option with a key becomes "label (key)", so "0=Off^1-3=Low" lists "Off
                    // (0)" and "Low (1-3)". Skipping entries without '=' keeps positions aligned
                    // with EnumOptionIndex.
                    foreach (string PG in P.Options.Split(new char[] { '^' }))
                    {
                        string[] PG2 = PG.Split(new char[] { '=' });
                        if (PG2.Length > 1)
                        {
                            string[] PG3 = PG2[0].Split(new char[] { '-' });
                            LST2.Add(PG2[1]+" ("+PG2[0]+")");
                        }
                    }

                    D.AddOptions(LST2);

                    D.value = 0;
                    SharedVariable SV = null;
                    if (CreateVariable)
                    {
                        SV = gameObject.AddComponent<SharedVariable>();
                        SV.Minimum = float.Parse(P.Min);
                        SV.Maximum = float.Parse(P.Max);
                        SV.Value = "0";
                        SV.Format = "{0}";
                        SV.Name = A.Name + "." + P.Name;

                        P.Var = SV;

                        Variables.Add(SV);
                    }
                    else
                    {
                        foreach (SharedVariable SV2 in Variables)
                        {
                            if (SV2.Name == A.Name + "." + P.Name)
                            {
                                SV = SV2;
                                D.value = EnumOptionIndex(P.Options, SV2.Value);
                                break;
                            }
                        }
                    }

                    Dropdown SLI = D;
                    D.onValueChanged.AddListener((int val) => { ChangedDropdownValue(val, SLI, SV); });
                }
	            if (P.Style==Asset.Property.StyleOption.digital)
	            {

                    G = Instantiate<GameObject>(PropAdjust_Digital);
	                
	                G.transform.SetParent(PropAdjust_Digital.transform.parent, false);
	                R = PropAdjust_Digital.GetComponent<RectTransform>();
	                G.SetActive(true);
                    SharedVariable SV = null;
                    if (CreateVariable)
                    {
                        SV = gameObject.AddComponent<SharedVariable>();
                        SV.Minimum = 0;
                        SV.Maximum = 1;
                        SV.Value = "0";
                        // Digital variables range from 0 to 1 and keep the property's Min and Max
                        // text in their format string.
                        SV.Format = "|0|"+P.Min+"|"+P.Max;
                        SV.Name = A.Name + "." + P.Name;

                        P.Var = SV;

                        Variables.Add(SV);

                    }
                    else
                    {
                        foreach (SharedVariable SV2 in Variables)
                        {
                            if (SV2.Name == A.Name + "." + P.Name)
                            {
                                SV = SV2;
                                break;
                            }
                        }
                    }

                    foreach (Text Tex in G.GetComponentsInChildren<Text>())
	                {	
	                	switch(Tex.name)
	                	{
                            case "AssetTitle":
                                Tex.text = A.Name;
                                break;
                            case "PropertyTitle":
                                string[] XY = P.Name.Split(new char[] { '-' });
                                if (XY.Length == 2)
                                {
                                    Tex.text = XY[1].Trim() + " " + XY[0].Trim();
                                }
                                else
                                {
                                    Tex.text = P.Name;
                                }
	                		    break;
                            case "ZeroText":
	                		    Tex.text = P.Min;
	                		    break;
                            case "OneText":
	                		    Tex.text = P.Max;
	                		    break;
	                	}
	                }

                    foreach (Button But in G.GetComponentsInChildren<Button>())
                    {
                        Button Bvx = But;
                        if (But.name == "Zero")
                        {
                            // When the stored value is "1", Zero is dimmed and One highlighted;
                            // otherwise both keep the template's look.
                            if (SV.Value=="1")
                                But.gameObject.GetComponent<Image>().color = new Color(0.9f, 0.9f, 0.9f, 0.5f);
                            But.onClick.AddListener(()=>{ChangedDigitalValue(false,SV,Bvx.gameObject);});
                        }
                        if (But.name == "One")
                        {
                            if (SV.Value=="1")
                                But.gameObject.GetComponent<Image>().color = new Color(1,1,1,1);
                            But.onClick.AddListener(()=>{ChangedDigitalValue(true,SV,Bvx.gameObject);});
                        }

                    }

                }

                // Display starts a binding session for this property, and Add toggles the property
                // on the part. Both are hidden while no part is selected.
                foreach (Button But in G.GetComponentsInChildren<Button>())
                {                    
                    if (But.name == "DisplayButton")
                    {
                        if (ActiveSelection == null)
                        {
                            But.gameObject.SetActive(false);
                            continue;
                        }
                        int TheID = P.ID;
                        int AssetID = A.ID;
                        But.onClick.AddListener(()=>{BindProperty(AssetID,TheID);});
                    }
                    if (But.name == "AddButton")
                    {
                        if (ActiveSelection == null)
                        {
                            But.gameObject.SetActive(false);
                            continue;
                        }
                        int TheID = P.ID;
                        int AssetID = A.ID;
                        But.onClick.AddListener(()=>{AddProperty(AssetID,TheID,true);});
                    }
                }
                
                if (ActiveSelection!=null)
                {
                    foreach(PartBinding PB in PartBindings)
                    {
                        if (PB.ModelPart==ActiveSelection)
                        {
                            foreach(SharedVariable SV in PB.Properties)
                            {
                                if (P.Var==SV)
                                {
                                    G.GetComponent<Image>().color = new Color(0.5f, 0.95f, 0.5f, 0.5f);
                                }
                            }
                            if (PB.BoundTo!=null)
                            {   if (PB.BoundTo==A)
                                {
                                        G.GetComponent<Image>().color = new Color(0.5f, 0.95f, 0.5f, 0.5f);
                                }
                            }
                        }
                    }
        	    }
        	    
                G.GetComponent<RectTransform>().anchoredPosition = new Vector3(R.anchoredPosition.x, Drop, 0);
	            Drop-=R.sizeDelta.y;
        	}
        }
        // The region's height is set to the total stacked height of its rows.
        RectTransform RT = PropAdjust_Region.GetComponent<RectTransform>();
        RT.sizeDelta = new Vector3(RT.sizeDelta.x, Mathf.Abs(Drop));

        // The DataCore interaction system is told to update its list and resync only after
        // variables are first created.
        if (CreateVariable)
        {
            GameObject DC = DataCore.GetCore();
            InteractionSystem IS = DC.GetComponent<InteractionSystem>();
            IS.UpdateList();
            InteractionSystem.Resync();
        }

			if (CreateVariable)
			{
			// Also on first creation, the First part gets every variable of Assets[0] attached
			// when it is bound to any asset.
			foreach(PartBinding PB in PartBindings)
            {
            	if (PB.First)
            	{
            		foreach(Asset A in Assets)
            		{
            			if (PB.BoundTo == A)
            			{
		            			foreach(Asset.Property P in Assets[0].Properties)
				        		{
				        			PB.Properties.Add(P.Var);
				        		}
                        }
                    }
                }
            }
			}



    }
    
    /// <summary>
    /// Adds another instance of the behaviour chosen in the dropdown to the selected part, mapping
    /// the index back through the same sorted name list LoadBPanel builds. When the part already
    /// has conditional instances of that type, the new one is set to trigger on the next value of
    /// the same property. An existing unconditional instance blocks the addition.
    /// </summary>
    public void AddNewInstance()
    {
        Debug.LogError("Adding New Effect Instance - " + BPanel_ScriptSelect.value);
        List<string> LST = new List<string>();
        string Select;
        foreach (ScriptedBehaviour B in Behaviours)
        {
            LST.Add(B.Name);
        }
        LST.Sort();
        Select = LST[BPanel_ScriptSelect.value];

        foreach(ScriptedBehaviour B in Behaviours)
        {
            if (B.Name==Select)
            {
                foreach(PartBinding PB in PartBindings)
                {
                    if (PB.ModelPart==ActiveSelection)
                    {
		                string Status = "1";
                        //Check the existing instances of this behaviour
		                foreach(ScriptedBehaviour PB2 in PB.Behavours)
		                {
		                    // To find the next trigger value, digital properties cycle through "1"
		                    // then "0", and enumerations through the first key of each option.
		                    // Example: an existing "[12|1]" with options "0=Off^1-3=Low^4=High"
		                    // gives the list 0, 1, 4; "1" sits at position 1, so the new instance
		                    // gets "[12|4]". A plain "[12]" on a digital property counts as "1"
		                    // and yields "[12|0]". A value not in the list wraps to the first
		                    // entry.
		                    if (PB2.XML == B.XML)
		                    {
                                if (PB2.Enabled != "")
                                {
                                    if (PB2.Enabled[0]=='[')
                                    {
                                        string inc="1";
                                        Debug.LogError("Need to load a pre-existing binding in here so we can increment it!");
                                        string p2=PB2.Enabled.Substring(1, PB2.Enabled.Length - 2);
                                        if (p2[0] == '!')
                                        {
                                            p2 = p2.Substring(1);
                                            inc = "0";
                                        }
                                        string[] vars=p2.Split(new char[]{'|'});
                                        if (vars.Length>1)
                                        {
                                            inc=vars[1];
                                        }
                                        int ID=int.Parse(vars[0]);
                                        List<string> Incrementer=new List<string>();
                                        foreach(Asset A in Assets)
                                        {
                                            foreach(Asset.Property P in A.Properties)
                                            {
                                                if (P.ID==ID)
                                                {
                                                    if (P.Style==Asset.Property.StyleOption.digital)
                                                    {
                                                        Incrementer.Add("1");Incrementer.Add("0");
                                                    }
                                                    if (P.Style==Asset.Property.StyleOption.enumeration)
                                                    {
                                                        foreach (string PG in P.Options.Split(new char[] { '^' }))
                                                        {
                                                            string[] PG2 = PG.Split(new char[] { '=' });
                                                            if (PG2.Length > 1)
                                                            {
                                                                string[] PG3 = PG2[0].Split(new char[] { '-' });
                                                                Incrementer.Add(PG3[0]);
                                                            }
                                                        }
                                                    }
                                                    int X=-1;
                                                    for(int i=0;i<Incrementer.Count;i++)
                                                    {
                                                        if (Incrementer[i] == inc)
                                                        {
                                                            X = i;
                                                            break;
                                                        }
                                                    }
                                                    X++;
                                                        if (X >= Incrementer.Count)
                                                            X = 0;
                                                        inc = Incrementer[X];
                                                        
                                                    Status="["+ID.ToString()+"|"+inc+"]";
                                                }
                                            }

                                        }
                                    }
                                    else
                                    {
                                        Debug.LogError("Can't add a new instance of an effect unless it's enabled conditionally!");
                                        return;
                                    }
                                }
		                    }
		                }
		                
                        
                        // This copy keeps the template's kind, name and options as well as node
                        // and value.
                        ScriptedBehaviour SBB = new ScriptedBehaviour();
                        SBB.XML = B.XML;
                        SBB.Enabled = Status;
                        SBB.UID = MaxUID;
                        MaxUID++;

                        foreach (ScriptedBehaviour.Property PX in B.Properties)
                        {
                            ScriptedBehaviour.Property PX2 = new ScriptedBehaviour.Property();
                            PX2.Kind = PX.Kind;
                            PX2.Name = PX.Name;
                            PX2.Node = PX.Node;
                            PX2.Options = PX.Options;
                            PX2.Value = PX.Value;
                            SBB.Properties.Add(PX2);
                        }

                        // During a binding session the new instance is tied to the bound property.
                        // A digital property makes it "[ID]" and an enumeration makes it
                        // "[ID|first key]", such as "[12|0]", unless a next trigger value was
                        // already computed; either way the property is attached to the part. An
                        // analogue property instead feeds every value-kind property, storing
                        // "[ID]".
                        if (AssigningProp!=null)
                        {
                            if (AssigningProp.Style==Asset.Property.StyleOption.digital)
                            {
                                //Ok, we need to modify the enabled setting
                                SBB.Enabled="["+AssigningProp.ID+"]";//Default to 'On'
                                if (Status!="1")//currently off
                                    SBB.Enabled=Status;
                                if (PB.Properties.Contains(AssigningProp.Var)==false)
                                    PB.Properties.Add(AssigningProp.Var);
                            }
                            if (AssigningProp.Style==Asset.Property.StyleOption.enumeration)
                            {
                                string FirstOption="";
                                string[] Options = AssigningProp.Options.Split(new char[] { '^' });
                                if (Options.Length>0)
                                {
                                    FirstOption = Options[0].Split(new char[]{'='})[0].Split(new char[]{'-'})[0];
                                    SBB.Enabled = "["+AssigningProp.ID+"|"+FirstOption+"]";
                                    if (Status!="1")//currently off
                                        SBB.Enabled=Status;
                                if (PB.Properties.Contains(AssigningProp.Var)==false)
                                    PB.Properties.Add(AssigningProp.Var);
                                }
                            }
                            if (AssigningProp.Style==Asset.Property.StyleOption.analogue)
                            {
                                foreach(ScriptedBehaviour.Property P in B.Properties)
                                {
                                    if (P.Kind==ScriptedBehaviour.Property.Kinds.value)
                                    {
                                        foreach (ScriptedBehaviour.Property PX2 in SBB.Properties)
	                                    {
	                                            if (PX2.Node != P.Node) continue;
	                                            PX2.BoundTo="" + AssigningProp.ID;
		                                        PX2.Value = "[" + AssigningProp.ID + "]";
	                                    }
                                    }
                                }
                            }
                            
                        }

                        PB.Behavours.Add(SBB);
                    }
                }
            }
        }
        LoadBPanel();
    }

    /// <summary>
    /// Builds the template catalogue. XML names the DynamicBehaviour type that Apply creates, and
    /// Node names the member it fills. Value is the default stored text: vectors as "x,y,z",
    /// colours as "r,g,b,a" and booleans as "0" or "1". Name is the label shown in the behaviour
    /// dropdown.
    /// </summary>
    void InitScriptedBehaviours()
    {
        ScriptedBehaviour SB=new ScriptedBehaviour();
        SB.Name="Spin";
        SB.XML="DynamicSpin";
        ScriptedBehaviour.Property P=new ScriptedBehaviour.Property();
        P.Name="Spin Speed (Rev / Min)";
        P.Node="speed";
        P.Kind=ScriptedBehaviour.Property.Kinds.value;
        P.Value="5";
        P.Options="";
        SB.Properties.Add(P);
        P=new ScriptedBehaviour.Property();
        P.Name="Axis";
        P.Node="axis";
        P.Kind=ScriptedBehaviour.Property.Kinds.vector3;
        P.Value="0,0,1";
        P.Options="";
        SB.Properties.Add(P);
        P=new ScriptedBehaviour.Property();
        P.Name="Inverted";
        P.Node="invert";
        P.Kind=ScriptedBehaviour.Property.Kinds.boolean;
        P.Value="0";
        P.Options="";
        SB.Properties.Add(P);

        Behaviours.Add(SB);

        SB=new ScriptedBehaviour();
        SB.Name="Pivot";
        SB.XML="DynamicPivot";
        P=new ScriptedBehaviour.Property();
        P.Name="Amount (Degrees)";
        P.Node="amount";
        P.Kind=ScriptedBehaviour.Property.Kinds.value;
        P.Value="0";
        P.Options="";
        SB.Properties.Add(P);
        P=new ScriptedBehaviour.Property();
        P.Name="Axis";
        P.Node="axis";
        P.Kind=ScriptedBehaviour.Property.Kinds.vector3;
        P.Value="0,0,1";
        P.Options="";
        SB.Properties.Add(P);
        P=new ScriptedBehaviour.Property();
        P.Name="Inverted";
        P.Node="invert";
        P.Kind=ScriptedBehaviour.Property.Kinds.boolean;
        P.Value="0";
        P.Options="";
        SB.Properties.Add(P);

        Behaviours.Add(SB);

        SB=new ScriptedBehaviour();
        SB.Name="Light Up";
        SB.XML="DynamicLightup";
        P=new ScriptedBehaviour.Property();
        P.Name="Colour";
        P.Node="colour";
        P.Kind=ScriptedBehaviour.Property.Kinds.colour;
        P.Value="1,0,0,1";
        P.Options="";
        SB.Properties.Add(P);
        P=new ScriptedBehaviour.Property();
        P.Name="Flash Rate (flashes/sec)";
        P.Node="FlashRate";
        P.Kind=ScriptedBehaviour.Property.Kinds.value;
        P.Value="2";
        P.Options="";
        SB.Properties.Add(P);

        Behaviours.Add(SB);

        SB=new ScriptedBehaviour();
        SB.Name="Tint";
        SB.XML="DynamicTint";
        P=new ScriptedBehaviour.Property();
        P.Name="Colour A";
        P.Node="coloura";
        P.Kind=ScriptedBehaviour.Property.Kinds.colour;
        P.Value="0.75,1,0.75,1";
        P.Options="";
        SB.Properties.Add(P);
        P=new ScriptedBehaviour.Property();
        P.Name="Colour B";
        P.Node="colourb";
        P.Kind=ScriptedBehaviour.Property.Kinds.colour;
        P.Value="1,0.75,0.75,1";
        P.Options="";
        SB.Properties.Add(P);
        P=new ScriptedBehaviour.Property();
        P.Name="Flash Rate (flashes/sec)";
        P.Node="FlashRate";
        P.Kind=ScriptedBehaviour.Property.Kinds.value;
        P.Value="0";
        P.Options="";
        SB.Properties.Add(P);

        Behaviours.Add(SB);

        SB=new ScriptedBehaviour();
        SB.Name="Invisible";
        SB.XML="DynamicVisibility";

        // Invisible has no properties, so only its enabled state matters.
        Behaviours.Add(SB);

        SB=new ScriptedBehaviour();
        SB.Name="Add Text";
        SB.XML="DynamicText";
        P=new ScriptedBehaviour.Property();
        P.Name="Text";
        P.Node="text";
        P.Kind=ScriptedBehaviour.Property.Kinds.value;
        P.Value="";
        P.Options="";
        SB.Properties.Add(P);
        P=new ScriptedBehaviour.Property();
        P.Name="Offset";
        P.Node="offset";
        P.Kind=ScriptedBehaviour.Property.Kinds.vector3;
        P.Value="0,2,0";
        P.Options="";
        SB.Properties.Add(P);
        P=new ScriptedBehaviour.Property();
        P.Name="Size";
        P.Node="size";
        P.Kind=ScriptedBehaviour.Property.Kinds.vector3;
        P.Value="1,1,1";
        P.Options="";
        SB.Properties.Add(P);
        P=new ScriptedBehaviour.Property();
        P.Name="Text Colour";
        P.Node="color";
        P.Kind=ScriptedBehaviour.Property.Kinds.colour;
        P.Value="0,0,0,0.8";
        P.Options="";
        SB.Properties.Add(P);

        Behaviours.Add(SB);

        SB=new ScriptedBehaviour();
        SB.Name="Vibrate (Rotation)";
        SB.XML="DynamicVibrate";
        P=new ScriptedBehaviour.Property();
        P.Name="Magnitude";
        P.Node="amount";
        P.Kind=ScriptedBehaviour.Property.Kinds.value;
        P.Value="5";
        P.Options="";
        SB.Properties.Add(P);
        P=new ScriptedBehaviour.Property();
        P.Name="Speed (Reps / Min)";
        P.Node="speed";
        P.Kind=ScriptedBehaviour.Property.Kinds.value;
        P.Value="5";
        P.Options="";
        SB.Properties.Add(P);
        P=new ScriptedBehaviour.Property();
        P.Name="Max Speed (Reps / Min)";
        P.Node="maxspeed";
        P.Kind=ScriptedBehaviour.Property.Kinds.value;
        P.Value="10";
        P.Options="";
        SB.Properties.Add(P);
        P=new ScriptedBehaviour.Property();
        P.Name="Axis";
        P.Node="axis";
        P.Kind=ScriptedBehaviour.Property.Kinds.vector3;
        P.Value="0,0,1";
        P.Options="";
        SB.Properties.Add(P);

        Behaviours.Add(SB);

        SB=new ScriptedBehaviour();
        SB.Name="Vibrate (Position)";
        SB.XML="DynamicVibratePos";
        P=new ScriptedBehaviour.Property();
        P.Name="Magnitude";
        P.Node="amount";
        P.Kind=ScriptedBehaviour.Property.Kinds.value;
        P.Value="5";
        P.Options="";
        SB.Properties.Add(P);
        P=new ScriptedBehaviour.Property();
        P.Name="Speed (Reps / Min)";
        P.Node="speed";
        P.Kind=ScriptedBehaviour.Property.Kinds.value;
        P.Value="5";
        P.Options="";
        SB.Properties.Add(P);
        P=new ScriptedBehaviour.Property();
        P.Name="Max Speed (Reps / Min)";
        P.Node="maxspeed";
        P.Kind=ScriptedBehaviour.Property.Kinds.value;
        P.Value="10";
        P.Options="";
        SB.Properties.Add(P);
        P=new ScriptedBehaviour.Property();
        P.Name="Axis";
        P.Node="axis";
        P.Kind=ScriptedBehaviour.Property.Kinds.vector3;
        P.Value="0,0,1";
        P.Options="";
        SB.Properties.Add(P);

        Behaviours.Add(SB);

        SB=new ScriptedBehaviour();
        SB.Name="Animate (Analogue)";
        SB.XML="DynamicAnimate";
        P=new ScriptedBehaviour.Property();
        P.Name="Percentage";
        P.Node="amount";
        P.Kind=ScriptedBehaviour.Property.Kinds.value;
        P.Value="100";
        P.Options="";
        SB.Properties.Add(P);

        Behaviours.Add(SB);

        SB=new ScriptedBehaviour();
        SB.Name="Animate (Loop)";
        SB.XML="DynamicAnimateLoop";
        P=new ScriptedBehaviour.Property();
        P.Name="Percentage";
        // The Percentage label here fills the speed node, not amount.
        P.Node="speed";
        P.Kind=ScriptedBehaviour.Property.Kinds.value;
        P.Value="100";
        P.Options="";
        SB.Properties.Add(P);
        P=new ScriptedBehaviour.Property();
        P.Name="Max Speed";
        P.Node="maxspeed";
        P.Kind=ScriptedBehaviour.Property.Kinds.value;
        P.Value="1";
        P.Options="";
        SB.Properties.Add(P);

        Behaviours.Add(SB);

        SB=new ScriptedBehaviour();
        SB.Name="Animate (One Shot)";
        SB.XML="DynamicAnimateOneShot";
        P=new ScriptedBehaviour.Property();
        P.Name="Speed";
        P.Node="maxspeed";
        P.Kind=ScriptedBehaviour.Property.Kinds.value;
        P.Value="1";
        P.Options="";
        SB.Properties.Add(P);

        Behaviours.Add(SB);
    }

    /// <summary>
    /// One model part with its original local transform, its bound asset, the variables attached to
    /// it and its behaviour instances.
    /// </summary>
    public class PartBinding
    {
        public GameObject ModelPart = null;
        public Asset BoundTo = null;
        public Vector3 InitialScale;
        public Vector3 InitialPos;
        public Quaternion InitialRot;
        /// <summary>
        /// First marks the binding for Model3D itself; behaviours saved without appliesto belong to
        /// it.
        /// </summary>
        public bool First;  //Is this the very first one?

        /// <summary>
        /// Walks up to Model3D joining names with '/' and leaving the root out, so Model3D/Body/Arm
        /// gives "Body/Arm" and Model3D itself gives "". The part must sit below Model3D.
        /// </summary>
        string GetPathFromObject(Transform MP)
        {
            if (Model3D.transform == MP)
                return "";
            string s = GetPathFromObject(MP.transform.parent);
            if (s == "")
                return MP.name;
            else
                return s + "/" + MP.name;
        }

        public string GetPath()
        {
            return GetPathFromObject(ModelPart.transform);
        }


        public List<SharedVariable> Properties = new List<SharedVariable>();
        public List<ScriptedBehaviour> Behavours = new List<ScriptedBehaviour>();

    }

    /// <summary>
    /// Metadata for one data asset and its properties, ordered by Name through a culture-sensitive
    /// string comparison.
    /// </summary>
    public class Asset : IComparable<Asset>
    {
        public int ID;
        public string Name;

        public int CompareTo(Asset other)
        {
            return Name.CompareTo(other.Name);
        }

        public class Property
        {
            public int ID;
            public string Name;
            public StyleOption Style;
            public string Min;
            public string Max;
            public string Options;
            public int Origin;
            /// <summary>
            /// The SharedVariable created for this property; bindings and saving match variables to
            /// properties by reference to it.
            /// </summary>
            public SharedVariable Var = null;

            public enum StyleOption
            {   analogue,
                digital,
                text,
                enumeration
            };
        }

        public List<Property> Properties = new List<Property>();
    }


    /// <summary>
    /// Serves two roles. In Behaviours it is a template with labels, kinds and defaults. In a
    /// part's list it is an instance identified by XML and UID, whose properties hold saved values.
    /// </summary>
    public class ScriptedBehaviour
    {
        public string Name;
        public string XML;
        /// <summary>
        /// "1" means always on, and "0" means off and is dropped when saving. Bracketed text such
        /// as "[12]", "[!12]" or "[12|3]" ties the instance to a property value.
        /// </summary>
        public string Enabled="1";
        public Text EnableControl=null;
        public int UID;

        public class Property
        {
            public string Name;
            public string Node;
            public Kinds Kind;

            //Stored values and tweaken values
            public string Value;
            public string Options;
            public GameObject Control;
            /// <summary>
            /// Set only by AddNewInstance, to the ID of the analogue property being bound.
            /// </summary>
            public string BoundTo;

            public enum Kinds
            {
                value,
                boolean,
                selection,
                vector3,
                colour
            }
        }

        public List<Property> Properties = new List<Property>();
    }
	/// <summary>
	/// SharedVariable components created by the first LoadPropertyAdjustmentList call and found
	/// again later by their "Asset.Property" names.
	/// </summary>
	List<SharedVariable> Variables = new List<SharedVariable>();
	
	//Generated Objects
	List<DynamicBehaviour.Created> Applied = new List<DynamicBehaviour.Created>();
}
