/*
 * Central place for the installer's fixed values: the registry key, log path, solution id, file
 * and version, feature names and app setting key. InstalledVersion is the one stored value. It
 * lives in the farm's property bag, so every server in the farm reads the same recorded version.
 */
using System;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Administration;
using System.Data.SqlClient;

namespace ElmeDex
{

    public static class Constants
    {
        internal static string CentralAdminRegistryKey
        {
            get { return "SOFTWARE\\Microsoft\\Shared Tools\\Web Server Extensions\\12.0\\WSS"; }
        }
        internal static string LogFilePath
        {
            get { return AppDomain.CurrentDomain.BaseDirectory + "\\InstallerLog.txt"; }
        }
        internal static Guid SolutionId
        {
            get { return new Guid("c478f27c-4608-4ff1-bf7d-7f5030528164"); }
        }

        internal static String SolutionFile
        {
            get { return "Resources\\SyviTra.wsp"; }
        }

        internal static System.Version SolutionVersion
        {
            // This is the version the installer ships; DecideInstallOperaion compares it with
            // InstalledVersion.
            get { string strtemp = "1.0.0.3"; return new System.Version(strtemp); }
        }

        internal static string StrFeatureFolderPath
        {
            get { return SPUtility.GetGenericSetupPath("template\\features"); }
        }

        internal static String LicenseManagerFeatureName
        {
            get { return "SyviTra"; }
        }

        internal static string LicenseManagerFeaturePath
        {
            get { return Constants.StrFeatureFolderPath + "\\SyviTra"; }
        }
        internal static string SyviTraResources
        {
            get { return "SyviTraResources"; }
        }
        internal static string KeyForLicenseUrl
        {
            get { return "ccActUrl"; }
        }
        internal static Version InstalledVersion
        {
            get
            { 
                SPFarm objSpFarm = SPFarm.Local;
                // The key is "Solution_", then the solution id in its default hyphenated form,
                // then "_Version". The getter yields null when nothing is stored or the stored
                // object is not a Version.
                string strKey = "Solution_" + Constants.SolutionId + "_Version";
                return objSpFarm.Properties[strKey] as Version;
            }
            set
            {
                try
                {
                    SPFarm objSpFarm = SPFarm.Local;
                    string strKey = "Solution_" + Constants.SolutionId + "_Version";
                    objSpFarm.Properties[strKey] = value;
                    // Update persists the property bag change to the farm. Writing null, as
                    // UnregisterVersionNumberCommand does, makes the getter return null.
                    objSpFarm.Update();
                }
                catch (NullReferenceException) { throw; }
                catch (SqlException) { throw; }
            }

        }

        /// <summary>
        /// Type of LM installer opeartion
        /// </summary>
        internal enum InstallerOperation
        {
            /// <summary>
            /// None adds no steps, so the run ends at once and reports success.
            /// </summary>
            None,
            Install,
            Update,
            Upgrade,
            Uninstall
        }
    }
}
