namespace OrgChartInstaller {
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// The last page: what the run did (the title says whether it succeeded) and the messages
    /// it logged. It also writes them to standard output.
    /// </summary>
    public class CompletionControl : InstallerControl {
        private readonly TextBox detailsTextBox = new TextBox();

        public CompletionControl() {
            this.detailsTextBox.Multiline = true;
            this.detailsTextBox.ReadOnly = true;
            this.detailsTextBox.ScrollBars = ScrollBars.Both;
            this.detailsTextBox.WordWrap = false;
            this.detailsTextBox.Dock = DockStyle.Fill;
            this.Controls.Add(this.detailsTextBox);
        }

        public string Details {
            get { return this.detailsTextBox.Text; }
            set { this.detailsTextBox.Text = value; }
        }

        protected internal override void Open(InstallOptions options) {
            // the run is over: there is no going back to it
            this.Form.PrevButton.Enabled = false;
            Console.WriteLine(this.Title);
            Console.WriteLine(this.Details);
            if (this.Form.Presets.Auto) {
                this.Form.After(this.Form.Presets.CloseAfterSeconds, this.Form.Close);
            }
        }
    }
}
