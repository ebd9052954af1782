/*
 * Script step that switches to the camera named Name. It walks the root object "UI" through
 * "Feature Controls" and "Perspectives" to reach a PerspectiveUI, then activates the camera that
 * PerspectiveUI returns for that name.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;



public class changecamera : ScriptStep
{
	public string Name = "Default";

	/// <summary>
	/// Searches only direct children for an exact name match and returns the first hit.
	/// </summary>
	protected GameObject GetChild(GameObject G,string S)
	{
		// A null parent yields null, so a missing level anywhere in the chained lookups carries
		// through to the end.
		if(G == null)
			return null;
		
		int Children = G.transform.childCount;
		for(int i = 0; i < Children;i++)
		{
			GameObject P = G.transform.GetChild(i).gameObject;
			if(P.name == S)
				return P;
		}
		
		return null;
	}

	public override void Begin()
	{
		PerspectiveUI V = null;
		if(V == null)
		{
		    GameObject u;

		    Scene scene = SceneManager.GetActiveScene();

		    GameObject[] rootObjects = scene.GetRootGameObjects();
		     u = null;
			foreach( GameObject i in rootObjects)
			{
				if(i.name == "UI")
				{
					u = i;
					break;
				}
			}
			
			u = GetChild(u,"Feature Controls");
			u = GetChild(u,"Perspectives");
			
			if(u != null)
				V = u.GetComponent<PerspectiveUI>();
		}
		
		PerspectiveUI.CameraDetails c = V.GetCameraNamed(Name);
		V.ActivateCamera(c,false);
		Finished();
	}
}
