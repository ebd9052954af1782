// Stand-in for the UniversalMediaPlayer (UMP) Unity asset's player component: holds the path, the play state and
// the video size (set by the host); no decoding.
using UnityEngine;

public class UniversalMediaPlayer : MonoBehaviour {
    public string Path = "";
    public bool AutoPlay;
    public bool Loop;
    public bool IsPlaying { get; private set; }
    /// <summary>True once a path is playing, as the player reports after opening the media.</summary>
    public bool IsReady { get { return IsPlaying && !string.IsNullOrEmpty(Path); } }
    public Vector2 VideoSize = new Vector2(1920, 1080);

    public void Play() { IsPlaying = true; }
    public void Stop() { IsPlaying = false; }
}
