/*
 * Raises the tank's maximum reflections by one while active and lowers it by one when the effect
 * ends.
 */
using UniRx;
using UnityEngine;

public class ReflectionUp : Powerup
{
    int previousReflections;

    public override void Apply()
    {
        previousReflections = tank.MaxReflections.Value;
        tank.MaxReflections.Value += 1;

        base.Apply();
    }

    public override void Unapply()
    {
        tank.MaxReflections.Value -= 1;

        base.Unapply();
    }
}
