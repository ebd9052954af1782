/*
 * Base for components reacting to selection; both hooks do nothing unless overridden.
 */
using UnityEngine;

public class SelectedBehaviour : MonoBehaviour {
	public virtual void AssetSelected()
	{
	}
	public virtual void AssetUnselected()
	{
	}
}
