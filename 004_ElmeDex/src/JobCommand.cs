/*
 * Helpers for steps that drive the solution's timer jobs: clearing an old job before a new one is
 * made, and giving a start time already in the past.
 */
using System;
using System.Threading;
using Microsoft.SharePoint.Administration;

namespace ElmeDex
{
    abstract class JobCommand : Command
    {
        #region Private Methods

        /// <summary>
        /// Throws when the solution has a job running; otherwise it deletes the first matching job
        /// and pauses half a second before returning.
        /// </summary>
        protected static void RemoveExistingJob(SPSolution solution)
        {
            try
            {
                if (solution.JobStatus == SPRunningJobStatus.Running)
                {
                    throw new Microsoft.SharePoint.SPException("Another deployment job for this solution is currently running.");
                }
                else
                {
                    SPJobDefinition existingJob = GetSolutionJob(solution);

                    if (existingJob != null)
                    {
                        existingJob.Delete();
                        System.Threading.Thread.Sleep(500);
                    }
                }
            }
            catch (Exception) { throw; }
        }

        private static SPJobDefinition GetSolutionJob(SPSolution solution)
        {
            try
            {
                SPTimerService timerService = SPFarm.Local.TimerService;

                foreach (SPJobDefinition job in timerService.JobDefinitions)
                {
                    // Matching is by substring of the title, so the method returns the first job
                    // whose title contains the solution name.
                    if (job.Title != null && job.Title.Contains(solution.Name))
                        return job;
                }
                return null;
            }
            catch (Exception) { throw; }
        }
        /// <summary>
        /// Get the difinite old time so that immediate job run
        /// </summary>
        protected static DateTime GetImmediateJobTime()
        {
            // Example: called at 14:00, it returns 14:00 on the previous day.
            return DateTime.Now - TimeSpan.FromDays(1);
        }
        #endregion
    }
}
