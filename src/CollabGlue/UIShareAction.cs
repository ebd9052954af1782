using UnityEngine;

/// <summary>One entry of CollabConnection's share menu (its button calls OnClick): sends that share.</summary>
public class UIShareAction : MonoBehaviour
{
    public IShareHandler Handle;

    public void OnClick()
    {
        CollabConnection.Instance.SendShare(Handle);
    }
}
