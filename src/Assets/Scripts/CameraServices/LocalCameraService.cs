using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml.XPath;
using System.Linq;

public class LocalCameraService : CameraHost {

	LocalImageFeed MC;

	public bool Connect(string[] Parameters, GameObject Host)
	{
		MC = Host.AddComponent<LocalImageFeed>();
		MC.Folder = Parameters[1];
		MC.FPS = Int32.Parse(Parameters[2]);

		return true;
	}

	public NetworkCamera GetCamera(String S)
	{
		LocalCameraWrapper NC = new LocalCameraWrapper();
		return NC;
	}

	public String[] GetCameraList()
	{
		return new String[] { Path.GetFileName(MC.Folder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)) };
	}

	bool CameraHost.IsConnected()
	{
		return true;
	}
}

class LocalCameraWrapper : NetworkCamera
{
	public CameraFeed GetFeed()
	{
		return new LocalFeedWrapper();
	}
}

public class LocalFeedWrapper : CameraFeed
{
	bool Playback = false;

	public void Update(byte[] NextTexture)
	{
		// IMPORTANT NOTE: This is now being called by update, so we're back on the main thread and ready to go!!!
		FrameCallback(NextTexture);
	}

	public override void Close()
	{
		
	}

	public override string GetStatus()
	{
		return "";
	}

	public override Boolean IsPlaying()
	{
		return Playback;
	}

	public override CameraSystem.CamFeedType GetFeedType()
	{
		return CameraSystem.CamFeedType.texturesequence;
	}

	public override string GetFeedURL()
	{
		// Not valid here...
		throw new System.NotSupportedException();
	}

	public override Boolean Start(FeedUpdate Upd = null)
	{
		// We're working with a new Realtime Streaming callback function, let the feed know
		if (Upd != null)
		{
			// Update the Callback Function
			FrameCallback = Upd;
		}

		// Should we be able to remotely start and stop local-fed cameras?  Keep for now just in case.
		LocalImageFeed.instance.Register(this);
		Playback = true;
		return true;
	}

	public override Boolean Stop()
	{
		LocalImageFeed.instance.Unregister(this);
		Playback = false;

		return true;
	}

	// Typically used in off-line historical mode, based on video timestamps.  Not valid in Local Codec/NonStreaming form
	public override Boolean FrameAt(DateTime DT, HistoryFeedUpdate Upd)
	{
		return false;
	}
}

public class LocalImageFeed : MonoBehaviour
{
	List<String> FileList = new List<string>();
	public string Folder = "";
	public int FPS = 2;

	public LocalImageFeed()
	{
		UnityEngine.Debug.Log("CREATED LOCAL IMAGE FEED");
	}

	List<LocalFeedWrapper> Feeders = new List<LocalFeedWrapper>();

	public static LocalImageFeed instance;

	void Start()
	{
		instance = this;

		foreach (String S in Directory.GetFiles(Folder, "*.jpg"))
		{
			FileList.Add(S);
		}
		FileList.Sort();
	}

	public void Register(LocalFeedWrapper LFW)
	{
		Feeders.Add(LFW);
	}

	public void Unregister(LocalFeedWrapper LFW)
	{
		Feeders.Remove(LFW);
	}

	int FileIndex = -1;

	float LastUpdate = 0.0f;

    void Update()
    {
		// Yeah this is inefficient.  We don't NEED any more frames from whoever is already caught up...
		if (Feeders.Count > 0)
		{
			if (Time.time - LastUpdate > 1.0f / FPS)
			{
				FileIndex++;
				if (FileIndex >= FileList.Count)
					FileIndex = 0;

				byte[] ImageData = File.ReadAllBytes(FileList[FileIndex]);

				foreach (LocalFeedWrapper LFW in Feeders)
				{
					LFW.Update(ImageData);
				}

				LastUpdate = Time.time;
			}
		}
    }
}
