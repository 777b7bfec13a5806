/*
 * Switches the tank to a configured bullet type while active and restores the type saved at apply
 * when the effect ends.
 */
using UnityEngine;

public class ShotChange : Powerup
{
    [SerializeField]
    private int bulletTypeIndex;
    int originalBullet;

    public override void Apply()
    {
        originalBullet = tank.SelectedBulletType.Value;
        tank.SelectedBulletType.Value = bulletTypeIndex;

        base.Apply();
    }

    public override void Unapply()
    {
        tank.SelectedBulletType.Value = originalBullet;

        base.Unapply();
    }
}
