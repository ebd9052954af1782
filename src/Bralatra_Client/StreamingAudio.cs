using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

// Plays a live audio feed at the asset while the camera is within DistanceThreshold of it.
// The feed is read from a TCP socket (server:port) as raw 16-bit little-endian mono PCM at 16 kHz
// (format assumed: the sending side is not part of this project).
public class StreamingAudio : MonoBehaviour
{
	public string server;
	public int port = 1000;
	public float DistanceThreshold = 50;

	const int Frequency = 16000;

	Queue<float> Samples = new Queue<float>();
	TcpClient Client;
	Thread Reader;
	AudioSource Source;

	void Update()
	{
		if (Camera.main == null || string.IsNullOrEmpty(server))
		{
			return;
		}
		bool Near = (Camera.main.transform.position - transform.position).magnitude < DistanceThreshold;
		if (Near && Client == null)
		{
			Connect();
		}
		else if (!Near && Client != null)
		{
			Disconnect();
		}
	}

	void Connect()
	{
		try
		{
			Client = new TcpClient();
		}
		catch (Exception e)
		{
			Debug.LogWarning("Audio stream " + server + ":" + port + " unavailable: " + e.Message);
			Client = null;
			enabled = false;
			return;
		}
		// Each reader thread keeps its own client. Disconnect closes it, ending that thread's read
		// loop, while a later Connect starts a new client.
		TcpClient C = Client;
		Reader = new Thread(() => Read(C));
		Reader.IsBackground = true;
		Reader.Start();

		if (Source == null)
		{
			Source = gameObject.AddComponent<AudioSource>();
			Source.spatialBlend = 1;
			Source.maxDistance = DistanceThreshold;
			Source.loop = true;
			// This is a one-second streamed clip, so Unity keeps calling Fill for data. Fill plays
			// silence once the queue runs dry.
			Source.clip = AudioClip.Create("Stream " + server, Frequency, 1, Frequency, true, Fill);
		}
		Source.Play();
	}

	void Read(TcpClient C)
	{
		byte[] Buffer = new byte[4096];
		try
		{
			// Connecting here keeps Update from blocking. A failure leaves Client set, so there is
			// no retry until the camera moves away and back.
			C.Connect(server, port);
		}
		catch (Exception e)
		{
			Debug.LogWarning("Audio stream " + server + ":" + port + " unavailable: " + e.Message);
			return;
		}
		try
		{
			NetworkStream S = C.GetStream();
			int Len;
			int Keep = 0;
			while ((Len = S.Read(Buffer, Keep, Buffer.Length - Keep)) > 0)
			{
				Len += Keep;
				lock (Samples)
				{
					for (int i = 0; i + 1 < Len; i += 2)
					{
						Samples.Enqueue(BitConverter.ToInt16(Buffer, i) / 32768f);
					}
					// Keep at most a second of sound behind the live feed.
					while (Samples.Count > Frequency)
					{
						Samples.Dequeue();
					}
				}
				// An odd trailing byte is moved to the front and completed by the next read. With
				// Len 4095, bytes 0-4093 become samples and byte 4094 carries over.
				Keep = Len % 2;
				if (Keep == 1)
				{
					Buffer[0] = Buffer[Len - 1];
				}
			}
		}
		catch (Exception)
		{
		}
	}

	void Fill(float[] Data)
	{
		lock (Samples)
		{
			for (int i = 0; i < Data.Length; i++)
			{
				Data[i] = Samples.Count > 0 ? Samples.Dequeue() : 0;
			}
		}
	}

	void Disconnect()
	{
		if (Source != null)
		{
			Source.Stop();
		}
		Client.Close();
		Client = null;
		Reader = null;
	}

	void OnDestroy()
	{
		if (Client != null)
		{
			Disconnect();
		}
	}
}
