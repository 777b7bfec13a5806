/*
 * Raises the tank's rotate speed by a fixed amount on Apply and removes the same amount on
 * Unapply, then defers to Powerup.
 */
using UnityEngine;

public class TurnSpeedUp : Powerup
{
    [SerializeField] private float turnSpeedIncrease;

    private float previousTurnSpeed;

    public override void Apply()
    {
        previousTurnSpeed = tank.RotateSpeed.Value;
        tank.RotateSpeed.Value += turnSpeedIncrease;

        base.Apply();
    }

    public override void Unapply()
    {
        tank.RotateSpeed.Value -= turnSpeedIncrease;

        base.Unapply();
    }
}
