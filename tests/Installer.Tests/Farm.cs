/*
 * Gives each installer test its own temporary folder holding a copy of one of
 * 001_OrgChartInstaller's farm data files, and reads back the farm data and the web.config files
 * the operations write under that folder. Parallel tests are off because the tests set
 * process-wide environment variables.
 */
using System;
using System.IO;
using System.Xml.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Installer.Tests
{
    /// <summary>A farm data file in a fresh temporary folder, copied from one of the installer's.</summary>
    internal sealed class Farm
    {
        /// <summary>
        /// Found once per process, by the same upward search for OrgChart.slnx the features tests
        /// use.
        /// </summary>
        internal static readonly string Root = FindRoot();

        internal Farm(string template)
        {
            Folder = Path.Combine(Path.GetTempPath(), "installer-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            DataFile = Path.Combine(Folder, "farm.xml");
            // Copies without overwrite, which the fresh folder allows.
            File.Copy(Path.Combine(Root, "001_OrgChartInstaller", template), DataFile);
        }

        internal string Folder { get; private set; }

        internal string DataFile { get; private set; }

        internal XElement Load()
        {
            return XDocument.Load(DataFile).Root;
        }

        internal string WebConfig(string application)
        {
            string file = Path.Combine(Folder, application, "web.config");
            // An absent web.config reads as empty, so DoesNotContain passes and Contains fails
            // with an ordinary assertion.
            return File.Exists(file) ? File.ReadAllText(file) : "";
        }

        private static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "OrgChart.slnx")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            }
            return dir;
        }
    }
}
