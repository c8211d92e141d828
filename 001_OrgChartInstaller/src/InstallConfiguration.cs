namespace OrgChartInstaller {
    using System;
    using System.Configuration;
    using Microsoft.SharePoint.Administration;
    using SyviTra.Common;

    /// <summary>
    /// The product's installation settings, from the installer's app.config (appSettings), and the
    /// installed version, kept in the farm property bag as ElmeDex keeps the licence manager's.
    /// </summary>
    internal static class InstallConfiguration {
        private static string Setting(string key) {
            return ConfigurationManager.AppSettings[key];
        }

        private static Guid? OptionalGuid(string key) {
            string value = Setting(key);
            return String.IsNullOrEmpty(value) ? (Guid?)null : new Guid(value);
        }

        internal static Guid ProductSolutionId {
            get { return new Guid(Setting("SolutionId")); }
        }

        /// <summary>The solution package, relative to the installer's folder.</summary>
        internal static string ProductSolutionFile {
            get { return Setting("SolutionFile"); }
        }

        /// <summary>The product's title, also the product name its licence is kept under.</summary>
        internal static string ProductSolutionTitle {
            get { return Setting("SolutionTitle"); }
        }

        internal static Version ProductSolutionVersion {
            get { return new Version(Setting("SolutionVersion")); }
        }

        internal static Guid? OrgChartFeatureId {
            get { return OptionalGuid("OrgChartFeatureId"); }
        }

        internal static Guid? TimerServiceFeatureId {
            get { return OptionalGuid("TimerServiceFeatureId"); }
        }

        internal static string Token {
            get { return Setting("Token"); }
        }

        internal static int ProductPeriod {
            get { return Int32.Parse(Setting("TrialPeriod")); }
        }

        internal static PeriodUnit ProductPeriodUnit {
            get { return (PeriodUnit)Enum.Parse(typeof(PeriodUnit), Setting("TrialPeriodUnit")); }
        }

        internal static string LicenseManageJobUpdate {
            get { return Setting("LicenseManageJobUpdate"); }
        }

        internal static string TimerJobUpdateName {
            get { return Setting("TimerJobUpdateName"); }
        }

        /// <summary>
        /// Null when never recorded or after uninstall.
        /// </summary>
        internal static Version InstalledVersion {
            get {
                return SPFarm.Local.Properties["Solution_" + ProductSolutionId + "_Version"] as Version;
            }
            set {
                SPFarm farm = SPFarm.Local;
                farm.Properties["Solution_" + ProductSolutionId + "_Version"] = value;
                farm.Update();
            }
        }

        internal static string FormatString(string text) {
            return text.Replace("{SolutionTitle}", ProductSolutionTitle);
        }
    }
}
