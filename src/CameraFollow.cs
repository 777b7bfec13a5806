/*
 * Smoothly moves the camera toward a point 15 units above the target and 10 units behind it on z.
 * That point is shifted toward the mouse in proportion to the mouse's distance from the screen
 * centre.
 */
using UnityEngine;

public class CameraFollow : MonoBehaviour
{
    public GameObject target;
    public Vector2 offset;
    [Range(0f, 1.0f)]
    public float offsetScaleFactor;
    public float transitionSpeed;
    private Vector3 worldPosPointer;
    private Vector3 smoothVel;

    void Start()
    {
    }

    void Update()
    {
    }

    private void FixedUpdate()
    {
        if (target == null)
            return;

        Vector2 mousePos = UnityEngine.InputSystem.Mouse.current.position.ReadValue();
        Vector2 screenCenter = new Vector2(Screen.width / 2, Screen.height / 2);
        Vector2 dir = (mousePos - screenCenter).normalized;
        // For example, a mouse 200 px right of centre with factor 0.05 shifts the camera 10 units
        // along x.
        float length = ((mousePos - screenCenter).magnitude * offsetScaleFactor);
        transform.position = Vector3.SmoothDamp(transform.position, new Vector3(dir.x*length, 15, dir.y* length - 10) + target.transform.position, ref smoothVel, transitionSpeed);
    }
}
