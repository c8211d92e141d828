using System;
using System.Linq;
using System.IO;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Security;
using System.Threading;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Administration;
using System.Web;
using OrgChartFeature;

namespace TimerFeature
{
    /// <summary>
    /// This class handles events raised during feature activation, deactivation, installation, uninstallation, and upgrade.
    /// </summary>
    /// <remarks>
    /// The GUID attached to this class may be used during packaging and should not be modified.
    /// </remarks>

    [Guid("463267bb-4738-404a-b707-8a6f22f2a52a")]
    public class TimerServiceFeatureReciever : SPFeatureReceiver
    {
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            try
            {
                // The cast assumes the feature is scoped to a site collection; a parent of any
                // other type throws InvalidCastException, which the catch below logs and rethrows.
                SPSite subsitecontext = (SPSite)properties.Feature.Parent;
                // The solution id comes from the feature definition and is looked up in the farm's
                // solution store, so it does not depend on the solution name.
                Guid solutionId = properties.Definition.SolutionId;

                //Getting subsitecontext Solution object and assigning to a solution
                if (subsitecontext != null)
                {
                    //Get the context for Web Application
                    SPSolution solution = subsitecontext.WebApplication.Farm.Solutions[solutionId];
                    //Checks to make sure that solution deployed based on given Solution name.
                    if (solution != null && solution.DeployedWebApplications != null && solution.DeployedWebApplications.Contains(subsitecontext.WebApplication))
                    {
                        //Changing Unsafe update to true to allow creation of timerjob.
                        subsitecontext.AllowUnsafeUpdates = true;
                        LogException.WriteLog("Got the site", "FeatureActivated");
                        //Calling Methods to create TimerJob creation
                        LogException.WriteLog("Creating Timer job Update", "FeatureActivated");
                        // The job is attached to the web application, so it serves every site
                        // collection in that web application, not only this one.
                        TimerServiceFeatureReciever.InitialiseJobUpdate(subsitecontext.WebApplication);
                        LogException.WriteLog("Created Timer job Update", "FeatureActivated");
                    }
                    else
                    {
                        // A solution that is missing or not deployed to this web application stops
                        // activation here, before any job is touched.
                        string errormsg = GeneralConstants.StrSolutionNotDeployedExceptionMsg;
                        throw new Exception(errormsg);
                    }
                }
            }
            catch (Exception err)
            {
                LogException.WriteLog(err.Message + err.StackTrace, "FeatureActivated");
                // Rethrowing makes SharePoint treat the activation as failed, so the feature stays
                // inactive when the solution is not deployed or the site cast fails.
                throw err;
            }
        }


        /// <summary>
        /// Runs before the feature is removed, so the site collection and its web application are
        /// still reachable here.
        /// </summary>
        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            try
            {
                SPSite subsitecontext = (SPSite)properties.Feature.Parent;
                LogException.WriteLog("In FeatureDeactivating", "FeatureDeactivating");
                if (subsitecontext != null)
                {
                    LogException.WriteLog("Got Site", "FeatureDeactivating");
                    // Set on the site collection object so that the later changes are not refused
                    // as unsafe updates.
                    subsitecontext.AllowUnsafeUpdates = true;
                    LogException.WriteLog("Creating Timer job Update", "FeatureDeactivating");
                    //Calling Method to Create Reset Timer Job
                    TimerServiceFeatureReciever.InitialiseJobReset(subsitecontext.WebApplication);
                    LogException.WriteLog("Created Timer job Update", "FeatureDeactivating");
                }
            }
            catch (Exception err)
            {
                // Errors are only logged here and never rethrown, so the feature can still be
                // deactivated even when the reset job cannot be scheduled.
                LogException.WriteLog(err.Message + err.StackTrace, "FeatureDeactivating");
            }
        }


        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {
        }


        public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
        }



        /// <summary>
        /// Function to initialise the Timer Job when feature activated
        /// </summary>
        /// <param name="WebApplication">web app on which the Timer Job Created</param>
        private static void InitialiseJobUpdate(SPWebApplication WebApplication)
        {
            try
            {
                if (WebApplication != null)
                {
                    LogException.WriteLog("Got the site", "FeatureActivated");
                    //Loop to get all the running jobs from webApplication context
                    foreach (SPJobDefinition job in WebApplication.JobDefinitions)
                    {
                        //if job exists (a pending reset job too, so it cannot run after this update)
                        if (job.Name == GeneralConstants.TimerJobUpdateName || job.Name == GeneralConstants.TimerJobResetName)
                        {
                            //Delete the job
                            job.Delete();
                        }
                    }
                    // The old update and reset jobs have been removed at this point, so only one job
                    // with this name exists after the Update call below.
                    LogException.WriteLog("Before Creating timer job", "FeatureActivated");
                    //Creating local varible of type timer job update to create a local timer job
                    //Passing global timer job variables such as web application, and global timer job name
                    TimerJobUpdate timerJobUpdate = new TimerJobUpdate(GeneralConstants.TimerJobUpdateName, WebApplication);
                    //set the schedule time to startimediately and update the web application with your timer job
                    {
                        SPOneTimeSchedule onetimeschedule = new SPOneTimeSchedule();
                        // A one-time schedule set to the current local time makes the timer
                        // service run the job on its next pass.
                        onetimeschedule.Time = DateTime.Now;
                        timerJobUpdate.Schedule = onetimeschedule;
                        // Update saves the job definition to the farm configuration; until this
                        // call the job is not scheduled at all.
                        timerJobUpdate.Update();
                        LogException.WriteLog("timer job updated", "FeatureActivated");
                    }
                }
            }
            catch (Exception err)
            {
                // Errors are logged but not rethrown, so activation still succeeds when the job
                // could not be created, and the caller logs "Created" in either case.
                LogException.WriteLog("Exception : " + err.ToString(), "FeatureActivated");
            }
        }



        /// <summary>
        /// Function to get data added before activation of the user and delete the file after getting the data as Timerjobs can not have parameters
        /// </summary>
        /// <returns>Returns string array with  values of web, list name user</returns>
        private static string[] SetValues()
        {
            //Location of the Crendentials.txt where the data is written
            string templocation = SPUtility.GetGenericSetupPath("template\\features") + "\\Credentials.txt";
            LogException.WriteLog("Getting User Credentials MachineName : " + System.Environment.MachineName, "UserCredentials");
            // Holds three lines in order: web, list name and user. A file with fewer lines leaves
            // the remaining entries null, and lines past the third are ignored.
            string[] strArray = new string[3];
            try
            {
                LogException.WriteLog("Getting User Credentials Reading from File", "UserCredentials");
                //opening the file
                StreamReader sr = new StreamReader(templocation);
                //Looping till the last and assigning to array
                for (int i = 0; sr.Peek() != -1 && i < strArray.Length && i >= 0; i++)
                {
                    strArray[i] = sr.ReadLine();
                }
                //Closing the stream
                sr.Close();
                LogException.WriteLog("Before Deleting file", "UserCredentials");
                //Deleting the file
                System.IO.File.Delete(templocation);
                LogException.WriteLog("After Deleting file", "UserCredentials");
                // The file is deleted before returning, so the values can be read only once; a
                // later call finds no file and returns null from the catch.
                return strArray;
            }
            catch (Exception err)
            {
                LogException.WriteLog("Exception : " + err.ToString(), "UserCredentials");
                // Null is returned on any failure, including a missing file, so callers must check
                // for null before indexing.
                return null;
            }
        }
        /// <summary>
        /// Function to initialise the second timerjob, available in the same feature, to reset all the users 
        /// data on deactivation of the feature.
        /// </summary>
        /// <param name="WebApplication">WebApplication object to delete jobs or creat jobs</param>
        private static void InitialiseJobReset(SPWebApplication WebApplication)
        {
            // Both the reset and the update job are deleted first, so a pending update cannot run
            // after the reset and a reset left from an earlier deactivation is replaced rather
            // than duplicated.
            try
            {
                if (WebApplication != null)
                {
                    //Loop to get all the running jobs from webApplication context
                    foreach (SPJobDefinition job in WebApplication.JobDefinitions)
                    {
                        //if job exists
                        if (job.Name == GeneralConstants.TimerJobResetName || job.Name == GeneralConstants.TimerJobUpdateName)
                        {
                            LogException.WriteLog("Found TimerJob : " + job.Name, "FeatureDeactivating");
                            //Deleting the Job
                            job.Delete();
                        }
                    }
                    LogException.WriteLog("Creaing Reset Timer job", "FeatureDeactivating");
                    //Creating local varible of type timer job reset to create a local timer job
                    //Passing global timer job variables such as web application, and global timer job name
                    TimerJobReset timerJobReset = new TimerJobReset(GeneralConstants.TimerJobResetName, WebApplication);
                    {
                        //set the schedule time to startimediately and update the web application with your timer job
                        SPOneTimeSchedule onetimeschedule = new SPOneTimeSchedule();
                        onetimeschedule.Time = DateTime.Now;
                        timerJobReset.Schedule = onetimeschedule;
                        // Update saves the reset job to the farm configuration; only then is it
                        // scheduled to run.
                        timerJobReset.Update();
                        LogException.WriteLog("Updated Reset Timer job", "FeatureDeactivating");
                    }
                }
            }
            catch (Exception err)
            {
                LogException.WriteLog("Exception : " + err.ToString(), "FeatureDeactivating");
            }
        }
    }
}
