/*
 * Helpers for steps that remove the solution from the farm and delete its feature folder from
 * disk.
 */
using System;
using System.Data.SqlClient;
using Microsoft.SharePoint.Administration;
using System.IO;

namespace ElmeDex
{
    abstract class SolutionCommand : Command
    {
        #region Private Methods

        /// <summary>
        /// Returns false while the solution is still deployed, so a caller can retry once
        /// retraction finishes. An absent solution counts as removed and returns true.
        /// </summary>
        protected static bool RemoveSolution()
        {
            try
            {
                SPSolution solution = SPFarm.Local.Solutions[Constants.SolutionId];
                if (solution != null)
                {
                    if (!solution.Deployed)
                    {
                        solution.Delete();
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (SqlException) { throw; }
            catch (Exception) { throw; }

        }

        /// <summary>
        /// Recursively deletes the SyviTra feature folder. A missing folder or any delete error is
        /// ignored.
        /// </summary>
        protected static void RemoveLogFiles()
        {

            try
            {
                if (Directory.Exists(Constants.LicenseManagerFeaturePath))
                {
                    DirectoryInfo objDirectoryInfo = new DirectoryInfo(Constants.LicenseManagerFeaturePath);
                    objDirectoryInfo.Delete(true);
                }
            }
            catch (Exception) { }

        }
        #endregion
    }
}
