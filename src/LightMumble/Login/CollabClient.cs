/*
 * Keeps a chat client's state (user and channel lists, session ID, current channel ID) and exposes
 * virtual members that a subclass overrides to connect, send messages and react to changes. Voice
 * travels over UDP through VoiceChatConnection, which cuts outgoing samples into whole Speex
 * frames, encodes them and sends them with a one-byte type and the big-endian session ID in front.
 * Two background threads ping the server every five seconds and receive packets. Each packet is
 * routed by sender session into an IncomingVoice made by CreateIVoice and fed through a jitter
 * buffer. The Speakers dictionary both threads use is guarded by a lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Threading;
using System.Net;


                                  
namespace ColabClient
{
    
    class CollabClient
    {
		public CollabConnection Con;

		/// <summary>
		/// Only records the ID locally; the base class sends nothing to a server.
		/// </summary>
		public virtual void MoveToChannel(int ID)
		{
			 this.ChannelID = ID;
		}
		 public virtual void AddRoom(String Name)
		  {


		  }

		 
		 public virtual void SendTextMessage(String S)
		 {

		 }


		 public virtual void SendTextMessageToUser(String S, int ID)
		 {
		
		 }
		 public virtual void Close()
		 {
			  Disconnect();
		 }


		 public virtual void ChannelsChanged()
		 {

		 }
		 public virtual void UsersChanged()
		 {

		 }
		 public virtual void UserStateChanged(User U)
		 {



		 }
		 public virtual void UserAdded(User U)
		 {

		 }
		  public virtual void ChannelAdded(Channel C)
		 {

		 }

		public virtual void ChannelRemoved(Channel C)
		{

		}

		public virtual void UserRemoved(User U)
		 {

		 }

		public virtual void NewTextMessage(String Msg, uint From, bool IsPrivate)
		{

		}

		/// <summary>
		/// Factory hook used by the listener thread for each new sender session, so a subclass can
		/// return its own IncomingVoice with overridden speaking callbacks.
		/// </summary>
		public virtual IncomingVoice CreateIVoice()
		{
			 return new IncomingVoice();

		}

		 /// <summary>
		 /// The stored session ID is written into bytes 1 to 4 of every ping and voice packet sent
		 /// by VoiceChatConnection.
		 /// </summary>
		 public virtual void Connected(int Sess)
		 {
			 SessionID = Sess;
		 }


		public virtual void NewSpeexData(byte[] buffer, int offset, ulong Sequence)
		{

		}
		 /*
						  
						  
						  Accessors
						  
						  */

		protected List<User> m_Users = new List<User>();
		  public List<User> Users
		  {
				get
				{
			 return m_Users;
				}
		  }

		protected List<Channel> m_Channels = new List<Channel>();
		  public List<Channel> Channels
		  {
				get
				{
			 return m_Channels;
				}
		  }

		 public class User
		  {
				public String Name;
				public int ID;
				public int ChannelID;
				public int UserID;

				public User(int id, String Nm, int Chan = 0, int UID = 0)
				{
					 Name = Nm; ID = id; ChannelID = Chan; UserID = UID;
				}
		  };

		  public class Channel
		  {
				public String Name;
				public int ID;
				public int Parent;

				/// <summary>
				/// Parent defaults to 0 when the caller gives none.
				/// </summary>
				public Channel(int id, String Nm, int Par = 0)
				{
					 Name = Nm; ID = id; Parent = Par;
				}
		 };

		  public Channel RootChannel = null;


		 public virtual bool IsConnected
		 {
			  get
			  {
					return false;
			  }
		 }

		 public virtual bool Connect(String server, String username, String password)
		 {
			  return false;
		 }

		 public virtual void Disconnect()
		 {

		 }

		 public virtual void Update()
		 {


		 }


		 public virtual void SendAudio(byte[] buf)
		 {



		 }


			public bool UpdateRequired =false;




			public int SessionID;
			public int ChannelID;



			public VoiceChatConnection VCC;





			/// <summary>
			/// State for one remote speaker: its session, its own decoder and jitter buffer, and
			/// the time of its last packet, which CloseOldTalkers compares against.
			/// </summary>
			public class IncomingVoice
			{

				 /*
														  
														   
														   Player Management
														   
														   
														   
				 */

				
				public User UserSpeaking;
				public int SpeakerID = -1;


				public long LastNewData;
				public NSpeex.SpeexJitterBuffer Buffer;
				public NSpeex.SpeexDecoder Decoder;



				 public virtual void NewVoiceData()
				 {


				 }


				 public virtual void StartSpeaking()
				 {



				 }
				 public virtual void StopSpeaking()
				 {


				 }


				 /// <summary>
				 /// Asks the jitter buffer to fill an array of two frames' worth of samples.
				 /// </summary>
				 public short[] GetFrameData(int Amount)
				 {
						short[] D = new short[Decoder.FrameSize * 2];

						 Buffer.Get(D);
						 return D;
				 }

				 /// <summary>
				 /// Fills three frames of 16-bit samples and returns them as bytes; FrameSize * 6
				 /// bytes is exactly the length of D, so the whole array is copied.
				 /// </summary>
				 public byte[] GetFrameBytes(int Amount = 0)
				 {
						short[] D = new short[Decoder.FrameSize * 3]; 

						Buffer.Get(D);
						byte[] B = new byte[D.Length * 2];

						System.Buffer.BlockCopy(D, 0, B, 0, Decoder.FrameSize * 6);
						return B;

				}
				
				 


			};


			public class VoiceChatConnection
			{
				private NSpeex.SpeexEncoder Encoder;
				private CollabClient Collab;
				private NSpeex.BandMode Mode;
				private UdpClient Cli;
				private Thread Monitor;
				private Thread Listener;
				private IPEndPoint ServerPoint;
				/// <summary>
				/// Holds samples left over after the last whole frame, always fewer than FrameSize,
				/// so they fit in an array of FrameSize.
				/// </summary>
				private long pingid;
				private short[] Remainder;
				private int RemainderSize;
				/// <summary>
				/// Tick count at connect time; speaker timestamps are measured from it.
				/// </summary>
				private long BaseTime;

				public String Host = "localhost";
				public short Port = 1229;

				private Dictionary<int, IncomingVoice> Speakers = new Dictionary<int, IncomingVoice>();
				private bool EchoMode = true;

				public VoiceChatConnection()
				{
					 Encoder = new NSpeex.SpeexEncoder(Mode);
					 Encoder.Quality = 7;
				}

				public VoiceChatConnection(CollabClient C)
				{
					 Collab = C;
					 Encoder = new NSpeex.SpeexEncoder(Mode);
					 Encoder.Quality = 7;
				}

				public void Connect()
				{
					 // Uses the first address the host name resolves to.
					 ServerPoint = new IPEndPoint(Dns.GetHostAddresses(Host)[0], Port);
					 Cli = new UdpClient();
					 // Port 0 lets the system pick any free local port.
					 Cli.Client.Bind(new IPEndPoint(IPAddress.Any, 0));
					 UnityEngine.Debug.Log("Connected To UDP Voice Server");
					 // The first ping goes out before the listener starts, so the server can learn
					 // this client's address and session.
					 SendPing();

					 // On reconnect, old threads are aborted before new ones are made so only one
					 // pair runs.
					 if (Monitor != null)
					 {
						  Monitor.Abort();
					 }
					 if (Listener != null)
					 {
						  Listener.Abort();
					 }

					 Monitor = new Thread(new ThreadStart(KeepPortAlive));
					 Listener = new Thread(new ThreadStart(KeepListening));
					 Monitor.Start();
					 Listener.Start();
					 BaseTime = DateTime.Now.Ticks;
				}

				public int SampleRate
				{
					 get
					 {
						  return Encoder.SampleRate;
					 }
				}

				public int IdealBuffer
				{
					 get
					 {
						  // Frames per second, for example 8000 / 160 = 50.
						  return Encoder.SampleRate / Encoder.FrameSize;
					 }
				}

				public void Disconnect()
				{
					 if (Monitor != null)
					 {
						  Monitor.Abort();
						  Monitor = null;
					 }
					 if (Listener != null)
					 {
						  Listener.Abort();
						  Listener = null;
					 }
					 try
					 {
						  // Closing the socket also makes a blocked Receive in KeepListening
						  // throw, which ends that thread's loop.
						  Cli.Close();
					 }
					 catch (Exception)
					 {
					 }
				}

				public void SendPing()
				{
					 // Packet layout: byte 0 = 32 marks a ping, bytes 1 to 4 hold the session ID
					 // in network byte order.
					 byte[] Ping = new byte[5];
					 Ping[0] = 32;
					 BitConverter.GetBytes(IPAddress.HostToNetworkOrder(Collab.SessionID)).CopyTo(Ping, 1);
					 Cli.Send(Ping, Ping.Length, ServerPoint);
				}

				public void SendVoiceData(float[] voicepacket)
				{
					 short[] Samples = new short[voicepacket.Length];
					 for (int i = 0; i < voicepacket.Length; i++)
					 {
						  // Assumes samples lie in -1 to 1 and scales them to the 16-bit range.
						  Samples[i] = (short)(voicepacket[i] * 32767f);
					 }
					 SendVoiceData(ref Samples);
				}

				public void SendVoiceData(ref short[] voicepacket)
				{
					 if (Remainder == null)
					 {
						  Remainder = new short[Encoder.FrameSize];
					 }
					 else if (RemainderSize != 0)
					 {
						  //Put the samples left over from the last call in front of the new ones.
						  short[] Joined = new short[voicepacket.Length + RemainderSize];
						  System.Buffer.BlockCopy(Remainder, 0, Joined, 0, RemainderSize * 2);
						  System.Buffer.BlockCopy(voicepacket, 0, Joined, RemainderSize * 2, voicepacket.Length * 2);
						  voicepacket = Joined;
					 }

					 // Only whole frames are encoded; for example, with FrameSize 160 and 400
					 // samples, 2 frames (320 samples) are sent and 80 are kept, and a next call
					 // of 100 samples joins to 180, sending 1 frame and keeping 20.
					 int Frames = voicepacket.Length / Encoder.FrameSize;
					 byte[] Encoded = new byte[Frames * Encoder.FrameSize * 2];
					 int EncodedSize = Encoder.Encode(voicepacket, 0, Frames * Encoder.FrameSize, Encoded, 0, Encoded.Length);

					 byte[] Packet = new byte[EncodedSize + 5];
					 // Type byte 0 is plain voice and 1 is voice with echo mode on; the receiver
					 // treats anything other than 32 as voice.
					 Packet[0] = 0;
					 if (EchoMode)
					 {
						  Packet[0] = 1;
					 }
					 BitConverter.GetBytes(IPAddress.HostToNetworkOrder(Collab.SessionID)).CopyTo(Packet, 1);
					 System.Buffer.BlockCopy(Encoded, 0, Packet, 5, EncodedSize);
					 Cli.Send(Packet, Packet.Length, ServerPoint);

					 int Used = Frames * Encoder.FrameSize;
					 RemainderSize = voicepacket.Length - Used;
					 System.Buffer.BlockCopy(voicepacket, Used * 2, Remainder, 0, RemainderSize * 2);
				}

				public void SendVoiceData(ref byte[] voicepacket)
				{
					 // Reads byte pairs in the machine's byte order; an odd trailing byte is
					 // dropped by the integer division.
					 short[] Samples = new short[voicepacket.Length / 2];
					 for (int i = 0; i < voicepacket.Length / 2; i++)
					 {
						  Samples[i] = BitConverter.ToInt16(voicepacket, i * 2);
					 }
					 SendVoiceData(ref Samples);
				}

				private void KeepPortAlive()
				{
					 while (true)
					 {
						  // The ping keeps the UDP path open, and silent speakers are pruned at
						  // least every five seconds even if no packets arrive.
						  Thread.Sleep(5000);
						  SendPing();
						  CloseOldTalkers();
					 }
				}

				private void CloseOldTalkers()
				{
					 // Keys are collected first because a dictionary cannot be changed while it is
					 // enumerated.
					 List<int> Finished = new List<int>();
					 long Now = DateTime.Now.Ticks - BaseTime;

					 //Anyone silent for more than a second has stopped talking.
					 lock (Speakers)
					 {
					 foreach (KeyValuePair<int, IncomingVoice> Speaker in Speakers)
					 {
						  // DateTime ticks are 100 nanoseconds, so 10,000,000 ticks is one second.
						  if (Now - Speaker.Value.LastNewData > 10000000L)
						  {
								Speaker.Value.StopSpeaking();
								Finished.Add(Speaker.Key);
						  }
					 }

					 foreach (int Session in Finished)
					 {
						  Speakers.Remove(Session);
					 }
					 }
				}

				private void KeepListening()
				{
					 while (true)
					 {
						  byte[] Data = null;
						  IPEndPoint From = null;
						  try
						  {
								Data = Cli.Receive(ref From);
						  }
						  catch
						  {
								// A failed receive, such as after Disconnect closes the socket,
								// ends the thread.
								break;
						  }

						  if (Data[0] != 32)
						  {
								long Now = DateTime.Now.Ticks - BaseTime;
								// Sender session is read from bytes 1 to 4, the same header layout
								// this class sends.
								int Session = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(Data, 1));

								IncomingVoice Voice = null;
								lock (Speakers)
								{
								if (Speakers.ContainsKey(Session))
								{
									 Voice = Speakers[Session];
								}
								else
								{
									 // First packet from a session creates its voice, decoder and
									 // jitter buffer, and calls StartSpeaking once.
									 Voice = Collab.CreateIVoice();
									 Voice.SpeakerID = Session;
									 Voice.Decoder = new NSpeex.SpeexDecoder(Mode, true);
									 Voice.Buffer = new NSpeex.SpeexJitterBuffer(Voice.Decoder);
									 try
									 {
										  Voice.StartSpeaking();
									 }
									 catch (Exception e)
									 {
										  // Errors from the hook are logged so the listener keeps
										  // running.
										  UnityEngine.Debug.Log(e.Message + " / " + e.StackTrace);
									 }
									 Speakers.Add(Session, Voice);
								}
								}

								Voice.LastNewData = Now;
								// The 5-byte header is stripped and only the encoded payload goes
								// into the jitter buffer.
								byte[] Frame = new byte[Data.Length - 5];
								System.Buffer.BlockCopy(Data, 5, Frame, 0, Data.Length - 5);
								Voice.Buffer.Put(Frame);

								try
								{
									 Voice.NewVoiceData();
								}
								catch (Exception e)
								{
									 UnityEngine.Debug.LogWarning("Exception: " + e.Message + " / " + e.StackTrace);
								}
								// Pruning runs after each packet as well, so stale speakers are
								// dropped promptly while others talk.
								CloseOldTalkers();
						  }
					 }
				}
			}



    };
}
