/*
 * Wraps a TCP connection that carries framed packets: a big-endian 16-bit type code, then a
 * protobuf message with a big-endian 32-bit length prefix. Connect must run first; it opens the
 * TcpClient and builds a reader and writer over the network stream held in SSL, which is also the
 * lock object. Callers read a type with GetNextPacketType, then FetchProto or SkipProto the body,
 * while SendProto writes both parts. Close releases everything and nulls the fields that IsReady
 * and SendProto check.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Net.Security;
using System.Security.Authentication;
using ColabClient;
using UnityEngine;
using System.Security.Cryptography.X509Certificates;

namespace ColabClient
{
    internal class CollabSocket
    {


	 /// <summary>
	 /// Waiting until Connect runs, Connecting once it starts, Connected when IsReady is first read
	 /// after that, and Disconnected if the TCP connect throws.
	 /// </summary>
	 public enum SocketState:int
	 {
		  Waiting = 0,
		  Connecting = 1,
		  Connected = 2,
		  Disconnected = 3
	 };


	 TcpClient m_client;
	 IPEndPoint m_host;

	 public SocketState State = SocketState.Waiting;


	 private NetworkStream BaseStream;

	 /// <summary>
	 /// Every read and write goes through this stream; Connect sets it to the plain network stream,
	 /// and Close nulls it first so SendProto and SkipProto return early afterwards.
	 /// </summary>
	 private System.IO.Stream SSL;
	 private BinaryReader Rdr;
	 private BinaryWriter Wrtr;

			public Stream LockTarget
		 {
			  get
			  {
					return SSL;
			  }
		 }

		 public bool IsDataAvailable
		 {
			 get
				 {
				 if(BaseStream == null) return false;
					return BaseStream.DataAvailable;
				 }
		 }

		 public void Connect(IPEndPoint Host, String Name)
		 {
				State = SocketState.Connecting;

			  m_host = Host;
			  try
			  {
					m_client = new TcpClient();
					m_client.Connect(Host);
			  }
			  catch(Exception e)
			  {
					State = SocketState.Disconnected;
				throw e;
			  }

						BaseStream = m_client.GetStream();
			SSL = BaseStream;
		  Rdr = new BinaryReader(SSL);
		  Wrtr = new BinaryWriter(SSL);
		 }

		 public void Close()
		 {
		  if(SSL != null)
		  {
				SSL = null;
				Rdr.Close();
				Wrtr.Close();
				BaseStream.Close();
				m_client.Close();

				m_client = null;
				BaseStream = null;
				Rdr = null;
				Wrtr = null;
		  }
		 }

		 public bool IsReady
		 {
			  get
			  {
				 if(Wrtr == null) return false;
				 // Reading this property moves Connecting to Connected, so the first successful
				 // check changes State.
				 if(State == SocketState.Connecting)
				 {
					 State = SocketState.Connected;
						return true;
				 }
				 if (State == SocketState.Connected) return true;
				 return false;
			  }
		 }



		private bool ValidateCallback(object sender, 
			X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
		{
			return errors == SslPolicyErrors.None;
		}

			private X509Certificate SelectCallback(object sender, string 
			targetHost, X509CertificateCollection localCertificates, 
				X509Certificate remoteCertificate,string[] acceptableIssuers)
		{
				 return null;
		}

		 public CollabCx.PacketType GetNextPacketType()
		 {
				return (CollabCx.PacketType)IPAddress.NetworkToHostOrder(Rdr.ReadInt16());
		 }


		 public bool SendProto<T>(CollabCx.PacketType typ, T payload)
		 {
			  if(SSL == null)
			  {
					return false;
			  }
			  lock (SSL)
			  { 
				   try
				   {
				    	// The type code and body are written inside one lock so concurrent
				    	// SendProto calls cannot interleave their frames.
				    	Wrtr.Write(IPAddress.HostToNetworkOrder((Int16)typ));
						Wrtr.Flush();
				     	ProtoBuf.Serializer.SerializeWithLengthPrefix(SSL, payload,ProtoBuf.PrefixStyle.Fixed32BigEndian);
				     	SSL.Flush();
					 	Wrtr.Flush();
			
			     	}
			  			catch
			 			{ 
				   
					     return false;
					    
					     } 
				}   
						
						 return true;
		 }

			 /*
						 
						 
						 Accessors
						 
						 */

		 public void SkipProto()
		 {
			  if(SSL == null)
			  {
					return;
			  }
			  lock (SSL)
			  {
					// The length is big-endian; the body is read and discarded only when it is
					// under 1200000 bytes.
					Int32 Size = IPAddress.NetworkToHostOrder(Rdr.ReadInt32());
					if (Size < 1200000)
					{
						 byte[] tmp = new byte[Size];
						 tmp = Rdr.ReadBytes(Size);
						 tmp = null;
					}
			  }
		 }

		 public void FetchProto<T>(out T payload)
		 {
				 payload = ProtoBuf.Serializer.DeserializeWithLengthPrefix<T>(SSL, ProtoBuf.PrefixStyle.Fixed32BigEndian);
		 }

    }
}
