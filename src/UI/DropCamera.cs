using System.Collections;
using UnityEngine;

/// <summary>
/// Places an AR tag on Target: the next left click on the target (seen through the main camera) drops the tag there,
/// facing out of the surface; the tag is kept on the asset (HasARTag) and saved to the server, then this component goes.
/// </summary>
public class DropCamera : MonoBehaviour
{
	public GameObject Target;

	void Update()
	{
		if (Target == null || !Input.GetMouseButtonDown(0)) return;

		Ray R = Camera.main.ScreenPointToRay(Input.mousePosition);
		RaycastHit[] Hits = Physics.RaycastAll(R);
		// RaycastAll returns hits in no set order. Sorting by distance makes the nearest hit on
		// Target or its children win, and IsChildOf also holds for Target itself.
		System.Array.Sort(Hits, (a, b) => a.distance.CompareTo(b.distance));
		foreach (RaycastHit H in Hits)
		{
			if (!H.transform.IsChildOf(Target.transform)) continue;

			HasARTag Tag = Target.GetComponent<HasARTag>();
			if (Tag == null) Tag = Target.AddComponent<HasARTag>();
			// Target must carry an Identity.
			Tag.ID = Target.GetComponent<Identity>().ARDIID;
			Tag.Position = H.point;
			Tag.Rotation = Quaternion.LookRotation(H.normal);
			StartCoroutine(SaveARPosition(Tag));
			break;
		}
	}

	IEnumerator SaveARPosition(HasARTag Tag)
	{
		// Clearing Target first makes Update ignore further clicks while the upload runs.
		Target = null;
		string URL = DataCore.GetCore().GetComponent<ARDIServer>().FullURL;
		WWWForm Form = new WWWForm();
		Form.AddField("id", Tag.ID);
		Form.AddField("position", Shave(Tag.Position.ToString()));
		// Rotation is sent with five decimals, position and scale with default formatting.
		Form.AddField("rotation", Shave(Tag.Rotation.ToString("F5")));
		Form.AddField("scale", Shave(Tag.Scaling.ToString()));
		WWW www = new WWW(URL + "/api/setarlocation.php", Form);
		yield return www;
		Debug.Log("Saved AR Tag Position - " + www.text);
		// The component removes itself once the request returns, whatever the reply.
		Destroy(this);
	}

	string Shave(string S)
	{
		// Drops the first and last characters, the parentheses of the ToString form: "(1.0, 2.0,
		// 3.0)" becomes "1.0, 2.0, 3.0". Needs at least two characters.
		return S.Substring(1, S.Length - 2);
	}
}
