using UnityEngine;

namespace Host
{
    /// <summary>The "Menu" scene.</summary>
    public static class MenuScene
    {
        public static void Build()
        {
            Transform canvas = SceneBuilders.Common();
        }
    }
}
