/*
 * Converts between 2D directions and angles in degrees, measured from straight down toward +x:
 * down is 0, right 90, up 180 and left 270. For directions in the XY plane, the two direction
 * methods undo each other.
 */
using UnityEngine;

public class Utils2d
{
    public static float CalculateAngleBetweenObjectAndTargetPositions(Vector3 objectPosition, Vector3 targetPosition)
    {
        var direction = targetPosition - objectPosition;
        var angle = CalculateAngleByDirection(direction);

        return angle;
    }

    public static float CalculateAngleByDirection(Vector3 direction)
    {
        var angle = Vector3.Angle(direction, Vector3.down);
        // Vector3.Angle is unsigned and runs from 0 to 180, so directions with negative x are
        // mirrored into 180 to 360.
        if (direction.x < 0)
        {
            angle = 360 - angle;
        }
        return angle;
    }

    public static Vector3 CalculateDirectionByAngle(float angle)
    {
        // Rotating down by 90 degrees about the z axis gives (1, 0, 0), which matches the angle
        // convention above.
        return Quaternion.AngleAxis(angle, Vector3.forward) * Vector3.down;
    }
}
