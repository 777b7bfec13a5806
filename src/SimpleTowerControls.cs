/*
 * Aims the turret at the mouse position projected onto a horizontal plane at muzzle height. A left
 * click fires, and an optional line renderer shows the aim. All of it runs only while the tank is
 * Active.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.InputSystem;

public class SimpleTowerControls : MonoBehaviour
{
    private Tank _tank;

    private UnityEngine.Camera _camera;
    private PlayerControls _playerControls;

    Plane mousePlane;
    Vector3 worldPosPointer;

    public Texture2D crossHair;
    public LineRenderer lineRenderer;

    void Awake()
    {
        _tank = GetComponent<Tank>();
        _playerControls = GetComponent<PlayerControls>();
        _camera = Camera.main;
        // With normal down and distance d, the plane holds the points where y equals d, which is
        // the muzzle height at Awake.
        mousePlane = new Plane(Vector3.down, _tank.MuzzlePosition.y);
    }

    // Start is called before the first frame update
    void Start()
    {
        // The hotspot is placed at the texture's centre, so the crosshair's middle marks the
        // pointer.
        Cursor.SetCursor(crossHair, new Vector2(crossHair.width / 2, crossHair.height / 2), CursorMode.Auto);

        _tank.State.Subscribe(x =>
        {
            if (lineRenderer == null) return;

            // Shows the aim line only while the tank is Active.
            lineRenderer.enabled = x == Tank.TankState.Active;
        }).AddTo(this);
    }

    // Update is called once per frame
    void Update()
    {
        if (_tank.State.Value != Tank.TankState.Active) return;

        Vector3 pointerPosition = (Vector3)Mouse.current.position.ReadValue();

        Ray ray = UnityEngine.Camera.main.ScreenPointToRay(pointerPosition);
        float origin;

        // A ray that misses the plane leaves the previous pointer position in use.
        if(mousePlane.Raycast(ray, out origin))
        {
            worldPosPointer = ray.GetPoint(origin);
        }

        _tank.TowerLookAt(worldPosPointer);

        if (Mouse.current.leftButton.wasPressedThisFrame)
        {
            _tank.TowerShoot();
        }

        if (lineRenderer == null) return;

        lineRenderer.SetPosition(0, _tank.MuzzlePosition); 
        // The line's end is flattened to muzzle height, so the guide stays horizontal.
        lineRenderer.SetPosition(1, new Vector3(worldPosPointer.x, _tank.MuzzlePosition.y, worldPosPointer.z));
    }
}
