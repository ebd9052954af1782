using UnityEngine;

/// <summary>The "join" icon of a group row in CollabConnection's group list (its button calls OnClick).</summary>
public class UICollabJoinGroup : MonoBehaviour
{
    public int GroupID;
    public CollabConnection Connection;

    public void OnClick()
    {
        Connection.JoinGroup(GroupID);
    }
}
