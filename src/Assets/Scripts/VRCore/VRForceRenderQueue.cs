using UnityEngine;

// Forces the render queue of this renderer's materials, so layered transparent maps draw in a fixed order in VR.
public class VRForceRenderQueue : MonoBehaviour
{
	public int ForceQueue = 3000;

	void Start()
	{
		Renderer R = GetComponent<Renderer>();
		if (R == null)
		{
			return;
		}
		foreach (Material M in R.materials)
		{
			M.renderQueue = ForceQueue;
		}
	}
}
