/*
 * Shows and hides every object tagged Indicator, with all its descendants, through a key toggle or
 * the static On/Off calls on the DataCore object's component. Start records each descendant
 * renderer's _MainColor alpha, and later alpha changes scale those recorded values instead of
 * replacing them. Update acts only when Visible differs from the last applied value. Separately,
 * it runs a one-shot fade timer that ends by applying full or zero alpha and then drops the timer.
 */
using UnityEngine;
using System.Collections.Generic;

public class IndicatorVis : MonoBehaviour {
    /// <summary>
    /// Holds an object whose material has _MainColor, with that color's alpha as found at Start, so
    /// fades can scale back to the authored value.
    /// </summary>
    private struct IndicatorBackup {
	public GameObject GO;
	public float Amount;
    }

    public KeyCode IndicatorToggle = KeyCode.LeftShift;
    
    public bool Visible = false;
    private GameObject[] OriginalList;
    /// <summary>
    /// Holds the visibility last applied to the objects; Update compares Visible against it, so
    /// each change is applied once.
    /// </summary>
    private bool LastVis = true;
    private LinearTimer Tmr;
    private List<IndicatorBackup> Backups;
    
    /// <summary>
    /// Off and On expect DataCore to carry this component, while IsVisible checks for it and
    /// returns false when it is missing.
    /// </summary>
    public static void Off() {
	DataCore.GetCore().GetComponent<IndicatorVis>().Visible = false;
    }

    public static void On() {
	DataCore.GetCore().GetComponent<IndicatorVis>().Visible = true;
    }

    public static bool IsVisible() {
	IndicatorVis V = DataCore.GetCore().GetComponent<IndicatorVis>();
	if (V == null) {
	    return false;
	}
	return V.Visible;
    }
    
    private void Start() {
	Backups = new List<IndicatorBackup>();
	Tmr = new LinearTimer(1);
	
	  // A lookup exception is swallowed, leaving OriginalList null, so Start returns without
	  // recording alphas or setting activity.
	  try { OriginalList = GameObject.FindGameObjectsWithTag("Indicator"); } catch { }

	if (OriginalList == null) {
	    return;
	}

	LastVis = Visible;
	
	// Alphas are recorded in a pass of their own, before any object is deactivated.
	foreach (GameObject GO in OriginalList) {
	    GetAlpha(GO);
	}
	foreach (GameObject GO in OriginalList) {
	    SetActive(GO, Visible);
	}
    }


    
    private void Update() {
	if (Input.GetKeyDown(IndicatorToggle)) {
	    Visible = !Visible;
	}
	if (Visible != LastVis) {
	    LastVis = Visible;
	    if (!Visible) {
		SetAlphas(0.0f);

		if (OriginalList != null) {
		    foreach (GameObject GO in OriginalList) {
			SetActive(GO, false);
		    }
		}
	    } else {
		SetAlphas(1.0f);
		if (OriginalList != null) {
		    foreach (GameObject GO in OriginalList) {
			SetActive(GO, true);
		    }
		}
	    }
	}
	// Once the timer reaches high or low it is set to null and this block stops running; reaching
	// low also deactivates the tagged objects.
	if (Tmr != null) {
	    Tmr.Update();
	    if (Tmr.State == Timer.TimerState.high) {
		SetAlphas(1.0f);
		Tmr = null;
	    } else if (Tmr.State == Timer.TimerState.low) {
		SetAlphas(0.0f);
		foreach (GameObject GO in OriginalList) {
			SetActive(GO, false);
		}

		Tmr = null;
	    } else if (Tmr.State == Timer.TimerState.rising || Tmr.State == Timer.TimerState.falling) {
		SetAlphas(Tmr.Percentage);
	    }

	}
    }



    /// <summary>
    /// Sets each alpha to its recorded alpha times Alph, e.g. recorded 0.8 with Alph 0.5 gives 0.4;
    /// 0 hides and 1 restores the recorded value.
    /// </summary>
    private void SetAlphas(float Alph) {
	foreach (IndicatorBackup B in Backups) {
	    if (B.GO.GetComponent<Renderer>().material.HasProperty("_MainColor")) {
		Color RGBA = B.GO.GetComponent<Renderer>().material.GetColor("_MainColor");
		B.GO.GetComponent<Renderer>().material.SetColor("_MainColor", new Color(RGBA.r, RGBA.g, RGBA.b, B.Amount*Alph));
	    }
	}
    }



    /// <summary>
    /// Walks the tree depth-first and records an object only if its renderer's material has
    /// _MainColor, but always visits its children.
    /// </summary>
    private void GetAlpha(GameObject GO) {
	if (GO.GetComponent<Renderer>() != null && GO.GetComponent<Renderer>().material.HasProperty("_MainColor")) {
	    Color RGBA = GO.GetComponent<Renderer>().material.GetColor("_MainColor");
	    IndicatorBackup IB;

	    IB.GO = GO;
	    IB.Amount = RGBA.a;

	    Backups.Add(IB);
	}
	
	for (int x=0;x<GO.transform.childCount;x++) {
	    GetAlpha(GO.transform.GetChild(x).gameObject);
	}
    }
    private void SetAlpha(GameObject GO, float Alph) {
	if (GO.GetComponent<Renderer>() != null) {
	    Color RGBA = GO.GetComponent<Renderer>().material.GetColor("_MainColor");
	    GO.GetComponent<Renderer>().material.SetColor("_MainColor", new Color(RGBA.r, RGBA.g, RGBA.b, Alph));
	}
	for (int x=0;x<GO.transform.childCount;x++) {
	    SetAlpha(GO.transform.GetChild(x).gameObject, Alph);
	}
    }
    /// <summary>
    /// Switches children before their parent, recursively through the whole tree.
    /// </summary>
    private void SetActive(GameObject GO, bool Act) {
	for (int x=0;x<GO.transform.childCount;x++) {
	    SetActive(GO.transform.GetChild(x).gameObject, Act);
	}
	
	GO.active = Act;
    }

    
}
