/*
 * The wheel sample: ExampleWheelController is in no game scene, so this program does the host's part.
 * It builds a scene with a wheel (its Rigidbody, a Renderer whose material the controller feeds),
 * holds the key named by its first argument (the up arrow when none is given, e.g. DownArrow, or None
 * for no key) for half a second through the host's commands, then prints the motion amount the
 * controller fed to the material.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    static Renderer motionRenderer;

    static void Main(string[] args) {
        string key = args.Length > 0 ? args[0] : "UpArrow";
        Engine.RegisterScene(0, () => {
            GameObject wheel = new GameObject("Wheel");
            wheel.AddComponent<Rigidbody>();
            motionRenderer = new GameObject("MotionVectors").AddComponent<Renderer>();
            ExampleWheelController controller = wheel.AddComponent<ExampleWheelController>();
            controller.acceleration = 20f;
            controller.motionVectorRenderer = motionRenderer;
        });
        SceneManager.LoadScene(0);

        for (int frame = 0; frame < 30; frame++) {
            Engine.Execute("key " + key); // one frame with the key held
        }
        Engine.Execute("show Rigidbody.angularVelocity");
        float motion = motionRenderer.material.GetFloat(Shader.PropertyToID("_MotionAmount"));
        System.Console.WriteLine("_MotionAmount = " + motion.ToString(System.Globalization.CultureInfo.InvariantCulture));
    }
}
