using UnityEngine;
using UnityEngine.UI;

public class ServerCreator : UITransition
{

	public Text URL;        // Holds the info from the forma which we need to send to establish a new balk server connection. These are the inputted fields that we have setup on the UI.

	public Text Username;   // Holds the username if we are querying a private server that wants authorization.

	public InputField Password; // If we are to query a private server, this is the password they will use along with the Username.

    public bool IntroScene;     // The balk server has the ability to startup from scratch in the intro scene, or on subsequent loads it can use the main scene. The main scene stores the window, this romoes the window from the screen.

    public ConnectionDetails ServerSearch;          // Shown again after connecting from the intro scene.

    public void CloseCreator() {

		if(IntroScene == true) {
				gameObject.SetActive(false);
		} else {
			CloseUI();
		}
	}

	public void Connect() {                                     // Once the user has given us information, let's connect t the server!

		ARDIServer Server = DataCore.GetCore().GetComponent<ARDIServer>();

		string URL = this.URL.text;				// Perhaps this should be validated? If the URL is incorrect we may have a problem with it. We also may need to handle auth URLs that also contain User:Pass@url|Name.

		if(Username.text != "") {				// Username:Password@URL - Do we really want to break this out? Auth Server Users are likely to be less confident with programs, rather than in IT terms.
				URL = Username.text + ":" + Password.text + "@" + URL;
		}

		Debug.Log("Connecting To "+this.URL.text);

        Server.Connect(URL);        // Pass off the data to the Server to let it connect and start having a go at interacting with the data.

        if(IntroScene == true) {    // If we are in the intro scene, then we need to switch back to the Intro page to see the status, otherwise we can just deactivate this UI.
            gameObject.SetActive(false);
            if(ServerSearch != null) {
                ServerSearch.gameObject.SetActive(true);
                var GR = ServerSearch.gameObject.GetComponentInChildren<GraphicRaycaster>();            // For VR, including the UI Raycast necessary to actually intereact wit the UI Elements.
                if(GR != null) {
                    VRARDISelector.SetRayCaster(GR);
                }
            }
        } else {                    // In this case we are in the main scene, and we should close the UI because it doesn't serve to be in the dsiaply any longer, the user wants to use the app, so get back to work!
            CloseUI();
        }
	}
}
