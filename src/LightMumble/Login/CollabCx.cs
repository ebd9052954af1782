/*
 * Runs a client session against a voice chat server by exchanging MumbleProto messages through a
 * CollabSocket, and keeps this client's own session, user and channel ids. Connect parses the
 * server string and opens the socket. Update is then called repeatedly; it reads Unity's
 * Time.deltaTime, so it runs once per frame. It sends the Version handshake once, sends
 * Authenticate on a countdown, and then calls Process. Process reads at most one incoming packet
 * per call and hands it to a Process_ handler, which edits the CollabClient's Users and Channels
 * lists and notifies the client. Per-item add and remove notifications are held back until the
 * first ServerSync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Net.Security;
using System.Net.Sockets;
using UnityEngine;
using System.Security.Cryptography.X509Certificates;
using System.Security.Authentication;
namespace ColabClient
{
   internal class CollabCx
    {		

	  /// <summary>
	  /// Receives every notification and owns the Users and Channels lists. SetClient must be
	  /// called before packets arrive, because the handlers dereference it.
	  /// </summary>
	  private CollabClient m_Client = null;
	  /// <summary>
	  /// Created by Connect and set back to null when the connection fails. Update does nothing
	  /// while it is null or not ready.
	  /// </summary>
	  private CollabSocket m_Socket = null;

	  public String ClientName = "ARDI";
	  public String Server = "";
	  public String Username = "";
	  public String Password = "";

			/// <summary>
			/// Authenticating is set by Handshake so the Version packet goes out only once.
			/// Authenticated is set when CryptSetup arrives; it stops the Authenticate retries and
			/// enables pings.
			/// </summary>
			bool Authenticating = false;
			bool Authenticated = false;

			/// <summary>
			/// Seconds left before the next Authenticate. The first attempt comes about 0.1 s after
			/// the handshake, and later attempts come every 1 s until Authenticated is set.
			/// </summary>
			float AuthDelay = 0.1f;

	  public void SetClient(CollabClient Cli)
	  {
			m_Client = Cli;
	  }
	  /// <summary>
	  /// Resolves the name through DNS and uses only the first address returned. If DNS returns no
	  /// addresses, it throws ArgumentException.
	  /// </summary>
	  public static IPEndPoint GetIPEndPointFromHostName(string hostName, int port)
	  {
			
			var addresses = Dns.GetHostAddresses(hostName);
			if (addresses.Length == 0)
			{
				 throw new ArgumentException(
					  "Unable to retrieve address from specified host name.",
					  "hostName"
				 );
			}
			return new IPEndPoint(addresses[0], port);
			
	  }
			bool connected = false;
			public bool Connected
			{
				 get
				 {
				return connected;
				 }
			}
			/// <summary>
			/// Stays true until the first ServerSync. While it is true, the server's initial flood
			/// of users and channels fills the lists without firing UserAdded or ChannelAdded.
			/// </summary>
			bool InitialLoad = true;
	  public void Update()
	  {
			if(m_Socket != null && m_Socket.IsReady == true)
			{
				 if(Authenticated == false)
				 {
					  if(Authenticating == false)
					  {
							Handshake();
					  }
					  else
					  {
							if(AuthDelay <= 0)
							{
								 AuthDelay =1;
						Authenticate();
							}
							else
							{
								 AuthDelay -= Time.deltaTime;
							}
					  }
				 }

				 Process();
			}
	  }

	  /// <summary>
	  /// The numeric values are the wire ids that CollabSocket sends and reads as packet types.
	  /// </summary>
	  public enum PacketType : Int16 {
			Version = 0,
			UDPTunnel = 1,
			Authenticate = 2,
			Ping = 3,
			Reject = 4,
			ServerSync = 5,
			ChannelRemove = 6,
			ChannelState = 7,
			UserRemove = 8,
			UserState = 9,
			BanList = 10,
			TextMessage = 11,
			PermissionDenied = 12,
			ACL = 13,
			QueryUsers = 14,
			CryptSetup = 15,
			ContextActionModify = 16,
			ContextAction = 17,
			UserList = 18,
			VoiceTarget = 19,
			PermissionQuery = 20,
			CodecVersion = 21,
			UserStats = 22,
			RequestBlob = 23,
			ServerConfig = 24,
			SuggestConfig = 25,

			/// <summary>
			/// Pseudo type used to indicate no packet is available
			/// </summary>
			Empty = 0x7fff
	  };

	  /// <summary>
	  /// The session id comes from ServerSync, the user id from a UserState that carries this
	  /// client's Username, and the channel id from a UserState for this session.
	  /// </summary>
	  int MySessionID = 0;
			int MyUserID = 0;
			int MyChannelID = 0;
	  public int SessionID
	  {
			get
			{
		  return MySessionID;
			}
	  }
			public int UserID
			{
				 get
				 {
				return MyUserID;
				 }
			}
			public int ChannelID
			{
				 get
				 {
				return MyChannelID;
				 }
			}


			/// <summary>
			/// A send that returns false only clears connected. A send that throws also closes the
			/// socket.
			/// </summary>
			private void Ping()
			{

		 MumbleProto.Ping P = new MumbleProto.Ping();
		 P.good = (UInt32)0;

				try
				{
					 if (m_Socket.SendProto(PacketType.Ping, P) == false)
					 {
						  connected = false;
					 }
				}
				catch
				{
					 Debug.Log("Unable To Send Ping. Connection Lost?");
					 m_Socket.Close();
						 connected =false;
				}
			

			}

	  DateTime LastPing = new DateTime();

	  /// <summary>
	  /// Sends a ping every 5 s once authenticated. LastPing starts at DateTime's minimum value, so
	  /// the first authenticated call pings at once. Then it handles one buffered packet.
	  /// </summary>
	  private void Process()
	  {
			//We can send a ping...
		if(Authenticated && LastPing.AddSeconds(  5  ) < DateTime.Now)
		{
				 Ping();
				 LastPing = DateTime.Now;
		}

			if(m_Socket.IsDataAvailable == false) return;
			PacketType resType;


			// The lock keeps reading the type and fetching its body together as a single step for
			// any other code that takes the same lock.
			lock(m_Socket.LockTarget)
			{
				 try
				 {
				// If reading the type throws, the packet stays unread and the next Update tries
				// again.
				resType = m_Socket.GetNextPacketType();
				 }
				 catch
				 {
					  return;
				 }



				 try
				 {
					  switch(resType)
				  {
					  case PacketType.Version:
						   
						   { MumbleProto.Version Ver = new MumbleProto.Version();
						   m_Socket.FetchProto(out Ver);
						   Process_Version(Ver);
						   }
						   break;
					  case PacketType.Reject:
						   { MumbleProto.Reject Rej = new MumbleProto.Reject();
						   m_Socket.FetchProto(out Rej);
						   Process_Reject(Rej);}
						   break;
					  case PacketType.Authenticate:
						   {MumbleProto.Authenticate Auth = new MumbleProto.Authenticate();
						   m_Socket.FetchProto(out Auth);
						   Process_Auth(Auth);}
						   break;
					  case PacketType.CryptSetup:
						   {MumbleProto.CryptSetup C = new MumbleProto.CryptSetup();
						   m_Socket.FetchProto(out C);
						   Process_Crypt(C);}
						   break;
					  case PacketType.ChannelState:
						   { MumbleProto.ChannelState C = new MumbleProto.ChannelState();
						   m_Socket.FetchProto(out C);
						   Process_Channel(C);}
						   break;
					  case PacketType.UserState:
						   { MumbleProto.UserState Usr = new MumbleProto.UserState();
						   m_Socket.FetchProto(out Usr);
						   Process_User(Usr);}
						   break;
					  case PacketType.ChannelRemove:
						   { MumbleProto.ChannelRemove C = new MumbleProto.ChannelRemove();
						   m_Socket.FetchProto(out C);
						   Process_ChannelRemove(C);}
						   break;
					  case PacketType.UserRemove:
						   { MumbleProto.UserRemove U = new MumbleProto.UserRemove();
						   m_Socket.FetchProto(out U);
						   Process_UserRemove(U);}
						   break;
					  case PacketType.ServerSync:
						   { MumbleProto.ServerSync S = new MumbleProto.ServerSync();
						   m_Socket.FetchProto(out S);
						   Process_Sync(S);}
						   break;
					  case PacketType.TextMessage:
						   { MumbleProto.TextMessage M = new MumbleProto.TextMessage();
						   m_Socket.FetchProto(out M);
						   Process_TextMessage(M);}
						   break;
					  case PacketType.UDPTunnel:
						   { MumbleProto.UDPTunnel Tunnel = new MumbleProto.UDPTunnel();
						   m_Socket.FetchProto(out Tunnel);
						   ProcessVoiceData(Tunnel);}
						   break;
				   
					  // Unhandled types are still skipped, so the next read starts at the
					  // following packet.
					  default:
						   m_Socket.SkipProto();
						   break;
				  }
				 }
				 catch(Exception e)
				 {
				// A handler failure is logged and swallowed, and processing continues on the next
				// call.
				Debug.LogError("Exception While Processing Response - "+e.Message+" / "+e.StackTrace);
				return;
				 }
			}
	  }
		
			void Process_Version(MumbleProto.Version Ver)
			{
		
			}

			/// <summary>
			/// The getValue result plus 1 for the header byte gives place, the offset passed on
			/// with the packet. For example, a returned 2 gives place 3. Packets without the flag
			/// bit are ignored.
			/// </summary>
			void ProcessVoiceData(MumbleProto.UDPTunnel Tunnel)
			{
				if (((Tunnel.packet[0] & 64) != 0)) //SPEEX DATA!
				{
					 Debug.Log("Incoming SPEEX data...");
					 UInt64 seq = 0;

					 int place = 1 + MumbleNum.getValue(Tunnel.packet, 1, out seq);

					 UInt64 valu = seq;
					 Debug.Log("Sequence: " + valu);
					 m_Client.NewSpeexData(Tunnel.packet, place, valu);
				}
			}

			/// <summary>
			/// Closes the socket and clears connected. The server's reason is appended only when
			/// the packet carries one.
			/// </summary>
			void Process_Reject(MumbleProto.Reject Rej)
			{
				 String Reason = "User Rejected";
				 if (Rej.reasonSpecified)
				 {
					  Reason += " - " + Rej.reason;
				 }
				 Console.WriteLine(Reason);
				 m_Socket.Close();
				 connected = false;
			}

			void Process_Auth(MumbleProto.Authenticate Auth)
			{

			}

			/// <summary>
			/// Replies with a fixed client nonce and marks the session authenticated, which ends
			/// Update's retry loop.
			/// </summary>
			void Process_Crypt(MumbleProto.CryptSetup C)
			{
				 Debug.Log("Authentication Packet Received!!!!!-----");

				 MumbleProto.CryptSetup c = new MumbleProto.CryptSetup();
				 c.client_nonce = Encoding.ASCII.GetBytes("12345678");
				 if (m_Socket.SendProto(PacketType.CryptSetup, c) == false)
				 {
					  Disconnect();
				 }
				 Authenticated =true;
			}
			/// <summary>
			/// Reports the session id to the client and sets connected. On the first sync only, it
			/// fires the bulk UsersChanged and ChannelsChanged calls, ignoring any exception they
			/// throw. It then clears InitialLoad so later changes are reported one at a time.
			/// </summary>
			void Process_Sync(MumbleProto.ServerSync Sync)
			{
				 if (Sync.sessionSpecified)
				 {
					 MySessionID = (int)Sync.session;
				 }

				 m_Client.Connected(MySessionID);
				 connected = true;
				 if (InitialLoad)
				 {
				try
				{
					 m_Client.UsersChanged();
					 m_Client.ChannelsChanged();
				}
				catch{}
				 }
					  InitialLoad = false;
					  Debug.LogWarning("Server Sync Arrived!");
				
			}

			/// <summary>
			/// Asks the server for a temporary channel under parent 0. The local list changes only
			/// when the server answers with a ChannelState. A failed send disconnects.
			/// </summary>
			public void AddRoom(String Name)
			{
				 MumbleProto.ChannelState chan = new MumbleProto.ChannelState();
				 chan.description = "";
				 chan.name = Name;

				 chan.parent = 0;
				 chan.temporary = true;
				 if (m_Socket.SendProto(PacketType.ChannelState, chan) == false)
				 {
				Disconnect();
				return; 
				 }




			}

			/// <summary>
			/// If an actor is present and a known user has a matching user_id, that user's channel
			/// is updated (0 when none is given), the client is notified, and the method returns
			/// without adding. Otherwise a new User is built from the packet and appended.
			/// </summary>
			void Process_User(MumbleProto.UserState U)
			{

				 if (U.nameSpecified)
				 {
					  foreach (CollabClient.User Usr in m_Client.Users)
					  {
				if (U.name == Username)
				{
					 if (U.actorSpecified)
					 {
						  MyUserID = (int)U.actor;
					 }
				}

					  }
				 }

				 if (U.actorSpecified)
				 {
					  foreach (CollabClient.User Usr in m_Client.Users)
					  {


				if (Usr.UserID == U.user_id)
				{
					 if (U.channel_idSpecified)
					 {
						  Usr.ChannelID = (int)U.channel_id;
					 }
					 else
					 {
				Usr.ChannelID = 0;
					 }
					 m_Client.UserStateChanged(Usr);


				if (U.session == MySessionID)
				{
					if (U.channel_idSpecified)
					{
						MyChannelID = (int)U.channel_id;
					}
				}

					 return;
				}

					  }
				 }

				 if (U.sessionSpecified)
				 {
					  if (U.session == MySessionID)
					  {
				if (U.channel_idSpecified)
				{
					 MyChannelID = (int)U.channel_id;
				}
					  }
				 }
				 CollabClient.User NewUser = new CollabClient.User((int)U.session, U.name, (int)U.channel_id, (int)U.user_id);

				 m_Client.Users.Add(NewUser);
				 // UserAdded fires only after the initial load. Before then the bulk UsersChanged
				 // in Process_Sync covers these users.
				 m_Client.UpdateRequired = true;
						if(InitialLoad ==false)
				m_Client.UserAdded(NewUser);
			}
			/// <summary>
			/// Ignores a channel id that is already listed. The first channel ever added becomes
			/// RootChannel, so it depends on arrival order.
			/// </summary>
			void Process_Channel(MumbleProto.ChannelState C)
			{
				 foreach (CollabClient.Channel Chan in m_Client.Channels)
				 {
			if (Chan.ID == C.channel_id)
			{
				 return;
			}
				 }

				 CollabClient.Channel NewChan = new CollabClient.Channel((int)C.channel_id, C.name, (int)C.parent);

				 if (m_Client.RootChannel == null)
				 {
			m_Client.RootChannel = NewChan;
				 }
				 m_Client.Channels.Add(NewChan);
				if(InitialLoad ==false)
				m_Client.ChannelAdded(NewChan);
			}



			/// <summary>
			/// Removes the first user whose UserID equals the actor. Returning right after Remove
			/// ends the foreach, so enumeration does not continue over the changed list.
			/// </summary>
			void Process_UserRemove(MumbleProto.UserRemove U)
			{
				 if (U.actorSpecified)
				 {
					  foreach (CollabClient.User Usr in m_Client.Users)
					  {
				if (Usr.UserID == U.actor)
				{
							  m_Client.Users.Remove(Usr);
							  if(InitialLoad == false)
							  m_Client.UserRemoved(Usr);
					 return;
				}

					  }
				 }

			}
			/// <summary>
			/// Removes the first channel with a matching id. The immediate return ends the loop
			/// after the list is changed.
			/// </summary>
			void Process_ChannelRemove(MumbleProto.ChannelRemove C)
			{
				 foreach (CollabClient.Channel Chan in m_Client.Channels)
				 {
			if (Chan.ID == C.channel_id)
			{
				m_Client.Channels.Remove(Chan);
				if(InitialLoad == false)
				m_Client.ChannelRemoved(Chan);
					 return;
			}

				 }



			}
			/// <summary>
			/// A non-empty tree_id list marks the message as private, which matches how
			/// SendTextMessageToUser addresses it. The actor is passed along as the sender.
			/// </summary>
			void Process_TextMessage(MumbleProto.TextMessage M)
			{
				 bool Priv = false;
		   if (M.tree_id.Count > 0)
				 {
					  Priv = true;
				 }

		   
					  m_Client.NewTextMessage(M.message, M.actor, Priv);
		   
		   
				 return;


			}


			public void StartSpeaking()
			{
		 
			}


			/// <summary>
			/// Sends the raw buffer inside a UDPTunnel message over the socket. The send result is
			/// ignored.
			/// </summary>
			public void SendAudio(byte[] buf)
			{
				MumbleProto.UDPTunnel Tunnel = new MumbleProto.UDPTunnel();
				Tunnel.packet = buf;

				m_Socket.SendProto(PacketType.UDPTunnel, Tunnel);



			}



	  
	  /// <summary>
	  /// Authenticating is set before sending, so Update never repeats the handshake, even when the
	  /// send fails and disconnects.
	  /// </summary>
	  void Handshake()
	  {
				 Authenticating = true;

		MumbleProto.Version V = new MumbleProto.Version()
		{
				  release = "ARDI-VE",
				  version = 0x010200,
				  os = Environment.OSVersion.ToString(),
				  os_version = Environment.OSVersion.VersionString
		  
		};
		  if(m_Socket.SendProto(PacketType.Version, V) == false)
		  {
		 Disconnect();
		 return;
		  }

	  }

	  /// <summary>
	  /// Announces Opus support and one celt version value. Update resends this every second until
	  /// CryptSetup sets Authenticated.
	  /// </summary>
	  void Authenticate()
	  {

		  MumbleProto.Authenticate Auth = new MumbleProto.Authenticate()
		  {
				username = Username,
				password = Password,
				opus = true
		  };
		
		Auth.celt_versions.Add(-2147483637);
		
		m_Socket.SendProto(PacketType.Authenticate,Auth);
		
		
	  }
	  
	  /// <summary>
	  /// Accepts "name:secret@host:port". For example, "name:secret@host:5000" gives Username name,
	  /// Password secret, Server host and Port 5000. Without a colon the port defaults to 450.
	  /// Server is overwritten with the bare host. A true result means only that the socket opened;
	  /// connected becomes true later, on ServerSync.
	  /// </summary>
	  public bool Connect(String ServerName = "",String Username="",String Password ="")
	  {
			 if (ServerName == "")
			 {
				  ServerName = Server;
			 }
			 Server = ServerName;
			 if (Server == "")
			 {
				  return false;
			 }
			Debug.Log("Connecting to Server: "+Server);
			int Port = 450;

			
			String s = Server;
			String[] Parts = null;
			Parts = s.Split(new char[]{'@'});
			
			if(Parts.Length > 1)
			{
				Server = Parts[1];
				Parts = Parts[0].Split(new char[]{':'});
				this.Username = Parts[0];
				this.Password = Parts[1];
			}
			
			Parts = Server.Split(new char[]{':'});
			
			if(Parts.Length > 1)
			{
				Port = int.Parse(Parts[1]);
				Server = Parts[0];
			}
			  Debug.Log("Server: " + Server + " Port: " + Port);
		 m_Socket = new CollabSocket();
		  try
		  {
				 m_Socket.Connect(GetIPEndPointFromHostName(Server, Port), Server);
		  }
		catch (Exception e)
		{
			  Debug.Log("FAILED TO OPEN SOCKET: " + e.Message);
			  m_Socket = null;
			return false;
		}
		return true;
	  }

	  /// <summary>
	  /// Closes the socket if one exists and clears connected, but keeps the lists and ids.
	  /// </summary>
	  public void Disconnect()
	  {
			 if (m_Socket!= null)
			 {
				  m_Socket.Close();
			 }
		connected = false;
	  }



	  /// <summary>
	  /// Requests a move of this session to channel ID. MyChannelID changes only when the server's
	  /// UserState for this session comes back.
	  /// </summary>
	  public void MoveUser(int ID)
	  {
			 MumbleProto.UserState UState = new MumbleProto.UserState();
			 UState.actor = (UInt32)MyUserID;
			 UState.session = (UInt32)MySessionID;
			 UState.channel_id = (UInt32)ID;

			 m_Socket.SendProto(PacketType.UserState, UState);
	  }
	  /// <summary>
	  /// The channel is placed in channel_id, so the receiving side treats this as a public
	  /// message.
	  /// </summary>
	  public void SendTextMessageToChannel(String Msg, int FromSession, int Channel)
	  {
			 MumbleProto.TextMessage TMsg = new MumbleProto.TextMessage();
			 TMsg.actor = (UInt32)FromSession;
			 TMsg.channel_id.Add((UInt32)Channel);
			 TMsg.message = Msg;
			 m_Socket.SendProto(PacketType.TextMessage, TMsg);
	  }
	  /// <summary>
	  /// The recipient is placed in tree_id, which Process_TextMessage reads as marking a private
	  /// message.
	  /// </summary>
	  public void SendTextMessageToUser(String Msg, int FromSession, int User)
	  {
			 MumbleProto.TextMessage TMsg = new MumbleProto.TextMessage();
			 TMsg.actor = (UInt32)FromSession;
			 TMsg.tree_id.Add((UInt32)User);
			 TMsg.message = Msg;
			 m_Socket.SendProto(PacketType.TextMessage, TMsg);
	  }
	  
    }
}
