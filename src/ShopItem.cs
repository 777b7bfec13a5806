using UnityEngine;

/// <summary>
/// Sells a powerup for score to a Player-tagged object inside the trigger.
/// </summary>
[RequireComponent (typeof(Collider))]
public class ShopItem : MonoBehaviour
{
    [SerializeField]
    int cost;
    [SerializeField]
    Powerup powerup;

    bool interactable;
    Player interactWith;

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            interactable = true;
            interactWith = other.GetComponent<Player>();
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            interactable = false;
        }
    }

    /// <summary>
    /// Score is deducted when the buyer is inside the trigger and it covers cost. The powerup is
    /// picked up only if the buyer also has a Tank.
    /// </summary>
    public bool AttemptBuy()
    {
        if(interactable && cost <= interactWith.Score.Value)
        {
            interactWith.Score.Value -= cost;

            var tank = interactWith.GetComponent<Tank>();

            if (tank != null)
            {
                powerup.Pickup(tank);
            }

            return true;
        }
        return false;
    }
}
