using System.Collections;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.EventSystems;
using UnityEngine.Networking;

public class SearchUI : UITransition
{
    // Prefabs
    public GameObject ToDuplicate;              // Telltale result object to duplicate 
    public InputField SearchIn;                 // the InputField that we want to receive updates on to do the search
    public GameObject LightShaftPrefab;         // Light shaft to pin point the object.
    public Text SearchAction;                   // When we are searching and for results.
    private GameObject HighlightedObject;       // Current Highlighted Object 
    public GameObject RemoveSelectionButton;    // Button to dehlect the item.

    private bool SearchComplete;                // Flag for complete search Done
    private float STimer = -1f;                 // will hold a time value we use it to see if we waited long enough before starting a search

    private string ForAsset = "";               // ARDI ID for Asset we are processing.
	private bool Showing = true;                // Is this window open or not.
	private float ShowTimer = -1f;              // Times how long we have been executing code to show the search asset. Useful for animations before we jump to asset.
    private float ShowFieldTimer = -1f;         // Times when the input field needs to be re-activated after the window was shown.

    public bool CompareSearch = false;          // Whether we are searching for compare or normal search.
    public TimeControlUI TimeControl;           // For text searches where the time is the filter. Need to pass back when the text is, which is held by the TimeControl UI
    private bool NewLocationNeeded = false;     // If you select an asset to view in the builder whether you are missing 3D Model or Location Information
    private bool NewModelNeeded = false;        // this will prompt the user to create one.
    public PopupConfirm POC;
    public OptimisedEnvBuild Builder;       // We want to know if we are running in editor mode, thus allowing us to modify whereas before we weren't.
    
	private float OffsetX;

    // The SearchID acts as a locking system for code execution. If we are searching we want to make sure we are seaching for the most up to date
    // text input into the search form, so we use the SearchID to easily validate that the doc returned contains the right search

	private Guid SearchID;

    private string LastSearch = "";             // Keep a cache what we last searched otherwise we will keep searching until the user changes input.

    [System.Serializable]
    public class ScanDetail {
        public string Name;                     // Holds the name of the item we are searching.
        public int AssetID;                     // Holds the ID we queried the ARDI server for
    }
    
    public static List<ScanDetail> Scans = new List<ScanDetail>();     // This static list holds all the Asset ID's of the assets we have previously selected in the scene.
    // This can then be used to find our way back through our list of selections to for instance hide them again for the performance benefit, whilst knowing what has previously
    // been selected.

    private void Start () {
        ToDuplicate.SetActive(false);                                                       // Make sure the template to the telltale objects isn't available in the list to be clicked accidentally.
        
        if(RemoveSelectionButton != null && VRCameraState.VREnabled == true ) {             // In VR we want the button to remove any current selection and go back to default view.
            RemoveSelectionButton.SetActive(true);
        }
    }

    public void Updated() {
        if(VRCameraState.VREnabled == true && VRUIPanel.GetPanelState() == VRUIPanel.PanelState.Open) {
                SearchIn = VRUIPanel.GetTargetInputField();                             // Input order may not be correct, under investigation.
        }

        if(SearchIn != null) {
            SetSearch(SearchIn.text);
        }
    }

    public void SetSearch(string S) {                                                       // Called from the VRUIPanel when the search changes.
        string Current = SearchIn.text;                                                     // Get the current text in the field we are monitoring and store in Current

        STimer = Time.time;                                         // Start the search timer. For timing purposes, to give the user a chance to type first to make the search faster rather than two api calls right away.
    }

    private void ClearList() {                                              // The search list is broken down into two types. (Objects) List of Assets and (Types) Searches. This function will empty
                                                                            // both options so the user only sees the latest option.
        ToDuplicate.SetActive(false);
        Transform ToList = ToDuplicate.transform.parent;
        for(int i = 0; i < ToList.childCount; i++) {
                if(ToList.GetChild(i).gameObject != ToDuplicate) {           // if they are not the template base option we want to remove them otherwise we can't search properly and we see the listing we don't want to see.
                    Destroy(ToList.GetChild(i).gameObject);
                }
        }
    }

    private void RefreshList(XmlNodeList Lst) {
        List<string> SearchTypes = new List<string>();                      // Holds a list of possible searches we want to advertise.
        ToDuplicate.SetActive(false);                                       // Ensure model base is not shown.
        
        RectTransform TR = ToDuplicate.GetComponent<RectTransform>();

        var Y = 0f;                                                         // Rectangle size/shape for element in the list.
        var X = 10f;                                                        // We position the elements up the left so out X position remains constant
        Vector2 RectTrans = Vector2.zero;                                   // apart from offset because element 1 may not be at the far left of the talk so we can move the panel and it'll still align correctly.

        // Every element gets the same size as the template.
        RectTransform MyRT = ToDuplicate.GetComponent<RectTransform>();     
        RectTrans = MyRT.sizeDelta;
      
        Transform ToList = ToDuplicate.transform.parent;
        for(int i = 0; i < ToList.childCount; i++) {                        // First we will delete all the old items.
                if(ToList.GetChild(i).gameObject != ToDuplicate) {          // But not the original template otherwise the next time we search it won't be there.
                    Destroy(ToList.GetChild(i).gameObject);
                }
        }

        if(Lst.Count == 0) {
            SearchAction.gameObject.SetActive(true);                        // If there is no reult there wont be an event to trigger, ergo no opportunity to see that we did search perhaps found nothing than forgot we were searching in the first place.
            SearchAction.text = "No Results Found";
        } else {
            SearchAction.gameObject.SetActive(false);                       // Hide the search information as we are returning the results.
            SearchAction.text = "Searching For Asset(s)...";
        }

        // Build the list of Telltale objects
        foreach(XmlNode N in Lst) {
            GameObject Inst = Instantiate(ToDuplicate);                             // Make a new duplicate of the template ready to add our item.
            Inst.transform.SetParent(ToDuplicate.transform.parent, false);          // Make sure we set the correct position and parent this object.

            RectTransform RT = Inst.GetComponent<RectTransform>();                  // We need to modify the rectangle and set its position appropriately.
            RT.anchoredPosition = new Vector2(X, Y);
            RT.sizeDelta = RectTrans;

            if(N.Attributes["type"] != null && N.Attributes["type"].Value == "type") {      // We also want to build a list of possible searches, so this bit handles the addition of them
                string TypeOption = N.InnerText + " (Type)";
                if(SearchTypes.Contains(TypeOption) == false) {                             // To ensure we don't provide multiple search options.
                    SearchTypes.Add(TypeOption);
                }
            }

            for(int i = 0; i < Inst.transform.childCount; i++) {                    // See which objects are available in this new instance.
                if(Inst.transform.GetChild(i).gameObject.name != "FullName") {      // Anything but the full name gets the full name of the asset without the asset name on the end.
                    try {
                        string tName = N.Attributes["fullname"].Value;
                        tName = tName.Substring(0, tName.Length - N.InnerText.Length);       // Take off the last item, which will be the name.

                        // If it is too long we go back through the words and only add where we can keep it below 60 characters
                        if(tName.Length > 60) {
                            string[] tparts = tName.Split(' ');
                            tName = tparts[tparts.Length - 1];
                            for(int j = tparts.Length - 2; j >= 0; j--) {
                                string tc = tparts[j] + " " + tName;
                                if(tc.Length > 60) {
                                    break;
                                }
                                tName = tc;
                            }
                        }

                        Inst.transform.GetChild(i).gameObject.GetComponent<Text>().text = tName;
                    } catch(Exception) {
                    }
                } else {
                    Inst.transform.GetChild(i).gameObject.GetComponent<Text>().text = N.InnerText;          // The full name element shows the asset name.
                }
            }

            Inst.GetComponent<UISearchButton>().ID = N.Attributes["id"].Value;          // This will hold the id of the value.

            Inst.SetActive(true);           // Activate this item.

            Y = Y - 45;                     // Updat our state for the following element.
        }

        // Now lets show the searches to dig into.

        foreach(string S in SearchTypes) {
                GameObject Inst = Instantiate(ToDuplicate);                     // Same kind of setup as above.
                Inst.transform.SetParent(ToDuplicate.transform.parent, false);

                RectTransform RT = Inst.GetComponent<RectTransform>();
                RT.anchoredPosition = new Vector2(X, Y);
                RT.sizeDelta = RectTrans;

                for(int i = 0; i < Inst.transform.childCount; i++) {                // Every text element of the type search shows the search name.
                    if(Inst.transform.GetChild(i).gameObject.name != "FullName") {
                        try {
                            string tName = S;
                            Inst.transform.GetChild(i).gameObject.GetComponent<Text>().text = tName;
                        } catch(Exception e ) {
                                Debug.LogError("Exception with FullName: "+e.Message);
                        }
                    } else {                                                           // Set the fullname.
                        Inst.transform.GetChild(i).gameObject.GetComponent<Text>().text = S;
                    }
                }

                UISearchButton Search = Inst.GetComponent<UISearchButton>();            // We have to set the id to the same so that when we search for the item we can match up the name, and use that (see below) to set it to type search rather
                Search.ID = S.Replace(" (Type)", "");                                   // than asset search.
                Search.Style = UISearchButton.HitType.type;

                Inst.SetActive(true);           // Set the item active so that the user can see it if displayed in Unity.

                Y = Y - 45;                     // Increase our helper so we go to the next row.
        }

        // Update the size of the scrollable content so that it covers all the rows, but is never smaller than the scroll rectangle itself.

        GameObject SRect = GetTemplateObject(gameObject, "ScrollRect");
        RectTransform ScrollRT = SRect.GetComponent<RectTransform>();

        ScrollRect SR = SRect.GetComponent<ScrollRect>();

        float YY = -Y;                                                  // Total height of all the rows.

        if(YY < ScrollRT.sizeDelta.y) {
            YY = ScrollRT.sizeDelta.y;
        }
        ScrollRT = GetTemplateObject(gameObject, "Content").GetComponent<RectTransform>();
        ScrollRT.sizeDelta = new Vector2(0,YY);                           // Applied SizeDelta.

        ((RectTransform)ToDuplicate.transform.parent.parent).GetComponent<ScrollRect>().verticalNormalizedPosition = 1f;        // Jump back to the top of the list.
        SearchIn.Select();                                                                                                      // Pop up the keyboard again and activate the input field.
        SearchIn.ActivateInputField();

        if(VRCameraState.VREnabled == true && VRUIPanel.GetPanelState() == VRUIPanel.PanelState.Open) {                      // Update the VR Panel to ensure the selectbale items match the search results otherwise, in VR, you see a false list which is also clickable.
            VRUIPanel.Refresh();
        }
    }

    private GameObject GetTemplateObject(GameObject Base, string Name) {
        // Check Current First 
        for(int i = 0; i < Base.transform.childCount; i++) {                // Loop through each child to find the gameobject with the name we want.
            if(Base.transform.GetChild(i).gameObject.name == Name) {
                return Base.transform.GetChild(i).gameObject;
            }
        }

        // Check Children
        for(int i = 0; i < Base.transform.childCount; i++) {                // Loop twice so the direct children are found before we go deeper.
            GameObject O = Base.transform.GetChild(i).gameObject;
            GameObject RO = GetTemplateObject(O, Name);
            if(RO != null) {
                return RO;
            }
        }

        return null;
    }

    public void FindAsset(string ID, string FullName = "") {
        // Set the compare related settings, say that we are no longer searching for a time compare, set the compare status for that asset on the ARDIServer and go back to the search widget.
		if(CompareSearch == true) {
                CompareSearch = false;
                TimeControl.WhenAssetName = FullName;
                TimeControl.CompareWhenAsset(ID);
				ToggleSet.ToggleScreen("Search");
				
				return;
		}

        // First we'll find this asset
        // This only works because we are assuming that ARDI ID and the Content ID are the same.
        int ID2 = int.Parse(ID);
        foreach(Identity I in FindObjectsOfType<Identity>()) {

            if(I.ARDIID == ID2) {                                                           // Skip anything we do not recognise
                    
                    // Find the VEMouseUI for the camera and tell is that we are wanting to set "Values" property screen after jumping to the new asset.
                    // Select must come first
                    if(VRCameraState.VREnabled == false) {
                        VEMouseUI MUI = Camera.main.GetComponent<VEMouseUI>();
                        MUI.SearchIngForAsset = true;
                        MUI.Select(I.gameObject, "Values", true);

                        scriptperspective.Standalone(I.gameObject, "auto");
                    } else {    // VR has a different need, just highlight using a light-shaft prefab.
                        if(HighlightedObject != null) {
                            Destroy(HighlightedObject);
                        }
                        HighlightedObject = Instantiate(LightShaftPrefab);
                        HighlightedObject.transform.position = I.transform.position;
                        HighlightedObject.GetComponent<LightShaft>().TargetObject = I.gameObject;
                    }

                    // Lock the camera to the asset

                    PerspectiveUI PUI;

                    PUI = Camera.main.GetComponent<ControlledBy>().Obj.GetComponent<PerspectiveUI>();

                    PUI.LockCameraToAsset(I.gameObject);

                    // Toggle to the Search page.
                    ToggleSet TSet = transform.parent.gameObject.GetComponent<ToggleSet>();
                    TSet.ToggleTo("Search");
                    return;
            }
        }

        Debug.LogWarning("Unable To Find Asset with ID# " + ID);			// Occasionaly it has been found, possibly because we are not waiting for the scene to load.

        // Lets go and see if the current asset has enough information for use to use, if not we'd like the chance of getting the user to enter the remaining data for us.
        StartCoroutine(ValidateAssetID(ID));
    }

    private IEnumerator ValidateAssetID(string ID) {		// Format Example - Original URL + "/api/getvedetail?onlyid=" + ID;
        ARDIServer Server = null;
        
        Server = DataCore.GetCore().GetComponent<ARDIServer>();

		String URL = "onlyid="+ID;
        
        WWW SWWW = new WWW(Server.Sign(Server.FullURL + "/api/getvedetail?" + URL));  // onlyid=xxx only returns the asset rather than all the children as well, faster load
        Debug.Log("Accessing " + Server.FullURL + "/api.getvedetail?" +URL);
		yield return SWWW;

        if (string.IsNullOrEmpty(SWWW.error)) {
                XmlDocument XDoc = new XmlDocument();
                XDoc.XmlResolver = null;
                try {
                    XDoc.LoadXml(SWWW.text);                    // Parse the API File.
                    XmlNode RetrievedAsset = XDoc.GetElementsByTagName("asset")[0];	// There is always one, there should be because otherwise we wouldn't have a return response if there wasn't anything to get.
                    
                    NewModelNeeded = false;										// Set our checking flags to false.
                    NewLocationNeeded = false;

                    Debug.Log("Found Asset With Insufficient Information..."+ RetrievedAsset.Attributes["name"].Value + " / " + RetrievedAsset.Attributes["id"].Value);

                    if (RetrievedAsset.Attributes["position"].Value == "")                          // is there a position? Are there and G-Cords
                        NewLocationNeeded = true;

                    if (RetrievedAsset.Attributes.GetNamedItem("model") == null)                    // Is there a 3D Model attached.
                        NewModelNeeded = true;

                    string Hm = "Would you like to set the";
                    if (NewLocationNeeded == true && NewModelNeeded == true) {                      // Let's create a nice Popup message for the user depending on what is missing.
                        Hm += " location or 3D model";
                    } else if (NewLocationNeeded == true) {
                        Hm += " location";
                    } else {
                        Hm += " 3D Model";
                    }
                    Hm += " via the ARDI web interface?";
                    
                    POC.PopupAt(20f, 20f, PopupConfirm.AppearOnSide.right, this.transform.GetChild(0).gameObject, Hm);   // get it open, to the right of our UIWindow.
                    POC.ClickHandler += HandlePopupClick;

                    ForAsset = RetrievedAsset.Attributes["id"].Value;       // Set the asset so that we know which one we need to edit if the user chooses to click the confirm button.

                } catch(XmlException e) {
                    Debug.LogError("XML Parsing Error: " + e.Message);
                    Debug.Log(SWWW.text);
                }
        }
    }

    // The handle for the response of our popup from validate above. Either we want to open the URL to edit the detail, or not, in which case there is nothing to do.
    // The URL will open the client web browser and go to the ARDI Web App where the user can set the missing details.

    void HandlePopupClick(PopupConfirm.Result Res) {
        if(Res == PopupConfirm.Result.yes) {
            Application.OpenURL(DataCore.GetCore().GetComponent<ARDIServer>().FullURL + "/detail/" + ForAsset);
        }
    }

    public void HighlightAsset( string ID ) {     // This function is only used when a previous selection has been found so that the user can see where both objects are.
        Debug.Log("Trying To Find ARDI ID " + ID);
        int ID2 = int.Parse(ID);
        foreach(Identity I in FindObjectsOfType<Identity>()) {
            if(I.ARDIID == ID2 && I.Secondary == false) {               // Check ARDI ID, and check it isn't a reference to the actual asset.
                        Camera.main.GetComponent<VEMouseUI>().Select(I.gameObject, "Values", true);
            }
        }
    }

    // Fade Ins and Outs for the widget (UI Transition)

    protected override void UIIn() {
        
        OrbitalCamera CC = FindObjectOfType<OrbitalCamera>();
        if(CC != null) {
            CC.KeyboardPitchYaw = false;
        }

        EventSystem.current.SetSelectedGameObject(SearchIn.gameObject, null);
        SearchIn.Select();
        SearchIn.ActivateInputField();

        base.UIIn();

        SearchIn.Select();
        SearchIn.ActivateInputField();
        ShowFieldTimer = Time.time;
        
    }

    protected override void UIRestore() {

        EventSystem.current.SetSelectedGameObject(SearchIn.gameObject, null);
        
        SearchIn.Select();
        SearchIn.ActivateInputField();

        base.UIRestore();
        SearchIn.Select();
        SearchIn.ActivateInputField();
        ShowFieldTimer = Time.time;        
    }

    // Functions to support button for closing/minimising (UI Window fixed to browser.)

    public void CloseBrowser() {
        if(TimeControl.CompareWhen == true && TimeControl.CompareWhen == true) { // Look out for the acquisition for comparison, if the user says perhaps it's not the object we want and come this way they won't be able to use the comparison checkboxes.
            if(TimeControl.CompareAsset == "" || TimeControl.CompareProperty == "" || TimeControl.CompareValue == "" ) {
                Animator AAA = TimeControl.GetComponent<Animator>();
                if(AAA != null) {
                    AAA.SetBool("ComparisonOpen", false);
                }
            }
        }

        OrbitalCamera CC = FindObjectOfType<OrbitalCamera>();
        if(CC != null) {
            CC.KeyboardPitchYaw = true;
        }

        CloseUI();
    }

    // The next set of functions are related to the Scan list.
    public static void RegisterScan(string Name, int AssetID) {
        for(int i = 0; i < Scans.Count; i++) {                  // Check if asset is already scanned, if it is move it to the list end.
            if(Scans[i].AssetID == AssetID) {
                var TS = Scans[i];
                Scans.RemoveAt(i);
                Scans.Add(TS);
                return;
            }
        }

        // If not add it
        ScanDetail SD = new ScanDetail();
        SD.AssetID = AssetID;
        SD.Name = Name;
        Scans.Add(SD);
    }

    public int GetLastScan() {
        if (Scans.Count == 0) {
            return -1;          // -1 means nothing in the list.
        }
        return Scans[Scans.Count - 1].AssetID;
    }

    public string GetLastName() {
        if (Scans.Count == 0)
            return "";
        return Scans[Scans.Count - 1].Name;
    }

    private void Register(string Name, int AssetID) {
        for(int i = 0; i < Scans.Count; i++) {
            if(Scans[i].AssetID == AssetID) {
                var TS = Scans[i];
                Scans.RemoveAt(i);
                Scans.Add(TS);
                return;
            }
        }

        ScanDetail SD = new ScanDetail();
        SD.AssetID = AssetID;
        SD.Name = Name;
        Scans.Add(SD);
    }

    private IEnumerator SearchForIt(string For) {       // Execute the search for the text using the ARDI api
        // We do not need to search unless something is entered into the box, and if there are more than monitored characters entered, we'll try and run the following 
        // API search. The example URL is shown in the comment below

        // original URL +"/api/search/?types=1&q=" + For;
        bool Go = true;

        For = For.Trim();
        if( For == "" ) {
            Go = false;
        }
        if(For.Length < 3 ) {
            Go = false;
        }

        if(For.Length == 2) {                                   // If we have a length of 2 characters lets check the number isn't too large. Too large will results in too many results. In reality, if
                                                                // we have the wrong length, when we search too soon after typing a third character our results could also be affected.
            try { 
                if( int.Parse(For) > 9) {                       // Interpret the 2 characters as a number, if it's greater than 9, i.e. not a single digit, we should search because the result will be smaller.
                    Go = true;
                }
            } catch {}
        }

        if(Go == true) {
            ClearList();                                         // Empty the list of whatever it currently holds.

             SearchAction.gameObject.SetActive(true);             // Tell the user the action is in progress. They may have a large dataset on a slow connection so if nothing pops up, before we had no knowledge if we were searching or not.
             SearchAction.text = "Searching For Asset(s)...";

            SearchID = Guid.NewGuid();                          // Regenerate the SearchID so we have some context, if the user changes the input we don't want to use an older search doc response.
            var MySearchID = SearchID;

            ARDIServer Server = null;

            Server = DataCore.GetCore().GetComponent<ARDIServer>();

            var Fm = "q=" + For;

            List<IMultipartFormSection> Form = new List<IMultipartFormSection>();
            WWWForm PostDets = new WWWForm();                                                   // We use a form to get argument passing to work from Unity.
            PostDets.AddField("types","1");
            PostDets.AddField("qid", SearchID.ToString());
            PostDets.AddField("q", For);

            Server.SignPost( Server.FullURL + "/api/search", PostDets);

            UnityWebRequest www = UnityWebRequest.Post(Server.FullURL + "/api/search", PostDets);

            Debug.Log("Accessing " + Server.FullURL + "/api/search?" + Fm + "&types=1");

            yield return www.SendWebRequest();

            if (string.IsNullOrEmpty(www.error)) {
                XmlDocument XDoc = new XmlDocument();
                XDoc.XmlResolver = null;

                try {
                    if(SearchID == MySearchID) {
                        XDoc.LoadXml(www.downloadHandler.text);
                    }
                } catch(XmlException e) {
                    Debug.LogError("XML Parsing Error: " + e.Message);
                    Debug.Log(www.downloadHandler.text);

                    SearchAction.gameObject.SetActive(true);             // Tell the user the search failed.
                    SearchAction.text = "Search Error";
                }

                XmlNodeList Lst = XDoc.GetElementsByTagName("result");

                XmlNodeList QID = XDoc.GetElementsByTagName("qid");

                // Check the QID, there is a delay with Unity and it sometimes can take a while to return a file, this ensures we are using these results fo the latest search.
                try {
                    if(QID.Count > 0) {
                        Debug.Log("Checking ID: " + SearchID.ToString() + " against "+QID[0].InnerText);
                        if(SearchID.ToString() == QID[0].InnerText )  { // Correct One?
                            RefreshList(Lst);
                            yield break;
                        }
                    } else {
                        Debug.Log("Checking ID: " + SearchID.ToString() + " against "+MySearchID.ToString());
                        if(SearchID == MySearchID) {
                            RefreshList(Lst);
                        }
                    }
                } catch {
                    RefreshList(Lst);
                }
            }
        }
    }

    private void Update() {             // Try and only search when the user searches, otherwise we are only doign it periodically, rather than when the user asks for it.
        if(STimer != -1f) {              // Time to Search! We waited long enough.
            if(Time.time - STimer > 0.35f) {
                string Current = SearchIn.text;

                if(Current != LastSearch) {
                    LastSearch = Current;
                    StartCoroutine(SearchForIt(Current));      // Start the Coroutine/Delegate to Download the File
                    STimer = -1;
                }
            }
        }

        // There is a bug with unity, mostly for VR that means we need to nudge the field sometimes so that the user can type. Unity forgets that you're trying to type. The delay may be necessary to allow for animation to display from the search.
        if(ShowFieldTimer != -1f && (ShowFieldTimer + 0.5f) < Time.time ) {
            SearchIn.Select();                                                      // Highlight next field.
            SearchIn.DeactivateInputField();                                        // Remove input field activation so we can reactivate.
            SearchIn.ActivateInputField();                                          // Make it available so we can write into it.
            ShowFieldTimer = -1f;
        }
    }

    public void Deslect() {                                         // Remove any lights we made to point out an object that was previously selected, from a previous search
            if(HighlightedObject != null) {
                Destroy(HighlightedObject);
            }
    }
}
