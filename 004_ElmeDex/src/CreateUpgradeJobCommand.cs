using System;
using System.IO;
using Microsoft.SharePoint.Administration;

namespace ElmeDex
{
    /// <summary>
    /// Schedules the job that replaces the deployed package with the one beside the installer.
    /// </summary>
    class CreateUpgradeJobCommand : JobCommand
    {
        internal override bool Execute()
        {
            string solutionFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Constants.SolutionFile);
            SPSolution solution = SPFarm.Local.Solutions[Constants.SolutionId];
            if (solution.JobExists)
            {
                RemoveExistingJob(solution);
            }
            solution.Upgrade(solutionFile, GetImmediateJobTime());
            return true;
        }
    }
}
