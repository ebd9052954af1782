/*
 * Represents one named, directed link from this object to Target, kept as a pair: the parent holds
 * the Forwards side and the child holds the backward side. DefineRelationship creates both sides,
 * and Start joins each side to its counterpart through OppositeSide.
 */
using UnityEngine;

public class RelatedTo : MonoBehaviour {
	public string Relationship = "";
	public GameObject Target;
	public bool Forwards = true;
	public string Properties = "";
	public string SubComponent = "";
	public Vector3 LinkPoint = Vector3.zero;
	public GameObject LinkVia;
	public string LinkViaPoint = "";

	[HideInInspector]
	public RelatedTo OppositeSide;

	/// <summary>
	/// Creates nothing when the child already has this link type back to the parent. Only the child
	/// side is checked.
	/// </summary>
	public static void DefineRelationship (string TypeName, GameObject Parent, GameObject Child) {
		RelatedTo[] Tos = Child.GetComponents<RelatedTo>();
		foreach (RelatedTo R in Tos) {
			if (R.Target == Parent && R.Relationship==TypeName) {
				return;
			}
		}
				RelatedTo RConnect = Child.AddComponent<RelatedTo>();
				
				RConnect.Target = Parent;
				RConnect.Forwards = false;
				RConnect.Relationship = TypeName;

				RelatedTo RConnect2 = Parent.AddComponent<RelatedTo>();

				RConnect2.Target = Child;
				RConnect2.Forwards = true;
				RConnect2.Relationship = TypeName;

		return;
	}

	/// <summary>
	/// Looks on the target for a same-relationship link pointing back here. If there is none, a
	/// warning is logged and OppositeSide stays null.
	/// </summary>
	void Start () {
		if (Target!=null) {
			RelatedTo[] Relationships = Target.GetComponents<RelatedTo>();
			foreach (RelatedTo Rel in Relationships) {
				if (Rel.Relationship==Relationship) {
					if (Rel.Target == gameObject) {
						OppositeSide = Rel;
						return;
					}
				}
			}
		}
		Debug.Log ("WARNING: One-way relationship found - "+Relationship+" on "+gameObject.name+" with "+Target.name);
		return;
	}

	/// <summary>
	/// Repeats Start's matching test while selected in the editor, so broken pairs are flagged.
	/// </summary>
	void OnDrawGizmosSelected() {
		if (LinkPoint!=Vector3.zero) {
			Gizmos.DrawWireSphere (transform.position+LinkPoint, 0.5f);
		}
		if (Target!=null) {
			RelatedTo[] Relationships = Target.GetComponents<RelatedTo>();
			foreach (RelatedTo Rel in Relationships) {
				if (Rel.Relationship==Relationship) {
					if (Rel.Target == gameObject) {
						return;
					}
				}
			}
			Debug.LogWarning ("Broken Relationship: "+Relationship);
		}
		return;
	}
}
