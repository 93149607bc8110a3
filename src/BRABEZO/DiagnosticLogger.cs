/*
 * Appends timestamped diagnostic lines to a per-day file in a LogFolderName folder under the
 * user's application-data folder, but only when the EnableDiagnosticLog app setting is "true" in
 * any letter case. IsEnabled reads the setting once and caches the result. Log takes one lock,
 * deletes old log files on its first enabled call and then appends a line. Errors are swallowed,
 * so logging never throws to callers.
 */
using System;
using System.Configuration;
using System.IO;

namespace BRABEZO
{
    /// <summary>
    /// Minimalni diag log. Piše u %APPDATA%\ESSQCA\qscdman_YYYY-MM-DD.log
    /// (per-dan rotacija, retencija 30 dana). Aktivira se isključivo iz konfiguracije klijenta:
    /// u app.config / .config-u dodaj
    ///     &lt;add key="EnableDiagnosticLog" value="true" /&gt;
    /// </summary>
    public static class DiagnosticLogger
    {
        /// <summary>
        /// Null until the first IsEnabled call, then fixed for the life of the process, so later
        /// config changes are ignored.
        /// </summary>
        private static bool? _enabled;

        private static bool IsEnabled()
        {
            if (_enabled.HasValue)
            {
                return _enabled.Value;
            }

            try
            {
                string v = ConfigurationManager.AppSettings["EnableDiagnosticLog"];
                // A missing or empty value, or any other text such as "1" or "yes", disables
                // logging.
                _enabled = (!string.IsNullOrEmpty(v)) && string.Equals(v, "true", StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                _enabled = false;
            }

            return _enabled.Value;
        }

        private const int RetentionDays = 30;
        private const string LogFolderName = "GARSAZA";
        private const string LogFilePrefix = "qscdman_";
        private const string LogFileExt = ".log";

        private static readonly object _lock = new object();
        /// <summary>
        /// Set before the purge runs, so the purge is tried at most once per process, even if it
        /// fails.
        /// </summary>
        private static bool _retentionDone;

        public static void Log(string category, string message)
        {
            if (!IsEnabled())
            {
                return;
            }

            try
            {
                string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), LogFolderName);
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                // The lock serializes the one-time purge and the appends from concurrent threads
                // that write to the same file.
                lock (_lock)
                {
                    if (!_retentionDone)
                    {
                        _retentionDone = true;
                        TryPurgeOldLogs(folder);
                    }

                    // The name uses the local date, so a new file begins at local midnight.
                    string fileName = LogFilePrefix + DateTime.Now.ToString("yyyy-MM-dd") + LogFileExt;
                    string filePath = Path.Combine(folder, fileName);
                    string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + category + "] " + message + Environment.NewLine;
                    File.AppendAllText(filePath, line);
                }
            }
            catch
            {
                // Ne nosimo izuzetak van logera.
            }
        }

        private static void TryPurgeOldLogs(string folder)
        {
            try
            {
                // A file last written 31 days ago is deleted, and one written 29 days ago is kept.
                DateTime cutoff = DateTime.Now.AddDays(-RetentionDays);
                string[] files = Directory.GetFiles(folder, LogFilePrefix + "*" + LogFileExt);
                foreach (string f in files)
                {
                    // Each file has its own try, so a locked file does not stop the rest from
                    // being purged.
                    try
                    {
                        if (File.GetLastWriteTime(f) < cutoff)
                        {
                            File.Delete(f);
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
        }
    }
}
