/*
 * Steers a character toward Destination by writing a direction into its CharacterMotor input each
 * time Update is called, and sets Complete once within 0.08 units.
 */
using UnityEngine;

public class ControlLerp
{
    public CharacterMotor Mtr;
    public CharacterController Ctrl;
    public Rigidbody Rb;

    public Transform T;
    public Vector3 Destination;
    public bool Complete = false;

    public ControlLerp(GameObject G)
    {
        Mtr = G.GetComponent<CharacterMotor>();
        Ctrl = G.GetComponent<CharacterController>();
        Rb = G.GetComponent<Rigidbody>();
        T = G.transform;
    }

    public void Update()
    {
        Vector3 dif = T.position - Destination;

        if (dif.magnitude < 0.08f)
        {
            Complete = true;
            return;
        }

        float d = Ctrl.velocity.magnitude * Ctrl.velocity.magnitude;
        d = d / (2 * Mtr.movement.maxGroundAcceleration);

        // With speed 2 and maxGroundAcceleration 4, d is 4/8 = 0.5 and ml is 0.5*4*0.5 = 1, so
        // input is cleared within 1 unit.
        float ml = 0.5f * Mtr.movement.maxGroundAcceleration * d;

        if (dif.magnitude <= Mathf.Abs(ml))
        {
            Mtr.inputMoveDirection = Vector3.zero;
            return;
        }

        // dif points from Destination to the character, so it is negated.
        Mtr.inputMoveDirection = -dif.normalized;
    }

}
