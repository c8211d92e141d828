namespace BraleTo.SharePoint.CysaVik.Solution.TimerJob
{
    using System;
    using System.IO;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;

    /// <summary>
    /// sets Timer job for resetting the timer job.
    /// </summary>
    [System.CLSCompliant(false)]
    public class ResetTimerJob : SPJobDefinition
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ResetTimerJob" /> class.
        /// </summary>
        public ResetTimerJob()
            : base()
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ResetTimerJob" /> class.
        /// </summary>
        /// <param name="jobName">Name of the job.</param>
        /// <param name="service">The service.</param>
        /// <param name="server">The server.</param>
        /// <param name="targetType">Type of the target.</param>
        public ResetTimerJob(string jobName, SPService service, SPServer server, SPJobLockType targetType)
            : base(jobName, service, server, targetType)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ResetTimerJob" /> class.
        /// </summary>
        /// <param name="jobName">Name of the job.</param>
        /// <param name="webApplication">The web application.</param>
        public ResetTimerJob(string jobName, SPWebApplication webApplication)
            : base(jobName, webApplication, null, SPJobLockType.None)
        {
            // The title matches the job name, so this job appears in the timer job list under that
            // name.
            Title = jobName;
        }
        #endregion
        #region Overriden Functions

        /// <summary>
        /// Executes job definition for reset latest zone urls
        /// </summary>
        /// <param name="contentDbId">The content database id.</param>
        public override void Execute(Guid contentDbId)
        {
            // The machine name is logged because, with lock type None, this job can run on several
            // servers.
            LogException.WriteLog("Entered Excute of the feature CysaVikFarmInstaller for Resetting resources for Machine : " + Environment.MachineName, "Excute");
            // All exceptions are logged and swallowed, so the job always ends normally and is not
            // retried.
            try
            {
                if (this.WebApplication != null && this.WebApplication.IisSettings != null)
                {
                    LogException.WriteLog("Entered Excute of the feature CysaVikFarmInstaller for Resetting Started for WebApplication : " + this.WebApplication.DisplayName, "Excute");
                    
                    DeleteFolder(this.WebApplication);
                    LogException.WriteLog("Entered Excute of the feature CysaVikFarmInstaller for Resetting Ended for WebApplication : " + this.WebApplication.DisplayName, "Excute");
                }
                else
                {
                    LogException.WriteLog("WebApplication is null or IisSettings is null ", "Excute");
                }

            }
            catch (Exception ex)
            {
                LogException.WriteLog("Exception occured in Excute of Reset : " + ex.ToString(), "Excute");
            }
        }
        #endregion

        /// <summary>
        /// This removes the CysaVik resource folder, recursively, from the IIS root folder of each
        /// zone on this server.
        /// </summary>
        public static void DeleteFolder(SPWebApplication WebApplication)
        {
            foreach (SPUrlZone urlZone in WebApplication.IisSettings.Keys)
            {
                // A zone without an entry is skipped, as in CopyFolder.
                if (WebApplication.IisSettings[urlZone] != null && !String.IsNullOrEmpty(WebApplication.IisSettings[urlZone].Path.ToString()))
                {
                    LogException.WriteLog(" Entred DeleteFolder Method for UrlZone : " + WebApplication.IisSettings[urlZone].Path.ToString(), "DeleteFolder");
                    string strPath = WebApplication.IisSettings[urlZone].Path.ToString() + "/App_GlobalResources/CysaVik";
                    // A folder that does not exist is skipped, so running the job again does no
                    // harm.
                    if (Directory.Exists(strPath))
                    {
                        Directory.Delete(strPath, true);
                        LogException.WriteLog("Folder deleted ", "DeleteFolder");
                    }
                }
                else
                {
                    LogException.WriteLog("WebApplication.IisSettings[urlZone] is null or Path is empty", "DeleteFolder");
                }
            }
        }
    }
}
