/*
 * Draws a Unity immediate-mode GUI for a collaboration service: corner toggle and share buttons, a
 * login field, a room list or member list, a share menu, and a dialog for incoming share requests.
 * Each OnGUI call picks one view by priority: the share menu, then pending share requests, then
 * the corner buttons with the optional panel. SharePrompt fills ShareOptions from active modules
 * and raises ShareMenu. ShareUI then sends the chosen module's payload as a
 * "SHARE|target|code|params" text or through SendScript, or first asks for a recipient. RequestUI
 * handles the head of Service.ShareRequests, and the fields carry UI state from one OnGUI call to
 * the next.
 */
using System.Collections.Generic;
using UnityEngine;

public class ARCCServerUI : MonoBehaviour
{
    /// <summary>
    /// When null the current GUI.skin stays in use, and the named styles "ARCCButton", "ARCCShare"
    /// and "RequestLabel" are looked up on whichever skin is active.
    /// </summary>
    public GUISkin ARCCStyle;
    /// <summary>
    /// Set once in Start; while it is null OnGUI draws nothing at all.
    /// </summary>
    private ARCCCollaboration Service;
    /// <summary>
    /// Local copy of the last name passed to Login; it only decides whether the login field keeps
    /// focus, while Service.Username decides whether the login view is shown.
    /// </summary>
    private string Username = "";
    /// <summary>
    /// One text buffer shared by the login field and the new-room field; the "Add Room" button
    /// clears it so the old login name does not appear as a room name.
    /// </summary>
    private string TmpUserName = "";
    private bool Opened = false;
    /// <summary>
    /// While true and no room is joined, the panel shows the room-name field instead of the room
    /// list.
    /// </summary>
    private bool AddingRoom = false;
    /// <summary>
    /// Looked up lazily in OnGUI until found; when it is Active the corner buttons move up from 5
    /// to 35 px above the bottom edge.
    /// </summary>
    private DisplayModeBase DMB;

    /// <summary>
    /// Second stage of the share menu: when true, ShareUI lists other users for ShareModule instead
    /// of listing modules.
    /// </summary>
    private bool ChooseUser = false;

    /// <summary>
    /// Rebuilt by SharePrompt from the share names of the modules that were active at the time of
    /// the prompt.
    /// </summary>
    private List<string> ShareOptions = new List<string>();
    /// <summary>
    /// Share name picked in the first stage, matched again against GetShareName once a user is
    /// chosen.
    /// </summary>
    private string ShareModule;

    /// <summary>
    /// While true OnGUI draws only ShareUI, so pending share requests wait in the queue until the
    /// menu closes.
    /// </summary>
    private bool ShareMenu = false;

    private GameObject ShareContext;
    /// <summary>
    /// Recipient of the share; null and "" both mean no specific user, which leads to a "*"
    /// broadcast, SendScript, or the user picker.
    /// </summary>
    private string TargetUser;

    // Use this for initialization
    void Start()
    {
        // If the core lacks this component, Service stays null and the whole UI stays hidden.
        Service = DataCore.GetCore().GetComponent<ARCCCollaboration>();
    }

    void OnGUI()
    {
        if (ARCCStyle != null)
        {
            GUI.skin = ARCCStyle;
        }

        // Retried on every call, so a DisplayModeBase added after Start is still picked up.
        if (DMB == null)
        {
            DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
        }

        if (Service != null)
        {
            if (Service.Connected)
            {
                if (ShareMenu)
                {
                    ShareUI();
                    return;
                }

                // Returning here hides the corner buttons and the panel for as long as any request
                // is pending.
                if (Service.ShareRequests.Count > 0)
                {
                    RequestUI();
                    return;
                }

                // Example: with the display mode active, Adjust is 35, so the 35-px button's top
                // edge sits at Screen.height - 75.
                float Adjust = 5;
                if (DMB != null)
                {
                    if (DMB.Active)
                    {
                        Adjust = 35;
                    }
                }

                UIScaling.Scale(Screen.width - 5, Screen.height - Adjust);
                // On a 1920x1080 screen with Adjust 5 the toggle button is placed at x 1880, y
                // 1035, 5 px in from the right edge.
                if (GUI.Button(new Rect(Screen.width - 40, Screen.height - 40 - Adjust, 35, 35), "",
                    GUI.skin.GetStyle("ARCCButton")))
                {
                    Opened = !Opened;
                }



                // The share icon is drawn as a label, and a label-styled button over the same
                // 60x35 rect, just left of the toggle, catches the click.
                GUI.Label(new Rect(Screen.width - 100, Screen.height - 40 - Adjust, 60, 35), "", GUI.skin.GetStyle("ARCCShare"));
                if (GUI.Button(new Rect(Screen.width - 100, Screen.height - 40 - Adjust, 60, 35), "", GUI.skin.label))
                {
                    // A null user leaves ShareUI to broadcast, or to ask for a recipient when no
                    // room is joined.
                    SharePrompt(null, null);
                }



                // Logged in?
                if (Opened)
                {
                    // An empty Service.Username means not logged in, so the login field is shown.
                    if (Service.Username == "")
                    {
                        // Naming the field lets FocusControl below keep keyboard focus on it.
                        GUI.SetNextControlName("UserID");
                        TmpUserName = GUI.TextField(new Rect(20, Screen.height - 60, Screen.width - 40, 30),
                            TmpUserName);

                        Event e = Event.current;
                        bool LoginPressed = false;

                        // Return in the current event counts the same as clicking the button.
                        if (e.keyCode == KeyCode.Return)
                        {
                            LoginPressed = true;
                        }

                        if (GUI.Button(new Rect(20, Screen.height - 28, Screen.width - 40, 20), "Login As This User") ||
                            LoginPressed)
                        {
                            PlayerPrefs.SetString("ARCCUsername", TmpUserName);
                            PlayerPrefs.Save();

                            Service.Login(TmpUserName);
                            Username = TmpUserName;
                        }

                        // Opened is already true inside this branch, so focus is forced onto the
                        // field until a login sets Username.
                        if (Opened && Username == "")
                        {
                            GUI.FocusControl("UserID");
                        }
                    }
                    else // What room we in?
                    {
                        // A null or empty room name means no room is joined, so either the
                        // new-room field or the room list is shown.
                        if (Service.RoomName == null || Service.RoomName == "")
                        {
                            if (AddingRoom)
                            {
                                TmpUserName = GUI.TextField(new Rect(20, Screen.height - 60, Screen.width - 40, 30), TmpUserName);

                                Event e = Event.current;
                                bool SubmitPressed = false;

                                if (e.keyCode == KeyCode.Return)
                                {
                                    SubmitPressed = true;
                                }

                                if (GUI.Button(new Rect(20, Screen.height - 28, Screen.width - 40, 20), "Add Room With This Name") || SubmitPressed)
                                {
                                    // AddingRoom is cleared and the frame ends, so the next call
                                    // shows the list again or the room view if the service has
                                    // joined it.
                                    Service.RoomCreate(TmpUserName);
                                    AddingRoom = false;
                                    return;
                                }
                            }
                            else
                            {
                                Unjoined();
                            }
                        }
                        else
                        {
                            // The column grows upward with member count: with 3 members it starts
                            // at height-150, then comes the label, +30, three 25-px rows, and
                            // Share ends at height-45.
                            float RStart = Screen.height - 75 - (Service.RoomMembers.Count * 25);
                            GUI.Label(new Rect(10, RStart, 200, 25), "In Room: " + Service.RoomName);
                            RStart += 30;

                            for (int i = 0; i < Service.RoomMembers.Count; i++)
                            {

                                // The click result is not used, so member entries are display
                                // only.
                                GUI.Button(new Rect(10, RStart, 200, 20), Service.RoomMembers[i]);
                                RStart += 25;
                            }


                            if (GUI.Button(new Rect(10, RStart, 200, 30), "Share"))
                            {
                                SharePrompt(null, null);
                            }
                        }
                    }

                }
            }
        }
    }

    void Unjoined()
    {
        // Screen.width is an int, so the half is rounded down before becoming a float; the list
        // fills the right half of the screen.
        float OffsetX = Screen.width / 2;
        // Example with 2 rooms: start at h-155; the label is followed by rows at h-125 and h-100,
        // then Add Room at h-75, Logout at h-50 and Cancel at h-25.
        float RStart = Screen.height - 105 - (Service.Rooms.Count * 25);
        GUI.Label(new Rect(OffsetX + 10, RStart, 200, 25), "Room List");
        RStart += 30;

        for (int i = 0; i < Service.Rooms.Count; i++)
        {

            if (GUI.Button(new Rect(OffsetX + 10, RStart, OffsetX - 20, 20), Service.Rooms[i]))
            {
                Service.RoomJoin(Service.Rooms[i]);
            }
            RStart += 25;
        }

        if (GUI.Button(new Rect(OffsetX + 10, RStart, OffsetX - 20, 20), "Add Room"))
        {
            TmpUserName = "";
            AddingRoom = true;
        }
        RStart += 25;

        if (GUI.Button(new Rect(OffsetX + 10, RStart, OffsetX - 20, 20), "Logout"))
        {
            // Clearing both names makes the next frame show the login field and refocus it.
            Username = "";
            Service.Username = "";
        }
        RStart += 25;

        if (GUI.Button(new Rect(OffsetX + 10, RStart, OffsetX - 20, 20), "Cancel"))
        {
            Opened = false;
        }
    }

    /// <summary>
    /// Two stages: a list of module names, and, when a module is picked with no recipient and no
    /// room, a list of users to send it to.
    /// </summary>
    void ShareUI()
    {
        float Centre = UIScaling.Scale(0, 100).ScreenWidth / 2;
        float YStart = 110;

        if (ChooseUser)
        {
            // The box height assumes Users includes the current user: with 4 users it is 80 + 90 =
            // 170 px for the header, three others and Cancel.
            GUI.Box(new Rect(Centre - 200, 100, 400, 80 + ((Service.Users.Count - 1) * 30)), "");

            GUI.Label(new Rect(Centre - 190, YStart, 380, 25), "Share With...", GUI.skin.GetStyle("RequestLabel"));
            YStart += 30;

            foreach (ARCCCollaboration.UserDetail U in Service.Users)
            {
                // The current user is skipped and YStart only advances for drawn entries, so no
                // gap is left.
                if (U.ID != Service.UserID)
                {
                    if (GUI.Button(new Rect(Centre - 190, YStart, 380, 25), U.Name))
                    {
                        ChooseUser = false;
                        TargetUser = U.Name;

                        // Only an active module with the stored name sends; if none matches,
                        // ShareMenu stays open with ChooseUser false, so the module list returns.
                        foreach (Sharable S in Service.Modules)
                        {
                            if (S.GetShareName() == ShareModule)
                            {
                                if (S.Active())
                                {
                                    Debug.Log("Found Module - Attempting Share!");
                                    string Params = S.OutgoingShare();
                                    if (Params != "")
                                    {
                                        // An empty share code means a script payload: with target
                                        // "bob" and Params "x" this sends "SHARE|bob|SCRP|x"; with
                                        // no target, SendScript gets Params alone.
                                        if (S.GetShareCode() == "")
                                        {
                                            if (TargetUser != null)
                                            {
                                                if (TargetUser != "")
                                                {
                                                    Service.SendText("SHARE|" + TargetUser + "|SCRP|" + Params);
                                                }
                                                else
                                                {
                                                    Service.SendScript(Params);
                                                }
                                            }
                                            else
                                            {
                                                Service.SendScript(Params);
                                            }
                                        }
                                        else
                                        {
                                            // TargetUser was just set from U.Name; with code "C"
                                            // and Params "x" the text is "SHARE|name|C|x", or
                                            // "SHARE|*|C|x" when there is no name.
                                            if (TargetUser != null)
                                            {
                                                if (TargetUser != "")
                                                {
                                                    Service.SendText("SHARE|" + TargetUser + "|" + S.GetShareCode() + "|" + Params);
                                                }
                                                else
                                                {
                                                    Service.SendText("SHARE|*|" + S.GetShareCode() + "|" + Params);
                                                }
                                            }
                                            else
                                            {
                                                Service.SendText("SHARE|*|" + S.GetShareCode() + "|" + Params);
                                            }
                                        }
                                    }

                                    ShareMenu = false;
                                }
                            }
                        }
                    }
                    YStart += 30;
                }
            }

            if (GUI.Button(new Rect(Centre - 190, YStart, 380, 25), "Cancel"))
            {
                ChooseUser = false;
                ShareMenu = false;
            }
        }
        else
        {
            // The height counts options minus one, floored at 1: zero or one option gives an 80-px
            // box, and 3 options give 110 px.
            int Height = ShareOptions.Count - 1;
            if (Height < 1) { Height = 1; }
            GUI.Box(new Rect(Centre - 200, 100, 400, 50 + (Height * 30)), "");

            foreach (string M in ShareOptions)
            {

                if (GUI.Button(new Rect(Centre - 190, YStart, 380, 25), M))
                {
                    // The user picker opens only when there is no recipient and RoomName is
                    // exactly ""; inside a room, or with a null RoomName, the share goes out at
                    // once.
                    if (TargetUser == null || TargetUser == "")
                    {
                        if (Service.RoomName == "")
                        {
                            ShareModule = M;
                            ChooseUser = true;
                            // Ending the frame here means the next call draws the user list
                            // instead of the modules.
                            return;
                        }
                    }

                    foreach (Sharable S in Service.Modules)
                    {
                        if (S.GetShareName() == M)
                        {
                            if (S.Active())
                            {
                                string Params = S.OutgoingShare();
                                if (Params != "")
                                {
                                    if (S.GetShareCode() == "")
                                    {
                                        if (TargetUser != null)
                                        {
                                            if (TargetUser != "")
                                            {
                                                Service.SendText("SHARE|" + TargetUser + "|SCRP|" + Params);
                                            }
                                            else
                                            {
                                                Service.SendScript(Params);
                                            }
                                        }
                                        else
                                        {
                                            Service.SendScript(Params);
                                        }
                                    }
                                    else
                                    {
                                        if (TargetUser != null)
                                        {
                                            if (TargetUser != "")
                                            {
                                                Service.SendText("SHARE|" + TargetUser + "|" + S.GetShareCode() + "|" + Params);
                                            }
                                            else
                                            {
                                                Service.SendText("SHARE|*|" + S.GetShareCode() + "|" + Params);
                                            }
                                        }
                                        else
                                        {
                                            Service.SendText("SHARE|*|" + S.GetShareCode() + "|" + Params);
                                        }
                                    }
                                }

                                // The menu closes after any active match, even when Params was
                                // empty and nothing was sent.
                                ShareMenu = false;
                            }
                        }
                    }
                }
                YStart += 30;
            }

            if (ShareOptions.Count == 0)
            {
                GUI.Label(new Rect(Centre - 190, YStart, 380, 25), "No Sharing Options Available", GUI.skin.GetStyle("RequestLabel"));
                YStart += 30;
            }

            if (GUI.Button(new Rect(Centre - 190, YStart, 380, 25), "Cancel"))
            {
                ShareMenu = false;
            }
        }
    }

    /// <summary>
    /// Handles only the first queued request per call; later ones follow as earlier ones leave the
    /// queue.
    /// </summary>
    void RequestUI()
    {
        float Centre = Screen.width / 2;

        GUI.Box(new Rect(Centre - 200, 100, 400, 110), "");

        float YStart = 120;
        // "*" marks that no module's share code matched the request's action, which picks the
        // generic wording below.
        string ReqName = "*";

        if (ARCCStyle != null)
        {
            GUI.skin = ARCCStyle;
        }

        if (Service.ShareRequests.Count > 0)
        {
            ARCCCollaboration.ShareRequest R = Service.ShareRequests[0];

            // Requests from allowed senders run at once with no dialog and are dropped from the
            // queue.
            if (Service.AllowedUsers.Contains(R.From))
            {
                // Execute gets the action and params joined by "|", without the sender.
                Service.Execute(R.Action + "|" + R.Params);
                Service.ShareRequests.Remove(R);
            }
            else
            {
                // When several modules share the code, the last one in Modules supplies the name.
                foreach (Sharable S in Service.Modules)
                {
                    if (S.GetShareCode() == R.Action)
                    {
                        ReqName = S.GetIncomingShareName();
                    }
                }

                if (ReqName == "*")
                {
                    ReqName = "New Share Request From " + R.From;
                }
                else
                {
                    ReqName = R.From + " Would Like To Share Their " + ReqName;
                }

                GUI.Label(new Rect(Centre - 190, YStart, 380, 25), ReqName, GUI.skin.GetStyle("RequestLabel"));

                // Three 116-px buttons with 10-px gaps span 368 of the 380-px inner width.
                float BWidth = 116;
                if (GUI.Button(new Rect(Centre - 190, YStart + 30, BWidth, 25), "Accept"))
                {
                    Debug.Log("Executing " + R.Action + "|" + R.Params);
                    Service.Execute(R.Action + "|" + R.Params);
                    Service.ShareRequests.Remove(R);
                }

                if (GUI.Button(new Rect(Centre - 190 + BWidth + 10, YStart + 30, BWidth, 25), "Reject"))
                {
                    Service.ShareRequests.Remove(R);
                }

                if (GUI.Button(new Rect(Centre - 190 + ((BWidth + 10) * 2), YStart + 30, BWidth, 25), "Always"))
                {
                    // The sender is recorded first, so their later requests take the automatic
                    // path above.
                    Service.Always(R.From);
                    Service.Execute(R.Action + "|" + R.Params);
                    Service.ShareRequests.Remove(R);
                }
            }
        }
    }

    public static void Share(GameObject GO)
    {
        // Looks up the instance on the main camera; User takes its default "", which ShareUI
        // treats the same as no recipient.
        Camera.main.GetComponent<ARCCServerUI>().SharePrompt(GO);
    }

    /// <summary>
    /// Each prompt clears and refills ShareOptions from the currently active modules; ShareUI
    /// checks Active() again before sending.
    /// </summary>
    private void SharePrompt(GameObject GO, string User = "")
    {
        ShareMenu = true;
        ShareContext = GO;
        TargetUser = User;

        ShareOptions.Clear();

        foreach (Sharable S in Service.Modules)
        {
            if (S.Active())
            {
                ShareOptions.Add(S.GetShareName());
            }
        }
    }
}
