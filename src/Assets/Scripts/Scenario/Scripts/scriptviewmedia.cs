/*
 * Shows an image or a movie in the script UI's media panel and, by default, holds the script until
 * the user presses Next. Begin classifies the file by its extension. An image is requested through
 * Parent.GetExternalResource, and a movie starts in the UniversalMediaPlayer from a path under
 * Parent.Folder. OnUpdate polls every frame. Once the download succeeds or the player is ready, it
 * sizes the RawImage a single time, guarded by Loaded, and copies it to the VR panel when a VR
 * style is active. With WaitForClick false, the step finishes as soon as the media loads or the
 * image download fails.
 */
using UnityEngine;
using static ScriptSystem2;
using UnityEngine.UI;
using UnityEngine.Events;

public class scriptviewmedia : ScriptStep {

  public string Media;

  public string WaitForClick = "True";
  public string LoopPlay = "True";

  public string Caption = "Observe the image";
  bool WaitNext = true;
  float RatioDelay = 3f;
  float MaxWidth = 1000f;
  float MaxHeight = 500f;

  public enum MediaType { Image, Movie, Null }
  MediaType Type;

  ScriptResource TextureResource; 
  bool Loaded;
  
  /// <summary>
  /// Only the text after the last dot counts, and case is ignored. "Intro.MP4" is a movie,
  /// "diagram.png" or any other extension is an image, and a name with no dot is Null.
  /// </summary>
  public void SetMediaType (string MediaFile) {
    MediaFile = MediaFile.ToLower();
    string[] parts = MediaFile.Split('.');
    if (parts.Length > 1) {
      if (parts[parts.Length-1]=="mp4" || parts[parts.Length-1]=="avi" || parts[parts.Length-1]=="mov") {
        Type = MediaType.Movie;
      }
      else {
        Type = MediaType.Image;
      }
    }
    else {
      Type = MediaType.Null;
      Debug.LogError("Error: Invalid string entered for media file");
    }
  }

  public override void Begin () {
    Loaded = false;
    // A null Media finishes the step before base.Begin runs.
    if (Media==null) {
      Finished();
      return;
    }
    SetMediaType(Media);
    base.Begin();
    if (Parent.UI!=null) Parent.UI.ActiveScript = Parent;
    if (Parent.UI!=null && Type!=MediaType.Null) {
      Parent.UI.ShowMedia();
      State = StepStyle.blocking;
      if (VRCameraState.Style!=VRCameraState.VRStyle.none) {
        Parent.UI.ViewCaption.text = "";
      }
      else {
        Parent.UI.ViewCaption.text = Caption;
      }
      
      WaitNext = ScriptStep.ParseBool(WaitForClick);
      if (WaitNext) Parent.UI.ReadyButton (true);
      if (Type==MediaType.Image) {
        TextureResource = Parent.GetExternalResource (Media);
      }
      else if (Type==MediaType.Movie) {
        UMP =  Parent.UI.ScriptImagePanel.GetComponentInChildren<UniversalMediaPlayer>();             
        if (UMP!=null) {
          // A Media value without a leading slash is joined directly to Parent.Folder. A value
          // with a leading slash gets a further slash inserted between the two.
          if (Media[0]!='/') {
            Media = Parent.Folder + Media;
          }
          else {
            Media = Parent.Folder + "/" + Media;
          }
          UMP.Path = Media;
          UMP.AutoPlay = true;
          UMP.Loop = ScriptStep.ParseBool (LoopPlay);
          UMP.Play();
          // Without WaitForClick, a movie finishes as soon as playback starts, while an image
          // finishes in OnUpdate once it has loaded.
          if (!WaitNext) {
            Finished();
          }
        }
      }
    }
    else {
      Debug.LogError("Error: ScriptSystemNewUI not found");
      Finished();
    }
  }
  
  UniversalMediaPlayer UMP;
  
  public override void OnUpdate () {
    if (!Loaded && TextureResource!=null && TextureResource.State==ScriptResource.DownloadState.success) {
      Texture2D Image = new Texture2D (TextureResource.Content.texture.width, TextureResource.Content.texture.height);
      TextureResource.Content.LoadImageIntoTexture (Image);

      RawImage RI = Parent.UI.ScriptImagePanel.GetComponentInChildren<RawImage>();
      RI.enabled = true;

						RI.texture = Image as Texture;
      RectTransform RT = RI.gameObject.GetComponent<RectTransform>();

      Vector2 ImgSize = new Vector2 (Image.width, Image.height);
      // Height is checked first, so 2000x1000 becomes 1000x500, keeping the 2:1 ratio. Width is
      // capped only when the height already fits, so 1200x400 becomes 1000x333.3.
      if (ImgSize.y>MaxHeight) {
        float rat = ImgSize.x/ImgSize.y;
        if (ImgSize.y>MaxHeight) {
          ImgSize.y = MaxHeight;
        }
        ImgSize.x = ImgSize.y * rat;
      }
      else if (ImgSize.x>MaxWidth) {
        float rat = ImgSize.y/ImgSize.x;
        if (ImgSize.x>MaxWidth) {
          ImgSize.x = MaxWidth;
        }
        ImgSize.y = ImgSize.x * rat;
      }
      Debug.Log("Image Size resolved as: " + ImgSize);
						RT.sizeDelta = ImgSize;
      if (!WaitNext) { Finished(); }
      Loaded = true;

      if (VRCameraState.Style!=VRCameraState.VRStyle.none && VRUIPanel.Instance!=null) {
        VRUIPanel.Instance.CopyUIToPanel (RT.gameObject, true);
        VRUIPanel.Instance.ScriptStepMode = true;
      }
    }
    
    // This branch uses the player's reported VideoSize and the same height-first scaling as the
    // image branch.
    if (!Loaded && UMP!=null && UMP.IsReady && Type==MediaType.Movie) {
      RawImage RI = Parent.UI.ScriptImagePanel.GetComponentInChildren<RawImage>();
      UniversalMediaPlayer UMP = Parent.UI.ScriptImagePanel.GetComponentInChildren<UniversalMediaPlayer>();
      RI.enabled = true;

        Vector2 ImgSize = UMP.VideoSize;      
        if (ImgSize.y>MaxHeight) {
          float rat = ImgSize.x/ImgSize.y;
          if (ImgSize.y>MaxHeight) {
            ImgSize.y = MaxHeight;
          }
          ImgSize.x = ImgSize.y * rat;
        }
        else if (ImgSize.x>MaxWidth) {
          float rat = ImgSize.y/ImgSize.x;
          if (ImgSize.x>MaxWidth) {
            ImgSize.x = MaxWidth;
          }
          ImgSize.y = ImgSize.x * rat;
        }
        RI.gameObject.GetComponent<RectTransform>().sizeDelta = ImgSize;
        Loaded = true;

        if (VRCameraState.Style!=VRCameraState.VRStyle.none && VRUIPanel.Instance!=null) {
          VRUIPanel.Instance.CopyUIToPanel (RI.gameObject, true);
          VRUIPanel.Instance.ScriptStepMode = true;
        }
    }
    if (!WaitNext && TextureResource!=null && TextureResource.State==ScriptResource.DownloadState.failed) { Finished(); }
    // NextPressed is read from the UI every frame. When it is set, the step turns off the ready
    // button, hides the panel, reports "NextPressed" to the Scenario if one exists, closes the VR
    // panel and finishes.
    if (WaitNext && Parent.UI.NextPressed) {
      Debug.Log("ViewImage Next Pressed");
      Parent.UI.ScriptImagePanel.GetComponentInChildren<RawImage>().enabled = true;
      Loaded = false;
      Parent.UI.ReadyButton (false);
      Parent.UI.HideMedia();
      if (Scenario.Instance!=null) {
        Scenario.ActionComplete ("NextPressed");
      }
      if (VRCameraState.Style!=VRCameraState.VRStyle.none && VRUIPanel.Instance!=null) {
        VRUIPanel.Close();
        VRUIPanel.Instance.ScriptStepMode = false;
      }
      Finished();
    }
    base.OnUpdate();
  }
}
