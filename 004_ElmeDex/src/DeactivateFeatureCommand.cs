/*
 * Deactivates the licence manager feature through stsadm when the solution is deployed. It always
 * reports success and logs any exception instead of passing it on. It has no undo step of its own.
 */
using System;
using Microsoft.SharePoint.Administration;

namespace ElmeDex
{
    class DeactivateFeatureCommand : Command
    {
        internal override bool Execute()
        {
            try
            {
                SPSolution sol = SPFarm.Local.Solutions[Constants.SolutionId];
                if (sol != null && sol.Deployed)
                {
                    string strArguments = "-o deactivatefeature -name " + Constants.LicenseManagerFeatureName + " -force";
                    TimerServiceProcess(strArguments);
                }
                return true;
            }
            catch (Exception ex)
            {
                LogInformation.WriteLog(ex.ToString(), "DeactivateFeatureCommand.Execute()");
            }
            return true;
        }
    }
}
