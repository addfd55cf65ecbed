/*
 * Shakes the main camera back and forth along a direction. Shake puts this component on the main
 * camera the first time it is needed; Update then offsets the camera from where it rested by a
 * cosine wave whose size falls linearly from the given strength to nothing over the duration, and
 * puts the camera back at the end. It runs on unscaled time, so a shake lasts as long during slow
 * motion. A new shake replaces a running one but keeps the rest position.
 */
using UnityEngine;

public class CameraShake : MonoBehaviour
{
    const float Frequency = 15f;

    Vector3 restPosition;
    Vector2 direction;
    float strength;
    float duration;
    float elapsed;
    bool isShaking;

    public static void Shake(float strength, float duration, Vector2 direction)
    {
        Camera camera = Camera.main;
        if (camera == null)
        {
            return;
        }

        CameraShake cameraShake = camera.GetComponent<CameraShake>();
        if (cameraShake == null)
        {
            cameraShake = camera.gameObject.AddComponent<CameraShake>();
        }
        cameraShake.StartShake(strength, duration, direction);
    }

    void StartShake(float strength, float duration, Vector2 direction)
    {
        if (!isShaking)
        {
            restPosition = transform.localPosition;
            isShaking = true;
        }
        this.strength = strength;
        this.duration = duration;
        this.direction = direction.normalized;
        elapsed = 0;
    }

    void Update()
    {
        if (!isShaking)
        {
            return;
        }

        elapsed += Time.unscaledDeltaTime;
        if (elapsed >= duration)
        {
            transform.localPosition = restPosition;
            isShaking = false;
            return;
        }

        float size = strength * (1 - elapsed / duration) * Mathf.Cos(elapsed * Frequency * 2 * Mathf.PI);
        transform.localPosition = restPosition + (Vector3)(direction * size);
    }
}
