/*
 * Asks Unity for 60 frames per second once at startup, for the whole application.
 */
using UnityEngine;

/// <summary>
/// Fixes the frame rate to 60fps iOS style
/// </summary>
public class FPSFix : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        Application.targetFrameRate = 60;
    }
}
