/*
 * Reads the Move action from InputConfig every frame and drives the assigned player's tank with
 * it. Input is enabled and disabled together with this component.
 */
using System;
using UniRx;
using UniRx.Triggers;
using UnityEngine;

public class PlayerControls : MonoBehaviour
{
    InputConfig _controls;

    public InputConfig Config
    {
        get { return _controls; }
    }

    IObservable<Vector2> _move;
    public IObservable<Vector2> Move
    {
        get { return _move; }
    }

    public NetworkPlayer player;

    void Awake()
    {
        _controls = new InputConfig();

        var update = this.UpdateAsObservable();
        // Polls the action on each Update rather than reacting to input events, so the tank gets a
        // vector every frame, including zero when idle.
        _move = update.Select(_ => _controls.Character.Move.ReadValue<Vector2>());
        _move.Subscribe(x =>
        {
            player.Tank.MoveInDirection(x);
        }).AddTo(this);
    }

    void OnEnable()
    {
        _controls.Enable();
    }

    void OnDisable()
    {
        _controls.Disable();
    }
}
