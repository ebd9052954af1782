/*
 * Connects camera sources to Unity display and builds camera menus. A camera session that delivers
 * single images by callback is wrapped as a feed: frame times are converted to UTC, and timed
 * requests are throttled so only the latest pending one is sent. A MonoBehaviour opens a session
 * on a server camera picked by index and uploads the newest image into its material's texture each
 * frame. Two menus wait for a camera list, clone a template button once per camera and add Cancel;
 * one plays a feed on a panel, the other moves the view to a scene object through a script string.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// Implementation of a Milestone camera connection
/// </summary>
class MilestoneCameraWrapper : NetworkCamera
{
  /// <summary>
  /// Each GetFeed call starts a new session from this camera, and the returned feed closes it in
  /// Close.
  /// </summary>
  XProtectCamera Cam;
  public MilestoneCameraWrapper(XProtectCamera C) { Cam = C; }
  public CameraFeed GetFeed()
  {
    return new MilestoneFeedWrapper(Cam.StartSession());
  }
}

/// <summary>
/// A wrapper for the OnSight to Milestone API
/// Milestone does not have support for "streamed" video, but rather in a image+image form, 
/// thus we have to extend this to impliment it.
/// </summary>
class MilestoneFeedWrapper : CameraFeed
{
  /// <summary>
  /// GetStatus, Start, Stop and Close check this for null before using it.
  /// </summary>
  XProtectCamSession Sess;
  /// <summary>
  /// Last time passed to FrameAt; a repeated call with the same time returns at once without a new
  /// request.
  /// </summary>
  DateTime WorkingRequest = DateTime.MinValue;
  /// <summary>
  /// Time.time when a history request was sent, or -1 when none is outstanding; FrameUpdate resets
  /// it to -1 when a frame arrives.
  /// </summary>
  float LastRequestTime = -1f;
  /// <summary>
  /// DateTime.MinValue means nothing is queued; otherwise the latest time asked for while a request
  /// was in flight, each later ask overwriting the earlier one.
  /// </summary>
  DateTime QueuedNextRequest = DateTime.MinValue;
  CameraFeed.HistoryFeedUpdate UpdateFunction = null;
  bool Playback = true;
  private void FrameUpdate(XProtectCamSession.FrameData Frm)
  {
    // Prev and Next are milliseconds after the Unix epoch in UTC, so 1500 becomes the epoch plus
    // 1.5 seconds.
    DateTime PrevDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc).AddMilliseconds(Frm.Prev);
    DateTime NextDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc).AddMilliseconds(Frm.Next);
    // The history callback also gets the neighbouring frame times, so a caller can step to the
    // previous or next frame.
    if (UpdateFunction != null)
      UpdateFunction(Frm.ImageData, PrevDateTime, NextDateTime);
    if (FrameCallback != null)
      FrameCallback(Frm.ImageData);
    // Marking no request outstanding lets the next FrameAt send immediately instead of queueing.
    LastRequestTime = -1;
    // A time queued while the last request was in flight is sent now, and the slot is cleared.
    if (QueuedNextRequest != DateTime.MinValue)
    {
      Sess.GetFrameNear(QueuedNextRequest);
      QueuedNextRequest = DateTime.MinValue;
    }
  }
  public MilestoneFeedWrapper(XProtectCamSession S)
  {
    Sess = S;
  }

  public override string GetStatus() {
    // Without a session the status reads "Offline".
    if (Sess == null)
      return "Offline";
    return Sess.SessionStatus; }

    /// <summary>
    /// Tells consumers that frames arrive as separate images through the callback, not as a stream
    /// address.
    /// </summary>
    public override CameraSystem.CamFeedType GetFeedType() { return CameraSystem.CamFeedType.texturesequence; }

  public override string GetFeedURL()
  {
    // Frames come one image at a time: there is no stream address
    throw new System.NotSupportedException();
  }

  public override bool IsPlaying()
  { return Playback; }
  /// <summary>
  /// Playback is set even when there is no session, in which case false is returned; a null Upd
  /// keeps the previous FrameCallback.
  /// </summary>
  public override bool Start(CameraFeed.FeedUpdate Upd = null)
  {
    Playback = true;
    if(Upd != null)
      this.FrameCallback = Upd;
    if (Sess == null)
      return false;
    Sess.SetCallback(FrameUpdate);
    Sess.StartLive();
    return true;
  }
  public override void Close()
  {
    if (Sess != null)
      Sess.Close();
  }
  /// <summary>
  /// Only stops live frames; the session stays open until Close.
  /// </summary>
  public override bool Stop()
  {
    Playback = false;
    if (Sess != null)
      Sess.StopLive();
    return true;
  }
  /// <summary>
  /// Requests the frame closest to a given time using the async XProtectCamSession.GetFrameNear. 
  /// If more than one request is made within 1 second of the first, the most recent request is queued and sent, with the last 
  /// overwriting whatever came before, so only the most recent one ends up being sent. This prevents the slider from stalling even when we are 
  /// having very long delays due to some outside factor, but the slider is constantly asking for a video frame.
  /// </summary>
  public override bool FrameAt(DateTime DT, CameraFeed.HistoryFeedUpdate Upd)
  {
    if (WorkingRequest == DT)
      return true;
    // The callback is registered here too, since FrameAt can be used without Start having been
    // called.
    Sess.SetCallback(FrameUpdate);
    UpdateFunction = Upd;
    // A request is outstanding, so the new time is either sent or queued.
    if (LastRequestTime != -1)
    {
      // The outstanding request is treated as stale after one second. With a request at Time.time
      // 10.0, a call at 11.5 is sent right away and restamps the time to 11.5, while a call at
      // 10.4 is only queued.
      if ((Time.time - LastRequestTime) > 1)
      {
        LastRequestTime = -1;
        QueuedNextRequest = DT;
        if (QueuedNextRequest != DateTime.MinValue)
        {
          Debug.Log("Queueing Additional Request...");
          Sess.GetFrameNear(QueuedNextRequest);
          QueuedNextRequest = DateTime.MinValue;
          LastRequestTime = Time.time;
        }
      }
      else
        QueuedNextRequest = DT;
    }
    else
    {
      // Nothing outstanding: send now and record when, so asks within the next second are queued.
      Sess.GetFrameNear(DT);
      QueuedNextRequest = DateTime.MinValue;
      LastRequestTime = Time.time;
    }
    // Recorded even when the time was only queued, so repeating it is ignored.
    WorkingRequest = DT;
    return true;
  }
}


/// <summary>
/// Manages rendering a Texture2D from a Session using the Session's callback to update a texture.
/// </summary>
public class MilestoneCameraTexture : MonoBehaviour
{
  /// <summary>
  /// Index into Master.Server.Cameras; changing it at runtime makes Update switch sessions.
  /// </summary>
  public int ID = 3;
  public MilestoneCameras Master;
  public XProtectCamSession Session;
  public TextMesh NameText = null;
  /// <summary>
  /// IncomingImage and ImageChanged hand frames from the session callback to Update; only the
  /// latest image is kept, so frames arriving between updates overwrite one another.
  /// </summary>
  byte[] IncomingImage;
  bool ImageChanged = false;
  int LastID = 0;
  Texture2D MTex = null;
  void Start()
  {

  }
  /// <summary>
  /// The callback only stores the bytes; the texture upload happens in Update.
  /// </summary>
  void NewFrameAvailable(XProtectCamSession.FrameData FD)
  {
    IncomingImage = FD.ImageData;
    ImageChanged = true;
  }
  void OnDestroy()
  {
    if (Session != null)
      Session.StopLive();
  }
	void Update ()
  {
    if (Session == null)
    {
      // Only checks that the list is non-empty; ID must still be a valid index.
      if(Master.Server.Cameras.Count > 0)
      {
        Session = Master.Server.Cameras[ID].StartSession();
        if (Session != null)
        {
          if (Session.Connect() == true)
          {
            // A 4x4 placeholder; LoadImage resizes the texture to each decoded image.
            MTex = new Texture2D(4, 4);
            GetComponent<MeshRenderer>().material.SetTexture("_MainTex", MTex);
            Session.SetCallback(NewFrameAvailable);
            Session.StartLive();
            if (NameText != null)
              NameText.text = Session.Cam.Name;
          }
        }
        // Set even when Connect fails, and Session then stays non-null, so no new attempt is made
        // until ID changes.
        LastID = ID;
      }
    }
    else
    {
      // On an ID change the old session is stopped and closed before the new camera's session is
      // opened.
      if(LastID != ID)
      {
        if (Session != null)
        {
          Session.StopLive();
          Session.Close();
          Session = null;
        }
        Session = Master.Server.Cameras[ID].StartSession();
        if (Session != null)
        {
          if (Session.Connect() == true)
          {
            MTex = new Texture2D(4, 4);
            GetComponent<MeshRenderer>().material.SetTexture("_MainTex", MTex);
            Session.SetCallback(NewFrameAvailable);
            Session.StartLive();
            if (NameText != null)
              NameText.text = Session.Cam.Name;
          }
        }
        LastID = ID;
      }
      if(ImageChanged == true)
      {
        // Decoding and upload run here in Update, not in the frame callback.
        MTex.LoadImage(IncomingImage);
        ImageChanged = false;
      }
    }
  }
}

/// <summary>
/// The old standard security camera frontend interface.
/// </summary>
public class CameraUI : MonoBehaviour
{
  public GameObject ButtonToClone;
  public GameObject Scroller;
  public RawImage VideoPanel;
  public Text CameraName;
  private bool Loaded;
  /// <summary>
  /// Component added to VideoPanel for the selected feed; it is replaced on each selection.
  /// </summary>
  private CameraSystemTexture Playback;
  public Text StatusDisplay = null;
  void Start ()
  {
		
	}
  public void ActivateCamera(string s)
  {
    Debug.Log("Request to activate security camera feed " + s);
    // "Cancel" is a reserved name: it stops playback and hides the page's parent instead of
    // opening a feed.
    if (s == "Cancel")
    {
      if (Playback != null)
      {
        // The feed is stopped before the component is destroyed, so the old camera stops sending
        // frames.
        Playback.Feed.Stop();
        Destroy(Playback);
      }
      transform.parent.gameObject.SetActive(false);
    }
    else
    {
      Debug.Log("Activating Web Camera Feed - " + s);
      if (Playback != null)
      {
        Playback.Feed.Stop();
        Destroy(Playback);
      }
      // A fresh CameraSystemTexture is added for each selection, and the feed is looked up by
      // camera name.
      Playback = VideoPanel.gameObject.AddComponent<CameraSystemTexture>();
      Playback.Feed = CameraSystem.instance.GetFeed(s);
      if (CameraName != null)
        CameraName.text = s;
    }
  }

  public void ClosePage()
  {
    transform.parent.gameObject.SetActive(false);
  }

  void Update ()
  {
    // see if we need to alert the user to the status ("no connection")
    if (Playback != null)
    {
      if (StatusDisplay != null)
      {
        // Status text appears only while playback is not running, showing the feed's own status
        // string.
        if (Playback.Playing == true)
          StatusDisplay.gameObject.SetActive(false);
        else
        {
          StatusDisplay.text = Playback.Feed.GetStatus();
          StatusDisplay.gameObject.SetActive(true);
        }
      }
    }
    // do stuff to load camera feeds
		if(Loaded == false && CameraSystem.instance != null)
    {
      if (CameraSystem.instance.Cameras.Count > 0)
      {
        // Loaded is set only inside this branch, so without a template button the check repeats
        // every frame.
        if (ButtonToClone)
        {
          // Load the Cameras
          ButtonToClone.SetActive(false);
          RectTransform Rt = ButtonToClone.GetComponent<RectTransform>();
          // Buttons stack downward from the template's position, 35 units apart.
          float Y = Rt.anchoredPosition.y;
          foreach (string CS in CameraSystem.instance.Cameras)
          {
            // The copy gives each listener its own camera name to capture.
            string SS = CS;
            GameObject go = Instantiate(ButtonToClone);
            go.SetActive(true);
            go.transform.SetParent(ButtonToClone.transform.parent, false);
            go.GetComponent<RectTransform>().anchoredPosition = new Vector2(Rt.anchoredPosition.x, Y);
            go.GetComponentInChildren<Text>().text = CS;
            go.GetComponent<Button>().onClick.AddListener(() => ActivateCamera(SS));
            Y -= 35;
          }
          // Cancel
          GameObject go2 = Instantiate(ButtonToClone);
          go2.SetActive(true);
          go2.transform.SetParent(ButtonToClone.transform.parent, false);
          go2.GetComponent<RectTransform>().anchoredPosition = new Vector2(Rt.anchoredPosition.x, Y);
          go2.GetComponentInChildren<Text>().text = "Cancel";
          go2.GetComponent<Button>().onClick.AddListener(() => ActivateCamera("Cancel"));
          Y -= 40;
          RectTransform box = ButtonToClone.transform.parent.gameObject.GetComponent<RectTransform>();
          // Height grows to fit the list: with the template at y -20 and three cameras, Y is -125
          // after the loop and -165 after Cancel, so the height is 175.
          box.sizeDelta = new Vector2(box.sizeDelta.x, -Y + 10);
          Loaded = true;
        }
      }
      else
      {
        // Just add an event to close the page
        ButtonToClone.GetComponent<Button>().onClick.AddListener(() => ClosePage());
      }
    }
	}
}

/// <summary>
/// Old Cameras for camerasystemui, shouldn't be used in any future projects.
/// </summary>
public class CameraUIButton : MonoBehaviour
{
  public CameraUI UI;
  public string Command;
  public void Activate()
  {
    // Passes the stored name on, and "Cancel" closes the page as well.
    UI.ActivateCamera(Command);
  }
}

/// <summary>
/// And another old group of functions that handles cameras for the theater inter-face.
/// </summary>
public class InSceneCameraUI : MonoBehaviour
{
  public GameObject ButtonToClone;
  public GameObject Scroller;
  private bool Loaded;
  private CameraSystemTexture Playback;
  public PerspectiveUI PUI = null;

	void Start ()
  {
		
	}

  public void ActivateCamera(string S)
  {
    // Any exception is swallowed, and since ClosePage sits inside the try, the page then stays
    // open.
    try
    {
      InSceneCameras.SceneCamera SceneCam = InSceneCameras.Instance.Cameras.Find(x => x.G.name == S);
      GameObject go = SceneCam.G;
      // The view is unlocked from any asset first, so the move script can take over.
      if (PerspectiveUI.Instance != null)
        PerspectiveUI.Instance.UnlockCameraFromAsset();
      if (go != null)
      {
        string ScrStr = "";
        string TargetPath = "";
        Vector3 Targ = Vector3.zero;
        if (SceneCam.CamType == InSceneCameras.Type.CameraVideo)
        {
          FaderBillboardVideo script = go.GetComponent<FaderBillboardVideo>();
          if (script != null)
            Targ = script.SweetSpot;
          TargetPath = go.name;
          script.IgnoreSnapping = true;
          // Prepends parent names until "Dynamic Object Base", giving a path relative to it, such
          // as "Room/Cam1" for Cam1 under Room.
          for (GameObject go2 = go.transform.parent.gameObject; go2 != null && ((go2.gameObject).name != "Dynamic Object Base"); go2 = go2.transform.parent.gameObject)
          {
            TargetPath = (go2.gameObject).name + "/" + TargetPath;
          }
          // Video cameras aim at their SweetSpot offset in world space, while 360 cameras use a
          // zero offset without useworld.
          ScrStr = "<script><movecamera target=\"" + TargetPath + "\" offset=\"" + Targ.x + "," + Targ.y + "," + Targ.z + "\" useworld=\"1\"/></script>";
        }
        else if(SceneCam.CamType == InSceneCameras.Type.Camera360)
        {
          Targ = go.transform.position;
          TargetPath = go.name;
          View360.Scene360 t360 = go.GetComponent<View360.Scene360>();
          t360.IgnoreSnapping = true;
          for (GameObject go2 = go.transform.parent.gameObject; go2 != null && ((go2.gameObject).name != "Dynamic Object Base"); go2 = go2.transform.parent.gameObject)
          {
            TargetPath = (go2.gameObject).name + "/" + TargetPath;
          }
          ScrStr = "<script><movecamera target=\"" + TargetPath + "\" offset=\"0,0,0\"/></script>"; 
        }
        // If the type is neither video nor 360, the script string stays empty.
        ScriptSystem2.Run(go, ScrStr, "");
      }
      ClosePage();
    }
    catch { }
  }

  public void ClosePage()
  {
    transform.parent.gameObject.SetActive(false);
  }

  /// <summary>
  /// Builds the menu as CameraUI does, but labels buttons with scene object names, and Cancel only
  /// closes the page.
  /// </summary>
  void Update()
  {
    if (Loaded == false && InSceneCameras.Instance != null)
    {
      if (InSceneCameras.Instance.Cameras.Count > 0)
      {
        if (ButtonToClone)
        {
          // Load the Cameras
          ButtonToClone.SetActive(false);
          RectTransform Rt = ButtonToClone.GetComponent<RectTransform>();
          float Y = Rt.anchoredPosition.y;
          foreach (InSceneCameras.SceneCamera SC in InSceneCameras.Instance.Cameras)
          {
            string CS = SC.G.name;
            GameObject go = Instantiate(ButtonToClone);
            go.SetActive(true);
            go.transform.SetParent(ButtonToClone.transform.parent, false);
            go.GetComponent<RectTransform>().anchoredPosition = new Vector2(Rt.anchoredPosition.x, Y);
            go.GetComponentInChildren<Text>().text = CS;
            // The lambda captures SC and reads the object's name when clicked, not when built.
            go.GetComponent<Button>().onClick.AddListener(() => ActivateCamera(SC.G.name));
            Y -= 35;
          }
          // Cancel
          GameObject go2 = Instantiate(ButtonToClone);
          go2.SetActive(true);
          go2.transform.SetParent(ButtonToClone.transform.parent, false);
          go2.GetComponent<RectTransform>().anchoredPosition = new Vector2(Rt.anchoredPosition.x, Y);
          go2.GetComponentInChildren<Text>().text = "Cancel";
          go2.GetComponent<Button>().onClick.AddListener(() => ClosePage());
          Y -= 40;
          RectTransform box = ButtonToClone.transform.parent.gameObject.GetComponent<RectTransform>();
          box.sizeDelta = new Vector2(box.sizeDelta.x, -Y + 10);
          Loaded = true;
        }
      }
      else
      {
        // Just add an event to close the page
        ButtonToClone.GetComponent<Button>().onClick.AddListener(() => ClosePage());
      }
    }
  }
}

/// <summary>
/// Manipulates the attract mode data core boolean.
/// </summary>
public class AttractModeButton : MonoBehaviour
{ 
  /// <summary>
  /// Cached from the data core in Start.
  /// </summary>
  OrbitalAttract OA;
  // Use this for initialization
  void Start ()
  {
    OA = DataCore.GetCore().GetComponent<OrbitalAttract>();
  }
  public void Activate()
  {
    if (OA == null)
      OA = DataCore.GetCore().GetComponent<OrbitalAttract>();
    if (OA != null)
      OA.Initiate();
  }
}
