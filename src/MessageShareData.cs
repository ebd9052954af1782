/*
 * Chat entry for a queued share offer. Accepting runs the share's handler on its payload. A
 * right-click while the pointer is over the entry removes it from the chat session and destroys
 * it.
 */
using UnityEngine;
using UnityEngine.UI;
public class MessageShareData : MonoBehaviour
{
    public CollabConnection.ShareQueueItem ShareData = null;
    public CollabConnection CollabUI = null;
    public TextChatSession TextChatUI = null;
    private bool mouseOver = false;
    public bool CloseOnAccept = false;
    public bool RemoveOnAccept = false;
    public void Update()
    {
        if (mouseOver && Input.GetMouseButtonDown(1))
        {
            TextChatUI.RemoveChatObject(this.gameObject);
            TextChatUI.UpdateChatObjects();
            RemoveThis();
        }
    }

    public void OnMouseEnterUI()
    {
        // mouseOver changes only through these two methods, so right-click removal depends on them
        // being called.
        mouseOver = true;
    }

    public void OnMouseExitUI()
    {
        mouseOver = false;
    }

    public void AcceptShare()
    {
        // The handler acts before any removal, so the payload is applied even when the entry is
        // then destroyed.
        ShareData.Handler.HandleShare(ShareData.Payload);
        if (RemoveOnAccept)
        {
            TextChatUI.RemoveChatObject(this.gameObject);
            TextChatUI.UpdateChatObjects();
            RemoveThis();
        }
        if (ShareData.CloseOnAccept)
        {
            TextChatUI.gameObject.SetActive(false);
        }
    }

    public void RemoveThis()
    {
        Destroy(this.gameObject);
    }

}
