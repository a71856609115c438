using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace Host
{
    /// <summary>
    /// What Unity's scene files hold: the "Menu" (build index 0) and "Main" (1) scenes, built from the
    /// project's own classes with their inspector values and event wiring.
    /// </summary>
    public static class SceneBuilders
    {
        public static void Register()
        {
            // Unity's script execution order: the docks wake before Main reads them.
            Engine.ExecutionOrder[typeof(Main)] = 100;
            SceneManager.ClearScenes();
            SceneManager.AddScene("Menu", MenuScene.Build);
            SceneManager.AddScene("Main", MainScene.Build);
        }

        /// <summary>The objects every scene has: camera, event system, player input and the canvas.</summary>
        public static Transform Common()
        {
            GameObject camera = SceneKit.Obj("Main Camera", null, typeof(Camera));
            camera.tag = "MainCamera";
            GameObject eventSystem = SceneKit.Obj("EventSystem", null, typeof(EventSystem), typeof(PlayerInput));
            SceneKit.Set(eventSystem.GetComponent<PlayerInput>(), "actionAsset", SceneKit.Asset<InputActionAsset>("InputActions"));
            return SceneKit.Obj("Canvas", null, typeof(Canvas)).transform;
        }
    }
}
