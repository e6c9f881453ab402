// Stand-in for the processor's console, error log, environment and file system, written from
// what ControlSystem.cs calls. It is not the Crestron SDK.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Crestron.SimplSharp
{
    public delegate void ConsoleCommandFunction(string commandParameters);

    public static class CrestronConsole
    {
        static readonly Dictionary<string, ConsoleCommandFunction> commands = new Dictionary<string, ConsoleCommandFunction>(StringComparer.OrdinalIgnoreCase);

        public static void PrintLine(string message)
        {
            Console.WriteLine(message);
        }

        public static void PrintLine(string format, params object[] args)
        {
            Console.WriteLine(format, args);
        }

        public static void AddNewConsoleCommand(ConsoleCommandFunction function, string command, string help)
        {
            commands[command] = function;
        }

        /// <summary>
        /// Runs a line typed at the processor's console: the first word names a command added
        /// above, the rest is handed to it.
        /// </summary>
        public static void RunCommand(string line)
        {
            string[] words = line.Trim().Split(new[] { ' ' }, 2);
            ConsoleCommandFunction function;
            if (commands.TryGetValue(words[0], out function))
                function(words.Length > 1 ? words[1].Trim() : "");
            else
                Console.WriteLine("Bad or incomplete command: " + words[0]);
        }
    }

    public static class ErrorLog
    {
        public static void Error(string format, params object[] args)
        {
            Console.Error.WriteLine("Error: " + (args.Length == 0 ? format : string.Format(format, args)));
        }

        public static void Exception(string message, Exception ex)
        {
            Console.Error.WriteLine("Exception: " + message + " " + ex);
        }
    }

    public static class CrestronEnvironment
    {
        public static void Sleep(int milliseconds)
        {
            Thread.Sleep(milliseconds);
        }
    }
}

namespace Crestron.SimplSharp.CrestronIO
{
    public static class Directory
    {
        /// <summary>
        /// The files in a folder below the current directory. Backslashes in the path are folder
        /// separators, and each path returned starts with the path given, e.g. "NVRAM\IrDrivers\tv.ir".
        /// </summary>
        public static string[] GetFiles(string path)
        {
            return System.IO.Directory.GetFiles(LocalPath(path)).Select(file => path + System.IO.Path.GetFileName(file)).OrderBy(file => file, StringComparer.Ordinal).ToArray();
        }

        public static bool Exists(string path)
        {
            return System.IO.Directory.Exists(LocalPath(path));
        }

        internal static string LocalPath(string path)
        {
            return path.Replace('\\', System.IO.Path.DirectorySeparatorChar);
        }
    }
}
