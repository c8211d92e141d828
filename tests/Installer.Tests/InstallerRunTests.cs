/*
 * Runs the installer's start.sh as a separate process for each operation, with the wizard
 * advancing itself. Each run works on a copy of farm.xml, with nothing installed, or of
 * farm.installed.xml, with the product installed. Run passes the operation arguments, points the
 * farm data and the Mono registry at the test's folder, and waits up to five minutes for the
 * expected exit code. The tests then check the completion title in the output and the farm data
 * and web.config files the run left. The licence step refuses in these runs, so Install, Update
 * and Upgrade are expected to end as failed while Repair, Remove and Uninstall complete.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Installer.Tests
{
    /// <summary>
    /// Each operation run from the installer's start (001_OrgChartInstaller/start.sh, the wizard
    /// pressing Next by itself) against a farm data file. Needs an X display (xvfb-run).
    /// </summary>
    public class InstallerRunTests
    {
        /// <summary>
        /// The product solution's id, carried by the Solution element in the farm files and used to
        /// build the version property's name.
        /// </summary>
        private const string Product = "b4ddb8e5-46c6-4110-aade-9d53e76735fc";
        private const string Content = "http://127.0.0.1:8090/";

        private static string Run(Farm farm, params string[] args)
        {
            return Run(0, farm, args);
        }

        /// <summary>
        /// Tests that expect a refusal pass the exit code; the others use the overload that expects
        /// 0.
        /// </summary>
        private static string Run(int exitCode, Farm farm, params string[] args)
        {
            // Fails at once with a clear message when no X display is set, instead of running into
            // the timeout.
            Assert.False(String.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")), "The installer needs an X display: run the tests under xvfb-run.");
            var start = new ProcessStartInfo("sh")
            {
                Arguments = "\"" + Path.Combine(Farm.Root, "001_OrgChartInstaller", "start.sh") + "\" " + String.Join(" ", args.Select(a => "\"" + a + "\"")) + " --auto=0",
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            start.EnvironmentVariables["NO_BUILD"] = "1";
            start.EnvironmentVariables["SHAREPOINT_FARM_DATA"] = farm.DataFile;
            // A registry folder per farm keeps one run's registry values from reaching the next.
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(farm.Folder, "registry");
            using (Process process = Process.Start(start))
            {
                // Both streams are read asynchronously before waiting, so neither pipe can fill
                // and stall the installer; the wait is bounded at 300000 ms, five minutes.
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEndAsync();
                Assert.True(process.WaitForExit(300000), "The installer did not finish.");
                Assert.True(process.ExitCode == exitCode, output.Result + error.Result);
                return output.Result;
            }
        }

        /// <summary>The completion page's title is one line of the output (stsadm writes there too).</summary>
        private static void AssertCompleted(string title, string output)
        {
            // Splitting on newlines and matching an array element requires the title as a whole
            // line, so a line that merely contains it does not count.
            Assert.Contains(title, output.Split('\n'));
        }

        private static XElement Solution(XElement farm, string id)
        {
            // Null when no Solution has that Id.
            return farm.Elements("Solution").FirstOrDefault(s => (string)s.Attribute("Id") == id);
        }

        private static string Property(XElement farm, string name)
        {
            // Value of the first Property with that Name, or null when there is none.
            return farm.Elements("Property").Where(p => (string)p.Attribute("Name") == name).Select(p => p.Value).FirstOrDefault();
        }

        [Fact]
        public void InstallRunsItsStepsAndRollsBackWhenTheLicenceManagerRefuses()
        {
            var farm = new Farm("farm.xml");
            string output = Run(farm, "--operation=Install", "--target=" + Content);

            // The run exits 0 yet ends failed, after the deployment message and the licence
            // command were both reached.
            AssertCompleted("Installation Failed", output);
            Assert.Contains("SOLUTION DEPLOYED SUCCESSFULLY", output);
            Assert.Contains("UpdateLicenseCommand", output);
            XElement state = farm.Load();
            // The rollback must remove the product's solution and every farm property.
            Assert.Null(Solution(state, Product));
            Assert.Empty(state.Elements("Property"));
            // the product's own web.config entries are gone again, the Ajax ones stay by design
            Assert.DoesNotContain("<OrgChart", farm.WebConfig("wss80"));
            Assert.Contains("trust level=\"Full\"", farm.WebConfig("wss80"));
            // the licence manager was installed, then uninstalled by the rollback
            Assert.DoesNotContain("ccActUrl", farm.WebConfig("ca"));
        }

        [Fact]
        public void TheOperationPageRefusesAnOperationThatDoesNotFitTheFarm()
        {
            var farm = new Farm("farm.xml");
            // Uninstall on a farm without the product is refused with exit code 1.
            string output = Run(1, farm, "--operation=Uninstall");

            Assert.Contains("1OrgChart is not installed on this farm: choose Install.", output);
        }

        [Fact]
        public void AbortDuringInstallRollsBackAndReportsFailure()
        {
            var farm = new Farm("farm.xml");
            // With --abort=1 the run must still roll the solution back and report failure.
            string output = Run(farm, "--operation=Install", "--target=" + Content, "--abort=1");

            AssertCompleted("Installation Failed", output);
            Assert.Null(Solution(farm.Load(), Product));
        }

        [Fact]
        public void UpdateUpgradesThePackageAndStopsAtTheLicenceStep()
        {
            var farm = new Farm("farm.installed.xml");
            string output = Run(farm, "--operation=Update", "--target=" + Content);

            AssertCompleted("Update Failed", output);
            // Update upgrades the solution before failing, and the configuration key it writes
            // stays in the content web.config.
            Assert.Contains("successfully upgraded", (string)Solution(farm.Load(), Product).Attribute("LastOperationDetails"));
            Assert.Contains("<add key=\"LogFilePath\" value=\"\" />", farm.WebConfig("wss80"));
        }

        [Fact]
        public void UpgradeRedeploysAndIsRefusedAtTheLicenceStep()
        {
            var farm = new Farm("farm.installed.xml");
            File.WriteAllText(farm.DataFile, File.ReadAllText(farm.DataFile).Replace("Type=\"Version\">3.0.0.0", "Type=\"Version\">2.0.0.0"));
            string keyFile = Path.Combine(farm.Folder, "key.lic");
            File.WriteAllText(keyFile, "key");
            string output = Run(farm, "--operation=Upgrade", "--keyfile=" + keyFile);

            AssertCompleted("Upgrade Failed", output);
            XElement state = farm.Load();
            // The solution stays deployed to the content application after the refusal.
            Assert.Equal(Content, (string)Solution(state, Product).Element("DeployedWebApplication").Attribute("Url"));
            // the new version is registered before the licence step; the saved targets stay for a re-run
            Assert.Equal("3.0.0.0", Property(state, "Solution_" + Product + "_Version"));
            Assert.Equal(Content, Property(state, "OrgChart_WebApplications"));
        }

        [Fact]
        public void RepairRedeploysAndConfigures()
        {
            var farm = new Farm("farm.installed.xml");
            string output = Run(farm, "--operation=Repair", "--target=" + Content);

            AssertCompleted("Repair Successfully Completed", output);
            Assert.Contains("<add key=\"LogFilePath\" value=\"\" />", farm.WebConfig("wss80"));
        }

        [Fact]
        public void RemoveRetractsFromTheChosenWebApplication()
        {
            var farm = new Farm("farm.installed.xml");
            string output = Run(farm, "--operation=Remove", "--target=" + Content);

            AssertCompleted("Remove Successfully Completed", output);
            XElement solution = Solution(farm.Load(), Product);
            Assert.NotNull(solution);
            // The solution stays in the farm; only its deployment to the chosen application goes.
            Assert.Empty(solution.Elements("DeployedWebApplication"));
        }

        [Fact]
        public void UninstallRemovesTheProductAndTheLicenceManager()
        {
            var farm = new Farm("farm.installed.xml");
            string output = Run(farm, "--operation=Uninstall");

            AssertCompleted("Uninstall Successfully Completed", output);
            XElement state = farm.Load();
            // Uninstall must leave no solution at all, the licence manager's included, and no
            // property.
            Assert.Empty(state.Elements("Solution"));
            Assert.Empty(state.Elements("Property"));
        }
    }
}
