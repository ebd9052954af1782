/*
 * Streams a movie from StreamingAssets and shows it full screen, with its sound coming from an
 * added AudioSource. When playback ends, the component removes itself and that source.
 */
using System;
using System.Collections;
using UnityEngine;

public class MoviePlayer : MonoBehaviour
{
	private bool Started;

	public bool PlayIntro = true;

	public string DefaultMovie = "IxneViaIntro.ogv";

	private MovieTexture Tex;

	private AudioSource Src;

	private void Start()
	{
		if (this.PlayIntro)
		{
			this.Play(this.DefaultMovie);
		}
	}

	public void Play(string MovieName)
	{
		base.StartCoroutine(this.StartStream(MovieName));
	}

	private IEnumerator StartStream(string File)
	{
		this.Tex = new WWW("file://" + Application.streamingAssetsPath + "/" + File).GetMovieTexture();
		this.Src = base.gameObject.AddComponent<AudioSource>();
		this.Src.clip = this.Tex.audioClip;
		while (!this.Tex.isReadyToPlay)
		{
			yield return 0;
		}
		this.Src.Play();
		// Fixes game time to 30 steps per second during playback; OnGUI resets it to 0 afterward.
		Time.captureFramerate = 30;
		this.Tex.Play();
		yield break;
	}

	private void OnGUI()
	{
		if (this.Tex == null || !this.Tex.isPlaying)
		{
			// Started is set only once playback has been seen, so the wait before the movie is
			// ready does not trigger this cleanup.
			if (this.Started)
			{
				Time.captureFramerate = 0;
				UnityEngine.Object.Destroy(this);
				UnityEngine.Object.Destroy(this.Src);
			}
			return;
		}
		if (!this.Started && this.Tex.isPlaying)
		{
			this.Started = true;
		}
		GUI.DrawTexture(new Rect(0f, 0f, (float)Screen.width, (float)Screen.height), this.Tex);
	}
}
