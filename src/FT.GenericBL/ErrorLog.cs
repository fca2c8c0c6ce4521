using System;
using System.Configuration;
using System.IO;

namespace FT.GenericBL
{
    public static class ErrorLog
    {
        private static readonly object logLock = new object();

        /// <summary>Appends one line (time, file, method, message) to today's log file in the folder of the LOG_PATH appSetting.</summary>
        public static void WriteLog(string fileName, string methodName, string message)
        {
            // A missing LOG_PATH setting makes Path.Combine throw ArgumentNullException. An
            // absolute LOG_PATH replaces the base folder.
            string logFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["LOG_PATH"]);
            // The lock orders writers within this process only. There is one file per local day,
            // named yyyyMMdd.log.
            lock (logLock)
            {
                Directory.CreateDirectory(logFolder);
                File.AppendAllText(Path.Combine(logFolder, DateTime.Now.ToString("yyyyMMdd") + ".log"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " | " + fileName + " | " + methodName + " | " + message + Environment.NewLine);
            }
        }
    }
}
