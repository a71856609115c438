/*
 * Reports whether an object's position projects within the main camera's screen bounds, edges
 * included, comparing screen x and y only.
 */
using UnityEngine;

public static class StaticUIMethods
{
    public static bool IsOnScreen(GameObject gameObject)
    {
        Vector2 screenPosition = Camera.main.WorldToScreenPoint(gameObject.transform.position);
        bool isXInScreen = screenPosition.x >= 0 && screenPosition.x <= Screen.width;
        bool isYInScreen = screenPosition.y >= 0 && screenPosition.y <= Screen.height;

        return isXInScreen && isYInScreen;
    }
}
