namespace BraleTo.SharePoint.CysaVik.Solution
{
    using Microsoft.SharePoint.Utilities;

    /// <summary>
    /// All the constants used across the Solution
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Feature folder path in the hive
        /// </summary>
        public static string FeatureFolderPath
        {
            // This resolves to the FEATURES folder under the hive's template folder on the local
            // server.
            get { return SPUtility.GetGenericSetupPath("template\\features"); }
        }

        /// <summary>
        /// Log file for the solution
        /// </summary>
        public static string FeatureLogFilePath
        {
            // The log file sits inside the CysaVik feature folder on each server, in the LogFiles
            // folder that ships with the feature.
            get { return FeatureFolderPath + "/CysaVik/LogFiles/FeatureLog.txt"; }
        }

        /// <summary>
        /// This is the message thrown when the farm installer is activated on a web application
        /// where the solution is not deployed.
        /// </summary>
        public static string SolutionNotDeployedExceptionMessage
        {
            get { return "1OrgChart feature is not deployed to this WebApplication. To use this feature, first deploy the solution to this WebApplication through installer and activate feature."; }
        }

        /// <summary>
        /// Name of the Timer Job Update
        /// </summary>
        internal static string TimerJobUpdateName
        {
            // Job names are matched exactly when existing jobs are deleted, so changing a name
            // leaves the old jobs behind.
            get { return "CysaVikAddResourceJob" ; }
        }

        /// <summary>
        /// Name of the Timer Job Reset
        /// </summary>
        internal static string TimerJobDeleteName
        {
            get { return "CysaVikDeleteResourceJob"; }
        }
    }




}
