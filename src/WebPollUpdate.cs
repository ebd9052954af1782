/*
 * Polls a localhost HTTP endpoint on a timer and shows the XML reply's measurement with its units
 * on the attached TextMesh. Start builds the URL and sends the first request, and Update sends
 * another once RefreshTime seconds pass since the last send.
 */
using System;
using System.Net.Sockets;
using System.Collections;
using System.Xml;
using UnityEngine;


public class WebPollUpdate : MonoBehaviour {

	TextMesh TM;
	public string URL = "";
	float LastUpdate=-1;
	float LastRequest=-1;
	public int RefreshTime=20;

	void Start () {
		TM = GetComponent<TextMesh> ();
		URL = "http://localhost"+URL.Replace("&amp;","&");
		StartCoroutine (Reload (null));
	}

	private IEnumerator Reload(object[] para){
		// Stamped before the reply arrives, so the refresh interval in Update counts from send
		// time.
		LastRequest = Time.time;
		Debug.Log ("Sending Request: "+URL);
		WWW www = new WWW(URL);
		yield return www;
		Debug.Log (www.text);
		XmlDocument xd = new XmlDocument ();
		xd.XmlResolver = null;
		xd.LoadXml (www.text);
		// Only the first element with each tag name is read.
		string Measurement = xd.GetElementsByTagName("measurement")[0].InnerText;
		string Units = xd.GetElementsByTagName("units")[0].InnerText;
		string Min = xd.GetElementsByTagName("min")[0].InnerText;
		string Max = xd.GetElementsByTagName("max")[0].InnerText;

		TM.text = Measurement + Units;
		LastUpdate = Time.time;
	}

	void Update () {
		if (Time.time - LastRequest > RefreshTime) {
			StartCoroutine (Reload(null));
		}
	}
}
