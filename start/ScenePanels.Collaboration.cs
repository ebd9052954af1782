// The collaboration panel's parts that its code reads besides the list, chat and share parts: the "Icons" its chat user
// name prompt is shown beside, the "Stop Broadcast" button and the "New Group" button.
using UnityEngine;

public static partial class ScenePanels {
    /// <summary>The panel's chat name as the scene holds it: empty, so that the user's stored name is used, or the
    /// machine's offered in its text prompt (beside its "Icons"); and its "Stop Broadcast" button (StopBroadcasting).</summary>
    public static void CollaborationUser(CollabConnection cc) {
        cc.Username = "";
        Part("Icons", cc.transform);
        GameObject stop = cc.BroadcastButtons[0];
        Click(stop, stop.AddComponent<StopBroadcasting>(), "CancelBroadcast");
    }

    /// <summary>The panel's "New Group" button (GroupHandler): asks for the group's name in the scene's text entry popup,
    /// and tells of a name too short in its confirm popup.</summary>
    public static void CollaborationGroups(CollabConnection cc, PopupTextEntry text, PopupConfirm confirm) {
        GroupHandler groups = Part("New Group", cc.transform).AddComponent<GroupHandler>();
        groups.CollabUI = cc;
        groups.PopupText = text;
        groups.PopupConf = confirm;
        Click(groups.gameObject, groups, "OnClick");
    }
}
