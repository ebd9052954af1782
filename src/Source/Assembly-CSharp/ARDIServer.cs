/*
 * Keeps the client's link to one server: it turns a typed server string into host, port, path,
 * credentials and asset number, then a coroutine probes /api/connect over https and falls back to
 * http. The XML reply fills services, settings, sites, alert sources and whether login is needed;
 * a login may follow. Once connected, ConnectionComplete loads the schema of properties,
 * relationships and comparisons, fetches persistent user data, and the schema step goes on to the
 * licence check. WebServerURL, WebPortNumber, Protocol and m_AuthCode are shared state: Sign,
 * FetchAPI and SubscriptionURL build every later request from them, so Connect or Start must run
 * first. Recent addresses persist in PlayerPrefs as ServerNameCount plus AddressList0..n, and
 * InterScene carries details across scene loads.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using ARDI;
using System.Xml;
using Object = UnityEngine.Object;

public class ARDIServer : MonoBehaviour {

	public enum HttpProtocol {
		http,
		https
	};
	
	/// <summary>
	/// Operator a Comparison applies to its two properties; LoadSystemConfig chooses it from the
	/// third '|' field of a COMP property: "-", "+", "A", "U" or "L".
	/// </summary>
	public enum Function
	{
		SUB, //subtraction
		ADD, //addition
		AVG, //average
		MAX, //take larger number | upper
		MIN, //take smaller number | lower
	}

	/// <summary>
	/// ConnectToServer sets connecting, failed, selecting, authrequired and connected; SetAuthCode
	/// moves authrequired to connected once a code arrives.
	/// </summary>
	public enum ConnectionStatus
	{
		disconnected,
		searching,
		connecting,
		selecting,
		authenticating,
		failed,
		authrequired,
		badversion,
		connected
	}
	
	/// <summary>
	/// One &lt;service&gt; element from the connect reply: Name is its name attribute and
	/// Parameters holds every other attribute, such as port, host or connect.
	/// </summary>
	[System.Serializable]
    public class Service
	{
		public string Name="";
		public Dictionary<string, string> Parameters = new Dictionary<string, string>();
	}
	
	/// <summary>
	/// One &lt;property&gt; from the configuration reply. Energy, AreaOfEffect and AreaCasting turn
	/// true when the attribute is present, whatever its value. Function is read only for type COMP
	/// and holds "id|id|op".
	/// </summary>
	public class Prop
	{
		public string Name;
		public int ID;
		public string Type;
		public bool AreaOfEffect;
		public bool AreaCasting;
		public bool Energy;
		public string Group = "";
		public string Function = "";
	}

	/// <summary>
	/// Built from a COMP property: the two ids come from its Function text, and the Prop references
	/// and names are looked up in ARDIProperties by those ids.
	/// </summary>
	[System.Serializable]
	public class Comparison
	{
		public Function CompFunc;
		public int IDProp1;
		public int IDProp2;
		
		public Prop DigProp1;
		public Prop DigProp2;
		
		public string CompName; //what shows up in property settings dropdown

		public string NameProp1;
		public string NameProp2;
	}
	
	/// <summary>
	/// One &lt;relationship&gt; type; Colour comes from a hex colour attribute, and ShowInWalker
	/// turns false when a hideinwalker attribute exists, whatever its value.
	/// </summary>
	public class Rel
	{
		public string Name;
		public int ID;
		public string Upstream;
		public string Downstream;
		public string Style;
		public bool ShowInWalker = true;
		public Color Colour = Color.white;
	}

	/// <summary>
	/// One child of &lt;sites&gt;: URL comes from its url attribute and Name from its inner text.
	/// </summary>
	public class Subsite
	{
		public string URL;
		public string Name;

		public Subsite(string U, string N)
		{
			URL = U;
			Name = N;
		}
	}

	/// <summary>
	/// Port 80 is treated as the default: HostName omits it.
	/// </summary>
	[HideInInspector]
	public int WebPortNumber = 80;

	public HttpProtocol Protocol;
	
	/// <summary>
	/// Filled from the host and port attributes of the collab and mumble services in the connect
	/// reply.
	/// </summary>
	[HideInInspector]
	public string CollabHost = "", MumbleHost = "";
    [HideInInspector]
    public int CollabPort = 8895, MumblePort = 6632;

    [HideInInspector]
    public string CollabGroup = "";
	/// <summary>
	/// Empty means it is derived from WebServerURL once the connection is verified.
	/// </summary>
	[HideInInspector]
	public string SubscriptionHost = "";
	[HideInInspector]
	public int SubscriptionPortNumber = 8079;
	
	/// <summary>
	/// Filled from &lt;setting&gt; elements and cleared at the start of each connect reply parse.
	/// </summary>
	[HideInInspector]
	public Dictionary<string, string> Settings = new Dictionary<string, string>();

	/// <summary>
	/// Host plus optional path, without scheme; ConnectNamedServer stores the port separately, but
	/// after verification this may hold "host:port/path".
	/// </summary>
	public string WebServerURL = "";
	/// <summary>
	/// Number after '#' in a server string; SetAssetID also sets it.
	/// </summary>
	public int EnvironmentAsset = 5;
	
    public bool ConnectionRequired = true;
	
	/// <summary>
	/// Sent as apicode by Sign, SignPost and the POST FetchAPI; an empty value sends requests
	/// unsigned.
	/// </summary>
	private string m_AuthCode = "";
	public Animator ButtonAnimator;
	public string Username;
	public string Password;
	/// <summary>
	/// Raw reply text of getuserpersistent; it keeps its old value if that request fails.
	/// </summary>
	private string m_Persistent = "";
	public bool GuestMode = false;


	private bool m_CanEdit = false;
	private bool m_Admin = false;
	
	[HideInInspector]
	public string ServerName;
	
	string TmpServerName = "server.example";
	
	/// <summary>
	/// Runs ClientThread for discovery; Start creates it only when no server could be chosen, and
	/// OnDestroy aborts it.
	/// </summary>
	private Thread MonitorThread;
	float MessageTimer = -1f;
	string Message = "";
	private ConnectionStatus m_ConStatus;
	string TmpUsername="";
	string TmpPassword="";
	public bool Passive = false;
	public string FullServerName="";
	
	int ConnectionProcess = -1;

	public PopupLogin LoginUI;

    public bool IsEditor
    {
        get { return m_CanEdit; }
    }
    
    public bool IsAdmin
    {
        get { return m_Admin; }
    }

    /// <summary>
    /// Name-to-id map from dynalertsource elements; ConnectToServer overwrites entries by name and
    /// does not clear the dictionary first.
    /// </summary>
    public Dictionary<string, int> DynamicAlertSources = new Dictionary<string, int>();

    public ConnectionStatus Connection
	{
		get { return m_ConStatus; }
	}

	bool m_Connected = false;
	public string FriendlyName="";
	
	public bool Connected
	{
		get { return m_Connected; }
	}
	
	bool m_Authenticated = false;

	/// <summary>
	/// Stays null until a reply contains &lt;sites&gt;, which replaces the whole list.
	/// </summary>
	[HideInInspector]
	public List<Subsite> SubSites;

	bool ShowUI = false;

	public Texture2D StatusBackground;
	public Texture2D StatusForeground;
	public Texture2D StatusWaiting;
	public Texture2D StatusUpdates;

	float UpdateRot;
	float WaitingRot;

	DynamicServerSource DSS;
		
	public bool LoggedIn
	{
		get { return m_Authenticated; }
	}

	/// <summary>
	/// Clears the connection and login flags and the code, but leaves m_ConStatus, the address and
	/// the edit/admin flags as they were.
	/// </summary>
	public void Disconnect()
	{
		m_Connected = false;
		m_Authenticated = false;
		m_AuthCode = "";
	}
	
	/// <summary>
	/// A level other than builder or admin leaves m_CanEdit and m_Admin unchanged. The connection
	/// is completed only when the code is non-empty and ConnectToServer stopped at authrequired;
	/// ConnectionComplete then loads the configuration. m_Authenticated is not set here.
	/// </summary>
	public void SetAuthCode(string code, string level="ro")
	{
		Debug.Log("Authenticated: "+level);
		m_AuthCode = code;
		
		if (level=="builder")
		{
			m_CanEdit = true;
			m_Admin = false;
		}
		
		if (level=="admin")
		{
			m_CanEdit = true;
			m_Admin = true;
		}
		
		if (code!="" && m_ConStatus == ConnectionStatus.authrequired)
		{
			m_Connected = true;
			m_ConStatus = ConnectionStatus.connected;
			if (ButtonAnimator!=null) ButtonAnimator.SetBool("Connected", true);
			ConnectionComplete();
		}
	}
	
	public string AuthCode
	{
		get { return m_AuthCode; }
	}
	
	/// <summary>
	/// Returns WebServerURL whatever the port, so a port appears only if it is already part of
	/// WebServerURL.
	/// </summary>
	public string WebURL 
	{
		get { if (WebPortNumber==80) return WebServerURL;
            return WebServerURL;}
	}

	public string FullURL
	{
		get { return GetProtocol()+"://"+WebURL; }
	}
	
    /// <summary>
    /// For example WebServerURL "host" with port 8080 gives "host:8080", and with port 80 just
    /// "host".
    /// </summary>
    public string HostName
    {
		get {
			if (WebPortNumber == 80) return WebServerURL;
			return WebServerURL + ":" + WebPortNumber;
		}
    }

	public string SubscriptionURL(string action, string SubID, string format="xml")
	{
		if (Protocol == HttpProtocol.https) {
			return FullURL + "/data/livedata?action=" + action + "&port=" + SubscriptionPortNumber + "&format=" + format + "&id=" + SubID;
		} else {
			if (SubscriptionHost != "") {
				return GetProtocol () + "://" + SubscriptionHost + ":" + SubscriptionPortNumber + "/" + action;
			} else {
				return GetProtocol () + "://" + WebServerURL.Replace (":" + WebPortNumber, ":" + SubscriptionPortNumber) + "/" + action;
			}
		}
	}
	
	/// <summary>
	/// Falls back to WebServerURL, which may carry a port or path, when no subscription host is
	/// set; the setter writes SubscriptionHost directly.
	/// </summary>
	public string SubscriptionHostName {
		get {
			if (SubscriptionHost == "") {
				return WebServerURL;
			}

			return SubscriptionHost;
		}
		set {
			SubscriptionHost = value;
		}
	}
	
    /// <summary>
    /// Receives the response body, or null when the request reports an error.
    /// </summary>
    public delegate void DataCallback(string Content);

    /// <summary>
    /// GET request signed through Sign; the overload below posts a form instead.
    /// </summary>
    public void CallAPI(string URL, DataCallback CB)
	{
		StartCoroutine(FetchAPI(URL, CB));
	}

    public void CallAPI(string URL, Dictionary<string,string> Parameters, DataCallback CB)
    {
        StartCoroutine(FetchAPI(URL, Parameters, CB));
    }
	
	public string GetProtocol()
	{
		if (Protocol == HttpProtocol.https)
			return "https";
		
		return "http";
	}

	IEnumerator FetchAPI(string URL, DataCallback CB)
	{
        string Addr = Sign(GetProtocol() + "://" + WebURL + "/api/"+URL);
        
        Debug.LogWarning("Requesting API Function - " + URL);
		
		WWW www = new WWW(Addr);
		yield return www;

		if (!string.IsNullOrEmpty(www.error))
		{
			Debug.LogError("API Request on "+URL+" Failed - "+www.error);
            CB(null);
        }
		else
		{
            CB(www.text);
		}
	}

	/// <summary>
	/// The code travels as an apicode form field rather than in the query string; Params must not
	/// be null because it is enumerated.
	/// </summary>
	IEnumerator FetchAPI(string URL, Dictionary<string, string> Params, DataCallback CB)
	{
        string Addr = GetProtocol() + "://" + WebURL + "/api/"+URL;

		Debug.LogWarning("Requesting API Function - " + Addr);

        WWWForm form = new WWWForm();
        foreach (var P in Params)
        {
            form.AddField(P.Key, P.Value);
        }

	    if (m_AuthCode != null && m_AuthCode != "")
	    {
	        form.AddField("apicode", m_AuthCode);
	    }
        
        WWW www = new WWW(Addr, form);
        yield return www;


        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.LogError("API Request on " + URL + " Failed - " + www.error);
            CB(null);
        }
        else
        {
            CB(www.text);
        }
    }
	
	/// <summary>
	/// Asks for the user's persistent data with camera=true; it is started by ConnectionComplete.
	/// </summary>
	IEnumerator GetPersistentData()
	{
		string Addr = Sign(GetProtocol() + "://" + WebURL + "/api/getuserpersistent"+"?camera=true");
		
		Debug.LogWarning("Requesting Persistent Data- " + WebURL);
		
		WWW www = new WWW(Addr);
		yield return www;

		if (string.IsNullOrEmpty(www.error))
		{
			m_Persistent = www.text;
		}
		else
		{
			Debug.LogError("Failed TO Get Persistent Data: " + www.error);
		}
	}
	
	public string UserPersistent { get { return m_Persistent; } }

	public List<Service> Services = new List<Service>();
	
	public List<Prop> ARDIProperties = new List<Prop>();
	
	public List<Rel> ARDIRelationships = new List<Rel>();

	public List<Comparison> ARDIComparisons = new List<Comparison>();

	/// <summary>
	/// An address set in the inspector skips everything here. Otherwise preference order is
	/// InterScene details, then the last saved ServerName, then a discovery thread; the
	/// recent-address list is read from PlayerPrefs first.
	/// </summary>
	void Start()
	{
		if (WebServerURL != "")
			return;
		
		int Count = int.Parse(PlayerPrefs.GetString("ServerNameCount", "0"));

		if (Count == 0)
			RecentAddresses = null;
		else
			RecentAddresses = new string[Count];

		for (int i =0; i < Count; ++i) {
			RecentAddresses[i] = PlayerPrefs.GetString ("AddressList" + i, "");
		}
			
		InterScene I = InterScene.Get();
		// The InterScene fields are rebuilt into the string ConnectNamedServer parses: user "u",
		// password "p", URL "host", port 8080 and asset 3 give "u:p@host:8080#3". The port is
		// appended only when the URL has no ':'.
		if (I.ServerURL.Trim() != "")
		{
			Debug.Log("Inter-Scene ARDI Server Details Specified - '"+I.ServerURL+"'");

			Username = I.Username;
			Password = I.Password;
			WebPortNumber = I.Port;
			m_AuthCode = I.AuthKey;

			string S = I.ServerURL;
			
			if (Username != "")
				S = Username + ":" + Password + "@" + I.ServerURL;

			if (WebPortNumber != 80 && I.ServerURL.IndexOf(':') == -1)
			{
				S = S + ":" + WebPortNumber;
			}

			if (I.AssetNumber > 0)
				S = S + "#" + I.AssetNumber;
			// ConnectNamedServer empties InterScene.ServerURL, so these details are used once.
			ConnectNamedServer(S);
			Connect();
			return;
		}
		else
		{
			Debug.Log("************************************** IinterScene NOT FOUND!");
			// ServerName holds FullServerName, saved after a verified connection made without
			// Quiet; the log keeps only the part after the last '@' so credentials are not
			// printed.
			string LastServerName = PlayerPrefs.GetString("ServerName");
			if (LastServerName != null && LastServerName!="")
			{
				Debug.LogWarning("Connecting to ARDI Server: "+LastServerName.Substring(LastServerName.LastIndexOf('@') + 1));
				ConnectNamedServer(LastServerName);
				Connect();
				return;
			}
			else
			{
				Debug.Log("Hmmm...no stored preferences. We've got to try something simpler!");
				if (WebServerURL != "")
				{
					Debug.Log("Got a URL here that I might be able to play with...");
					ConnectNamedServer(WebServerURL);
					Connect();
					return;
				}
			}
		}
		
		// Only reached when neither InterScene nor PlayerPrefs named a server.
		if (Passive == false)
		{
			MonitorThread = new Thread(ClientThread);
			MonitorThread.Start();
		}
	}

	/// <summary>
	/// Resets address and ports to their defaults and flags the UI; the auth code and connection
	/// flags are left alone.
	/// </summary>
	public void Close()
	{
		WebPortNumber = 80;
		WebServerURL = "";
		SubscriptionPortNumber = 8079;
		ShowUI = true;
	}
	
	/// <summary>
	/// Runs on a worker thread and blocks in GetRunningServer. A reply with a non-zero web port
	/// sets WebServerURL to the announcing address; it does not start Connect, and errors reading
	/// the reply are swallowed.
	/// </summary>
	void ClientThread()
	{
		if (WebServerURL == "")
		{
			ARDI.AutoDiscoveryClient Client = new ARDI.AutoDiscoveryClient();
			Client.ServerName = "ARDI";
			
			ARDI.AutoDiscoveryClient.ServerDetails Announcement = Client.GetRunningServer();
			
			if (Announcement != null)
			{
				try
				{
					WebPortNumber = Announcement.WebServerPort;
					if (WebPortNumber != 0)
					{
						WebServerURL = Announcement.Endpoint.Address.ToString();
						ShowMessage("Connecting To " + WebServerURL);
					}
				}
				catch
				{
				}
			}
		}
	} 
	
	/// <summary>
	/// Empty body, so every call has no effect.
	/// </summary>
	void ShowMessage(string Msg)
	{ }
	
	/// <summary>
	/// x must be a valid index; the others keep their order in an array one shorter, then the count
	/// and the entries are rewritten to PlayerPrefs. Start reads entries only up to the new count.
	/// </summary>
	void RemoveServer(int x)
	{
		string[] NewList = new string[RecentAddresses.Length - 1];
		int o = 0;
		for (int i =0; i < RecentAddresses.Length; i++)
		{
			if (i != x)
			{
				NewList[o] = RecentAddresses[i];
				o++;
			}
		}
		
		RecentAddresses = NewList;
		
		Debug.Log("Removed Server - There Are Now " + RecentAddresses.Length);
		
		PlayerPrefs.SetString("ServerNameCount", RecentAddresses.Length.ToString());

		for (int i =0; i < RecentAddresses.Length; ++i) {
			PlayerPrefs.SetString("AddressList"+i, RecentAddresses[i]);
		}
	}

	void ConnectNamedServer(string S)
	{
		InterScene.Get().ServerURL = "";

		if (S.Length > 5 && S.Substring(0, 6) == "https:")
		{
			Protocol = HttpProtocol.https;
			S = S.Substring(8);
		}

		SubscriptionHost = "";
		m_Connected = false;
		if (ButtonAnimator != null)
		{
			ButtonAnimator.SetBool("Connected", false);
			ButtonAnimator.SetBool("WantSubscription", false);
			ButtonAnimator.SetBool("Subscribed", false);
		}

		FullServerName = S.Trim();
		Username = "";
		Password = "";

		//credentials come before the '@'
		int At = S.LastIndexOf('@');
		// LastIndexOf lets the credentials hold '@'; the split at the first ':' lets the password
		// hold ':'. Credentials with no ':' are dropped and leave both fields empty.
		if (At > -1)
		{
			string Credentials = S.Substring(0, At);
			S = S.Substring(At + 1);
			At = Credentials.IndexOf(":");
			if (At != -1)
			{
				Password = Credentials.Substring(At + 1);
				Username = Credentials.Substring(0, At);
			}
		}

		//the environment asset follows the '#'
		int Hash = S.IndexOf('#');
		// A non-numeric asset keeps the old EnvironmentAsset, but the '#' part is still cut off.
		if (Hash > -1)
		{
			try
			{
				EnvironmentAsset = int.Parse(S.Substring(Hash + 1));
			}
			catch
			{
			}
			S = S.Substring(0, Hash);
			Debug.Log("New Server Name: " + S + " and Environment Is " + EnvironmentAsset);
		}

		// Only Parts[1] is read as the port; a non-numeric port falls back to 80 for http or 443
		// for https.
		string[] Parts = S.Split(new char[] { ':' });
		if (Parts.Length == 1)
		{
			WebServerURL = Parts[0];
			if (Protocol == HttpProtocol.http)
				WebPortNumber = 80;
			else
				WebPortNumber = 443;

			ShowMessage("Connecting To " + WebServerURL);
			Debug.Log("Connecting To: " + WebServerURL);
			ShowUI = false;
		}
		else
		{
			WebServerURL = Parts[0];
			string Path = "";
			// Anything from the first '/' after the port is a path, appended to WebServerURL once
			// the port is removed: "host:8080/app" becomes "host/app".
			int Slash = Parts[1].IndexOf('/');
			if (Slash != -1)
			{
				Path = Parts[1].Substring(Slash);
				Parts[1] = Parts[1].Substring(0, Slash);
			}

			try
			{
				WebPortNumber = int.Parse(Parts[1]);
			}
			catch
			{
				if (Protocol == HttpProtocol.http)
					WebPortNumber = 80;
				else
					WebPortNumber = 443;
			}

			ShowMessage("Connecting To " + WebServerURL + ":" + WebPortNumber + Path);
			Debug.Log("Connecting To: " + WebServerURL + ":" + WebPortNumber + Path);
			ShowUI = false;
			WebServerURL += Path;
		}

		// Holds the host, port and path text, with scheme, credentials and asset removed.
		CompleteURL = S;
	}

	bool Quiet = false;

	private bool AddServerMode = false;
	
	string[] RecentAddresses=null;
	public ServerBrowser Browser;
	public ADeniedUI AccessDenied;
	
	/// <summary>
	/// Browser must be assigned; the entry is keyed by the full server string.
	/// </summary>
	public void RefreshName(string Name)
	{
		Browser.NameServer(FullServerName, Name);
	}

	/// <summary>
	/// IDs of zero or less are ignored. Any old "#asset" is cut from FullServerName and the new one
	/// appended, so "u:p@host#7" with ID 9 becomes "u:p@host#9". FriendlyName keeps only the text
	/// after its first '@'. The details then go to InterScene before the scene loads, so the next
	/// scene's Start reconnects with them.
	/// </summary>
	public void SetAssetID(int ID, string Name)
	{
		if (ID <= 0)
			return;

		string F = FullServerName;
		int i = F.IndexOf('#');
		if (i > -1)
			F = F.Substring(0, i);

		i = FriendlyName.IndexOf('@');
		if (i > -1)
			FriendlyName = FriendlyName.Substring(i+1).Trim();

		string ReNamed = F + "#" + ID;
		Debug.Log("New Full URL: "+ReNamed.Substring(ReNamed.LastIndexOf('@') + 1)	+ " / " + Name+" @ "+FriendlyName);
		Browser.NameServer(ReNamed, Name + " @ "+FriendlyName);

		EnvironmentAsset = ID;
		
		InterScene Scene = InterScene.Get();
		Scene.ServerURL = WebServerURL;
		Scene.AssetNumber = ID;
		Scene.Username = Username;
		Scene.AuthKey = AuthCode;
		Scene.Password = Password;
		Scene.AuthKey = AuthCode;
		Scene.Password = Password;
		UnityEngine.SceneManagement.SceneManager.LoadScene("Virtual Environment");
	}

	private bool ShowAddServerPage = false;
	string CompleteURL = "";

	/// <summary>
	/// Removes ":80" and ":443" wherever they occur: "host:443/app" becomes "host/app".
	/// </summary>
	string CleanURL(string nm)
	{
		return nm.Replace(":80", "").Replace(":443", "");
	}
	
	/// <summary>
	/// Skipped when Quiet. After the scheme and default ports are stripped, a new address goes
	/// first; a list of 10 shifts down and drops its last entry. An address already present is
	/// neither added nor moved, and the whole list is rewritten to PlayerPrefs each time.
	/// </summary>
	void AddToServerList(string S)
	{
		if (Quiet)
			return;

		
		S = CleanURL(S);
		S = S.Replace("http://", "");
		S = S.Replace("https://", "");
		
		bool ExistsAlready = false;
		if (RecentAddresses != null)
		{
			foreach (string BackLine in RecentAddresses)
			{
				if (S == BackLine)
				{
					Debug.Log("This server is already in the list!");
					ExistsAlready = true;
					
				}
			}
		}
		
		if (!ExistsAlready)
		{
			if (RecentAddresses == null)
			{
				RecentAddresses = new string[1];
				RecentAddresses[0] = S;
			}
			else if (RecentAddresses.Length == 10)
			{
				for (int i = RecentAddresses.Length - 2; i >= 0; i--)
				{
					RecentAddresses[i + 1] = RecentAddresses[i];
				}

				RecentAddresses[0] = S;
			}
			else
			{
				string[] NewAddresses = new string[RecentAddresses.Length + 1];
				for (int i = 0; i < RecentAddresses.Length; i++)
				{
					NewAddresses[i + 1] = RecentAddresses[i];
				}
				
				NewAddresses[0] = S;
				RecentAddresses = NewAddresses;
			}
		}
		
		Debug.Log("Saving Server Address to List: "+RecentAddresses.Length);
		PlayerPrefs.SetString("ServerNameCount", RecentAddresses.Length.ToString());

		for (int i =0; i < RecentAddresses.Length; ++i) {
			PlayerPrefs.SetString ("AddressList" + i, RecentAddresses [i]);
		}

	}

	/// <summary>
	/// Builds "host:port[/path]", tries https first whatever Protocol was, then plain http, and
	/// parses the XML reply. Connect and ConnectSite start it and keep it in ConnectionCR; a port
	/// of 443 selects https up front.
	/// </summary>
	IEnumerator ConnectToServer()
	{
		m_ConStatus = ConnectionStatus.connecting;

		string ServerName = WebServerURL;
		int Port = WebPortNumber;

        Debug.Log("Raw Server Name : " + ServerName);

		if (Port == 443)
		{
			Protocol = HttpProtocol.https;
		}
     
		// Cuts a '#asset' that is still in WebServerURL; a non-numeric asset keeps the old value.
		int i = ServerName.IndexOf('#');
		if (i > -1)
		{
			try
			{
				EnvironmentAsset = int.Parse(ServerName.Substring(i+1));
			}
			catch
			{
			}
			ServerName = ServerName.Substring(0, i);
			Debug.Log("New Server Name: "+ServerName);
		}

		// The port goes between host and path and one trailing slash is dropped: "host/app/" with
		// port 80 becomes "host:80/app".
		i = ServerName.IndexOf('/');
		if (i > -1)
		{
			Debug.Log("Removing Components...");
			string Pre = ServerName.Substring(0, i);
			string Post = ServerName.Substring(i);
			if (Post[Post.Length-1]=='/')
			{
				Post=Post.Substring(0, Post.Length-1);
			}
			ServerName = Pre + ":" + Port + Post;
			Debug.Log("Final Result: "+ServerName);
		}
		else
		{
			ServerName = ServerName + ":" + Port;
		}
		Protocol = HttpProtocol.https;
		WebPortNumber = 443;
		Debug.Log("Confirming Settings With " + "https://" + ServerName.Replace(":80", "") + "/api/connect");
		WWW www = new WWW("https://" + ServerName.Replace(":80", "")+ "/api/connect");
		yield return www;

		// The fallback strips ":443" and switches to http port 80; after a https success ":80" is
		// dropped so ServerName matches the address that answered.
		if (!string.IsNullOrEmpty(www.error)) {
			Debug.LogWarning ("Secure Server Unavailable. Trying Insecure Server...");
			www = new WWW ("http://" + ServerName.Replace (":443", "") + "/api/connect");
			Protocol = HttpProtocol.http;
			WebPortNumber = 80;
			ServerName = ServerName.Replace(":443", "");
			yield return www;
		} else {
			ServerName = ServerName.Replace (":80", "");
		}

		// Both probes failed: status becomes failed and WebServerURL keeps its old value.
		if (!string.IsNullOrEmpty(www.error))
		{
			Debug.LogError("Connection Failed Accessing "+GetProtocol()+"://"+ServerName+"/api/connect - "+www.error);
			m_ConStatus = ConnectionStatus.failed;
			ButtonAnimator.SetBool("Connected", false);
			
			Debug.LogError("Final Web Server URL: " + WebServerURL);
		}
		else
		{
            
			bool Fail = false;
			bool AuthRequired=false;
			try
			{
				Debug.Log("Response: Connection Response Recieved");

				// Settings.Add throws on a duplicate setting name; that lands in the catch below
				// and marks the connection failed.
				Settings.Clear();

				XmlDocument XMLServerVariables = new XmlDocument();
				XMLServerVariables.XmlResolver = null;
				XMLServerVariables.LoadXml(www.text);
				
				XmlNodeList NameList = XMLServerVariables.GetElementsByTagName("name");
				if (NameList.Count > 0) FriendlyName = NameList[0].InnerText;
				
				// Guest mode stays on unless an authrequired or auth element has text other than
				// "no".
				GuestMode = true;
				
				NameList = XMLServerVariables.GetElementsByTagName("authrequired");
				if (NameList.Count>0)
				{
					if (NameList[0].InnerText != "no")
					{
						AuthRequired = true;
						GuestMode = false;
					}
				}
				
				NameList = XMLServerVariables.GetElementsByTagName("auth");
				if (NameList.Count>0)
				{
					if (NameList[0].InnerText != "no")
					{
						AuthRequired = true;						
						GuestMode = false;
					}
				}
				
				NameList = XMLServerVariables.GetElementsByTagName("sites");
				if (NameList.Count > 0)
				{
					//load sites!
					SubSites = new List<Subsite>();
					foreach (XmlNode ServiceNode in NameList[0])
					{
						SubSites.Add(new Subsite(ServiceNode.Attributes["url"].Value, ServiceNode.InnerText));
					}
					Debug.Log("Site List Loaded");
				}
				

				// WebServerURL takes the probed ServerName and the port goes back to the one
				// captured at the start, undoing the 443/80 set while probing; web and ssl
				// services below may change it again. Connect empties Services before this runs,
				// ConnectSite does not.
				NameList = XMLServerVariables.GetElementsByTagName("service");
				
				WebServerURL = ServerName;
				WebPortNumber = Port;
				
				foreach (XmlNode ServiceNode in NameList)
				{
					Service S = new Service();
					S.Name = ServiceNode.Attributes["name"].Value;
					
					foreach (XmlAttribute ALine in ServiceNode.Attributes)
					{
						if (ALine.Name != "name")
						{
							S.Parameters.Add(ALine.Name, ALine.Value);
						}
					}
					Services.Add(S);
					
					if (ServiceNode.Attributes["name"].Value == "web")
					{
						WebPortNumber = int.Parse(ServiceNode.Attributes["port"].Value);
					}
					
					if (ServiceNode.Attributes["name"].Value == "ssl")
					{
						Protocol = HttpProtocol.https;
						
						int p = WebPortNumber;
						WebPortNumber = int.Parse(ServiceNode.Attributes["port"].Value);
						
						ServerName = ServerName.Replace(":"+p, ":"+WebPortNumber);
						WebServerURL = WebServerURL.Replace(":"+p, ":"+WebPortNumber);
						
						WebServerURL = WebServerURL.Replace("http://", "https://");
						
						Debug.LogWarning("Using Secure Socket Layer: Port "+WebPortNumber+", "+WebServerURL);
					}
					
					if (ServiceNode.Attributes["name"].Value == "data")
					{
						SubscriptionPortNumber = int.Parse(ServiceNode.Attributes["port"].Value);
						
						XmlAttribute XA = (XmlAttribute)ServiceNode.Attributes.GetNamedItem("host");
						
						if (XA != null)
						{
							SubscriptionHost = XA.Value;
						}
					}

					if (ServiceNode.Attributes["name"].Value == "mumble")
					{
						MumblePort = int.Parse(ServiceNode.Attributes["port"].Value);
						
						XmlAttribute XA = (XmlAttribute)ServiceNode.Attributes.GetNamedItem("host");
						
						if (XA != null)
						{
							MumbleHost = XA.Value;
						}
					}

					// A defaultgroup attribute is also pushed to a CollabConnection found in the
					// scene, if one exists.
					if (ServiceNode.Attributes["name"].Value == "collab")
					{
						CollabPort = int.Parse(ServiceNode.Attributes["port"].Value);
						
						XmlAttribute XA = (XmlAttribute)ServiceNode.Attributes.GetNamedItem("host");
						
						if (XA != null)
						{
							CollabHost = XA.Value;
						}

						XA = (XmlAttribute)ServiceNode.Attributes.GetNamedItem("defaultgroup");

						if (XA != null)
						{
							CollabGroup = XA.Value;
							Debug.Log ("Group Attribute: " + XA.Value);
							CollabConnection CC = Object.FindObjectOfType<CollabConnection>();
							if (CC != null)
								CC.DefaultGroup = CollabGroup;
						}
					}
				}


				XmlNodeList DynamicAlertSourcesList = XMLServerVariables.GetElementsByTagName("dynalertsource");

				foreach (XmlNode ServiceNode in DynamicAlertSourcesList)
				{
					// A non-numeric id throws, which fails the whole connection in the catch
					// below.
					DynamicAlertSources[ServiceNode.Attributes["name"].Value] = int.Parse (ServiceNode.Attributes["id"].Value);
				}

				
				XmlNodeList SettingsList = XMLServerVariables.GetElementsByTagName("setting");

				foreach (XmlNode SettingsNode in SettingsList)
				{
					Settings.Add(SettingsNode.Attributes["name"].Value, SettingsNode.InnerText);
				}

				try
				{
					ShowMessage("Connected To " + WebServerURL + ":" + WebPortNumber);
				}
				catch
				{
				}
			}
			catch (System.Exception E)
			{
				Debug.LogError("Connection Failed Due To Exception - "+E.Message);
				m_ConStatus = ConnectionStatus.failed;
                
				Fail=true;
			}
			
			if (!Fail)
			{
				Debug.Log("ARDI Server '" + ServerName + "' Verified");
             
				TmpServerName = WebServerURL + ":" + WebPortNumber;
				
				bool ShowSitesPage = false;
				
				// A site list of more than one entry stops the login unless the URL is already a
				// "/s/" site path; status becomes selecting until ConnectSite picks one.
				if (SubSites != null)
				{
					if (SubSites.Count > 1)
					{
						if (WebServerURL.IndexOf("/s/") == -1)
						{
							ShowSitesPage = true;
						}
					}
				}



				// ConnectSite sets Quiet, so a chosen site never replaces the saved server.
				if (!Quiet)
					PlayerPrefs.SetString("ServerName", FullServerName);
				
				if (!ShowSitesPage)
				{
						m_ConStatus = ConnectionStatus.connected;
						
						try
						{
							// The host is cut at the first ':' or '/', whichever comes first:
							// "host:8080/app" and "host/app" both give "host".
							if (SubscriptionHost == "")
							{
								SubscriptionHost = WebServerURL;
								
								Debug.Log ("Initial Host Name: "+WebServerURL);
							
								int c = SubscriptionHost.IndexOf (':');
								int f = SubscriptionHost.IndexOf ('/');
								if (c == -1 || (f != -1 && f < c))
								{
									c = f;
								}
							
								if (c >= 0)
								{
									SubscriptionHost = SubscriptionHost.Substring (0, c);
								}							

								Debug.Log ("Simplified Subscription Host Name: "+SubscriptionHost);
							}
							else
							{
								Debug.Log ("Subscription Host Name: "+SubscriptionHost);
							}

							if (Browser != null)
							{	Browser.NameServer(FullServerName, FriendlyName);
							}

						}
						catch
						{
							Debug.LogError("WTF?");
						}
						
						//if there's a pre-existing password, let's assume the authentication is needed, and this is where we do it
						
						if (Password.Trim() != "")
						{
							// A stored password logs in at once. A failed request still marks the
							// link connected when login is optional; an authcode reply marks it
							// connected and authenticated and calls ConnectionComplete. Without a
							// builder or admin level both edit flags are cleared, and any outcome
							// that leaves the user unauthenticated shows AccessDenied.
							Debug.Log("Authenticating With Credentials "+Username+" @ http://"+ServerName+"/api/auth");
							
							WWWForm Form = new WWWForm();
							Form.AddField("username", Username);
							Form.AddField("password", Password);
	
							www = new WWW(GetProtocol()+"://" + WebURL + "/api/auth", Form);
							yield return www;

							if (!string.IsNullOrEmpty(www.error))
							{
								Debug.LogError("Authentication Query Failed - "+www.error);
								if (!AuthRequired)
								{
									m_Connected = true;
									if (ButtonAnimator!=null) ButtonAnimator.SetBool("Connected", true);
								}
								
								m_Authenticated = false;
							}
							else
							{
								Debug.Log("Authentication Response Received");
								XmlDocument XMLAuthResult = new XmlDocument();
								XMLAuthResult.XmlResolver = null;
								XMLAuthResult.LoadXml(www.text);
								
								XmlNodeList LoginError = XMLAuthResult.GetElementsByTagName("error");
								
								if (LoginError.Count > 0)
								{
									Debug.LogError("Authentication Failed");
								}
								else
								{
									LoginError = XMLAuthResult.GetElementsByTagName("authcode");
									if (LoginError.Count > 0)
									{
										m_Connected = true;
										if (ButtonAnimator!=null) ButtonAnimator.SetBool("Connected", true);
																				
										m_Authenticated = true;
										m_AuthCode = LoginError[0].InnerText;
										ConnectionComplete();
									}
									
									m_CanEdit = false;
									m_Admin = false;
									
									LoginError = XMLAuthResult.GetElementsByTagName("level");
									if (LoginError.Count > 0)
									{
										if (LoginError[0].InnerText == "builder")
										{
											m_CanEdit = true;
											m_Admin = false;
										}
										
										if (LoginError[0].InnerText == "admin")
										{
											m_CanEdit = true;
											m_Admin = true;
										}
									}
								}
							}
							
							if (!m_Authenticated)
							{
								AccessDenied.Trigger();
							}
						}
						else
						{
							// Without a password, a server that needs login and holds no code
							// stops at authrequired and shows the login popup; SetAuthCode
							// finishes the connection later.
							if (AuthRequired)
							{
								if (m_AuthCode == "")
								{
									m_ConStatus = ConnectionStatus.authrequired;
									LoginUI.PopupAt(PopupLogin.AppearOnSide.left, ButtonAnimator.gameObject, "Login to Server", "", "");
								}
							}
							else
							{
								Debug.Log("Authorisation Not Required - Connection Successful!");
								m_Connected = true;
								if (ButtonAnimator!=null) ButtonAnimator.SetBool("Connected", true);
								ConnectionComplete();
							}
						}
				}
				else
				{
					m_ConStatus = ConnectionStatus.selecting;
					Debug.Log("User needs to select a site before continuing...");
					if (ButtonAnimator!=null) ButtonAnimator.SetBool("Connected", true);
				}
			}
		}
	}
	
	/// <summary>
	/// OverrideURL, when given, replaces the /api/auth address. AR gets 0 on a request error or an
	/// error element and 1 on an authcode; a reply with neither never calls AR. A success stores
	/// the user and password but does not call ConnectionComplete.
	/// </summary>
	IEnumerator AuthInternal(string user, string pass, string OverrideURL="")
	{
		WWWForm Form = new WWWForm();
		Form.AddField("username", user);
		Form.AddField("password", pass);

        string Addr = GetProtocol() + "://" + WebURL + "/api/auth";
        if (OverrideURL != "")
        {
            Addr = OverrideURL;
        }
        
        WWW www = new WWW(Addr, Form);
        yield return www;

		if (!string.IsNullOrEmpty(www.error))
		{
			Debug.LogError("Authentication Query Failed - "+www.error);
			
			m_Authenticated = false;
			AR(0);
		}
		else
		{
			Debug.Log("Authentication Response Received");
			XmlDocument XMLAuthResult = new XmlDocument();
			XMLAuthResult.XmlResolver = null;
			XMLAuthResult.LoadXml(www.text);
			
			XmlNodeList LoginError = XMLAuthResult.GetElementsByTagName("error");
			
			if (LoginError.Count > 0)
			{
				Debug.LogError("Authentication Failed");
				AR(0);
				m_Authenticated = false;
			}
			else
			{
				LoginError = XMLAuthResult.GetElementsByTagName("authcode");
				if (LoginError.Count > 0)
				{
					m_Connected = true;
					if (ButtonAnimator!=null) ButtonAnimator.SetBool("Connected", true);
					
					m_Authenticated = true;
					m_AuthCode = LoginError[0].InnerText;
					Username = user;
					Password = pass;

					AR(1);
				}
				
				m_CanEdit = false;
				m_Admin = false;
				
				LoginError = XMLAuthResult.GetElementsByTagName("level");
				if (LoginError.Count > 0)
				{
					if (LoginError[0].InnerText == "builder")
					{
						m_CanEdit = true;
						m_Admin = false;
					}
					
					if (LoginError[0].InnerText == "admin")
					{
						m_CanEdit = true;
						m_Admin = true;
					}
				}
			}
		}
	}

    /// <summary>
    /// Called with 1 for success and 0 for failure.
    /// </summary>
    public delegate void AuthResponse(int Code);

    AuthResponse AR;

    /// <summary>
    /// AR is one shared field, so a second call before the first reply ends swaps the callback both
    /// replies use.
    /// </summary>
    public void AuthenticateUser(string Username, string Password, AuthResponse Au)
	{
        AR = Au;
        StartCoroutine(AuthInternal(Username, Password));
	}
	
	/// <summary>
	/// Both requests run side by side; the licence check starts only after the configuration
	/// request.
	/// </summary>
	void ConnectionComplete()
	{
		Debug.Log("Connection Complete!");
		StartCoroutine (RequestSystemConfig ());
        StartCoroutine(GetPersistentData());
    }
	
	public string Sign(string URL)
	{
        
		if (m_AuthCode != null && m_AuthCode != "") {
			if (URL.IndexOf ('?') == -1) {
				URL = URL + "?apicode=" + m_AuthCode;
			} else {
				URL = URL + "&apicode=" + m_AuthCode;
			}
		}

		return URL;
	}

	/// <summary>
	/// Returns the URL unchanged; only the form gains the apicode field.
	/// </summary>
	public string SignPost(string URL, WWWForm F)
	{
        
		if (m_AuthCode != null && m_AuthCode != "") {
			F.AddField ("apicode", m_AuthCode);
		}
		
		return URL;
	}

	/// <summary>
	/// At most one connection coroutine runs; each Connect or ConnectSite stops the previous one.
	/// </summary>
	Coroutine ConnectionCR;

	public bool ConnectionChanged = false;

	/// <summary>
	/// ConnectionChanged is only set here, never reset; calling it with no argument still counts as
	/// a change while WebServerURL is non-empty.
	/// </summary>
	public void Reconnect(string Server="")
	{
		if (Server != WebServerURL)
			ConnectionChanged = true;

		Connect(Server);
	}
	
	/// <summary>
	/// Clears Services, parses a new server string if one is given, then restarts the connection
	/// coroutine. The video step reads Services from the ARDIServer on DataCore's core object; a
	/// videofeed service passes its connect parameter to CameraSystem, otherwise CameraSystem is
	/// cleared and disabled.
	/// </summary>
	public void Connect(string Server="")
	{
		Services.Clear ();

		Quiet = false;
		
		Server = Server.Trim();
		
		if (Server != "")
		{
			ConnectNamedServer(Server);
		}
		
		if (ConnectionCR != null)
		{
			StopCoroutine(ConnectionCR);
		}
		
		ConnectionCR = null;
		
		ConnectionCR = StartCoroutine(ConnectToServer());
		
		bool h = false;

        foreach (var Line in DataCore.GetCore().GetComponent<ARDIServer>().Services)
        {
            if (Line.Name == "videofeed")
            {
                string I3 = Line.Parameters["connect"];
                Debug.Log("Video Feed Detected: Connecting to " + I3);

                CameraSystem Obj = DataCore.GetCore().GetComponent<CameraSystem>();
                if (Obj != null)
                {
                    Obj.ConnectString = I3;
                    Obj.Connect(I3);

                    Obj.enabled = true;
                    h = true;
                }
            }
        }
               
        if (!h)
        {
            Debug.Log("Video Feed Not Detected");
            CameraSystem Obj = DataCore.GetCore().GetComponent<CameraSystem>();
            Obj.ConnectString = "";
            Obj.Cameras.Clear();
            Obj.enabled = false;
        }
    }
    
	/// <summary>
	/// Like Connect but with Quiet set, so the site is not saved; Services and CameraSystem are
	/// left alone.
	/// </summary>
	public void ConnectSite(string Server="")
	{
        Quiet = true;
        if (Server != "")
		{
            ConnectNamedServer(Server);
        }
        
        if (ConnectionCR != null)
		{
            StopCoroutine(ConnectionCR);
        }
        
        ConnectionCR = null;
		
		ConnectionCR = StartCoroutine(ConnectToServer());
	}

    void OnDestroy()
    {
        if (MonitorThread != null)
        {
            MonitorThread.Abort();
        }
    }
    
	/// <summary>
	/// The reply is used without checking for an error; LoadSystemConfig catches what fails to
	/// parse, and the licence check starts either way.
	/// </summary>
	IEnumerator RequestSystemConfig()
	{
        //this function will grab a bunch of settings from the system for various elements
        WWW www = new WWW(GetProtocol() + "://" + WebURL + "/api/getconfiguration");
        yield return www;

        LoadSystemConfig(www.text);
        
		Debug.Log("System Configuration Successfully Loaded.");
		StartCoroutine(ValidateLicense());
    }
    
    //architecture functions for relationship processing
    public Rel GetRelationshipFromName(string S)
    {
        // First entry in list order whose name or ID text equals S: "12" finds ID 12 unless an
        // earlier entry is named "12". Returns null when nothing matches.
        foreach (var Line in ARDIRelationships)
        {
            if (Line.Name == S)
                return Line;
            if (Line.ID.ToString() == S)
                return Line;
        }

        return null;
    }

    public Prop GetPropertyFromName(string S)
    {
        foreach (var Line in ARDIProperties)
        {
            if (Line.Name == S)
                return Line;
            if (Line.ID.ToString() == S)
                return Line;
        }

        return null;
    }

    /// <summary>
    /// The three lists are cleared first; an exception partway, such as a missing attribute, leaves
    /// them partly filled and only logs.
    /// </summary>
    void LoadSystemConfig(string S)
    {
        Debug.Log(S);

        XmlDocument XmlResultsDoc = new XmlDocument();
        XmlResultsDoc.XmlResolver = null;
        try
        {
            XmlResultsDoc.LoadXml(S);
            
            List<DisplayModeInfo> DMI = new List<DisplayModeInfo>();

            ARDIProperties.Clear();
            ARDIRelationships.Clear();
            ARDIComparisons.Clear();

            XmlAttribute A = null;
            //load property types
            foreach (XmlNode SchemaService in XmlResultsDoc.GetElementsByTagName("property"))
            {
                // name, type and id are required; a missing one throws and ends the load.
                Prop P = new Prop();

                P.Name = SchemaService.Attributes["name"].Value;
                P.Type = SchemaService.Attributes["type"].Value;
                P.ID = int.Parse(SchemaService.Attributes["id"].Value);

                //Check for group
                A = SchemaService.Attributes["group"];
                if (A != null)
                {
                    P.Group = A.Value;
                }

                XmlAttribute XAA;

                XAA = (XmlAttribute)SchemaService.Attributes.GetNamedItem("energy");
                if (XAA != null)
                {
                    P.Energy = true;
                }

                XAA = (XmlAttribute)SchemaService.Attributes.GetNamedItem("aoe");
                if (XAA != null)
                {
                    P.AreaOfEffect = true;
                }

                XAA = (XmlAttribute)SchemaService.Attributes.GetNamedItem("cast");
                if (XAA != null)
                {
                    P.AreaCasting = true;
                }

                if (P.Type == "COMP")
                {
                    P.Function = SchemaService.Attributes["function"].Value;
                }

                ARDIProperties.Add(P);
            }
            //load relationship types
            foreach (XmlNode SchemaService in XmlResultsDoc.GetElementsByTagName("relationship"))
            {
                // id, name, upname, downname and type are required.
                Rel R = new Rel();
                R.ID = int.Parse(SchemaService.Attributes["id"].Value);
                R.Name = SchemaService.Attributes["name"].Value;
                R.Upstream = SchemaService.Attributes["upname"].Value;
                R.Downstream = SchemaService.Attributes["downname"].Value;
                R.Style = SchemaService.Attributes["type"].Value;

                XmlAttribute X = (XmlAttribute)SchemaService.Attributes.GetNamedItem("colour");
                if (X != null)
                {
                    R.Colour = HexToRGB(X.Value);
                }
                X = (XmlAttribute)SchemaService.Attributes.GetNamedItem("hideinwalker");
                if (X != null)
                {
                    R.ShowInWalker = false;
                }



                ARDIRelationships.Add(R);
            }

            //provision comparisons in the scene lists!
            foreach (var Line in ARDIProperties)
            {
                // Function "3|7|A" gives IDProp1 3, IDProp2 7 and AVG; an unknown operator leaves
                // CompFunc at SUB, the enum's first value. Both ids must match loaded properties,
                // or reading Name throws and ends the load.
                if (Line.Type == "COMP")
                {
                    Comparison C = new Comparison();
                    C.CompName = Line.Name;
                    
                    var L = Line.Function.Split('|');
                    C.IDProp1 = int.Parse (L[0]);
                    C.IDProp2 = int.Parse (L[1]);
					switch (L[2])
					{
						case "-":
							C.CompFunc = Function.SUB;
							break;

						case "+":
							C.CompFunc = Function.ADD;
							break;

						case "A":
							C.CompFunc = Function.AVG;
							break;

						case "U":
							C.CompFunc = Function.MAX;
							break;

						case "L":
							C.CompFunc = Function.MIN;
							break;
					}

					Prop Property1 = ARDIProperties.Find(x => x.ID == C.IDProp1);
					Prop Property2 = ARDIProperties.Find(x => x.ID == C.IDProp2);

					C.DigProp1 = Property1;
					C.DigProp2 = Property2;
					
					C.NameProp1 = Property1.Name;
					C.NameProp2 = Property2.Name;
					
					ARDIComparisons.Add(C);
                }
            }

        }
        catch (System.Exception E)
        {
            Debug.Log("Exception - " + E.Message+" / "+E.StackTrace);
        }

    }

	/// <summary>
	/// val must be 0 to 15; anything else throws.
	/// </summary>
	private string GetHex(int val) 
	{
		string hexDigits = "0123456789ABCDEF";
		return "" + hexDigits[val];
	}

	/// <summary>
	/// Any character that is not a hex digit counts as 0.
	/// </summary>
	private int HexToInt(char hex) {
		switch(hex) {
			case '0': return 0;
			case '1': return 1;
				case '2': return 2;
				case '3': return 3;
				case '4': return 4;
				case '5': return 5;
				case '6': return 6;
				case '7': return 7;
				case '8': return 8;
				case '9': return 9;
				case 'A':
				case 'a': return 10;
				case 'B':
				case 'b': return 11;
				case 'C':
				case 'c': return 12;
				case 'D':
				case 'd': return 13;
				case 'E':
				case 'e': return 14;
				case 'F':
				case 'f': return 15;
			}
			return 0;
		}

		/// <summary>
		/// Needs six hex digits after an optional '#': "#FF8000" gives r 1, g 128/255 ≈ 0.502, b 0
		/// and alpha 1. Empty text gives white; a shorter string throws.
		/// </summary>
		private Color HexToRGB(string color) {
			// Remove the # off the front of the color code, if there
			if (color == "") {
				color = "FFFFFF";
			}
			if(color[0] == '#')
				color = color.Substring(1);
			
			float red = (float) (HexToInt(color[1]) + HexToInt(color[0]) * 16) / 255.0f;
			float green = (float) (HexToInt(color[3]) + HexToInt(color[2]) * 16) / 255.0f;
			float blue = (float) (HexToInt(color[5]) + HexToInt(color[4]) * 16) / 255.0f;

			Color C = new Color();
			
			C.r = red;
			C.g = green;
			C.b = blue;
			C.a = 1f;
			
			return C;
		}
	
	/// <summary>
	/// -1 means no invalid licence is pending; otherwise it holds Time.time plus UnlicensedTime
	/// from the first failure.
	/// </summary>
	float InvalidLicenseTimer=-1f;
	public float UnlicensedTime=-1f;
	public GameObject UnlicensedIndicator;
	public string FeatureCode = "360";
	public bool RequireLicense = false;

	/// <summary>
	/// Only the first call sets the timer; later calls keep the first deadline.
	/// </summary>
	void InvalidLicense()
	{
		if (InvalidLicenseTimer == -1f)
		{
			InvalidLicenseTimer = Time.time+UnlicensedTime;
		}
	}

	/// <summary>
	/// While a licence failure is pending the indicator is kept visible; UnlicensedIndicator must
	/// be assigned.
	/// </summary>
	public void Update()
	{
		if (InvalidLicenseTimer!=-1f)
		{
			if (!UnlicensedIndicator.activeSelf)
				UnlicensedIndicator.SetActive(true);
			if (InvalidLicenseTimer > Time.time)
			{
				Application.Quit();
			}
		}
	}

	/// <summary>
	/// "true" in the first &lt;license&gt; element clears the timer and hides the indicator; any
	/// other text or a missing element starts it. A request error only logs, and unparsable XML
	/// counts as invalid only when RequireLicense is set.
	/// </summary>
	public IEnumerator ValidateLicense()
	{
		string URL = "licensecheck?module="+FeatureCode;
		string Addr = Sign(GetProtocol() + "://" + WebURL + "/api/"+URL);
        
		Debug.LogWarning("Requesting API Function - " + URL);
		
		WWW www = new WWW(Addr);
		yield return www;
		
		if (!string.IsNullOrEmpty(www.error))
        {
			Debug.LogError("Unable to validate license - endpoint not supported.");
		}
		else
		{	
			XmlDocument XMLAuthResult = new XmlDocument();
			XMLAuthResult.XmlResolver = null;
			try
			{
				XMLAuthResult.LoadXml(www.text);
			
				XmlNodeList LoginError = XMLAuthResult.GetElementsByTagName("license");
			
				if (LoginError.Count > 0)
				{
					if (LoginError[0].InnerText == "true")
					{
						Debug.Log ("License is valid.");
						InvalidLicenseTimer = -1f;
						UnlicensedIndicator.SetActive(false);
					}
					else
					{
						Debug.LogError ("No license for "+FeatureCode);
						InvalidLicense();
					}
				}
				else
				{
					Debug.LogError ("No response found");
					InvalidLicense();
				}
			}
			catch
			{
				if (RequireLicense)
				{
					InvalidLicense();
				}
			}
		}
	}
	
}
