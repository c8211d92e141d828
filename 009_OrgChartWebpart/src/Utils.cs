using System;
using System.Security.Principal;

namespace OrgChart_Webpart
{
    /// <summary>
    /// Utility methods
    /// </summary>
    public class Utils : OrgChart_BOL.Utils
    {
        #region Methods
        /// <summary>
        /// Return current user Login Name
        /// </summary>
        /// <returns></returns>
        public static String GetCurrentUserId()
        {
            // Returns the Windows identity of the running process or thread, which under
            // impersonation is the signed-in user and otherwise is the process account.
            return WindowsIdentity.GetCurrent().Name;
        }
        #endregion

    }
}
