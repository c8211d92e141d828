namespace OrgChart_DAL
{
    using System;
    using System.IO;

    /// <summary>
    /// The 1OrgChart log: one line per entry in 1OrgChart/1OrgChart.log under the temporary folder
    /// (or the folder in the environment variable ORGCHART_LOG_FOLDER). Logging never throws.
    /// </summary>
    public class Logger
    {
        private static readonly Logger instance = new Logger();
        private static readonly object sync = new object();

        private Logger()
        {
        }

        public static Logger Instance
        {
            get { return instance; }
        }

        public static string LogFilePath
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("ORGCHART_LOG_FOLDER");
                if (string.IsNullOrEmpty(folder))
                {
                    folder = Path.Combine(Path.GetTempPath(), "1OrgChart");
                }
                return Path.Combine(folder, "1OrgChart.log");
            }
        }

        /// <summary>Logs the error and returns the message to show the user.</summary>
        public string LogError(Exception exError)
        {
            Write("ERROR", exError == null ? "(no exception)" : exError.ToString());
            return exError == null ? string.Empty : exError.Message;
        }

        /// <summary>Logs the comment and returns it.</summary>
        public string LogComment(string strComment)
        {
            Write("INFO", strComment);
            return strComment;
        }

        private static void Write(string level, string text)
        {
            try
            {
                lock (sync)
                {
                    string path = LogFilePath;
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.AppendAllText(path, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + level + " " + text + Environment.NewLine);
                }
            }
            catch (Exception)
            {
                // a log that cannot be written must not break the page
            }
        }
    }

    /// <summary>Thrown when managers refer to each other in a loop.</summary>
    [Serializable]
    public class RecursiveManagerReferenceException : Exception
    {
        public RecursiveManagerReferenceException()
            : base("The organization chart cannot be drawn: the manager entries of some people refer to each other in a loop.")
        {
        }
    }

    /// <summary>Thrown when the people data holds no one to start the chart from.</summary>
    [Serializable]
    public class ProfilesIOException : Exception
    {
        public ProfilesIOException()
            : base("The organization chart cannot be drawn: no person was found to start it from. Check the view's department or person and the manager entries.")
        {
        }
    }

    /// <summary>Kept for the callers that create one; code that needs other rights runs through SPSecurity.</summary>
    public class Impersonation
    {
    }
}
