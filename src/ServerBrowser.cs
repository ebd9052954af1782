using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Lists the saved servers as a sorted, scrollable column of server and delete buttons, and keeps
/// them in PlayerPrefs between runs.
/// </summary>
public class ServerBrowser : UITransition
{
    public GameObject AddServerUI;          // Holds the interface we use for when we add a new server address to the program.
    public ConnectionDetails StatusUI;      // Shows the status of the connection.

    public List<GameObject> SubScreens;     // A List of all the UI sub-screens to this one tat must ALL be closed before we continue and return to a previous by deactivating our UI Transition script.

    public GameObject ServerList;       // We store the servers in a list to be retrieved later on for this program when it is loaded and we need to present the counties we have previously connected to.
    public GameObject ServerButton;     // When adding to the array (actually a List) we add clonse of previous servers before they have been renamed.
                                        // We also store the last connection in the same list. Determined by "index" Perhaps a better solution would be a Dictionary.
    public GameObject DeleteButton;     // Amend the Unity Interface Element for deleting buttons from the list.
    public GameObject AddButton;        // When clicked we start the balk server var that allows us to search for ARDI maps throughout the world wide web.

    public OptionsPage ConfigWindow;    // The options window that can be toggled from here.

    public bool IntroScene;             // The ARDI Navigator has two options, the Main Scene and Intro Scene. When we start up we want to use the Intro scene if we have never selected anything this time around.

    private string[] RecentAddresses;   // Holds the recent addreses we used to query content from, we keep these so the user doesn't have to add all of them every time.

    public void QuitApp() {
        Application.Quit();             // For Mobile
    }

    private void Start() {
            // Instantiate copies the active state, so clones of these templates start inactive and
            // are only shown once their text and URL have been set.
            ServerButton.SetActive(false);  // We don't want to those that we are using as templates to be visible in the list, because then we get that same one renamed when we add the next server.
            DeleteButton.SetActive(false);
            
            RefreshList();
    }

    public void ToggleConfig() {
        if(ConfigWindow.gameObject.activeSelf == true) {
                ConfigWindow.gameObject.SetActive( false);
        } else {
            ConfigWindow.gameObject.SetActive(true);
        }
    }

    // Some URLs can be stored like 127.0.0.1:80/ so we don't really want that, looks ugly, so a simple find and replace works here, catches both ports I have typed in before.

    string CleanAddress(string s) {
        return s.Replace(":80","").Replace(":443","");
    }

    // Not really used anymore I don't think.
    string SpecificName( string nm, string url) {
        return nm + " ( " + url+ " )";        // nm is the human-readable name of the server
    }

    public void RefreshList() {
        Debug.Log("Refreshing List...");

        if( ConnectionDetails.GetMessage() == "Connection Cancelled" ) {     // When we do not open a file we put out this message to itform the user what has happened.
            ConnectionDetails.SetMessage(""); // Empty it so that the UI pnces 'Connect'
        }

        // The count is stored as a string, and int.Parse throws if it ever holds anything but an
        // integer. Entries live under keys "AddressList0" up to the count minus one, each as "url"
        // or "url|name".
        int NumberOfNames = int.Parse(PlayerPrefs.GetString("ServerNameCount", "0"));       // Get all the saved server addresses we have been to before.

        if(NumberOfNames == 0) {
            RecentAddresses = null;
        } else {
            RecentAddresses = new string[NumberOfNames];
        }
        Debug.Log("There are " + NumberOfNames + " Server Names!");
        int Itter = 0;
        // An entry is dropped when its whole stored string equals the address part (the text
        // before '|') of an entry kept earlier, either as stored or with ":80" removed. The first
        // occurrence always wins, and kept entries are packed to the front, so any null slots sit
        // at the end of the array.
        for(int x = 0; x <NumberOfNames;x++) {                                              // Clean up the list, we may have added the same item multiple times, the program checks for this but for some reason it still adds them, so this removes all but the original ones
            string PlayerPref = PlayerPrefs.GetString("AddressList"+x, "");

            bool Skip = false;
            // RecentAddresses is only null when NumberOfNames is 0, and then this loop never runs,
            // so the foreach never sees null.
            foreach(string ReCheck in RecentAddresses) {
                if(ReCheck != null) {
                        string[] PartsReCheck = ReCheck.Split(new char[] {'|'});
                        string ToCheck = PartsReCheck[0];
                        if(PlayerPref == ToCheck) {
                                Skip = true;
                                break;
                        }
                        if(ToCheck.Replace(":80", "") == PlayerPref) {
                            Skip = true;
                            break;
                        }
                }
            }

            if(Skip == false) {
                RecentAddresses[Itter] = PlayerPref;
                Itter = Itter + 1;
            }
        }

        // Only the first Itter keys are rewritten. Keys from Itter upward stay in PlayerPrefs but
        // are never read again, because every loop is bounded by ServerNameCount.
        if(Itter != NumberOfNames) {                // write the cleaned server list back.
            PlayerPrefs.SetString("ServerNameCount", Itter.ToString());
            for(int x = 0; x < Itter;x++) {
                PlayerPrefs.SetString("AddressList"+x, RecentAddresses[x]);
            }
        }

        for(int s = ServerList.transform.childCount - 1; s >= 0 ; s--) {                            // Destroy all the Objects so they can be remade with new information. We have to go backwards has we destroy it otherwise it continues to exist and still has a parent, just Unity
            GameObject TransObj = ServerList.transform.GetChild(s).gameObject;                      // hasn't destroyed it fully yet. But we will lose our place if we try to walk forwards.
            // The two templates are children of ServerList and must survive, since every row is
            // cloned from them.
            if(TransObj != ServerButton && TransObj != DeleteButton) {
                Destroy(TransObj);
            }
        }

        RectTransform RTServer = ServerButton.GetComponent<RectTransform>();
            RectTransform RTDelete = DeleteButton.GetComponent<RectTransform>();
        float ItemCount = 0f;

        if(RecentAddresses != null) {                                                               // Lets work with the list of server addresses we have been to before.
            // SortedAddresses is a field reused on every refresh, so it has to be emptied first or
            // earlier rows would appear again.
            SortedAddresses.Clear();                                                                // Holds the collection of Recent Addresses in a class for sorting later on.        
            
            int I = -1;
            foreach(string Add in RecentAddresses) {                                                // Add URLs th have been to prviously in alphabetical order. Sort on Name:
                I++;
                if(Add == null) {                                                                   // Duplicates removed above leave empty slots at the end.
                    continue;
                }
                string[] Adds = Add.Split( new char[] {'|'});

                string S = Adds[0];

                if(Adds.Length > 1 && Adds[1] != "") {                                              // I believe there is now a few versions of the list. We didn't want to break support, but necessarily wanted to display the URL too.
                    S = Adds[1];                                                                    // The Name we use is separated by | characters in the recent addresses, this is here to make sure the name is present and removed from the URL to the server.
                    string AddressPart = Adds[0];

                    int CutAt = AddressPart.IndexOf("/s/");
                    if (CutAt != -1) {
                        AddressPart = AddressPart.Substring(0, CutAt);
                    }

                    CutAt = AddressPart.IndexOf("@");
                    if (CutAt != -1) {
                        AddressPart.Substring(0, CutAt);
                        AddressPart = AddressPart.Substring(CutAt+1);
                    }

                    S = S + " ( " + AddressPart + " )";
                }

                SortedAddress SD = new SortedAddress();
                // Index is the position among the kept entries. Nulls only trail, so it matches
                // the AddressList key the entry now lives under.
                SD.Index = I;
                SD.Name = S;
                SD.URL = Adds[0];
                SortedAddresses.Add(SD);                // And add the address to the interim list we will store this away for future use.
            }
            SortedAddresses.Sort();

            foreach(SortedAddress SSD in SortedAddresses) {
                    string Add = SSD.Name;
                    string ServerURL = SSD.URL;
                    GameObject Inst = Instantiate(ServerButton);                            // Create a new instance for the Server Button and restore it to the list with the correct name.
                    GameObject Inst2 = Instantiate(DeleteButton);                           // Create a new Delete Instance for the delete button.

                    Inst.transform.SetParent(ServerList.transform, false);
                    Inst2.transform.SetParent(ServerList.transform, false);

                    RectTransform RTB = Inst.GetComponent<RectTransform>();

                    // CleanAddress only changes the visible label; the button keeps the full URL
                    // with its port.
                    RTB.transform.GetChild(0).gameObject.GetComponent<Text>().text = CleanAddress(Add);
                    RTB.GetComponent<UIServerButton>().ServerURL = ServerURL;


                    Inst.SetActive(true);

                    RectTransform RT = Inst2.GetComponent<RectTransform>();        // We adskust the size of the DeleteButton so it remains the same height, or taller if we need it to be.
                    Inst2.GetComponent<UIServerButton>().ServerURL = ServerURL;

                    Inst2.SetActive(true);
                    

                    // Each row steps down by the delete button's height plus 2. With a 44-unit
                    // button the step is 46, so the third row (ItemCount 2) sits 92 below the
                    // template position, while the first row keeps the template position.
                    float Pos = RT.sizeDelta.y + 2;

                    if(ItemCount != 0) {                                                            // Offset the position, all new items are added to the top of their parent, so we need to verticallt slide them into position.
                        Inst.transform.localPosition = new Vector3(0f, -ItemCount * (Pos + 0), 0f) + Inst.transform.localPosition;
                        Inst2.transform.localPosition = new Vector3(0f, -ItemCount * (Pos+0),0f) + Inst2.transform.localPosition;
                    }

                    ItemCount++;
            }
        }
        
        if(ItemCount > 4) {                                                                     // The UI is olny able to show 4 rows at a game, so we need to offset the parent if we want a scrollable list.
            // Only rows beyond the fourth add height, at a fixed 46 each, so 6 rows give a content
            // height of (6 - 4) * 46 = 92.
            ServerList.GetComponent<RectTransform>().sizeDelta = new Vector2(0, (ItemCount -4) * 46);   // Scroolable ex-4 rows I believe.
            // A normalized position of 1 is the top of a ScrollRect, so the first rows in sort
            // order are shown.
            ServerList.transform.parent.GetComponent<ScrollRect>().verticalNormalizedPosition = 1f;             // Shown from 0, we want 0 to 4 to be shown, so the user is shown the latest item first.
        }
        
        if(VRCameraState.Style != VRCameraState.VRStyle.none) {
                VRUIPanel.RefreshServerList();
        }
    }

    /// <summary>
    /// Renames stored entries that match Address, or appends a new entry when none does.
    /// </summary>
    public void NameServer(string Address, string Name) {           // When we are given a human-readable name for the server we add it as a go

        
        Debug.Log("Setting Server Name For " + Address + " to " + Name);

        int NumberOfNames = int.Parse(PlayerPrefs.GetString("ServerNameCount", "0"));
        Debug.Log("There are " + NumberOfNames + " Server Names!");

        // The lookahead removes ":80" only when no digit follows, so "host:80/x" becomes "host/x"
        // while "host:8080" is left alone.
        Address = Regex.Replace(Address, @":80(?!\d)", "");

        bool Processed = false;
        for(int x = 0; x < NumberOfNames; x++) {                                            // Cycle through each server name to see if it has been previously entered.
            string TheAdd = PlayerPrefs.GetString("AddressList"+x,"");
            string[] Parts = TheAdd.Split(new char[] {'|'});

            // Every matching entry is renamed, not only the first, and the URL part is kept as
            // stored.
            if(Parts[0] == Address) {                                                       // If this is the one they want, set the name from <server-per-session> to <human-readable-name>.
                    PlayerPrefs.SetString("AddressList"+x, Parts[0] + "|" + Name);  // we Split and set it back because we want to keep the old 'clean' address.
                    Processed = true;
            }

            // An entry whose name part equals Address is also rewritten. If both checks hit the
            // same entry, the second write stores the same value.
            if(Parts.Length > 1 && Parts[1] == Address) {                                   // Very old tech where we needed to store the info with a |Newname but still some backwards compatibility if that's the style that didn't get re-entered and set properly.
                PlayerPrefs.SetString("AddressList"+x, Parts[0] + "|" + Name);
                Processed = true;
            }
        }

        if(Processed == false) {                                                            // OK if we haven't succeeded in rewriting the name already, then let's add it.
            // Existing entries are read back and rewritten unchanged, the new "Address|Name" entry
            // is appended at index NumberOfNames, and the count goes up by one.
            string[] New = new string[NumberOfNames + 1];
            for(int x = 0; x < NumberOfNames; x++) {
                New[x] = PlayerPrefs.GetString("AddressList" + x, "");
            }
            New[NumberOfNames] = Address + "|"+Name;

            RecentAddresses = New;
            PlayerPrefs.SetString("ServerNameCount", RecentAddresses.Length.ToString());
            for(int x = 0; x < RecentAddresses.Length; x++) {
                PlayerPrefs.SetString("AddressList"+x, RecentAddresses[x]);
            }
        }
    }

    protected override  void UIIn() {                                                // Called from UITransition on load of the first display.
		// The list is rebuilt before the base transition runs, so it is current when the screen
		// appears.
		RefreshList();                                                              // Make sure we update the list with the latest items.

		base.UIIn();
	}

    protected override void UIRestore() {                                                   // Called from UITransition on goijng back from a subscreeen.
        Debug.Log("Restoring!");
		RefreshList();                                                                      // Make sure tis is iupdated.

		base.UIRestore();
	}

    public void CloseBrowser() {                                                           // Call back to peform the close of this UI to go back to whatever was used before.
		CloseUI();
	}

    public void RemoveServer(string SName) {                                                // When user chooses to remove a list item, we remove every entry whose name or URL matches.
        int NumberOfNames = int.Parse(PlayerPrefs.GetString("ServerNameCount", "0"));

        if(NumberOfNames == 0) {
            RecentAddresses = null;
        } else {
            RecentAddresses = new string[NumberOfNames];
        }

        for(int x = 0; x <NumberOfNames;x++) {
            RecentAddresses[x] = PlayerPrefs.GetString("AddressList"+x, "");               // Read all the stored server addresses.
        }

        List<string> NewAddresses = new List<string>();
        for(int x = 0; x < RecentAddresses.Length;x++) {                                    // Check each URL to see if it is the one we want to remove.
            var A = RecentAddresses[x];

            string[] Parts = A.Split(new char[] {'|'});
            A = Parts[0];
            if(Parts.Length > 1) {                                                          // If we have a name, then check the name too.
                if(Parts[1] != "") {
                    A = Parts[1];
                }
            }

            // An entry is kept only if SName matches neither its label (the name when non-empty,
            // otherwise the URL) nor its URL, so every matching entry is removed, not just the
            // first.
            if(A != SName && SName != Parts[0] ) {                                          // See if that matches the name we want to remove from the list.
                NewAddresses.Add(RecentAddresses[x]);                                   // If it isn't then keep it. 
            }
        }

        RecentAddresses = NewAddresses.ToArray();

        // As in RefreshList, keys past the new count stay stored but are no longer read.
        PlayerPrefs.SetString("ServerNameCount", RecentAddresses.Length.ToString());   // Write the URL array back to local storage so it isn't there the next time the user starts up the app.
        for(int x = 0; x < RecentAddresses.Length; x++) {
                PlayerPrefs.SetString("AddressList"+x, RecentAddresses[x]);
        }
    }

    public void AddServer() {                                                           // When the "+" forward_slash "search" is clicked in the main UI.
        UITransition AddServerUT;

        if(IntroScene == false) {                                                       // If this is not the intro scene, then we want to animate across and bring in the new UI.
                AddServerUT = AddServerUI.GetComponent<UITransition>();                

                OverrideUI(AddServerUT);
                AddServerUT.OpenUI();
        } else {        // When we have the intro scene we do not have any animating because it was making is look incorrect.
                AddServerUI.gameObject.SetActive(true);

                var GR = AddServerUI.GetComponentInChildren<GraphicRaycaster>();    // Make sure the right canvas has focus so you can interact with the UI using the ray-caster.
                if(GR != null) {
                    VRARDISelector.SetRayCaster(GR);
                }

                // Update watches this flag to restore the list once all sub-screens have closed.
                AddServerPage = true;           // We need to go back through the UI's state when the user is done.
        }
    }

    private bool AddServerPage = false;         // Flag shown while when we are working on showing a one of the sub pages to get back to this UI.

    private void Update() {

        // If we are on the intro scene and have selected 'Add Button' we need some special handling, we need to cycle through the waiting pages and wait until the sub UI's (that we have chosen like Localhost and Server) have completed being used
        // This will deactivate them and once we detect that they are all deactivated we then reactivate our self and bring in our main page.

		if(IntroScene == true) {
                // This is checked every frame, so the list and add button stay hidden for as long
                // as the add page flag is set.
                if(AddServerPage == true) {
                    ServerList.SetActive(false);
                    AddButton.SetActive(false);
                }

                // Despite its name, AllOff becomes true when any sub-screen is still active.
                bool AllOff = false;
                foreach(GameObject G in SubScreens) {
                        if(G.activeSelf == true) {
                            AllOff = true;
                            break;
                        }
                }

                // The list and add button come back on the first frame where every sub-screen is
                // inactive while the add page flag is set. The flag is then cleared, so this
                // happens once per visit.
                if(AllOff == false && AddServerPage == true) {
                        AddServerPage = false;
                        GraphicRaycaster GR = GetComponentInChildren<GraphicRaycaster>();
                        if(GR != null) {
                            VRARDISelector.SetRayCaster(GR);
                        }
                        AddButton.SetActive(true);
                        ServerList.SetActive(true);
                }
	    }
	}


    private class SortedAddress : IComparable<SortedAddress> {           // A helper to sort the Address List so that the servers are displayed alphabetically.

        public string Name;
        public int Index;
        public string URL;

        /// <summary>
        /// Any exception, such as one from a null Name, is treated as equal. List.Sort is not
        /// stable, so rows with equal names can come out in any order.
        /// </summary>
        public int CompareTo(SortedAddress other) {
            try {
                return Name.CompareTo(other.Name);
            } catch {

            }

            return 0;
        }
    }

    List<SortedAddress> SortedAddresses = new List<SortedAddress>();        // A Helper List to make sure we can store and sort the list when reading in each server URL.

}
