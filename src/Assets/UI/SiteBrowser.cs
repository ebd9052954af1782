/*
 * Builds a scrolling list of buttons, one per subsite reported by ARDIServer, by cloning a hidden
 * template button. The list is rebuilt when the panel opens or is restored. Each button is given a
 * site URL, with credentials prepended when a username is set.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;



public class SiteBrowser : UITransition {

	public ConnectionDetails StatusUI;
	public GameObject ServerList;
	public GameObject ServerButton;

	/// <summary>
	/// Used by CloseBrowser to also hide the StatusUI object along with this browser.
	/// </summary>
	public bool IntroScene = false; // this is set to disable the "server name" dialog on the login screen

	private string[] RecentAddresses;

	// Use this for initialization
	void Start () {
		// The template stays inactive; only its clones are shown.
		ServerButton.SetActive (false);
		RefreshList ();
	}

	public void RefreshList()
	{
		Debug.Log ("Refreshing List...");
		ARDIServer Srv = DataCore.GetCore ().GetComponent<ARDIServer> ();

		// clear the list
		for (int i = ServerList.transform.childCount - 1; i >= 0; i--) {
			GameObject ChildLine = ServerList.transform.GetChild (i).gameObject;
			if (ChildLine != ServerButton) {
				Destroy (ChildLine);
			}
		}

		RectTransform ConnectionRT = ServerButton.GetComponent<RectTransform> ();

		float yOffset = 0;
		if (Srv.SubSites != null) {
			foreach (ARDIServer.Subsite Site in Srv.SubSites)
			{
				// create a new button for the subsite
				GameObject NewConnection = Instantiate (ServerButton) as GameObject;
				NewConnection.transform.SetParent (ServerList.transform, false);

				// update the label of the new button
				RectTransform NCrt = NewConnection.GetComponent<RectTransform> ();
				NCrt.transform.GetChild (0).gameObject.GetComponent<Text> ().text = Site.Name;

				//  set the url
				UISiteButton sb = NewConnection.GetComponent<UISiteButton> ();
				sb.ServerURL = Srv.WebServerURL + "/s/" + Site.URL;
				if (Srv.Username != "")
					sb.ServerURL = Srv.Username + ":" + Srv.Password + "@" + sb.ServerURL; 

				NewConnection.SetActive (true);

				// position the button below the previous ones
				Vector3 deltaTemp = NCrt.sizeDelta;
				// The first clone keeps the template's position; clone n moves down n times
				// (height + 2), so with 30-unit buttons the second drops 32 and the third 64.
				if (yOffset != 0)
					NewConnection.transform.localPosition = new Vector3 (0, -yOffset * (deltaTemp.y + 2), 0) + NewConnection.transform.localPosition;
				yOffset = yOffset + 1;
			}
		}

		// Four buttons fit without resizing; six 30-unit buttons give a content height of 2 × 32 =
		// 64, and the scroll resets to the top.
		if (yOffset > 4)
		{
			RectTransform ListLayout = ServerList.GetComponent<RectTransform>();
			float height = ServerButton.GetComponent<RectTransform> ().sizeDelta.y + 2;
			ListLayout.sizeDelta = new Vector2 (0, (yOffset-4)*height);
			ServerList.transform.parent.GetComponent<ScrollRect>().verticalNormalizedPosition = 1.0f;
		}
	}


	protected override void UIIn()
	{
		RefreshList ();
		base.UIIn ();
	}


	protected override void UIRestore ()
	{
		RefreshList ();
		base.UIRestore ();
	}

	public void CloseBrowser()
	{
		// In the intro scene the status dialog and this object are deactivated directly, and
		// CloseUI still runs afterwards.
		if (IntroScene && StatusUI.gameObject.activeSelf) {
			StatusUI.gameObject.SetActive (false);
			gameObject.SetActive (false);
		}

		CloseUI ();
	}
}
