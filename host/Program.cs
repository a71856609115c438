using System;
using System.IO;

namespace Host
{
    public static class Program
    {
        /// <summary>Starts the game at the menu and plays the commands typed on standard input.</summary>
        public static int Main(string[] args)
        {
            string saveFolder = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
            if (string.IsNullOrEmpty(saveFolder))
            {
                saveFolder = Path.Combine(Environment.CurrentDirectory, "save");
            }
            // Unity seeds Random differently on each launch.
            Shell.Start(saveFolder, Environment.TickCount);
            Shell shell = new Shell(Console.Out);
            Console.WriteLine("Game started (save folder: " + saveFolder + "). " + Shell.Help);
            Console.Write(Shell.Screen());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                try
                {
                    if (!shell.Run(line))
                    {
                        break;
                    }
                }
                // A mistyped name, address or number is refused; the next command runs.
                catch (Exception e) when (e is ArgumentException || e is FormatException || e is OverflowException)
                {
                    Console.WriteLine(e.Message);
                }
            }
            return 0;
        }
    }
}
