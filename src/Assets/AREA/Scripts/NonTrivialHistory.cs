using UnityEngine;

// The marker the historians look for (GetComponentsInChildren<NonTrivialHistory>) to find the objects with
// non-trivial history; it points back at its owner.
public class NonTrivialHistory : MonoBehaviour
{
	public INonTrivialHistory Target;

	public static NonTrivialHistory Enable(INonTrivialHistory Owner)
	{
		GameObject G = ((Component)Owner).gameObject;
		NonTrivialHistory N = G.GetComponent<NonTrivialHistory>();
		if (N == null)
			N = G.AddComponent<NonTrivialHistory>();
		N.Target = Owner;
		return N;
	}
}
