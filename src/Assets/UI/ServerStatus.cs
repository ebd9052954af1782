/*
 * Shows the client's version and build, and periodically asks the connected server whether a newer
 * client build exists. Start caches the ARDIServer and primes the timer. Update counts time,
 * restarts the count when the server URL changes, and launches the UpdateCheck coroutine. That
 * coroutine toggles the NewVersion button and sets its link. Update also pushes the connection
 * details panel forward while the server is not connected.
 */
using System;
using System.Xml;
using System.IO.Compression;
using UnityEngine;
using UnityEngine.UI;



public class ServerStatus : UITransition {

	public UITransition ServerList;
	public UITransition ConDetails;

	public Text VersionText;

	private ARDIServer Srv;

	public string ClientName;
	public int BuildNo;
	public string Version;
	public GameObject Button;
	/// <summary>
	/// Interval between update checks; Update compares the timer against this times 60, so 10 gives
	/// 600 seconds.
	/// </summary>
	public float UpdateMinutes = 10;

	private float UpdateCheckTimer;
	private string PreviousServer = "";
	public GameObject NewVersion;

	public void OpenServerList ()
	{
		ServerList.OpenUI ();
		OverrideUI (ServerList);
	}

	// Use this for initialization
	void Start () {
		Srv = DataCore.GetCore ().GetComponent<ARDIServer>();
		// Starting the timer at the full interval makes the first Update cross the threshold and
		// run a check straight away.
		UpdateCheckTimer = UpdateMinutes * 60;
		VersionText.text = Version + "\n" + BuildNo;
	}

	System.Collections.IEnumerator UpdateCheck()
	{

		string platform = "win64";
		string architecture = System.Environment.GetEnvironmentVariable ("PROCESSOR_ARCHITECTURE");

		// Reports win32 when the variable is missing or begins with "x86", and win64 otherwise.
		if (string.IsNullOrEmpty (architecture) || architecture.Substring (0, 3) == "x86") {
			platform = "win32";
		}

		WWW Query = new WWW (Srv.FullURL + "/clients?platform=" + platform + "&client=" + ClientName);
		yield return Query;

		if (string.IsNullOrEmpty(Query.error))
		{
			// Hidden before parsing, so the notice stays up only when this reply lists a newer
			// build; after a request error the previous state is kept.
			NewVersion.SetActive (false);
			string XmlString = Query.text;
			try
			{
				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.LoadXml(XmlString); // load the file.
				XmlNodeList ClientNodes = xmlDoc.GetElementsByTagName ("client"); // array of the client nodes.

				foreach (XmlNode node in ClientNodes)
				{
						int vBuild = int.Parse (node.Attributes ["build"].Value);

						if (vBuild > BuildNo)
						{
							Debug.Log("Server Build Number: " + vBuild + " Current build number: " + BuildNo);
							NewVersion.SetActive (true);
							// If several listed builds are newer, the last such node's text
							// becomes the link.
							NewVersion.GetComponent<URLButton> ().URL = node.InnerText;
						}
				}
			}
			catch
			{
				// A malformed reply or a client node without a build attribute ends the scan here.
				Debug.Log("No Update Information Available.");
			}
		}
	}

	// Update is called once per frame
	void Update () {
	
		if (Srv.WebServerURL != PreviousServer)
		{
			// Setting the timer to the full interval on a server change forces a fresh check in
			// this same frame.
			UpdateCheckTimer = UpdateMinutes*60;
			PreviousServer = Srv.WebServerURL;
		}


		UpdateCheckTimer = UpdateCheckTimer + Time.deltaTime;
		if (UpdateCheckTimer >= UpdateMinutes*60)
		{
			UpdateCheckTimer = 0;
			if (Srv.WebServerURL != "")
			{
				StartCoroutine (UpdateCheck ());
			}
		}


		// Brings the connection details forward only while this panel is in front, and only once
		// until that panel closes.
		if (Srv.Connection != ARDIServer.ConnectionStatus.connected && IsForeground && !ConDetails.IsOpen) {
			ConDetails.OpenUI ();
			OverrideUI (ConDetails);
		}

		UIUpdate ();
	}

	protected override void UIIn ()
	{
		transform.GetChild (0).gameObject.SetActive (true);
	}

	protected override void UIClose ()
	{
		transform.GetChild (0).gameObject.SetActive (false);
	}

	protected override void UIOverride ()
	{
		transform.GetChild (0).gameObject.SetActive (false);
	}

	protected override void UIRestore ()
	{
		transform.GetChild (0).gameObject.SetActive (true);
	}
    
}
