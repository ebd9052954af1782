/*
 * Keeps a list of screen-space markers that follow scene objects. The static Register methods
 * clone a template RectTransform into Overlay and record the marker's object and style. They then
 * call Add, which places the marker straight away. Update then runs every frame to reposition each
 * marker and to hide it when its object is behind the camera or its MeshRenderer is disabled.
 * Update also refreshes text bound to a SharedVariable and destroys timed markers once they
 * expire. The static calls reach the component through Instance, which is set in Start, or through
 * Camera.main or VRCameraState.ActiveCam.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class PointerOverlayUI : MonoBehaviour
{
	public RectTransform Overlay;
	public RectTransform AlertPointer;
	public RectTransform ValuePointer;
	public RectTransform RingPointer;
	public RectTransform ChangePointer;
	/// <summary>
	/// Alarms affects only alert-style markers in Update. "never" and "nearbyonly" hide every
	/// alert. "normalonly" hides them while the display mode name is neither empty nor "None".
	/// </summary>
	public AlarmMode Alarms = AlarmMode.always;

	public enum AlarmMode
	{
		always,
		never,
		normalonly,
		nearbyonly
	}

	public static PointerOverlayUI Instance;


    public class PointerDetail
    {
        public enum PointerStyle
        {
            alert,
            value,
            activity,
            change
        }

        public GameObject G;
        public MeshRenderer ParentRenderer;
        public PointerStyle Style = PointerStyle.alert;
        public RectTransform Item;
        /// <summary>
        /// A value of -1 means the marker never expires. Any other value is the absolute Time.time
        /// after which Update destroys the marker.
        /// </summary>
        public float Timing = -1f;
        /// <summary>
        /// When Prop is set, Update rewrites every Text not named "Heading" each frame.
        /// </summary>
        public SharedVariable Prop;
        public Text ValueText;
    }

    /// <summary>
    /// HighValue and LowValue are the ring markers last shown in red and in blue. RegisterRingData
    /// replaces the previous one of the same side.
    /// </summary>
    public PointerDetail HighValue;
    public PointerDetail LowValue;
    public MeshRenderer HighMR;
    public MeshRenderer LowMR;

    private DisplayModeBase DMB;
    public AudioSource PopSound;
    List<PointerDetail> Items = new List<PointerDetail>();

    /// <summary>
    /// This returns early only if G already has an alert marker. Markers of other styles on the
    /// same object do not block it.
    /// </summary>
    public static void RegisterAlert(GameObject G)
    {
        if (Instance == null) { return; }

        foreach (PointerDetail D in Instance.Items)
        {
            if (D.G == G)
            {
                if (D.Style == PointerDetail.PointerStyle.alert)
                {
                    return;
                }
            }
        }

        PointerDetail NewItem = new PointerDetail();
        NewItem.G = G;
        NewItem.Style = PointerDetail.PointerStyle.alert;
        NewItem.Item = GameObject.Instantiate(Instance.AlertPointer.gameObject).GetComponent<RectTransform>();
        NewItem.Item.transform.SetParent(Instance.Overlay, false);
        NewItem.Item.gameObject.SetActive(true);
        Instance.Add(NewItem);
    }
    /// <summary>
    /// Add falls back to Camera.main and Update falls back to VRCameraState.ActiveCam. Whichever
    /// runs first while C is null sets it, and C is then kept.
    /// </summary>
    Camera C;

    /// <summary>
    /// Remove matches on object and style, so every value-style marker on each stored ring object
    /// is removed, not just the ring itself.
    /// </summary>
    public static void UnregisterBoth()
    {
        if (Instance == null) { return; }
        if (Instance.HighValue != null) { Instance.Remove(Instance.HighValue.G, Instance.HighValue.Style); }
        if (Instance.LowValue != null) { Instance.Remove(Instance.LowValue.G, Instance.LowValue.Style); }
    }

    public static void UnregisterHighLow(bool High = true)
    {
        if (Instance == null) { return; }
        if (High)
        {
            if (Instance.HighValue != null) { Instance.Remove(Instance.HighValue.G, Instance.HighValue.Style); }
           
        }
        else
        {
            if (Instance.LowValue != null) { Instance.Remove(Instance.LowValue.G, Instance.LowValue.Style); }
        }
        
    }

    /// <summary>
    /// Matches a marker of any style.
    /// </summary>
    public static bool OverlayExists(GameObject Gx)
    {
        if (Instance == null) { return false; }
        return Instance.Items.Find(x=>x.G == Gx) != null;
    }

	/// <summary>
	/// Uses the component on Camera.main rather than Instance. If G already has a value-style
	/// marker from any Register method, that marker is returned unchanged. Only its ValueText is
	/// updated, and only if ValueText is set. HighValue and LowValue are left alone in that case.
	/// </summary>
	public static GameObject RegisterRingData(GameObject G, string Name, string Value, bool High = true, bool Indicators = false)
	{
		if (G == null) { return null; }
		PointerOverlayUI p = Camera.main.gameObject.GetComponent<PointerOverlayUI>();

		if (G == null)
		{
			Debug.LogError("Ring Object Is Null!");
			return null;
		}

		if (p == null) { return null; }
		foreach (PointerDetail D in p.Items)
		{
			if (D.G == G)
			{
				if (D.Style == PointerDetail.PointerStyle.value)
				{
					if (D.ValueText != null)
					{
						if (D.ValueText.text != Value)
						{
							D.ValueText.text = Value;
						}
					}
					return D.Item.gameObject;
				}

			}
		}

        // Removes the previous ring on the same side before creating the new one. Any other
        // value-style marker on that old object goes with it.
        if (High) {if(p.HighValue!=null) { p.Remove(p.HighValue.G, p.HighValue.Style); } } else { if (p.LowValue != null) { p.Remove(p.LowValue.G, p.LowValue.Style); } }

		PointerDetail NewItem = new PointerDetail();
		NewItem.G = G;
		NewItem.Style = PointerDetail.PointerStyle.value;
		NewItem.Item = GameObject.Instantiate(p.RingPointer.gameObject).GetComponent<RectTransform>();
		NewItem.Item.transform.SetParent(p.Overlay, false);
		NewItem.Item.gameObject.SetActive(true);


		// With Indicators, the ring image is hidden and the "Indicator" child is shown. The
		// "Heading" text gets Name, and each other Text gets Value. The last such Text is kept as
		// ValueText so later calls can update it.
		if (Indicators)
		{
			Component[] Texts;
			NewItem.Item.GetComponent<Image>().enabled = false;
			NewItem.Item.Find("Indicator").gameObject.SetActive(true);
			Texts = NewItem.Item.GetComponentsInChildren<Text>();
			foreach (Text T in Texts)
			{
				if (T.gameObject.name == "Heading")
				{
					T.text = Name;
				}
				else
				{
					T.text = Value;
					NewItem.ValueText = T;
				}
			}
		}
		else
		{
			NewItem.Item.GetComponent<Image>().enabled = true;
			NewItem.Item.Find("Indicator").gameObject.SetActive(false);
        }

        // The colour is set even when the Image is disabled, so it shows only in ring mode.
        if (High) {
            p.HighValue = NewItem;
            p.HighMR = G.GetComponentInChildren<MeshRenderer>();
            NewItem.Item.GetComponent<Image>().color = Color.red;
        } else
        {
            p.LowValue = NewItem;
            p.LowMR = G.GetComponentInChildren<MeshRenderer>();
            NewItem.Item.GetComponent<Image>().color = Color.blue;
        }

		p.Add(NewItem);
		return NewItem.Item.gameObject;
    }

	/// <summary>
	/// Requires Instance to be set. The marker has no Timing, so it stays until it is removed.
	/// </summary>
	public static void RegisterData(GameObject G, string Name, string Value)
	{
		PointerOverlayUI p = Instance;
		foreach (PointerDetail D in p.Items)
		{
			if (D.G == G)
			{
				if (D.Style == PointerDetail.PointerStyle.value)
				{
					return;
				}
			}
		}

		PointerDetail NewItem = new PointerDetail();
		NewItem.G = G;
		NewItem.Style = PointerDetail.PointerStyle.value;
		NewItem.Item = GameObject.Instantiate(p.ValuePointer.gameObject).GetComponent<RectTransform>();
		NewItem.Item.transform.SetParent(p.Overlay, false);
		NewItem.Item.gameObject.SetActive(true);
		Component[] Texts = NewItem.Item.GetComponentsInChildren<Text>();
		foreach (Text T in Texts)
		{
			if (T.gameObject.name == "Heading")
			{
				T.text = Name;
			}
			else
			{
				T.text = Value;
			}
		}

		p.Add(NewItem);
	}

	/// <summary>
	/// With the default Timing at Time.time 10, Timing becomes 14, and Update destroys the marker
	/// on the first frame after 14. Its text follows V every frame until then.
	/// </summary>
	public static void RegisterValue(GameObject G, string Name, SharedVariable V, float Timing = 4f)
	{
		PointerOverlayUI p = Instance;
		foreach (PointerDetail D in p.Items)
		{
			if (D.G == G)
			{
				if (D.Style == PointerDetail.PointerStyle.value)
				{
					return;
				}
			}
		}

		PointerDetail NewItem = new PointerDetail();
		NewItem.G = G;
		NewItem.Style = PointerDetail.PointerStyle.value;
		NewItem.Item = GameObject.Instantiate(p.ValuePointer.gameObject).GetComponent<RectTransform>();
		NewItem.Item.transform.SetParent(p.Overlay, false);
		NewItem.Item.gameObject.SetActive(true);
		NewItem.Prop = V;
		NewItem.Timing = Time.time + Timing;

		Component[] Texts = NewItem.Item.GetComponentsInChildren<Text>();
		foreach (Text T in Texts)
		{
			if (T.gameObject.name == "Heading")
			{
				T.text = Name;
			}
			else
			{
				T.text = V.AsString();
			}
		}

		p.Add(NewItem);
	}

	/// <summary>
	/// Content must not be empty. Its first character is a flag that is always stripped. "U5" gives
	/// "5" marked "up", "D5" gives "5" marked "down", and "X5" gives "5" marked "change".
	/// </summary>
	public static void RegisterEvent(GameObject G, string Title, string Content)
	{
		PointerOverlayUI p = Instance;
		string ct = "change";

		if (Content[0] == 'U') { ct = "up"; }
		if (Content[0] == 'D') { ct = "down"; }

		Content = Content.Substring(1);

		foreach (PointerDetail D in p.Items)
		{
			if (D.G == G)
			{
				if (D.Style == PointerDetail.PointerStyle.change)
				{
					// An existing change popup has its expiry pushed to four seconds from now and
					// gets the change appended, so a run of events keeps a single popup alive.
					D.Timing = Time.time + 4f;
					D.Item.GetComponent<ChangePopup>().AddChange(Content, ct);

					return;
				}
			}
		}

		PointerDetail NewItem = new PointerDetail();
		NewItem.G = G;
		NewItem.Style = PointerDetail.PointerStyle.change;
		NewItem.Item = GameObject.Instantiate(p.ChangePointer.gameObject).GetComponent<RectTransform>();
		NewItem.Item.transform.SetParent(p.Overlay, false);
		NewItem.Item.gameObject.SetActive(true);
		NewItem.Timing = Time.time + 4f;


		// If setting up the popup fails, a warning is logged and the marker is still added.
		ChangePopup CP = NewItem.Item.GetComponentInChildren<ChangePopup>();
		try
		{
			CP.Title.text = Title;
			CP.SetTitle(Title);
			CP.AddChange(Content, ct);
		}
		catch
		{
			Debug.LogWarning("Unable To Set Popup Properties!");
		}
		// The sound plays only if it is not already playing, with a pitch between 1 and 1.2.
		if (p.PopSound != null)
		{
			if (!(p.PopSound.isPlaying))
			{
				p.PopSound.pitch = 1f + (UnityEngine.Random.value * 0.2f);
				p.PopSound.Play();
			}
		}
		p.Add(NewItem);
	}

	/// <summary>
	/// Does nothing unless the VR style is none. Otherwise it removes only value-style markers,
	/// which are the ones from RegisterData, RegisterValue and RegisterRingData. The i-- after
	/// RemoveAt keeps the index on the element that shifted down.
	/// </summary>
	public static void UnregisterAllData()
	{
		if (VRCameraState.Style != VRCameraState.VRStyle.none) {return;}
		PointerOverlayUI p = Camera.main.gameObject.GetComponent<PointerOverlayUI>();
		for (int i = 0; i < p.Items.Count; i++)
		{
			if (p.Items[i].Style == PointerDetail.PointerStyle.value)
			{
				Destroy(p.Items[i].Item.gameObject);
				p.Items.RemoveAt(i);
				i--;
			}

		}
	}

	/// <summary>
	/// Returns the 1-based position of the first marker for G, of any style. A marker at list index
	/// 2 gives 3, and no match gives -1.
	/// </summary>
	public int GetIDFor(GameObject G)
	{
		int index = 0;
		foreach (PointerDetail D in Items) { if (D.G == G) { return index+1; } index++; }
		return -1;
	}

	/// <summary>
	/// Any exception is swallowed, including one from a null ActiveCam.
	/// </summary>
	public static void UnRegister(GameObject G, PointerDetail.PointerStyle St)
	{
		try
		{

			PointerOverlayUI p = VRCameraState.ActiveCam.GetComponent<PointerOverlayUI>();
			if(p==null) { return; }

			p.Remove(G, St);
		} catch { }
	}

	/// <summary>
	/// Empties the list without destroying the marker GameObjects.
	/// </summary>
	public void Clear()
	{
		Items.Clear();
	}

	/// <summary>
	/// The marker is positioned and shown or hidden as soon as it is added, using the same
	/// behind-camera test as Update.
	/// </summary>
	public void Add(PointerDetail P)
	{
		Items.Add(P);
		
		if (C == null) { C = Camera.main; }

		Vector2 ViewportPosition = WorldToCanvasPosition(Overlay, C, P.G.transform.position);
		P.Item.anchoredPosition = ViewportPosition;

		// A negative dot product between the camera's forward vector and the offset to the object
		// means the object lies behind the camera.
		if (Vector3.Dot(C.transform.forward, P.G.transform.position - C.transform.position) < 0)
		{
			P.Item.gameObject.SetActive(false);
		}
		else
		{
			P.Item.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Removes every marker that matches both G and Sty. A null Item is dropped without a Destroy
	/// call.
	/// </summary>
	public void Remove(GameObject G, PointerDetail.PointerStyle Sty)
	{
		for (int i = 0; i < Items.Count; i++)
		{
            if (G == Items[i].G && Sty == Items[i].Style) {
                if (Items[i].Item!=null) { Destroy(Items[i].Item.gameObject); }
                Items.RemoveAt(i);
                i--;
            }
		}
	}

	void Start()
	{
		Instance = this;
	}

	Vector2 WorldToCanvasPosition(RectTransform canvas, Camera camera, Vector3 position)
	{
		//Vector position (percentage from 0 to 1) considering camera size.
		//For example (0,0) is lower left, middle is (0.5,0.5)
		Vector2 temp = camera.WorldToViewportPoint(position);

		//Calculate position considering our percentage, using our canvas size
		//So if canvas size is (1100,500), and percentage is (0.5,0.5), current value will be (550,250)
		temp.x *= canvas.sizeDelta.x;
		temp.y *= canvas.sizeDelta.y;

		//The result is ready, but, this result is correct if canvas recttransform pivot is 0,0 - left lower corner.
		//But in reality its middle (0.5,0.5) by default, if it was not, we have to correct our coordinates.
		//So we have to subtract pivot coordinates multiplied by canvas size
		temp.x -= canvas.sizeDelta.x * canvas.pivot.x;
		temp.y -= canvas.sizeDelta.y * canvas.pivot.y;

		return temp;
	}


	/// <summary>
	/// Update runs in two passes. The first matches each marker's visibility to the MeshRenderer on
	/// its object itself, not on its children. The second handles alert suppression, expiry, text
	/// refresh and positioning.
	/// </summary>
	void Update()
	{
		if (C == null) { C = VRCameraState.ActiveCam; }

		bool RenderPointers = true;

		if (Alarms == AlarmMode.never) { RenderPointers = false; }

		if (Alarms == AlarmMode.normalonly)
		{
			if (DMB == null)
			{
				DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
			}

			// DisplayModeBase is looked up once on the DataCore object and then cached.
			if (DMB.ModeName != "" && DMB.ModeName != "None")
			{
				RenderPointers = false;
			}
		}

		if(Alarms == AlarmMode.nearbyonly)
		{
			RenderPointers = false;
		}

		foreach(PointerDetail p0 in Items)
        {
			if (p0.G != null)
			{
				if (p0.ParentRenderer == null) { p0.ParentRenderer = p0.G.GetComponent<MeshRenderer>(); }

				if (p0.ParentRenderer != null) { 
					if (p0.ParentRenderer.enabled && !(p0.Item.gameObject.activeSelf)) 
					{
						// When the renderer comes back, the marker is shown again, except for
						// alerts while they are suppressed.
						if (RenderPointers || p0.Style != PointerDetail.PointerStyle.alert)
						{
							p0.Item.gameObject.SetActive(true);
						}
					}
					if (p0.ParentRenderer.enabled==false && p0.Item.gameObject.activeSelf) { p0.Item.gameObject.SetActive(false);
                    }
                }
			}
		}

		PointerDetail p = null;
		// Walks the list backward so that RemoveAt never skips the next marker.
		for (int i = Items.Count - 1; i >= 0; i--)
		{
			p = Items[i];
			if (p != null)
			{
				// Suppressed alerts are hidden and skip expiry and positioning entirely.
				if (RenderPointers==false && p.Style == PointerDetail.PointerStyle.alert)
				{
					if (p.Item.gameObject.activeSelf)
					{
						p.Item.gameObject.SetActive(false);
					}

					continue;
				}else if (p.Timing != -1f)
				{
					if (p.Timing < Time.time)
					{
						Destroy(p.Item.gameObject);
						Items.RemoveAt(i);
						continue;
					}
				}

				if (p.Prop != null)
				{
					Text[] Texts = p.Item.GetComponentsInChildren<Text>();
					foreach (Text T in Texts)
					{
						if (T.gameObject.name != "Heading")
						{
							T.text = p.Prop.AsString();
						}

					}
				}

				// Exceptions, such as those from a destroyed object, are swallowed and the loop
				// moves on to the next marker.
				try
				{
					Vector2 ViewportPosition = WorldToCanvasPosition(Overlay, C, p.G.transform.position);
					p.Item.anchoredPosition = ViewportPosition;

					if (Vector3.Dot(C.transform.forward, p.G.transform.position - C.transform.position) < 0)
					{
						p.Item.gameObject.SetActive(false);
					}
					else
					{
						// A marker in front of the camera shows only if its object has no
						// MeshRenderer or that renderer is enabled.
						p.Item.gameObject.SetActive(p.ParentRenderer == null || p.ParentRenderer.enabled);
					}
				}
				catch { }

			}
		}
	}

	/// <summary>
	/// G is a marker's UI object. The first matching marker is mapped back to its scene object,
	/// which is passed to scriptperspective.Standalone with "auto" and then to VEMouseUI.Interact.
	/// </summary>
	public void InteractWith(GameObject G)
	{
		foreach (PointerDetail p in Items)
		{
			if (p.Item.gameObject == G)
			{
				scriptperspective.Standalone(p.G, "auto");
				VEMouseUI.Interact(p.G);
				return;
			}
		}
	}
}
