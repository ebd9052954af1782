/*
 * Moves this object locally to a position read from a shared property as "x|y|z" text, retrying
 * the property lookup each frame until it resolves.
 */
using UnityEngine;

public class PositionResponse : MonoBehaviour, ISharedPropertyUser {

	public string Property = "";

	SharedProperty Prop = null;

	public void PropertyUpdated() {
		if (Prop.Value == "") {
			Destroy (this.gameObject);
		}
		string[] Dirs = Prop.Value.Split(new char[] { '|'});
		// Unparsable or short text leaves the position unchanged.
		try {
			Vector3 P = new Vector3 (float.Parse(Dirs [0]), float.Parse (Dirs [1]), float.Parse (Dirs [2]));
			this.transform.localPosition = P;

		} catch {
			
		}
	}

	void Start()
	{
		if (Prop == null)
		{
			Prop = InteractionSystem.Depend(this.gameObject, this, Property);
		}
	}

	void Update()
	{
		if (Prop == null)
		{
			Prop = InteractionSystem.Depend(this.gameObject, this, Property);
		}
	}

}
