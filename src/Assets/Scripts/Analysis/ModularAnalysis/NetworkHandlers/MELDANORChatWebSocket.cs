using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

using WebSocket4Net;
using SuperSocket.ClientEngine;
public class MELDANORChatWebSocket
{
    WebSocket m_Socket;

    public string ServerName;
    public string Username = "Temp";
    /// <summary>
    /// Both IDs stay -1 until a loginresponse supplies them; the user ID is later compared against
    /// senders and channel members to spot this client.
    /// </summary>
    int m_SessionID = -1;
    int m_UserID = -1;
    /// <summary>
    /// Set true only when a loginresponse yields a non-negative user ID, so an open socket alone
    /// does not count as connected.
    /// </summary>
    bool m_ConnectedStatus = false;

    public List<ChatGroup> Groups = new List<ChatGroup>();
    public List<ChatUser> Users = new List<ChatUser>();

    /// <summary>
    /// Assigned while parsing channels when a user entry has this client's ID; a rebuild that does
    /// not list this user leaves the previous group in place.
    /// </summary>
    ChatGroup m_CurrentGroup;
    public ChatGroup Channel { get { return m_CurrentGroup; } }

    public ChatGroup General;

    
    public class ChatUser
    {
        public string Name;
        public int ID;
        public ChatGroup Group;
    }
    public class ChatGroup
    {
        public string Name;
        public int ID;
        public ChatGroup Parent;
        public List<ChatGroup> Children = new List<ChatGroup>();
        public List<ChatUser> Users = new List<ChatUser>();
    }

    public bool Connected
    {
        get
        {
            if (m_Socket == null)
                return false;

            return m_ConnectedStatus;
        }
    }
    public int SessionID { get { return m_SessionID; } }
    public int UserID { get { return m_UserID; } }

    /// <summary>
    /// Always returns true because the socket opens asynchronously; success or failure arrives
    /// later through onConnected or onDisconnected.
    /// </summary>
    public bool Connect(string ServerName)
    {
        m_Socket = new WebSocket("ws://" + ServerName + "/ws");        
        m_Socket.Opened += new EventHandler(Socket_Opened);
        m_Socket.Closed += new EventHandler(Socket_Closed);
        m_Socket.Error += new EventHandler<SuperSocket.ClientEngine.ErrorEventArgs>(Socket_Error);
        m_Socket.MessageReceived += new EventHandler<MessageReceivedEventArgs>(Socket_MessageReceived);
        m_Socket.AutoSendPingInterval = 10000;

        Debug.LogWarning("Attempting Connection to ws://" + ServerName + "/ws");
        m_Socket.Open();
        return true;
    }

    event EventHandler m_Connected;
    public event EventHandler onConnected
    {
        add { m_Connected += value; }
        remove { m_Connected -= value; }
    }
    event EventHandler m_GroupsUpdated;
    public event EventHandler onGroupsUpdated
    {
        add { m_GroupsUpdated += value; }
        remove { m_GroupsUpdated -= value; }
    }
    public delegate void IncomingChatMessageEvent(object sender, ChatMessageArgs Arg);
    IncomingChatMessageEvent m_IncomingMessage;
    public event IncomingChatMessageEvent onIncomingMessage
    {
        add { m_IncomingMessage += value; }
        remove { m_IncomingMessage -= value; }
    }
    IncomingChatMessageEvent m_SelfMessage;
    public event IncomingChatMessageEvent onSelfMessage
    {
        add { m_SelfMessage += value; }
        remove { m_SelfMessage -= value; }
    }
    public delegate void IncomingShareMessageEvent(object sender, ShareMessageArgs Arg);
    IncomingShareMessageEvent m_IncomingShare;
    public event IncomingShareMessageEvent onIncomingShare
    {
        add { m_IncomingShare += value; }
        remove { m_IncomingShare -= value; }
    }

    public class ChatMessageArgs
    {
        public int FromID;
        public string FromName;
        public bool Private;
        public string Content;
        /// <summary>
        /// Private becomes true only for the exact string "1", so a missing private element (empty
        /// string) gives false.
        /// </summary>
        public ChatMessageArgs(string Msg, int ID, string Name, string Pri)
        {
            Content = Msg;
            FromID = ID;
            FromName = Name;
            Private = false;
            if (Pri == "1")
                Private = true;
        }
    }
    public class ShareMessageArgs
    {
        public int FromID;
        public string FromName;
        public bool Private;
        public string Name;
        public string Payload;
        public bool FromSelf;
        public ShareMessageArgs(string Nm, string Msg, int ID, string From, string Pri)
        {
            Name = Nm;
            Payload = Msg;
            FromID = ID;
            FromName = From;
            Private = false;
            if (Pri == "1")
                Private = true;
        }
    }
    event EventHandler m_Disconnected;
    public event EventHandler onDisconnected
    {
        add { m_Disconnected += value; }
        remove { m_Disconnected -= value; }
    }

    /// <summary>
    /// onDisconnected is raised before the flag and socket are cleared, so handlers still see
    /// Connected as true while they run.
    /// </summary>
    private void Socket_Error(object sender, SuperSocket.ClientEngine.ErrorEventArgs e)
    {
        Debug.LogError(e.Exception.Message + " / " + e.Exception.StackTrace);
        if (m_Disconnected != null)
            m_Disconnected(this, new EventArgs());
        m_ConnectedStatus = false;
        m_Socket = null;

    }

    private void Socket_MessageReceived(object sender, MessageReceivedEventArgs e)
    {
        Debug.Log("Message Arrived");
        
        XmlDocument D = new XmlDocument();
        // With no resolver set, the parser does not fetch external DTDs or entities named in an
        // incoming message.
        D.XmlResolver = null;
        try
        {
            // Malformed XML, a bad integer, or an exception thrown by an event handler drops into
            // the empty catch below; the raw message is still logged afterwards.
            D.LoadXml(e.Message);

            XmlNode N = D.DocumentElement;
            if (N.Name == "loginresponse")
            {
                foreach (XmlNode Child in N.ChildNodes)
                {
                    if (Child.Name == "user")
                        m_UserID = int.Parse(Child.InnerText);
                    if (Child.Name == "session")
                        m_SessionID = int.Parse(Child.InnerText);
                }
                // A loginresponse without a user element leaves the ID at its previous value, so
                // no connected event fires on a first login that lacks it.
                if (m_UserID >= 0)
                {
                    Debug.Log("Websocket Connected!");
                    m_ConnectedStatus = true;
                    if (m_Connected != null)
                        m_Connected(this, new EventArgs());
                }
            }
            if (N.Name == "message")
            {
                // Elements absent from the message keep these defaults, so a message with no
                // fromid is treated as coming from user 0.
                int FromID = 0;
                string FromName = "";
                string Content = "";
                string Private = "";

                foreach (XmlNode Child in N.ChildNodes)
                {
                    if (Child.Name == "fromname")
                        FromName = Child.InnerText;
                    if (Child.Name == "fromid")
                        FromID = int.Parse(Child.InnerText);
                    if (Child.Name == "content")
                        Content = Child.InnerText;
                    if (Child.Name == "private")
                        Private = Child.InnerText;
                }

                // Any content containing '^' counts as a command and is never shown as chat; only
                // the SHARE^ prefix raises an event, and other commands are dropped here. For
                // example, "SHARE^camera^1,2" gives name "camera" and payload "1,2". With no
                // second '^', IndexOf returns -1, Substring throws, and the catch absorbs it.
                if (Content.IndexOf('^') != -1)
                {
                    if (Content.Length > 6 && Content.Substring(0, 6) == "SHARE^")
                    {
                        string S = Content.Substring(6);
                        int N1 = S.IndexOf('^');
                        string Nm = S.Substring(0, N1);
                        Content = S.Substring(N1 + 1);
                        if (m_IncomingShare!=null)
                            m_IncomingShare(this,new ShareMessageArgs(Nm,Content,FromID,FromName,Private));
                    }
                }
                else
                {
                    // A message whose sender ID equals this client's own ID goes to onSelfMessage
                    // instead of onIncomingMessage.
                    if (m_UserID != FromID)
                    {
                        if (m_IncomingMessage != null)
                            m_IncomingMessage(this, new ChatMessageArgs(Content, FromID, FromName, Private));
                    }
                    else
                    {
                        if (m_SelfMessage != null)
                            m_SelfMessage(this, new ChatMessageArgs(Content, FromID, FromName, Private));
                    }
                }
            }
            // Each channels message replaces the whole tree, and a local General root with ID 0 is
            // created to hold the top-level entries.
            if (N.Name == "channels")
            {
                Groups.Clear();
                Users.Clear();
                General = null;
                ChatGroup G = new ChatGroup();
                G.Name = "General";
                G.ID = 0;
                G.Parent = null;
                General = G;
                Groups.Add(G);
                foreach (XmlNode Child in N.ChildNodes)
                {
                    ParseChannel(Child, G);
                }
                //update groups
                if (m_GroupsUpdated != null)
                    m_GroupsUpdated(this, new EventArgs());
            }

        }
        catch
        {

        }
        Debug.Log(e.Message);
    }

    /// <summary>
    /// Walks the tree depth first: nodes whose type attribute is "channel" become groups and
    /// recurse into their children, and every other node becomes a user in the enclosing group. A
    /// missing attribute throws, which stops the rebuild partway through, leaves Groups partly
    /// filled, and skips onGroupsUpdated.
    /// </summary>
    private void ParseChannel(XmlNode N, ChatGroup Parent)
    {
        if (N.Attributes["type"].Value == "channel")
        {
            ChatGroup G = new ChatGroup();
            G.Name = N.Attributes["name"].Value;
            G.ID = int.Parse(N.Attributes["id"].Value);
            G.Parent = Parent;
            Parent.Children.Add(G);
            Groups.Add(G);
            foreach (XmlNode Child in N.ChildNodes)
                ParseChannel(Child, G);
        }
        else
        {
            ChatUser U = new ChatUser();
            U.Name = N.Attributes["name"].Value;
            U.ID = int.Parse(N.Attributes["id"].Value);
            U.Group = Parent;
            if (U.ID == m_UserID)
                m_CurrentGroup = Parent;
            Parent.Users.Add(U);
            Users.Add(U);
        }
    }
    private void Socket_Closed(object sender, EventArgs e)
    {
        if (m_Disconnected != null)
            m_Disconnected(this, new EventArgs());
        m_ConnectedStatus = false;
        m_Socket = null;
    }

    private void Socket_Opened(object sender, EventArgs e)
    {        
        // Username is escaped here, so changing it only takes effect for logins sent after the
        // change.
        m_Socket.Send("{ \"request\": \"login\", \"name\": \"" + JsonEscape(Username) + "\", \"format\": \"xml\" }");
    }

    /// <summary>
    /// Escapes only backslashes and double quotes, turning a"b into a\"b; every other character is
    /// sent unchanged.
    /// </summary>
    static string JsonEscape(string S)
    {
        if (S == null)
            return S;
        return S.Replace("\\", "\\\\").Replace("\"", "\\\"");
    }

    /// <summary>
    /// These senders use m_Socket directly, so they need an open socket; after Closed or Error sets
    /// it to null, any call throws.
    /// </summary>
    public void SendMessageToChannel(string S)
    {
        m_Socket.Send("{ \"request\": \"message\", \"content\": \"" + JsonEscape(S) + "\" }");
    }
    public void SendMessageToUser(string S,int ID)
    {
        // The ID is written as a bare JSON number, while the content is a quoted and escaped
        // string.
        m_Socket.Send("{ \"request\": \"message\", \"content\": \"" + JsonEscape(S) + "\", \"user\": " + ID + " }");
    }

    public void ChangeChannel(int ID)
    {
        m_Socket.Send("{ \"request\": \"channel\", \"channel\": " + ID + " }");
    }
    public void AddChannel(string Name)
    {
        m_Socket.Send("{ \"request\": \"addchannel\", \"channel\": \"" + JsonEscape(Name) + "\" }");
    }

    /// <summary>
    /// Only clears the flag and asks the socket to close; m_Socket is released later in
    /// Socket_Closed, and any exception from Close is ignored.
    /// </summary>
    public void Close()
    {
        if (m_Socket != null)
        {
            try
            {
                m_Socket.Close();
            }
            catch
            {

            }
        }
        m_ConnectedStatus = false;
    }
    
}
