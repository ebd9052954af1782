/*
 * Lists the environment assets of the connected server and picks one for the optimised environment
 * builder. Update polls Srv.Connected, and the first connected frame starts
 * FetchEnvironmentAssets, which downloads an XML list into NodeList and then sets LoadComplete. On
 * a later frame Update rebuilds the button list and decides what to do. One asset is handed
 * straight to the builder, none shows a message, and several use the server's preset
 * EnvironmentAsset if it is listed or else open this browser. WasConnected and WasLoaded make each
 * step run once, and WasLoaded is cleared only by Cancel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Xml;

public class AssetBrowser : UITransition {

    public ConnectionDetails StatusUI;
    public ServerBrowser ServerBrowse;

    /// <summary>
    /// Filled by FetchEnvironmentAssets and read by Update and RefreshList; cleared before each
    /// refill.
    /// </summary>
    List<InfoNode> NodeList = new List<InfoNode>();

    public GameObject AssetList;
    public GameObject AssetButton;
    private ARDIServer Srv;
    private bool WasConnected = false;
    private bool WasLoaded = false;
    private bool LoadComplete = false;
    private string[] RecentAddresses;

    public OptimisedEnvBuild OptimisedBuilder;

    class InfoNode
    {
        public string Name;
        public int ID;
    }


    // Use this for initialization
    void Start () {
        Srv = DataCore.GetCore().GetComponent<ARDIServer>();
        // The button is a hidden template that RefreshList clones, so only its clones are shown.
        AssetButton.SetActive(false);
	}




    // Update is called once per frame
    void Update () {
		if(Srv.Connected == true)
        {
            if (WasConnected == false)
            {
                WasConnected = true;
                LoadComplete = false;
                // LoadComplete is reset first so the decision below waits for this fetch rather
                // than a previous one.
                StartCoroutine(FetchEnvironmentAssets());
            }

            if(LoadComplete == true && WasLoaded == false)
            {
                RefreshList();
                if(NodeList.Count == 1)
                {
                    if(OptimisedBuilder != null)
                    {
                        OptimisedBuilder.AroundAsset = NodeList[0].ID;
                        OptimisedBuilder.enabled = true;
                    }

                    WasLoaded = true;
                    
                }else if(NodeList.Count == 0)
                {
                    ConnectionDetails.SetMessage("No Environments Found");
                    WasLoaded = true;
                }else
                {
                    ARDIServer SRV = DataCore.GetCore().GetComponent<ARDIServer>();
                    // A nonzero EnvironmentAsset is a preselection; it is used only if its ID
                    // appears in the downloaded list.
                    if (SRV.EnvironmentAsset != 0)
                    {
                        foreach (InfoNode IN in NodeList)
                        {
                            if(IN.ID == SRV.EnvironmentAsset)
                            {
                                if (OptimisedBuilder != null) {
                                    SRV.RefreshName(IN.Name + " @ " + SRV.FriendlyName);
                                    OptimisedBuilder.AroundAsset = SRV.EnvironmentAsset;
                                    OptimisedBuilder.enabled = true;

                                }

                                WasLoaded = true;
                                // Returning here skips the Asset Required prompt below.
                                return;
                            }
                        }
                    }
                    ConnectionDetails.SetMessage("Asset Required");
                    OpenUI();
                    WasLoaded = true;


                    
                }
            }
        }
        else
        {
            // Dropping the connection lets the next reconnect fetch the list again.
            WasConnected = false;
        }
	}


    public void OpenEnvironment( int AssetID, string Name)
    {
        DataCore.GetCore().GetComponent<ARDIServer>().SetAssetID(AssetID, Name);
    }

    IEnumerator FetchEnvironmentAssets()
    {
        Debug.Log("Loaded Environment Detail: http://" + Srv.WebURL + "/api/getenvironments");

        WWW www = new WWW(Srv.FullURL + "/api/getenvironments");
        yield return www;
        Debug.Log("Loaded Environment Detail: " + www.text);
        XmlDocument doc = new XmlDocument();
        // With no resolver set, external DTDs or entities named in the response are not fetched.
        doc.XmlResolver = null;
        try
        {
            doc.LoadXml(www.text);
        }catch
        {
            Debug.LogError("Unable To Load Environment List");
            LoadComplete = false;
            this.gameObject.SetActive(false);
        }

        NodeList.Clear();

        XmlNodeList Assets = doc.GetElementsByTagName("asset");
        foreach(XmlNode node in Assets)
        {
            // A missing or non-numeric id attribute throws here, which ends the coroutine before
            // LoadComplete is set.
            int ARDIID = int.Parse(node.Attributes["id"].Value);
            string aName = node.Attributes["name"].Value;
            InfoNode NewNode = new InfoNode();
            NewNode.ID = ARDIID;
            NewNode.Name = aName;
            NodeList.Add(NewNode);
        }

        LoadComplete = true;

    }

    public void RefreshList()
    {

        //Delete any entries in page
        for (int i = this.AssetList.transform.childCount - 1; i >= 0; i--)
        {
            // Every child except the template button is destroyed.
            GameObject D = this.AssetList.transform.GetChild(i).gameObject;

            if (D != AssetButton) { GameObject.Destroy(D); }

        }

       
        RectTransform Obj = AssetButton.GetComponent<RectTransform>();
        float i2 = 0;


        foreach(InfoNode a in NodeList)
        {
            GameObject DL2Obj = GameObject.Instantiate(AssetButton);
            DL2Obj.transform.SetParent(this.AssetList.transform,false);
            // The label is the Text on the clone's first child, so the template must keep its
            // label there.
            DL2Obj.GetComponent<RectTransform>().transform.GetChild(0).gameObject.GetComponent<Text>().text = a.Name;
            UIAssetButton ButtonScript = DL2Obj.GetComponent<UIAssetButton>();
            ButtonScript.ARDIID = a.ID;
            ButtonScript.Brw = this;
            ButtonScript.Builder = OptimisedBuilder;
            ButtonScript.Name = a.Name;
            DL2Obj.SetActive(true);
            // Each clone after the first moves 46 units further down from the template's position,
            // so the third (i2 = 2) sits 92 units lower.
            if (i2 != 0)
            {
                DL2Obj.transform.localPosition = new Vector3(0, (-i2 * 46), 0) + DL2Obj.transform.localPosition;
            }
            i2 += 1;
        }
        if (i2 > 4)
        {
            // Content height grows only past four rows: six assets give (6 - 4) * 46 = 92, and the
            // view then scrolls back to the top.
            this.AssetList.GetComponent<RectTransform>().sizeDelta = new Vector2(0, (i2 - 4) * 46);
            this.AssetList.transform.parent.GetComponent<ScrollRect>().verticalNormalizedPosition = 1.0f;
        }
    }

    protected override void UIIn()
    {
        // Clearing the message lets ConnectionDetails close its panel once environment loading has
        // finished.
        ConnectionDetails.SetMessage("");
        base.UIIn();
    }

    protected override void UIRestore()
    {
        Debug.Log("Restoring!");
        base.UIRestore();
    }

    public void Cancel()
    {
        this.CloseUI();

        ConnectionDetails.SetMessage("Connection Cancelled");
        // Both flags are cleared so a later connection fetches and evaluates the list again.
        WasLoaded = false;
        WasConnected = false;
        Srv.Disconnect();
        


    }

    public void CloseBrowser()
    {
        CloseUI();
    }
}
