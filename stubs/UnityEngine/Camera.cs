// Stand-in for UnityEngine.Camera (Unity engine): no rendering; the view maps the 1920x1080 layout onto
// the screen's size, as a canvas scaled to its reference resolution.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float nearClipPlane { get; set; } = 0.3f;

        private static Camera lastMain;

        // The first active, enabled camera tagged MainCamera (the last one found while it still is).
        public static Camera main
        {
            get
            {
                if (lastMain != null && lastMain.isActiveAndEnabled && lastMain.CompareTag("MainCamera"))
                {
                    return lastMain;
                }
                foreach (Camera camera in FindObjectsByType<Camera>(FindObjectsSortMode.None))
                {
                    if (camera.isActiveAndEnabled && camera.CompareTag("MainCamera"))
                    {
                        lastMain = camera;
                        return camera;
                    }
                }
                return null;
            }
        }

        // The canvas's reference height. A camera canvas follows the camera, so its moves (shakes)
        // leave the UI where it is on screen.
        private const float referenceHeight = 1080f;

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float scale = referenceHeight / Screen.height;
            return new Vector3(position.x * scale, position.y * scale, position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            float scale = Screen.height / referenceHeight;
            return new Vector3(position.x * scale, position.y * scale, position.z);
        }
    }
}
