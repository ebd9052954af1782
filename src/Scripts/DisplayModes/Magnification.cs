/*
 * Scales the object by Value when the vision mode is applied, and restores the scale saved at that
 * moment when it is unapplied.
 */
using UnityEngine;

public class Magnification : VisionModeEffect
{
    public float Value = 1;
    public Vector3 OriginalScale;

	public override void Apply()
	{
        OriginalScale = transform.localScale;
        transform.localScale *= Value;
		base.Apply();
	}

	public override void Unapply()
	{
        transform.localScale = OriginalScale;
        base.Unapply();
	}
}
