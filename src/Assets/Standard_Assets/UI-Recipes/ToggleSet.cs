using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The side panels of the interface ("Camera", "Pins", "Search", "Playback", "Display Mode", "Alarms"...), each a
// UITransition with its button: only one is open at a time. While disabled (a tutorial step holds the interface),
// the open panel stays as it is.
public class ToggleSet : MonoBehaviour
{
	[System.Serializable]
	public class ToggleItem
	{
		public string Name;
		public UITransition Screen;
		public Image Button;
	}

	public List<ToggleItem> Items = new List<ToggleItem>();
	public static ToggleSet Instance;

	void Awake()
	{
		Instance = this;
	}

	public static void SetScreen(string Name)
	{
		if (Instance != null)
			Instance.ToggleTo(Name);
	}

	// Opens the named panel, or closes it when it is already open.
	public static void ToggleScreen(string Name)
	{
		if (Instance == null || !Instance.enabled)
			return;
		ToggleItem Item = Instance.Items.Find(x => x.Name == Name);
		if (Item != null && Item.Screen.IsOpen)
			Item.Screen.ToggleUI();
		else
			Instance.ToggleTo(Name);
	}

	public void ToggleTo(string Name)
	{
		if (!enabled)
			return;
		foreach (ToggleItem Item in Items)
		{
			if (Item.Name == Name)
			{
				if (!Item.Screen.IsOpen)
					Item.Screen.OpenUI();
			}
			else if (Item.Screen.IsOpen)
				Item.Screen.ToggleUI();
		}
	}

	public void CloseAll()
	{
		foreach (ToggleItem Item in Items)
			if (Item.Screen.IsOpen)
				Item.Screen.ToggleUI();
	}

	// Colours the named panel's button (a tutorial highlights it, then sets it back).
	public void SetColor(string Name, Color C)
	{
		ToggleItem Item = Items.Find(x => x.Name == Name);
		if (Item != null && Item.Button != null)
			Item.Button.color = C;
	}
}
