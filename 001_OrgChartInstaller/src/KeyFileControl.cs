/*
 * Collects the licence key file for an Upgrade. The page is shown only for that operation and
 * starts from the --keyfile preset when one was given. On Next it reads the whole file into the
 * shared InstallOptions.
 */
namespace OrgChartInstaller {
    using System;
    using System.IO;
    using System.Windows.Forms;

    /// <summary>
    /// The page that takes the licence key file an Upgrade needs (InstallOptions.UploadedFileBytes).
    /// </summary>
    public class KeyFileControl : InstallerControl {
        private readonly TextBox pathTextBox = new TextBox();
        private readonly Button browseButton = new Button();
        private readonly Label errorLabel = new Label();

        public KeyFileControl() {
            this.Title = "Licence key file";
            this.SubTitle = InstallConfiguration.FormatString("Choose the licence key file of the new version of {SolutionTitle}.");
            this.pathTextBox.SetBounds(8, 8, 490, 22);
            this.browseButton.SetBounds(506, 7, 80, 24);
            this.browseButton.Text = "&Browse...";
            this.errorLabel.SetBounds(8, 40, 580, 40);
            this.errorLabel.ForeColor = System.Drawing.Color.Red;
            this.browseButton.Click += delegate {
                using (OpenFileDialog dialog = new OpenFileDialog()) {
                    if (dialog.ShowDialog(this) == DialogResult.OK) {
                        this.pathTextBox.Text = dialog.FileName;
                    }
                }
            };
            this.Controls.Add(this.pathTextBox);
            this.Controls.Add(this.browseButton);
            this.Controls.Add(this.errorLabel);
        }

        protected internal override string Message {
            get { return this.errorLabel.Text; }
        }

        protected internal override bool AppliesTo(InstallOperation operation) {
            return operation == InstallOperation.Upgrade;
        }

        protected internal override void Open(InstallOptions options) {
            // The error is cleared on each showing. The path is kept from an earlier visit unless
            // a preset replaces it.
            this.errorLabel.Text = "";
            if (this.Form.Presets.KeyFile != null) {
                this.pathTextBox.Text = this.Form.Presets.KeyFile;
            }
        }

        protected internal override bool Close(InstallOptions options) {
            // File.Exists is false for an empty path and for a folder, so both are refused with
            // the message the form prints under Auto.
            if (!File.Exists(this.pathTextBox.Text)) {
                this.errorLabel.Text = "Choose an existing licence key file.";
                return false;
            }
            // The bytes are read now, so a later change to the file does not reach the run.
            options.UploadedFileBytes = File.ReadAllBytes(this.pathTextBox.Text);
            return true;
        }
    }
}
