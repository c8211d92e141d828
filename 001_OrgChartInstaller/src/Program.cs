namespace OrgChartInstaller {
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// Starts the installer wizard. Arguments: see InstallerPresets.
    /// </summary>
    public static class Program {
        [STAThread]
        public static void Main(string[] args) {
            Application.EnableVisualStyles();
            Application.Run(new InstallerForm(InstallerPresets.Parse(args)));
        }
    }
}
