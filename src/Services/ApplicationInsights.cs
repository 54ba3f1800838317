/*
 * Appends timestamped event and error lines to a log file in the user's roaming application data
 * folder. TrackEvent and TrackException only build the text, and both pass it to Write, which
 * holds a shared lock, creates the folder if needed and appends one line per entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Veltebex.AddIn.Services
{
    /// <summary>
    /// Records events and exceptions in the add-in's log file under %APPDATA%\Veltebex; nothing leaves the machine.
    /// </summary>
    public static class ApplicationInsights
    {
        private static readonly object padlock = new object();

        public static string LogFile => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Veltebex", "Veltebex.log");

        public static void TrackEvent(string eventName, Dictionary<string, string> properties = null, Dictionary<string, double> metrics = null)
        {
            // Properties come before metrics, each as key=value and joined by commas, so
            // {mode=full} with {tasks=3} gives "Publish (mode=full, tasks=3)". With neither
            // dictionary, only the event name is written.
            string details = string.Join(", ", (properties ?? new Dictionary<string, string>()).Select(p => p.Key + "=" + p.Value)
                .Concat((metrics ?? new Dictionary<string, double>()).Select(m => m.Key + "=" + m.Value)));
            Write("EVENT", eventName + (details.Length > 0 ? " (" + details + ")" : ""));
        }

        public static void TrackException(string component, string method, Exception exception, string log = "")
        {
            Write("ERROR", component + "." + method + ": " + exception + (string.IsNullOrEmpty(log) ? "" : Environment.NewLine + log));
        }

        private static void Write(string level, string text)
        {
            lock (padlock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(LogFile));
                File.AppendAllText(LogFile, DateTime.Now.ToString("s") + " " + level + " " + text + Environment.NewLine);
            }
        }
    }
}
