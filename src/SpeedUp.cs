/*
 * Adds speedIncrement to the tank's speed while active and subtracts the same amount when the
 * effect ends.
 */
using System.Collections;
using UniRx;
using UnityEngine;
using IEnumerator = System.Collections.IEnumerator;

public class SpeedUp : Powerup
{
    [SerializeField]
    float speedIncrement;
    float previousSpeed;

    public override void Apply()
    {
        previousSpeed = tank.ActualSpeed.Value;
        tank.ActualSpeed.Value += speedIncrement;

        base.Apply();
    }

    public override void Unapply()
    {
        // Subtracts the increment rather than restoring a saved speed, so other speed changes made
        // during the effect remain.
        tank.ActualSpeed.Value -= speedIncrement;

        base.Unapply();
    }
}
