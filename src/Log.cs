using System;
using System.IO;

namespace ASCOM.TalteVia
{
    /// <summary>
    /// The driver's log: one file in the user's temp folder.
    /// </summary>
    public static class Log
    {
        public static readonly string logFilePath = Path.Combine(Path.GetTempPath(), "ASCOM.TalteVia.log");
        private static readonly object logLock = new object();

        public static void LogMessage(string identifier, string message)
        {
            // The DDR status logger writes from a timer thread, so writes take the lock.
            lock (logLock)
            {
                File.AppendAllText(logFilePath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + identifier + ": " + message + Environment.NewLine);
            }
        }
    }
}
