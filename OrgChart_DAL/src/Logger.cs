namespace OrgChart_DAL
{
    using System;
    using System.Collections.Specialized;
    using System.Configuration;
    using System.IO;

    /// <summary>
    /// The 1OrgChart log: one line per entry, in the file the web.config section OrgChart names
    /// with its LogFilePath key (the feature adds the key), else in 1OrgChart/1OrgChart.log under
    /// the temporary folder. Logging never throws.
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
                string path = null;
                try
                {
                    NameValueCollection section = ConfigurationManager.GetSection("OrgChart") as NameValueCollection;
                    path = section == null ? null : section["LogFilePath"];
                }
                catch (ConfigurationException)
                {
                    path = null;
                }
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Path.Combine(Path.GetTempPath(), "1OrgChart"), "1OrgChart.log");
                }
                return path;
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
