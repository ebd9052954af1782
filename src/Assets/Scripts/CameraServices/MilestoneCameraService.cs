/*
 * Talks to a video management server for a camera host. MilestoneCameraService.Connect adds a
 * MilestoneCameras component that holds the server address and credentials; its Start builds an
 * XProtectServer, fetches devices and keeps their sorted names, and GetCamera wraps a matching
 * XProtectCamera. XProtectCamSession opens a TCP stream and sends XML method calls, each ended by
 * a blank line (CR LF CR LF). Replies start with a header block ended the same way, and a
 * Content-length header gives the size of the JPEG body that follows. Connect runs Login, which
 * reads the connect reply on the calling thread before starting CommThread, and from then on that
 * thread does all reading. Every reader shares ResponseBuffer and the Communications stream.
 */
using UnityEngine;
using System;
using System.Text;
using System.IO;
using System.Xml;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Collections.Generic;

// Inherits from Camera Service, which is higher-level
public class MilestoneCameraService : CameraHost
{
	/// <summary>
	/// Assigned only by Connect; GetCamera, GetCameraList and IsConnected all dereference it, so
	/// Connect must run first.
	/// </summary>
	MilestoneCameras MC;

	/// <summary>
	/// Parameters[1..3] are the server address without scheme, the username and the password; index
	/// 0 is not read. It always returns true, because the real connection happens later in the
	/// component's Start.
	/// </summary>
	public bool Connect(string[] Parameters, GameObject Host)
	{
		MC = Host.AddComponent<MilestoneCameras>();
		MC.ServerURL = Parameters[1];
		MC.Username = Parameters[2];
		MC.Password = Parameters[3];

		return true;
	}

	public NetworkCamera GetCamera(String S)
	{
		// Server is created in MilestoneCameras.Start, so this search relies on that Unity Start
		// having already run.
		foreach (XProtectCamera C in MC.Server.Cameras)
		{
			// Exact, case-sensitive name match; with duplicate names the first camera in the list
			// wins.
			if (C.Name == S)
			{
				// Found it, yay
				MilestoneCameraWrapper NC = new MilestoneCameraWrapper(C);
				return NC;
			}
		}
        
        // No camera with that name: callers get null rather than an exception.
        return null;

	}

	public String[] GetCameraList()
	{
		return MC.Cameras.ToArray();
	}

	bool CameraHost.IsConnected()
	{
		// Counts as connected once at least one camera name was collected; an empty device list,
		// or Start not yet run, reads as disconnected.
		if (MC.Cameras.Count > 0)
			return true;
		else
			return false;
	}
}

public class MilestoneCameras : MonoBehaviour
{
	public string ServerURL = "";
	public string Username = "";
	public string Password = "";

	public List<string> Cameras = new List<string>();
	public XProtectServer Server;

	public static MilestoneCameras MilestoneCore;

	/// <summary>
	/// Runs in Unity's Start and fetches the device list synchronously, so the frame that starts
	/// this component waits on the server.
	/// </summary>
	void Start()
	{
		Server = new XProtectServer();
		Server.ServerURL = "http://" + ServerURL;
		Server.Username = Username;
		Server.Password = Password;
		Server.GetDevices();

		foreach (XProtectCamera C in Server.Cameras)
		{
			Cameras.Add(C.Name);
		}
		// Sorted so that GetCameraList hands names back in order.
		Cameras.Sort();

		// Set only after the device list is filled, so code reading this static never sees a
		// half-built list; the last instance started wins.
		MilestoneCore = this;
	}
}

public partial class XProtectServer
{
	public enum ServerType { Unknown, Corp, Ent }
	public enum XProtectAuthMethod { Basic, Windows }

	public string ServerURL = "http://camera-server.example";
	public string Username = "user";
	public string Password = "<password>";

	/// <summary>
	/// Starts as Basic, but SignRequest switches it to Windows for good once the username holds a
	/// slash or backslash.
	/// </summary>
	public XProtectAuthMethod AuthMethod = XProtectAuthMethod.Basic;

	public bool RedirectCameras = true;

	public MilestoneCameras Base;
	public ServerType Server;
	/// <summary>
	/// Stays empty unless set elsewhere in the class; Login sends username and password while it is
	/// empty and the token otherwise.
	/// </summary>
	private string m_AuthTok = "";

	public string AuthToken
	{
		get
		{
			return m_AuthTok;
		}
	}

	/// <summary>
	/// Adds authentication to an outgoing web request: a Basic header, or a credential cache for
	/// domain logins.
	/// </summary>
	void SignRequest(ref HttpWebRequest Req)
	{
		// A username such as "DOMAIN\name" or "domain/name" selects Windows authentication.
		if (Username.IndexOf("\\") > -1 || Username.IndexOf("/") > -1)
			AuthMethod = XProtectAuthMethod.Windows;

		if (AuthMethod == XProtectAuthMethod.Basic)
		{

			// Standard HTTP Basic form: the ISO-8859-1 bytes of "user:password", Base64-encoded,
			// after "Basic ".
			string Auth = Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1").GetBytes(Username + ":" + Password));

			Req.Headers.Add("Authorization", "Basic " + Auth);
		}
		else
		{
			// Now dealing with Domain Information, so we need to setup a NetworkCredential object and
            // add it into the Request Credentials, as a CredentialCache object...
            CredentialCache CC = new CredentialCache();
            string domain = "";

			string user = Username;
			string pass = Password;
			// Splits at the first separator: "DOMAIN\name" gives domain "DOMAIN" and user "name".
			// The backslash check runs second, so it wins when both separators are present.
			int i = Username.IndexOf('/');
			if (i > -1)
			{
				user = Username.Substring(i + 1);
				domain = Username.Substring(0, i);
			}

			i = Username.IndexOf('\\');
			if (i > -1)
			{
				user = Username.Substring(i + 1);
				domain = Username.Substring(0, i);
			}

            // The same credential is registered under Negotiate, NTLM and Basic so the request can
            // answer whichever challenge the server sends; the domain is left out when empty.
            CC.Add(new Uri(ServerURL.Trim()), "Negotiate", (domain == null || domain == "") ? new NetworkCredential(user, pass) : new NetworkCredential(user, pass, domain));
            CC.Add(new Uri(ServerURL.Trim()), "NTLM", (domain == null || domain == "") ? new NetworkCredential(user, pass) : new NetworkCredential(user, pass, domain));
            CC.Add(new Uri(ServerURL.Trim()), "Basic", (domain == null || domain == "") ? new NetworkCredential(user, pass) : new NetworkCredential(user, pass, domain));

            Req.Credentials = CC;
            // Keeps any cookies set during the authentication handshake for this request.
            Req.CookieContainer = new CookieContainer();
        }
    }

	public List<XProtectCamera> Cameras = new List<XProtectCamera>();   
}

/// <summary>
/// Camera entry with connection details; sorts by Name.
/// </summary>
public class XProtectCamera : IComparable<XProtectCamera>
{
	public string Name;
	public string Guid;
	public String Host;
	public int Port = 80;

	public XProtectServer Parent;

	public int CompareTo(XProtectCamera other)
	{
		return Name.CompareTo(other.Name);
	}

	/// <summary>
	/// Returns a session whose read thread is already running, or null if the TCP connect or login
	/// threw.
	/// </summary>
	public XProtectCamSession StartSession()
	{
		XProtectCamSession Ses = new XProtectCamSession(this);
		if (Ses.Connect())
		{
			return Ses;
		}

		return null;
	}
}

public class XProtectCamSession
{
	/// <summary>
	/// Prev, Next and Current are filled only by GetResponseImage from its headers; frames
	/// delivered by the read threads leave them at 0.
	/// </summary>
	public class FrameData
	{
		public long Prev;
		public long Next;
		public long Current;

		public byte[] ImageData;
	}

	public XProtectCamera Cam;
	TcpClient Client = null;
	XProtectServer Srv;
	Thread StreamThread = null;
	Stream Communications = null;

	/// <summary>
	/// One 1 MiB buffer, allocated on first use and shared by every header reader in this session.
	/// </summary>
	byte[] ResponseBuffer = null;

	public string SessionStatus = "Connecting";

	public delegate void NewImageCallbackFunction(FrameData fd);

	NewImageCallbackFunction Callback;

	/// <summary>
	/// Added into each request and incremented after use, so request ids go 1, 2, 3 and so on.
	/// </summary>
	int ReqID = 1;

    bool Streaming = false;
    bool PlayingLive = false;

	/// <summary>
	/// DateTime.MinValue means no goto is pending. GetFrameNear sets it, an arriving image clears
	/// it, and a stop confirmation resends it once.
	/// </summary>
	DateTime PendingGoTo = DateTime.MinValue;

	/// <summary>
	/// Background reader started by Login. It loops over messages: it reads a header block, then
	/// either reads a JPEG body and hands it to Callback, or parses the block as XML.
	/// </summary>
	void CommThread()
	{
		UnityEngine.Debug.Log("Video Thread Running");
		Streaming = true;

		byte[] EndOfHeaders = new byte[] { 13, 10, 13, 10 };
        int BytesToRead = 0;

		// Connection open, start processing...

		while (Streaming)
		{
			// Reset the response buffer for a new set of response data (usually just the headers are grabbed)
			if (ResponseBuffer == null)
				ResponseBuffer = new byte[1024 * 1024];

			BytesToRead = 0;

			int ByteMatch = 0;
			int Index = 0;

			// First, we grab all characters until the end of the image headers...
			while (true)
			{
				try
				{
					// Reads one byte at a time so that no body bytes are taken before
					// Content-length is known. A zero-byte read means the peer closed, and the
					// thread ends.
					if (Communications.Read(ResponseBuffer, Index, 1) == 0)
					{
						return;
                    }

					// ByteMatch counts how many terminator bytes in a row have been seen, and
					// drops to 0 on any mismatch.
					if (ResponseBuffer[Index] == EndOfHeaders[ByteMatch])
						ByteMatch++;
					else
						ByteMatch = 0;

					// Index now points at the final LF. For "AB\r\n\r\n", Index is 5 and Index - 3
					// = 2 header bytes, "AB", without the terminator.
					if (ByteMatch == 4)
					{
						// Now that we've found the end of image headers...
						// Copy the header text and grab the Content-Type / Content-Length headers from it...

						byte[] HeaderText = new byte[Index - 3];
						System.Buffer.BlockCopy(ResponseBuffer, 0, HeaderText, 0, Index - 3);

						string Text = System.Text.Encoding.ASCII.GetString(HeaderText, 0, Index - 3);

						// Splitting on LF and trimming removes the CR that ends each line.
						string[] PerLine = Text.Split('\n');

						for (int i = 0; i < PerLine.Length; i++)
						{
							PerLine[i] = PerLine[i].Trim();
						}

						ByteMatch = 0;
	                    // -1 because the Index++ at the bottom of the loop brings it to 0 for the
	                    // next message.
	                    Index = -1;

						if (PerLine[0] == "ImageResponse")
						{
							// Any image counts as the answer to an outstanding goto, so no resend
							// will follow.
							PendingGoTo = DateTime.MinValue;

							foreach (string S in PerLine)
							{
								string[] KeyVal = S.Split(':');

								// The key match is case-sensitive, and the value is the text after
								// the first ':'.
								if (KeyVal[0].Trim() == "Content-length")
								{
									BytesToRead = Int32.Parse(KeyVal[1].Trim());
								}
							}
							// BytesToRead = Length of JPEG BLOB

							if (BytesToRead > 0)
							{
								// Read may return fewer bytes than asked, so the body is filled in
								// chunks of up to 1024 bytes until BytesLeft reaches 0.
								byte[] ByteData = new byte[BytesToRead];

								int BytesLeft = BytesToRead;		// Bytes
								int ByteReadIndex = 0;

								int ReadSize = 1024;		// Read 1kb at a time

								byte[] TempBytes = new byte[ReadSize];

								while (BytesLeft > 0)
								{
									int Sizeable = ReadSize;
									if (BytesLeft < ReadSize) Sizeable = BytesLeft;

									Sizeable = Communications.Read(ByteData, ByteReadIndex, Sizeable);		// Attempt to read the remaining bytes
									// The connection closed mid-body; the partial frame is dropped
									// and the thread ends.
									if (Sizeable == 0)
										return;

									ByteReadIndex += Sizeable;
									BytesLeft -= Sizeable;
								}

								// We have now read in our Image in JPEG form.
								FrameData fd = new FrameData();
								fd.ImageData = ByteData;

	                            try
	                            {
	                                // Runs on this background thread, not Unity's main thread.
	                                // Exceptions are logged so that one bad frame does not stop
	                                // the stream.
	                                Callback.Invoke(fd);
	                            }
	                            catch (Exception CST)
	                            {
	                                UnityEngine.Debug.LogWarning("Exception with new video frame: " + CST.Message + " / " + CST.StackTrace);
	                            }

	                        }
						}
						else
						{
							// Load the XML response
							System.Xml.XmlDocument doc = new XmlDocument();
							try
							{
								doc.LoadXml(Text);
							}
							catch
							{
								// An unparseable block is skipped; reading restarts at the buffer
								// start for the next message.
								Index = 0;
								continue;
							}

							// Status package: each statusitem with value "1" adds its description.
							// If that attribute is missing, the null access throws and the id is
							// mapped to a fixed text instead; unknown ids add nothing after the
							// separator.
							if (doc.DocumentElement.Name == "livepackage")
							{
								int MotionID = -1;
								StringBuilder SB = new StringBuilder();

								foreach (System.Xml.XmlNode N in doc.GetElementsByTagName("statusitem"))
								{
									MotionID++;

									if (N.Attributes["value"].Value == "1")
									{
										// Input is ON
										if (SB.Length != 0)
											SB.Append(" / ");

										try
										{
											SB.Append(N.Attributes["description"].Value);
										}
										catch
										{
											switch (N.Attributes["id"].Value)
											{
												case "1":
													SB.Append("Camera Feed Started");
													break;
												case "2":
													SB.Append("Motion Detected");
													break;
												case "3":
													SB.Append("Recording");
													break;
												case "5":
													SB.Append("Connection Lost");
													break;
												case "6":
													SB.Append("Database Failure");
													break;
												case "7":
													SB.Append("Disk Space Warning");
													break;
												case "100":
													SB.Append("Feed Stopped");
													break;
											}
										}
									}
								}
							}

							// Could be the answer to a STOP request...
							if (doc.DocumentElement.Name == "methodresponse")
							{
								// Load the XML response
								System.Xml.XmlDocument doc2 = new XmlDocument();
								try
								{
									doc2.LoadXml(Text);
								}
								catch
								{
									Index = 0;
									continue;
								}

								XmlNodeList MethodName = doc2.GetElementsByTagName("methodname");
								// A stop confirmation that arrives while a goto is pending may
								// have cancelled that goto, so the goto is sent once more.
								if (MethodName.Count > 0 && MethodName[0].InnerText == "stop")
								{
									UnityEngine.Debug.Log("Stop Confirmation");

									// If we're waiting to get to a point...
									if (PendingGoTo != DateTime.MinValue)
									{
										UnityEngine.Debug.Log("Re-attempting camera 'goto' function due to possible stop conflict.");

										GoTo(PendingGoTo);
										PendingGoTo = DateTime.MinValue;
									}
								}
							}
						}
					}
	                
	                Index++;
				}
				catch (System.IO.IOException CST)
				{
					// This usually happens when we STOP feeding an associated camera
					UnityEngine.Debug.LogWarning("Camera Thread Terminated - " + CST.Message + " / " + CST.StackTrace);

					return;
				}
				catch (Exception CST)
				{
					UnityEngine.Debug.Log("Exception on Camera Processing Thread - " + CST.Message + " / " + CST.StackTrace);
					return;
				}
            }
        }
	}

	/// <summary>
	/// Reads in the same framing as CommThread. A block starting with "&lt;?" updates
	/// SessionStatus; any other block supplies Content-length, and the body is read after the
	/// header loop. Frames go to Callback without a try/catch.
	/// </summary>
	void LiveThread()
	{
		Streaming = true;

		byte[] EndOfHeaders = new byte[] { 13, 10, 13, 10 };
		int BytesToRead = 0;

		// Connection open, start processing...

		while (Streaming)
		{
			// Reset the response buffer for a new set of response data (usually just the headers are grabbed)
			if (ResponseBuffer == null)
				ResponseBuffer = new byte[1024 * 1024];

			BytesToRead = 0;

			int ByteMatch = 0;
			int Index = 0;

			// First, we grab all characters until the end of the image headers...
			while (true)
			{
				try
				{
					if (Communications.Read(ResponseBuffer, Index, 1) == 0)
					{
						continue;
					}

					if (ResponseBuffer[Index] == EndOfHeaders[ByteMatch])
						ByteMatch++;
					else
						ByteMatch = 0;

					if (ByteMatch == 4)
					{
						// Now that we've found the end of image headers...
						// Copy the header text and grab the Content-Type / Content-Length headers from it...


						byte[] HeaderText = new byte[Index - 3];
						System.Buffer.BlockCopy(ResponseBuffer, 0, HeaderText, 0, Index - 3);

						string Text = System.Text.Encoding.ASCII.GetString(HeaderText, 0, Index - 3);

						string[] PerLine = Text.Split('\n');

						// A header shorter than two characters leaves BytesToRead at 0, so no body
						// is read and the next message begins.
						if (Text.Length < 2)
							break;

						if (Text[0] == '<' && Text[1] == '?')
						{
							ByteMatch = 0;
							Index = 0;

							// Load the XML response
							System.Xml.XmlDocument doc = new XmlDocument();
							doc.LoadXml(Text);

							int MotionID = -1;
							StringBuilder SB = new StringBuilder();

							foreach (System.Xml.XmlNode N in doc.GetElementsByTagName("statusitem"))
							{
								MotionID++;

								if (N.Attributes["value"].Value == "1")
								{
									// Input is ON
									if (SB.Length != 0)
										SB.Append(" / ");

									try
									{
										SB.Append(N.Attributes["description"].Value);
									}
									catch
									{
										switch (N.Attributes["id"].Value)
										{
											case "1":
												SB.Append("Camera Feed Started");
												break;
											case "2":
												SB.Append("Motion Detected");
												break;
											case "3":
												SB.Append("Recording");
												break;
											case "5":
												SB.Append("Connection Lost");
												break;
											case "6":
												SB.Append("Database Failure");
												break;
											case "7":
												SB.Append("Disk Space Warning");
												break;
											case "100":
												SB.Append("Feed Stopped");
												break;
										}
									}
								}
							}

							// For example "Motion Detected / Recording"; empty when no item is on.
							SessionStatus = SB.ToString();

							break;
						}

						foreach (string S in PerLine)
						{
							string[] KeyVal = S.Split(':');

							if (KeyVal[0].Trim() == "Content-length")
							{
								BytesToRead = Int32.Parse(KeyVal[1].Trim());
							}
						}
						// BytesToRead = Length of JPEG BLOB

						break;

					}

					Index++;
				}
				catch
				{
					return;
				}
			}

			if (BytesToRead > 0)
			{
				byte[] ByteData = new byte[BytesToRead];

				int BytesLeft = BytesToRead;		// Bytes
				int ByteReadIndex = 0;

				int ReadSize = 1024;		// Read 1kb at a time

				byte[] TempBytes = new byte[ReadSize];

				while (BytesLeft > 0)
				{
					int Sizeable = ReadSize;
					if (BytesLeft < ReadSize) Sizeable = BytesLeft;

					Sizeable = Communications.Read(ByteData, ByteReadIndex, Sizeable);		// Attempt to read the remaining bytes

					ByteReadIndex += Sizeable;
					BytesLeft -= Sizeable;
				}

				// We have now read in our Image in JPEG form.
				FrameData fd = new FrameData();
				fd.ImageData = ByteData;

				Callback.Invoke(fd);
			}
		}
        
    }

	/// <summary>
	/// The server, with its credentials and token, comes from the camera's Parent.
	/// </summary>
	public XProtectCamSession(XProtectCamera C)
	{
		Cam = C;
		Srv = C.Parent;
	}

	/// <summary>
	/// Does nothing unless Login started a thread. Stop is sent before the stream closes, because
	/// after Close no request can be written.
	/// </summary>
	public void Close()
	{
		if (StreamThread != null)
		{
			StopLive();

			Communications.Close();
			Streaming = false;
		}
    }

	public void SetCallback(NewImageCallbackFunction FD)
	{
		Callback = FD;
	}

	/// <summary>
	/// Writes the request and returns at once; the initial image and later frames arrive through
	/// CommThread.
	/// </summary>
	public bool StartLive()
	{
		StringBuilder SB = new StringBuilder();

		SB.Append("<?xml version=\"1.0\" encoding=\"UTF - 8\" ?>");
		SB.Append("<methodcall>");
		SB.Append("<requestid>" + ReqID + "</requestid>");
		ReqID++;
		SB.Append("<methodname>live</methodname>");
		SB.Append("<sendinitialimage>yes</sendinitialimage>");
		SB.Append("</methodcall>");
		SB.Append("\r\n\r\n");

		byte[] Data = Encoding.ASCII.GetBytes(SB.ToString());

		Communications.Write(Data, 0, Data.Length);

		Debug.Log("Called LIVE on Milestone Camera " + Cam.Name + " on " + Cam.Host + ":" + Cam.Port);

        PlayingLive = true;

		return true;
	}

	/// <summary>
	/// A no-op unless StartLive ran. Write failures are swallowed, so Close can still go on to
	/// close the stream.
	/// </summary>
	public void StopLive()
	{
		// Don't waste time if we're not even STREAMING from this camera...
		if (PlayingLive == false)
			return;

        UnityEngine.Debug.Log("Stopping Live Stream");

        PlayingLive = false;

        // Can't tell if this works...?
		try
		{
			CallMethod("stop");
		}
		catch
		{
			
		}
    }

	/// <summary>
	/// Sends "connect" and waits for its reply on the calling thread, then starts CommThread. The
	/// order matters: once the thread runs, a second reader here would split bytes with it.
	/// </summary>
	public void Login()
	{
		UnityEngine.Debug.Log("Authenticating with Milestone XProtect Security Camera @ " + Cam.Host + ":" + Cam.Port + " - " + Cam.Name);

		Dictionary<string, string> Args = new Dictionary<string, string>();

		if (Srv.AuthToken == "")
		{
			Args.Add("username", Srv.Username);
			Args.Add("password", Srv.Password);
			Args.Add("connectparam", "id=" + Cam.Guid);
		}
		else
		{
			Args.Add("username", "Using");		// Docs say the username and password fields don't matter here
			Args.Add("password", "Tokens");
			Args.Add("connectparam", "id=" + Cam.Guid + "&connectiontoken=" + Srv.AuthToken);
		}
		Args.Add("cameraid", Cam.Guid);
		// Asks for plain JPEG frames, which the readers pass on unchanged as image bytes.
		Args.Add("alwaysstdjpeg", "yes");

		string Connection = CallMethodTextResponse("connect", Args);

		UnityEngine.Debug.Log("CameraSystem: Connection Response = " + Connection);

		// Start the background thread to process the response streams in
		StreamThread = new Thread(CommThread);
		StreamThread.Start();
	}

	/// <summary>
	/// Returns false if the TCP connect, the stream or Login throws; true means the read thread is
	/// running.
	/// </summary>
	public bool Connect()
	{
		Client = new TcpClient();
		try
		{
			UnityEngine.Debug.Log("MILESTONE: Establishing Connection With " + Cam.Host + ":" + Cam.Port);
			Client.Connect(Cam.Host, Cam.Port);
			Communications = Client.GetStream();

			Login();
		}
		catch
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Escapes each value with SecurityElement.Escape and returns the reply's header block as text,
	/// or "" if the stream closed. It reads the stream itself, so it is meant for use before
	/// CommThread starts.
	/// </summary>
	public string CallMethodTextResponse(string Method, Dictionary<string, string> Params = null)
	{
		StringBuilder SB = new StringBuilder();

		SB.Append("<?xml version=\"1.0\" encoding=\"UTF - 8\" ?>");
		SB.Append("<methodcall>");
		SB.Append("<requestid>" + ReqID + "</requestid>");
		ReqID++;
		SB.Append("<methodname>" + Method + "</methodname>");
		if (Params != null)
		{
			foreach (KeyValuePair<string, string> KVP in Params)
			{
				SB.Append("<" + KVP.Key + ">" + System.Security.SecurityElement.Escape(KVP.Value) + "</" + KVP.Key + ">");
			}
		}
		SB.Append("</methodcall>");
		SB.Append("\r\n\r\n");

		byte[] Data = Encoding.ASCII.GetBytes(SB.ToString());

		Communications.Write(Data, 0, Data.Length);

		byte[] RespData = GetResponseText();

		if (RespData != null)
			return Encoding.ASCII.GetString(RespData);
		else
			return "";
	}

	/// <summary>
	/// Write-only: any reply is read by CommThread. Values are written unescaped, so they must
	/// already be valid XML text, as GoTo's number is.
	/// </summary>
	public void CallMethod(string Method, Dictionary<string, string> Params = null)
	{
		StringBuilder SB = new StringBuilder();

		SB.Append("<?xml version=\"1.0\" encoding=\"UTF - 8\" ?>");
		SB.Append("<methodcall>");
		SB.Append("<requestid>" + ReqID + "</requestid>");
		ReqID++;
		SB.Append("<methodname>" + Method + "</methodname>");
		if (Params != null)
		{
			foreach (KeyValuePair<string, string> KVP in Params)
			{
				SB.Append("<" + KVP.Key + ">" + KVP.Value + "</" + KVP.Key + ">");
			}
		}
		SB.Append("</methodcall>");
		SB.Append("\r\n\r\n");

		byte[] Data = Encoding.ASCII.GetBytes(SB.ToString());

		Communications.Write(Data, 0, Data.Length);
	}

	/// <summary>
	/// Sends a request and reads an image reply synchronously on the calling thread.
	/// </summary>
	public FrameData CallMethodImageResponse(string Method, Dictionary<string, string> Params = null)
	{
		StringBuilder SB = new StringBuilder();

		SB.Append("<?xml version=\"1.0\" encoding=\"UTF - 8\" ?>");
		SB.Append("<methodcall>");
		SB.Append("<requestid>" + ReqID + "</requestid>");
		ReqID++;
		SB.Append("<methodname>" + Method + "</methodname>");
		if (Params != null)
		{
			foreach (KeyValuePair<string, string> KVP in Params)
			{
				SB.Append("<" + KVP.Key + ">" + KVP.Value + "</" + KVP.Key + ">");
			}
		}
		SB.Append("</methodcall>");
		SB.Append("\r\n\r\n");

		byte[] Data = Encoding.ASCII.GetBytes(SB.ToString());

		Communications.Write(Data, 0, Data.Length);

		return GetResponseImage();
	}

	/// <summary>
	/// Records the target after sending, so that a stop confirmation seen before the image triggers
	/// one resend from CommThread.
	/// </summary>
	public void GetFrameNear(DateTime DT)
	{
		GoTo(DT);

		PendingGoTo = DT;
	}

	public void GoTo(DateTime DT)
	{
		Dictionary<string, string> Params = new Dictionary<string, string>();
		// Milliseconds since 1970-01-01 UTC, counted in whole seconds. For example, 00:01:40 UTC
		// on that day gives 100 s, sent as "100000".
		long Tm = (int)(DT.ToUniversalTime() - new DateTime(1970, 1, 1)).TotalSeconds;
		Tm = Tm * 1000;

		Params.Add("time", Tm.ToString());
		CallMethod("goto", Params);
	}

	/// <summary>
	/// Returns the header bytes without the CR LF CR LF terminator, or null if the stream closed or
	/// the read threw.
	/// </summary>
	public byte[] GetResponseText()
	{
		// Reset the response buffer for a new set of response data (usually just the headers are grabbed)
		if (ResponseBuffer == null)
			ResponseBuffer = new byte[1024 * 1024];

		byte[] EndOfHeaders = new byte[] { 13, 10, 13, 10 };

		int ByteMatch = 0;
		int Index = 0;

		// First, we grab all characters until the end of the image headers...
		while (true)
		{
			try
			{
				if (Communications.Read(ResponseBuffer, Index, 1) == 0)
				{
					return null;
				}
			}
			catch
			{
				return null;
			}

			if (ResponseBuffer[Index] == EndOfHeaders[ByteMatch])
				ByteMatch++;
			else
				ByteMatch = 0;

			if (ByteMatch == 4)
			{
				// Now that we've found the end of image headers...
				// Copy the header text and grab the Content-Type / Content-Length headers from it...

				byte[] HeaderText = new byte[Index - 3];
				Buffer.BlockCopy(ResponseBuffer, 0, HeaderText, 0, Index - 3);

				return HeaderText;
			}

			Index++;
		}
	}
	/// <summary>
	/// Parses Content-length plus the Prev, Current and Next header values into FrameData, then
	/// reads the body. It returns null when there is no body or a header read throws.
	/// </summary>
	public FrameData GetResponseImage()
	{
		FrameData FD = new FrameData();

		// Reset the response buffer for a new set of response data (usually just the headers are grabbed)
		if (ResponseBuffer == null)
			ResponseBuffer = new byte[1024 * 1024];

		int BytesToRead = 0;
		long Current = 0;
		long Next = 0;
		long Prev = 0;

		byte[] EndOfHeaders = new byte[] { 13, 10, 13, 10 };

		int ByteMatch = 0;
		int Index = 0;

		// First, we grab all characters until the end of the image headers...
		while (true)
		{
			try
			{
				if (Communications.Read(ResponseBuffer, Index, 1) == 0)
				{
					// A zero-byte read does not end the loop here; it retries at the same Index.
					continue;
				}

				if (ResponseBuffer[Index] == EndOfHeaders[ByteMatch])
					ByteMatch++;
				else
					ByteMatch = 0;

				if (ByteMatch == 4)
				{
					// Now that we've found the end of image headers...
					// Copy the header text and grab the Content-Type / Content-Length headers from it...

					byte[] HeaderText = new byte[Index - 3];
					System.Buffer.BlockCopy(ResponseBuffer, 0, HeaderText, 0, Index - 3);

					string Text = System.Text.Encoding.ASCII.GetString(HeaderText, 0, Index - 3);

					string[] PerLine = Text.Split('\n');

					foreach (string S in PerLine)
					{
						string[] KeyVal = S.Split(':');

						if (KeyVal[0].Trim() == "Content-length")
						{
							BytesToRead = Int32.Parse(KeyVal[1].Trim());
						}
						if (KeyVal[0].Trim() == "Prev")
						{
							Prev = Int64.Parse(KeyVal[1].Trim());
						}
						if (KeyVal[0].Trim() == "Current")
						{
							Current = Int64.Parse(KeyVal[1].Trim());
						}
						if (KeyVal[0].Trim() == "Next")
						{
							Next = Int64.Parse(KeyVal[1].Trim());
						}
					}
					// BytesToRead = Length of JPEG BLOB

					break;
				}

				Index++;
			}
			catch (Exception ee)
			{
				UnityEngine.Debug.LogError(ee.Message + " / " + ee.StackTrace);
				return null;
			}
		}

		// No Content-length, or a length of 0, means no image, and the method returns null.
		if (BytesToRead > 0)
		{
			byte[] ByteData = new byte[BytesToRead];

			int BytesLeft = BytesToRead;		// Bytes
			int ByteReadIndex = 0;

			int ReadSize = 1024;		// Read 1kb at a time

			byte[] TempBytes = new byte[ReadSize];

			while (BytesLeft > 0)
			{
				int Sizeable = ReadSize;
				if (BytesLeft < ReadSize) Sizeable = BytesLeft;

				Sizeable = Communications.Read(ByteData, ByteReadIndex, Sizeable);		// Attempt to read the remaining bytes

				ByteReadIndex += Sizeable;
				BytesLeft -= Sizeable;
			}

			FD.ImageData = ByteData;
			FD.Next = Next;
			FD.Prev = Prev;
			FD.Current = Current;

			return FD;
		}

		return null;
	}
}
