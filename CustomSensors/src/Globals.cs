using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace CustomSensors
{
    /// <summary>
    /// What the sensors share: how they were started, their error result and their help.
    /// </summary>
    public static class Globals
    {
        /// <summary>
        /// True when no interactive user runs the sensor, as when the monitoring service starts it
        /// and reads its output.
        /// </summary>
        public static bool RunByService()
        {
            return Console.IsOutputRedirected;
        }

        /// <summary>
        /// Prints the exception's message as the error result and ends the process with exit code 2.
        /// </summary>
        public static void HandleError(Exception ex)
        {
            HandleError(ex.Message, true);
        }

        /// <summary>
        /// Prints the message as the error result, "0:message", and sets exit code 2; with exit the
        /// process ends at once.
        /// </summary>
        public static void HandleError(string message, bool exit)
        {
            Console.WriteLine("0:" + message);
            Environment.ExitCode = 2;
            if (exit)
            {
                Environment.Exit(2);
            }
        }

        /// <summary>
        /// Prints the usage after the program's name, each help line and what the sensor returns,
        /// then ends the process with exit code 1.
        /// </summary>
        public static void ShowHelp(string usage, List<string> help, string returns)
        {
            Console.WriteLine("Usage:");
            Console.WriteLine(Path.GetFileName(Assembly.GetEntryAssembly().Location) + " " + usage);
            Console.WriteLine();
            foreach (string line in help)
            {
                Console.WriteLine(line);
            }
            Console.WriteLine();
            Console.WriteLine("Returns:");
            Console.WriteLine(returns);
            Environment.Exit(1);
        }
    }
}
