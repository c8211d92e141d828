/*
 * Schedules one-time timer jobs for the site's web application when the feature is activated or
 * deactivated. Activation first checks that the solution packaging this feature is deployed to
 * that web application, then removes any jobs carrying the update or delete name and registers an
 * UpdateTimerJob; deactivation removes the same jobs and registers a ResetTimerJob instead.
 * Because both job names come from Constants, repeated activations replace earlier jobs rather
 * than stacking them. Failures during activation are logged and rethrown so activation fails,
 * while failures during deactivation and inside the two job helpers are only logged.
 */
using System;
using System.IO;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;

namespace BraleTo.SharePoint.CysaVik.Solution
{
    /// <summary>
    /// This class handles events raised during feature activation, deactivation, installation, uninstallation, and upgrade.
    /// </summary>

    public class FarmInstallerFeatureReceiver : SPFeatureReceiver
    {
        #region Overriden Functions
        /// <summary>
        /// overrides the features activated which installs the timer job for updating and deleting the resources
        /// </summary>
        /// <param name="properties"></param>
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            // Any failure in this block, including the not-deployed case, is logged and then
            // rethrown, so the activation itself fails.
            try
            {
                //Get the site and currnet ID
                SPSite currentSite = properties.Feature.Parent as SPSite;

                Guid solutionId = properties.Definition.SolutionId;

                // When the feature's parent is not an SPSite, the as-cast yields null and
                // activation completes with no job scheduled and nothing logged.
                if (currentSite != null)
                {
                    // The solution is looked up in the farm's solution store by the id of the
                    // solution that packages this feature; the job is scheduled only when that
                    // solution is deployed to this site's own web application.
                    SPSolution solution = currentSite.WebApplication.Farm.Solutions[solutionId];
                    if (solution != null && solution.DeployedWebApplications != null
                        && solution.DeployedWebApplications.Contains(currentSite.WebApplication))
                    {
                        currentSite.AllowUnsafeUpdates = true;
                        LogException.WriteLog("Got the site", "FeatureActivated");

                        //Initialize the update timer job
                        LogException.WriteLog("Creating Timer job Update", "FeatureActivated");
                        // Errors inside InitialiseJobUpdate are caught and logged there, so they
                        // never reach the catch below and activation still succeeds.
                        InitialiseJobUpdate(currentSite.WebApplication);
                        LogException.WriteLog("Created Timer job Update", "FeatureActivated");
                    }
                    else
                    {
                        // A solution that is missing, or deployed only to other web applications,
                        // lands here and makes activation fail with this message.
                        string message = Constants.SolutionNotDeployedExceptionMessage;
                        throw new Exception(message);
                    }
                }
            }
            catch (Exception ex)
            {
                LogException.WriteLog(ex.Message + ex.StackTrace,  "FeatureActivated");

                throw ex;
            }
        }

        /// <summary>
        /// Feature deactivating event
        /// </summary>
        /// <param name="properties"></param>
        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            try
            {
                // Unlike activation, this is a direct cast: a parent that is not an SPSite throws
                // here, the catch below only logs it, and deactivation completes without a reset
                // job.
                SPSite site = (SPSite)properties.Feature.Parent;
                LogException.WriteLog("In FeatureDeactivating", "FeatureDeactivating" );

                //Check current site
                if (site != null)
                {
                    LogException.WriteLog("Got Site", "FeatureDeactivating");
                    site.AllowUnsafeUpdates = true;

                    //initialize the delete timer job
                    LogException.WriteLog("Creating Timer job Update", "FeatureDeactivating");
                    // The reset job deletes the copied resource folders from every zone's IIS root
                    // on the server where it runs.
                    InitialiseJobReset(site.WebApplication);
                    LogException.WriteLog("Created Timer job Update", "FeatureDeactivating");
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only logged here, so nothing in this method can block
                // deactivation.
                LogException.WriteLog(ex.Message + ex.StackTrace, "FeatureDeactivating");
            }
            
        }

        /// <summary>
        /// Install and uninstall need no work; only activation and deactivation schedule jobs.
        /// </summary>
        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {}

        public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {}
        #endregion
        #region Private Functions

        /// <summary>
        /// Initialises the Update job.
        /// </summary>
        /// <param name="WebApplication">The web application.</param>
        private static void InitialiseJobUpdate(SPWebApplication WebApplication)
        {
            try
            {
                // A null web application is skipped silently, with no job scheduled.
                if (WebApplication != null)
                {
                    LogException.WriteLog("Got the site", "FeatureActivated");

                    //remove existing similar job defenition
                    foreach (SPJobDefinition job in WebApplication.JobDefinitions)
                    {
                        // Any earlier update job with the same name is removed first, so a new job
                        // with that name can be registered; a pending delete job too, so it cannot
                        // run after this update.
                        if (job.Name == Constants.TimerJobUpdateName || job.Name == Constants.TimerJobDeleteName)
                        {
                            job.Delete();
                        }
                    }
                    LogException.WriteLog("Before Creating timer job", "FeatureActivated");

                    //create a new job defenition and schedule it
                    UpdateTimerJob jobUpdate = new UpdateTimerJob(Constants.TimerJobUpdateName, WebApplication);
                    // A one-time schedule at the current time asks the timer service to run the
                    // job once, as soon as it picks it up.
                    jobUpdate.Schedule = new SPOneTimeSchedule { Time = DateTime.Now };
                    // Saving the definition to the configuration store is what registers the job;
                    // without this call the schedule is never stored.
                    jobUpdate.Update();
                    LogException.WriteLog("timer job updated", "FeatureActivated");
                }
            }
            catch (Exception ex)
            {
                // Logged only, so the caller carries on as if the job had been scheduled.
                LogException.WriteLog("Exception : " + ex.ToString(), "FeatureActivated");
            }
        }

        private static string[] SetValues()
        {
            string path = SPUtility.GetGenericSetupPath("template\\features") + "\\Credentials.txt";

            LogException.WriteLog("Getting User Credentials MachineName : " + Environment.MachineName, "UserCredentials");
            string[] Credentials = new string[3];
            try
            {
                LogException.WriteLog("Getting User Credentials Reading from File", "UserCredentials");
                StreamReader sw = new StreamReader(path);
                for (int i = 0; (sw.Peek() != -1) && i < 3 && i >= 0; i++)
                {
                    Credentials[i] = sw.ReadLine();
                }
                sw.Close();

                LogException.WriteLog("Before Deleting file", "UserCredentials");
                File.Delete(path);
                LogException.WriteLog("After Deleting file", "UserCredentials");

                return Credentials;
            }
            catch (Exception ex)
            {
                LogException.WriteLog("Exception : " + ex.ToString(), "UserCredentials");
                return null;
            }
        }

        /// <summary>
        /// Initialises the delete timer job.
        /// </summary>
        /// <param name="WebApplication">The web application.</param>
        private static void InitialiseJobReset(SPWebApplication WebApplication)
        {
            //Delete the existing delete timerjob and create a new one.
            try
            {

                if (WebApplication != null)
                {

                    // Both names are removed so that a still-pending update job cannot copy the
                    // resources back after the reset job has deleted them.
                    foreach (SPJobDefinition job in WebApplication.JobDefinitions)
                    {
                        if (job.Name == Constants.TimerJobDeleteName || job.Name == Constants.TimerJobUpdateName)
                        {
                            LogException.WriteLog("Found TimerJob : " + job.Name, "FeatureDeactivating");
                            job.Delete();

                        }
                    }
                    LogException.WriteLog("Creaing Reset Timer job", "FeatureDeactivating");
                    // The reset job takes the delete name, so the cleanup loop of the next
                    // activation finds and removes it.
                    BraleTo.SharePoint.CysaVik.Solution.TimerJob.ResetTimerJob jobUpdate = new BraleTo.SharePoint.CysaVik.Solution.TimerJob.ResetTimerJob(Constants.TimerJobDeleteName, WebApplication);
                    // Runs once, as soon as the timer service picks it up; Update below then
                    // stores it.
                    jobUpdate.Schedule = new SPOneTimeSchedule { Time = DateTime.Now };
                    jobUpdate.Update();
                    LogException.WriteLog("Updated Reset Timer job", "FeatureDeactivating");
                }
            }
            catch (Exception ex)
            {
                // Logged only; deactivation does not learn that the reset job was not scheduled.
                LogException.WriteLog("Exception : " + ex.ToString(),  "FeatureDeactivating");
            }
        }

        #endregion
        }
}
