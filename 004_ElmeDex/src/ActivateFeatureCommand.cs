/*
 * Restarts the SharePoint timer service on the farm's servers and then runs stsadm to activate the
 * licence manager feature by name with -force, but only when the solution is deployed. Rollback
 * runs the matching deactivation through the same helper. Execute returns false only when the
 * solution is absent or not deployed. Both methods log a caught exception and still report
 * success, so the installer loop moves on instead of rolling back.
 */
using System;
using SyviTra;
using Microsoft.SharePoint.Administration;

namespace ElmeDex
{
    class ActivateFeatureCommand: Command
    {
        internal override bool Execute()
        {
            try
            {
                //Restart TimerService Instances
                LogInformation.WriteLog("Restarting Timer Services on all servers", "ActivateFeatureCommand.Execute()");
                RestartTimerServiceInstances();
                LogInformation.WriteLog("Restarted Timer Services on all servers", "ActivateFeatureCommand.Execute()");

                SPSolution sol = SPFarm.Local.Solutions[Constants.SolutionId];
                // A missing or undeployed solution returns false, and TimerEventInstall counts
                // that as a retry because this step is not polled until timeout.
                if (sol != null && sol.Deployed)
                {
                    //stsadm.exe -o activatefeature <-url URL> -name name | -id ID [-filename filename]
                    //[-force]
                    string strArguments = "-o activatefeature -name " + Constants.LicenseManagerFeatureName + " -force";
                   TimerServiceProcess(strArguments);
                    return true;                
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                LogInformation.WriteLog(ex.ToString(), "ActivateFeatureCommand.Execute()");
            }
            return true;
        }
        internal override bool Rollback()
        {
            try
            {
                SPSolution sol = SPFarm.Local.Solutions[Constants.SolutionId];
                // There is nothing to deactivate when the solution is absent or retracted, and the
                // step still reports success.
                if (sol != null && sol.Deployed)
                {
                    string strArguments = "-o deactivatefeature -name " + Constants.LicenseManagerFeatureName + " -force";
                    TimerServiceProcess(strArguments);
                }
                return true;
            }
            catch (Exception ex)
            {
                LogInformation.WriteLog(ex.ToString(), "ActivateFeatureCommand.Rollback()");
            }
            return true;
        }
    }
}
