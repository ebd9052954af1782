using UnityEngine;
using UnityEngine.UI;
using System.IO.Compression;


/// <summary>
/// Shows a CameraFeed on this object's MeshRenderer or RawImage, and switches the feed between live
/// and history playback to follow ARDIHistoryPlayback.
/// </summary>
public class CameraSystemTexture : MonoBehaviour
{
	public CameraFeed Feed;
	public TextMesh NameText;
	public bool MaintainAspectRatio;

	bool FeedRunning = false;
	bool HistoricalFeed = false;
	bool WasHistoricalFeed = false;
	bool DataIncoming = false;

	public bool Playing { get { return DataIncoming; } }

	MeshRenderer MR;
	RawImage RI;
	Vector2 InitialAR = Vector2.zero;
	float FadingIn = -1.0f;

	ARDIHistoryPlayback Pbk;
	public RectTransform Rect;
	Rect TestRect;

	void Start()
	{
		try
		{
			Rect = GetComponentInParent<Canvas>().GetComponent<RectTransform>();
			TestRect = RectTransformUtility.PixelAdjustRect(GetComponent<RectTransform>(), Rect.GetComponent<Canvas>());
		}
		catch
		{
			Debug.LogError("CameraTextureSystem failed to adjust Canvas or RectTransform");
		}
	}

    byte[] IncomingImage;
    bool ImageChanged;

	/// <summary>
	/// Only the latest frame is kept. A frame that arrives before the next Update replaces the
	/// previous one, which is then never shown.
	/// </summary>
	void NewFrameAvailable(byte[] FD)
	{
		IncomingImage = FD;
		ImageChanged = true;
	}

    int LastID = 1;

    Texture2D MTex = null;
    int FrameCount = 0;

	private void OnDestroy()
	{
		if (Feed != null)
		{
			Feed.Stop();
			Feed.Close();
		}
	}

    // Update is called once per frame
    void Update()
    {
		// Find our History Playback object if we don't have it yet
		if (Pbk == null)
		{
			Pbk = DataCore.GetCore().GetComponent<ARDIHistoryPlayback>();
		}

		// First, determine if we need to redirect the feed between History Mode / Real-Time
		if (FeedRunning)
		{
			if (Pbk != null && Pbk.Status != ARDIHistoryPlayback.HistorianStatus.live)
			{
				// We ARE in History Mode
				HistoricalFeed = true;

				// The stream is restarted only on the frame the mode flips. While history mode
				// continues, it is moved with SetCameraStreamPos instead.
				if (!WasHistoricalFeed && HistoricalFeed)	// If we WERE on a normal stream
				{
					// Start a historical
					Feed.Stop();

					Feed.StartCameraStream(Pbk.CurrentViewTime, NewFrameAvailable);
				}
			}
			else
			{
				HistoricalFeed = false;

				if (WasHistoricalFeed && !HistoricalFeed)	// If we WERE on a historical stream
				{
					// Start a realtime
					Feed.Start(NewFrameAvailable);
				}
			}

			if (WasHistoricalFeed && HistoricalFeed)
			{
				// Request a frame nearest this time			
				Feed.SetCameraStreamPos(Pbk.CurrentViewTime);
			}

			WasHistoricalFeed = HistoricalFeed;
		}

		// FadeIn Surface when video comes online (prevents first few frames from appearing in-codec)
		if (FadingIn > 0)
		{
			float fade_pos = Time.time - FadingIn;
			// While fading, FadingIn holds the start time. Brightness ramps from 0 to 1 over one
			// second, so 0.4 s in gives grey 0.4.
			if (fade_pos > 1.0f) { fade_pos = 1.0f; FadingIn = -2.0f; }	// -1 = not yet fading, -2 = done fading already
			if (MR != null)
				MR.material.color = new Color(fade_pos, fade_pos, fade_pos, 1.0f);
			else
				RI.material.color = new Color(fade_pos, fade_pos, fade_pos, 1.0f);
		}

		if (!FeedRunning)
		{
			// Start Camera Feed
			MTex = new Texture2D(4, 4);

			MR = gameObject.GetComponent<MeshRenderer>();
			if (MR == null)
			{
				RI = gameObject.GetComponent<RawImage>();
				if (RI != null)
				{
					RI.texture = MTex;
					FeedRunning = true;

					UnityEngine.Debug.Log("Raw Image Size = " + RI.mainTexture.width + " x " + RI.mainTexture.height);

					if (Pbk != null && Pbk.Status != ARDIHistoryPlayback.HistorianStatus.live)
					{
						Feed.StartCameraStream(Pbk.CurrentViewTime, NewFrameAvailable);
						HistoricalFeed = true;
					}
					else
					{
						HistoricalFeed = false;
						Feed.Start(NewFrameAvailable);
					}

					// The RawImage path returns here, so the black start colour and the Feed.Start
					// below apply only to a MeshRenderer.
					return;
				}
			}
			else
			{
				MR.material.SetTexture("_MainTex", MTex);
			}
			// Fade the Surface transparent during the startup
			if (MR != null)
				MR.material.color = new Color(0,0,0, 1.0f);
			else
				RI.material.color = new Color(0,0,0, 1.0f);

			if (Feed != null)
			{
		        // Start the background thread to process the response streams in
				Feed.Start(NewFrameAvailable);

                FeedRunning = true;
			}
		}
		else if (ImageChanged)
		{
			DataIncoming = true;

			MTex.LoadImage(IncomingImage);

			FrameCount++;
			// Unused assets are unloaded on every 31st decoded frame.
			if (FrameCount > 30)
			{
				Resources.UnloadUnusedAssets();
				FrameCount = 0;
			}
			if (FadingIn == -1.0f)
			{
				FadingIn = Time.time;
			}
			ImageChanged = false;
		}

		// Correct Aspect Ratio if applicable
		if (MaintainAspectRatio && MTex != null && RI != null)
		{
            // This applies only to a RawImage. For example, a 640x480 frame gives AR 0.75; in a
            // 1000x800 canvas NewHeight is 750, so ht_to_go is -50 and the rect is inset 25 at top
            // and bottom.
            float AR = (float)MTex.height / (float)MTex.width;
            float SAR = (float)Screen.height / (float)Screen.width;

            // The target height in pixels based on the leg of the triangle we know
            float NewHeight = AR * Rect.sizeDelta.x;
            RectTransform MyRect = GetComponent<RectTransform>();
            if (Rect.sizeDelta.y > NewHeight)
            {
                // We are too high
                float ht_to_go = NewHeight - Rect.sizeDelta.y;

                MyRect.offsetMin = new Vector2(0, -(ht_to_go / 2.0f));
                MyRect.offsetMax = new Vector2(0, (ht_to_go / 2.0f));
            }
            else
            {
                // We are too wide, actually
                float wt_to_go = (Rect.sizeDelta.y / AR) - Rect.sizeDelta.x;

                MyRect.offsetMin = new Vector2(-(wt_to_go / 2.0f), 0);
                MyRect.offsetMax = new Vector2((wt_to_go / 2.0f), 0);
            }
        }
    }
}
