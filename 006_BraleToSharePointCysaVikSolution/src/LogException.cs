/*
 * Appends timestamped messages to the feature's log file. Each call takes a shared lock, opens the
 * file in append mode, writes one entry and closes it again. Any failure, such as a missing
 * LogFiles folder, is swallowed, so logging never throws to its callers.
 */
namespace BraleTo.SharePoint.CysaVik.Solution
{
    using System;
    using System.IO;
    using System.Resources;

    public class LogException
    {

        #region Variables
            /// <summary>
            /// The path is resolved once, when the class is first used.
            /// </summary>
            private static readonly string _STR_LOF_FILE_PATH = Constants.FeatureLogFilePath;
            private static readonly object padlock = new object();// Helps in multithreading.
        #endregion

        #region Methods
            /// <summary>
            /// Logs the Exception occured on the server. 
            /// </summary>
            /// <param name="StrMsg">Message Description</param>
            /// <param name="StrMethodName">Name of the Method</param>
            public static void WriteLog(string StrMsg, string StrMethodName)
            {
                try
                {
                    // The lock serialises writers within this process only.
                    lock (padlock)
                    {
                        StreamWriter sw = new StreamWriter(_STR_LOF_FILE_PATH, true);
                        // Example entry: a blank line, then "Got the site_FeatureActivated_"
                        // followed by the current local time.
                        sw.WriteLine(sw.NewLine + StrMsg + "_" + StrMethodName + "_"
                                            + DateTime.Now);
                        sw.Close();
                    }
                }
                catch
                {}
            }
        #endregion
    }
}
