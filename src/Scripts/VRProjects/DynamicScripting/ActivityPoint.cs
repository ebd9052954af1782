/*
 * Watches a shared property named PropName and shows Text through the main camera's
 * ActivityDisplay when the property's numeric value meets the trigger. Start registers through
 * InteractionSystem and may begin active. PropertyUpdated tests again on each change and shows the
 * display only on a move into the active state. It then stores the value as Last for the next GoUp
 * or GoDown check.
 */
using UnityEngine;

public class ActivityPoint : MonoBehaviour, ISharedPropertyUser {
    public enum ActionTrigger { EqualToN, NotEqualToN, GoUp, GoDown };
    
    public string Text;
    public ActionTrigger Trigger;
    public float N;
    public string PropName;
    public bool InitiallyActive;
    public Vector3 Offset;
    public GameObject ShowAndAnimate;
    public bool ShowAndAnimateReverse;
    public float Delay = 1.0f;
    
    private SharedProperty Prop;
    private bool Active;
    private bool WasActive;
    private float Last;

    /// <summary>
    /// Every test parses the value as a float. GoUp fires when the change since Last is more than
    /// N, e.g. Last 2, value 5, N 2 gives 3 &gt; 2. A change of exactly N keeps it active only if
    /// it already was.
    /// </summary>
    private bool TestTrigger() {
	if (Trigger == ActionTrigger.EqualToN) {
	    if (float.Parse(Prop.Get(true)) == N) {
		return true;
	    }
	    return false;
	}
	if (Trigger == ActionTrigger.NotEqualToN) {
	    if (float.Parse(Prop.Get(true)) != N) {
		return true;
	    }
	    return false;
	}
	if (Trigger == ActionTrigger.GoUp) {
	    if (float.Parse(Prop.Get(true)) - Last > N) {
		return true;
	    }
	    return float.Parse(Prop.Get(true)) - Last == N && WasActive;
	}
	if (Trigger == ActionTrigger.GoDown) {
	    if (float.Parse(Prop.Get(true)) - Last < N) {
		return true;
	    }
	    return float.Parse(Prop.Get(true)) - Last == N && WasActive;
	}
	
	return false;
    }
    
    private void Start () {
	Prop = InteractionSystem.Depend(gameObject, this, PropName);

	// Starting active also sets WasActive, so the first matching update does not show the display.
	if (InitiallyActive || TestTrigger()) {
	    Active = true;
	    WasActive = true;
	}
    }

    /// <summary>
    /// Clears WasActive on the first frame after deactivation, so the next passing update can show
    /// the display again.
    /// </summary>
    void Update () {
	if (Active) {
	    if (!WasActive) {
		WasActive = true;
		Debug.Log("Activating "+Text+" At "+Time.time);
	    }
	} else {
	    if (WasActive) {
		WasActive = false;
	    }
	}
    }
    public void PropertyUpdated() {
	if (TestTrigger()) {
	    Active = true;
	    if (!WasActive) {
		WasActive = true;

		Camera.main.GetComponent<ActivityDisplay>().Show(Text, gameObject, Offset, this);
	    }
	} else {
	    Active = false;
	}
	// Stored after the test, so each comparison uses the value from the previous update; Last is 0
	// before the first update.
	Last = float.Parse(Prop.Value);
    }
    
}
