namespace OrgChartInstaller {
    using System;
    using System.Collections.Generic;
    using Microsoft.SharePoint.Administration;

    /// <summary>
    /// The operations the wizard offers; the operation page sets InstallProcessControl.Operation.
    /// </summary>
    public enum InstallOperation {
        Install,
        Upgrade,
        Update,
        Repair,
        Remove,
        Uninstall
    }

    /// <summary>
    /// What the pages before InstallProcessControl collect: the chosen web applications and, for
    /// Upgrade, the licence key file.
    /// </summary>
    public class InstallOptions {
        private readonly List<SPWebApplication> targets = new List<SPWebApplication>();

        public List<SPWebApplication> Targets {
            get { return this.targets; }
        }

        public byte[] UploadedFileBytes { get; set; }
    }

    /// <summary>
    /// A failed installer step.
    /// </summary>
    [Serializable]
    public class InstallException : Exception {
        public InstallException(string message)
            : base(message) {
        }

        public InstallException(string message, Exception inner)
            : base(message, inner) {
        }
    }
}
