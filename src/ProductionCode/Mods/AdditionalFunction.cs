using UnityEngine;

// An extra button of MapUI's top bar, set in the inspector: its icon, and the behaviour (by class name, on TargetObject
// or else on DataCore) that MapUI hooks as its AdditionalMenuFunction on start.
[System.Serializable]
public class AdditionalFunction
{
	public string Name;
	public Texture2D Icon;
	public GameObject TargetObject;
	public string BehaviourName;
	public AdditionalMenuFunction Func;
}
