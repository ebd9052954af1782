/*
 * Drives login through a shared popup and hands the result to an editor mode. Start publishes the
 * component as the static Instance and fills in missing AuthServer and EMode references. Login
 * reopens the popup and makes CheckUser its handler. CheckUser either aborts, accepts a completed
 * web sign-in, or sends the credentials to AuthServer with CheckAuthResponse as the callback. A
 * successful response turns on the editor only when the static EditLogin flag was set beforehand.
 * Update lets Tab move focus between the two entry fields.
 */
using UnityEngine;

public class Administration : MonoBehaviour
{
    /// <summary>
    /// Assigned in Start, so Login does nothing until this component has started.
    /// </summary>
    public static Administration Instance;

    public PopupLogin PopupText;
    public GameObject SpawnPoint;
    public ARDIServer AuthServer;

    public float OffsetX = 150;
    public float OffsetY = 150;

    public int LoginSuccess;

    public EditorMode EMode;
    /// <summary>
    /// Set by callers before Login; cleared after one successful login activates the editor.
    /// </summary>
    public static bool EditLogin;

    // Start is called before the first frame update
    void Start()
    {
        Instance = this;
        if (AuthServer == null)
        {
            AuthServer = GetComponent<ARDIServer>();
        }
        if (EMode == null)
        {
            // Falls back to an EditorMode on the main camera, which must exist when Start runs.
            EMode = Camera.main.gameObject.GetComponent<EditorMode>();
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            // Ok, switch...
            if (PopupText.EntryField.isFocused)
            {
                PopupText.EntryField.DeactivateInputField();
                PopupText.EntryField2.ActivateInputField();
            }
            else if (PopupText.EntryField2.isFocused)
            {
                PopupText.EntryField2.DeactivateInputField();
                PopupText.EntryField.ActivateInputField();
            }
        }
    }

    public static void Login()
    {
        if (Instance != null)
        {
            // Hiding and then showing the popup makes it restart from a closed state even if it
            // was already open.
            Instance.PopupText.gameObject.SetActive(false); // In case it was open then context switched...
            Instance.PopupText.gameObject.SetActive(true); // HACK: Simulate a deactivate/reactivate so that any event listeners get applied properly
            Instance.PopupText.PopupAt(PopupLogin.AppearOnSide.left, Instance.SpawnPoint, "Username:", "Enter a username", "Password:");
            // Assigned after PopupAt, so this handler receives both the typed credentials and the
            // web sign-in results.
            Instance.PopupText.TextHandler = Instance.CheckUser;
        }
    }

    public void CheckUser(string Username, string PW)
    {
        // Both strings empty is what the popup sends when web sign-in fails or times out.
        if ((Username == "") && (PW == ""))
        {
            // Abort...
            Debug.Log("Web-based authentication failed or no details provided");
            return;
        }
        if ((Username == "!!!!!!") && (PW == "!!!!!!"))
        {
            // Already authenticated via web...
            Debug.Log("Web-based authentication successful");
            // The six-'!' pair is what the popup sends after a web sign-in stores an auth code.
            // Success is reported only when the server marks the user as an editor, so any other
            // web login is logged as an error.
            CheckAuthResponse(AuthServer.IsEditor ? 1 : 0);
            return;
        }
        // CheckAuthResponse is passed as the callback and receives 1 or 0.
        AuthServer.AuthenticateUser(Username, PW, CheckAuthResponse);
    }

    public void CheckAuthResponse(int ResponseCode)
    {
        // ResponseCode 1 for Successful login, ResponseCode 0 for Error
        if (ResponseCode == 0)
        {
            Debug.Log("Error Authenticating Username/Password combination");
        }
        else
        {
            Debug.Log("Successfully Logged in");
            if((EditLogin)&&(EMode!=null))
            {
                EMode.Activate();
                EditLogin = false;
            }
        }
    }
}
