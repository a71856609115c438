// Stand-in for UnityEngine.Debug: log lines go to standard error so standard output stays the host's.
namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message)
        {
            System.Console.Error.WriteLine(message);
        }

        public static void Log(object message, Object context)
        {
            System.Console.Error.WriteLine(message);
        }

        public static void LogError(object message)
        {
            // Unity adds no "Error: " prefix; it marks the entry with an error log type instead.
            System.Console.Error.WriteLine("Error: " + message);
        }

        public static void LogError(object message, Object context)
        {
            System.Console.Error.WriteLine("Error: " + message);
        }

        public static void LogException(System.Exception exception)
        {
            System.Console.Error.WriteLine("Exception: " + exception);
        }
    }
}
