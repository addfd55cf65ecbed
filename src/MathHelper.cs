/*
 * Extension helpers that turn a 2D direction into a rotation about the z axis and test a float for
 * being near zero.
 */
using UnityEngine;

public static class MathHelper
{
    public static Quaternion DirectionToRotation(this Vector2 direction)
    {
        // Adds 90 degrees to the atan2 angle, so (1, 0) gives 90 degrees and (0, 1) gives 180
        // degrees.
        float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg + 90;
        return Quaternion.AngleAxis(angle, Vector3.forward);
    }

    public static bool IsApproximatelyZero(this float number)
    {
        return Mathf.Approximately(number, 0);
    }
}
