using System;
using Microsoft.SharePoint.Administration;

namespace ElmeDex
{
    /// <summary>
    /// Schedules the retraction job from wherever the package is deployed. Nothing is scheduled
    /// when it is not deployed.
    /// </summary>
    class CreateRetractionJobCommand : JobCommand
    {
        internal override bool Execute()
        {
            SPSolution solution = SPFarm.Local.Solutions[Constants.SolutionId];
            if (solution != null && solution.Deployed)
            {
                if (solution.JobExists)
                {
                    RemoveExistingJob(solution);
                }
                if (solution.ContainsWebApplicationResource)
                {
                    solution.Retract(GetImmediateJobTime(), solution.DeployedWebApplications);
                }
                else
                {
                    solution.Retract(GetImmediateJobTime());
                }
            }
            return true;
        }
    }
}
