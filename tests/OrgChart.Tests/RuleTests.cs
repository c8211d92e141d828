/*
 * Checks rules shared by several parts of the product: which hidden-user list goes with each data
 * source, when profiles become the default source, and how imported view names survive storage.
 */
using System.Linq;
using Microsoft.Win32;
using OrgChart_BOL;
using OrgChart_BOL.ImportExport;
using OrgChart_DAL.Constants;
using OrgChart_DAL.Enumeration;
using Xunit;
using View = OrgChart_BOL.View;

namespace OrgChart.Tests
{
    public class RuleTests : FarmTest
    {
        [Fact]
        public void WebPartAndManagePeoplePickTheSameHiddenList()
        {
            // LDAPProfiles uses the plain hidden list and LocalDirectory the one for SharePoint
            // lists; the web part and the manage-people page must pick the same name.
            Assert.Equal(Utils.Get1OrgChartHiddenUserListName(WebPartId), GeneralConstants.Get1OrgChartHiddenUserListName(WebPartId, UserDataSource.LDAPProfiles));
            Assert.Equal(Utils.Get1OrgChartHiddenUserListNameForSPList(WebPartId), GeneralConstants.Get1OrgChartHiddenUserListName(WebPartId, UserDataSource.LocalDirectory));
        }

        [Fact]
        public void ProfilesAreTheDefaultSourceOnlyWhereTheProfileServerIsInstalled()
        {
            const string key = @"SOFTWARE\Microsoft\Office Server\12.0";
            // With no Office Server key in this test's own registry, the default is the list.
            Assert.Equal(UserDataSource.List, GeneralConstants.DefaultDataSource);
            using (RegistryKey server = Registry.LocalMachine.CreateSubKey(key))
            {
                // The key goes into the per-test registry, so only this test sees it.
                server.SetValue("BuildVersion", "12.0.0.6219");
            }
            try
            {
                Assert.Equal(UserDataSource.UserProfile, GeneralConstants.DefaultDataSource);
            }
            finally
            {
                // Removed in finally, so a failed assert still leaves the registry as it was
                // found.
                Registry.LocalMachine.DeleteSubKeyTree(key);
            }
        }

        [Fact]
        public void ImportedViewNamesKeepTheCharacterTheListCannotStore()
        {
            string xml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ViewCollection ProductName=\"1OrgChart\" Version=\"4.0.1.9\"><View>"
                + "<Audience>Public</Audience><ChartDataSource>SharePointList</ChartDataSource><ChartType>Organization</ChartType>"
                + "<ImageAlignment>Left</ImageAlignment><IsDefaultView>True</IsDefaultView><PeopleCardWidthUnit>Pixels</PeopleCardWidthUnit>"
                + "<TreeDepth>2</TreeDepth><ViewCreator>CONTOSO\\ceo</ViewCreator><ViewName>R&amp;D &lt;core&gt;</ViewName></View></ViewCollection>";

            // The view name in the XML is entity-escaped and decodes to R&D <core>.
            ViewImporterFactory.CreateViewImporter(WebPartId, xml).Import();

            View view = View.GetAllViewsForMenu(@"CONTOSO\ceo", ViewList).Single();
            Assert.Equal("R&D <core>", view.ViewName);
            // The stored list item holds ReplacingChar in place of a character the list cannot
            // keep, while the view read back has the original name.
            Assert.Contains(RemoteMethodConstants.ReplacingChar, (string)OrgChart_DAL.View.GetViewInfo(view.ViewId, ViewList)[ViewIndexerConstants.ViewName]);
            // The imported view is not the default, even though the XML marks it as one.
            Assert.False(view.DefaultView);
        }
    }
}
