/*
 * Fades renderers in and out over one second by swapping their shaders for alpha-capable ones and
 * driving an alpha colour property every frame. FadeItem, UnFadeItem, AllBut and Cancel set a
 * target alpha, a start alpha and a start time on a FadedItem record and queue its index. Update
 * interpolates each queued record; once a second has passed, it applies the record's end state and
 * dequeues it. AllItems holds the records and ActiveItems holds indices into it, so any removal
 * from AllItems must decrement the higher indices stored in ActiveItems. Cancel sets Cancelling,
 * which makes Update delete records as they finish fading back in, until none remain.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;
using System.Text;

public class FaderSystemOld : MonoBehaviour {
	/// <summary>
	/// Per-object fade record. Amount is the target alpha, Initial the alpha the fade starts from,
	/// and Timestamp the moment it started. Shaders, InitialColours and AlphaColours are parallel
	/// arrays indexed like the renderer's materials. They hold each material's original shader, its
	/// original colour, and the name of the colour property that carries alpha.
	/// </summary>
	private class FadedItem {
		public GameObject Obj;
		public float Amount = 0.1f;
		public Shader[] Shaders;
		public float Initial = 1f;
		public Color[] InitialColours;
		public float Timestamp;
		public string[] AlphaColours;
		public bool RendererDisabled;
		public bool ObjectDisabled;

	} 
	/// <summary>
	/// Objects AllBut leaves alone. ExceptAll fills this list, FadeItem removes an object from it,
	/// and Update clears it once a cancel has finished.
	/// </summary>
	public List<GameObject> Exceptions = new List<GameObject>();
	/// <summary>
	/// Replacement shaders are looked up by original shader name; a material whose shader has no
	/// entry gets DefaultShader and DefaultAlphaColour instead.
	/// </summary>
	public ShaderSwapOld[] Swapping;
	public Shader DefaultShader;
	public string DefaultAlphaColour;
	public float DefaultAlpha;
	private List<FadedItem> AllItems = new List<FadedItem>();
	/// <summary>
	/// Indices into AllItems for records still animating.
	/// </summary>
	private List<int> ActiveItems = new List<int>();
	private bool ActiveListChanged = false;
	public bool Cancelling = false;
	/// <summary>
	/// AllBut skips objects on this layer.
	/// </summary>
	public int SafeLayer = 13;

	private bool DisabledSkybox = false;

	void Start () {
	
	}

	/// <summary>
	/// Adds G and each descendant that has a Renderer to Exceptions, depth first. An object without
	/// a Renderer is not added, but its children still are.
	/// </summary>
	public void ExceptAll(GameObject G)
	{
		if (G.GetComponent<Renderer>() != null) {
			Exceptions.Add (G);
		}
		for (int i = 0; i < G.transform.childCount; i++) {
			ExceptAll (G.transform.GetChild (i).gameObject);
		}
	}

	/// <summary>
	/// When G's own Identity is Secondary, returns the Name of the nearest ancestor whose Identity
	/// is not Secondary. It returns an empty string when G has no Identity, when G is itself
	/// primary, or when no primary ancestor is found. Only DebugList uses the result.
	/// </summary>
	string GetPrimaryID(GameObject G)
	{
		Identity I = G.GetComponent<Identity> ();
		GameObject Orig = G;
		if (I == null) {
			return "";
		}
		if (I.Secondary) {
			for (Transform P = G.transform; P != null; P=P.parent) {
				I = P.gameObject.GetComponent<Identity> ();
				if (I != null)
				{
					if (!I.Secondary)
					{
						break;
					}
				}
			}
			if (I != null)
			{
				if (!I.Secondary)
				{
					Orig = I.gameObject;
				}
			}
		}
		if (G == Orig) {
			return "";
		}
		return I.Name;
	}
	void Update () {
		if (ActiveListChanged == true) {
			Debug.Log ("Fade List Change Detected @ " + Time.time);
			DebugList ();
		}
		if (ActiveItems.Count > 0 && ActiveItems.Count < 20) {
			DebugList();
		}
		ActiveListChanged = false;
		// Walking backwards lets RemoveAt(i) drop the current entry without shifting the entries
		// still to visit.
		for (int i = ActiveItems.Count - 1; i >= 0; i--) {
			FadedItem AI = AllItems [ActiveItems [i]];
			float T = Time.time - AI.Timestamp;

			// A fade lasts one second, after which the record gets its final state. Commit pushes
			// Timestamp two seconds back to force this branch on the next frame.
			if (T >= 1f) {
				// When fully faded out, the renderer and its collider are switched off.
				// RendererDisabled is recorded so Cancel knows to re-enable the renderer.
				if (AI.Amount == 0) {
					try {
						if (AI.Obj.GetComponent<Renderer> () != null) {
							if (AI.Obj.GetComponent<Renderer> ().enabled == true) {
								AI.Obj.GetComponent<Renderer> ().enabled = false;
								AI.RendererDisabled = true;
							}
							if (AI.Obj.GetComponent<Collider> () != null) {
								AI.Obj.GetComponent<Collider> ().enabled = false;
							}
						}
					} catch {
						// Destroyed
						AllItems.RemoveAt (ActiveItems [i]);
						// Removing a record shifts every stored index above it down by one; for
						// example, removing index 3 turns stored indices 4 and 7 into 3 and 6.
						for (int j = 0; j < ActiveItems.Count; j++) {
							if (ActiveItems [j] > ActiveItems [i]) {
								ActiveItems [j]--;
							}
						}
						ActiveItems.RemoveAt (i);
						ActiveListChanged = true;
						continue;
					}
				} else if (AI.Amount >= 0.98f) {
					// At 0.98 or above, each material's original shader and original colour are
					// put back, undoing the swap FadeItem made.
					try {
						Debug.Log ("Completing FadeIn For " + AllItems [ActiveItems [i]].Obj.name);
						if (AI.Obj.GetComponent<Renderer> () != null) {
							for (int j = 0; j < AI.Obj.GetComponent<Renderer> ().materials.Length; j++) {
								Debug.Log ("   Restoring Original Shader " + AI.Shaders [j].name);
								AI.Obj.GetComponent<Renderer> ().materials [j].shader = AI.Shaders [j];
								AI.Obj.GetComponent<Renderer> ().materials [j].SetColor (AI.AlphaColours [j], AI.InitialColours [j]);
							}
						}
					} catch (Exception E) {
						Debug.LogWarning ("Fade Restore Incomplete Due To Exception: " + E.Message);
						AllItems.RemoveAt (ActiveItems [i]);
						for (int j = 0; j < ActiveItems.Count; j++) {
							if (ActiveItems [j] > ActiveItems [i]) {
								ActiveItems [j]--;
							}
						}
						ActiveItems.RemoveAt (i);
						ActiveListChanged = true;
						continue;
					}
				} else {
					// For any other target, the swapped shader stays and the colour becomes white
					// with the target alpha, so the object remains partly transparent.
					try {
						if (AI.Obj.GetComponent<Renderer> () != null) {
							for (int j = 0; j < AI.Obj.GetComponent<Renderer> ().materials.Length; j++) {
								AI.Obj.GetComponent<Renderer> ().materials [j].SetColor (AI.AlphaColours [j], new Color (1, 1, 1, AI.Amount));
							}
						}
					} catch {
						// Destroyed
						AllItems.RemoveAt (ActiveItems [i]);
						for (int j = 0; j < ActiveItems.Count; j++) {
							if (ActiveItems [j] > ActiveItems [i]) {
								ActiveItems [j]--;
							}
						}
						ActiveItems.RemoveAt (i);
						ActiveListChanged = true;
						continue;
					}
				}

				// While cancelling, a record that has finished fading back in is deleted rather
				// than kept, with the same index shift applied.
				if (Cancelling)
				{
					if (AI.Amount == 1f)
					{
						AllItems.RemoveAt (ActiveItems [i]);
						for (int j = 0; j < ActiveItems.Count; j++) {
							if (ActiveItems [j] > ActiveItems [i]) {
								ActiveItems [j]--;
							}
						}
					}
				}
				ActiveItems.RemoveAt (i);
				ActiveListChanged = true;
			} else {
				// SmoothStep eases alpha from Initial to Amount by elapsed seconds. For example,
				// when fading from 1 to 0, after 0.25 s the eased fraction is 0.0625 × 2.5 =
				// 0.15625, giving alpha 0.84375; after 0.5 s the alpha is 0.5.
				T = Mathf.SmoothStep (AI.Initial, AI.Amount, T);
				try {
				if (AI.Obj.GetComponent<Renderer> () != null) {
					for (int j = 0; j < AI.Obj.GetComponent<Renderer> ().materials.Length; j++) {
						AI.Obj.GetComponent<Renderer> ().materials [j].SetColor (AI.AlphaColours [j], new Color (1, 1, 1, T));
					}
				}
				} catch {
					// Ignore
				}
			}
		}


		// A cancel counts as complete only once every record has been removed, and only then are
		// Exceptions cleared.
		if (Cancelling == true) {
			if (AllItems.Count == 0) {
				Cancelling = false;
				Exceptions.Clear ();
			}
		}
		if (ActiveListChanged == true) {
			Debug.Log ("Active List Changed By Update Process...");
			ActiveListChanged = false;
			DebugList ();
		}
	}
	/// <summary>
	/// Logs each active record's primary ID and object name. It reports a target of 1 as fading in
	/// and any other target as fading out.
	/// </summary>
	void DebugList()
	{
		StringBuilder M = new StringBuilder ();
		foreach (int i in ActiveItems) {
			try {
				Identity I = AllItems [i].Obj.GetComponent<Identity> ();
				string ID = GetPrimaryID (AllItems [i].Obj);
				string Message = ID+" " + AllItems [i].Obj.name;
				M.Append (Message);
				if (AllItems [i].Amount == 1f) {
					M.Append (" is Fading In\r\n");
				} else {
					M.Append (" is Fading Out\r\n");
				}
			} catch {
			}
		}
		Debug.LogWarning (M.ToString ());
	}
	void DebugMessage()
	{
		string Message = "--------------------------------------\r\n";
		foreach (int i in ActiveItems) {
			Message += AllItems [i].Obj.name + "=" + AllItems [i].Amount+"\r\n";
		}
		Debug.Log (Message);
	}
	/// <summary>
	/// Brings G back to full visibility. A tracked object is re-enabled and, unless it already
	/// targets 1, restarted from its current target toward 1. An untracked object that is hidden or
	/// inactive is re-enabled, given a record through FadeItem, and then set to fade from 0 to 1.
	/// </summary>
	public void UnFadeItem(GameObject G, bool Children = true)
	{
		Debug.Log ("UNFading "+G.name);
		for (int i = 0; i < AllItems.Count; i++) {
			if (AllItems [i].Obj == G) {
				if (AllItems [i].Obj.GetComponent<Renderer> () != null) {
					AllItems [i].Obj.GetComponent<Renderer> ().enabled = true;
				}
				if (AllItems [i].Obj.active == false) {
					AllItems [i].Obj.active = true;
				}
				if (AllItems [i].Obj.GetComponent<Collider> () != null) {
					AllItems [i].Obj.GetComponent<Collider> ().enabled = true;
				}
				if (AllItems [i].Amount != 1f) {
					AllItems [i].Initial = AllItems [i].Amount;
					AllItems [i].Amount = 1;
					AllItems [i].Timestamp = Time.time;
					if (AllItems [i].Amount != AllItems [i].Initial) {
						ActiveItems.Add (i);
						ActiveListChanged = true;
					}
				}
				return;
			}
		}
		bool RendDisabled = false;
		bool ObjDisabled = false;
		bool NeedFade = false;
		if (G.GetComponent<Renderer> () != null) {
			if (G.GetComponent<Renderer> ().enabled == false) {
				G.GetComponent<Renderer> ().enabled = true;
				NeedFade = true;
				RendDisabled = true;
			}
		}
		if (G.activeSelf == false) {
			G.SetActive (true);
			NeedFade = true;
			RendDisabled = false;
		}
		if (G.GetComponent<Collider> () != null) {
			G.GetComponent<Collider> ().enabled = true;
		}
		if (NeedFade == true) {
			// FadeItem appends G's own record before recursing into children, so the record at the
			// old Count is G's. The Index check covers FadeItem returning early for an object
			// without a Renderer.
			int Index = AllItems.Count;
			FadeItem (G, 0, Children);
			if (Index < AllItems.Count) {
				AllItems [Index].Amount = 1;
				AllItems [Index].Initial = 0;
				AllItems [Index].RendererDisabled = RendDisabled;
				AllItems [Index].ObjectDisabled = ObjDisabled;
			}
		}
	}
	/// <summary>
	/// Fades every active scene object to DefaultAlpha, one object at a time without recursing;
	/// FindObjectsOfType does not return inactive objects. Objects that are excepted, on SafeLayer,
	/// or carrying a Light are skipped. When records already exist, tracked objects are left as
	/// they are. Afterwards, the main camera's skybox is hidden.
	/// </summary>
	public void AllBut()
	{
		bool Limit = false;
		if (AllItems.Count > 0) {
			Limit = true;
		}
		UnityEngine.Object[] AllGameObjects = FindObjectsOfType (typeof(GameObject));
		foreach (GameObject G in AllGameObjects) {
			if (!Exceptions.Contains (G)) {
				if (G.layer != SafeLayer) {
					if (Limit)
					{
						bool Found = false;
						foreach (FadedItem FA in AllItems)
						{
							if (FA.Obj == G)
							{
								Found = true;
								break;
							}
						}
						if (Found)
						{
							continue;
						}
					}
					if (G.GetComponent<Light>() == null) {
						FadeItem (G, DefaultAlpha, false);
					}
				}
			}
		}
		DisabledSkybox = false;
		Skybox K = Camera.main.GetComponent<Skybox>();
		if (K != null)
		{
			DisabledSkybox = true;
			K.enabled = false;
		}
	}
	/// <summary>
	/// Turns every record back toward full visibility from its current target and queues it. It
	/// re-enables the renderers and objects this system hid, along with all colliders. It then
	/// restores the skybox if AllBut hid it, and sets Cancelling so Update deletes records as they
	/// finish.
	/// </summary>
	public void Cancel()
	{
		for (int i = 0; i < AllItems.Count; i++) {
			try
			{
				AllItems [i].Initial = AllItems [i].Amount;
				AllItems [i].Amount = 1;
				AllItems [i].Timestamp = Time.time;
				if (AllItems [i].Obj.GetComponent<Renderer> () != null && AllItems [i].RendererDisabled) {
					AllItems [i].Obj.GetComponent<Renderer> ().enabled = true;
				}
				if (AllItems [i].Obj.activeSelf  == false && AllItems [i].ObjectDisabled) {
					AllItems [i].Obj.SetActive (true);
				}
				if (AllItems [i].Obj.GetComponent<Collider> () != null) {
					AllItems [i].Obj.GetComponent<Collider> ().enabled = true;
				}
				ActiveListChanged = true;
			}
			catch
			{
			}
			// Even when touching the object throws, the index is still queued, so Update's catch
			// path can remove the record.
			if (ActiveItems.Contains (i) == false) {
				ActiveItems.Add (i);
				ActiveListChanged = true;
			}
		}
		if (DisabledSkybox)
		{
			Skybox K = Camera.main.GetComponent<Skybox>();
			if (K != null)
			{
				K.enabled = true;
			}
			DisabledSkybox = false;
		}
		Cancelling = true;
	}
	/// <summary>
	/// Moves every active record's start two seconds into the past, so the next Update jumps each
	/// one straight to its final state.
	/// </summary>
	public void Commit()
	{
		foreach (int i in ActiveItems) {
			AllItems [i].Timestamp = Time.time-2;
		}
	}

	/// <summary>
	/// Fades G toward alpha Amount over one second, along with its descendants when Children is
	/// true; deeper levels always recurse. An object without a Renderer is ignored, and so are its
	/// children.
	/// </summary>
	public void FadeItem(GameObject G, float Amount, bool Children = true)
	{
		if (G.GetComponent<Renderer> () == null) {
			return;
		}
		int i = 0;
		foreach (FadedItem FI in AllItems) {
			if (G == FI.Obj)
			{
				// A record targeting 1 has had its original shaders restored by Update, so the
				// alpha shaders must be swapped in again before fading.
				if (FI.Amount == 1)
				{
					FI.Timestamp = Time.time;
					FI.Amount = Amount;
					if (ActiveItems.Contains (i) == false) {
						ActiveItems.Add (i);
						ActiveListChanged = true;
					}
					if (G.GetComponent<Renderer> () != null) {
						for (int j = 0; j < G.GetComponent<Renderer> ().materials.Length; j++) {
							bool Found = false;
							foreach (ShaderSwapOld SS in Swapping) {
								if (SS.OriginalShaderName == FI.Shaders [j].name) {
									G.GetComponent<Renderer> ().materials [j].shader = SS.TargetShader;
									Found = true;
									break;
								}
							}
							if (Found == false) {
								G.GetComponent<Renderer> ().materials [j].shader = DefaultShader;
							}
						}
					}
				}
				else if (FI.Amount != Amount)
				{
					// A record already fading elsewhere is only retargeted and its timer
					// restarted. A renderer that Update hid after a full fade-out is switched back
					// on.
					Renderer R = FI.Obj.GetComponent<Renderer> ();
					if (R != null)
					{
						if (R.enabled == false)
						{
							R.enabled = true;
						}
					}
					FI.Timestamp = Time.time;
					FI.Amount = Amount;
					if (ActiveItems.Contains (i) == false) {
						ActiveItems.Add (i);
						ActiveListChanged = true;
					}
				}
				if (Children) {
					int ChildCount = G.transform.childCount;
					for (int j = 0; j < ChildCount; j++) {
						FadeItem (G.transform.GetChild (j).gameObject, Amount);
					}
				}
				return;
			}
			i++;
		}
		// For an untracked object, the original shaders and colours are captured before swapping,
		// so a later fade back in can restore them. A disabled renderer starts from alpha 0 and is
		// enabled so it can fade in.
		FadedItem NI = new FadedItem ();
		NI.Obj = G;
		NI.Amount = Amount;
		NI.Timestamp = Time.time;
		NI.Initial = 1;
		if (G.GetComponent<Renderer> () != null) {
			if (G.GetComponent<Renderer> ().enabled == false) {
				NI.Initial = 0;
				G.GetComponent<Renderer> ().enabled = true;
			}
			NI.Shaders = new Shader[G.GetComponent<Renderer> ().materials.Length];
			NI.InitialColours = new Color[G.GetComponent<Renderer> ().materials.Length];
			NI.AlphaColours = new string[G.GetComponent<Renderer> ().materials.Length];

			for (int j = 0; j < G.GetComponent<Renderer> ().materials.Length; j++) {
				NI.Shaders [j] = G.GetComponent<Renderer> ().materials [j].shader;
				bool Found = false;
				foreach (ShaderSwapOld SS in Swapping) {
					if (SS.OriginalShaderName == NI.Shaders [j].name) {
						G.GetComponent<Renderer> ().materials [j].shader = SS.TargetShader;
						NI.AlphaColours [j] = SS.AlphaColour;
						NI.InitialColours [j] = G.GetComponent<Renderer> ().materials [j].GetColor (NI.AlphaColours [j]);
						Found = true;
						break;
					}
				}
				if (Found == false) {
					G.GetComponent<Renderer> ().materials [j].shader = DefaultShader;
					NI.AlphaColours [j] = DefaultAlphaColour;
					NI.InitialColours [j] = G.GetComponent<Renderer> ().materials [j].GetColor (NI.AlphaColours [j]);
				}
			}
		}
		AllItems.Add (NI);
		ActiveItems.Add (AllItems.Count - 1);
		ActiveListChanged = true;
		if (Children) {
			int ChildCount = G.transform.childCount;
			for (int j = 0; j < ChildCount; j++) {
				FadeItem (G.transform.GetChild (j).gameObject, Amount);
			}
		}
		// Fading G cancels an earlier exception for it; only the first matching entry is removed.
		for (int i2 = 0; i2<Exceptions.Count;i2++)
		{
			if (Exceptions [i2] == G)
			{
				Exceptions.RemoveAt (i2);
				break;
			}
		}
	}

}
