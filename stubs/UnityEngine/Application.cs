// Stand-in for UnityEngine.Application, Screen, Resolution and Cursor (Unity engine): plain state; the save folder comes from UNITY_PERSISTENT_DATA_PATH.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        // The save folder is chosen by the host or a test; Unity's folder always exists.
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Path.GetTempPath(), "NonogramRoguelike");
                }
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string version
        {
            get { return "1.0.0"; }
        }

        // Set by Quit; the host ends its loop when it sees it.
        public static bool quitRequested { get; internal set; }

        // No browser here: the address is printed.
        public static void OpenURL(string url)
        {
            Console.WriteLine("[browser] " + url);
        }

        public static void Quit()
        {
            quitRequested = true;
        }

        // Back to start-up state (engine reset between tests).
        internal static void ResetState()
        {
            quitRequested = false;
            Screen.ResetState();
            Cursor.visible = true;
        }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }

        public override string ToString()
        {
            return width + " x " + height;
        }
    }

    public static class Screen
    {
        private static Resolution current = new Resolution { width = 1920, height = 1080 };

        public static Resolution currentResolution
        {
            get { return current; }
        }

        public static int width
        {
            get { return current.width; }
        }

        public static int height
        {
            get { return current.height; }
        }

        public static bool fullScreen { get; set; } = true;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            current = new Resolution { width = width, height = height };
            fullScreen = fullscreen;
        }

        internal static void ResetState()
        {
            current = new Resolution { width = 1920, height = 1080 };
            fullScreen = true;
        }
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }
}
