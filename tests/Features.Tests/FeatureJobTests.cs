/*
 * Tests that activate and remove features on the site collection at TestFarm.Url, each starting
 * from a new TestFarm, then inspect lists, gallery files, feature state, resource folders and job
 * definitions. The Site property opens a new SPSite on every use, so each read goes back to the
 * farm. Where a test must see what a later load of the farm would see, it calls FarmData.Reset
 * after the change.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Xunit;

namespace Features.Tests
{
    /// <summary>
    /// The jobs of 002 and 006, started as SharePoint starts them: activating and deactivating the
    /// site features on a site collection (their receivers run, and the one-time timer jobs they
    /// schedule run their Execute).
    /// </summary>
    public class FeatureJobTests
    {
        /// <summary>
        /// Every access opens a new SPSite, so reads after a feature change are not served from an
        /// earlier object.
        /// </summary>
        private static SPSite Site { get { return new SPSite(TestFarm.Url); } }

        private static string[] ListTitles(SPWeb web)
        {
            // Titles come back in collection order, and the assertions compare that exact
            // sequence.
            return web.Lists.Cast<SPList>().Select(l => l.Title).ToArray();
        }

        [Fact]
        public void OrgChartFeature_Activation_CreatesTheUserInfoList()
        {
            // Constructing TestFarm prepares the farm; the object itself is not needed here.
            new TestFarm();

            Site.Features.Add(TestFarm.OrgChart);

            Assert.NotNull(Site.RootWeb.Lists.TryGetList("1OrgChartUserInfoList"));
        }

        [Fact]
        public void OrgChartFeature_ActivationWithoutTheListTemplate_Fails()
        {
            var farm = new TestFarm();
            string data = Path.Combine(farm.Folder, "farm.xml");
            // Renaming the list template in farm.xml leaves activation unable to find it;
            // FarmData.Reset makes the edited file be read.
            File.WriteAllText(data, File.ReadAllText(data).Replace("<ListTemplate Name=\"1OrgChartUserInfoListTemplate\">", "<ListTemplate Name=\"Other\">"));
            FarmData.Reset();

            // Activation must throw and leave the feature not activated.
            Assert.ThrowsAny<Exception>(() => Site.Features.Add(TestFarm.OrgChart));
            Assert.Null(Site.Features[TestFarm.OrgChart]);
        }

        [Fact]
        public void OrgChartFeature_Deactivation_RemovesTheProductsGalleryFilesAndLists()
        {
            new TestFarm();
            Site.Features.Add(TestFarm.OrgChart);

            Site.Features.Remove(TestFarm.OrgChart);
            FarmData.Reset(); // the next process's load of the farm sees them gone

            SPWeb root = Site.RootWeb;
            // Only lists outside this feature remain, in this order, in the root web and in /sub.
            Assert.Equal(new[] { "Contacts", "1OrgChartHiddenUserListForSpList" }, ListTitles(root));
            Assert.Equal(new[] { "Tasks" }, ListTitles(Site.OpenWeb("/sub")));
            // Web part files that are not the product's stay in the gallery.
            Assert.Equal(new[] { "CysaVik.webpart", "SynchProfiles.webpart", "Other.webpart" }, root.Folders["_catalogs"].SubFolders["wp"].Files.Cast<SPFile>().Select(f => f.Name).ToArray());
            // The list template gallery folder "lt" is gone after deactivation.
            Assert.Equal(0, root.Folders["_catalogs"].SubFolders.Cast<SPFolder>().Count(f => f.Name == "lt"));
            Assert.Null(Site.Features[TestFarm.OrgChart]);
        }

        [Fact]
        public void OrgChartFarmInstaller_Activation_CopiesTheResourcesIntoTheWebApplication()
        {
            var farm = new TestFarm();

            Site.Features.Add(TestFarm.OrgChartFarmInstaller);

            // Activation copies 1OrgChart.resx into the web application's global resources folder
            // for 1OrgChart.
            Assert.True(File.Exists(Path.Combine(farm.GlobalResources("1OrgChart"), "1OrgChart.resx")));
        }

        [Fact]
        public void OrgChartFarmInstaller_Deactivation_DeletesTheResources()
        {
            var farm = new TestFarm();
            Site.Features.Add(TestFarm.OrgChartFarmInstaller);

            Site.Features.Remove(TestFarm.OrgChartFarmInstaller);

            Assert.False(Directory.Exists(farm.GlobalResources("1OrgChart")));
            // Deactivation leaves no job definitions on the web application.
            Assert.Empty(SPWebApplication.Lookup(new Uri(TestFarm.Url)).JobDefinitions);
        }

        [Fact]
        public void CysaVikFeature_Activation_ActivatesItsDependentFeature_WhoseJobCopiesTheResources()
        {
            var farm = new TestFarm();

            Site.Features.Add(TestFarm.CysaVik);

            // Activating CysaVik also activates CysaVikFarmInstaller, whose job copies both
            // resource files.
            Assert.NotNull(Site.Features[TestFarm.CysaVikFarmInstaller]);
            Assert.True(File.Exists(Path.Combine(farm.GlobalResources("CysaVik"), "CysaVik.resx")));
            Assert.True(File.Exists(Path.Combine(farm.GlobalResources("CysaVik"), "CysaVikLicensing.resx")));
        }

        [Fact]
        public void CysaVikFeature_Deactivation_DeletesItsModuleFiles()
        {
            new TestFarm();
            Site.Features.Add(TestFarm.CysaVik);

            Site.Features.Remove(TestFarm.CysaVik);
            FarmData.Reset();

            SPFolder gallery = Site.RootWeb.Folders["_catalogs"].SubFolders["wp"];
            Assert.False(gallery.Files["CysaVik.webpart"].Exists);
            Assert.False(gallery.Files["SynchProfiles.webpart"].Exists);
            // 1OrgChart.dwp stays in the gallery, since only this module's files are deleted.
            Assert.True(gallery.Files["1OrgChart.dwp"].Exists);
            // DependentFeatures.xml keeps the resource feature (deactivate="false")
            Assert.NotNull(Site.Features[TestFarm.CysaVikFarmInstaller]);
        }

        [Fact]
        public void CysaVikFarmInstaller_Deactivation_DeletesTheResources()
        {
            var farm = new TestFarm();
            Site.Features.Add(TestFarm.CysaVikFarmInstaller);

            Site.Features.Remove(TestFarm.CysaVikFarmInstaller);

            // Removing the installer on its own deletes the whole CysaVik resources folder.
            Assert.False(Directory.Exists(farm.GlobalResources("CysaVik")));
        }
    }
}
