/*
 * Sets the shared property's name to NewName once it has any users, or after five frames
 * otherwise, then removes this component.
 */
using UnityEngine;

public class SVRenamer : MonoBehaviour {
	public SharedProperty Property;

	public string NewName;

	int Frames = 5;

	void Update () {
		if (Property.Users != null && (Property.Users.Count > 0)) {
			Property.Name = NewName;

            Destroy(this);
        } else
        {
            Frames--;
            if (Frames <= 0)
            {
                Property.Name = NewName;

                Destroy(this);
            }
        }

	}
}
