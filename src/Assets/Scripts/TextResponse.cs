/*
 * Copies the value of the late-bound shared property named by PropertyName into Target whenever
 * PropertyUpdated is called.
 */
using UnityEngine;

public class TextResponse : MonoBehaviour, ISharedPropertyUser {
  public string PropertyName;
	public string UnknownName = "Unknown";
  public UnityEngine.UI.Text Target;

  LatePropertyBinding SP;

  // Start is called before the first frame update
  void Start () {
    SP = InteractionSystem.DependLate (gameObject, this, PropertyName);
  }

  public void PropertyUpdated () {
    if (PropertyName == null)
      return;

    if (PropertyName == "")
      return;

    // Does nothing until both the binding and its property exist.
    if (SP != null && SP.Prop != null) {
      Target.text = SP.Prop.Value;
    }
  }
}
