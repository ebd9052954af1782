/*
 * Swaps the main camera for an edit-mode rig: Begin stores and hides Camera.main, shows
 * EditModeBase and registers with Escapable; Escaped calls End to undo this, then unregisters.
 */
using UnityEngine;

public class EditMode : MonoBehaviour,EscapableAction
{

    Camera OldCamera;

    public GameObject EditModeBase;

    public void Escaped()
    {
        End();
        Escapable.RemoveEscapable(this);
    }

    public void Begin()
    {
        // Camera.main must be captured before deactivating it, because a disabled camera is no
        // longer returned by Camera.main and End needs it to restore.
        OldCamera = Camera.main;
        OldCamera.gameObject.SetActive(false);
        EditModeBase.SetActive(true);
        Escapable.AddEscapable(this, true);
    }

    public void Begin(GameObject G)
    {
        OldCamera = Camera.main;
        OldCamera.gameObject.SetActive(false);
        EditModeBase.SetActive(true);
        Escapable.AddEscapable(this, true);
        EditModeBase.GetComponentInChildren<ObjectSelectionUI>().Select(G, EditModeBase.transform.GetChild(0).GetComponent<Camera>());
    }

    public void End()
    {
        EditModeBase.SetActive(false);
        OldCamera.gameObject.SetActive(true);
    }
}
