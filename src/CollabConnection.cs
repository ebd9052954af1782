/*
 * Runs a collaboration client inside a Unity component. It finds the collab server by fetching an
 * XML service list over HTTP, then connects on a worker thread with retries; Update schedules a
 * reconnect whenever a live connection drops. It also loads and saves per-user settings through
 * HTTP coroutines, builds the group and contact lists from the client's channels and users, and
 * sorts incoming text by caret-separated prefixes into broadcast, share and plain chat. Received
 * voice chunks are written into one looping AudioClip per speaker during FixedUpdate. The worker
 * thread and the main thread share plain fields (Running, Connected, ThreadAlive,
 * ReconnectAfterDisconnect), and every static helper goes through Instance, which Start sets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Threading;
using System.Xml;
using System.Linq;
using System.IO;
using UnityEngine.Events;
using UnityEngine.Networking;
public class CollabConnection : MonoBehaviour
{
    public string ARDIServer = "localhost/s/ds";
    /// <summary>
    /// Overwritten by FindCollaborationDetails. If it is left as an empty string, no collab service
    /// was found and no connection is attempted.
    /// </summary>
    public string Server = "10.10.2.3";
    /// <summary>
    /// Replaced by the collab service's port attribute when that attribute parses as an integer;
    /// otherwise the previous value stays.
    /// </summary>
    public int Port = 64738;
    /// <summary>
    /// When empty at discovery, the name falls back in turn to the saved PlayerPrefs name, the
    /// machine name and the device name.
    /// </summary>
    public string Username = "Testing";
    public string Password = "<password>";
    public string DefaultGroup = "";
    /// <summary>
    /// -1 means "group" messages go to the current channel. Any other value is a server user ID,
    /// and SendTextMessageToGroup sends to that user privately instead. The value is also shown
    /// next to the name in UsernameIndicators.
    /// </summary>
    public int ConnectedTo = -1;
    /// <summary>
    /// ShareWith saves the current target here and SendShare restores it, so a share target lasts
    /// for one share only. MessageWith clears it.
    /// </summary>
    public int PreviousConnectedTo = -1;
    /// <summary>
    /// The sender whose broadcasts are accepted. It is set when a matching CONFIRM^BROADCAST reply
    /// arrives. While it is -1 the receive buttons are hidden.
    /// </summary>
    public int BroadcasterID = -1;
    /// <summary>
    /// Tags waiting for a confirmation reply. A CONFIRM reply for "BROADCAST" is acted on only if
    /// that tag is listed here, and the tag is removed when used.
    /// </summary>
    public List<string> ConfirmWaiting = new List<string>();

    /// <summary>
    /// Counts down in Update while a reconnect is pending. It is reset to MaxReconnectDelay after
    /// each attempt and set to 1 second when a live connection is seen to drop.
    /// </summary>
    private float ReconnectDelay = 5f;
    public float MaxReconnectDelay = 5f;
    /// <summary>
    /// Chooses which client class DiscoverServer and Reconnect build.
    /// </summary>
    public bool UseWebSockets = false;
    /// <summary>
    /// Set to make the next Update rebuild the channel list; Update clears it together with the
    /// client's own flag.
    /// </summary>
    [HideInInspector]
    public bool ChannelUpdateRequired = false;

    /// <summary>
    /// Failed Connect calls allowed before ConnectToServer gives up. With 10, TryCount runs 9..0 on
    /// the first ten failures and reaches -1 on the eleventh, so eleven attempts are made. Start
    /// resets it to 10.
    /// </summary>
    public int Retries = 10;

    /// <summary>
    /// The message flash scales this by Time.deltaTime, so it is per second there. The fade-out and
    /// fade-in add it to alpha once per frame without scaling.
    /// </summary>
    public float FlashRate = 2f;
    /// <summary>
    /// Direction of the message flash: true while blue and green rise toward 1, false while they
    /// fall toward 0.
    /// </summary>
    bool FlashUp = true;

    /// <summary>
    /// Invoked after the settings document has been parsed into UserConfig; any exception thrown by
    /// a listener is swallowed.
    /// </summary>
    public UnityEngine.Events.UnityEvent OnUserConfigLoaded = new UnityEngine.Events.UnityEvent();

    /// <summary>
    /// Invoked from LoadConfiguration, so it fires once per connection when ConfigLoaded is false.
    /// </summary>
    public UnityEngine.Events.UnityEvent OnConnected = new UnityEngine.Events.UnityEvent();
    
    /// <summary>
    /// Edge detector used by Update: it turns true while the client is connected and is cleared
    /// when the drop is handled.
    /// </summary>
    bool WasConnected = false;
    /// <summary>
    /// One chunk of speaker audio passed from BufferAudioData or StopSpeaking to FixedUpdate. A
    /// negative Position marks the end of speech and makes FixedUpdate tear down that speaker's
    /// source.
    /// </summary>
    class InBuffer
    {
        public float[] Buf;
        public int Speaker;
        public int Position;
        public InBuffer(float[] F, int S, int P)
        {
            Buf = F;
            Speaker = S;
            Position = P;
        }
    }

    /// <summary>
    /// A speaker's looping clip and its source. LastWritePos holds the wrapped end of the last
    /// chunk written, so FixedUpdate can mute playback that runs past it.
    /// </summary>
    class PlayBuffer
    {
        public AudioClip Buffer;
        public AudioSource Source;
        public int LastWritePos;
        public int EndWritePos;
    }

    public CollabContactUI ContactUI;

    /// <summary>
    /// Settings keyed by element name. It is cleared at the start of each load and filled from the
    /// child elements of the response's first node.
    /// </summary>
    Dictionary<string, string> UserConfig = new Dictionary<string, string>();

    /// <summary>
    /// Filled by BufferAudioData and StopSpeaking, then processed and cleared completely in each
    /// FixedUpdate.
    /// </summary>
    private List<InBuffer> IncomingBuffers = new List<InBuffer>();

    /// <summary>
    /// Keyed by speaker ID. Entries are created on a speaker's first chunk and removed on that
    /// speaker's end marker.
    /// </summary>
    private Dictionary<int,PlayBuffer> AudioBuffers = new Dictionary<int,PlayBuffer>();

    /// <summary>
    /// Loop flag for ConnectToServer. Clearing it stops retrying and releases the thread from its
    /// wait while connected.
    /// </summary>
    bool Running = true;

    /// <summary>
    /// Runs ConnectToServer. Starting a new connection aborts and replaces it, and the thread sets
    /// it to null itself when it exits.
    /// </summary>
    Thread ConnectionThread;
    /// <summary>
    /// IncomingVoice reads packets from this; OnDestroy closes it when it is not null.
    /// </summary>
    Chatterbox.VoiceChatClient VCC;



    public GameObject ChannelList;

    public GameObject GroupPrefab;
    public GameObject ContactPrefab;

    public GameObject RoomControls;
    public InputField RoomNameField;

    public TextChatSession ChatSession;

    /// <summary>
    ///	These buttons will be displayed in the UI when broadcasting is activated.
    /// </summary>
    public GameObject [] BroadcastButtons;

    /// <summary>
    ///	These buttons will be displayed in the UI when receiving a broadcast is activated.
    /// </summary>
    public GameObject [] ReceiveButtons;

    public Button CollabButton;
    public Button MessageButton;

    /// <summary>
    /// While true, Update fades the collab button's alpha down to 0. Update sets it every frame
    /// while no connection thread is alive.
    /// </summary>
    bool Disconnecting = false;
    /// <summary>
    /// Set by the worker thread on its first successful connection; Update then fades the collab
    /// button's alpha up to 1.
    /// </summary>
    bool Reconnecting = false;

    public List<Text> UsernameIndicators;

    public Animator IconSet;
    /// <summary>
    /// Set when a chat or share line arrives while the message tab is hidden. It makes both buttons
    /// flash until MessageSeen clears it.
    /// </summary>
    public bool MessageReady = false;

    /// <summary>
    /// The active client. DiscoverServer and Reconnect replace it with a fresh instance each time,
    /// and most static helpers dereference it through Instance.
    /// </summary>
    private ColabClient.CollabClient Collaber;

    /// <summary>
    /// Written by the worker thread and read on the main thread by FixedUpdate; it is also the loop
    /// condition of IncomingVoice.
    /// </summary>
    private bool Connected = false;

    public KeyCode PushToTalkKey = KeyCode.Space;

    /// <summary>
    /// Microphone capture rate; it is replaced by the encoder's sample rate once an encoder exists.
    /// </summary>
    private int AudioRate = 44100;
    /// <summary>
    /// Empty until the first push-to-talk, which picks the first microphone device.
    /// </summary>
    private string AudioDevice = "";

    /// <summary>
    /// Decoded voice frames added by IncomingVoice and consumed in order by AudioRead; both lock
    /// this list while using it.
    /// </summary>
    private List<float[]> QueuedBuffers = new List<float[]>();

    /// <summary>
    /// Makes DiscoverServer ignore repeat calls. Reconnect, the ServerChanged path and the
    /// reconnect path in Update clear it.
    /// </summary>
    private bool Connecting = false;

    /// <summary>
    /// Ensures the join-or-create of DefaultGroup runs once after connecting; it is only set when
    /// DefaultGroup is not blank.
    /// </summary>
    private bool GroupLoaded = false;
    /// <summary>
    /// Becomes true once FixedUpdate has joined the channel named DefaultGroup; after that the
    /// per-tick search stops.
    /// </summary>
    public bool JoinDefaultGroup = false;

    public GameObject GroupTab;
    public GameObject MessageTab;
    public GameObject VoiceTab;
    public GameObject ShareTab;
    public GameObject ShareNoticeTab;

    public Animator ConnectAnim;

    /// <summary>
    /// Marks a pending reconnect. The worker thread sets it after losing or failing a connection,
    /// Reconnect sets it while connected, and Update sets it on a drop. Update acts on it only once
    /// ThreadAlive is false and ReconnectDelay has run out.
    /// </summary>
    bool ReconnectAfterDisconnect = false;

    /// <summary>
    /// Objects hidden by DisableOverlays and shown again by EnableOverlays; null entries are
    /// skipped.
    /// </summary>
    public List<GameObject> DisableObjects = new List<GameObject>();

    /// <summary>
    /// Set by Start. Apart from GetConfigurationItem and the SetConfiguration helpers, the static
    /// members dereference it without checking for null.
    /// </summary>
    public static CollabConnection Instance;


    /// <summary>
    /// FixedUpdate sends one entry per BroadcastMaxDelay interval, each prefixed with "BROADCAST^".
    /// </summary>
    private Queue<string> BroadcastQueue = new Queue<string>();

    /// <summary>
    /// Countdown between queued broadcast sends. It only runs while the queue has entries, so the
    /// first entry also waits a full interval.
    /// </summary>
    float BroadcastDelay = 1f;
    float BroadcastMaxDelay = 1f;

    


    /// <summary>
    /// The first enable happens before Unity calls Start, so Start is run here to set Instance and
    /// begin discovery. When Unity later calls Start itself, DiscoverServer returns at once because
    /// Connecting is already set. Later enables clear Disconnecting, refresh the server URL and ask
    /// for discovery, which is ignored while Connecting is still set.
    /// </summary>
    private void OnEnable()
    {
        if (Instance == null)
        {
            Start();
            return;
        }
        Disconnecting = false;
        ARDIServer = DataCore.GetCore().GetComponent<ARDIServer>().WebURL;
        DiscoverServer();
    }


    /// <summary>
    /// FixedUpdate calls this on the first tick where Connected is true. ConfigLoaded is set first
    /// so the load runs once per connection; Reconnect clears it so settings load again after
    /// reconnecting.
    /// </summary>
    void LoadConfiguration()
    {
        ConfigLoaded = true;
        Debug.Log("Loading Configuration...");
        OnConnected.Invoke();
        StartCoroutine(LoadConfigDetails());
    }
    
    IEnumerator LoadConfigDetails()
    {
        UserConfig.Clear();

        string Addr = ARDIServer;

        Addr += "/share/getusersettings?user="+Username;

        Addr = "http://" + Addr;
        WWW Fetcher = new WWW(Addr);
        Debug.Log("Loading Configuration From "+Addr);
        yield return Fetcher;
        if (string.IsNullOrEmpty(Fetcher.error))
        {
            XmlDocument D = new XmlDocument();
            // A null resolver stops XmlDocument from fetching external DTDs or entities named in
            // the response.
            D.XmlResolver = null;
            try
            {
                D.LoadXml(Fetcher.text);
                Debug.Log(Fetcher.text);
                // Each child element of the first node becomes one setting. A repeated element
                // name makes Add throw; the catch below then logs the error, ends the load and
                // keeps the entries added so far.
                foreach (XmlNode N in D.ChildNodes[0].ChildNodes)
                {
                    UserConfig.Add(N.Name, N.InnerText);
                }
                try
                {
                    OnUserConfigLoaded.Invoke();
                }
                catch
                {

                }
                // A successful parse ends the coroutine here, so the log line at the bottom is
                // reached only when the request itself failed.
                yield break;
            }
            catch (Exception E)
            {
                Debug.LogError("Unable to process configuration - " + E.Message);
                yield break;
            }
        }

        Debug.LogError("Unable to retrieve configuration - " + Fetcher.text);
    }

    /// <summary>
    /// Returns Default when there is no instance or the key is absent. Values exist only after
    /// LoadConfigDetails has finished for the current connection.
    /// </summary>
    public static string GetConfigurationItem(string Value, string Default = "")
    {
        if (Instance != null)
        {
            if (Instance.UserConfig.ContainsKey(Value))
                return Instance.UserConfig[Value];
        }
        return Default;
    }

    /// <summary>
    /// Dropped silently when there is no connected client. The local UserConfig is not updated, so
    /// GetConfigurationItem keeps returning the old value until the next load.
    /// </summary>
    public static void SetConfigurationItem(string Name, string Value)
    {
        if (Instance == null || Instance.Collaber == null || !Instance.Collaber.IsConnected)
            return;
        Dictionary<string, string> P = new Dictionary<string, string>();
        P.Add(Name, Value);
        Instance.StartCoroutine(Instance.InternalSetConfiguration(P));
    }


    public static void SetConfigurationItems(Dictionary<string, string> Dict)
    {
        if (Instance == null || Instance.Collaber == null || !Instance.Collaber.IsConnected)
            return;
        Instance.StartCoroutine(Instance.InternalSetConfiguration(Dict));
    }

    /// <summary>
    /// POSTs one form with "user" plus one "set_" field per entry. For example, {"Theme":"Dark"}
    /// for user Testing sends user=Testing and set_Theme=Dark. Failure is only logged as a warning.
    /// </summary>
    IEnumerator InternalSetConfiguration(Dictionary<string,string> Values)
    {
        string Addr = ARDIServer;

        Addr += "/share/setusersettings";

        Addr = "http://" + Addr;
        WWWForm F = new WWWForm();
        F.AddField("user", Username);
        foreach(var value in Values)
        {
            F.AddField("set_"+value.Key, value.Value);
        }
        WWW Fetcher = new WWW(Addr, F);
        yield return Fetcher;
        if (string.IsNullOrEmpty(Fetcher.error))
        {
            Debug.Log("Successfully saved user configuration setting.");
        }
        else
        {
            Debug.LogWarning("Unable to save user configuration setting.");
        }
        yield break;
        
    }

    /// <summary>
    /// Changes only the local field and the labels; the server sees the new name after a reconnect,
    /// which HandleUserName triggers. The suffix names the private target, found by its server user
    /// ID.
    /// </summary>
    public void UpdateUsername(string NewUserName)
    {
        Username = NewUserName;
        string S ="";
        if(ConnectedTo != -1)
            S = " [Connected to " + GetServerUserNameFromID(ConnectedTo) + "]";
        foreach (var item in UsernameIndicators)
        {
            item.text = NewUserName + S;
        }
    }
    /// <summary>
    /// Instance is assigned before anything else because RefreshShareList and the discovery
    /// coroutine run with it in place; Retries is reset to its default of 10.
    /// </summary>
    void Start()
    {
        
        Instance = this;
        RefreshShareList();
        Retries = 10;
        DiscoverServer();
        Application.runInBackground = true;
    }

    /// <summary>
    /// Throws when Instance or its client is null.
    /// </summary>
    public static int GetSessionID()
    {
        return Instance.Collaber.SessionID;
    }

    /// <summary>
    /// The LastWrite value matters to FixedUpdate only by its sign: zero or more means "write this
    /// chunk".
    /// </summary>
    public void BufferAudioData(float[] Samples, int LastWrite, int SpeakerID)
    {
        IncomingBuffers.Add(new InBuffer(Samples, SpeakerID, LastWrite));
    }
    
    /// <summary>
    /// Queues an empty chunk with Position -1, which FixedUpdate reads as "this speaker stopped"
    /// and uses to destroy the speaker's clip and source.
    /// </summary>
    public void StopSpeaking(int SpeakerID)
    {
        IncomingBuffers.Add(new InBuffer(new float[0], SpeakerID, -1));
    }

    /// <summary>
    /// -1 while no client exists; otherwise the client's current channel.
    /// </summary>
    [HideInInspector]
    public int ChannelID 
    {
        get
        {
            if (Collaber == null)
                return -1;
            return Collaber.ChannelID;
        }
    }
    /// <summary>
    /// Connecting is set after the coroutine starts and the coroutine never clears it, so later
    /// calls are ignored until something else resets the flag.
    /// </summary>
    void DiscoverServer()
    {
        if (Connecting)
            return;
        Application.runInBackground = true;
        StartCoroutine(FindCollaborationDetails(ARDIServer));
        Connecting = true;
    }
    IEnumerator FindCollaborationDetails(string S)
    {
        WWW Fetcher = new WWW("http://" + S + "/api/connect");
        yield return Fetcher;
        string Ret = Fetcher.text;
        XmlDocument D = new XmlDocument();
        D.XmlResolver = null;
        // A response that is not well-formed XML throws here and ends the coroutine before any
        // connection attempt.
        D.LoadXml(Ret);
        Server = "";
        foreach (XmlNode N in D.GetElementsByTagName("service"))
        {
            if (N.Attributes["name"].Value == "collab")
            {
                XmlNode host = N.Attributes.GetNamedItem("host");
                string value2 = null;
                if (host != null) 
                { value2 = N.Attributes["host"].Value; }
                Debug.Log("Checking Server addrss: " + S);
                if (value2 != null && (value2.Contains("127.0.0.1") || value2.Contains("localhost")))
                {

                    string[] SplitStrip = S.Split(':');
                    Server = SplitStrip[0];
                    if (Server == "localhost")
                    {
                        Server = "127.0.0.1";
                    }
                }
                else if (value2 != null)
                {
                    Server = value2;
                }
                else
                {
                    Server = S;
                    int HTTPPos = 0;
                    if (Server.ToLower().Substring(0, 4) == "http")
                    {
                        HTTPPos = Server.IndexOf("//");
                        if (HTTPPos != -1)
                            Server = Server.Substring(HTTPPos + 2);
                    }

                    HTTPPos = Server.IndexOf('/');
                    if (HTTPPos != -1)
                        Server = Server.Substring(0, HTTPPos);
                    
                }
                Debug.Log("Default Server: " + Server);
                try
                {
                    Port = int.Parse(N.Attributes["port"].Value);
                }
                catch
                {
                    
                }
            }
        }
        // Only a non-empty Server leads to a connection attempt; otherwise nothing further
        // happens.
        if (Server != "")
        {
            Debug.Log("Found collaboration server @ " + Server + ":" + Port + " - Connecting...");

            // The previous client is disconnected and dropped before its replacement is built.
            if (Collaber != null)
            {
                Collaber.Disconnect();
                Collaber = null;
            }
            // If no name is stored anywhere, a popup offers the machine or device name. The
            // connection goes ahead with that default at once, and HandleUserName reconnects later
            // if the user picks another name.
            string useName = Username;
            if (useName == "")
            {
                useName = PlayerPrefs.GetString("ARDICollabUser", "");
                if (useName == "")
                {
                    useName = System.Environment.MachineName;
                    if (useName == "")
                    {
                        useName = SystemInfo.deviceName;
                    }
                    PromptForUsername(useName);
                }
            }

            Username = useName;
            if (!UseWebSockets)
                Collaber = new UnityMumbleCollabClient();
            else
                Collaber = new UnityWebSocketCollabClient();
            Collaber.Con = this;
            if (ConnectionThread != null)
            {
                ConnectionThread.Abort();
                ConnectionThread = null;
            }
            // Connecting runs on a worker thread so the blocking Connect call and the sleeps in
            // ConnectToServer do not stall frames.
            ConnectionThread = new Thread(ConnectToServer);
            ConnectionThread.Start();
            Debug.Log("My Session ID = " + Collaber.SessionID);
        }
    }

    /// <summary>
    /// Saves the name under the same PlayerPrefs key that the discovery fallback reads, then
    /// reconnects so the server sees the new name.
    /// </summary>
    public void HandleUserName(string newUserName)
    {
        UpdateUsername(newUserName);
        UnityEngine.PlayerPrefs.SetString("ARDICollabUser", newUserName);
        Reconnect();
    }
    
    /// <summary>
    /// Deactivating and then reactivating the popup restarts it. It is positioned only beside a
    /// child named "Icons", and Username is set to the suggested default in the meantime.
    /// </summary>
    public void PromptForUsername(string Default)
    {
        PopupText.gameObject.SetActive(false);
        PopupText.gameObject.SetActive(true);
        PopupText.TextHandler = HandleUserName;
        foreach (Transform childT in transform) {
            if (childT.name == "Icons")
            {
                PopupText.PopupAt(-20f, -30f, PopupTextEntry.AppearOnSide.right, childT.gameObject, "Choose a Chat Username", Default);
            }
        }
        Username = Default;
    }
    /// <summary>
    /// When the client is not connected, a fresh client and worker thread are built at once. When
    /// it is connected, Running is cleared so the worker leaves its wait loop, and
    /// ReconnectAfterDisconnect hands the restart to Update. If a reconnect is already pending,
    /// nothing happens beyond clearing ConfigLoaded.
    /// </summary>
    public void Reconnect()
    {
        ConfigLoaded = false;
        if (!ReconnectAfterDisconnect)
        {
            
            if (!Collaber.IsConnected)
            {
                Running = true;
                Debug.Log("Found collaboration server @ " + Server + ":" + Port + " - Connecting...");
                if(!UseWebSockets)
                    Collaber = new UnityMumbleCollabClient();
                else
                    Collaber = new UnityWebSocketCollabClient();
                Collaber.Con = this;
                if (ConnectionThread != null)
                    ConnectionThread.Abort();
                ConnectionThread = new Thread(ConnectToServer);
                ConnectionThread.Start();
                
            }
            else
            {
                Connecting = false;
                ReconnectAfterDisconnect = true;
                Running = false;
            }
        }
    }

    /// <summary>
    /// Matches the exact name and returns the user's ID field, or -1 when no user has that name.
    /// </summary>
    public static int GetUserIDFromName(string UName)
    {
        int UsrID = -1;
        var User = Instance.Collaber.Users.Find(x => x.Name == UName);
        if (User != null)
            UsrID = User.ID;
        return UsrID;
    }

    /// <summary>
    /// Same name lookup as GetUserIDFromName but returns the UserID field, which is the ID that
    /// messaging, shares and contact rows use.
    /// </summary>
    public static int GetServerUserIDFromName(string UName)
    {
        int UsrID = -1;
        var User = Instance.Collaber.Users.Find(x => x.Name == UName);
        if (User != null)
            UsrID = User.UserID;
        return UsrID;
    }



    /// <summary>
    /// ID 0 maps to "Web User" without a lookup; an unknown ID gives an empty string.
    /// </summary>
    public static string GetUserNameFromID(int UID)
    {
        string UName = "";
        if (UID == 0)
            return "Web User";

        var User = Instance.Collaber.Users.Find(x => x.ID == UID);
        if (User != null)
            UName = User.Name;
        return UName;
    }

    /// <summary>
    /// Same as GetUserNameFromID but matches on UserID. TextMessageArrived uses it to name senders,
    /// and UpdateUsername uses it for the private target.
    /// </summary>
    public static string GetServerUserNameFromID(int UID)
    {
        string UName = "";
        if (UID == 0)
            return "Web User";

        var User = Instance.Collaber.Users.Find(x => x.UserID == UID);
        if (User != null)
            UName = User.Name;
        return UName;
    }

    /// <summary>
    /// Excludes every user whose name equals this client's Username.
    /// </summary>
    public static List<string> GetUserNameList()
    {
        List<string> ret = new List<string>();
        foreach (var user in Instance.Collaber.Users)
        {
            if (user.Name != Instance.Username)
                ret.Add(user.Name);
        }
        return ret;
    }



    /// <summary>
    /// Worker-thread loop. When Connect returns false, the thread waits 3 seconds and retries until
    /// the tries run out. When Connect succeeds, it waits up to 5 seconds for IsConnected, stays
    /// while connected, then disconnects and ends. Retrying after any accepted Connect is left to
    /// Update's reconnect path.
    /// </summary>
    void ConnectToServer()
    {
        Debug.Log("New Connection Thread Started!");
        int TryCount = Retries;
        bool EverConnected = false;
        while (Running)
        {
            // ThreadAlive stays true while attempts continue; Update treats false as "no
            // connection thread", closes the menu and fades the button.
            ThreadAlive = true;
            Debug.Log("Numretries = " + TryCount);
            try
            {
                Debug.Log("Attempting Connection to Collaboration Server @ " + Server + ":" + Port + " U:" + Username);
            }
            catch (Exception E)
            {
                Debug.LogError(E.Message + " / " + E.StackTrace);
            }
            // A false result counts as one failed try. After the eleventh failure with Retries at
            // 10, Running is cleared and the loop ends after the last 3-second sleep.
            if (Collaber.Connect(Server + ":" + Port, Username, Password))
            {
                // 100 polls of 50 ms give a 5-second window for the handshake to finish.
                int T = 100;
                while (T > 0)
                {
                    Thread.Sleep(50);
                    Connected = Collaber.IsConnected;
                    if (Connected)
                        break;
                    T--;
                }
                if (T <= 0)
                {
                    
                    Debug.Log("Timeout Expired.");
                }
                Connected = Collaber.IsConnected;

                if (Connected)
                {
                    
                    Debug.Log("Connected To Collab Server!");
                    if(!EverConnected)
                    {
                        EverConnected = true;
                        Reconnecting = true;
                    }
                }
                else
                {
                    TryCount--;
                    if (TryCount < 0)
                    {
                        Debug.Log("Connection Failed - Giving Up");
                        Running = false;
                        break;
                    }
                    Debug.Log("Connection Failed");
                    Collaber.Close();
                    Thread.Sleep(3000);
                }
                // Reached both when connected and after a timeout. The loop below checks once per
                // second and holds the thread until Running is cleared or the link drops; a
                // timed-out attempt passes straight through.
                TryCount = Retries;
                while (Running && Collaber.IsConnected)
                {
                    Thread.Sleep(1000);
                }

                Collaber.Disconnect();
                Connected = Collaber.IsConnected;
                Debug.Log("Collaboration Connection Lost");
                ThreadAlive = false;
                // Flags the reconnect for Update and ends the thread, so the next attempt starts
                // with a fresh client built by DiscoverServer.
                ReconnectAfterDisconnect = true;
                Reconnecting = false;
                ConnectionThread = null;
                return;
            }
            else
            {
                TryCount--;
                if (TryCount < 0)
                {
                    Running = false;
                    Debug.Log("Connection Failed - Giving Up");
                }
                Debug.Log("Connection Failed");
                Thread.Sleep(3000);
            }
        }
        // Reached only when Running was cleared between attempts or the retries ran out.
        Collaber.Disconnect();
        Connected = false;
        Thread.Sleep(100);
        ThreadAlive = false;
        Reconnecting = false;
        ConnectionThread = null;
    }

    /// <summary>
    /// Fills d from the queued decoded frames, with ContinueReadFrom as the float offset into the
    /// frame at the head of the queue. The array is zeroed first, so any shortfall plays as
    /// silence. For example, with d of 512 and a head frame of 300 at offset 0, all 300 floats are
    /// copied, the frame is removed and the remaining 212 come from the next frame.
    /// </summary>
    void AudioRead(float[] d)
    {
        Array.Clear(d, 0, d.Length);

        int MissingData = d.Length;
        lock (QueuedBuffers)
        {
            while (MissingData > 0)
            {
                if (QueuedBuffers.Count == 0)
                {
                    Debug.Log("Buffer Empty!");
                    return;
                }
                float[] DataBuffer = QueuedBuffers[0];
                if (MissingData >= (DataBuffer.Length - ContinueReadFrom))
                { // Entire Read Buffer
                    // BlockCopy counts in bytes, so float offsets and lengths are multiplied by 4.
                    Buffer.BlockCopy(DataBuffer, ContinueReadFrom * 4, d, (d.Length - MissingData) * 4, (DataBuffer.Length - ContinueReadFrom) * 4);
                    ContinueReadFrom = 0;
                    QueuedBuffers.RemoveAt(0);
                    MissingData -= DataBuffer.Length;
                    DataBuffer = null;
                    if (MissingData != 0)
                        continue;
                    else
                        break;
                }
                else
                { // Partial Read Buffer
                    Buffer.BlockCopy(DataBuffer, ContinueReadFrom * 4, d, (d.Length - MissingData) * 4, (MissingData - ContinueReadFrom) * 4);
                    ContinueReadFrom = MissingData;
                    MissingData = 0;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Stops the worker loop and aborts both threads before disconnecting voice. Any exception from
    /// the voice disconnect is logged and raised as a minor alarm rather than thrown during quit.
    /// </summary>
    void OnApplicationQuit()
    {
        Connected = false;
        Running = false;
        if (ConnectionThread != null)
        {
            if(Collaber.IsConnected)
                Collaber.Disconnect();
            ConnectionThread.Abort();
            ConnectionThread = null;
        }
        if (IncomingThread != null)
        {
            try
            {
                Debug.Log("Aborting Thread!");
                IncomingThread.Abort();
                IncomingThread = null;
            }
            catch
            {
                IncomingThread = null;
            }
        }
        try
        {
            Collaber.VCC.Disconnect();
        }
        catch (Exception E)
        {
            Debug.LogWarning(E.Message);
            AlarmManager.AddError("Error: Exception While Closing Collab Connection: " + E.Message, Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);
        }
    }

    /// <summary>
    /// Stops and aborts the worker thread; OnEnable starts discovery again when the component comes
    /// back.
    /// </summary>
    void OnDisable()
    {
        Running = false;
        if (ConnectionThread != null)
        {
            if (Collaber.IsConnected)
                Collaber.Disconnect();
            ConnectionThread.Abort();
            ConnectionThread = null;
        }
    }
    /// <summary>
    /// Full teardown: worker thread, coroutines, the microphone and circular clips, the incoming
    /// voice thread and the voice client. Errors from stopping the circular source are ignored, and
    /// errors from closing the voice client become a minor alarm.
    /// </summary>
    void OnDestroy()
    {
        Running = false;
        if (ConnectionThread != null)
        {
            if (Collaber.IsConnected)
                Collaber.Disconnect();
            ConnectionThread.Abort();
            ConnectionThread = null;
        }
        this.StopAllCoroutines();
        try
        {
            CircularSource.Stop();
        }
        catch
        {
        }
        if (AudioBuffer != null)
        {
            Destroy(AudioBuffer);
            AudioBuffer = null;
        }
        if (CircularBuffer != null)
        {
            Destroy(CircularBuffer);
        }
        CircularBuffer = null;
        Connected = false;
        
        if (IncomingThread != null)
        {
            try
            {
                Debug.Log("Aborting Thread!");
                IncomingThread.Abort();
                IncomingThread = null;
            }
            catch
            {
                IncomingThread = null;
            }
        }
        try
        {
            if (VCC != null)
            {
                VCC.Close();
            }
        }
        catch(Exception E)
        {
            Debug.LogWarning("Exception While Closing Collab Connection: " + E.Message);
            AlarmManager.AddError("Error: Exception While Closing Collab Connection: " + E.Message, Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);
        }
    }

    /// <summary>
    /// Flips the animator's "Open" bool; the overload below sets it directly, as Update does when
    /// the connection thread is gone.
    /// </summary>
    public void ToggleMenu()
    {
        IconSet.SetBool("Open", !IconSet.GetBool("Open"));
    }
    public void ToggleMenu(bool state)
    {
        IconSet.SetBool("Open", state);
    }

    /// <summary>
    /// Toggles the group tab. Closing it shows the share notice again while HandlingShare is not
    /// -1; Texts, Calls and Share follow the same rule.
    /// </summary>
    public void Groups()
    {
        GroupTab.SetActive(!GroupTab.activeSelf);

        if (GroupTab.activeSelf==false && HandlingShare != -1)
            ShareNoticeTab.SetActive(true);
    }
    /// <summary>
    /// Toggles the room-name row and focuses the input field when the row opens.
    /// </summary>
    public void AddGroupStart()
    {
        if (RoomControls.activeSelf)
        {
            RoomControls.SetActive(false);
        }
        else
        {
            RoomControls.SetActive(true);
            RoomNameField.ActivateInputField();
        }
    }

    /// <summary>
    /// Asks the client to create a room with the typed name, then clears and hides the input row.
    /// </summary>
    public void AddGroupFinish()
    {
        Collaber.AddRoom(RoomNameField.text);
        RoomNameField.text = "";
        RoomControls.SetActive(false);
    }

    /// <summary>
    /// Also asks the chat session to update its display each time the tab is toggled.
    /// </summary>
    public void Texts()
    {
        MessageTab.SetActive(!MessageTab.activeSelf);
        MessageTab.GetComponent<TextChatSession>().UpdateChanges();
        if (MessageTab.activeSelf == false && HandlingShare != -1)
            ShareNoticeTab.SetActive(true);
    }
    public void Calls()
    {
        VoiceTab.SetActive(!VoiceTab.activeSelf);
        ReloadVoiceContactList();
        if (VoiceTab.activeSelf == false && HandlingShare != -1)
            ShareNoticeTab.SetActive(true);
    }

    /// <summary>
    /// Channel 2 gets the announcements notice. In any other channel the notice appears only when
    /// no user other than this session is in the current channel.
    /// </summary>
    private void ReloadVoiceContactList()
    {
        if (Collaber.ChannelID == 2)
        {
            VoiceChatSpecial.gameObject.SetActive(true);
            VoiceChatSpecial.text = "You are in the <b>announcements</b> group - any voice or text message will be sent to <i>everyone</i>.";
        }
        else
        {
            int ChanID = Collaber.ChannelID;
            bool Any = false;
            foreach (var User in Collaber.Users)
            {
                if(User.ChannelID == ChanID && User.ID != Collaber.SessionID)
                {
                    Any = true;
                }
            }
            if(!Any)
            {
                VoiceChatSpecial.gameObject.SetActive(true);
                VoiceChatSpecial.text = "There is nobody else in the <i>" + ChannelName() + "</i> channel at the moment.";
            }
            else
            {
                VoiceChatSpecial.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Opening the share tab rebuilds the list of share actions.
    /// </summary>
    public void Share()
    {
        ShareTab.SetActive(!ShareTab.activeSelf);
        if (ShareTab.activeSelf == false)
        {
            if (HandlingShare != -1)
                ShareNoticeTab.SetActive(true);
        }
        else { RefreshShareList(); }
    }


    /// <summary>
    /// Makes later "group" messages go privately to this user ID. It clears PreviousConnectedTo and
    /// opens the message tab.
    /// </summary>
    public void MessageWith(int id)
    {
        PreviousConnectedTo = -1;
        ConnectedTo = id;
        UpdateUsername(Username);
        GroupTab.SetActive(false);
        MessageTab.SetActive(true);
    }

    
    /// <summary>
    /// Keeps the current target in PreviousConnectedTo so SendShare can restore it after this one
    /// share.
    /// </summary>
    public void ShareWith(int id)
    {
        PreviousConnectedTo = ConnectedTo;
        ConnectedTo = id;
        UpdateUsername(Username);
        GroupTab.SetActive(false);
        ShareTab.SetActive(true);
    }

   

    bool ServerChanged = false;

    /// <summary>
    /// Picks the Speex band from the sample rate: up to 8000 Hz is narrow, up to 16000 Hz wide,
    /// anything higher ultra-wide. For example, 11025 Hz gives Wide.
    /// </summary>
    static NSpeex.BandMode GetBandMode(int sampleRate)
    {
        if (sampleRate <= 8000)
        {
            return NSpeex.BandMode.Narrow;
        }

        if (sampleRate <= 16000)
        {
            return NSpeex.BandMode.Wide;
        }

        return NSpeex.BandMode.UltraWide;
    }
    NSpeex.SpeexJitterBuffer JBuf = null;
    uint seq;

    /// <summary>
    /// Destroyed in OnDestroy when it has been assigned.
    /// </summary>
    AudioClip CircularBuffer;
    /// <summary>
    /// Running vertical offset, in pixels, for laying out list rows. Clear and RefreshShareList
    /// both reset it, and the channel and share lists both use it.
    /// </summary>
    float ypos = 0;

    /// <summary>
    /// Runs each physics tick. It paces queued broadcasts, handles first-connect tasks, shows or
    /// hides the broadcast buttons, and turns queued voice chunks into playback.
    /// </summary>
    private void FixedUpdate()
    {

        if (BroadcastQueue.Count > 0)
        {
            // In FixedUpdate, Time.deltaTime returns the fixed step, so the countdown follows
            // physics time. With the 1-second maximum, at most one queued broadcast is sent per
            // second.
            BroadcastDelay -= Time.deltaTime;
            if (BroadcastDelay <= 0)
            {
                BroadcastDelay = BroadcastMaxDelay;
                SendTextMessageToGroup("BROADCAST^" + BroadcastQueue.Dequeue());
            }
        }
        if (Connected)
        {
            if (!ConfigLoaded)
                LoadConfiguration();
        }

        // Only once per connection with a non-blank DefaultGroup: join the channel with that exact
        // name, or create it if it is missing. Creating does not join; the check below joins once
        // the new channel shows up in the client's list.
        if (Connected && !GroupLoaded)
        {
            if (DefaultGroup.Trim() != "")
            {
                bool Joined = false;
                foreach (var C in Collaber.Channels)
                {
                    if (C.Name == DefaultGroup)
                    {
                        Debug.Log("Default Group found with name: " + DefaultGroup);
                        Joined = true;
                        JoinGroup(C.ID);
                        break;
                    }
                }
                if (Joined == false && DefaultGroup.Trim() != "")
                {
                    Debug.Log("Default Group not found, adding group with name: " + DefaultGroup);
                    Collaber.AddRoom(DefaultGroup);
                }
                GroupLoaded = true;
            }
        }

        // Repeats every tick while the client exists, even before connecting, until a channel
        // named DefaultGroup appears; it then joins it once.
        if (!JoinDefaultGroup && DefaultGroup.Trim() != "" && Collaber != null)
        {
            foreach (var C in Collaber.Channels)
            {
                if (C.Name == DefaultGroup)
                {
                    JoinGroup(C.ID);
                    JoinDefaultGroup = true;
                    break;
                }
            }
        }
        // Receive buttons show while a broadcaster is set. The "CurrentlyRecieving" label is
        // written only when its object is switched on, so the text is set once each time it
        // appears. It names the sender by its ID field and falls back to the raw number.
        if (BroadcasterID != -1)
        {
            foreach (var item in ReceiveButtons)
            {
                if (!item.activeSelf)
                {
                    item.SetActive(true);
                    if (item.name.Contains("CurrentlyRecieving"))
                    {

                        var T = item.GetComponent<Text>();
                        if (T != null)
                        {
                            var Usr = Collaber.Users.Find(x => x.ID == BroadcasterID);
                            String UName = null;
                            if (Usr != null)
                                UName = Usr.Name;
                            if (UName != null)
                            {
                                T.text = "You are currently receiving a broadcast from " + UName;
                            }
                            else
                            {
                                T.text = "You are currently receiving a broadcast from " + BroadcasterID;
                            }
                        }
                    }
                }
            }
        }
        else
        {
            foreach (var item in ReceiveButtons)
            {
                if (item.activeSelf)
                {
                    item.SetActive(false);
                }
            }
        }
        // The broadcast buttons follow IsBroadcasting, which a CONFIRMBROADCAST message naming
        // this session turns on.
        if (IsBroadcasting)
        {
            foreach (var item in BroadcastButtons)
            {
                if (!item.activeSelf)
                {
                    item.SetActive(true);
                }
            }
        }
        else
        {
            foreach (var item in BroadcastButtons)
            {
                if (item.activeSelf)
                {
                    item.SetActive(false);
                }
            }
        }
        // Speakers with an end marker are collected in Discard and removed after the AudioBuffers
        // loop below, so the dictionary is not changed while it is being iterated.
        List<int> Discard = new List<int>();
        foreach (var buf in IncomingBuffers)
        {
            bool BufNew = false;
            if (!AudioBuffers.ContainsKey(buf.Speaker))
            {
                Debug.Log("Spinning Up New Audio Source and Buffer - " + Collaber.VCC.SampleRate+" Hz, "+(Collaber.VCC.IdealBuffer*128) +" buffer size");
                PlayBuffer PB = new PlayBuffer();
                PB.Source = Camera.main.gameObject.AddComponent<AudioSource>();
                // The clip is mono and looping, IdealBuffer*128 samples long at the voice client's
                // sample rate; it serves as a ring that each chunk overwrites at the play head.
                PB.Buffer = AudioClip.Create("Voice Chat Circular Audio Buffer", Collaber.VCC.IdealBuffer * 128, 1, Collaber.VCC.SampleRate, false);
                PB.Source = Camera.main.gameObject.AddComponent<AudioSource>();

                PB.Source.ignoreListenerPause = true;
                PB.Source.ignoreListenerVolume = true;
                PB.Source.bypassEffects = true;
                PB.Source.bypassListenerEffects = true;
                PB.Source.bypassReverbZones = true;
                PB.Source.playOnAwake = false;
                PB.Source.loop = true;
                PB.Source.clip = PB.Buffer;
                AudioBuffers.Add(buf.Speaker, PB);
                BufNew = true;
            }

            PlayBuffer Wrtr = AudioBuffers[buf.Speaker];
            // A negative Position is the end-of-speech marker from StopSpeaking; that speaker's
            // clip and source are destroyed after this pass.
            if (buf.Position < 0)
            {
                Discard.Add(buf.Speaker);
                Debug.Log("Destroying Audio Source");
            }
            else
            {
                // Each chunk is written at the source's current play position, so it plays at
                // once; volume is restored in case the check below had muted the source.
                Wrtr.Source.volume = 1f;
                Wrtr.LastWritePos = Wrtr.Source.timeSamples;
                Wrtr.Buffer.SetData(buf.Buf, Wrtr.LastWritePos);
                Wrtr.LastWritePos += buf.Buf.Length;


                // The end position wraps at four seconds of samples. For example, at 16000 Hz the
                // wrap is 64000, so a play head of 63000 plus 2000 samples gives 1000.
                Wrtr.LastWritePos = Wrtr.LastWritePos % (Collaber.VCC.SampleRate * 4);
                AudioBuffers[buf.Speaker].LastWritePos = Wrtr.LastWritePos;

                // Only a newly created source is started; existing sources keep looping.
                if (BufNew)
                {
                    Wrtr.Source.Play();
                }
            }
        }
        // Once playback runs more than 100 samples past the last written end, the source is muted
        // so the looping clip does not replay old audio.
        foreach (KeyValuePair<int, PlayBuffer> pair in AudioBuffers)
        {
            if (pair.Value.Source.timeSamples > pair.Value.LastWritePos + 100)
                pair.Value.Source.volume = 0;
        }
        foreach (var b in Discard)
        {
            
            Destroy(AudioBuffers[b].Buffer);
            Destroy(AudioBuffers[b].Source);
            AudioBuffers.Remove(b);
            
            Debug.Log("Destroying Buffer...");
        }
        // Every chunk is processed in one tick, so none carry over to the next.
        IncomingBuffers.Clear();
    }

    public static void AddGroup(string GroupName)
    {
            Instance.Collaber.AddRoom(GroupName);
    }

    /// <summary>
    /// Runs the handler of the oldest queued share with its payload, then removes it; RejectShare
    /// removes it without running anything.
    /// </summary>
    public void AcceptShare()
    {
        HandlingShare = -1;
        ShareNoticeTab.SetActive(false);
        ShareQueue[0].Handler.HandleShare(ShareQueue[0].Payload);
        ShareQueue.RemoveAt(0);
    }
    public void RejectShare()
    {
        HandlingShare = -1;
        ShareNoticeTab.SetActive(false);
        ShareQueue.RemoveAt(0);
    }
    /// <summary>
    /// Stops the flash; Update's non-flashing branch then resets both buttons to white.
    /// </summary>
    public void MessageSeen()
    {
        MessageReady = false;
    }
    /// <summary>
    /// Runs each frame. It handles list rebuilds, forced rediscovery, drop detection and delayed
    /// reconnects, the button fades and flashes, then pumps the client and drives push-to-talk
    /// capture.
    /// </summary>
    void Update()
    {
        // Both flags are cleared before the rebuild, so a request raised during UpdateChannelList
        // waits for the next frame.
        if (ChannelUpdateRequired || (Collaber != null && Collaber.UpdateRequired))
        {
            Debug.Log("Channel Update is Needed");
            ChannelUpdateRequired = false;
            Collaber.UpdateRequired = false;
            UpdateChannelList();
        }

        // Aborts the worker and clears Connecting so DiscoverServer is not ignored, then starts
        // discovery again.
        if (ServerChanged)
        {
            if (ConnectionThread != null)
            {
                ConnectionThread.Abort();
                ConnectionThread = null;
            }
            Connecting = false;
            DiscoverServer();
            ServerChanged = false;
        }

        if (Collaber != null)
        {
            if (Collaber.IsConnected)
            {
                ConnectAnim.SetBool("Connected", true);
            }
            else
            {
                ConnectAnim.SetBool("Connected", false);
            }
        }
        // A pending reconnect waits until the worker has ended and the delay has run out, then
        // rereads the server URL and runs discovery again. For example, a detected drop sets the
        // delay to 1 second; after that, the next pending reconnect waits MaxReconnectDelay (5 by
        // default).
        if (ReconnectAfterDisconnect == true && ThreadAlive == false)
        {
            if (ReconnectDelay <= 0)
            {
                if (ConnectionThread != null)
                {
                    ConnectionThread.Abort();
                }
                Running = true;
                Connecting = false;
                ARDIServer = DataCore.GetCore().GetComponent<ARDIServer>().WebURL;
                Debug.Log("Attempting Collab Server Reconnection");
                DiscoverServer();

                ReconnectAfterDisconnect = false;
                ReconnectDelay = MaxReconnectDelay;
            }
            else
            {
                ReconnectDelay -= Time.deltaTime;
            }
        }

        // On the first frame after a live connection is lost, this schedules a reconnect with a
        // 1-second delay and clears Running so the worker thread leaves its wait loop.
        if (Collaber!=null && !Collaber.IsConnected)
        {
            if (WasConnected)
            {

                ReconnectDelay = 1f;
                Debug.LogWarning("Connection to server lost, attempting to reconnect");
                Connecting = false;
                ReconnectAfterDisconnect = true;
                Running = false;
                WasConnected = false;
                ConnectAnim.SetBool("Connected", false);
            }
        }
        else if (Collaber != null && Collaber.IsConnected)
        {
            WasConnected = true;
        }
        // While no connection thread is alive, this runs every frame: the menu stays closed and
        // the fade-out is requested again.
        if (!ThreadAlive)
        {
            ToggleMenu(false);
            Disconnecting = true;
        }

        // The colours are read back from the buttons each frame and changed step by step, so the
        // button's current state carries the fade and flash progress.
        Color baseCol, msgCol;
        ColorBlock colorBlock = CollabButton.colors;
        baseCol = colorBlock.normalColor;
        colorBlock = MessageButton.colors;
        msgCol = colorBlock.normalColor;
        if (Disconnecting)
        {
            if (baseCol.a > 0)
            {
                // Not scaled by time: with FlashRate 2, alpha goes from 1 to -1 in one frame, and
                // the next frame clamps it to 0 and ends the fade.
                baseCol.a -= FlashRate;
            }
            else
            {
                baseCol.a = 0f;
                Disconnecting = false;
            }
            colorBlock = CollabButton.colors;
            colorBlock.normalColor = baseCol;
            colorBlock.highlightedColor = baseCol;
            CollabButton.colors = colorBlock;
        }

        if (Reconnecting)
        {
            if (baseCol.a < 1)
            {
                baseCol.a += FlashRate;
            }
            else
            {
                baseCol.a = 1f;
                Reconnecting = false;
            }
            colorBlock = CollabButton.colors;
            colorBlock.normalColor = baseCol;
            colorBlock.highlightedColor = baseCol;
            CollabButton.colors = colorBlock;
        }

        // Blue and green move together between 0 and 1 at FlashRate per second while red stays the
        // same; with red at 1 the buttons pulse between red and white. At FlashRate 2, each half
        // of the pulse takes half a second.
        if (MessageReady)
        {
            if (FlashUp)
            {
                if (baseCol.b < 1)
                {
                    colorBlock = CollabButton.colors;
                    baseCol.b += FlashRate * Time.deltaTime;
                    baseCol.g = baseCol.b;

                    msgCol.b = msgCol.g = baseCol.b;
                }
                else
                {
                    FlashUp = false;
                }
            }
            else
            {
                if (baseCol.b > 0)
                {
                    colorBlock = CollabButton.colors;
                    baseCol.b -= FlashRate * Time.deltaTime;
                    baseCol.g = baseCol.b;

                    msgCol.b = msgCol.g = baseCol.b;
                }
                else
                {
                    FlashUp = true;
                }
            }
            colorBlock = CollabButton.colors;
            colorBlock.normalColor = baseCol;
            colorBlock.highlightedColor = baseCol;
            CollabButton.colors = colorBlock;

            colorBlock = MessageButton.colors;
            colorBlock.normalColor = msgCol;
            MessageButton.colors = colorBlock;

        }
        else
        {
            // With no message waiting, both buttons go back to white while keeping their current
            // alpha.
            baseCol.r = 1;
            baseCol.b = 1;
            baseCol.g = 1;

            msgCol.r = msgCol.g = msgCol.b = 1;
            colorBlock = CollabButton.colors;
            colorBlock.normalColor = baseCol;
            colorBlock.highlightedColor = baseCol;
            CollabButton.colors = colorBlock;

            colorBlock = MessageButton.colors;
            colorBlock.normalColor = msgCol;
            MessageButton.colors = colorBlock;
        }
        

        // The push-to-talk code below needs a client; Collaber.Update pumps the client once per
        // frame.
        if (Collaber == null)
            return;
        Collaber.Update();
        // PTT can be raised by the key or by PTTDown; comparing it with WasPTT finds the press and
        // release edges.
        if (Input.GetKeyDown(PushToTalkKey))
        {
            PTT = true;
            if (CircularSource != null)
                CircularSource.volume = 0.2f;
        }
        // On the press edge, a wideband encoder at quality 6 is created if none exists, and its
        // sample rate becomes the capture rate.
        if (PTT && !WasPTT)
        {
            if (Encoder == null)
            {
                NSpeex.BandMode Mode;
                Mode = NSpeex.BandMode.Wide;

                Encoder = new NSpeex.SpeexEncoder(Mode);
                Encoder.Quality = 6;
                AudioRate = Encoder.SampleRate;
            }
            // The first press picks the first microphone and sizes the Excess buffer to one
            // encoder frame.
            if (AudioDevice == "" && Microphone.devices.Length > 0)
            {
                AudioDevice = Microphone.devices[0];
                int Min, Max;
                Microphone.GetDeviceCaps(AudioDevice, out Min, out Max);
                if (Encoder == null)
                {
                    NSpeex.BandMode Mode = GetBandMode(Min);
                    Encoder = new NSpeex.SpeexEncoder(Mode);
                    Encoder.Quality = 7;

                    Decoder = new NSpeex.SpeexDecoder(Mode, true);

                }
                AudioRate = Encoder.SampleRate;

                Debug.Log("Microphone Recording Started on '" + AudioDevice + "' @ " + AudioRate + "Hz");
                Excess = new byte[Encoder.FrameSize];
                ExcessBytes = 0;
            }
            Debug.Log("Microphone: '" + AudioDevice + "' @ " + AudioRate + "Hz");
            // Records into a looping 10-second clip. For example, at 16000 Hz SampMax is 160000
            // samples and SampleThreshold is 1600 samples (0.1 s).
            AudioBuffer = Microphone.Start(AudioDevice, true, 10, AudioRate);
            SampMax = AudioRate * 10;
            SampleThreshold = (int)(AudioRate * 0.1f);
            LastSamples = 0;
            Buffering = true;
        }
        int Offset;
        if (Buffering)
        {
            // Counts the samples recorded since the last send. When the recording position has
            // wrapped, only the samples up to the clip end are counted; for example, SampMax
            // 160000, LastSamples 159000 and position 500 give 1000. Sending starts once more than
            // the threshold has built up.
            Offset = Microphone.GetPosition(AudioDevice) - LastSamples;
            if (Offset < 0)
            {
                Offset = SampMax - LastSamples;
            }
            if (Offset > SampleThreshold)
            {
                TransmitAudio(Offset);
            }

        }
        if (Input.GetKeyUp(PushToTalkKey))
        {
            PTT = false;
        }
        // On the release edge, microphone capture ends and buffering stops.
        if (!PTT && WasPTT)
        {
            TransmitAudio(0);
            Microphone.End(AudioDevice);
            Buffering = false;
        }
        // Updated last so each press and release edge is acted on exactly once.
        WasPTT = PTT;
    }



    void TransmitTermination()
    {
    }
    /// <summary>
    /// A length of 0 sends nothing. Otherwise TLen samples are read from the microphone clip
    /// starting at LastSamples, LastSamples moves forward, and the raw floats go to the voice
    /// client; this happens only when AudioDevice is empty and a microphone exists.
    /// </summary>
    void TransmitAudio(int TLen)
    {
        if (TLen == 0)
            return;
        if (AudioDevice == "" && Microphone.devices.Length > 0)
        {
            float[] Buf = new float[TLen];
            AudioBuffer.GetData(Buf, LastSamples);
            LastSamples += TLen;
            Collaber.VCC.SendVoiceData(Buf);
        }
        
    }

    /// <summary>
    /// Loops while Connected, reading packets from the voice client and Speex-decoding each one
    /// from its offset. A narrowband decoder and jitter buffer are created on first use, and
    /// decoded frames are queued under the lock for AudioRead. A failure on one packet raises a
    /// critical alarm and the loop goes on.
    /// </summary>
    void IncomingVoice()
    {
        while (Connected)
        {
            Chatterbox.VoiceChatClient.VoicePacket P = VCC.Read();
            if (P.Buffer != null)
            {
                short[] Buffer;
                try
                {
                    if(Decoder == null)
                    {
                        Decoder = new NSpeex.SpeexDecoder(NSpeex.BandMode.Narrow, true);
                        JitterBuffer = new NSpeex.SpeexJitterBuffer(Decoder);
                    }

                    // Allows 180 decoded samples per input byte; the decoder's return value then
                    // sets the real frame length.
                    Buffer = new short[(P.Buffer.Length - P.Offset) * 360/2];

                    float[] Data = new float[Decoder.Decode(P.Buffer, P.Offset, P.Buffer.Length - P.Offset, Buffer, 0, false)];
                    for (int I = 0; I < Data.Length; I++)
                    {
                        // Scales 16-bit samples to roughly -1..1; for example, 16000 becomes 0.5.
                        Data[I] = ((Buffer[I]) / 32000f);
                    }

                    lock (QueuedBuffers)
                    { QueuedBuffers.Add(Data); }
                }
                catch (Exception E)
                {
                    Debug.Log("Exception When Closing Connection: " + E.Message);
                    AlarmManager.AddError("Exception When Closing Connection: " + E.Message, Color.red, true, AlarmDetail.AlarmPriority.ErrorCritical);
                }
            }
        }
        
    }
    /// <summary>
    /// Logs how many frames are queued and the total of their lengths in floats.
    /// </summary>
    void QueueReport()
    {
        int BufCnt = 0;
        int Bytensize = 0;
        foreach (float[] FArr in QueuedBuffers)
        {
            BufCnt++;
            Bytensize += FArr.Length;
        }

        Debug.Log("Current Queue: " + BufCnt + " buffers, with " + Bytensize + " bytes in total");
    }

    /// <summary>
    /// Button-driven push-to-talk; Update acts on the change of PTT in the next frame.
    /// </summary>
    public void PTTDown()
    {
        PTT = true;
    }
    public void PTTUp()
    {
        PTT = false;
    }
    /// <summary>
    /// Destroys every row under the list's first child except the group and contact templates, then
    /// resets the layout offset.
    /// </summary>
    void Clear()
    {
        Transform Parent = ChannelList.transform.GetChild(0);

        for(int i=0;i<Parent.childCount;i++)
        {
            GameObject G = Parent.GetChild(i).gameObject;
            if(G!=GroupPrefab && G!=ContactPrefab)
                Destroy(G);
        }
        ypos = 0;
    }
    /// <summary>
    /// Adds rows depth-first: for each non-root channel whose parent is ChanID, a group row 35 px
    /// tall, then a 30 px row for each user in it, then its child channels. For example, root with
    /// A, where A contains B, gives A, A's users, B, B's users.
    /// </summary>
    void AddChannelsUnder(int ChanID, float Depth = 0)
    {
        foreach (var C in Collaber.Channels)
        {
            if (C != Collaber.RootChannel && C.Parent == ChanID)
            {
                GameObject NGO = Instantiate(GroupPrefab);
                NGO.SetActive(true);
                NGO.transform.SetParent(GroupPrefab.transform.parent, false);

                RectTransform RT = GroupPrefab.GetComponent<RectTransform>();
                NGO.GetComponent<RectTransform>().anchoredPosition = new Vector2(RT.anchoredPosition.x, RT.anchoredPosition.y - ypos);
                ypos += 35;
                Text yeah = null;
                for (int i = 0; i < NGO.transform.childCount; i++)
                {
                    GameObject G = NGO.transform.GetChild(i).gameObject;

                    // The first child carrying a Text becomes the group label, and the child named
                    // "JoinIcon" is wired to join this channel.
                    if (yeah == null)
                    {
                        yeah = G.GetComponent<Text>();
                    }
                    if (G.name == "JoinIcon")
                    {
                        var UICJG = G.GetComponent<UICollabJoinGroup>();
                        UICJG.GroupID = C.ID;
                        UICJG.Connection = this;
                    }
                }
                yeah.text = C.Name;
                foreach (var U in Collaber.Users)
                {
                    if (U.ChannelID == C.ID)
                    {
                        GameObject NCO = Instantiate(ContactPrefab);


                        NCO.SetActive(true);
                        NCO.transform.SetParent(ContactPrefab.transform.parent, false);

                        NCO.GetComponent<RectTransform>().anchoredPosition = new Vector2(RT.anchoredPosition.x, RT.anchoredPosition.y - ypos);
                        ypos += 30;
                        yeah = null;
                        // The first child carrying a Text becomes the contact's name label. The
                        // row's CollabContactUI gets the name and UserID, and the message and
                        // share icons are hidden on this user's own row.
                        for (int i = 0; i < NCO.transform.childCount; i++)
                        {
                            yeah = NCO.transform.GetChild(i).gameObject.GetComponent<Text>();
                            if (yeah != null)
                            {
                                CollabContactUI CCUI = NCO.GetComponent<CollabContactUI>();
                                if(CCUI != null)
                                {
                                    if (U.UserID == GetServerUserIDFromName(Username)) // Disable Self-Messaging and Sharing
                                    {
                                        CCUI.MessageIcon.SetActive(false);
                                        CCUI.ShareIcon.SetActive(false);
                                    }
                                    CCUI.Name = U.Name;
                                    CCUI.UserID = U.UserID;
                                }
                                break;
                            }
                        }
                        yeah.text = U.Name;
                    }
                }
                AddChannelsUnder(C.ID, Depth + 10);
            }
        }
    }

    /// <summary>
    /// Asks the client to move this user into the channel with that ID.
    /// </summary>
    public void JoinGroup(int ID)
    {
        Collaber.MoveToChannel(ID);
    }

    public void SendTextMessageToUser(string s, int ID)
    {
        Collaber.SendTextMessageToUser(s, ID);
    }


    /// <summary>
    /// Goes to the current channel unless a private target is set in ConnectedTo, in which case it
    /// goes only to that user; FixedUpdate's queued broadcasts go the same way.
    /// </summary>
    public void SendTextMessageToGroup(string s, int ID = -1)
    {

        if (ID == -1)
            ID = Collaber.ChannelID;
        if (ConnectedTo != -1)
        {
            SendTextMessageToUser(s, ConnectedTo);
        }
        else
        {
            Collaber.SendTextMessage(s);
        }
    }

    /// <summary>
    /// Receivers act on "BROADCAST^type^payload" only when the sender matches their BroadcasterID.
    /// </summary>
    public void BroadcastToGroup(string Message)
    {
        SendTextMessageToGroup("BROADCAST^" + Message);
    }

    /// <summary>
    /// Returns an empty string when the current channel ID is not in the client's channel list.
    /// </summary>
    public string ChannelName()
    {
        int ChanID = Collaber.ChannelID;
        foreach (var Chan in Collaber.Channels)
        {
            if (Chan.ID == ChanID)
            {
                return Chan.Name;
            }
        }
        return "";
    }
    /// <summary>
    /// Rebuilds the whole list: clears old rows, adds the channel tree under the root, then a
    /// "General" group row for channel 0 followed by the users whose ChannelID is 0.
    /// </summary>
    public void UpdateChannelList()
    {
        Clear();
        AddChannelsUnder(Collaber.RootChannel.ID);

       
        #region Moved
        GameObject NGO = Instantiate(GroupPrefab);
                NGO.SetActive(true);
                NGO.transform.SetParent(GroupPrefab.transform.parent, false);

                RectTransform RT = GroupPrefab.GetComponent<RectTransform>();
                NGO.GetComponent<RectTransform>().anchoredPosition = new Vector2(RT.anchoredPosition.x, RT.anchoredPosition.y - ypos);
                ypos += 35;
                Text yeah = null;
                for (int i = 0; i < NGO.transform.childCount; i++)
                {
                    GameObject G = NGO.transform.GetChild(i).gameObject;

                    if (yeah == null)
                    {
                        yeah = G.GetComponent<Text>();
                    }
                    if (G.name == "JoinIcon")
                    {
                        var UICJG = G.GetComponent<UICollabJoinGroup>();
                        UICJG.GroupID = 0;
                        UICJG.Connection = this;
                    }
                }
                yeah.text = "General";
                // The General contacts are placed with the group template's parent and position,
                // unlike the rows made in AddChannelsUnder.
                foreach (var U in Collaber.Users)
                {
                    if (U.ChannelID == 0)
                    {
                        NGO = Instantiate(ContactPrefab);


                        NGO.SetActive(true);
                        NGO.transform.SetParent(GroupPrefab.transform.parent, false);
                        RT = GroupPrefab.GetComponent<RectTransform>();
                        NGO.GetComponent<RectTransform>().anchoredPosition = new Vector2(RT.anchoredPosition.x, RT.anchoredPosition.y - ypos);
                        ypos += 30;
                        yeah = null;
                        for (int i = 0; i < NGO.transform.childCount; i++)
                        {
                            yeah = NGO.transform.GetChild(i).gameObject.GetComponent<Text>();
                            if (yeah != null)
                            {
                                CollabContactUI CCUI = NGO.GetComponent<CollabContactUI>();
                                if(CCUI != null)
                                {
                                    if (U.UserID == GetServerUserIDFromName(Username)) // Disable Self-Messaging and Sharing
                                    {
                                        CCUI.MessageIcon.SetActive(false);
                                        CCUI.ShareIcon.SetActive(false);
                                    }
                                    CCUI.Name = U.Name;
                                    CCUI.UserID = U.UserID;
                                }
                                break;
                            }
                        }
                        yeah.text = U.Name;
                    }
                }
        #endregion

    }

    /// <summary>
    /// Handles the caret-separated control messages below and passes everything else to the chat
    /// session. A "CONFIRMBROADCAST^id" naming this session turns on broadcasting and is consumed;
    /// one naming another session falls through and appears as chat.
    /// </summary>
    public void TextMessageArrived(string S,int Frm, bool IsPrivate)
    {
        if (S.StartsWith("CONFIRMBROADCAST"))
        {
            string[] s = S.Split('^');
            if (s.Length > 1)
            {
                if (int.Parse(s[1]) == GetSessionID())
                {
                    IsBroadcasting = true;
                    return;
                }
            }
        }
        // "BROADCAST^type^payload" with at least three parts is always consumed, but it is applied
        // only when it comes from BroadcasterID; shorter messages show as chat.
        if (S.StartsWith("BROADCAST^"))
        {
            string[] s = S.Split('^');
            if (s.Length > 2)
            {
                if(Frm == BroadcasterID)
                    NewBroadcastArrived(Frm, s[1], s[2]);
                return;
            }
        }
        else if (S.StartsWith("SHARE^"))
        {
            string[] s = S.Split('^');
            if (s.Length > 2)
            {
                NewShareArrived(Frm, s[1], s[2], IsPrivate);
                return;
            }
        }
        else if (S.StartsWith("CONFIRM^"))
        {

            string[] s = S.Split('^');
            if (s.Length > 2)
            {
                if (s[1] == "BROADCAST")
                {
                    if (ConfirmWaiting.Contains("BROADCAST"))
                    {
                        ConfirmWaiting.Remove("BROADCAST");
                        BroadcasterID = Frm;
                        Debug.Log("Broadcast confirmation recieved, now recieving broadcasts from: " + BroadcasterID);
                    }
                }
                return;
            }
        }
        // A plain message marks unread when the message tab is hidden. A message whose sender name
        // equals Username is echoed through SendDummyMessage instead of being shown as from
        // another user.
        if (!MessageTab.activeSelf)
            MessageReady = true;
        int SessionID = Frm;
        string FromName = GetServerUserNameFromID(Frm);
        if(FromName == Username)
        {
            ChatSession.SendDummyMessage(S);
        }
        else
        {
            ChatSession.NewMessageFromUser(S, FromName, SessionID, IsPrivate);
        }
       
    }

    public void CloseAllTabs()
    {
        GroupTab.SetActive(false);
        MessageTab.SetActive(false);
        VoiceTab.SetActive(false);
        ShareTab.SetActive(false);
        ShareNoticeTab.SetActive(false);
    }

    /// <summary>
    /// One share line: who sent it, the handler's action text, the payload, the handler, and the
    /// handler's accept flags.
    /// </summary>
    public class ShareQueueItem
    {
        public string Username;
        public string Action;
        public string Payload;
        public IShareHandler Handler;
        public bool CloseOnAccept;
        public bool RemoveOnAccept;
        public bool IsPrivate;
        public ShareQueueItem(string Uname, string Act, string Pay, IShareHandler H, bool Close, bool Remove, bool Private = false)
        {
            Username = Uname;
            Action = Act;
            Payload = Pay;
            Handler = H;
            CloseOnAccept = Close;
            RemoveOnAccept = Remove;
            IsPrivate = Private;
        }
    }

    /// <summary>
    /// The last share this client handled itself. An arriving share with the same action and
    /// payload is ignored, which stops this client's own share from being applied twice.
    /// </summary>
    ShareQueueItem LastSQI = null;
    List<ShareQueueItem> ShareQueue = new List<ShareQueueItem>();

    int HandlingShare = -1;

    /// <summary>
    /// Scans this GameObject's components. The "as" cast gives null for components that are not
    /// handlers, and the exception that follows is swallowed, so the first handler whose
    /// ShareCommand equals Typ is returned, or null.
    /// </summary>
    IShareHandler GetShareHandler(string Typ)
    {
        foreach (MonoBehaviour ComponentObj in gameObject.GetComponents<MonoBehaviour>())
        {
            try
            {
                IShareHandler ISH = ComponentObj as IShareHandler;
                if (ISH.ShareCommand == Typ)
                    return ISH;
            }
            catch
            {
                
            }
        }
        return null;
    }

    /// <summary>
    /// Names the sender by UserID ("Web User" if unknown). For REQUESTBROADCAST and ASKBROADCAST
    /// the payload becomes the sender's ID, and ASKBROADCAST is dropped unless it named this user's
    /// server ID. A repeat of the last self-handled share is ignored. Own shares run at once and
    /// are labelled "You". Every share that is kept goes into the chat, marking unread when the
    /// message tab is hidden.
    /// </summary>
    public void NewShareArrived(int Origin, string Typ, string Payload, bool IsPrivate)
    {
        IShareHandler IFace = GetShareHandler(Typ);
        if (IFace != null)
        {
            string ByName = "";
            foreach (var usr in Collaber.Users)
            {
                if (usr.UserID == Origin)
                {
                    ByName = usr.Name;
                }
            }
            if (IFace.ShareCommand == "REQUESTBROADCAST" || IFace.ShareCommand == "ASKBROADCAST")
            {
                if (IFace.ShareCommand == "ASKBROADCAST" && Payload != GetServerUserIDFromName(Username).ToString())
                    return;   // asked of another user
                Payload = Origin.ToString();
            }
            if (ByName == "")
                ByName = "Web User";
            ShareQueueItem SQI = new ShareQueueItem(ByName, IFace.ActionName(ByName, Payload), Payload,IFace, IFace.CloseOnAccept(), IFace.RemoveOnAccept(), IsPrivate);
            // A private share while VRCameraState.Style is not 0 is applied at once, before the
            // duplicate check, and is still added to the chat below.
            if (IsPrivate && VRCameraState.Style != 0)
            {
                SQI.Handler.HandleShare(SQI.Payload);
            }
             if (LastSQI != null && LastSQI.Action == SQI.Action && LastSQI.Payload == SQI.Payload)
            {
                return;
            }
            else
            {
                if (ByName == Username)
                {
                    LastSQI = SQI;
                    SQI.Handler.HandleShare(SQI.Payload);
                    SQI.Username = "You";
                }
                ChatSession.AddShareLine(SQI, true);
                if (!MessageTab.activeSelf)
                    MessageReady = true;
            }
        }
    }
    /// <summary>
    /// Broadcast items skip the chat and the queue: when they come from BroadcasterID and a handler
    /// matches the type, the handler runs straight away.
    /// </summary>
    public void NewBroadcastArrived(int Origin, string Typ, string Payload)
    {
        if (Origin == BroadcasterID)
        {
            IShareHandler IFace = GetShareHandler(Typ);
            if (IFace != null)
            {
                string ByName = "";
                foreach (var usr in Collaber.Users)
                {
                    if (usr.UserID == Origin)
                    {
                        ByName = usr.Name;
                    }
                }
                if (ByName == "")
                    ByName = "Broadcaster";
                ShareQueueItem SQI = new ShareQueueItem(ByName, IFace.ActionName(ByName, Payload), Payload, IFace, IFace.CloseOnAccept(), IFace.RemoveOnAccept(), false);
                SQI.Handler.HandleShare(SQI.Payload);
            }
        }
    }

    /// <summary>
    /// Rebuilds one row per handler component with a non-empty ShareName whose type is not
    /// Broadcast. The explicit cast throws on other components, and the catch skips them. The
    /// template is kept hidden and left in place.
    /// </summary>
    public void RefreshShareList()
    {
        ypos = 0;
        Transform Parent = ShareList.transform.GetChild(0);

        for (int i = 0; i < Parent.childCount; i++)
        {
            GameObject G = Parent.GetChild(i).gameObject;
            if (G != SharePrefab)
                Destroy(G);
        }
        foreach (MonoBehaviour ComponentObj in gameObject.GetComponents<MonoBehaviour>())
        {
            try
            {
                IShareHandler ISH = (IShareHandler)ComponentObj;
                SharePrefab.SetActive(false);
                string Nam = ISH.ShareName();
                if (Nam != "" && ISH.GetShareType() != IShareType.Broadcast)
                {
                    GameObject NII = Instantiate(SharePrefab);

                    NII.SetActive(true);
                    NII.transform.SetParent(SharePrefab.transform.parent, false);

                    RectTransform RT = SharePrefab.GetComponent<RectTransform>();
                    NII.GetComponent<RectTransform>().anchoredPosition = new Vector2(RT.anchoredPosition.x, RT.anchoredPosition.y - ypos);
                    ypos += 35;

                    Text yeah = null;

                    for (int i = 0; i < NII.transform.childCount; i++)
                    {
                        GameObject G = NII.transform.GetChild(i).gameObject;

                        if (yeah == null)
                        {
                            yeah = G.GetComponent<Text>();
                        }
                    }

                    yeah.text = Nam;
                    NII.GetComponent<UIShareAction>().Handle = ISH;
                }
            }
            catch
            {
                continue;
            }
        }
    }

    /// <summary>
    /// Receivers split on carets, so GetPayload is expected to start with the type and a caret. An
    /// empty payload sends nothing and keeps the current target; otherwise the target from before
    /// ShareWith is restored.
    /// </summary>
    public void SendShare(IShareHandler ISH)
    {
        if (ISH.GetPayload() != "")
        {
            SendTextMessageToGroup("SHARE^" + ISH.GetPayload());
            ConnectedTo = PreviousConnectedTo;
        }
    }

    public void HasConnected()
    {
        ConnectAnim.SetBool("Connected", true);
    }

    public GameObject ShareList;
    public GameObject SharePrefab;

    public void DisableOverlays()
    {

        foreach (var item in DisableObjects)
        {
            if (item != null)
                item.SetActive(false);
        }
    }

    public void EnableOverlays()
    {
        foreach (var item in DisableObjects)
        {
            if (item != null)
                item.SetActive(true);
        }
    }

    public static string GetCurrentUsername()
    {
        return Instance.Username;
    }

    public static bool Broadcasting
    {
        get
        {
            return Instance.IsBroadcasting;
        }
        set
        {
            Instance.IsBroadcasting = value;
        }
    }

    /// <summary>
    /// Turned on by a CONFIRMBROADCAST naming this session; it drives the broadcast buttons in
    /// FixedUpdate.
    /// </summary>
    public bool IsBroadcasting = false;

    /// <summary>
    /// Cleared by Reconnect and set by LoadConfiguration, so settings load once per connection.
    /// </summary>
    private bool ConfigLoaded = false;
    public PopupTextEntry PopupText;
    /// <summary>
    /// True while ConnectToServer is attempting or holding a connection; Update waits for false
    /// before a reconnect.
    /// </summary>
    public bool ThreadAlive = false;

    #region VOICE CHAT CODE
    /// <summary>
    /// Float offset into the frame at the head of QueuedBuffers where the next AudioRead continues.
    /// </summary>
    int ContinueReadFrom=0;
    int ContinueWriteTo=0;

    NSpeex.SpeexEncoder Encoder;
    NSpeex.SpeexDecoder Decoder;
    NSpeex.SpeexJitterBuffer JitterBuffer;



    AudioSource CircularSource;


    public Text VoiceChatSpecial;
    public GameObject VoiceChatPerson;
    public GameObject VoiceChatScroller;




    /// <summary>
    /// Microphone recording clip from Microphone.Start; OnDestroy destroys it.
    /// </summary>
    AudioClip AudioBuffer;
    bool Buffering = false;
    /// <summary>
    /// Sample position in the microphone clip up to which audio has been sent; it is reset to 0 on
    /// each press.
    /// </summary>
    int LastSamples;
    /// <summary>
    /// Length of the looping microphone clip in samples; used to count samples when the recording
    /// position wraps.
    /// </summary>
    int SampMax;
    /// <summary>
    /// Minimum number of new samples before Update sends audio: one tenth of a second at the
    /// capture rate.
    /// </summary>
    int SampleThreshold;

    /// <summary>
    /// Aborted at quit and on destroy; any error while aborting just drops the reference.
    /// </summary>
    Thread IncomingThread;
    #endregion

    #region SHARE CHAT CODE
    public Text ShareNoticeText;
    AudioSource ShareASource;
    public AudioClip ShareSound;
    #endregion

    #region COLLAB CLIENT BASE
    int ExcessBytes;
    /// <summary>
    /// Sized to one encoder frame with ExcessBytes reset to 0 when the first microphone is chosen.
    /// </summary>
    byte[] Excess;
    #endregion

    /// <summary>
    /// Current push-to-talk state; WasPTT holds the previous frame's value for edge detection.
    /// </summary>
    bool PTT = false;
	bool WasPTT = false;
}
