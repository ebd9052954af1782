/*
 * Keeps one scene-wide registry of panels cloned from a template. Instance is set in Start, so the
 * static calls work only after that. Panels are cloned next to PanelBase, tracked in Panels,
 * looked up by name and destroyed on removal.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class DynamicPanelHandler : MonoBehaviour {

	public static DynamicPanelHandler Instance;

	public GameObject PanelBase;

	public List<GameObject> Panels;

	void Start()
	{
		Instance = this;
	}

	public static GameObject CreatePanel()
	{
		Debug.Log("Instantiating Panel");
		GameObject NewPanel = Instantiate(Instance.PanelBase, Instance.PanelBase.transform.parent) as GameObject;
		
		NewPanel.SetActive(true);

		Instance.Panels.Add(NewPanel);

		return NewPanel;
	}

	public static GameObject CreatePanel(string Name)
	{
		Debug.Log("Instantiating Panel with name: " + Name);
		GameObject NewPanel = Instantiate(Instance.PanelBase, Instance.PanelBase.transform.parent) as GameObject;
		NewPanel.name = Name;
		NewPanel.SetActive(true);

		Instance.Panels.Add(NewPanel);

		return NewPanel;
	}

	public static GameObject FindPanelByName(string Name)
	{
		// Returns the first panel with that name, or null when none matches.
		return Instance.Panels.Find(x=>x.name == Name);
	}

	public static void RemoveLastPanel()
	{
		if (Instance.Panels.Count > 0)
		{
			GameObject PanelToRemove = Instance.Panels[Instance.Panels.Count - 1];

			Instance.Panels.Remove(PanelToRemove);

			Destroy(PanelToRemove);
		}
	}

	public static void RemovePanel(int index)
	{
		// Only indices 1 to Count-1 are removed; index 0 and out-of-range values do nothing.
		if (index > 0 && Instance.Panels.Count > index)
		{
			GameObject PanelToRemove = Instance.Panels[index];

			Instance.Panels.Remove(PanelToRemove);

			Destroy(PanelToRemove);
		}
	}

	public static void RemovePanel(GameObject removePanel)
	{
		if (removePanel != null)
		{
			if (Instance.Panels.Contains(removePanel))
			{
				Instance.Panels.Remove(removePanel);
			}

			
			// Destroys the object even when it was never in Panels; a null argument is ignored.
			Destroy(removePanel);
			
		}
			
	}

	

	
	
}
