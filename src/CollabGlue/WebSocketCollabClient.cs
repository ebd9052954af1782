/*
 * Connects the collaboration client to a chat websocket. Connect creates the socket and subscribes
 * to its events. Text and share messages are queued under a lock as actions, and Update later runs
 * them, which raises the base client's text event. Group updates rebuild the channel and user
 * lists and pick the root and current channel. Outgoing calls go straight to the socket.
 */
using System.Collections.Generic;
using ColabClient;

/// <summary>
/// CollabClient over the chat websocket (ws://host:port/ws, MELDANORChatWebSocket): the channel/user tree, text and
/// SHARE^ messages reach the client's events as the binary link's do, on the engine's thread (Update). No voice on this link.
/// </summary>
class WebSocketCollabClient : CollabClient
{
    /// <summary>
    /// Null until Connect runs. IsConnected checks for null, but the move, room and send methods
    /// call the socket directly, so Connect must come first.
    /// </summary>
    protected MELDANORChatWebSocket Socket;
    readonly Queue<System.Action> Arrived = new Queue<System.Action>();   // messages from the socket's thread, handed on in Update

    public override bool IsConnected
    {
        get { return Socket != null && Socket.Connected; }
    }

    public override bool Connect(string server, string username, string password)
    {
        Socket = new MELDANORChatWebSocket();
        Socket.Username = username;
        Socket.onConnected += (s, e) => Connected(Socket.SessionID);
        Socket.onGroupsUpdated += (s, e) => GroupsUpdated();
        // Only the action is queued here; NewTextMessage runs when Update drains the queue. FromID
        // is cast to uint for the base event.
        Socket.onIncomingMessage += (s, m) => { lock (Arrived) Arrived.Enqueue(() => NewTextMessage(m.Content, (uint)m.FromID, m.Private)); };
        // A share is flattened into the text form so it takes the same text path: Name "view" with
        // Payload "1,2" arrives as "SHARE^view^1,2".
        Socket.onIncomingShare += (s, m) => { lock (Arrived) Arrived.Enqueue(() => NewTextMessage("SHARE^" + m.Name + "^" + m.Payload, (uint)m.FromID, m.Private)); };
        return Socket.Connect(server);
    }

    /// <summary>
    /// Both lists are rebuilt from the socket's current groups and users and swapped in whole.
    /// Unlike text, this runs straight from the socket's event, not through the queue.
    /// </summary>
    void GroupsUpdated()
    {
        List<Channel> Chans = new List<Channel>();
        List<User> Usrs = new List<User>();
        foreach (MELDANORChatWebSocket.ChatGroup G in Socket.Groups)
        {
            // A group without a parent gets parent ID 0.
            Chans.Add(new Channel(G.ID, G.Name, G.Parent == null ? 0 : G.Parent.ID));
        }
        foreach (MELDANORChatWebSocket.ChatUser U in Socket.Users)
        {
            Usrs.Add(new User(U.ID, U.Name, U.Group.ID, U.ID));
        }
        m_Channels = Chans;
        m_Users = Usrs;
        // The first group listed becomes the root. With no groups the root is null.
        RootChannel = Chans.Count > 0 ? Chans[0] : null;
        if (Socket.Channel != null)
        {
            ChannelID = Socket.Channel.ID;
        }
        UpdateRequired = true;
        ChannelsChanged();
    }

    public override void Update()
    {
        // The lock is held while each queued action runs, so a socket handler that is trying to
        // enqueue waits until the whole queue has drained.
        lock (Arrived)
        {
            while (Arrived.Count > 0) Arrived.Dequeue()();
        }
    }

    public override void Disconnect()
    {
        if (Socket != null)
        {
            Socket.Close();
        }
    }

    public override void MoveToChannel(int ID)
    {
        // The base records the move before the socket is asked to change channel.
        base.MoveToChannel(ID);
        Socket.ChangeChannel(ID);
    }

    public override void AddRoom(string Name)
    {
        Socket.AddChannel(Name);
    }

    public override void SendTextMessage(string S)
    {
        Socket.SendMessageToChannel(S);
    }

    public override void SendTextMessageToUser(string S, int ID)
    {
        Socket.SendMessageToUser(S, ID);
    }
}
