// Stand-in for Unity Standard Assets' CharacterMotor: each frame it accelerates towards inputMoveDirection times the
// maximum speed, falls with gravity, and moves the CharacterController beside it (or the transform when there is none).
using UnityEngine;

public class CharacterMotor : MonoBehaviour {
    public class CharacterMotorMovement {
        public float maxForwardSpeed = 10f;
        public float maxGroundAcceleration = 30f;
        public float gravity = 10f;
        public float maxFallSpeed = 20f;
        public Vector3 velocity;
    }

    public bool canControl = true;
    public Vector3 inputMoveDirection = Vector3.zero;
    public CharacterMotorMovement movement = new CharacterMotorMovement();

    public void SetVelocity(Vector3 velocity) { movement.velocity = velocity; }

    void Update() {
        Vector3 v = movement.velocity;
        Vector3 desired = canControl ? inputMoveDirection * movement.maxForwardSpeed : Vector3.zero;
        Vector3 change = new Vector3(desired.x - v.x, 0f, desired.z - v.z);
        float step = movement.maxGroundAcceleration * Time.deltaTime;
        Vector3 flat = new Vector3(v.x, 0f, v.z) + (change.magnitude > step ? change.normalized * step : change);
        float fall = Mathf.Max(v.y - movement.gravity * Time.deltaTime, -movement.maxFallSpeed);
        v = new Vector3(flat.x, fall, flat.z);
        CharacterController cc = GetComponent<CharacterController>();
        if (cc != null && cc.enabled) {
            cc.Move(v * Time.deltaTime);
            if (cc.isGrounded) v.y = 0f;
        } else {
            transform.position += v * Time.deltaTime;
        }
        movement.velocity = v;
    }
}
