// Stand-in for Steamworks.NET (SteamAPI, SteamUserStats): no Steam client runs here, so this is a plain in-memory store of stats and achievements.
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamAPI
    {
        internal static bool initialized;

        public static bool Init()
        {
            initialized = true;
            return true;
        }

        public static void Shutdown()
        {
            initialized = false;
        }
    }

    public static class SteamUserStats
    {
        private static readonly Dictionary<string, int> stats = new Dictionary<string, int>();
        private static readonly HashSet<string> achievements = new HashSet<string>();

        // An unset stat reads 0.
        public static bool GetStat(string name, out int value)
        {
            value = 0;
            if (!SteamAPI.initialized)
            {
                return false;
            }
            stats.TryGetValue(name, out value);
            return true;
        }

        public static bool SetStat(string name, int value)
        {
            if (!SteamAPI.initialized)
            {
                return false;
            }
            stats[name] = value;
            return true;
        }

        public static bool GetAchievement(string name, out bool achieved)
        {
            achieved = SteamAPI.initialized && achievements.Contains(name);
            return SteamAPI.initialized;
        }

        public static bool SetAchievement(string name)
        {
            if (!SteamAPI.initialized)
            {
                return false;
            }
            achievements.Add(name);
            return true;
        }

        // Values are held as soon as they are set; storing only needs the API to be up.
        public static bool StoreStats()
        {
            return SteamAPI.initialized;
        }
    }
}
