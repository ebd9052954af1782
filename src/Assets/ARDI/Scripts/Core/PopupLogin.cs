/*
 * Shows a login popup that asks the server which sign-in method to use, then collects either typed
 * credentials or a web sign-in. PopupAt fills in the labels, focuses the fields and hides Panel,
 * then calls the "auth" API. GetRawAuthMethod receives the reply. A redirect reply opens the
 * browser and starts CheckForSignin, which polls until GetAuthResponse stores an auth code or
 * reports failure. Otherwise Panel is shown and Commit, run by Enter, passes the username and the
 * unmasked password buffer to TextHandler. Checking, CheckCode, CurrentPassword and TextHandler
 * carry the state between these steps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Xml;

public class PopupLogin : MonoBehaviour {
	/// <summary>
	/// Keeps the real password in CurrentPassword while the field shows stars. Only the last
	/// character of a longer field is appended. For example, with buffer "ab" and field "**c", the
	/// buffer becomes "abc" and the field "***". With buffer "abc" and field "**", the surplus is
	/// cut from the end, giving "ab".
	/// </summary>
	public void MaskPassword()
    {
		if (EntryField2.text.Length > CurrentPassword.Length)
        {
			string delta = EntryField2.text.Remove(0,EntryField2.text.Length-1);
			CurrentPassword += delta;
			string mask = "";
			for (int i = 0; i < EntryField2.text.Length; i++)
            {
				mask += "*";
            }
			EntryField2.text = mask;
        } else if (EntryField2.text.Length < CurrentPassword.Length)
        {
			int delta = CurrentPassword.Length - EntryField2.text.Length;
			CurrentPassword = CurrentPassword.Remove(CurrentPassword.Length - delta, delta);
        }
    }

	public enum AppearOnSide { left, right };
	public delegate void HandleTextEntry(string Uname,string PW);
	public InputField EntryField;
	public InputField EntryField2;
    public Text WebDisplay;

    public GameObject Panel;
    public GameObject Canvas;

	public string CurrentPassword = "";

	public HandleTextEntry TextHandler;

    public bool EnterOK = true;

    bool Checking = false;

	/// <summary>
	/// Depth-first search that checks Parent itself before its children and returns the first
	/// match, or null when no object has that name.
	/// </summary>
	public static GameObject FindAssetNamed(string Name,GameObject Parent)
    {
		if (Parent.name == Name) return Parent;
		for (int i=0; i < Parent.transform.childCount; i++)
        {
            GameObject result = FindAssetNamed(Name, Parent.transform.GetChild(i).gameObject);
            if (result != null) return result;
        }
        return null;
    }

    /// <summary>
    /// Only the username field is emptied; the Base argument is not read.
    /// </summary>
    void Clear(GameObject Base)
    {
        EntryField.text = "";
    }

	public void UpdateList(GameObject Base)
	{
		Clear (Base);
    }

    string CheckCode = "";


	/// <summary>
	/// Sends the unmasked buffer rather than the starred field text, then clears both so the next
	/// popup starts empty.
	/// </summary>
	public void Commit()
	{
		TextHandler(EntryField.text, CurrentPassword);
		CurrentPassword = "";
        EntryField2.text = "";
        gameObject.SetActive(false);
    }

    public void Cancel()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// The side and target arguments are not used in this overload. Panel stays hidden until
    /// GetRawAuthMethod learns the sign-in method.
    /// </summary>
    public void PopupAt(AppearOnSide Sid,GameObject G, string Title,string Placeholder, string Title2)
    {

        GameObject Base = gameObject;
        UpdateList(Base);
        Base.SetActive(true);
        PopupLogin.FindAssetNamed("Heading", Base).GetComponent<Text>().text = Title;
        PopupLogin.FindAssetNamed("Password", Base).GetComponent<Text>().text = Title2;
        PopupLogin.FindAssetNamed("Placeholder", Base).GetComponent<Text>().text = Placeholder;
        EventSystem.current.SetSelectedGameObject(EntryField.gameObject, null);
        EntryField.ActivateInputField();
        EntryField2.ActivateInputField();
        Panel.gameObject.SetActive(false);
        CheckAuthMethod();
    }

    /// <summary>
    /// Places Panel next to G's screen position, shifted by (x, y) and scaled into an 800x600
    /// space. Left places the panel's top-left corner there, and any other side its top-right
    /// corner.
    /// </summary>
    public void PopupAt(float x, float y, AppearOnSide Sid, GameObject G, string Title, string Placeholder, string Title2)
    {

        GameObject Base = gameObject;
        UpdateList(Base);
        Base.SetActive(true);
        PopupLogin.FindAssetNamed("Heading", Base).GetComponent<Text>().text = Title;
        PopupLogin.FindAssetNamed("Password", Base).GetComponent<Text>().text = Title2;
        PopupLogin.FindAssetNamed("Placeholder", Base).GetComponent<Text>().text = Placeholder;
        RectTransform location = G.GetComponent<RectTransform>();
        Vector2 centreat = RectTransformUtility.WorldToScreenPoint(null, location.position);

        RectTransform myrt = Panel.GetComponent<RectTransform>();

        if (Sid == AppearOnSide.left)
        {
            myrt.pivot = new Vector2(0, 1);
        }
        else
        {
            myrt.pivot = new Vector2(1, 1);
        }

        // USING SCREEN CO-ORDS.
        // OFFSET BY PANEL SIZE, NOT TARGET SIZE (DESIRED MODE 3.0)
        // FIRST, reverse the quest screen into the data space.
        Vector2 newpos = new Vector2(centreat.x + x, centreat.y + y);

        // For example, on a 1600x900 screen x is halved and y is multiplied by 600/900.
        newpos.x *= 800.0f / Screen.width;
        newpos.y *= 600.0f / Screen.height;
        myrt.anchoredPosition = newpos;

        // NOW, BOUNDS-CHECK IT.
        // We need to determine the canvas size.

        Vector2 CanSiz = new Vector2(Screen.width, Screen.height);
        float scaler = 800.0f / Screen.width;
        // Only the height is scaled, by width. On 1600x900 the limit becomes (1600, 450).
        CanSiz.y *= scaler;

        // Far corner of the panel. An overshoot past the limit on either axis is recorded in
        // Offset, and a y position below the panel height adds the shortfall to Offset.y.
        Vector2 OutOfBounds = myrt.anchoredPosition + myrt.sizeDelta;

        Vector2 Offset = Vector2.zero;

        if (Mathf.Abs(OutOfBounds.x) > CanSiz.x)
        {
            Offset.x += OutOfBounds.x - CanSiz.x;
        }
        if (Mathf.Abs(OutOfBounds.y) > CanSiz.y)
        {
            Offset.y += OutOfBounds.y - CanSiz.y;
        }
        if (myrt.anchoredPosition.y < myrt.sizeDelta.y)
        {
            Offset.y -= myrt.anchoredPosition.y - myrt.sizeDelta.y;
        }

        Debug.Log("Original Position: " + myrt.anchoredPosition +" Limit: "+CanSiz+" Adjusted: "+OutOfBounds+" / "+Offset);
        myrt.anchoredPosition += Offset;

		EventSystem.current.SetSelectedGameObject(EntryField.gameObject, null);
        EntryField.ActivateInputField();
        EntryField2.ActivateInputField();
        Panel.gameObject.SetActive(false);
        CheckAuthMethod();
	}

    /// <summary>
    /// The reply arrives in GetRawAuthMethod.
    /// </summary>
    void CheckAuthMethod()
    {
        // Ok, go see what auth options we have.
        ARDIServer ARDISvr = DataCore.GetCore().GetComponent<ARDIServer>();
        ARDISvr.CallAPI("auth", GetRawAuthMethod);
    }

    /// <summary>
    /// Polls the "auth" API with the code from the redirect reply every 2 seconds. Checking is read
    /// again after each wait because a reply may have cleared it. After 120 seconds polling stops
    /// without calling TextHandler.
    /// </summary>
    IEnumerator CheckForSignin()
    {
        Dictionary<string, string> Params = new Dictionary<string, string>();
        Params["code"] = CheckCode;
        float TimeStarted = Time.time;
        while (Checking)
        {
            yield return new WaitForSeconds(2.0f);
            ARDIServer ARDISvr = DataCore.GetCore().GetComponent<ARDIServer>();
            if (Checking)
            {
                Debug.Log("Checking For Auth Complete...");
                string Text = "";
                foreach(var pair in Params)
                {
                    if(Text!="")
                    {
                        Text += ", ";
                    }
                    Text += pair.Key + "=" + pair.Value;
                }
                Debug.Log(Text);
                ARDISvr.CallAPI("auth", Params, GetAuthResponse);
            }
            // Timeout...
            if ((Time.time-TimeStarted)>120.0f)
            {
                Checking = false;
                yield break;
            }
        }
    }

    /// <summary>
    /// A null reply fails the sign-in. The handler gets empty strings, the password state is
    /// cleared and the popup is hidden.
    /// </summary>
    void GetAuthResponse(string Content)
    {
        if (Content == null)
        {
            Debug.LogError("Invalid Auth Response: " + Content);
            Checking = false;
            Debug.LogError("Authentication Failed");
            if (TextHandler != null)
            {
                TextHandler("", "");
            }
            CurrentPassword = "";
            EntryField2.text = "";
            gameObject.SetActive(false);
        }
        else
        {
            if (Content.IndexOf("<authcode>") > 0)
            {
                string AuthCode = "";
                string Level = "";
                XmlDocument XDoc = new XmlDocument();
                // No external entities or DTDs are fetched while parsing the server reply.
                XDoc.XmlResolver = null;
                try
                {
                    XDoc.LoadXml(Content);
                }
                catch
                {
                    Debug.LogError("Invalid Auth Response: " + Content);
                    Checking = false;
                    Debug.LogError("Authentication Failed");
                    if (TextHandler != null)
                    {
                        TextHandler("", "");
                    }
                    CurrentPassword = "";
                    EntryField2.text = "";
                    gameObject.SetActive(false);
                }
                XmlNodeList AList = XDoc.GetElementsByTagName("level");
                if (AList.Count > 0)
                {
                    Level = AList[0].InnerText;
                }
                AList = XDoc.GetElementsByTagName("authcode");
                if (AList.Count > 0)
                {
                    AuthCode = AList[0].InnerText;
                    Debug.LogError("Authentication Code Recieved");
                    // Stores the code and level on the server component. The handler then gets the
                    // six-'!' pair, which Administration.CheckUser treats as an already
                    // authenticated login.
                    DataCore.GetCore().GetComponent<ARDIServer>().SetAuthCode(AuthCode, Level);
                    Checking = false;
                    if (TextHandler != null)
                    {
                        TextHandler("!!!!!!","!!!!!!");
                    }
                    CurrentPassword = "";
                    EntryField2.text = "";
                    gameObject.SetActive(false);
                }
            }
            // A reply containing "message" after its first character is handled as a failure,
            // reported with empty strings.
            if (Content.IndexOf("message") > 0)
            {
                // Failed.
                Checking = false;
                Debug.LogError("Authentication Failed");
                if (TextHandler != null)
                {
                    TextHandler("", "");
                }
                CurrentPassword = "";
                EntryField2.text = "";
                gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// A reply with a redirect element switches to web sign-in. Otherwise the normal form is shown.
    /// </summary>
    void GetRawAuthMethod(string Content)
    {
        if(Content!=null && Content.IndexOf("<redirect>")>0)
        {
            try
            {
                string AuthCode = "";
                XmlDocument XDoc = new XmlDocument();
                XDoc.XmlResolver = null;
                XDoc.LoadXml(Content);
                XmlNodeList AList = XDoc.GetElementsByTagName("redirect");
                if (AList.Count > 0)
                {
                    // Despite its name, this variable holds the redirect URL opened below.
                    AuthCode = AList[0].InnerText;
                }
                AList = XDoc.GetElementsByTagName("code");
                if (AList.Count > 0)
                {
                    // Kept for CheckForSignin, which sends it as the "code" parameter.
                    CheckCode = AList[0].InnerText;
                }
                if (AuthCode != "")
                {
                    // Ok, show the WebDisplay, hide the rest.
                    WebDisplay.gameObject.SetActive(true);
                    foreach (Transform t in Panel.transform)
                    {
                        // Keeps the web message and a child named "Cancel" visible so the user can
                        // still back out.
                        if((t.gameObject!=WebDisplay.gameObject)&&(t.gameObject.name!="Cancel"))
                        {
                            t.gameObject.SetActive(false);
                        }
                    }
                    // Open the Web Browser...
                    Debug.LogWarning("Authentication requires web UI - opening web page.");
                    Checking = true;
                    UnityEngine.Application.OpenURL(AuthCode);
                    StartCoroutine(CheckForSignin());
                }
            }
            catch { }
            // Panel is shown after either outcome, including a parse error swallowed by the catch.
            Panel.gameObject.SetActive(true);
        }
        else
        {
            Panel.gameObject.SetActive(true);
        }
    }
	// Update is called once per frame
	void Update () {
		if(EnterOK)
        {
			if(gameObject.activeSelf)
            {
				// Acts on key release while the popup is active. Setting EnterOK to false turns
				// this off.
				if(Input.GetKeyUp(KeyCode.Return)||Input.GetKeyUp(KeyCode.KeypadEnter))
                {
					Commit();
                }
            }
        }
	}
}
