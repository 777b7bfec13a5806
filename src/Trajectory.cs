using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The bouncing path of a shot. Bullet moves by the same Move rule, so a predicted path is the
/// path a bullet flies.
/// </summary>
public class Trajectory
{
    /// <summary>
    /// The origin, each bounce point and the end point of a shot that bounces off "Reflect" walls
    /// maxReflections times at most and flies maxDistance at most.
    /// </summary>
    public Vector3[] CalculateTrajectory(Vector3 origin, Vector3 direction, float maxDistance, int maxReflections)
    {
        List<Vector3> points = new List<Vector3> { origin };
        direction = direction.normalized;
        for (int reflections = 0; Move(ref origin, ref direction, ref maxDistance) && reflections < maxReflections; reflections++)
        {
            points.Add(origin);
        }
        points.Add(origin);
        return points.ToArray();
    }

    /// <summary>
    /// Moves position along direction by up to distance. On meeting a "Reflect" wall it stops at the
    /// wall, turns direction off it, takes the way travelled from distance and returns true.
    /// </summary>
    public static bool Move(ref Vector3 position, ref Vector3 direction, ref float distance)
    {
        if (Physics.Raycast(position, direction, out RaycastHit hit, distance, LayerMask.GetMask("Reflect")))
        {
            distance -= hit.distance;
            position = hit.point;
            direction = Vector3.Reflect(direction, hit.normal);
            return true;
        }
        position += direction * distance;
        distance = 0f;
        return false;
    }
}
