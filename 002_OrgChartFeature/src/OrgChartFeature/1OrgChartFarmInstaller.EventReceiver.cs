/*
 * Defines two SharePoint timer jobs bound to a web application and a message-only exception type.
 * Each job's Execute checks that its web application and that application's IIS settings exist,
 * then passes the application to a Common helper. TimerJobUpdate calls Common.CopyFolder and
 * TimerJobReset calls Common.DeleteFolder. Both log start and end through LogException, and log
 * any exception instead of rethrowing it. TimerJobUpdate also keeps a static three-slot
 * credentials array shared by every instance, which SetVlaues fills from the first item of a list
 * in the site whose URL is read from the registry.
 */
using System;
using System.Security.Permissions;
using System.Runtime.InteropServices;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Workflow;
using System.Xml.Serialization;

namespace OrgChartFeature
{
    /// <summary>
    /// Carries only a message, which is handed unchanged to ApplicationException.
    /// </summary>
    public class CustomFileException : ApplicationException
    {
        public CustomFileException(string StrMessage)
            : base(StrMessage)
        {

        }
    }

    [System.CLSCompliant(false)]

    public class TimerJobUpdate : SPJobDefinition
    {
        /// <summary>
        /// SharePoint needs a parameterless constructor to rebuild persisted job definitions; it
        /// sets no state.
        /// </summary>
        public TimerJobUpdate()
        {
        }

        public TimerJobUpdate(string jobName, SPService service, SPServer server, SPJobLockType targetType)
            : base(jobName, service, server, targetType)
        {

        }
        /// <summary>
        /// Static, so every TimerJobUpdate instance and the UserCredentials property share one
        /// array: slot 0 user name, slot 1 domain, slot 2 password.
        /// </summary>
        static string[] userCredentials = new string[3];
        public static string[] UserCredentials
        {
            get { return userCredentials; }
            // Replacing the array here means later SetVlaues calls write into the new array.
            set { userCredentials = value; }
        }

        /// <summary>
        /// Returns the shared array when it is filled, otherwise null.
        /// </summary>
        private static string[] SetVlaues()
        {
            // A null URL skips all lookups and falls through to return null.
            string spSiteURL = RegistryOperations.ReadRegistry();
            if (spSiteURL != null)
            {
                using (SPSite site = new SPSite(spSiteURL))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        try
                        {
                            SPList list = web.Lists[GeneralConstants.ValuesList];
                            if (list != null)
                            {
                                // Only the first item is read, so an empty list returns null.
                                if (list.Items.Count > 0)
                                {
                                    SPListItem item = list.Items[0];
                                    if (item != null)
                                    {
                                        // A missing field makes ToString throw; the empty catch
                                        // swallows it and null is returned, but slots already
                                        // written keep their new values.
                                        userCredentials[0] = item["UserName"].ToString();
                                        userCredentials[1] = item["Domain"].ToString();
                                        userCredentials[2] = item["Password"].ToString();
                                        return userCredentials;
                                    }

                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// SPJobLockType.None with no server lets the job run on every server running the timer
        /// service; the job name also becomes its display title.
        /// </summary>
        public TimerJobUpdate(string jobName, SPWebApplication webApplication)
            : base(jobName, webApplication, null, SPJobLockType.None)
        {
            this.Title = jobName;
        }
        public override void Execute(Guid contentDbId)
        {
            try
            {
                // Without IIS settings there is nothing for the helper to act on, so only a log
                // line is written.
                if (base.WebApplication != null && base.WebApplication.IisSettings != null)
                {
                    LogException.WriteLog("entered excute method for Update WebApplication Started : " + base.WebApplication.DisplayName, "Excute");
                    Common.CopyFolder(base.WebApplication);
                    LogException.WriteLog("entered excute method for Update WebApplication completed : " + base.WebApplication.DisplayName, "Excute");
                }
                else
                {
                    LogException.WriteLog("WebApplication is null or IisSettings is null ", "Excute");
                }
            }
            catch (System.Exception ex)
            {
                // The exception is logged and not rethrown, so the run still ends normally.
                LogException.WriteLog("Exception occured in Update Excute : " + ex.ToString(), "Excute");
            }

        }
    }

    [System.CLSCompliant(false)]

    public class TimerJobReset : SPJobDefinition
    {
        public TimerJobReset()
        {
        }

        public TimerJobReset(string jobName, SPService service, SPServer server, SPJobLockType targetType)
            : base(jobName, service, server, targetType)
        {

        }
        /// <summary>
        /// Same binding as TimerJobUpdate: web application scope, no lock, title taken from the job
        /// name.
        /// </summary>
        public TimerJobReset(string jobName, SPWebApplication webApplication)
            : base(jobName, webApplication, null, SPJobLockType.None)
        {
            this.Title = jobName;
        }
        public override void Execute(Guid contentDbId)
        {
            // Logs the machine name first, so each server's run can be told apart in the log.
            LogException.WriteLog("Entered Excute of the feature 1OrgChartFarmInstaller for Resetting resources for Machine : " + System.Environment.MachineName, "Excute");
            try
            {
                if (base.WebApplication != null && base.WebApplication.IisSettings != null)
                {
                    LogException.WriteLog("Entered Excute of the feature 1OrgChartFarmInstaller for Resetting Started for WebApplication : " + base.WebApplication.DisplayName, "Excute");
                    // Mirrors TimerJobUpdate's CopyFolder call, passing the same web application
                    // to Common.DeleteFolder.
                    Common.DeleteFolder(base.WebApplication);
                    LogException.WriteLog("Entered Excute of the feature 1OrgChartFarmInstaller for Resetting Ended for WebApplication : " + base.WebApplication.DisplayName, "Excute");
                }
                else
                {
                    LogException.WriteLog("WebApplication is null or IisSettings is null ", "Excute");
                }
            }
            catch (System.Exception ex)
            {
                LogException.WriteLog("Exception occured in Excute of Reset : " + ex.ToString(), "Excute");
            }

        }

    }


}
