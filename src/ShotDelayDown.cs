/*
 * A powerup whose Apply only starts the base duration timer.
 */
using UniRx;
using UnityEngine;

public class ShotDelayDown : Powerup
{
    [SerializeField]
    private float shotDelay;

    public override void Apply()
    {
        base.Apply();
    }
}
