/*
 * PlaySequence restarts from the first clip, and Update starts the next clip each time the source
 * stops playing; Current at -1 means nothing is queued.
 */
using UnityEngine;

// On the main camera: plays Clips one after another.
public class AudioSequencePlayer : MonoBehaviour
{
	public AudioClip[] Clips;
	int Current = -1;

	AudioSource Source;

	public void PlaySequence()
	{
		if (Source == null)
		{
			Source = GetComponent<AudioSource>();
			if (Source == null)
				Source = gameObject.AddComponent<AudioSource>();
		}
		Current = -1;
		Next();
	}

	void Next()
	{
		Current++;
		if (Clips == null || Current >= Clips.Length)
		{
			Current = -1;
			return;
		}
		Source.clip = Clips[Current];
		Source.Play();
	}

	void Update()
	{
		if (Current >= 0 && !Source.isPlaying)
			Next();
	}
}
