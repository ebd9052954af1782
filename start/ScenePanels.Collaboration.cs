// The collaboration panel's parts that its code reads besides the list, chat and share parts: the text prompt that asks
// for a chat user name (shown beside the panel's "Icons") and the "Stop Broadcast" button.
using UnityEngine;
using UnityEngine.UI;

public static partial class ScenePanels {
    /// <summary>A text prompt (PopupTextEntry) under the canvas, inactive: its panel with the heading, the entry field with
    /// its placeholder text, and OK/Cancel buttons that commit the text to its handler or close it.</summary>
    public static PopupTextEntry TextEntry(string name, Transform parent) {
        GameObject root = Part(name, parent, 0, false);
        PopupTextEntry entry = root.AddComponent<PopupTextEntry>();
        entry.Canvas = parent.gameObject;
        entry.Panel = Part("Panel", root.transform, 100);
        Label("Heading", entry.Panel.transform);
        entry.EntryField = Part("Entry", entry.Panel.transform).AddComponent<InputField>();
        entry.EntryField.placeholder = Label("Placeholder", entry.EntryField.transform);
        entry.EntryField.textComponent = Label("Text", entry.EntryField.transform);
        Click(Part("OK", entry.Panel.transform), entry, "Commit");
        Click(Part("Cancel", entry.Panel.transform), entry, "Cancel");
        return entry;
    }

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
