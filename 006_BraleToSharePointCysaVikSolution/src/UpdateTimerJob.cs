using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.IO;
using Microsoft.SharePoint.Utilities;

namespace BraleTo.SharePoint.CysaVik.Solution
{
    /// <summary>
    /// sets updation job
    /// </summary>
    [System.CLSCompliant(false)]
    public class UpdateTimerJob : SPJobDefinition
    {
        private static string[] userCredentials = new string[3];

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateTimerJob" /> class.
        /// </summary>
        public UpdateTimerJob()
            : base()
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateTimerJob" /> class.
        /// </summary>
        /// <param name="jobName">Name of the job.</param>
        /// <param name="service">The service.</param>
        /// <param name="server">The server.</param>
        /// <param name="targetType">Type of the target.</param>
        public UpdateTimerJob(string jobName, SPService service, SPServer server, SPJobLockType targetType)
            : base(jobName, service, server, targetType)
        { }

        /// <summary>
        /// Gets or sets the user credentials.
        /// </summary>
        /// <value>
        /// The user credentials.
        /// </value>
        public static string[] UserCredentials
        {
            get
            {
                return userCredentials;
            }
            set
            {
                userCredentials = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateTimerJob" /> class.
        /// </summary>
        /// <param name="jobName">Name of the job.</param>
        /// <param name="webApplication">The web application.</param>
        public UpdateTimerJob(string jobName, SPWebApplication webApplication)
            : base(jobName, webApplication, null, SPJobLockType.None)
        {
            // The title is set to the job name so the job shows up under that name in the timer
            // job list.
            Title = jobName;
        }

        #endregion

        #region Overriden functions

        /// <summary>
        /// Executes job definition for updating the resource 
        /// </summary>
        /// <param name="contentDbId">The content database id.</param>
        public override void Execute(Guid contentDbId)
        {

            // Every exception is logged and swallowed, so the job always ends normally and is
            // never retried.
            try
            {
                // IisSettings is checked because CopyFolder walks its zones and would throw on
                // null.
                if (this.WebApplication != null && this.WebApplication.IisSettings != null)
                {
                    
                    LogException.WriteLog("entered excute method for Update WebApplication Started : " + this.WebApplication.DisplayName, "Excute");
                    // The job is built with SPJobLockType.None, so Execute can run on every server
                    // that runs the timer service. Each server then copies the files into its own
                    // IIS folders.
                    CopyFolder(this.WebApplication);

                    LogException.WriteLog("entered excute method for Update WebApplication completed : " + this.WebApplication.DisplayName, "Excute");
                }
                else
                {
                    LogException.WriteLog("WebApplication is null or IisSettings is null ", "Excute");
                }

            }
            catch (Exception ex)
            {
                LogException.WriteLog("Exception occured in Update Excute : " + ex.ToString(), "Excute");
            }
        }

        /// <summary>
        /// Copies the folder for Url zones for web application.
        /// </summary>
        /// <param name="WebApplication">The web application.</param>
        public static void CopyFolder(SPWebApplication WebApplication)
        {
            // Each URL zone, such as Default or Intranet, has its own IIS root folder, and each
            // one gets its own copy of the resources.
            foreach (SPUrlZone urlZone in WebApplication.IisSettings.Keys)
            {
                if (WebApplication.IisSettings[urlZone] != null && !String.IsNullOrEmpty(WebApplication.IisSettings[urlZone].Path.ToString()))
                {
                    LogException.WriteLog(" Entred CopyFolder Method for UrlZone : " + WebApplication.IisSettings[urlZone].Path.ToString(), "CopyFolder");
                    // Example: for a zone path of C:\inetpub\wss\80, the target is
                    // C:\inetpub\wss\80\App_GlobalResources\CysaVik.
                    string strPath = WebApplication.IisSettings[urlZone].Path.ToString() + "/App_GlobalResources/CysaVik";

                    //Create the folder if it does not exist.
                    if (!Directory.Exists(strPath))
                    { Directory.CreateDirectory(strPath); }
                    

                    // The source is the AppResources\CysaVik folder of the CysaVikFarmInstaller
                    // feature. Only top-level .resx files are copied, not subfolders. A missing
                    // source folder throws, and that ends the loop over zones.
                    string[] files = Directory.GetFiles(Microsoft.SharePoint.Utilities.SPUtility.GetGenericSetupPath("template\\features") + "/CysaVikFarmInstaller/AppResources/CysaVik", "*.resx");

                    foreach (string fileName in files)
                    {
                        // Use static Path methods to extract only the file name from the path.
                        string name = System.IO.Path.GetFileName(fileName);

                        // Existing files are overwritten, so running the job again refreshes the
                        // copies instead of failing.
                        System.IO.File.Copy(fileName, System.IO.Path.Combine(strPath, name), true);
                        LogException.WriteLog("Copied file : " + name, "CopyFolder");
                    }
                }
                else
                {
                    LogException.WriteLog("WebApplication.IisSettings[urlZone] is null or Path is empty", "CopyFolder");
                }
            }
        }

        #endregion
    }
}
