using UnityEngine;
using UnityEngine.UI;

public class InvisButton : Text {

	// Use this for initialization
	protected override void Awake () {
        base.Awake();
	}
}
