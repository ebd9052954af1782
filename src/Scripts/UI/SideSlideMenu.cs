/*
 * Draws a panel that slides in from the right edge of the screen, holding a stack of collapsible
 * menu sections, and runs an introduction state that is started by key or from the menu.
 * SlideInTimer is null while the panel is closed; a tab button creates it, OnGUI advances it and
 * maps its smoothed percentage to the panel's x offset, and it is dropped once it falls back to
 * low. Each MenuModule has its own timer that sets how far its body is expanded, and the sections
 * are stacked top to bottom inside a scroll view when their total height exceeds the screen.
 * LateUpdate passes the tab and panel rectangles to ControlSystem.BlockoutRect each frame.
 * IntroDisplay locks control, resets the display mode and registers with Escapable, undoing these
 * when its Sys stops playing or Escaped is called.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class SideSlideMenu : MonoBehaviour
{
    /// <summary>
    /// Set in OnGUI on first use; until then LateUpdate does not block the closed tab.
    /// </summary>
    private CameraAndMovement Cam;
	// Position
	Vector2 ScrollPos = new Vector2(0,0);
	public float ypos = 0;

	public LinearTimer SlideInTimer = null;
	public GUISkin Skin;
	public Texture2D Tab;
	public List<MenuModule> Modules = new List<MenuModule>();
	public int Width = 200;
	public Material NavMaterial;
	public Texture2D BlankTex;

    /// <summary>
    /// Opens with a 0.5 s timer when closed; otherwise reverses direction, opening when low or
    /// falling and closing when rising or high.
    /// </summary>
    public void Toggle()
    {
        if (SlideInTimer == null)
        {
            SlideInTimer = new LinearTimer(0.5f);
            SlideInTimer.Start();
        }
        else
        {
            if (SlideInTimer.State == Timer.TimerState.low || SlideInTimer.State == Timer.TimerState.falling)
                SlideInTimer.Upwards();
            else
                SlideInTimer.Downwards();
        }
    }

    void Start()
    {
        // The order of the modules here is the top-to-bottom order of the sections.
        this.AddModule(new MenuOverview());
        this.AddModule(new MenuView());
        this.AddModule(new MenuSubsystem());
        this.AddModule(new MenuSearch());
        this.AddModule(new MenuControl());
        this.AddModule(new MenuOptions());
    }

    void AddModule(MenuModule Mod)
    {
        Modules.Add(Mod);
        Mod.Parent = this;
    }

    /// <summary>
    /// Needs SlideInTimer to be non-null, which holds only while the panel is open or animating.
    /// </summary>
    public void Hide()
    {
        SlideInTimer.Downwards();
    }

    void Update()
    {
        foreach (MenuModule Mod in Modules)
        {
            Mod.Update();
        }
    }

    void LateUpdate()
    {
        if (SlideInTimer != null)
        {
            // The panel rectangle uses the raw timer percentage and the tab rectangle the smoothed
            // one; at Percentage 0.5 both give an offset of Width/2, for example 100 for Width
            // 200.
            ControlSystem.BlockoutRect(new Rect(Screen.width - Width * SlideInTimer.Percentage, 0, Width + 10, Screen.height));
            float percentage = Mathf.SmoothStep(0, 1, SlideInTimer.Percentage);
            ControlSystem.BlockoutRect(new Rect(Screen.width - Tab.width - (Width * percentage), Screen.height - Tab.height, Tab.width, Tab.height));
        }
        else
        {
            if (Cam == null)
            {
                return;
            }
            ControlSystem.BlockoutRect(new Rect(Screen.width - Tab.width, Screen.height - Tab.height, Tab.width, Tab.height));
        }
    }

    void OnGUI()
    {
		if (Cam == null)
		{
			Cam = Camera.main.GetComponent<CameraAndMovement>();
		}
        GUI.skin = Skin;

        if (SlideInTimer == null)
		{
			if (GUI.Button(new Rect(Screen.width - Tab.width, 0, Tab.width, Tab.height), "", Skin.GetStyle("TabButtonOpen")))
			{
				SlideInTimer = new LinearTimer(0.75f);
				SlideInTimer.Start();
			}
		}

		if (SlideInTimer != null)
		{
			string ButtonStyle = "TabButtonClose";
			SlideInTimer.Update();

			// If not closing, open the arrow back up.
			if (SlideInTimer.State == Timer.TimerState.falling)
				ButtonStyle = "TabButtonOpen";

			float travel = Mathf.SmoothStep(0, 1, SlideInTimer.Percentage);

			if (GUI.Button(new Rect(Screen.width - Tab.width - (Width * travel), 0, Tab.width, Tab.height), "", Skin.GetStyle(ButtonStyle)))
			{
				SlideInTimer.Downwards();
			}

			// Once fully closed, the timer is dropped so the next GUI pass shows the open tab at
			// the screen edge again, and returning here skips drawing an empty panel.
			if (SlideInTimer.State == Timer.TimerState.low)
			{
				SlideInTimer = null;
				return;
			}

			Rect r = new Rect(Screen.width - (Width * travel), 0, Width + 10, Screen.height);
			GUI.Box(r, "");

			// Adds 40 for each active section with a timer, plus its full GetHeight when it is not
			// collapsed; sections that were never opened (null timer) add nothing. This sum
			// decides whether a scroll view is needed.
			float totalheight = 0;
			foreach (MenuModule Mod in Modules)
			{
				if (Mod.IsActive())
				{
					if (Mod.Timer != null)
					{
						totalheight += 40;

						if (Mod.Timer != null && Mod.Timer.State != Timer.TimerState.low)
						{
							totalheight += Mod.GetHeight();
						}
					}
				}
			}

			if (totalheight > Screen.height)
			{
				// Then render a mask
				r = new Rect(r.x + 5, r.y, r.width - 10, r.height);
				Rect position = new Rect(Screen.width - (Width * travel) + 10, 10, Width - 20, totalheight + 20);
				// BeginScrollView and EndScrollView are guarded by the same test, and totalheight
				// does not change between them, so the two calls always pair up.
				ScrollPos = GUI.BeginScrollView(r, ScrollPos, position);
			}

			ypos = 10;
			foreach (MenuModule Mod in Modules)
			{
				if (Mod.IsActive())
				{
					// First render the button.
					string subStyle = "Expandable";
					if (Mod.Timer != null)
					{
						if (Mod.Timer.State == Timer.TimerState.rising || Mod.Timer.State == Timer.TimerState.high)
							subStyle = "Contractable";
					}

					// The header shows Contractable while the section is opening or open; a click
					// creates a 0.5 s timer on first use and otherwise reverses the existing one.
					if (GUI.Button(new Rect(r.x + 10, ypos, r.width - 30, 28), Mod.Name, GUI.skin.GetStyle(subStyle)))
					{
						if (Mod.Timer == null)
						{
							Mod.Timer = new LinearTimer(0.5f);
							Mod.Timer.Start();
						}
						else if (Mod.Timer.State == Timer.TimerState.rising || Mod.Timer.State == Timer.TimerState.high)
						{
							Mod.Timer.Downwards();
						}
						else
							Mod.Timer.Upwards();
					}

					ypos += 35;

					// If the module is open/ing
					if (Mod.Timer != null && Mod.Timer.State != Timer.TimerState.low)
					{
						Mod.Timer.Update();

						// The body height scales with the smoothed timer; a 210-pixel section at
						// Percentage 0.5 gets 105, so the next header starts 115 pixels lower.
						float height = Mod.GetHeight() * Mathf.SmoothStep(0, 1, Mod.Timer.Percentage);

						// The group clips the body and moves the origin, so modules draw from
						// (0,0); Mod.ypos records where the group starts.
						GUI.BeginGroup(new Rect(r.x + 10, ypos, r.width - 30, height));
						Mod.ypos = ypos;
						Mod.Draw(Width - 20);

						ypos += (height + 10);
						GUI.EndGroup();
					}
				}
			}

			if (totalheight > Screen.height)
			{
				GUI.EndScrollView();
			}


			// SubMenu runs for every module, active or not, and after the scroll view has ended,
			// so the scroll view does not clip it.
			foreach (MenuModule Mod in Modules)
			{
				Mod.SubMenu(Width - 20);
			}
		}
	}
}

/// <summary>
/// Base class for menu sections: Draw renders the body and returns its height, GetHeight gives the
/// full expanded height, and a null Timer means the section has never been opened.
/// </summary>
public class MenuModule {
	public virtual float Draw(float width) {
		return 0;
	}

	public virtual float GetHeight()
	{
		return 0;
	}

	public virtual bool IsActive()
	{
		return true;
	}

	public virtual void Update()
	{
	}

	public virtual void SubMenu(float width)
	{
	}

	public string Name;
	public bool Enabled;
	public LinearTimer Timer = null;

	public SideSlideMenu Parent;
	public float ypos = 0;
}


/// <summary>
/// Serializable so that arrays of it can be edited on IntroDisplay in the Unity inspector.
/// </summary>
[System.Serializable]
public class ControlInfo
{
	public string Name;
	public string Key;
	public Texture2D Image;
	public bool AndroidOption;
}

public class IntroDisplay : MonoBehaviour, EscapableAction
{
	public ControlInfo[] Controls;
	public GUISkin Skin;
	public Font HDPIFont;
	public float TimeToAppearance = 5;
	ScriptSystem2 Sys = null;

	static bool StartIntro = false;
	public Texture2D ControlLogo;
	LinearTimer CountUp;
	int Mode = 0;

	private Vector3 CameraPos;
	private Quaternion CameraRot;
	private Camera Cam = null;
	private float LastStill = 0;

    GameObject PlantRuleObject;

	public static void StartIt()
	{
		StartIntro = true;
	}

	void Start()
	{
		Cam = Camera.main;
		CountUp = new LinearTimer(1.0f);
		CountUp.Start();
		Mode = -1;
        PlantRuleObject = GameObject.Find("Plant Rules");
	}

	void OnGUI()
	{
	}

	/// <summary>
	/// The steps run in order: a finished Sys is released first, then camera movement refreshes
	/// LastStill, then the idle timeout is checked, and last a new start request.
	/// </summary>
	void Update()
	{
		// If theres a system then just wait until its ended and then remove control.
		if (Sys != null && Sys.Playing == false)
		{
			Sys = null;
			ControlSystem.UnlockControl(gameObject);
            PlantRuleObject.active = true;
            Escapable.RemoveEscapable(this);
        }

		if (CameraPos != Cam.transform.position)
		{
			LastStill = Time.time;
			CameraPos = Cam.transform.position;
		}

		if (CameraRot != Cam.transform.rotation)
		{
			LastStill = Time.time;
			CameraRot = Cam.transform.rotation;
		}

		if (Sys != null)
		{
			if (Sys.Playing == true)
				LastStill = Time.time;
		}

		if (Mode == 5)
		{
			// After 5 seconds with the camera still and no playing Sys, Mode 5 falls back to -1
			// and CountUp restarts with a one-second duration.
			if (Time.time - LastStill > 5)
			{
				Mode = -1;
				CountUp.Reset();
				CountUp.Duration = 1;
				CountUp.Start();
			}
		}

		// StartIntro is static, so MenuOverview can request a start without a reference; the flag
		// is cleared even when Sys is already set.
		if (Input.GetKeyDown(KeyCode.I) || StartIntro)
		{
			StartIntro = false;
            if (Sys == null)
            {
				Mode = 5;
				ControlSystem.LockControl(gameObject);
				DisplayModeBase DB = DataCore.GetCore().GetComponent<DisplayModeBase>();
				if (DB.ModeName != "None")
					DB.ModeName = "None";

				Escapable.AddEscapable(this, true);
			}
		}
	}

	public void Escaped()
	{
		// Does nothing unless Sys exists; otherwise it undoes what the start branch in Update did
		// and also shows the cursor.
		if (Sys != null)
		{
			Destroy(Sys);
			Sys = null;
			ControlSystem.UnlockControl(gameObject);
            PlantRuleObject.active = true;
            DisplayModeBase DB = DataCore.GetCore().GetComponent<DisplayModeBase>();
			if (DB.ModeName != "None")
				DB.ModeName = "None";
			Cursor.visible = true;
			Escapable.RemoveEscapable(this);
		}
	}
}
