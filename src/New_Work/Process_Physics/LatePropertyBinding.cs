/*
 * Holds a pending link between a path and a shared property. It also defines Interactor, which
 * collects an object's Interaction components into a menu of names. GetInteractions resets the
 * menu and fills it from the ready components, holding back one "remaining" interaction as a
 * fallback. A running interaction empties the menu. CheckForChanges rebuilds the menu when the
 * number of running interactions changes, and Interact calls the first interaction whose name
 * matches.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LatePropertyBinding  {
public string Path;
	public SharedProperty Prop;
	public ISharedPropertyUser User;
	public GameObject Obj;
	public bool Always;
    public bool Empty
    {
        get
        {
            if (Prop == null) return true;
            if (Prop.Value == "^") return true;
            if (Prop.Value == "") return true;
            return false;
        }
    }

    /// <summary>
    /// Unlike Empty, an empty-string value counts as bound here.
    /// </summary>
    public bool Bad
    {
        get
        {
            if (Prop == null) return true;
            if (Prop.Value == "^") return true;
            return false;
        }
    }

    public float Timing = -1f;

    /// <summary>
    /// True whenever Prop is set. Otherwise false, and the first unbound query records the time;
    /// once more than 5 seconds pass, Timing becomes -2 and stops being updated. Example: first
    /// query at 10s, then at 15.1s Timing turns -2.
    /// </summary>
    public bool OK
    {
        get
        {
            if (Prop != null) return true;
            if (Timing == -2f) return false;    // Waited too long...
            if (Timing == -1f) Timing = Time.time;
            if (Time.time - Timing > 5f)
            {
                /// Stop looking.
                Timing = -2f;
            }
            return false;
        }
    }
}
public class Interactor {

	public List<string> Interactions = new List<string>();
	public List<Interaction> IList = new List<Interaction>();

	/// <summary>
	/// Counts the running components from the last scan and rebuilds for G only if that count
	/// differs from the stored one. GetInteractions must have run first so that _I and G are set.
	/// </summary>
	public void CheckForChanges()
	{
		int Cnt = 0;

		foreach(Interaction I in _I)
		{
			if (I.isRunning()) Cnt++;
		}

		if (Cnt != RunningCount)
		{
			GetInteractions(G);
			RunningCount = Cnt;
		}
	}

	private Interaction[] _I;

	GameObject G;

	Interaction Remaining;

	int RunningCount;
	

	public void AddInteractions(GameObject GO)
	{
		Identity IDT = Identity.Get(GO);

		// Components are read from the Identity's object when one is found, not from the object
		// passed in.
		if (IDT != null) GO = IDT.gameObject;

		_I = GO.GetComponents<Interaction>();

		for(int i=0;i<_I.Length;i++)
		{
			try
			{
				if (_I[i].isReady())	// Check parental...
				{
					// Only the first ready "remaining" interaction is held back; any later one is
					// treated like the others.
					if ((_I[i].Action == Interaction.ConditionType.remaining) && (Remaining == null))
					{
						// This one gets applied last. So is skipped for now...
						//

						Remaining = _I[i];
					}
					else
					{
						if (_I[i].isRunning() == false)
						{
							IList.Add(_I[i]);
							Interactions.Add(_I[i].Name);
						}
						else
						{
							// Clear the interactions
							//

							IList.Clear();
							// A running interaction empties the menu and stops the scan, so
							// nothing else is offered while it runs.
							Interactions.Clear();

							Remaining = null;

							break;
						}
					}
				}
			}
			catch(System.Exception E)
			{
				// A component that throws is logged and skipped; the scan goes on with the next
				// one.
				Debug.LogWarning("Spotted Exception " + E.Message + " on Interaction " + i);
			}
		}

	}

	public void GetInteractions(GameObject GO)
	{
		IList.Clear();
		Interactions.Clear();
		Remaining = null;
		G = GO;
		RunningCount = 0;
		
		AddInteractions(GO);

		// The held-back interaction is offered only when nothing else made it into the list.
		if ((IList.Count == 0) && (Remaining != null))
		{
			Debug.Log("Introducing 'Remaining' Interaction");
			IList.Add(Remaining);
			Interactions.Add(Remaining.Name);
		}

		// Compact presence -- alphebetize the list.

		Interactions.Sort();
	}

	public List<InteractionSubItem> Subs = new List<InteractionSubItem>();
	[HideInInspector]
	public int ActiveSubItem = -1;

	public Interactor()
	{
	}
	public Interactor(GameObject GO)
	{
		GetInteractions(GO);
	}

	/// <summary>
	/// Clears sub-items, runs only the first interaction with this name and resets the active
	/// sub-item; an unknown name does nothing.
	/// </summary>
	public void Interact(string Name)
	{
		Subs.Clear();

		for(int i=0;i<IList.Count;i++)
		{
			if (IList[i].Name == Name)
			{
				IList[i].Interact(this);
				break;
			}
		}
		ActiveSubItem = -1;
	}
}

public class InteractionSubItem
{
	public string Name;

	public InteractionSubItem(string N)
	{
		Name = N;
	}
}
