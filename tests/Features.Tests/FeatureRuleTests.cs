/*
 * Checks the rules the feature receivers keep, each test on a fresh TestFarm whose constructor
 * points the farm data at a new temporary folder and reloads it, so that farm must exist before
 * the first Site access. Tests change the copied feature folders or farm.xml, then activate or
 * deactivate features through the site. They then assert on the features, lists, timer jobs and
 * App_GlobalResources folders that the site and the web application folder show afterwards.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Xunit;

namespace Features.Tests
{
    /// <summary>The rules and error paths the feature jobs rest on.</summary>
    public class FeatureRuleTests
    {
        /// <summary>
        /// A new SPSite on every access, so each assertion reads the farm as it stands after the
        /// preceding call rather than through one object held from before.
        /// </summary>
        private static SPSite Site { get { return new SPSite(TestFarm.Url); } }

        /// <summary>
        /// The four ids TestFarm names OrgChart, OrgChartFarmInstaller, CysaVik and
        /// CysaVikFarmInstaller; the theory runs once per row.
        /// </summary>
        public static readonly object[][] Features =
        {
            new object[] { "9386B655-C3F8-41D8-8FBA-58B0747E7876" },
            new object[] { "6046EDD3-8F54-4F06-8E05-2E4A79FCFD45" },
            new object[] { "AFF580B3-F304-4293-BB73-5BE7EF3149D1" },
            new object[] { "ADF0BE9A-AB56-4EB5-A71F-8117299F00E2" },
        };

        [Theory]
        [MemberData(nameof(Features))]
        public void Activation_IsRefused_WhenTheSolutionIsNotDeployedToTheWebApplication(string id)
        {
            // deployed: false writes both solutions without a DeployedWebApplication element, so
            // no feature of either may activate.
            var farm = new TestFarm(deployed: false);

            Assert.ThrowsAny<Exception>(() => Site.Features.Add(new Guid(id)));

            // A refused activation must leave nothing behind: no feature, no user information list
            // and no resources folder.
            Assert.Null(Site.Features[new Guid(id)]);
            Assert.Null(Site.RootWeb.Lists.TryGetList("1OrgChartUserInfoList"));
            Assert.False(Directory.Exists(Path.Combine(farm.WebApplicationFolder, "App_GlobalResources")));
        }

        [Fact]
        public void ScheduledCopy_RemovesAPendingDeleteJob_SoItCannotRunAfterTheCopy()
        {
            var farm = new TestFarm();
            SPWebApplication application = SPWebApplication.Lookup(new Uri(TestFarm.Url));
            // Two one-time jobs scheduled an hour ahead sit pending when the installers activate;
            // the empty JobDefinitions afterwards shows that activation removed them while the
            // copies were made.
            new OrgChartFeature.TimerJobReset("ccTimerJobReset", application) { Schedule = new SPOneTimeSchedule(DateTime.Now.AddHours(1)) }.Update();
            new BraleTo.SharePoint.CysaVik.Solution.TimerJob.ResetTimerJob("CysaVikDeleteResourceJob", application) { Schedule = new SPOneTimeSchedule(DateTime.Now.AddHours(1)) }.Update();

            Site.Features.Add(TestFarm.OrgChartFarmInstaller);
            Site.Features.Add(TestFarm.CysaVikFarmInstaller);

            Assert.Empty(application.JobDefinitions);
            Assert.True(Directory.Exists(farm.GlobalResources("1OrgChart")));
            Assert.True(Directory.Exists(farm.GlobalResources("CysaVik")));
        }

        [Fact]
        public void CysaVikFeature_Activation_Fails_WithoutItsDependentFeaturesFile()
        {
            var farm = new TestFarm();
            // Only the copy in the temporary feature folder is deleted; the repository's own file
            // is untouched.
            File.Delete(Path.Combine(farm.FeatureFolder("CysaVik"), "DependentFeatures.xml"));

            Assert.ThrowsAny<Exception>(() => Site.Features.Add(TestFarm.CysaVik));

            // The failure must not leave CysaVik, or the farm installer it brings, active.
            Assert.Null(Site.Features[TestFarm.CysaVik]);
            Assert.Null(Site.Features[TestFarm.CysaVikFarmInstaller]);
        }

        [Fact]
        public void ListedFeature_IsActivatedOnlyAtTheFirstLoad_SoADeactivatedDependencyStaysDeactivated()
        {
            var farm = new TestFarm();
            string data = Path.Combine(farm.Folder, "farm.xml");
            // Lists CysaVik under the root site in farm.xml, and Reset makes the next read load
            // the changed file, which is expected to activate its farm installer dependency.
            File.WriteAllText(data, File.ReadAllText(data).Replace("<Site Url=\"/\">", "<Site Url=\"/\"><Feature Id=\"" + TestFarm.CysaVik + "\" />"));
            FarmData.Reset();
            Assert.NotNull(Site.Features[TestFarm.CysaVikFarmInstaller]);

            Site.Features.Remove(TestFarm.CysaVikFarmInstaller);
            // Reloading after the installer was removed must not bring it back, though CysaVik is
            // still listed.
            FarmData.Reset();

            Assert.NotNull(Site.Features[TestFarm.CysaVik]);
            Assert.Null(Site.Features[TestFarm.CysaVikFarmInstaller]);
        }

        [Fact]
        public void CysaVikFeature_Deactivation_DeactivatesTheDependenciesMarkedSo_AfterTheModuleFiles()
        {
            var farm = new TestFarm();
            string dependencies = Path.Combine(farm.FeatureFolder("CysaVik"), "DependentFeatures.xml");
            // Marks the dependencies for deactivation; the shipped file has deactivate="false", so
            // without this the installer would stay active.
            File.WriteAllText(dependencies, File.ReadAllText(dependencies).Replace("deactivate=\"false\"", "deactivate=\"true\""));
            Site.Features.Add(TestFarm.CysaVik);

            Site.Features.Remove(TestFarm.CysaVik);

            Assert.Null(Site.Features[TestFarm.CysaVikFarmInstaller]);
            // One removal of CysaVik must take away both the installer and the CysaVik resources
            // folder.
            Assert.False(Directory.Exists(farm.GlobalResources("CysaVik")));
        }

        [Fact]
        public void CysaVikFeature_Deactivation_Fails_WhenAModuleFileIsMissing_AndKeepsTheFeature()
        {
            new TestFarm();
            Site.Features.Add(TestFarm.CysaVik);
            // Deleting one file the module deployed makes the removal fail, and CysaVik must then
            // still be active.
            Site.RootWeb.GetFile("_catalogs/wp/SynchProfiles.webpart").Delete();

            Assert.ThrowsAny<Exception>(() => Site.Features.Remove(TestFarm.CysaVik));

            Assert.NotNull(Site.Features[TestFarm.CysaVik]);
        }
    }
}
