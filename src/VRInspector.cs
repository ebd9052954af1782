using UnityEngine;

// The asset chosen while in VR (VEMouseUI.Interact and FocusOn hand it here instead of opening the desktop panel); the VR panel's Back lets it go.
public class VRInspector : MonoBehaviour
{
    public static VRInspector Instance;
    public GameObject SelectedObject;

    void Awake()
    {
        Instance = this;
    }

    public static void SelectAsset(GameObject G)
    {
        if (Instance != null)
        {
            Instance.SelectedObject = G;
        }
    }

    public static void DeselectAsset()
    {
        if (Instance != null)
        {
            Instance.SelectedObject = null;
        }
    }
}
