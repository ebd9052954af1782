/*
 * Plays a spoken description of an object when Describe is called, or of ObjectToDescribe when U
 * is pressed. It queues a clip for the object's Identity name, then tries its GameObject name with
 * a This Item fallback. Next come clips for each tag a TagDescription lists, each wrapped in that
 * description's optional leading and trailing clips. Clips load from Resources under AudioPath.
 * The queue goes to an AudioSequencePlayer on the main camera, which is added when absent.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class RelationshipDetail {
	public string Name;
	public string Forward;
	public string Reverse;
}
[System.Serializable]
public class TagDescription {
	public string Name;
	public AudioClip Leading;
	public AudioClip Trailing;
	public int Priority;
	public string[] Tags;
}
public class RelationshipInfo : MonoBehaviour {

	public RelationshipDetail[] Details;
	public TagDescription[] TagDescriptions;
	public GameObject ObjectToDescribe;
	public string AudioPath;

	// Use this for initialization
	void Start () {
	
	}

	// Update is called once per frame
	void Update () {
		if (Input.GetKeyDown (KeyCode.U)) {
			Describe (ObjectToDescribe);
		}
	}

	public void Describe (GameObject G) {
		List<AudioClip> Sequence = new List<AudioClip>();
		AudioClip ToPlay = null;

		Identity I = G.GetComponent<Identity>();
		ToPlay = GetAudioClip (I.Name);
		if (ToPlay==null) {
			ToPlay = GetAudioClip (G.name, "This Item");
		}
		if (ToPlay!=null) {
			Sequence.Add (ToPlay);
		}

		Tagged TG = G.GetComponent<Tagged>();
		if (TG!=null) {
			// Order follows TagDescriptions, then each description's tags. A tag listed by several
			// descriptions is queued once per description. A tag with no clip adds nothing, not
			// even its wrappers.
			foreach (TagDescription Des in TagDescriptions) {
				foreach (string ST in Des.Tags) {
					foreach (string Se in TG.Tags) {
						if (ST==Se) {
							AudioClip TAC = GetAudioClip (ST);
							if (TAC!=null) {
								if (Des.Leading!=null) {
									Sequence.Add (Des.Leading);
								}
								Sequence.Add (TAC);
								if (Des.Trailing!=null) {
									Sequence.Add (Des.Trailing);
								}
							}
						}
					}
				}
			}
		}

		AudioSequencePlayer ASP = Camera.main.GetComponent<AudioSequencePlayer>();
		if (ASP==null) {
			ASP = Camera.main.gameObject.AddComponent<AudioSequencePlayer>();
		}

		ASP.Clips = Sequence.ToArray();
		ASP.PlaySequence ();
	}

	/// <summary>
	/// Load exceptions are swallowed. Fallback is tried whenever Preferred yields nothing.
	/// </summary>
	AudioClip GetAudioClip (string Preferred, string Fallback="") {
		AudioClip Output = null;
		try {
			Output = Resources.Load (AudioPath+"/"+Preferred, typeof(AudioClip)) as AudioClip;
		} catch {
			//Do Nothing
		}
		if (Fallback!=null && Output==null) {
			try {
				Output = Resources.Load (AudioPath+"/"+Fallback, typeof(AudioClip)) as AudioClip;
			} catch {
				return null;
			}
		}
		return Output;
	}
}
