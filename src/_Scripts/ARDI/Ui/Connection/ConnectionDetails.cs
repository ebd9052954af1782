/*
 * Shows connection progress for the server component and blocks the view while an environment is
 * being built. Start registers the instance as Master, so until then the static SetMessage and
 * SetPercentage calls from other classes do nothing and GetMessage returns empty. Update maps each
 * connection state to a status line. On the first connected frame, tracked by NewConnection, it
 * closes the panel and opens the server button, or first runs a five-second countdown when the
 * server reports license_error. A non-empty message keeps the panel open, and an empty one closes
 * it after OptimisedEnvBuild.Bob finishes loading.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConnectionDetails : UITransition {

    public UITransition ServerList;
    public UITransition ServerButton;
    public UITransition SiteList;
    public string ConstructionMessage = "";
    public Text Status;
    public GameObject BlockoutObject;
    public GameObject ServerListButton;

    private static ConnectionDetails Master;
    private ARDIServer Srv;

    public static void SetMessage(string Msg)
    {
        if (Master != null)
        {
            Master.HideConstruction(Msg);
            // Each new message resets the progress bar to empty.
            SetPercentage(0);
        }
    }

    public RectTransform PercPanel;
    private float CurrentPercentage;

    public static void SetPercentage(float Perc)
    {
        if (Master != null)
        {
            Master.SetPerc(Perc);
        }
    }

    public void SetPerc(float Perc)
    {
        CurrentPercentage = Perc;
        // Perc is a fraction of an 840-unit bar and is not clamped: 0.5 gives a width of 420.
        PercPanel.sizeDelta = new Vector2(840 * Perc, PercPanel.sizeDelta.y);
    }

    public static string GetMessage() {
        if (Master != null)
        {
            return Master.ConstructionMessage;
        }
        return "";
    }

    public void HideConstruction(string Msg)
    {
        ConstructionMessage = Msg;
        // An empty message means construction is over, but the panel closes only once the builder
        // reports all loading complete.
        if (Msg == "")
        {
            if (OptimisedEnvBuild.Bob != null)
            {
                if (OptimisedEnvBuild.Bob.AllLoadingComplete)
                {
                    if (NewConnection)
                    {
                        if (Srv.Settings.ContainsKey("license_error"))
                        {
                            ConstructionMessage = "License Exceeded - Please Wait";
                            Status.text = "License Exceeded - Please Wait";
                            WarningTimer = Time.time;
                        }
                        else
                        {
                            Status.text = "Connected";
                            ServerList.GetComponent<ServerBrowser>().RefreshList();
                            ServerButton.OpenUI();

                            Debug.Log("Closing UI!");

                            CloseUI();
                            NewConnection = false;
                        }
                    }
                    // This close runs whether or not the connection is new.
                    CloseUI();
                }
            }
        }
        else
        {
            bool WasOpen = true;
            // OpenUI is called only when the blockout was hidden, so repeated messages just update
            // the text.
            if (BlockoutObject.activeInHierarchy == false) { WasOpen = false; };
            BlockoutObject.SetActive(true);
            Status.text = ConstructionMessage;
            if (WasOpen == false)
            {
                OpenUI();
            }
        }
    }


    // Use this for initialization
    void Start () {
        Master = this;
        Srv = DataCore.GetCore().GetComponent<ARDIServer>();
        Status.text = "Searching For ARDI Servers";
        // A preset ConstructionMessage shows the blockout from the start.
        if (ConstructionMessage != "") {
            BlockoutObject.SetActive(true);
        }
    }

    protected override bool Restore()
    {
        Debug.Log("Checking To See If I Should Restore This!");
        // Returning false keeps the panel from being restored while already connected.
        if(Srv.Connection == ARDIServer.ConnectionStatus.connected)
        {
            Status.text = "Connected!";
            return false;
        }
        return true;
    }

    /// <summary>
    /// Starting as failed makes the first frame in the selecting state count as a change.
    /// </summary>
    private ARDIServer.ConnectionStatus m_LastStatus = ARDIServer.ConnectionStatus.failed;
    /// <summary>
    /// -1 means no license countdown is running; otherwise it holds the Time.time at which the
    /// countdown began.
    /// </summary>
    private float WarningTimer = -1;

    private bool NewConnection = true;
    // Update is called once per frame
    void Update () {

        if (WarningTimer > -1)
        {
            // Remaining whole seconds, truncated: 1.3 s after the start gives (int)3.7 = 3.
            string tCount = ((int)(5 - (Time.time - WarningTimer))).ToString();
            Status.text = "License Exceeded - Wait " + tCount + " Seconds";
            if(Time.time - WarningTimer > 5)
            {
                ConstructionMessage = "";
                Status.text = "Connected";
                ServerList.GetComponent<ServerBrowser>().RefreshList();
                ServerButton.OpenUI();

                Debug.LogError("Closing UI!");

                CloseUI();
                NewConnection = false;
                WarningTimer = -1;
            }
            // While counting down, the state checks below are skipped for the frame.
            return;
        }

        if(Srv.Connection == ARDIServer.ConnectionStatus.disconnected)
        {
            // Every state other than connected and selecting marks the next connected frame as
            // new.
            Status.text = "No ARDI Connection Available"; NewConnection = true;
        }
        if (Srv.Connection == ARDIServer.ConnectionStatus.searching) { Status.text = "Searching for Local ARDI Servers"; NewConnection = true; };
        if (Srv.Connection == ARDIServer.ConnectionStatus.connecting) { Status.text = "Connecting To " + Srv.WebURL; NewConnection = true; }
        if (Srv.Connection == ARDIServer.ConnectionStatus.failed) { Status.text = "Failed To Connect To " + Srv.WebURL; NewConnection = true; }
        if (Srv.Connection == ARDIServer.ConnectionStatus.badversion) { Status.text = "Your ARDI server requires an upgrade"; NewConnection = true; }

        if (Srv.Connection == ARDIServer.ConnectionStatus.selecting) {
            
            Status.text = "You need to choose a site";
            
            // The site list is opened and given the ray caster only on the frame the state changes
            // to selecting, not on every frame.
            if (m_LastStatus != Srv.Connection) {
                SiteBrowser SB = SiteList.GetComponent<SiteBrowser>();
                UnityEngine.UI.GraphicRaycaster AssignedCaster = SB.GetComponentInChildren<UnityEngine.UI.GraphicRaycaster>();
                if (AssignedCaster != null) {
                    VRARDISelector.SetRayCaster(AssignedCaster);
                }
                SB.RefreshList();
                SiteList.OpenUI();
                OverrideUI(SiteList);
            }
        }

        if (Srv.Connection == ARDIServer.ConnectionStatus.authrequired) { Status.text = "This Server Requires Authentication"; NewConnection = true; }

        if (Srv.Connection == ARDIServer.ConnectionStatus.connected)
        {
            if (NewConnection == true) {
                // This path runs only with no pending message; otherwise the message decides
                // whether the panel stays open.
                if (ConstructionMessage == "")
                {
                    if (Srv.Settings.ContainsKey("license_error"))
                    {
                        Status.text = "License Exceeded - Please Wait";
                        WarningTimer = Time.time;
                    }
                    else
                    {
                        Status.text = "Connected";
                        ServerList.GetComponent<ServerBrowser>().RefreshList();
                        ServerButton.OpenUI();

                        CloseUI();
                        NewConnection = false;
                    }
                }
                else
                {
                    if (WarningTimer == -1) {
                        Status.text = ConstructionMessage;
                        // Asset Required closes this panel, leaving in view the asset browser that
                        // AssetBrowser opens along with that message.
                        if (ConstructionMessage == "Asset Required") { CloseUI(); } else {
                            if (ConstructionMessage != "")
                            {
                                OpenUI();
                            }
                        }
                    }
                }
            }
        }
        
        // Stored after the checks so the selecting branch compares against the previous frame's
        // state.
        m_LastStatus = Srv.Connection;
        UIUpdate();
    }

    public void OpenList() {
        // ServerList is set as the override before it opens.
        OverrideUI(ServerList);
        ServerList.OpenUI();
        return;
    }
    public void Cancel() { CloseUI(); }
}
