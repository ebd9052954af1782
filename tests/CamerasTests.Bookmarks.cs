// Saved camera views through the scene's camera views panel.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public partial class CamerasTests {
    /// <summary>
    /// Inactive children are searched too (true), so a button under a hidden popup is still found.
    /// </summary>
    static Button Pressable(Transform under, string name) {
        return under.GetComponentsInChildren<Button>(true).First(b => b.name == name);
    }

    // The "Camera" side panel saves the current view under a name typed in its popup, lists it, flies back to it
    // from its row and deletes it after confirming.
    [Fact]
    public void CameraPanelSavesListsRestoresAndDeletesAView() {
        GameObject camera = Start();
        EngineLoop.RunFrames(1);
        PerspectiveUI views = PerspectiveUI.Instance;
        ToggleSet.SetScreen("Camera");
        Transform rig = camera.transform.parent;
        rig.position = new Vector3(5f, 2f, 8f);
        views.SaveCamButton.onClick.Invoke();
        Assert.True(views.PopupText.gameObject.activeSelf);
        views.PopupText.EntryField.text = "Gate";
        Pressable(views.PopupText.transform, "OK").onClick.Invoke();

        // The scroll region holds another PerspectiveCamera with no text. That one is used below
        // to delete the saved view.
        PerspectiveCamera row = views.ScrollRegion.GetComponentsInChildren<PerspectiveCamera>().Single(c => c.GetComponentInChildren<Text>() != null);
        Assert.Equal("Gate", row.GetComponentInChildren<Text>().text);
        rig.position = Vector3.zero;
        row.GetComponent<Button>().onClick.Invoke();
        // The rig flies back over several frames. The test allows up to 300 to come within 1 cm of
        // the saved position.
        Assert.True(EngineLoop.RunUntil(() => Vector3.Distance(rig.position, new Vector3(5f, 2f, 8f)) < 0.01f, 300));

        PerspectiveCamera erase = views.ScrollRegion.GetComponentsInChildren<PerspectiveCamera>().Single(c => c != row);
        erase.GetComponent<Button>().onClick.Invoke();
        // Deleting asks first. The view is removed only after the confirm popup's "Yes".
        Pressable(views.PopupConf.transform, "Yes").onClick.Invoke();
        Assert.Null(views.GetCameraNamed("Gate"));
        Assert.Empty(views.ScrollRegion.GetComponentsInChildren<PerspectiveCamera>());
    }
}
