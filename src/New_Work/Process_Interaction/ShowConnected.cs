/*
 * Toggles a view of the objects this one is connected to. Display flips Active. Turning it on
 * records the original materials of each connection target and of this object (or of all its
 * siblings with KeepSiblings), and sets up the scene's DisplayModeBase when OtherObjectMaterial is
 * assigned. Turning it off clears the labels and resets that mode. The material changes wait:
 * Update polls the captured DisplayModeBase until it stops transitioning, then applies or removes
 * the vision once and drops the reference. While active, OnGUI labels the isolation points, and E,
 * Escape or the escapable stack toggles the view off.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShowConnected : Interaction, EscapableAction
{
	List<IsolationPointInfo> IPO = new List<IsolationPointInfo>();

	/// <summary>
	/// Original material arrays recorded by Backup, one entry per renderer visited; Restore looks
	/// entries up by object.
	/// </summary>
	List<MaterialSwap> SwapItems = new List<MaterialSwap>();
    public Material OtherObjectMaterial;
    public bool KeepSiblings;
    public Texture2D KeyboardOverlay;
    public Texture2D TouchOverlay;
    public GUISkin Skin;
	public Texture2D DetailPointer;

	bool Active =false;
	bool DoubleTapAvoid = false;

	public override void Interact(Interactor I)
	{
		Display();
	}

	DisplayModeBase Monitor;

	/// <summary>
	/// Not ready while a captured display mode is still transitioning, so the view can't be toggled
	/// mid-change.
	/// </summary>
	public override bool isReady()
	{
		if (Monitor != null)
		{
			return ! Monitor.Transitioning;
		}
		return true;
	}

	/// <summary>
	/// Records the materials of G and of every descendant that has a Renderer.
	/// </summary>
	void Backup(GameObject G)
	{
		if (G.GetComponent<Renderer>() != null)
		{
            SwapItems.Add(new MaterialSwap(G));
        }
		for(int i=0;i<G.transform.childCount;i++)
		{
			Backup (G.transform.GetChild (i).gameObject);
		}
	}

	/// <summary>
	/// Puts back the recorded materials of G and its descendants; objects with no entry are left
	/// unchanged.
	/// </summary>
	void Restore(GameObject G)
	{
        for (int l = 0; l < SwapItems.Count; l++)
        {
            if (SwapItems[l].GO == G)
            {
                G.GetComponent<Renderer>().materials = SwapItems[l].Normal;
            }
        }
        for (int i=0;i<G.transform.childCount;i++)
		{
			Restore (G.transform.GetChild (i).gameObject);
		}
	}

    /// <summary>
    /// Fills every material slot of each renderer under G with M, keeping the slot count, so a
    /// renderer with three slots gets three copies of M.
    /// </summary>
    void Swap(GameObject G, Material M)
    {
        if (G.GetComponent<Renderer>() != null)
        {
            Material[] M2 = new Material[G.GetComponent<Renderer>().materials.Length];

            for (int l=0;l<M2.Length;l++)
            {
                M2[l] = M;
            }

            G.GetComponent<Renderer>().materials = M2;
        }
        for (int i = 0; i < G.transform.childCount; i++)
        {
            Swap(G.transform.GetChild(i).gameObject, M);
        }
    }

    /// <summary>
    /// Runs the deferred step once: when Monitor is set and has stopped transitioning, it acts on
    /// the current Active state and clears Monitor so the step is not repeated.
    /// </summary>
    void Update()
	{
		if (Monitor != null)
		{
			if (Monitor.Transitioning == false)
			{
				if (Active)
				{
					ApplyVision();
				}
				else
				{
					RemoveVision ();
				}
				Monitor = null;
			}
		}
	}

	void OnGUI()
	{
		if (Active)
		{
			DoubleTapAvoid = false;
			// E or Escape calls Display, which switches the view off because Active is true here.
			if (Input.GetKeyDown (KeyCode.E) && (DoubleTapAvoid == false) || (Input.GetKeyDown(KeyCode.Escape)))
			{
				/// Cancel the effect
				///
				DoubleTapAvoid = true;
				Display();
			}
			if (Skin != null)
			{
				GUI.skin = Skin;
			}

			for (int i = 0; i < IPO.Count; i++)
			{
				Vector3 ScreenAtLocation = Camera.main.WorldToScreenPoint (IPO [i].Target.transform.position);
                if (ScreenAtLocation.x > 0 && ScreenAtLocation.x < Screen.width && ScreenAtLocation.y > 0 && ScreenAtLocation.y < Screen.height && ScreenAtLocation.z > 0)
                {
                    GUI.color = Color.black;
                    Vector2 Vs = GUI.skin.GetStyle("IsolationPoint").CalcSize(new GUIContent(IPO[i].Name));

                    GUI.Label(new Rect(ScreenAtLocation.x - Vs.x / 2, Screen.height - (ScreenAtLocation.y + 20f + Vs.y), Vs.x, Vs.y), IPO[i].Name, GUI.skin.GetStyle("IsolationPoint"));
                    // A 30×20 pointer is drawn just below the label, centred on the point.
                    GUI.DrawTexture(new Rect(ScreenAtLocation.x - 15, Screen.height - (ScreenAtLocation.y + 20f), 30, 20), DetailPointer);
                }
			}
		}
	}
	
	/// <summary>
	/// Restores this object (or every sibling) first, then recolours each feed and isolation-point
	/// target with that connection's ActiveMaterial and restores each feed-into target to its
	/// original materials; isolation points are also queued for labels.
	/// </summary>
	private void ApplyVision()
	{
		ConnectedTo[] CTs = gameObject.GetComponents<ConnectedTo> ();

		if (KeepSiblings) {
			if (transform.parent != null) {
				for (int Child = 0; Child < transform.parent.childCount; Child++) {
					Restore (transform.parent.GetChild (Child).gameObject);
				}
			}
		} else {
			Restore (gameObject);
		}

		foreach (ConnectedTo C in CTs) {
			if (C.CType == ConnectedTo.ConnectionType.feed) {
				Swap (C.To, C.ActiveMaterial);
			}
			if (C.CType == ConnectedTo.ConnectionType.isolationpoint) {
				/// Show isolation point.
				///

				IPO.Add (new IsolationPointInfo (C.Name, C.To));
				Swap (C.To, C.ActiveMaterial);
			}
			if (C.CType == ConnectedTo.ConnectionType.feedinto)
			{
				Restore (C.To);
			}
		}
	}

	/// <summary>
	/// Resets the display mode again once it has finished transitioning, but only when
	/// OtherObjectMaterial is assigned.
	/// </summary>
	private void RemoveVision()
	{
        if (OtherObjectMaterial != null)
        {
            /// remove the lighting environment
            ///

            DisplayModeBase Dmc = DataCore.GetCore().GetComponent<DisplayModeBase>();

            if (Dmc != null)
            {
                Dmc.ResetEverything();
            }
        }
    }

	void Display()
	{		
		// Capturing the display mode here is what lets Update wait for its transition before
		// touching materials.
		Monitor = DataCore.GetCore().GetComponent<DisplayModeBase> ();
		
		if (Active)
		{
			/// Cancel the display mode.
			///

			Active = false;
			IPO.Clear ();

            if (OtherObjectMaterial != null)
            {
                Monitor.ResetEverything();
            }

			Name = "Show Connections";
			Escapable.RemoveEscapable (this);
		}
		else
		{			
			Active = true;

			// Backups have to be taken before SetEverything and before ApplyVision, so that
			// Restore has originals to return to.
			ConnectedTo[] CTs = gameObject.GetComponents<ConnectedTo> ();

			foreach (ConnectedTo C in CTs) {
				Backup (C.To);
			}

			if (KeepSiblings) {
				if (transform.parent != null) {
					for (int Child = 0; Child < transform.parent.childCount; Child++) {
						Backup (transform.parent.GetChild (Child).gameObject);
					}
				}
			}
			else
			{
				Backup (gameObject);
			}

            if (OtherObjectMaterial != null)
            {
                /// Set up the lighting environment
                ///

                Identity IDT = gameObject.GetComponent<Identity>();

                string N = gameObject.name;

                if (IDT != null)
                {
                    N = IDT.Name;
                }

                // The title uses the Identity name when there is one, and otherwise the object
                // name.
                Monitor.SetEverything("View Connections To " + N);
            }

			Name = "Hide Connections";
			Escapable.AddEscapable (this, true);
		}
	}

	/// <summary>
	/// Called through the escapable stack; it only acts while the view is on, turning it off and
	/// removing this entry.
	/// </summary>
	public void Escaped()
	{
		if (Active)
		{
			Display();
			Escapable.RemoveEscapable(this);
		}
	}

	class MaterialSwap
    {
        public GameObject GO;
        public Material[] Normal;

        public MaterialSwap(GameObject G)
        {
            GO = G;
            Normal = G.GetComponent<Renderer>().materials;
        }
    }

    class IsolationPointInfo
	{
		public string Name;
		public GameObject Target;

		public IsolationPointInfo(string N,GameObject T)
		{
			Name = N;
			Target = T;
		}
	}
}
