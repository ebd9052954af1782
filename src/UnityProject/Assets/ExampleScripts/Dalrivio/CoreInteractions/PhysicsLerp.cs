/*
 * Caches a character's CharacterMotor, Rigidbody and GameObject. Init reads the motor's forward
 * speed limit into MaxSpeed and clears the done flag.
 */
using UnityEngine;

public class PhysicsLerp
{
    public CharacterMotor RigidMotor;
    public Rigidbody RigidSource;

    public GameObject Source;

    public Vector3 TargetLocation = Vector3.zero;
    public Quaternion TargetOrientation = Quaternion.identity;
    public Vector3 TargetVelocity = Vector3.zero;

    bool isDone = false;
    public bool Done { get { return isDone; } }

    public float MaxSpeed = 0.0f;

    public PhysicsLerp(GameObject G)
    {
        RigidMotor = G.GetComponent<CharacterMotor>();
        RigidSource = G.GetComponent<Rigidbody>();
        Source = G;
    }

    void Init()
    {
        // Without a CharacterMotor, MaxSpeed keeps its earlier value, 0 unless set.
        if (RigidMotor != null)
        {
            MaxSpeed = RigidMotor.movement.maxForwardSpeed;
        }

        isDone = false;
    }

    void Update()
    {
    }

}
