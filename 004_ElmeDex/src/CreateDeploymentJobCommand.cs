using System;
using System.Collections.ObjectModel;
using Microsoft.SharePoint.Administration;

namespace ElmeDex
{
    /// <summary>
    /// Schedules the deployment job: to Central Administration when the package holds web
    /// application resources, globally otherwise. Rollback schedules the matching retraction.
    /// </summary>
    class CreateDeploymentJobCommand : JobCommand
    {
        internal override bool Execute()
        {
            SPSolution solution = SPFarm.Local.Solutions[Constants.SolutionId];
            if (solution.JobExists)
            {
                RemoveExistingJob(solution);
            }
            if (solution.ContainsWebApplicationResource)
            {
                Collection<SPWebApplication> applications = new Collection<SPWebApplication>();
                applications.Add(GetCentralAdminWebApp());
                solution.Deploy(GetImmediateJobTime(), true, applications, true);
            }
            else
            {
                solution.Deploy(GetImmediateJobTime(), true, true);
            }
            return true;
        }

        internal override bool Rollback()
        {
            return new CreateRetractionJobCommand().Execute();
        }
    }
}
