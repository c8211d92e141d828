/*
 * Appends each message to the installer log after a blank line, followed by the method name and
 * the local time. Any failure to write is swallowed, so logging never throws.
 */
using System;
using System.IO;

namespace ElmeDex
{
    class LogInformation
    {
        private LogInformation()
        {

        }
        public static void WriteLog(string Message, string MethodName)
        {
            try
            {
                StreamWriter streamWriter = new StreamWriter(Constants.LogFilePath, true);
                streamWriter.WriteLine(streamWriter.NewLine + Message + " IN " + MethodName + " AT " + DateTime.Now);
                streamWriter.Close();
            }
            catch
            {
               
            }
        }
     }
}
