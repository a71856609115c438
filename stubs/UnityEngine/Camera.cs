// Stand-in for UnityEngine.Camera (Unity engine): no rendering; screen and world coordinates are the same.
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

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return position;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return position;
        }
    }
}
