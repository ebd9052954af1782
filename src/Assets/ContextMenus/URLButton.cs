/*
 * Turns a click into an action chosen by the first character of URL: an interaction on Origin, a
 * recorded playback, a script file or inline script, an ID search, or selecting Origin. Other text
 * opens as an external link, signed first when UseSSO is set. GetScript downloads script text and
 * runs it on this object.
 */
using UnityEngine;
using TMPro;
using System.Collections;
using UnityEngine.Networking;

public class URLButton : MonoBehaviour {

	public string URL;
	public GameObject Origin;
	public bool UseSSO=false;


	IEnumerator GetScript(string URL)
	{
		Debug.Log("Downloading "+URL);
		WWW Request = new WWW(URL);
		yield return Request;
		if (string.IsNullOrEmpty(Request.error) == true)
		{
			ScriptSystem2.Run(this.gameObject,Request.text,"");
        }
		else
		{
			Debug.LogError("Failed to download script - "+Request.error);
		}
	}

	public void OpenURL()
	{
		// Clicks do nothing while this client is broadcasting a collaboration session.
		if (CollabConnection.Instance!=null)
			if (CollabConnection.Instance.IsBroadcasting==true)
				return;

		var URL2=URL;
		if (URL2 != "")
		{
			// A '#' prefix acts only with an Origin; without one the link falls through to the
			// later checks.
			if (URL[0]=='#')
			if (Origin!=null)
			{
				Interactor I=new Interactor(Origin);
				string ID=URL.Substring(1);
				I.Interact(ID);
				return;
			}
			if (URL[0]=='{')
			{
				DataChangeRecorder.StartPlayback(URL.Substring(1));
				return;
			}
			if (URL[0]=='&')
			{
				ScriptSystem2.RunFile(DataCore.GetCore(),URL.Substring(1));
				return;
			}
			if (URL[0]=='%')
			{
				// The text after '%' is wrapped in script tags so it runs inline; any exception is
				// only logged.
				var script="<script>"+URL.Substring(1)+"</script>";
				try
				{
					Debug.Log("Running Script: "+script);
				ScriptSystem2.Run(DataCore.GetCore(),script,"");
				}
				catch
				{
					Debug.LogWarning("Error Running Script");
				}
				return;
			}
			if (URL[0]=='+')
			{
				var results=DataCore.GetCore().GetComponent<SearchIndex>().SearchForID(int.Parse(URL.Substring(1)));
				if (results!=null)
				if (results.Length>0)
				{
					foreach (var r in results)
					{
						FocusOn FI=null;
						// Walks up from the first result's transform to the nearest FocusOn; with
						// none, that result is shown standalone.
						for (var P=results[0].GO.transform;P!=null;P=P.parent)
						{
							if (FI!=null)
								break;
							FI=P.gameObject.GetComponent<FocusOn>();
						}
					
						if (FI==null)
						{
						
							scriptperspective.Standalone (results [0].GO, "auto");
							return;
						}
						else
						{
							Interactor I = new Interactor ();
							FI.Interact (I);
						}
					}
				}
				return;
			}
			if (URL=="Origin")
			{
				UnityEngine.Camera.main.GetComponent<VEMouseUI>().Select(Origin,"Values",true);
				scriptperspective.Standalone(Origin,"auto");
				return;
			}

			if (UseSSO==true)
			{
				URL2=DataCore.GetCore().GetComponent<ARDIServer>().Sign(URL2);
			}




			Application.OpenURL(URL2);
		} 


	}
}
