/*
 * Sets the orthographic size once at start from the screen aspect; ResizeCamera is public so it
 * can be run again.
 */
using UnityEngine;

/// <summary>
/// Resize the camera on different resolutions
/// </summary>
[RequireComponent(typeof(Camera))]
public class CameraResizer : MonoBehaviour
{
    void Start()
    {
        ResizeCamera();
    }

    public void ResizeCamera()
    {
        Camera camera = GetComponent<Camera>();

        // aspect ratio
        float aspect = (float)Screen.width / Screen.height;

        // desired aspect ratio
        float targetaspect = 0.5628518f; // 600x1066

        // if the screen is wider than the target, don't do anything, because it'll already fit
        if (aspect > targetaspect)
        {
            camera.orthographicSize = 5.333333f;
            return;
        }

        // On narrower screens the size is 12 × height / width / 4, so 1080×2340 gives 6.5. At the
        // target aspect this gives about 5.33, which matches the wide-screen value.
        float viewportWidth = 12;
        float viewportHeight = viewportWidth / Screen.width * Screen.height;

        camera.orthographicSize = viewportHeight / 4;
    }
}
