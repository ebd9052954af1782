using UnityEngine;

// A tool held by the Trix drone, found among its children by Name: fitted or removed, then enabled at a target.
// The base does nothing itself; each tool overrides what it shows.
public abstract class TrixTool : MonoBehaviour {
	public string Name;

	public virtual void FitTool() { }
	public virtual void RemoveTool() { }
	public virtual void EnableTool(GameObject lookAt) { }
	public virtual void DisableTool() { }
}
