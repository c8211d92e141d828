/*
 * Public entry point for installing and uninstalling the licence manager solution. Each entry
 * decides an operation from the farm's state, LicenseManagerOperation turns it into an ordered
 * list of Command steps, and TimerEventInstall runs them one at a time. If a step throws or
 * exhausts its retries, the rollback list is run from its start and the call returns false. The
 * step lists and the nextCommand and retryCount counters are static and shared by all calls, so
 * runs must not overlap.
 */
using System;
using System.Threading;
using Microsoft.Win32;
using Microsoft.SharePoint.Administration;

namespace ElmeDex
{
    public sealed class LicenseManagerInstaller
    {
        /// <summary>
        /// This value is passed to every SyviTra.LicenseCollection query made here.
        /// </summary>
        private const string TOKEN = "YOUR_LICENSE_MANAGER_TOKEN";

        /// <summary>
        /// The constructor is private, so the class is used only through its static members.
        /// </summary>
        private LicenseManagerInstaller()
        {
        }

        #region Regsitry LM destalation
        /// <summary>
        /// Install Linense Manager
        /// </summary>
        public static bool InstallLicenseManager()
        {
            LogInformation.WriteLog("$$$-- Sratred Operation --$$$", "InstallLicenseManager");
            Constants.InstallerOperation operation = DecideInstallOperaion();
            return LicenseManagerOperation(operation);
        }
        /// <summary>
        /// UnInstall Linense Manager
        /// </summary>
        public static bool UnInstallLicenseManager()
        {
            LogInformation.WriteLog("$$$-- Sratred Operation --$$$", "UnInstallLicenseManager"); 
            Constants.InstallerOperation operation = DecideLMUninstallOperaion();
            return LicenseManagerOperation(operation);
        }
        /// <summary>
        /// Decide LM Uninstallation 
        /// </summary>
        private static Constants.InstallerOperation DecideLMUninstallOperaion()
        {
            // Uninstalling is refused while the licence manager is in use; None then runs no
            // steps, and the call still returns true.
            if (!SyviTra.LicenseCollection.IsLicenseManagerInUse(TOKEN))
            {
                return Constants.InstallerOperation.Uninstall;
            }
            else
            {
                return Constants.InstallerOperation.None;
            }
        }
        /// <summary>
        /// Holds the steps for the current run in execution order. nextCommand indexes into this
        /// list, and after a failure into rollbackCommands.
        /// </summary>
        internal static CommandList executeCommands = new CommandList();
        internal static CommandList rollbackCommands = new CommandList();
        /// <summary>
        /// Position of the next step to run in whichever list is active.
        /// </summary>
        internal static int nextCommand 
        {
            get;
            set;
        }
        /// <summary>
        /// Counts false returns from steps that are not polled until timeout, over the whole run
        /// rather than per step.
        /// </summary>
        internal static int retryCount
        {
            get;
            set;          
        }
        private static bool LicenseManagerOperation(Constants.InstallerOperation operation)
        {
            LogInformation.WriteLog("Operation :" + operation.ToString(), "LicenseManagerOperation");
            // Each call is a run of its own: the shared lists and counters start empty.
            executeCommands.Clear();
            rollbackCommands.Clear();
            nextCommand = 0;
            retryCount = 0;
            switch (operation)
            {
                case Constants.InstallerOperation.Install:
                    {
                        executeCommands.Add(new AddSolutionCommand());
                        executeCommands.Add(new CreateDeploymentJobCommand());
                        executeCommands.Add(new WaitForJobCompletionCommand(true));
                        executeCommands.Add(new ActivateFeatureCommand());
                        executeCommands.Add(new UpdateConfig());
                        executeCommands.Add(new ADDResourceFiles());
                        executeCommands.Add(new RegisterVersionNumberCommand());
                        // Install is the only operation with rollback steps. They are the same
                        // instances as the execution steps, so Rollback sees state set during
                        // Execute, and they run roughly in reverse order. After a failure in any
                        // other operation, the rollback loop has nothing to run.
                        rollbackCommands.Add(executeCommands[5]);
                        rollbackCommands.Add(executeCommands[4]);
                        rollbackCommands.Add(executeCommands[3]);
                        // The deployment command [1] comes before the wait [2] so the wait polls
                        // the retraction job that [1] has just created.
                        rollbackCommands.Add(executeCommands[1]);
                        rollbackCommands.Add(executeCommands[2]);
                        rollbackCommands.Add(executeCommands[6]);
                        rollbackCommands.Add(executeCommands[0]);
                        break;
                    }
                case Constants.InstallerOperation.Update:
                    {
                        // Update redeploys the present solution through an upgrade job and
                        // refreshes the feature, config, resources and recorded version. It has no
                        // rollback list.
                        executeCommands.Add(new CreateUpgradeJobCommand());
                        executeCommands.Add(new WaitForJobCompletionCommand(true));
                        executeCommands.Add(new ActivateFeatureCommand());
                        executeCommands.Add(new UpdateConfig());
                        executeCommands.Add(new ADDResourceFiles(true));
                        executeCommands.Add(new RegisterVersionNumberCommand());
                        break;
                    }
                case Constants.InstallerOperation.Upgrade:
                    {
                        // Upgrade is the full uninstall sequence followed by the full install
                        // sequence, each with its own wait step.
                        executeCommands.Add(new DeleteResourceFiles());
                        executeCommands.Add(new ResetConfig());
                        executeCommands.Add(new DeactivateFeatureCommand());
                        executeCommands.Add(new CreateRetractionJobCommand());
                        executeCommands.Add(new WaitForJobCompletionCommand(true));
                        executeCommands.Add(new RemoveSolutionCommand());
                        executeCommands.Add(new UnregisterVersionNumberCommand());

                        executeCommands.Add(new AddSolutionCommand());
                        executeCommands.Add(new CreateDeploymentJobCommand());
                        executeCommands.Add(new WaitForJobCompletionCommand(true));
                        executeCommands.Add(new ActivateFeatureCommand());
                        executeCommands.Add(new UpdateConfig());
                        executeCommands.Add(new ADDResourceFiles());
                        executeCommands.Add(new RegisterVersionNumberCommand());
                        break;
                    }
                case Constants.InstallerOperation.Uninstall:
                    {
                        executeCommands.Add(new DeleteResourceFiles());
                        executeCommands.Add(new ResetConfig());
                        executeCommands.Add(new DeactivateFeatureCommand());
                        executeCommands.Add(new CreateRetractionJobCommand());
                        executeCommands.Add(new WaitForJobCompletionCommand(true));
                        executeCommands.Add(new RemoveSolutionCommand());
                        executeCommands.Add(new UnregisterVersionNumberCommand());
                        break;
                    }
            }
            return TimerEventInstall();
        }
        private static Constants.InstallerOperation DecideInstallOperaion()
        {
            if (IsSolutionPresent())
            {
                if (IsCompatibleVersionPresent())
                {
                    if (SyviTra.LicenseCollection.IsInitialized(TOKEN) && SyviTra.LicenseCollection.IsJobRunning(TOKEN) != null)
                    {
                           return Constants.InstallerOperation.None;
                    }
                    else
                    {
                       return Constants.InstallerOperation.Update;
                    }
                }
                else
                {                  
                    // No recorded version counts as an older one.
                    if (Constants.InstalledVersion == null || Constants.SolutionVersion.Major > Constants.InstalledVersion.Major)
                    {
                       return Constants.InstallerOperation.Upgrade;
                    }
                    else
                    {
                       return Constants.InstallerOperation.Update;
                    }
                }
            }
            else
            {                
               return Constants.InstallerOperation.Install;
            }
        }

        private static bool IsCompatibleVersionPresent()
        {
            try
            {
                SPSolution solution = SPFarm.Local.Solutions[Constants.SolutionId];
                if (solution != null)
                {
                    if (Constants.InstalledVersion >= Constants.SolutionVersion)
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception) { throw; };
        }
        /// <summary>
        /// True when the solution store holds the solution id, whether the solution is deployed or
        /// not.
        /// </summary>
        private static bool IsSolutionPresent()
        {
            bool bIsSolutionPresent=false;
            try
            {
                SPSolution solution = SPFarm.Local.Solutions[Constants.SolutionId];
                if (solution != null)
                {
                    bIsSolutionPresent = true;
                }
            }
            catch (Exception) { throw; }
            return bIsSolutionPresent;
        }
        private static bool TimerEventInstall()
        {
            // Steps run one at a time with a one-second pause after every attempt, and nextCommand
            // advances only when Execute returns true.
            while (nextCommand < executeCommands.Count)
            {
                try
                {
                    Command command = executeCommands[nextCommand];
                    LogInformation.WriteLog("Executing Command :" + command.ToString(), "TimerEventInstall");

                    // Trace: a step that returns false and is not polled until timeout raises
                    // retryCount to 1, then 2, and on the third false the TimeoutException below
                    // starts the rollback. A polling step, such as the job wait, may return false
                    // any number of times and is ended only by its own timeout.
                    if (command.Execute() && retryCount < 3)
                    {
                        nextCommand++;
                    }
                    else
                    {
                        if (!command.ExcuteTillTimeOut)
                        {
                            retryCount++;
                            if (retryCount >= 3) throw new System.ServiceProcess.TimeoutException("Some problem has occured. Please try after sometime. Command : "+ command.ToString());
                        }
                    }
                    Thread.Sleep(1000);
                }
                catch (Exception ex)
                {
                    // Any exception from a step, including that timeout, triggers the rollback and
                    // makes the whole operation return false.
                    LogInformation.WriteLog("Exception :" + ex.ToString(), "TimerEventInstall()");
                    InitiateRollback();
                    return false;
                }
            }
            LogInformation.WriteLog("Operation complteted", "TimerEventInstall");
            return true;
        }
        private static void InitiateRollback()
        {
            // The rollback reuses nextCommand, so it restarts at the first rollback step and runs
            // the whole list, whichever step failed.
            nextCommand = 0;
            TimerEventRollback();
        }
        private static void TimerEventRollback()
        {
            LogInformation.WriteLog("Entered Rollback event", "TimerEventRollback");
            // A false Rollback repeats the same step after a second, with no retry limit. An
            // exception is logged and the next step follows, so a failing step cannot stop the
            // rest.
            while (nextCommand < rollbackCommands.Count)
            {
                try
                {
                    Command command = rollbackCommands[nextCommand];
                    LogInformation.WriteLog("Roll BAck Command : " + command.ToString(), "TimerEventRollback");
                    if (command.Rollback())
                    {
                        nextCommand++;
                    }
                }
                catch (Exception ex)
                {
                    LogInformation.WriteLog("Exception : " + ex.ToString(), "TimerEventRollback");
                    nextCommand++;
                }
                Thread.Sleep(1000);
            }
            LogInformation.WriteLog("Operation complteted", "TimerEventRollback");
        }
        #endregion

        /// <summary>
        /// Reads the CentralAdministrationURL value under the WSS key in HKEY_LOCAL_MACHINE. A
        /// missing key or an empty value gives an empty string, and registry errors are passed on.
        /// </summary>
        internal static string GetCentralAdminUrl()
        {
            try
            {
                RegistryKey objRegistryKey = Registry.LocalMachine.OpenSubKey(Constants.CentralAdminRegistryKey);
                if (objRegistryKey != null)
                {
                    string strCentralAdministrationURL = Convert.ToString(objRegistryKey.GetValue("CentralAdministrationURL"));
                    if (string.IsNullOrEmpty(strCentralAdministrationURL))
                    {
                        return "";
                    }
                    else
                    {
                        return strCentralAdministrationURL;
                    }
                }
            }
            catch (System.Security.SecurityException) { throw; }
            catch (Exception) { throw; }
            return "";
        }

    }

     
}
