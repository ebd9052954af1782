// The desktop helpers as the scene holds them.
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public partial class UITests {
    // In the editor's panels Tab steps to the field on the right (TabAcross on the edit interface): X, Y, then Z.
    [Fact]
    public void TabStepsAcrossTheEditorsFields() {
        Engine.Fresh(0.1f);
        EngineLoop.LoadSceneNow(Scenes.VirtualEnvironment);
        EditorMode editor = Camera.main.GetComponent<EditorMode>();
        editor.EditInterface.SetActive(true);   // as edit mode shows it
        editor.EditorPanelTranslate.SetActive(true);
        EngineLoop.Step();
        IconToolbar.Instance.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();   // with the options strip shown too
        // Focus starts on X, and each Tab should move it exactly one field.
        EventSystem.current.SetSelectedGameObject(editor.TranslatePanelX.gameObject);
        foreach (GameObject next in new[] { editor.TranslatePanelY.gameObject, editor.TranslatePanelZ.gameObject }) {
            // The key goes down for one step and up for the next, so each pass is one fresh key
            // press.
            Input.SetKey(KeyCode.Tab, true);
            EngineLoop.Step();
            Input.SetKey(KeyCode.Tab, false);
            EngineLoop.Step();
            Assert.Same(next, EventSystem.current.currentSelectedGameObject);
        }
    }

    // On the navigator's server form Tab moves the focus to the field below (TabToNextField): address, user, password.
    [Fact]
    public void TabStepsDownTheServerForm() {
        Engine.Fresh(0.1f);
        EngineLoop.LoadSceneNow(Scenes.ServerChoice);
        ServerCreator form = Object.FindObjectsOfType<RectTransform>().Select(t => t.Find("Add Server")).First(t => t != null).GetComponent<ServerCreator>();
        form.gameObject.SetActive(true);   // as the server list's add button opens it
        EngineLoop.Step();
        // The expected selections are the parents of the URL and username fields but the password
        // field itself, as the form lays them out.
        EventSystem.current.SetSelectedGameObject(form.URL.transform.parent.gameObject);
        foreach (GameObject next in new[] { form.Username.transform.parent.gameObject, form.Password.gameObject }) {
            // As above, one key press per pass.
            Input.SetKey(KeyCode.Tab, true);
            EngineLoop.Step();
            Input.SetKey(KeyCode.Tab, false);
            EngineLoop.Step();
            Assert.Same(next, EventSystem.current.currentSelectedGameObject);
        }
    }
}
