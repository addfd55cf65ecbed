// Stand-in for UnityEngine's Camera (orthographic), Screen (1080 x 1920 portrait) and Application (engine not available here).
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public bool orthographic = true;
        public float orthographicSize = 5;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0);

        public float aspect => (float)Screen.width / Screen.height;

        public static Camera main
        {
            get
            {
                var cams = Engine.Active<Camera>();
                foreach (var c in cams) if (c.enabled && c.CompareTag("MainCamera")) return c;
                // With no enabled camera tagged MainCamera, any enabled one is returned; Unity's
                // Camera.main gives null then.
                foreach (var c in cams) if (c.enabled) return c;
                return null;
            }
        }

        // orthographic: pixel (origin bottom left) -> world, through the camera's position and half-height
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            float unitsPerPixel = 2 * orthographicSize / Screen.height;
            var local = new Vector3((p.x - Screen.width / 2f) * unitsPerPixel, (p.y - Screen.height / 2f) * unitsPerPixel, p.z);
            return transform.position + transform.rotation * local;
        }
    }

    public static class Screen
    {
        public static int width => 1080;
        public static int height => 1920;
    }

    public static class Application
    {
        public static int targetFrameRate { get; set; } = -1;
    }
}
