// The collaboration links of the "Virtual Environment" scene besides the collaboration panel: the camera follower that
// also sends the user's own view while broadcasting (BroadcastHandler), the ARCC share panel (ARCCServerUI, on the main
// camera where ARCCServerUI.Share finds it) and the ARCC links on DataCore (the remote control that casts the user's
// shares to subscribers, and the links themselves, switched on when the start names an ARCC server).
using UnityEngine;

public static partial class Scenes {
    /// <summary>The ARCC collaboration server's address (an IP; its port is 5225), given to the start with --arcc.</summary>
    public static string ArccAddress = "";

    /// <summary>Places the broadcast follower and the ARCC share panel on the main camera; with an ARCC server named, points
    /// DataCore's ARCC link (ARCCCollaboration) and the prototype login (Collaboration) at it and switches them on.</summary>
    static void CollaborationLinks(GameObject core, GameObject camera) {
        camera.AddComponent<BroadcastHandler>();
        camera.AddComponent<ARCCServerUI>();
        core.AddComponent<ARCRemoteControl>();   // casts the shared views while others subscribe
        ARCCCollaboration arcc = core.GetComponent<ARCCCollaboration>();
        Collaboration login = core.AddComponent<Collaboration>();
        arcc.Address = login.Address = ArccAddress;
        arcc.enabled = login.enabled = ArccAddress != "";
    }
}
