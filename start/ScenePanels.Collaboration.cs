// The collaboration panel's parts that its code reads besides the list, chat and share parts: the text prompt that asks
// for a chat user name (shown beside the panel's "Icons") and the "Stop Broadcast" button.
using UnityEngine;
using UnityEngine.UI;

public static partial class ScenePanels {
    /// <summary>The panel's chat name as the scene holds it: empty, so that the user's stored name is used, or the
    /// machine's offered in the panel's prompt (beside its "Icons"); and its "Stop Broadcast" button (StopBroadcasting).</summary>
    public static void CollaborationUser(CollabConnection cc, Transform overlay) {
        cc.Username = "";
        Part("Icons", cc.transform);
        cc.PopupText = TextEntry("Chat Username", overlay);
        GameObject stop = cc.BroadcastButtons[0];
        Click(stop, stop.AddComponent<StopBroadcasting>(), "CancelBroadcast");
    }
}
