/*
 * Links one camera entry to PerspectiveUI, letting buttons switch to it or delete it.
 */
using UnityEngine;

public class PerspectiveCamera : MonoBehaviour
{
    public PerspectiveUI.CameraDetails Detail;
    public PerspectiveUI UI;
    public void SwitchToCamera() {
        UI.ActivateCamera(Detail, false);
    }
    public void EraseCamera() {
        UI.DeleteCamera(Detail, this.gameObject);
    }
}
