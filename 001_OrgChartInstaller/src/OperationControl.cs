/*
 * Lets the user pick one of the six operations, limited by whether the product's solution is
 * already in the farm's solution store. Open checks the store, enables the buttons that fit, and
 * selects the preset or a default. Close either refuses a checked but disabled button or records
 * the checked one in InstallProcessControl.Operation, which the form then uses to choose the
 * following pages.
 */
namespace OrgChartInstaller {
    using System.Collections.Generic;
    using System.Windows.Forms;
    using Microsoft.SharePoint.Administration;

    /// <summary>
    /// The page that chooses the operation and sets InstallProcessControl.Operation.
    /// </summary>
    public class OperationControl : InstallerControl {
        private readonly Dictionary<InstallOperation, RadioButton> buttons = new Dictionary<InstallOperation, RadioButton>();
        private readonly Label errorLabel = new Label();
        /// <summary>
        /// Set by Open and read by Close to pick which refusal message fits.
        /// </summary>
        private bool installed;

        public OperationControl() {
            this.Title = "Choose an operation";
            this.SubTitle = InstallConfiguration.FormatString("What do you want to do with {SolutionTitle}?");
            string[] texts = {
                "Install: add the solution to the farm and deploy it to web applications",
                "Upgrade: replace an older major version (needs a new licence key file)",
                "Update: update the installed version in place",
                "Repair: deploy the installed solution again",
                "Remove: retract the solution from chosen web applications",
                "Uninstall: remove the solution from the farm"
            };
            int top = 8;
            foreach (InstallOperation operation in new[] { InstallOperation.Install, InstallOperation.Upgrade, InstallOperation.Update, InstallOperation.Repair, InstallOperation.Remove, InstallOperation.Uninstall }) {
                // texts is indexed by the enum's value, so its order has to follow
                // InstallOperation's, Install first and Uninstall last. Each button sits 30 pixels
                // below the one before.
                RadioButton button = new RadioButton { Text = texts[(int)operation], Left = 8, Top = top, Width = 580 };
                top += 30;
                this.buttons[operation] = button;
                this.Controls.Add(button);
            }
            this.errorLabel.SetBounds(8, top, 580, 40);
            this.errorLabel.ForeColor = System.Drawing.Color.Red;
            this.Controls.Add(this.errorLabel);
        }

        protected internal override string Message {
            get { return this.errorLabel.Text; }
        }

        /// <summary>Offers Install when the product's solution is not in the store, the other operations when it is.</summary>
        protected internal override void Open(InstallOptions options) {
            this.errorLabel.Text = "";
            this.installed = SPFarm.Local.Solutions[InstallConfiguration.ProductSolutionId] != null;
            foreach (KeyValuePair<InstallOperation, RadioButton> pair in this.buttons) {
                // Install is enabled only when the solution is absent, and every other operation
                // only when it is present. With installed true, Install gives true != true, which
                // is false, and Repair gives false != true, which is true.
                pair.Value.Enabled = (pair.Key == InstallOperation.Install) != this.installed;
            }
            // A preset is checked even if its button is disabled, so Close refuses it. Without a
            // preset, Repair is the default when the solution is installed and Install otherwise.
            InstallOperation chosen = this.Form.Presets.Operation
                ?? (this.installed ? InstallOperation.Repair : InstallOperation.Install);
            this.buttons[chosen].Checked = true;
        }

        protected internal override bool Close(InstallOptions options) {
            foreach (KeyValuePair<InstallOperation, RadioButton> pair in this.buttons) {
                if (pair.Value.Checked && !pair.Value.Enabled) {
                    this.errorLabel.Text = InstallConfiguration.FormatString(this.installed
                        ? "{SolutionTitle} is installed on this farm: choose Update, Upgrade, Repair, Remove or Uninstall."
                        : "{SolutionTitle} is not installed on this farm: choose Install.");
                    return false;
                }
                if (pair.Value.Checked) {
                    InstallProcessControl.Operation = pair.Key;
                }
            }
            return true;
        }
    }
}
