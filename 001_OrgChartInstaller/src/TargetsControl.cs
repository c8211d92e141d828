/*
 * Lists every web application of the farm's content service with a check box, pre-checking those
 * named by --target. On Next it replaces InstallOptions.Targets with the checked ones. Whether an
 * empty choice is accepted depends on the operation picked earlier on OperationControl.
 */
namespace OrgChartInstaller {
    using System;
    using System.Windows.Forms;
    using Microsoft.SharePoint.Administration;

    /// <summary>
    /// The page that chooses the web applications (InstallOptions.Targets) from the farm's
    /// content web applications. Install, Repair and Remove need at least one.
    /// </summary>
    public class TargetsControl : InstallerControl {
        private readonly CheckedListBox list = new CheckedListBox();
        private readonly Label errorLabel = new Label();

        public TargetsControl() {
            this.Title = "Deployment targets";
            this.SubTitle = InstallConfiguration.FormatString("Choose the web applications for {SolutionTitle}.");
            this.list.SetBounds(8, 8, 580, 200);
            this.list.CheckOnClick = true;
            this.errorLabel.SetBounds(8, 216, 580, 40);
            this.errorLabel.ForeColor = System.Drawing.Color.Red;
            this.Controls.Add(this.list);
            this.Controls.Add(this.errorLabel);
        }

        protected internal override string Message {
            get { return this.errorLabel.Text; }
        }

        protected internal override bool AppliesTo(InstallOperation operation) {
            // Upgrade redeploys to where the solution is deployed now.
            return operation != InstallOperation.Upgrade;
        }

        protected internal override void Open(InstallOptions options) {
            // The list is rebuilt on each showing, so checks made on an earlier visit are dropped
            // and only presets come back checked.
            this.list.Items.Clear();
            this.errorLabel.Text = "";
            foreach (SPWebApplication application in SPWebService.ContentService.WebApplications) {
                bool preset = this.Form.Presets.Targets.Exists(url => String.Equals(url.TrimEnd('/'), ApplicationUrl(application), StringComparison.OrdinalIgnoreCase));
                this.list.Items.Add(new Item(application), preset);
            }
        }

        protected internal override bool Close(InstallOptions options) {
            // Targets is cleared first, so going back and pressing Next again does not add
            // applications twice.
            options.Targets.Clear();
            foreach (Item item in this.list.CheckedItems) {
                options.Targets.Add(item.Application);
            }
            InstallOperation operation = InstallProcessControl.Operation;
            // Update and Uninstall may go on with no web application checked.
            if (options.Targets.Count == 0 && (operation == InstallOperation.Install || operation == InstallOperation.Repair || operation == InstallOperation.Remove)) {
                this.errorLabel.Text = "Choose at least one web application.";
                return false;
            }
            return true;
        }

        private static string ApplicationUrl(SPWebApplication application) {
            return application.GetResponseUri(SPUrlZone.Default).GetLeftPart(UriPartial.Authority);
        }

        private class Item {
            internal Item(SPWebApplication application) {
                this.Application = application;
            }

            internal SPWebApplication Application { get; private set; }

            /// <summary>
            /// The check box list shows each item by this text.
            /// </summary>
            public override string ToString() {
                return this.Application.DisplayName + "  (" + ApplicationUrl(this.Application) + ")";
            }
        }
    }
}
