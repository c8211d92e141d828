/*
 * Shows the wizard's pages one at a time and moves between them. Prev and Next pick the nearest
 * page, in list order, whose AppliesTo accepts InstallProcessControl.Operation. Next first lets
 * the shown page take its choices into one shared InstallOptions. Presets are parsed from the
 * command line before the form exists, and pages read them in Open. Under Auto, Next is pressed
 * again after each page change and each time Next is enabled, as long as it stays enabled.
 */
namespace OrgChartInstaller {
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// The wizard: a title and subtitle, the current page, and Prev, Next and Abort. Next takes the
    /// page's choices and opens the next page that applies to the chosen operation; Abort asks the
    /// current page to cancel. With Presets.Auto it presses Next by itself wherever Next is enabled
    /// (for runs without a user, e.g. under xvfb-run), and a page that refuses its preset choices
    /// ends the run with its message and exit code 1.
    /// </summary>
    public class InstallerForm : Form {
        private readonly Label titleLabel = new Label();
        private readonly Label subTitleLabel = new Label();
        private readonly Panel contentPanel = new Panel();
        private readonly Button prevButton = new Button();
        private readonly Button nextButton = new Button();
        private readonly Button abortButton = new Button();
        private readonly InstallerControlList contentControls = new InstallerControlList();
        /// <summary>
        /// Handed to each page's Open and Close, so choices taken on earlier pages stay there for
        /// later ones.
        /// </summary>
        private readonly InstallOptions options = new InstallOptions();
        /// <summary>
        /// Index of the shown page. It is -1 until Load shows page 0, so before then CurrentPage is
        /// null and AutoNext does nothing.
        /// </summary>
        private int current = -1;

        public InstallerForm()
            : this(new InstallerPresets()) {
        }

        public InstallerForm(InstallerPresets presets) {
            this.Presets = presets;
            this.Text = InstallConfiguration.FormatString("{SolutionTitle} Setup");
            this.ClientSize = new Size(640, 460);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;

            Panel header = new Panel { Dock = DockStyle.Top, Height = 64, BackColor = Color.White };
            this.titleLabel.SetBounds(12, 8, 600, 22);
            this.titleLabel.Font = new Font(this.Font, FontStyle.Bold);
            this.subTitleLabel.SetBounds(24, 32, 600, 26);
            header.Controls.Add(this.titleLabel);
            header.Controls.Add(this.subTitleLabel);

            Panel footer = new Panel { Dock = DockStyle.Bottom, Height = 44 };
            this.prevButton.Text = "< &Prev";
            this.nextButton.Text = "&Next >";
            this.abortButton.Text = "&Abort";
            this.prevButton.SetBounds(364, 10, 80, 24);
            this.nextButton.SetBounds(448, 10, 80, 24);
            this.abortButton.SetBounds(548, 10, 80, 24);
            footer.Controls.AddRange(new Control[] { this.prevButton, this.nextButton, this.abortButton });

            // The Fill panel is added before the docked header and footer, so WinForms docks those
            // first and the panel gets only the space they leave.
            this.contentPanel.Dock = DockStyle.Fill;
            this.contentPanel.Padding = new Padding(12);
            this.Controls.Add(this.contentPanel);
            this.Controls.Add(footer);
            this.Controls.Add(header);

            this.prevButton.Click += delegate { this.ShowPage(this.FindPage(this.current, -1)); };
            this.nextButton.Click += delegate { this.Next(); };
            this.abortButton.Click += delegate { this.contentControls[this.current].RequestCancel(); };
            // Lets a page that enables Next later, for example when a step ends, continue the Auto
            // run.
            this.nextButton.EnabledChanged += delegate { this.AutoNext(); };

            // This order is the page order FindPage walks; KeyFileControl, for example, is skipped
            // for every operation but Upgrade.
            this.contentControls.Add(new OperationControl());
            this.contentControls.Add(new TargetsControl());
            this.contentControls.Add(new KeyFileControl());
            this.contentControls.Add(new InstallProcessControl());
            this.Load += delegate { this.ShowPage(0); };
        }

        /// <summary>Choices given on the command line.</summary>
        public InstallerPresets Presets { get; private set; }

        public Button PrevButton {
            get { return this.prevButton; }
        }

        public Button NextButton {
            get { return this.nextButton; }
        }

        public Button AbortButton {
            get { return this.abortButton; }
        }

        public InstallerControlList ContentControls {
            get { return this.contentControls; }
        }

        /// <summary>The page shown now.</summary>
        public InstallerControl CurrentPage {
            get { return this.current < 0 ? null : this.contentControls[this.current]; }
        }

        public void SetTitle(string title) {
            this.titleLabel.Text = title;
        }

        public void SetSubTitle(string subTitle) {
            this.subTitleLabel.Text = subTitle;
        }

        /// <summary>The next (step 1) or previous (step -1) page that applies to the operation, or -1.</summary>
        private int FindPage(int from, int step) {
            // With Upgrade, from index 0 and step 1: index 1, TargetsControl, refuses Upgrade, so
            // 2, KeyFileControl, is returned. Step -1 from index 0 returns -1 at once.
            for (int i = from + step; i >= 0 && i < this.contentControls.Count; i += step) {
                if (this.contentControls[i].AppliesTo(InstallProcessControl.Operation)) {
                    return i;
                }
            }
            return -1;
        }

        private void Next() {
            InstallerControl page = this.contentControls[this.current];
            if (page.Close(this.options)) {
                this.ShowPage(this.FindPage(this.current, 1));
            }
            else if (this.Presets.Auto) {
                // no one is there to choose again: the page's message is printed and the run ends
                Console.WriteLine(page.Message);
                Environment.ExitCode = 1;
                this.Close();
            }
        }

        private void ShowPage(int index) {
            if (index < 0) {
                return;
            }
            InstallerControl page = this.contentControls[index];
            this.contentPanel.Controls.Clear();
            // Set before the buttons below, since changing NextButton.Enabled raises
            // EnabledChanged and AutoNext must see the new page as current.
            this.current = index;
            this.SetTitle(page.Title);
            this.SetSubTitle(page.SubTitle);
            // Next is disabled on the last page that applies, and Prev on the first.
            this.prevButton.Enabled = this.FindPage(index, -1) >= 0;
            this.nextButton.Enabled = this.FindPage(index, 1) >= 0;
            page.Dock = DockStyle.Fill;
            // The page joins the form before Open, so its Form property already returns this form
            // when Open reads Presets.
            this.contentPanel.Controls.Add(page);
            page.Open(this.options);
            // The abort timer starts when the run page is shown. When it fires, Abort is pressed
            // only if it is still enabled at that moment.
            if (page is InstallProcessControl && this.Presets.AbortAfterSeconds.HasValue) {
                this.After(this.Presets.AbortAfterSeconds.Value, delegate {
                    if (this.abortButton.Enabled) {
                        this.abortButton.PerformClick();
                    }
                });
            }
            // Needed because a Next button that was already enabled raises no EnabledChanged.
            this.AutoNext();
        }

        /// <summary>Runs an action once, the given number of seconds from now.</summary>
        internal void After(int seconds, MethodInvoker action) {
            // This is the WinForms timer, so the action runs on the UI thread. The interval must
            // be positive, so 0 seconds becomes 1 ms, while 3 seconds gives 3000 ms.
            Timer timer = new Timer { Interval = Math.Max(1, seconds * 1000) };
            timer.Tick += delegate {
                timer.Stop();
                action();
            };
            timer.Start();
        }

        private void AutoNext() {
            if (this.Presets.Auto && this.nextButton.Enabled && this.current >= 0) {
                // BeginInvoke delays the press until the current handler, such as ShowPage or the
                // code that enabled Next, has returned. Enabled is checked again because it may
                // have changed meanwhile.
                this.BeginInvoke(new MethodInvoker(delegate {
                    if (this.nextButton.Enabled) {
                        this.Next();
                    }
                }));
            }
        }
    }

    /// <summary>
    /// Command-line choices: --operation=NAME, --target=URL (repeatable), --keyfile=PATH, --auto
    /// (press Next by itself; close SECONDS after the completion page, --auto=SECONDS, default 3)
    /// and --abort=SECONDS (press Abort that long after the run starts).
    /// </summary>
    public class InstallerPresets {
        private readonly List<string> targets = new List<string>();

        public InstallerPresets() {
            this.CloseAfterSeconds = 3;
        }

        public InstallOperation? Operation { get; set; }

        public List<string> Targets {
            get { return this.targets; }
        }

        public string KeyFile { get; set; }

        public bool Auto { get; set; }

        public int CloseAfterSeconds { get; set; }

        public int? AbortAfterSeconds { get; set; }

        public static InstallerPresets Parse(string[] args) {
            InstallerPresets presets = new InstallerPresets();
            foreach (string arg in args) {
                string[] pair = arg.TrimStart('-', '/').Split(new[] { '=' }, 2);
                string value = pair.Length > 1 ? pair[1] : null;
                // Names ignore case. --auto=10 sets Auto and a 10-second close delay; --auto alone
                // keeps the default of 3.
                switch (pair[0].ToLowerInvariant()) {
                    case "operation":
                        // Values ignore case too, so --operation=repair works. A missing or
                        // unknown name makes Enum.Parse throw, and the exception leaves Main
                        // before the form is created.
                        presets.Operation = (InstallOperation)Enum.Parse(typeof(InstallOperation), value, true);
                        break;
                    case "target":
                        presets.Targets.Add(value);
                        break;
                    case "keyfile":
                        presets.KeyFile = value;
                        break;
                    case "auto":
                        presets.Auto = true;
                        if (value != null) {
                            presets.CloseAfterSeconds = Int32.Parse(value);
                        }
                        break;
                    case "abort":
                        presets.AbortAfterSeconds = Int32.Parse(value);
                        break;
                    default:
                        throw new ArgumentException("Unknown argument: " + arg);
                }
            }
            return presets;
        }
    }
}
