/*
 * Keeps a line-based TCP link to a collaboration server on a background thread, which Start
 * launches after registering and initialising the sharing modules. Each pass of the thread first
 * tries the configured Address, then, unless autoscan is disabled, asks the auto-discovery client
 * for a running server and connects to it. Every received line goes to Execute, which splits it on
 * '|' and updates the user, room and member lists, the room name, the user ID, the subscriber
 * count or the share requests, or hands the line to a module whose share code matches. Script
 * requests are queued under a lock and run on the main thread in Update. The outgoing methods
 * write through the shared writer, which the thread creates when a connection succeeds.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using ARCC;

public class ARCCCollaboration : MonoBehaviour {

	/// <summary>
	/// Given to the auto-discovery client so that only a server answering to this name is picked.
	/// </summary>
	public string ServerName="SiteSight";
	/// <summary>
	/// Written by the network thread and read through Connected.
	/// </summary>
	bool m_Connected;
	[HideInInspector]
	public string WebServerURL = "";
	public bool DisableAutoscan;
	[HideInInspector]
	public int WebPortNumber;
	[HideInInspector]
	public string RoomName="";
	[HideInInspector]
	public int UserID=-1;
	[HideInInspector]
	public string Username;
	/// <summary>
	/// When not empty, this address is tried first on every pass of the connection loop.
	/// </summary>
	public string Address;
	public bool Connected {
		get { return m_Connected; }
	}

	/// <summary>
	/// The username is loaded first so that the HDSK handler can log in again automatically, and
	/// the modules are added before the thread starts because Execute iterates them.
	/// </summary>
	void Start () {
		Username = PlayerPrefs.GetString ("ARCCUsername","");
		Modules.Add (new SharablePins ());
		Modules.Add (new SharableLocation ());
		Modules.Add (new SharableSelectedObject ());
		Modules.Add (new SharableSelectedObjectAR ());
		Modules.Add (new SharableRoom ());
		Modules.Add (new SharableViewpoint ());
		foreach (Sharable S in Modules) {
			S.Initialise ();
		}
		MonitorThread = new Thread(ClientThread);
		MonitorThread.Start ();
	}

	/// <summary>
	/// From holds the sender, or "!" for CAST broadcasts.
	/// </summary>
	public class ShareRequest {
		public string From="";
		public string Action="";
		public string Params="";
	}

	class ActionDesc {
		public enum ActionType { Script, Property };
		public ActionType Action;
		public string ParamA;
		public string ParamB;
	}

	[HideInInspector]
	public List<Sharable> Modules = new List<Sharable>();
	[HideInInspector]
	public List<ShareRequest> ShareRequests = new List<ShareRequest>();
	List<ActionDesc> ActionQueue = new List<ActionDesc>();
	/// <summary>
	/// Subscribers is set from SUBC messages on the network thread, and OldSubscribers is the last
	/// value Update acted on.
	/// </summary>
	int Subscribers,OldSubscribers;

	/// <summary>
	/// The queue is drained under the same lock AddScriptAction uses, so the network thread cannot
	/// add entries while this loop runs.
	/// </summary>
	void Update () {
		lock (ActionQueue) {
		foreach (ActionDesc A in ActionQueue) {
			if (A.Action == ActionDesc.ActionType.Script) {
				Debug.Log ("Launching Script: "+A.ParamA);
				ScriptSystem2.Run(gameObject,A.ParamA,"");
			}
		}
		ActionQueue.Clear ();
		}
		// OldSubscribers is updated before the component lookup, so if ARCRemoteControl is missing
		// the mode is not retried until the count changes again.
		if (Subscribers != OldSubscribers) {
			OldSubscribers = Subscribers;
			ARCRemoteControl RC = DataCore.GetCore().GetComponent<ARCRemoteControl>();
			if (RC == null) {
				return;
			}
			if (Subscribers > 0) {
				RC.Mode = ARCRemoteControl.ControlMode.Broadcasting;
			} else {
				RC.Mode = ARCRemoteControl.ControlMode.None;
			}
		}
	}

	[HideInInspector]
	public List<string> Rooms = new List<string>();
	[HideInInspector]
	public List<UserDetail> Users = new List<UserDetail>();
	[HideInInspector]
	public List<string> RoomMembers = new List<string>();
	[HideInInspector]
	public List<string> AllowedUsers = new List<string>();

	public void Always(string User){
		AllowedUsers.Add (User);
	}

	TcpClient Client;
	Thread MonitorThread;
	System.IO.TextWriter Wrtr;

	public class UserDetail {
		public string Name;
		public int ID;
	}

	/// <summary>
	/// Each command is flushed at once so the line leaves immediately, and it needs Wrtr, which is
	/// null until the first connection.
	/// </summary>
	public void RoomCreate(string Name){
		Wrtr.WriteLine ("RMCT|" + Name);
		Wrtr.Flush ();
	}

	public void Login(string Name){
		Wrtr.WriteLine ("LGIN|"+Name);
		Wrtr.Flush ();
		Username = Name;
	}

	public void RoomJoin(string Name){
		Wrtr.WriteLine ("RMJO|" + Name);
		Wrtr.Flush ();
	}

	public void SendScript(string Script){
		Wrtr.WriteLine ("SCRP|" + Script);
		Wrtr.Flush ();
	}

	/// <summary>
	/// Sends the text as-is, with no command prefix.
	/// </summary>
	public void SendText(string txt){
		Wrtr.WriteLine (txt);
		Wrtr.Flush ();
	}

	/// <summary>
	/// Aborts the thread, which may be blocked in Connect or ReadLine, then closes the socket.
	/// </summary>
	void  OnDestroy(){
		if (MonitorThread != null) {
			MonitorThread.Abort();
		}
		if (Client != null) {
			if (Client.Connected) {
				Client.Close ();
			}
		}
	}

	void AddScriptAction(string Script){
		ActionDesc A = new ActionDesc ();
		A.Action = ActionDesc.ActionType.Script;
		A.ParamA = Script;
		lock (ActionQueue) {
			ActionQueue.Add (A);
		}
	}

	/// <summary>
	/// Loops without pause: a null from ReadLine means the server closed the stream, which ends the
	/// inner loop and leads to a reconnect on the next pass, while connect failures are ignored.
	/// </summary>
	void ClientThread(){
		while(true){
			if (Address != "") {
				try {
					Client = new TcpClient();
					Client.Connect(IPAddress.Parse(Address),5225);
					try{
						Debug.Log ("Connected To Collaboration Server!");
						m_Connected = true;
						Stream s = Client.GetStream();
						TextReader Reader = new StreamReader(s);
						Wrtr = new StreamWriter(s);
						while(true){
							string Ln = Reader.ReadLine();
							if (Ln == null) {
								break;
							}
							Execute (Ln);
						}
						m_Connected = false;
					}catch(Exception e){
						Debug.Log (e.Message+" "+e.StackTrace);
						m_Connected = false;
					}
				}catch(Exception) {
				}
			}
			if (!DisableAutoscan) {
				Debug.Log ("Beginning Scan...");
				AutoDiscoveryClient.ServerDetails D=null;
				try {
					AutoDiscoveryClient ADC = new AutoDiscoveryClient ();
					ADC.ServerName = ServerName;
					D = ADC.GetRunningServer ();
				} catch (Exception e) {
					Debug.Log ("Auto-detect broadcast failed: " + e.Message);
				}
				if (D == null) {
					Debug.Log ("No Servers Repiled To Auto-Detect Broadcast");
				} else {
					Debug.Log("Got a server! What's the problem?");
				}
				// Sets the web address from the discovered endpoint even before the TCP connect is
				// tried.
				if (D != null) WebServerURL = D.Endpoint.Address.ToString ();
				if (D != null) {
					try {
						Client = new TcpClient ();
						Client.Connect (D.Endpoint);
						try {
							WebPortNumber = D.WebServerPort;
							if (WebPortNumber != 0) {
								WebServerURL = D.Endpoint.Address.ToString ();
							}
							Debug.Log ("Connected To Discovered Collaboration Server!");
							m_Connected = true;
							Stream s = Client.GetStream ();
							TextReader Reader = new StreamReader (s);
							Wrtr = new StreamWriter (s);
							while (true) {
								string Ln = Reader.ReadLine ();
								if (Ln == null) {
									break;
								}
								Execute (Ln);
							}
							m_Connected = false;
						} catch (Exception e) {
							Debug.Log (e.Message+" "+e.StackTrace);
							m_Connected = false;
						}
					} catch (Exception) {
					}
				}
			}
		}
	}

	/// <summary>
	/// The branches are independent ifs, so a first field is also checked against every module
	/// share code. Example: "USER|x|3|Ann|5|Bob" skips field 1 and fills Users with (3, Ann) and
	/// (5, Bob).
	/// </summary>
	public void Execute(string Ln){
		string[] Components = Ln.Split('|');
		Debug.Log ("Incoming Collaboration Message: "+Ln);
		// Field 1 is the server name and field 2 its version, and a stored username is sent again
		// as LGIN.
		if (Components [0] == "HDSK") {
			Debug.Log ("Logged Into " + Components[1] + " version " + Components[2]);
			Wrtr.Flush ();
			if (Username != "") {
				Login (Username);
			}
		}
		// An unparsable ID leaves the previous UserID unchanged.
		if (Components [0] == "UID") {
			try{
				UserID = int.Parse(Components[1]);
			}catch{

			}
		}
		if (Components [0] == "USER") {
			Debug.Log ("Got New User List");
			Users.Clear ();
			for (int cc = 2; cc < Components.Length; cc += 2) {
				UserDetail UD = new UserDetail();
				UD.ID = int.Parse(Components[cc]);
				UD.Name = Components[cc+1];
				Users.Add(UD);
			}
			Debug.Log (Ln);
		}
		if (Components [0] == "ROOM") {
			Debug.Log ("Got New Room List");
			Rooms.Clear ();
			for (int cc = 2; cc < Components.Length; cc++) {
				Rooms.Add(Components[cc]);
			}
			Debug.Log (Ln);
		}
		if (Components [0] == "RMBR") {
			Debug.Log ("Got New Room Member List");
			RoomMembers.Clear ();
			for (int cc = 2; cc < Components.Length; cc++) {
				RoomMembers.Add(Components[cc]);
			}
			Debug.Log (Ln);
		}
		if (Components [0] == "RMNM") {
			Debug.Log ("Room Change!");
			RoomName = Components[1];
			Debug.Log (Ln);
		}
		// Only field 1 is wrapped in script tags, and anything after a further '|' is dropped.
		if (Components [0] == "SCRP") {
			Debug.Log("Incoming Script Request");
			Debug.Log(Ln);
			AddScriptAction("<script>" + Components[1] + "</script>");
		}
		// Params is optional, so a three-field line leaves it empty.
		if (Components [0] == "SHARE") {
			ShareRequest SR = new ShareRequest();
			SR.From = Components [1];
			SR.Action = Components [2];
			if (Components.Length >= 4) {
				SR.Params = Components[3];
			}
			ShareRequests.Add(SR);
		}
		if (Components [0] == "CAST") {
			ShareRequest SR = new ShareRequest();
			SR.From = "!";
			SR.Action = Components [1];
			if (Components.Length >= 3) {
				SR.Params = Components[2];
			}
			ShareRequests.Add(SR);
		}
		if (Components [0] == "SUBC") {
			Subscribers = int.Parse(Components[1]);
		}
		// Modules receive only field 1, and any exception a module throws is logged so that the
		// read loop keeps running.
		foreach (Sharable s in Modules) {
			if (s.GetShareCode() == Components[0]) {
				Debug.Log("Executing Sharing Function: "+s.GetShareCode());
				try{
					s.IncomingShare(Components[1]);
				}catch(Exception e){
					Debug.Log ("Share Failed: "+e.Message);
				}
			}
		}
	}

}
