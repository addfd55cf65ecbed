// Stand-in for UnityEngine's 3-D Rigidbody, as far as spinning a wheel needs (engine not available here).

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }

    // Spins only: torque turns into angular velocity (radians per second, inertia taken as the mass),
    // which turns the transform each fixed step.
    public class Rigidbody : Component
    {
        public float mass = 1f;
        public float maxAngularVelocity = 7f;
        public Vector3 angularVelocity;
        Vector3 spinUp; // angular acceleration summed until the next step

        public Rigidbody() { Physics2DWorld.Touch(true); }

        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            Vector3 worldTorque = transform.rotation * torque;
            switch (mode)
            {
                case ForceMode.Force: spinUp += worldTorque / mass; break;
                case ForceMode.Acceleration: spinUp += worldTorque; break;
                case ForceMode.Impulse: angularVelocity += worldTorque / mass; break;
                case ForceMode.VelocityChange: angularVelocity += worldTorque; break;
            }
        }

        internal void Step(float dt)
        {
            angularVelocity += spinUp * dt;
            spinUp = Vector3.zero;
            float speed = angularVelocity.magnitude;
            if (speed > maxAngularVelocity) { angularVelocity *= maxAngularVelocity / speed; speed = maxAngularVelocity; }
            if (speed > 0) transform.rotation = Quaternion.AngleAxis(speed * dt * 180f / System.MathF.PI, angularVelocity / speed) * transform.rotation;
        }
    }
}
