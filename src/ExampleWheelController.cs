/*
 * Spins a rigidbody around its local x axis while the up or down arrow is held. Each frame it
 * scales and clamps the x angular velocity and feeds the result into a material's _MotionAmount
 * float.
 */
using UnityEngine;

public class ExampleWheelController : MonoBehaviour
{
    public float acceleration;
    public Renderer motionVectorRenderer;

    Rigidbody m_Rigidbody;

    void Start()
    {
        m_Rigidbody = GetComponent<Rigidbody>();
        m_Rigidbody.maxAngularVelocity = 100f;
    }

    void Update()
    {
        if (Input.GetKey(KeyCode.UpArrow))
        {
            m_Rigidbody.AddRelativeTorque(new Vector3(-1f, 0, 0) * acceleration, ForceMode.Acceleration);
        }
        else if (Input.GetKey(KeyCode.DownArrow))
        {
            m_Rigidbody.AddRelativeTorque(new Vector3(1f, 0, 0) * acceleration, ForceMode.Acceleration);
        }

        // Example: an x angular velocity of -30 gives 0.3, which the clamp below caps at 0.25.
        var value = -m_Rigidbody.angularVelocity.x / 100;
        if (motionVectorRenderer)
        {
            motionVectorRenderer.material.SetFloat(Uniforms._MotionAmount, Mathf.Clamp(value, -0.25f, 0.25f));
        }
    }

    static class Uniforms
    {
        internal static readonly int _MotionAmount = Shader.PropertyToID("_MotionAmount");
    }
}
