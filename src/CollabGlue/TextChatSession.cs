using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// CollabConnection's chat log window: one line per message (own, from others, private) and one line per incoming
/// share (MessageShareData: accepting runs it, right-click removes it), stacked downward from the prefabs' place.
/// </summary>
public class TextChatSession : MonoBehaviour
{
    public GameObject MessagePrefab;
    public GameObject SharePrefab;
    public float LineHeight = 35;

    List<GameObject> ChatObjects = new List<GameObject>();

    public void SendDummyMessage(string Msg)
    {
        AddLine(MessagePrefab, "You: " + Msg);
    }

    public void NewMessageFromUser(string Msg, string From, int Session, bool IsPrivate)
    {
        AddLine(MessagePrefab, From + (IsPrivate ? " (private): " : ": ") + Msg);
    }

    public void AddShareLine(CollabConnection.ShareQueueItem SQI, bool Refresh)
    {
        GameObject G = AddLine(SharePrefab, SQI.Handler.ActionName(SQI.Username, SQI.Payload), Refresh);
        MessageShareData MSD = G.GetComponent<MessageShareData>();
        MSD.ShareData = SQI;
        MSD.CollabUI = CollabConnection.Instance;
        MSD.TextChatUI = this;
        MSD.CloseOnAccept = SQI.CloseOnAccept;
        MSD.RemoveOnAccept = SQI.RemoveOnAccept;
    }

    GameObject AddLine(GameObject Prefab, string Line, bool Refresh = true)
    {
        GameObject G = Instantiate(Prefab);
        G.SetActive(true);
        G.transform.SetParent(Prefab.transform.parent, false);
        G.GetComponentInChildren<Text>(true).text = Line;
        ChatObjects.Add(G);
        if (Refresh)
        {
            UpdateChatObjects();
        }
        return G;
    }

    public void RemoveChatObject(GameObject G)
    {
        ChatObjects.Remove(G);
    }

    /// <summary>Lays the lines out downward, oldest first, from the message prefab's position.</summary>
    public void UpdateChatObjects()
    {
        Vector2 Start = MessagePrefab.GetComponent<RectTransform>().anchoredPosition;
        for (int i = 0; i < ChatObjects.Count; i++)
        {
            ChatObjects[i].GetComponent<RectTransform>().anchoredPosition = new Vector2(Start.x, Start.y - i * LineHeight);
        }
    }

    /// <summary>Drops lines destroyed elsewhere and lays the rest out again (when the window opens).</summary>
    public void UpdateChanges()
    {
        ChatObjects.RemoveAll(G => G == null);
        UpdateChatObjects();
    }
}
