/*
 * Plays an .ogg resource fetched through Parent on an AudioSource added to the main camera. The
 * step finishes once playback has started and stopped, or on any download or playback failure;
 * Cleanup removes the source.
 */
using UnityEngine;
using System;
using static ScriptSystem2;

public class voiceover : ScriptStep {
	AudioSource Src;
    public string Name = "";
	ScriptResource Res;
	bool HasPlayed = false;


	public override void Begin() {
		Src = Camera.main.gameObject.AddComponent<AudioSource>();
        Src.bypassEffects = true;
      	// The extension is appended only when the name does not already contain ".ogg", checked
      	// case-insensitively; for example, "intro" becomes "intro.ogg".
      	if (Name.ToLower().Contains(".ogg")) {
			Res = Parent.GetExternalResource(Name);
		} else {
			Res = Parent.GetExternalResource(Name + ".ogg");
		}
	}
	
	public override void Cleanup ()
	{
		if (Src != null) {
            GameObject.Destroy(Src);
		}
		Src = null;
		base.Cleanup ();
	}

	public override void OnUpdate() {
		if (Res != null) {
			if (Res.State == ScriptResource.DownloadState.failed) {
				Finished();
			}
			if (Res.State == ScriptResource.DownloadState.success) {
				try {
					Src.clip = Res.Content.GetAudioClip();
					Src.Play();
					// Clearing Res moves later updates into the playback branch below.
					Res = null;
				} catch (Exception E) {
					Debug.LogError("Unable to play script audio: " +  E.Message);
                    Finished();
					Res = null;
                    return;
				}
			}
		} else {
			try {
				// HasPlayed keeps the step from finishing in the frames before the clip actually
				// starts playing.
				if (Src.clip != null) {
					if (Src.isPlaying) {
						HasPlayed = true;
					} else if (HasPlayed) {
						Finished ();
					}
				} else {
					Finished ();
				}
			} catch {
				Finished();
			}
			base.OnUpdate ();
		}
	}

}
