/*
 * Base class for timed tank effects. Pickup pushes true into the pickup subject, which applies the
 * effect and shows the icon and duration on the HUD. If the duration is finite, a coroutine later
 * pushes false, which unapplies the effect, clears the HUD with (null, -1) and destroys the
 * object. Triggering by a Player-tagged collider picks it up once and hides the model.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

public abstract class Powerup : MonoBehaviour
{
    [SerializeField]
    protected float duration;
    [SerializeField]
    protected bool infiniteDuration;
    [SerializeField]
    protected Sprite icon;
    [SerializeField]
    protected Transform model;

    protected Tank tank;

    /// <summary>
    /// Carries the effect state: true means active, false means ended. The subscriptions made in
    /// Start react to both values.
    /// </summary>
    public Subject<bool> pickup = new Subject<bool>();
    bool collected;

    protected void Start()
    {
        pickup.Subscribe(x =>
        {
            if(x)
                Apply();
            else
                Unapply();
        });

        pickup.Subscribe(x =>
        {
            Singleton<PowerupHUD>.Instance.UpdateHUD(x ? icon : null, x ? duration : -1f);
        });
    }

    public virtual void Pickup(Tank tank = null)
    {
        if (tank  != null)
        {
            this.tank = tank;
        }
        pickup.OnNext(true);
    }

    public virtual void Apply()
    {
        if (!infiniteDuration)
        {
            StartCoroutine(Duration());
        }
    }

    public virtual void Unapply()
    {
        // Destroys the whole powerup object, which stays alive with its model hidden until the
        // effect ends.
        Destroy(gameObject);
    }

    protected virtual IEnumerator Duration()
    {
        yield return new WaitForSeconds(duration);
        pickup.OnNext(false);
    }

    protected virtual void OnTriggerEnter(Collider other)
    {
        // Collected guards against repeat triggers, so the effect can be picked up only once.
        if(!collected)
        {
            if (other.CompareTag("Player"))
            {
                var tank = other.GetComponent<Tank>();
                Debug.Log(tank);
                Pickup(tank);
                collected = true;
                model.gameObject.SetActive(false);
            }
        }
        
    }
}
