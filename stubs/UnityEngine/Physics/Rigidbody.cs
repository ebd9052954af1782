// Stand-in for the Unity engine: Rigidbody (state only: no simulation moves it) and CharacterController (moves its transform, stands on colliders below).
using System;

namespace UnityEngine {
    [Flags] public enum RigidbodyConstraints { None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezePosition = 14, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64, FreezeRotation = 112, FreezeAll = 126 }
    public enum RigidbodyInterpolation { None = 0, Interpolate = 1, Extrapolate = 2 }
    public enum CollisionDetectionMode { Discrete = 0, Continuous = 1, ContinuousDynamic = 2, ContinuousSpeculative = 3 }
    [Flags] public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    public class Rigidbody : Component {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public RigidbodyConstraints constraints { get; set; }
        public bool freezeRotation {
            get { return (constraints & RigidbodyConstraints.FreezeRotation) == RigidbodyConstraints.FreezeRotation; }
            set { constraints = value ? constraints | RigidbodyConstraints.FreezeRotation : constraints & ~RigidbodyConstraints.FreezeRotation; }
        }
        public RigidbodyInterpolation interpolation { get; set; }
        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }
        bool sleeping;
        public void Sleep() { sleeping = true; }

        /// <summary>A force changes the velocity as one physics step would; nothing then moves the body.</summary>
        public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }
        /// <summary>
        /// Unity accumulates forces and applies them in the next physics step, so its velocity
        /// reads unchanged until then; here velocity changes at once.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode) {
            if (isKinematic) return;
            velocity += Change(force, mode);
            sleeping = false;
        }
        public void AddForce(float x, float y, float z) { AddForce(new Vector3(x, y, z), ForceMode.Force); }
        public void AddForce(float x, float y, float z, ForceMode mode) { AddForce(new Vector3(x, y, z), mode); }
        Vector3 Change(Vector3 f, ForceMode mode) {
            float m = mass > 0f ? mass : 1f;
            switch (mode) {
                case ForceMode.Impulse: return f / m;
                case ForceMode.VelocityChange: return f;
                case ForceMode.Acceleration: return f * Time.fixedDeltaTime;
                default: return f / m * Time.fixedDeltaTime;
            }
        }
    }

    /// <summary>Move shifts the transform; a downward move stops on the first collider below (within the move), which makes it grounded. No side collisions.</summary>
    public class CharacterController : Collider {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public float skinWidth { get; set; } = 0.08f;
        public float stepOffset { get; set; } = 0.3f;
        public float minMoveDistance { get; set; } = 0.001f;
        public Vector3 velocity { get; private set; }
        public bool isGrounded { get; private set; }
        public CollisionFlags collisionFlags { get; private set; }

        internal override bool LocalBox(out Vector3 min, out Vector3 max) {
            Vector3 h = new Vector3(radius, Mathf.Max(radius, height * 0.5f), radius);
            min = center - h; max = center + h;
            return true;
        }

        public CollisionFlags Move(Vector3 motion) {
            Vector3 start = transform.position;
            collisionFlags = CollisionFlags.None;
            isGrounded = false;
            // A move with positive y skips the ground test entirely, so nothing blocks it and
            // Above is never reported, unlike Unity's Move, which collides on every side.
            if (motion.y <= 0f) {
                // the controller's foot, then a ray down through the vertical part of the move
                float foot = Mathf.Max(radius, height * 0.5f) * Mathf.Abs(transform.lossyScale.y);
                Vector3 bottom = transform.TransformPoint(center) + Vector3.down * foot;
                float reach = -motion.y + skinWidth + 0.001f;
                bool wasEnabled = enabled;
                enabled = false;
                // The ground test is a single ray from the bottom centre, so a controller whose
                // centre is past a ledge falls even while its radius still overlaps the ledge;
                // Unity sweeps the whole capsule.
                bool hit = Physics.Raycast(new Ray(bottom + Vector3.up * stepOffset, Vector3.down), out RaycastHit h, reach + stepOffset, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore);
                enabled = wasEnabled;
                if (hit) {
                    motion.y = h.point.y - bottom.y;
                    isGrounded = true;
                    collisionFlags = CollisionFlags.Below;
                }
            }
            if (motion.magnitude >= minMoveDistance) transform.position = start + motion;
            velocity = Time.deltaTime > 0f ? (transform.position - start) / Time.deltaTime : Vector3.zero;
            return collisionFlags;
        }

        /// <summary>Moves at speed (horizontal, per second) with gravity, as Unity's SimpleMove; true when grounded.</summary>
        public bool SimpleMove(Vector3 speed) {
            fallSpeed = isGrounded ? 0f : fallSpeed + Physics.gravity.y * Time.deltaTime;
            Move(new Vector3(speed.x, fallSpeed, speed.z) * Time.deltaTime);
            return isGrounded;
        }
        float fallSpeed;
    }
}
