/*
 * Keeps a list of visibility filters and turns it into fader calls. A filter can match by tag, by
 * single object, by relationship link, or by a local relationship neighbourhood. Each Add method
 * appends a FilterDef, sets the fader's DefaultAlpha to 0, reprocesses and registers an escape
 * key; RemoveFilter, Escaped and ClearAll remove definitions and reprocess. Reprocess tests every
 * GameObject that has an Identity, registers matches as fader exceptions, and fades or unfades
 * objects. The first pass with filters calls AllBut, and an empty list calls the fader's Cancel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FilterSystem : MonoBehaviour, EscapableAction
{
	/// <summary>
	/// A single filter. Parent ties helper definitions to the filter that created them, so removing
	/// the parent removes them too.
	/// </summary>
	public class FilterDef
	{
		public enum FilterStyle {tag, relationship, localrelationship, individual};
		public enum FilterRelDir {both, up, down};
		public FilterStyle Style;
		public string Key;
		public int Param;
		public FilterDef Parent;
		public bool Inverted;
		public GameObject _asset;
		public FilterRelDir _dir;
		public String _relationship = "";
	}
	public List<FilterDef> Filters = new List<FilterDef>();
	public GameObject FilterUIControl;
	public ToggleSet Toggler;
	/// <summary>
	/// Set once AllBut has been applied for the current filters, and reset when the list empties.
	/// </summary>
	private bool Active = false;

	public void AddTagFilter(string Tag, bool show = true, bool refocus = true)
	{
		// Escape keys are prefixed "T" for tags, "R" for relationships, "LR" for local
		// relationships, and nothing for single objects. RemoveFilter rebuilds them the same way.
		string Key = "T";
		FilterDef FF = new FilterDef();
		FF.Style = FilterDef.FilterStyle.tag;
		FF.Key = Tag;
		FF.Inverted = !show;
		Filters.Add(FF);
		Key += Tag;
		DataCore.GetCore ().GetComponent<FaderSystem> ().DefaultAlpha = 0;
		Reprocess(refocus);
		Escapable.AddEscapable(this, Key);
	}
	public void AddObjectFilter(string Obj, bool show = true, bool refocus = true)
	{
		string Key = "";
		FilterDef FF = new FilterDef();
		FF.Style = FilterDef.FilterStyle.individual;
		FF.Key = Obj;

		FF.Inverted = !show;
		FF._asset = ScriptSystem2.Instance.GetObjectByName(Obj);
		Filters.Add(FF);
		Key += Obj;
		DataCore.GetCore ().GetComponent<FaderSystem> ().DefaultAlpha = 0;
		Reprocess(refocus);
		Escapable.AddEscapable(this, Key);
	}
	public void ClearAll(bool refocus = true)
	{
		Filters.Clear();
		Reprocess(refocus);
		Escapable.RemoveEscapable(this);

	}
	public void AddRelationshipFilter(int ID, string Relationship, string Direction)
	{
		string Key = "R";
		// For example, 42, "partOf" and "up" give "42_partOf_up". A Direction other than "up" or
		// "down" leaves _dir at its default, both.
		string RKey = ID.ToString () + "_" + Relationship + "_" + Direction;
		FilterDef FF = new FilterDef();
		FF.Style = FilterDef.FilterStyle.relationship;
		FF.Key = RKey;
		if (Direction == "up")
		{
			FF._dir = FilterDef.FilterRelDir.up;
		}
		if (Direction == "down")
		{
			FF._dir = FilterDef.FilterRelDir.down;
		}
		// The target is the first GameObject whose Identity has ARDIID equal to ID; if there is
		// none, _asset stays null.
		UnityEngine.Object[] All = FindObjectsOfType(typeof(GameObject));
		foreach (GameObject G in All)
		{
			Identity I = G.GetComponent<Identity>();
			if (I != null)
			{
				if (I.ARDIID == ID)
				{
					FF._asset = G;
					break;
				}
			}
		}
		FF._relationship = Relationship;
		Filters.Add(FF);
		Key += RKey;
		DataCore.GetCore ().GetComponent<FaderSystem> ().DefaultAlpha = 0;
		Reprocess();
		Escapable.AddEscapable(this, Key);
	}
	/// <summary>
	/// Shows G plus everything within Distance hops of the relationship. Reprocess does not match
	/// the local relationship definition itself. The visible set comes from individual definitions
	/// whose Parent is this one, covering each reached object and its descendants.
	/// </summary>
	public void AddLocalRelationshipFilter(GameObject G, string Relationship, int Distance)
	{
		string Key = "LR";
		string Cancel = G.name + Relationship;
		FilterDef FF = new FilterDef();
		FF.Style = FilterDef.FilterStyle.localrelationship;
		FF._asset = G;
		FF._relationship = Relationship;
		FF.Param = Distance;
		FF.Key = "LR" + Cancel;
		Key += Cancel;
		Filters.Add(FF);
		FilterDef FF2 = new FilterDef();
		FF2.Style = FilterDef.FilterStyle.individual;
		FF2._asset = G;
		FF2.Parent = FF;
		Filters.Add(FF2);
		AddLRExceptions(G, Relationship, Distance, 0, FF);
		DataCore.GetCore ().GetComponent<FaderSystem> ().DefaultAlpha = 0;
		Reprocess();
		Escapable.AddEscapable(this, Key);
	}
	private void AddChildExceptions(GameObject G, FilterDef Parent = null)
	{
		FilterDef FF = new FilterDef();
		FF.Style = FilterDef.FilterStyle.individual;
		FF._asset = G;
		FF.Parent = Parent;
		Filters.Add(FF);
		for (int i = 0; i < G.transform.childCount; i++)
		{
			GameObject C = G.transform.GetChild(i).gameObject;
			AddChildExceptions(C, Parent);
		}
	}
	/// <summary>
	/// A depth-limited walk. The first hop fixes the direction from the link's Forwards flag (1 or
	/// -1), and later hops follow only links in that direction. For example, Distance 2 reaches G,
	/// its direct relations, and their relations in the same direction. An object reached twice
	/// gets duplicate entries.
	/// </summary>
	private void AddLRExceptions(GameObject G, string Relationship, int Remaining, int dir = 0, FilterDef Parent = null)
	{
		AddChildExceptions(G, Parent);
		if (Remaining <= 0)
		{
			return;
		}
		RelatedTo[] All = G.GetComponents<RelatedTo>();
		foreach (RelatedTo R in All)
		{
			if (R.Relationship == Relationship)
			{
				int NewDir = dir;
				if ((dir == -1) && (R.Forwards == true))
				{
					continue;
				}
				if ((dir == 1) && (R.Forwards == false))
				{
					continue;
				}
				if (NewDir == 0)
				{
					if (R.Forwards)
					{
						NewDir = 1;
					}
					else
					{
						NewDir = -1;
					}
				}
				AddLRExceptions(R.Target, Relationship, Remaining-1, NewDir, Parent);
			}
		}
	}
	/// <summary>
	/// Depth-first search from A for a chain of Rel links ending at B, returning the last link,
	/// whose Target is B. Backward links are followed for down or both, forward links for up or
	/// both, and after the first hop the search keeps that one direction. Links back to A are
	/// skipped, and an exception on one link moves on to the next.
	/// </summary>
	private RelatedTo FindLinkBetween(GameObject A, GameObject B, FilterDef.FilterRelDir Dir, string Rel)
	{
		RelatedTo[] All = A.GetComponents<RelatedTo>();
		foreach (RelatedTo R in All)
		{
			if (R.Relationship == Rel)
			{ 
				if (R.Target != A)
				{
					try
					{
						if (R.Target == B)
						{
							return R;  // Result!
						}
						if (R.Forwards == false)
						{
							if ((Dir == FilterDef.FilterRelDir.down) || (Dir == FilterDef.FilterRelDir.both))
							{
								// Recurse
								RelatedTo RT = FindLinkBetween(R.Target, B, FilterDef.FilterRelDir.down, Rel);
								if (RT != null)
								{
									return RT;
								}
							}
						}
						if (R.Forwards == true)
						{
							if ((Dir == FilterDef.FilterRelDir.up) || (Dir == FilterDef.FilterRelDir.both))
							{
								// Recurse
								RelatedTo RT = FindLinkBetween(R.Target, B, FilterDef.FilterRelDir.up, Rel);
								if (RT != null)
								{
									return RT;
								}
							}
						}
					}
					catch
					{

					}
				}
			}
		}
		return null;
	}
	private void Reprocess(bool Refocus = true)
	{
		FaderSystem F = DataCore.GetCore().GetComponent<FaderSystem>();
		if (Filters.Count == 0)
		{
			F.Cancel();
			Toggler.CloseAll();
			FilterUIControl.GetComponent<FilterUI>().HideList();
			this.Active = false;
		}
		else
		{
			FilterUIControl.SetActive(true);
			FilterUIControl.GetComponent<FilterUI>().UpdateList();
			UnityEngine.Object[] All = FindObjectsOfType(typeof(GameObject));
			Tagged T = null;
			// Exceptions are rebuilt from scratch on every pass.
			F.Exceptions.Clear();
			foreach (GameObject G in All)
			{
				T = null;
				bool Found = false;
				if (G.GetComponent<Identity>() != null)
				{
					// Found carries over from one filter to the next. A tag filter resets it and
					// ends the loop on a miss, and a plain individual filter can only set it. An
					// inverted individual filter ends the loop when it fails, so the outcome
					// depends on filter order.
					foreach (FilterDef FF in Filters)
					{
						if (FF.Style == FilterDef.FilterStyle.tag)
						{
							Found = false;
							if (T == null)
							{
								T = G.GetComponent<Tagged>();
							}
							if (T != null)
							{
								if (T.Tags != null)
								{
									foreach (string s in T.Tags)
									{
										if (s.ToLower() == FF.Key.ToLower())
										{
											Found = true;
											break;
										}
									}
								}
							}
							if (FF.Inverted)
							{
								Found = !Found;
							}
							if (!Found)
							{
								break;
							}
						}
						if (FF.Style == FilterDef.FilterStyle.individual)
						{
							if (FF._asset == G)
							{ 
								Found = true;
							}
							if (FF.Inverted)
							{
								Found = (FF._asset != G);
								if (!Found)
								{
									break;
								}
							}
						}
						if (FF.Style == FilterDef.FilterStyle.relationship)
						{
							if (FF._asset == G)
							{
								Found = true;
							}
							else
							{
								RelatedTo RT = FindLinkBetween(G, FF._asset, FF._dir, FF._relationship);
								if (RT != null)
								{
									Found = true;
									// A linked object is shown together with its link's LinkVia
									// object, if there is one.
									if (RT.LinkVia != null)
									{
										F.AddException(RT.LinkVia);
									}
								}
							}
							if (FF.Inverted)
							{
								Found = !Found;
							}
						}
					}
					if (Found)
					{
						F.AddException(G);
						if (this.Active)
						{
							F.UnFadeItem(G, true);
						}
					}
					else
					{
						if (this.Active)
						{
							F.FadeItem(G, 0, true, false, 250);
						}
					}
				}
			}
			// On the first pass, matches are only registered as exceptions and AllBut(false)
			// handles the rest; per-object fading starts on later passes.
			if (!this.Active)
			{
				F.AllBut(false);
				this.Active = true;
			}
			if (Refocus)
			{
				scriptperspective.Standalone("fadeexcepted", "45deg");
			}
		}

	}
	/// <summary>
	/// Removes the first filter matching the style and key, plus every definition whose Parent it
	/// is. It then unregisters the filter's escape key and reprocesses. Reprocess runs again after
	/// the loop whether or not a match was found.
	/// </summary>
	public void RemoveFilter(FilterDef.FilterStyle FS, string Key)
	{ 
		for (int i = 0; i < Filters.Count; i++)
		{
			if (Filters[i].Style == FS)
			{
				if (Key == Filters[i].Key)
				{
					FilterDef FD = Filters[i];
					Filters.RemoveAt(i);
					string K = "";
					if (FS == FilterDef.FilterStyle.tag)
					{
						K = "T";
					}
					else if (FS == FilterDef.FilterStyle.relationship)
					{
						K = "R";
					}
					K += Key;
					for (int j=0;j<Filters.Count;j++)
					{
						if (Filters[j].Parent != null)
						{
							if (Filters[j].Parent == FD)
							{
								Filters.RemoveAt(j);
								// Stepping back re-checks the entry that shifted into position j.
								j--;
							}
						}
					}
					Escapable.RemoveEscapable(this, K);
					Reprocess();
					break;
				}
			}
		}
		Reprocess();
	}

	/// <summary>
	/// Removes the most recently added filter; if that is a helper, its Parent is removed instead,
	/// along with all of that parent's helpers.
	/// </summary>
	public void Escaped()
	{
		if (Filters.Count > 0)
		{
			FilterDef FD = Filters[Filters.Count - 1];
			if (FD.Parent != null)
			{
				FD = FD.Parent;
			}
			Filters.Remove(FD);
			Filters.RemoveAll(x => x.Parent == FD);
			Reprocess();
		}
		Escapable.RemoveEscapable(this, Escapable.EscapeKey);
	}
}
