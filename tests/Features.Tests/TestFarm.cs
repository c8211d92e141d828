/*
 * Builds a throwaway farm per test by copying both products' feature folders into a temporary
 * 12\TEMPLATE\FEATURES tree and creating the web application folder. It writes a farm.xml with one
 * site and both solutions, then sets the farm data variable to that file and resets FarmData so
 * the next farm access loads it. The variable is process-wide, which is why the assembly turns off
 * parallel tests. The remaining members build paths inside this folder that tests change or check.
 */
using System;
using System.IO;
using Microsoft.SharePoint.Administration;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Features.Tests
{
    /// <summary>
    /// A farm for one test: a temporary folder with a setup folder ("12 hive") holding the
    /// products' feature folders (002's and 006's src/_12, as the host's build deploys them), the
    /// content web application's folder, and a farm data file the stand-in loads.
    /// </summary>
    internal sealed class TestFarm
    {
        /// <summary>
        /// Matches the WebApplication Url written into farm.xml; tests open their sites from it.
        /// </summary>
        public const string Url = "http://127.0.0.1:8290/";
        public static readonly Guid OrgChart = new Guid("9386B655-C3F8-41D8-8FBA-58B0747E7876");
        public static readonly Guid OrgChartFarmInstaller = new Guid("6046EDD3-8F54-4F06-8E05-2E4A79FCFD45");
        public static readonly Guid CysaVik = new Guid("AFF580B3-F304-4293-BB73-5BE7EF3149D1");
        public static readonly Guid CysaVikFarmInstaller = new Guid("ADF0BE9A-AB56-4EB5-A71F-8117299F00E2");

        public readonly string Folder;

        /// <summary>
        /// With deployed false both solutions are written without a DeployedWebApplication element.
        /// </summary>
        public TestFarm(bool deployed = true)
        {
            Folder = Path.Combine(Path.GetTempPath(), "features-" + Guid.NewGuid().ToString("N"));
            string features = Path.Combine(Folder, "12", "TEMPLATE", "FEATURES");
            // Both products copy into one FEATURES folder; CopyTree overwrites, so a file both
            // ship ends as the later product's copy.
            foreach (string part in new[] { "002_OrgChartFeature", "006_BraleToSharePointCysaVikSolution" })
            {
                CopyTree(Path.Combine(RepoRoot, part, "src", "_12", "TEMPLATE", "FEATURES"), features);
            }
            // Named wss to match Folder="wss" in the farm data below.
            Directory.CreateDirectory(WebApplicationFolder);
            string deployment = deployed ? "<DeployedWebApplication Url=\"" + Url + "\" />" : "";
            File.WriteAllText(Path.Combine(Folder, "farm.xml"),
@"<Farm SetupPath=""12"">
  <WebApplication Name=""Content"" Url=""" + Url + @""" Folder=""wss"">
    <Site Url=""/"">
      <Web Url=""/"" Title=""Home"">
        <Web Url=""/sub"" Title=""Sub""><List Title=""A_1OrgChartViewList"" /><List Title=""Tasks"" /></Web>
        <List Title=""Contacts"" />
        <List Title=""X_1OrgChartViewList"" />
        <List Title=""X_1OrgChartHiddenUserList"" />
        <List Title=""X_1OrgChartHiddenUserListForSpList"" />
        <List Title=""1OrgChartHiddenUserListForSpList"" />
        <File Url=""_catalogs/wp/CysaVik.webpart"" />
        <File Url=""_catalogs/wp/SynchProfiles.webpart"" />
        <File Url=""_catalogs/wp/1OrgChart.dwp"" />
        <File Url=""_catalogs/wp/Other.webpart"" />
        <File Url=""_catalogs/lt/1OrgChartViewListTemplate.stp"" />
        <File Url=""_catalogs/lt/1OrgChartHiddenUserListTemplate.stp"" />
        <File Url=""_catalogs/lt/1OrgChartUserInfoListTemplate.stp"" />
      </Web>
      <ListTemplate Name=""1OrgChartUserInfoListTemplate""><Field Name=""AccountName"" Type=""Text"" /></ListTemplate>
    </Site>
  </WebApplication>
  <Solution Id=""b4ddb8e5-46c6-4110-aade-9d53e76735fc"" Name=""1orgchart.wsp"">
    <FeatureManifest Location=""1OrgChart\feature.xml"" />
    <FeatureManifest Location=""1OrgChartFarmInstaller\feature.xml"" />" + deployment + @"
  </Solution>
  <Solution Id=""bcd25a52-1c72-43b3-a88d-bd73841f160d"" Name=""cysavik.wsp"">
    <FeatureManifest Location=""CysaVik\feature.xml"" />
    <FeatureManifest Location=""CysaVikFarmInstaller\feature.xml"" />" + deployment + @"
  </Solution>
</Farm>");
            // The variable must be set before Reset, or the reload would read the previous test's
            // farm.
            Environment.SetEnvironmentVariable(FarmData.Variable, Path.Combine(Folder, "farm.xml"));
            FarmData.Reset();
        }

        public string FeatureFolder(string name)
        {
            return Path.Combine(Folder, "12", "TEMPLATE", "FEATURES", name);
        }

        public string WebApplicationFolder { get { return Path.Combine(Folder, "wss"); } }

        public string GlobalResources(string name)
        {
            return Path.Combine(WebApplicationFolder, "App_GlobalResources", name);
        }

        public static string RepoRoot
        {
            get
            {
                // Climbs from the test binaries' folder to the one holding OrgChart.slnx; TrimEnd
                // is needed because GetDirectoryName of a path ending in a separator returns that
                // same folder. If no folder holds it, dir ends null and Path.Combine throws.
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(dir, "OrgChart.slnx"))) dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
                return dir;
            }
        }

        private static void CopyTree(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
            {
                // Source files are skipped; every other file is copied with overwrite on.
                if (!file.EndsWith(".cs")) File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
            }
            foreach (string dir in Directory.GetDirectories(from)) CopyTree(dir, Path.Combine(to, Path.GetFileName(dir)));
        }
    }
}
