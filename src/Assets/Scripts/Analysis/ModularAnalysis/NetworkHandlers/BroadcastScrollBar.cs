using UnityEngine;
using UnityEngine.UI;

public class BroadcastScrollBar : MonoBehaviour
{
    public Scrollbar Scroll;

    public void UpdateScrollBar()
    {
        //if we are connected and we are the broadcaster then update the other clients
        if (CollabConnection.Instance != null && CollabConnection.Instance.IsBroadcasting)
        {
            float value = Scroll.value;
            CollabConnection.Instance.BroadcastToGroup("SCROLLSELECT^" + value);
        }
    }
}
