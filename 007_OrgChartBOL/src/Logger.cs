using System;

namespace OrgChart_BOL
{
    /// <summary>
    /// This is a process-wide singleton that forwards to the data-layer logger.
    /// </summary>
    public  class Logger : System.Web.UI.Page
    {
        private static volatile Logger _instance;
        private static object _syncRoot = new Object();
        private Logger() {

        }
        public static Logger Instance
        {
            get
            {
                // Double-checked locking: the volatile field and the second check inside the lock
                // ensure only one instance is created under concurrent first access.
                if (_instance == null)
                {
                    lock (_syncRoot)
                    {
                        if (_instance == null)
                            _instance = new Logger();
                    }
                }

                return _instance;
            }
        }
        /// <summary>
        /// Logs an error.
        /// </summary>
        /// <param name="exError"></param>
        /// <returns>returns a string of information about the error for displaying to the user so that the user 
        /// can copy and paste it into an email.</returns>
        public string LogError(Exception exError)
        {
            return OrgChart_DAL.Logger.Instance.LogError(exError);
        }
        /// <summary>
        /// Logs a comment.
        /// </summary>
        /// <param name="strError"></param>
        /// <returns></returns>
        public string LogComment(string strError)
        {
            return OrgChart_DAL.Logger.Instance.LogComment(strError);
        }


    }

}
