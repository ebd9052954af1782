/*
 * Works out whether this object is isolated by searching its RelatedTo links for objects that
 * carry an IsolationPoint for the same relationship, then shows the combined status as a label.
 * Activate clears the cached results and runs the search from every link on this object. DrawIt
 * only reads that cache, so points found by a new search need another Activate. The search moves
 * only along links whose Forwards is false.
 */
using System.Collections.Generic;
using UnityEngine;

public class IsolationStatus : AdditionalUIData {
	/// <summary>
	/// Objects already entered by the search. Every root link in one Activate shares this list, so
	/// cycles end and a target reached once is not searched again from another link.
	/// </summary>
	List<GameObject> CyclePrevention = new List<GameObject>();

	private class IsoPointInfo {
		public GameObject G;
		public string Relationship;
		public Identity I;
		public IsolationPoint IP;

		public IsoPointInfo (string Rel, GameObject GO) {
			G = GO;
			Relationship = Rel;
			I = GO.GetComponent<Identity>();
			IP = GO.GetComponent<IsolationPoint>();
		}
	}
	List <IsoPointInfo> IsoPoints = new List<IsoPointInfo>();
	
	/// <summary>
	/// If the target has an IsolationPoint for this relationship, the target is recorded once per
	/// target and relationship pair and the search stops there. Otherwise it recurses into the
	/// target's backward links of the same relationship.
	/// </summary>
	void FindIsoPoints (RelatedTo RI) {
		IsolationPoint[] IsoPoints = RI.Target.GetComponents<IsolationPoint>();
		foreach (IsolationPoint I in IsoPoints) {
			if (I.Relationship == RI.Relationship) {
				bool Known = false;
				foreach (IsoPointInfo PI in this.IsoPoints) {
					if (PI.G==RI.Target && PI.Relationship==RI.Relationship) {
						Known = true;
						break;
					}
				}
				if (!Known) {
					this.IsoPoints.Add (new IsoPointInfo (RI.Relationship, RI.Target));
				}
				return;		
			}
		}

		RelatedTo[] Relationships = RI.Target.GetComponents<RelatedTo>();
		foreach (RelatedTo Re in Relationships) {
			if (Re.Relationship == RI.Relationship) {
				if (!Re.Forwards) {
					if (!CyclePrevention.Contains (Re.Target)) {
						CyclePrevention.Add (Re.Target);
						FindIsoPoints (Re);
					}
				}
			}
		}
		return;
	}

	bool HasIsolationPoint (RelatedTo RI) {
		RelatedTo[] Relationships = RI.Target.GetComponents<RelatedTo>();
		foreach (RelatedTo Re in Relationships) {
			if (Re.Relationship == RI.Relationship) {
				IsolationPoint[] IsoPoints = Re.Target.GetComponents<IsolationPoint>();
				foreach (IsolationPoint I in IsoPoints) {
					if (I.Relationship == RI.Relationship) {
						return true;
					}
				}
				if (!Re.Forwards) {
					if (!CyclePrevention.Contains (Re.Target)) {
						CyclePrevention.Add (Re.Target);
						return HasIsolationPoint (Re);
					}
				}
			}
		}
		return false;
	}

	void ClearIsoPoints () {
		IsoPoints.Clear ();
	}

	public override void Activate ()
	{
		RelatedTo[] Relationships = gameObject.GetComponents<RelatedTo>();
		CyclePrevention.Clear ();
		IsoPoints.Clear ();
		foreach (RelatedTo Re in Relationships) {
			FindIsoPoints (Re);
		}
	}

	public override void Cancel ()
	{
	}

	public override float TotalHeight ()
	{
		return 12;
	}

	/// <summary>
	/// Any Active point gives Not Isolated at once. Otherwise any Unknown gives Unknown, and an
	/// empty cache reads Isolated.
	/// </summary>
	public override float DrawIt (GUIStyle St)
	{
		string Output = "Isolated";
		foreach (IsoPointInfo I in IsoPoints) {
			if (I.IP.Status==IsolationPoint.IsoStatus.Unknown) {
				Output = "Unknown";
			}
			if (I.IP.Status==IsolationPoint.IsoStatus.Active) {
				Output = "Not Isolated";
				break;
			}
		}

		GUI.Label (new Rect(12,0,200,15), "Isolation Status: "+Output, St);
		return 12;
	}
}
