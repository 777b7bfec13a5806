using UnityEngine;

/// <summary>
/// Flies along its forward at the owner's BulletSpeed and bounces off "Reflect" walls. It is gone
/// at the wall after the owner's MaxReflections bounces, or once MaxShotDistance is travelled.
/// </summary>
public class Bullet : MonoBehaviour
{
    public Tank owner;

    private int numReflections;
    private float speed;
    private int maxReflections;
    private float distanceLeft;

    public int GetNumReflections() => numReflections;

    void Start()
    {
        // Taken at the start, so the bullet flies on unchanged if its owner is destroyed.
        speed = owner.BulletSpeed.Value;
        maxReflections = owner.MaxReflections.Value;
        distanceLeft = owner.MaxShotDistance.Value;
    }

    void FixedUpdate()
    {
        float step = Mathf.Min(speed * Time.fixedDeltaTime, distanceLeft);
        distanceLeft -= step;
        Vector3 position = transform.position;
        Vector3 direction = transform.forward;
        while (Trajectory.Move(ref position, ref direction, ref step))
        {
            if (numReflections == maxReflections)
            {
                Destroy(gameObject);
                return;
            }
            numReflections++;
        }
        transform.position = position;
        transform.rotation = Quaternion.LookRotation(direction);
        if (distanceLeft <= 0f)
            Destroy(gameObject);
    }
}
