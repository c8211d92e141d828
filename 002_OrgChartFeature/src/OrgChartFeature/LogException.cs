using System;
using System.Web;
using System.IO;
using System.Security.Principal;

namespace OrgChartFeature
{
    public class LogException
    {
        //Static member variables
        private static readonly string _STR_CUSTOM_FILE_EXCEPTION_MESSAGE = GeneralConstants.StrCustomLogExceptionMsg;
        private static readonly string _STR_LOF_FILE_PATH = GeneralConstants.StrFeatureLogFilePath;
        private static readonly object padlock = new object();

        //This method is used to write message coming from various modules.
        public static void WriteLog(string StrMsg, string StrMethodName)
        {
            // Any failure, such as a missing folder or no write permission, is swallowed so
            // logging never breaks the caller; those lines are lost without notice.
            try
            {
                // Serialises writers within this process only. Append mode keeps earlier lines.
                lock (padlock)
                {
                    //Open the stream writer and write.
                    StreamWriter objWriter = new StreamWriter(_STR_LOF_FILE_PATH, true);
                    objWriter.WriteLine(objWriter.NewLine + StrMsg + "_" + StrMethodName + "_" + DateTime.Now);
                    objWriter.Close();
                }
            }
            catch
            {
            }
        }
    }
}
