/*
 * Polls the solution's timer job until it is gone, for use right after a deployment, upgrade or
 * retraction job is created. Each poll returns false while the job exists, and the installer loop
 * repeats it without counting retries; it returns true once the job is done. The start time and
 * flags live in the instance, and each step list holds its own instance, so waits do not share a
 * clock.
 */
using System;
using Microsoft.SharePoint.Administration;
using System.ServiceProcess;

namespace ElmeDex
{
    class WaitForJobCompletionCommand:Command
    {
        private DateTime startTime;
        private TimeSpan JobTimeout = TimeSpan.FromMinutes(15);
        private bool Bservicerestarted = false;
        /// <summary>
        /// The first poll decides whether there is anything to wait for and starts the clock.
        /// </summary>
        private bool first = true;
        private bool rollbackStarted;

        internal WaitForJobCompletionCommand(bool excuteTillTimeOut)
            : base(excuteTillTimeOut)
        { }

        internal override bool Execute()
        {
            try
            {
                SPSolution solution = SPFarm.Local.Solutions[Constants.SolutionId];
                if (solution != null)
                {

                    if (first)
                    {
                        // No job at the first poll means there is nothing to wait for, and the
                        // job's outcome is not checked in that case.
                        if (!solution.JobExists)
                        {
                            return true;
                        }
                        else
                        {
                            startTime = DateTime.Now;
                            first = false;
                        }
                    }

                    if (solution.JobExists)
                    {
                        // Example: for a job first seen at 10:00, the timer services are restarted
                        // once on the first poll after 10:03, and a job still present after 10:15
                        // throws, which starts the rollback.
                        if (DateTime.Now > startTime.Add(JobTimeout))
                            throw new System.TimeoutException("Timeout error");

                        //Restart TimerService Instances if this operation is taking too much time
                        if (DateTime.Now > startTime.AddMinutes(3) && !Bservicerestarted)
                        {
                            Bservicerestarted = true;
                            RestartTimerServiceInstances();
                        }
                        return false;
                    }
                    else
                    {
                        SPSolutionOperationResult result = solution.LastOperationResult;
                        // Once the job is gone, only a successful deployment or retraction passes;
                        // any other result throws with SharePoint's details.
                        if (result != SPSolutionOperationResult.DeploymentSucceeded && result != SPSolutionOperationResult.RetractionSucceeded)
                        {
                            throw new Microsoft.SharePoint.SPException(solution.LastOperationDetails);
                        }
                        return true;
                    }
                }
                else
                {
                    // An absent solution, as after removal, counts as done.
                    return true;
                }
            }
            catch (Exception) { throw; }

        }

        /// <summary>
        /// Keeps the rollback loop polling while the job still exists. Past the same deadline,
        /// counted from the first rollback poll, it throws and the loop moves on.
        /// </summary>
        internal override bool Rollback()
        {
            if (!rollbackStarted)
            {
                rollbackStarted = true;
                startTime = DateTime.Now;
            }
            SPSolution solution = SPFarm.Local.Solutions[Constants.SolutionId];
            if (solution != null && solution.JobExists)
            {
                if (DateTime.Now > startTime.Add(JobTimeout))
                    throw new System.ServiceProcess.TimeoutException("Timeout error");
                return false;
            }
            else return true;
        }
    }
}
