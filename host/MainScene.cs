using UnityEngine;

namespace Host
{
    /// <summary>The "Main" scene.</summary>
    public static class MainScene
    {
        public static void Build()
        {
            Transform canvas = SceneBuilders.Common();
        }
    }
}
