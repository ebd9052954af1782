/*
 * Shows the names of this object's isolation points on screen for a short time. Interact gathers
 * every ConnectedTo component of the isolation-point type and, if it finds any, locks the UI and
 * starts a one-second timer. OnGUI fades the GUI in with that timer and, while Active, draws a
 * black label above each point. When the timer reaches its low state, OnGUI clears Active, drops
 * the timer and unlocks the UI. isReady reports false until then.
 */
using System.Collections.Generic;

using UnityEngine;

public class FindConnected : Interaction
{
	List<IsolationPointInfo> IPO = new List<IsolationPointInfo>();

	public GUISkin Skin;
	bool Active = false;

	LinearTimer Tmr;

	public override void Interact(Interactor I)
	{
		/// Show the isolation points.
		///

		ConnectedTo[] CTs = gameObject.GetComponents<ConnectedTo> ();

		foreach(ConnectedTo C in CTs)
		{
			if (C.CType == ConnectedTo.ConnectionType.isolationpoint)
			{
				IPO.Add (new IsolationPointInfo (C.Name, C.To));
			}
		}

		// With no isolation points, nothing is locked and no timer starts.
		if (IPO.Count > 0) {
			Active = true;
			ControlSystem.LockUI (gameObject);
			Tmr = new LinearTimer (1f);
			Tmr.Start ();
		}
	}

	public override bool isReady()
	{
		if (Active) {
			return false;
		}
		return true;
	}

	void Update()
	{
	}

	void OnGUI()
	{
		if (Tmr != null)
		{
			GUIEffects.FadeIn (Tmr);
			if (Tmr.State == Timer.TimerState.low)
			{
				Active = false;
				Tmr = null;

				ControlSystem.UnlockUI (gameObject);
			}
		}
		if (Active)
		{
			if (Skin != null)
			{
				GUI.skin = Skin;
			}

			for (int i = 0; i < IPO.Count; i++)
			{
				Vector3 ScreenAtLocation = Camera.main.WorldToScreenPoint (IPO [i].Target.transform.position);
                // A point is labelled only if it lies inside the window and in front of the camera
                // (z > 0).
                if (ScreenAtLocation.x > 0 && ScreenAtLocation.x < Screen.width && ScreenAtLocation.y > 0 && ScreenAtLocation.y < Screen.height && ScreenAtLocation.z > 0)
                {
                    GUI.color = Color.black;
                    Vector2 Vs = GUI.skin.GetStyle("IsolationPoint").CalcSize(new GUIContent(IPO[i].Name));
                    // GUI y grows downward while screen y grows upward, so the top is flipped with
                    // Screen.height and raised by 20 pixels plus the label height.
                    GUI.Label(new Rect(ScreenAtLocation.x - Vs.x / 2, Screen.height - (ScreenAtLocation.y + 20f + Vs.y), Vs.x, Vs.y), IPO[i].Name, GUI.skin.GetStyle("IsolationPoint"));
                }
			}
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
