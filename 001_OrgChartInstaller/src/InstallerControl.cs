namespace OrgChartInstaller {
    using System.Collections.Generic;
    using System.Windows.Forms;

    /// <summary>
    /// One page of the installer wizard, shown in InstallerForm's content area.
    /// </summary>
    public class InstallerControl : UserControl {
        /// <summary>The form's title and subtitle while this page is shown.</summary>
        public string Title { get; set; }

        public string SubTitle { get; set; }

        protected InstallerForm Form {
            get { return (InstallerForm)this.ParentForm; }
        }

        /// <summary>Whether the page is shown for the chosen operation.</summary>
        protected internal virtual bool AppliesTo(InstallOperation operation) {
            return true;
        }

        /// <summary>Why Close last refused the page's choices.</summary>
        protected internal virtual string Message {
            get { return null; }
        }

        /// <summary>Called when the page is shown.</summary>
        protected internal virtual void Open(InstallOptions options) {
        }

        /// <summary>Called when Next is pressed: takes the page's choices; false keeps the page.</summary>
        protected internal virtual bool Close(InstallOptions options) {
            return true;
        }

        /// <summary>Abort (or Close) was pressed: ends the wizard.</summary>
        protected internal virtual void RequestCancel() {
            this.Form.Close();
        }
    }

    public class InstallerControlList : List<InstallerControl> {
    }
}
