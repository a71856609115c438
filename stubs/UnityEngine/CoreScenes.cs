// Stand-in for UnityEngine.SceneManagement: scenes are built by builders that the host registers
// (name, build index); LoadScene destroys the active scene's objects (not DontDestroyOnLoad ones)
// at the start of the next frame and builds the next scene with its Awake calls deferred to the end.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal int handle;
        internal string sceneName;
        internal int index;

        public string name
        {
            get { return sceneName; }
        }

        public int buildIndex
        {
            get { return index; }
        }
    }

    public static class SceneManager
    {
        internal const int DontDestroyOnLoadHandle = -1;
        private static readonly List<(string name, Action build)> builders = new List<(string, Action)>();
        private static Scene activeScene = new Scene { handle = 1, sceneName = "", index = -1 };
        private static int nextHandle = 2;
        private static int? pendingLoad;

        internal static int ActiveHandle
        {
            get { return activeScene.handle; }
        }

        /// <summary>Registers a scene builder; its build index is the order of registration.</summary>
        public static void AddScene(string name, Action build)
        {
            builders.RemoveAll(b => b.name == name);
            builders.Add((name, build));
        }

        public static void ClearScenes()
        {
            builders.Clear();
        }

        internal static void ResetScenes()
        {
            activeScene = new Scene { handle = 1, sceneName = "", index = -1 };
            pendingLoad = null;
        }

        internal static Scene GetSceneByHandle(int handle)
        {
            if (handle == activeScene.handle)
            {
                return activeScene;
            }
            return new Scene { handle = handle, sceneName = handle == DontDestroyOnLoadHandle ? "DontDestroyOnLoad" : "", index = -1 };
        }

        public static Scene GetActiveScene()
        {
            return activeScene;
        }

        public static void LoadScene(string sceneName)
        {
            int index = builders.FindIndex(b => b.name == sceneName);
            if (index < 0)
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            pendingLoad = index;
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            pendingLoad = sceneBuildIndex;
        }

        internal static void ProcessPendingLoad()
        {
            if (pendingLoad == null)
            {
                return;
            }
            int index = pendingLoad.Value;
            pendingLoad = null;
            LoadNow(index);
        }

        /// <summary>Unloads the active scene and builds the given one now.</summary>
        internal static void LoadNow(int index)
        {
            int oldHandle = activeScene.handle;
            foreach (GameObject go in Engine.AllGameObjects())
            {
                if (go.transform.parent == null && go.sceneHandle == oldHandle)
                {
                    Engine.DestroyNow(go);
                }
            }
            activeScene = new Scene { handle = nextHandle++, sceneName = builders[index].name, index = index };
            Engine.BuildDeferred(builders[index].build);
        }
    }
}
