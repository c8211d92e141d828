/*
 * Base class for the installer's steps: each step overrides Execute and, where it can be undone,
 * Rollback, and the installer loops call them in list order. The default implementations return
 * true, so a step that overrides only one of them passes through the other loop. The
 * ExcuteTillTimeOut flag tells the install loop not to count a false return as a failed attempt.
 * The static helpers locate Central Administration, run stsadm.exe and restart the timer service
 * on the farm's servers, and the derived steps share them.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.Diagnostics;
using System.Collections.Generic;
using System.ServiceProcess;

namespace ElmeDex
{

    abstract class Command
    {
        #region ExcuteTillTimeOut

        /// <summary>
        /// This flag is false unless the bool constructor sets it; the installer creates every
        /// WaitForJobCompletionCommand with true, so its polling returns are never capped at three.
        /// </summary>
        private bool _excuteTillTimeOut;

        protected Command() { }

        public bool ExcuteTillTimeOut
        {
            get { return _excuteTillTimeOut; }
            set { _excuteTillTimeOut = value; }
        }

        protected Command(bool excuteTillTimeOut)
        {
            this._excuteTillTimeOut = excuteTillTimeOut;
        }
        #endregion

        internal virtual bool Execute()
        { return true; }

        internal virtual bool Rollback()
        { return true; }

        protected static SPWebApplication GetCentralAdminWebApp()
        {
            // Opens the Central Administration site from the URL recorded in the registry and
            // hands back its web application.
            string strCAWebAppUrl =LicenseManagerInstaller.GetCentralAdminUrl();
            SPSite objsite = new SPSite(strCAWebAppUrl);
            if (objsite != null && objsite.WebApplication != null)
            {
                return objsite.WebApplication;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Runs stsadm.exe from the version 12 BIN folder with the given arguments, hidden and
        /// without the shell, and blocks until it exits. Errors are logged and rethrown, and the
        /// tool's exit code is not read.
        /// </summary>
        protected static void TimerServiceProcess(string strArguments)
        {
            LogInformation.WriteLog(" ***** Ruuning Process for Timer Service Feature ****** ", "Process service");
		    try {
                string strAppPath = Environment.GetFolderPath(System.Environment.SpecialFolder.CommonProgramFiles) + @"\Microsoft Shared\web server extensions\12\BIN\stsadm.exe";
                Process proc = new Process();
                proc.EnableRaisingEvents = true;
                proc.StartInfo.CreateNoWindow = true;
                proc.StartInfo.FileName = strAppPath;
                proc.StartInfo.UseShellExecute = false;
                proc.StartInfo.Arguments = strArguments;
                LogInformation.WriteLog(" ***** Str Arguments ****** " + strArguments, "Process service");
                proc.Start();
                proc.WaitForExit();
                LogInformation.WriteLog(" ***** Process for Timer Service Feature Successfully****** ", "Process service");
            }
            catch (Exception ex)
            {
                LogInformation.WriteLog("Exception occured in TimerServiceProcess Exception : " + ex.ToString(), "Process service");
                throw;
            }
        }
        protected static void RestartTimerServiceInstances()
        {
            // Errors are never passed on: a failure in the farm enumeration, such as a repeated
            // address in bStopped, ends the restart silently.
            try
            {

                SPWebServiceCollection collWebServices = new SPWebServiceCollection(SPFarm.Local.Farm);
                // bStopped records for each server address whether the timer service has been
                // stopped, so a server hosting several web service instances is stopped at most
                // once.
                Dictionary<string, bool> bStopped = new Dictionary<string, bool>();

                foreach (SPServer spServer in SPFarm.Local.Farm.Servers)
                {
                    bStopped.Add(spServer.Address, false);
                }

                foreach (SPWebService webService in collWebServices)
                {
                    foreach (SPWebServiceInstance instance in webService.Instances)
                    {

                        if (instance.Status == SPObjectStatus.Online)
                        {
                            try
                            {
                                // SPTimerV3 is the timer service on each instance's server; Start
                                // runs for every online instance, and the catch below swallows any
                                // error it raises.
                                ServiceController sc = new ServiceController("SPTimerV3", instance.Server.Address);
                                if (sc.Status == ServiceControllerStatus.Running && !bStopped[instance.Server.Address])
                                {
                                    bStopped[instance.Server.Address] = true;
                                    LogInformation.WriteLog("Stopping SPTimer for server : " + instance.Server.Address, "RestartTimerServiceInstances");
                                    sc.Stop();
                                    sc.WaitForStatus(ServiceControllerStatus.Stopped);
                                }

                                sc.Start();

                                sc.WaitForStatus(ServiceControllerStatus.Running);
                                LogInformation.WriteLog("Started SPTimer for server : " + instance.Server.Address, "RestartTimerServiceInstances");

                            }
                            catch
                            {//if any service is not running we can't do anything it seems
                            }

                        }
                    }
                }
            }
            catch
            {//mighty big chance of bomb. we can't help it at the moment.
            }
        }
    }
}
