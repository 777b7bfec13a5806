/*
 * Each call adds a new power-up slot under this object, sets its duration and sprite, and runs the
 * countdown on the slot itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class PowerupHUD : Singleton<PowerupHUD>
{
    [SerializeField]
    private PowerUpSlot powerUpSlotPrefab;

    public void UpdateHUD(Sprite icon, float duration)
    {
        PowerUpSlot slot = Instantiate(this.powerUpSlotPrefab, this.transform);
        // The duration must be set before the coroutine starts, or the countdown begins at zero.
        slot.Duration = duration; 
        slot.iconImage.sprite = icon;
        slot.StartCoroutine(slot.ShowIcon());
    }

}
