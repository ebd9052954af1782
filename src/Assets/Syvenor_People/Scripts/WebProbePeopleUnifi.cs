/*
 * Polls a location server for people and the access point each is closest to, and turns the reply
 * into scene positions. Update starts a request when none is in flight and ProbeTiming seconds
 * have passed. The WaitForRequest coroutine then either parses the reply with LoadData or raises a
 * single connection alarm, which it removes after the next success. LoadData rebuilds People from
 * each reply, so anyone missing from the reply is dropped. A person already known keeps their
 * object, ID and colour, and only moves when their location name changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.IO.IsolatedStorage;
using UnityEngine;

public class WebProbePeopleUnifi : MonoBehaviour
{
	public class PersonLocation
	{
		public string Name;
		public Vector3 Location;
		public string LocationName;
		public int InstanceID;
		public Color Colour;
	}
	[Serializable]
	public class AccessPointLocation
	{
		public string	Name;
		public string	LocationName;
		public Transform Location;
		/// <summary>
		/// Half-width of the square around the access point in which a person's x and z are
		/// scattered.
		/// </summary>
		public float    Radius = 5f;
	}

	public bool			Fake;
	public float		ProbeTiming = 10f;
	public string		URL = "http://10.10.2.29/api.php";
	public List<PersonLocation>	People = new List<PersonLocation>();
	private float		LastProbe;
	private bool		Probing;
	private WWW			Request;
	[HideInInspector]
	public bool Connected;
	public AccessPointLocation[]	APs;
	private int			InstanceID;
	private AlarmDetail	ActiveAlarm;

	void Start() 
	{
		// Puts the last probe two intervals in the past so the first Update probes at once. For
		// example, with ProbeTiming 10, 0 - (-20) = 20 > 10.
		LastProbe = -(ProbeTiming * 2);
	}

	void Update() 
	{
		if (!Probing)
		{
			if ((LastProbe == -1) || ((Time.time - LastProbe) > ProbeTiming))
			{	
				// Stays true until the coroutine finishes, which stops overlapping requests.
				Probing = true;
				Request = new WWW(URL);
				if (!Fake)
					StartCoroutine(WaitForRequest());
				else
				{
					// Fake mode parses a fixed sample document instead of waiting on the web
					// request.
					LoadData("<locations><known name=\"Alice Example\" closestto=\"Primary\"/>"
					+ "<known name=\"Bob Sample\" closestto=\"Primary\"/>"
					+ "<known name=\"Carol Demo\" closestto=\"Secondary\"/></locations>");
				}
			}
		}		
	}

	IEnumerator WaitForRequest()
	{		
		yield return Request;
		if (Request.error == null)
		{
			LoadData(Request.text);
			// Clears an earlier connection alarm once the server answers again.
			if (ActiveAlarm!=null)
			{
				AlarmManager.Remove(ActiveAlarm);
				ActiveAlarm = null;
			}
			Connected = true;
		}
		else
		{
			Debug.Log("WWW Error: "+ Request.error);
			Connected = false;
			// Raises only one alarm per outage, because ActiveAlarm stays set until a success
			// removes it.
			if (ActiveAlarm == null)
			{
				ActiveAlarm = new AlarmDetail();
				ActiveAlarm.Name = "Location Server Not Found";
				ActiveAlarm.Comment = "Cannot establish communication with the location server at "+URL+".";
				ActiveAlarm.Origin = null;
				ActiveAlarm.Type = "Communication";
				ActiveAlarm.State = AlarmDetail.AlarmState.Alarm;
				ActiveAlarm.Priority = AlarmDetail.AlarmPriority.Connection;
				ActiveAlarm.Stamp = Time.time;
				AlarmManager.Alarm(ActiveAlarm);
			}
		}
		LastProbe = Time.time;
		Probing = false;
	}

	void LoadData(string S)
	{
		List<PersonLocation> NewList = new List<PersonLocation>();
		// Any parse error or missing attribute throws before People is replaced, so the previous
		// list survives a bad reply.
		try
		{
			XmlDocument X = new XmlDocument();
			// External references in the reply are not resolved during parsing.
			X.XmlResolver = null;
			X.LoadXml(S); 
			foreach (XmlNode N in X.GetElementsByTagName("known"))
			{
				string AP = N.Attributes["closestto"].Value;
				string Name = N.Attributes["name"].Value;
				bool Changed = false;
				float NewRadius = 5f;
				// A person whose closestto matches no configured access point is left out of the
				// new list.
				foreach (AccessPointLocation APL in APs)
				{
					if (AP == APL.Name)
					{
						for (int Index = 0; Index < People.Count; Index++)
						{
							if (People[Index].Name == Name)
							{
								Changed = true;
								if (People[Index].LocationName != APL.LocationName)
								{
									NewRadius = APL.Radius;
									People[Index].LocationName = APL.LocationName;
									People[Index].Location = APL.Location.position;
									// Jitter is applied only when the location name changes, so a
									// person stays put between probes at the same place.
									People[Index].Location.x += UnityEngine.Random.Range(-NewRadius, NewRadius);
									People[Index].Location.z += UnityEngine.Random.Range(-NewRadius, NewRadius);
								}
								NewList.Add(People[Index]);
								break;
							}
						}
						// Stops the access point search for a person already handled, so they are
						// not also added as new.
						if (Changed)
							break;
						PersonLocation NewPerson = new PersonLocation();
						NewPerson.Name = Name;
						NewPerson.Location = APL.Location.position;
						NewPerson.LocationName = APL.LocationName;
						NewRadius = APL.Radius;
						NewPerson.Location.x += UnityEngine.Random.Range(-NewRadius, NewRadius);
						NewPerson.Location.z += UnityEngine.Random.Range(-NewRadius, NewRadius);						
						NewPerson.InstanceID = InstanceID++;
						// Each channel lies between 0.1 and 1, which avoids near-black colours,
						// and alpha is fixed at 0.9.
						NewPerson.Colour = new Color(UnityEngine.Random.Range(0.1f, 1f), UnityEngine.Random.Range(0.1f, 1f), UnityEngine.Random.Range(0.1f, 1f), 0.9f);
						NewList.Add(NewPerson);
						break;
					}
				}
			}
			People = NewList;
		}
		catch (Exception E)
		{
			Debug.Log("Exception Processing Data - " + E.Message + " / " + E.StackTrace);
		}
	}
}
