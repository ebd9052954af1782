/*
 * Cycles the enable condition of a scripted behaviour and hands the new label and condition string
 * to the clicker through BindEnable. If the clicker is assigning a property, a digital property
 * binds straight to its Max value. An enumeration property instead fills ValueLookup from its
 * options and steps the label one state forward. Both of those paths end with FinishedBinding.
 * Later clicks cycle through ValueLookup, or, when it is empty, flip between Always and Inactive.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


	public class ScriptOptions : MonoBehaviour
	{
		public ModelTweakClicker.ScriptedBehaviour Behaviour;
		public GameObject SelectedObject;
		public SharedVariable EnableLink;
		public Text LinkControl;
		public ModelTweakClicker Clicker;
		public Dictionary<string, string> ValueLookup = new Dictionary<string, string>();
		public int UID;
		public int TogglePropID;

		public void ToggleActiveStatus()
		{
			if (Clicker.AssigningProp != null)
			{
				if (Clicker.AssigningProp.Style == ModelTweakClicker.Asset.Property.StyleOption.digital)
				{
					string link = Clicker.AssigningProp.Max;
					LinkControl.text = link;
					EnableLink = Clicker.AssigningVariable;
					Clicker.BindEnable(Behaviour, link, "[" + Clicker.AssigningProp.ID + "]", UID);
					Clicker.FinishedBinding();
					return;
				}
				else if (Clicker.AssigningProp.Style == ModelTweakClicker.Asset.Property.StyleOption.enumeration)
				{
					// Options holds '^'-separated key=value pairs, so "0=Off^1=On" gives
					// ValueLookup {0:Off, 1:On}. Each pair overwrites the label, which ends as the
					// bare "On", matches no "When" entry below, and so steps to the first entry.
					foreach (string option in Clicker.AssigningProp.Options.Split('^'))
					{
						string[] KV = option.Split('=');
						ValueLookup[KV[0]] = KV[1];
						LinkControl.text = KV[1];
					}
					
					TogglePropID = Clicker.AssigningProperty;
					if (ValueLookup.Count > 0)
					{
						string[] Entries = new string[ValueLookup.Count];
						ValueLookup.Values.CopyTo(Entries, 0);
						
						// index is the matching "When" entry's position, -2 for Always, or -1 with
						// no match. The increment makes these the next entry, -1 (Always) or 0
						// respectively.
						int index = -1;
						
						for (int selection = 0; selection < Entries.Length; selection++)
						{
							if ("When " + Entries[selection] == LinkControl.text)
							{
								index = selection;
							}
						}

						if (LinkControl.text == "Always")
						{
							index = -2;
						}
						
						index++;
						if (index == -1)
						{
							LinkControl.text = "Always";
						}
						else if (index >= Entries.Length)
						{
							LinkControl.text = "Inactive";
							LinkControl.color = new Color(0.75f, 0.75f, 0.75f, 1f);
						}
						else
						{
							LinkControl.text = "When " + Entries[index];
							LinkControl.color = new Color(0.75f, 1f, 0.75f, 1f);
						}
						
						// value becomes the key of the selected entry. With TogglePropID 5, key
						// "0" gives "[5|0]", while key "1" keeps the plain "[5]".
						string value = "1";
						if (index >= 0)
						{
							foreach (KeyValuePair<string, string> entry in ValueLookup)
							{
								if (entry.Value == Entries[index])
								{
								value = entry.Key;
								}
							}
						}

						string toggle = "[" + TogglePropID +"]";
						if (value != "1")
						{
							toggle = "[" + TogglePropID + "|" + value + "]";
						}
                        if (LinkControl.text == "Inactive")
                        {
                            toggle = "0";
                        }
                        if (LinkControl.text == "Always")
                        {
                            toggle = "1";
                        }
						// When an entry is selected, the label passed to BindEnable is the bare
						// entry without "When ".
						if (index >= 0)
						{
							LinkControl.text = Entries[index];
						}
						Clicker.BindEnable(Behaviour, LinkControl.text, toggle, UID);
					}
					
					Clicker.FinishedBinding();
					return;
				}
			}

			// Reached on clicks with no assignment in progress. It steps like the enumeration
			// branch, but past the last entry it wraps to index 0, so Inactive is never chosen
			// here.
			if (ValueLookup.Count > 0)
			{
						string[] Entries = new string[ValueLookup.Count];
						ValueLookup.Values.CopyTo(Entries, 0);
						
						Text toSwitch = LinkControl;
						
						
						int index = -1;
						
						for (int selection = 0; selection < Entries.Length; selection++)
						{
							if ("When " + Entries[selection] == toSwitch.text)
							{
								index = selection;
							}
						}

						if (toSwitch.text == "Always")
						{
							index = -2;
						}
						
						index++;
						
						if (index == -1)
						{
							toSwitch.text = "Always";
						}
						else
						{
							if (index >= Entries.Length)
							{
								index = 0;
							}
							toSwitch.text = "When " + Entries[index];
							toSwitch.color = new Color(0.75f, 1f, 0.75f, 1f);
						}
						
						string value = "1";
						if (index >= 0)
						{
							foreach (KeyValuePair<string, string> entry in ValueLookup)
							{
								if (entry.Value == Entries[index])
								{
									value = entry.Key;
								}
							}
						}

						string toggle = "[" + TogglePropID +"]";
						if (value != "1")
						{
							toggle = "[" + TogglePropID + "|" + value + "]";
						}
						if (toSwitch.text == "Always")
						{
							toggle = "1";
						}
						Clicker.BindEnable(Behaviour, toSwitch.text, toggle, UID);
			return;
			}
			

			// With no lookup values there are two states, and any label other than Inactive
			// switches to Inactive.
			Text switching = LinkControl;

			string tog = "";

            if (switching.text == "Inactive")
            {
                switching.text = "Always";
                switching.color = new Color(0.1f, 0.8f, 0.1f, 1);
                tog = "1";
            }
            else
            {
                switching.text = "Inactive";
                switching.color = new Color(0.75f, 0.75f, 0.75f, 1);
                tog = "0";
            }
            Clicker.BindEnable(Behaviour, switching.text, tog, UID);
		}
	
	}
