/*
 * Calls ElmeDex's LicenseManagerInstaller in this process against a fresh farm for each test.
 * xUnit builds a new instance per test, and its constructor copies the SyviTra feature into the
 * farm's setup folder, points FarmData at the farm's data file, reloads it and writes the Central
 * Administration URL into Mono's registry. The tests then check the solution, the recorded version
 * property, the Central Administration web.config and the copied resource file after an install,
 * an uninstall, a failed install and a reinstall.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ElmeDex;
using Microsoft.SharePoint.Administration;
using Microsoft.Win32;
using Xunit;

namespace Installer.Tests
{
    /// <summary>
    /// The licence manager's installer steps (ElmeDex), in this process against a farm data file.
    /// </summary>
    public class LicenseManagerInstallerTests
    {
        private const string Package = "c478f27c-4608-4ff1-bf7d-7f5030528164";
        private const string WssKey = @"SOFTWARE\Microsoft\Shared Tools\Web Server Extensions\12.0\WSS";
        private readonly Farm farm;

        /// <summary>
        /// Runs once before any instance, so every test shares one registry folder under the temp
        /// path.
        /// </summary>
        static LicenseManagerInstallerTests()
        {
            // Mono's registry, away from the machine's
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "installer-tests-registry"));
        }

        public LicenseManagerInstallerTests()
        {
            farm = new Farm("farm.xml");
            // the licence manager's feature, as its package installs it into the setup folder
            CopyFolder(Path.Combine(Farm.Root, "stubs", "SyviTra", "FEATURES", "SyviTra"), Path.Combine(farm.Folder, "12", "TEMPLATE", "FEATURES", "SyviTra"));
            Environment.SetEnvironmentVariable(FarmData.Variable, farm.DataFile);
            FarmData.Reset();
            // Set again for every test because the registry folder outlives each test and the
            // failed-install test deletes the value.
            SetCentralAdministrationUrl("http://127.0.0.1:8091/");
        }

        private static void SetCentralAdministrationUrl(string url)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(WssKey))
            {
                // Null deletes the value; false keeps DeleteValue from throwing when it is already
                // absent.
                if (url == null) key.DeleteValue("CentralAdministrationURL", false);
                else key.SetValue("CentralAdministrationURL", url);
            }
        }

        private static void CopyFolder(string from, string to)
        {
            Directory.CreateDirectory(to);
            // No overwrite: the target is a new folder under the fresh farm.
            foreach (string file in Directory.GetFiles(from)) File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (string dir in Directory.GetDirectories(from)) CopyFolder(dir, Path.Combine(to, Path.GetFileName(dir)));
        }

        private string ResourceCopy
        {
            get { return Path.Combine(farm.Folder, "ca", "App_GlobalResources", "SyviTra.resx"); }
        }

        private Version RecordedVersion
        {
            // as Version yields null when the property is absent or holds another type.
            get { return SPFarm.Local.Properties["Solution_" + Package + "_Version"] as Version; }
        }

        [Fact]
        public void InstallDeploysThePackageAndConfiguresCentralAdministration()
        {
            // Success is reported as a bool rather than by throwing.
            Assert.True(LicenseManagerInstaller.InstallLicenseManager());

            Assert.True(SPFarm.Local.Solutions[new Guid(Package)].Deployed);
            Assert.Equal(new Version("1.0.0.3"), RecordedVersion);
            Assert.Contains("<add key=\"ccActUrl\"", farm.WebConfig("ca"));
            Assert.True(File.Exists(ResourceCopy));
        }

        [Fact]
        public void UninstallRemovesWhatInstallAdded()
        {
            Assert.True(LicenseManagerInstaller.InstallLicenseManager());

            Assert.True(LicenseManagerInstaller.UnInstallLicenseManager());

            Assert.Null(SPFarm.Local.Solutions[new Guid(Package)]);
            Assert.Null(RecordedVersion);
            Assert.DoesNotContain("ccActUrl", farm.WebConfig("ca"));
            Assert.False(File.Exists(ResourceCopy));
        }

        [Fact]
        public void AFailedInstallRollsBackCompletelyAndTheNextRunStartsAfresh()
        {
            // no Central Administration URL: the web.config step fails after the deployment
            SetCentralAdministrationUrl(null);
            // With the URL gone the install returns false, and nothing of it may remain, not even
            // a Solution element in the file.
            Assert.False(LicenseManagerInstaller.InstallLicenseManager());

            Assert.Null(SPFarm.Local.Solutions[new Guid(Package)]);
            Assert.Null(RecordedVersion);
            Assert.Empty(farm.Load().Elements("Solution"));

            SetCentralAdministrationUrl("http://127.0.0.1:8091/");
            // Once the URL is back, a second run must start from scratch and succeed.
            Assert.True(LicenseManagerInstaller.InstallLicenseManager());
            Assert.Equal(new Version("1.0.0.3"), RecordedVersion);
        }

        [Fact]
        public void AnInstalledPackageWithoutARecordedVersionIsUpgraded()
        {
            Assert.True(LicenseManagerInstaller.InstallLicenseManager());
            SPFarm.Local.Properties.Remove("Solution_" + Package + "_Version");

            Assert.True(LicenseManagerInstaller.InstallLicenseManager());

            Assert.Equal(new Version("1.0.0.3"), RecordedVersion);
            Assert.True(SPFarm.Local.Solutions[new Guid(Package)].Deployed);
        }
    }
}
