using UnityEngine;

public class StopBroadcasting : MonoBehaviour
{
	public void CancelBroadcast()
	{
        if (CollabConnection.Instance != null)
        {
            //if we are the broadcaster then send out a cancel to the other suscribers
            if (CollabConnection.Instance.IsBroadcasting)
            {
                CollabConnection.Instance.IsBroadcasting = false;
                CollabConnection.Instance.BroadcastToGroup("CANCELBROADCAST^" + CollabConnection.GetSessionID());
            }
            else
            {
                CollabConnection.Instance.BroadcasterID = -1;
                BroadcastHandler.AbortCameraUpdate();
            }
        } 
        gameObject.SetActive(false);
    }
}
