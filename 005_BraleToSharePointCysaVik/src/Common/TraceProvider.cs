namespace BraleTo.SharePoint.CysaVik.Common
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using Microsoft.SharePoint.Utilities;

    /// <summary>
    /// Severity of a trace entry.
    /// </summary>
    public enum TraceSeverity
    {
        Unassigned = 0,
        CriticalEvent = 1,
        WarningEvent = 2,
        InformationEvent = 3,
        Exception = 4,
        Assert = 7,
        Unexpected = 10,
        Monitorable = 15,
        High = 20,
        Medium = 50,
        Verbose = 100
    }

    /// <summary>
    /// Writes the product's trace entries to its log file (LOGS\CysaVik.log in the SharePoint
    /// setup folder) and to the process's trace listeners.
    /// </summary>
    public static class TraceProvider
    {
        private static readonly object padlock = new object();

        /// <summary>
        /// The product's log file.
        /// </summary>
        public static string LogFilePath
        {
            get { return Path.Combine(SPUtility.GetGenericSetupPath("LOGS"), "CysaVik.log"); }
        }

        /// <summary>
        /// The log file needs no registration; kept for the callers' register/write/unregister pattern.
        /// </summary>
        public static void RegisterTraceProvider()
        {
        }

        public static void UnregisterTraceProvider()
        {
        }

        public static void WriteTrace(Exception ex, Type type)
        {
            WriteTrace(TraceSeverity.Exception, ex == null ? string.Empty : ex.ToString(), type);
        }

        public static void WriteTrace(TraceSeverity level, string message, Type type)
        {
            string line = string.Format("{0:u}\t{1}\t{2}\t{3}", DateTime.Now, level,
                type == null ? string.Empty : type.FullName, message);
            Trace.WriteLine(line, "CysaVik");

            // A log that cannot be written must never make the caller fail.
            try
            {
                lock (padlock)
                {
                    string path = LogFilePath;
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.AppendAllText(path, line + Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
