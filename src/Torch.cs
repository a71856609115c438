/*
 * Moves this object every frame to the mouse position, projected into world space at the main
 * camera's near clip plane.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class Torch : MonoBehaviour
{
    private void Update()
    {
        Vector2 mousePos = Mouse.current.position.ReadValue();
        Vector3 worldPos = Camera.main.ScreenToWorldPoint(new Vector3(mousePos.x, mousePos.y, Camera.main.nearClipPlane));
        transform.position = worldPos;
    }
}
