// Stand-in for UnityEngine.RectTransformUtility: world to screen point through a camera.
namespace UnityEngine
{
    public static class RectTransformUtility
    {
        // A null camera is an overlay canvas: the world point is the screen point.
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            return cam == null ? (Vector2)worldPoint : (Vector2)cam.WorldToScreenPoint(worldPoint);
        }
    }
}
