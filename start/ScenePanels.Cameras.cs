// The camera views panel (PerspectiveUI) among the side panels: its saved views list and the popups it asks in.
using UnityEngine;
using UnityEngine.UI;

public static partial class ScenePanels {
    /// <summary>Text entry popup: a panel with its heading, the field (with its placeholder) and OK / Cancel.</summary>
    public static PopupTextEntry TextEntry(string name, Transform parent) {
        GameObject root = Part(name, parent, 0, false);
        PopupTextEntry entry = root.AddComponent<PopupTextEntry>();
        entry.Canvas = parent.gameObject;
        entry.Panel = Part("Panel", root.transform, 100);
        Label("Heading", entry.Panel.transform);
        entry.EntryField = Part("Entry", entry.Panel.transform).AddComponent<InputField>();
        entry.EntryField.textComponent = Label("Text", entry.EntryField.transform);
        Label("Placeholder", entry.EntryField.transform);
        Click(Part("OK", entry.Panel.transform), entry, "Commit");
        Click(Part("Cancel", entry.Panel.transform), entry, "Cancel");
        return entry;
    }

    /// <summary>The side panels' "Camera" page (PerspectiveUI, whose direction choice switches its parent's set back to
    /// it): the scrolled views list with the save button and the row templates PerspectiveUI copies per saved view
    /// (a PerspectiveCamera choosing the view, its text first, and one deleting it), the movement mode button with its
    /// text, and the popups it asks for a view's name, a direction and a delete's confirmation in.</summary>
    public static void CameraViews(PerspectiveUI views, ToggleSet set, Transform overlay) {
        GameObject panel = views.gameObject;
        panel.AddComponent<RectTransform>();
        panel.transform.SetParent(set.transform, false);
        panel.AddComponent<Animator>();
        views.ScrollRegion = Scrolled("Views", panel.transform).gameObject;
        GameObject save = Part("Save Camera", views.ScrollRegion.transform);
        Click(save, views, "SaveCamera");
        views.SaveCamButton = save.GetComponent<Button>();
        views.CameraChooseButton = Part("Camera", views.ScrollRegion.transform, 28, false);
        Label("Text", views.CameraChooseButton.transform);
        PerspectiveCamera choose = views.CameraChooseButton.AddComponent<PerspectiveCamera>();
        choose.UI = views;
        Click(views.CameraChooseButton, choose, "SwitchToCamera");
        views.CameraDelButton = Part("Delete", views.ScrollRegion.transform, 28, false);
        RectTransform beside = views.CameraDelButton.GetComponent<RectTransform>();   // beside its view's row
        beside.sizeDelta = new Vector2(30, 28);
        beside.anchoredPosition = new Vector2(120, 0);
        PerspectiveCamera erase = views.CameraDelButton.AddComponent<PerspectiveCamera>();
        erase.UI = views;
        Click(views.CameraDelButton, erase, "EraseCamera");
        GameObject mode = Part("Movement Mode", panel.transform);
        Click(mode, views, "ToggleMovementMode");
        views.MovementModeText = Label("Text", mode.transform);
        views.CameraView = Part("Camera View", panel.transform, 28, false);   // shown once the site announces video feeds (CamerasPresent)
        views.PopupUI = PopupList("Direction Menu", overlay);
        views.PopupText = TextEntry("Text Entry Popup", overlay);
        views.PopupConf = Confirm("Delete Camera", overlay);
        set.Items.Add(new ToggleSet.ToggleItem { Name = "Camera", Screen = views });
    }
}
