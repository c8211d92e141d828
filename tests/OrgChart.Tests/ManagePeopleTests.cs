/*
 * Covers hiding people: the web part's hidden-user list, how the all-users chart marks hidden
 * people, and the tables the manage-people screen gets from the list and from profiles.
 */
using System.Data;
using System.Linq;
using OrgChart_BOL;
using OrgChart_DAL;
using OrgChart_DAL.Constants;
using OrgChart_DAL.Enumeration;
using Xunit;
using View = OrgChart_BOL.View;

namespace OrgChart.Tests
{
    public class ManagePeopleTests : FarmTest
    {
        /// <summary>
        /// Hidden users of the web part when people come from the SharePoint list.
        /// </summary>
        private static string HiddenList { get { return Utils.Get1OrgChartHiddenUserListNameForSPList(WebPartId); } }

        [Fact]
        public void AllUsersChartFlagsHiddenPeopleInsteadOfDroppingThem()
        {
            EmployeeNode.UpdateHiddenUsers(@"CONTOSO\hr1", "", HiddenList);

            // With true as the first argument, the chart keeps all five people in a flat table and
            // builds no root nodes.
            Chart chart = Chart.GetChart(true, HiddenList, UserDataSource.List, WebPartId, new CacheConfiguration(), Url);

            Assert.Null(chart.RootNodes);
            Assert.Equal(5, chart.UserProfilesTable.Rows.Count);
            // Hidden people stay in the table with the hide column set to 'true'; only hr1 has it.
            Assert.Equal(new[] { @"CONTOSO\hr1" }, chart.UserProfilesTable.Select(RemoteMethodConstants.HideUserPropertyName + " = 'true'")
                .Select(r => (string)r["AccountName"]).ToArray());
            // Each department comes once and sorted; IT belongs to three people but appears once.
            Assert.Equal(new[] { "Board", "HR", "IT" }, chart.GetDistinctDepartments().Rows.Cast<DataRow>().Select(r => (string)r[0]).ToArray());
            // the page keeps the chart in the session in this form
            Chart copy = (Chart)Serialization.DeSerialize(Serialization.Serialize(chart));
            Assert.Equal(5, copy.UserProfilesTable.Rows.Count);
        }

        [Fact]
        public void HideAndUnhideTakeBatchesSeparatedByCommasAndBars()
        {
            // The first call hides three accounts using both separators; the second hides dev1
            // again and unhides dev2, which leaves dev1 once and hr1.
            EmployeeNode.UpdateHiddenUsers(@"CONTOSO\dev1,CONTOSO\dev2|CONTOSO\hr1", "", HiddenList);
            EmployeeNode.UpdateHiddenUsers(@"CONTOSO\dev1", @"CONTOSO\dev2", HiddenList);

            // Sorted before comparing, since the stored order is not what is checked.
            Assert.Equal(new[] { @"CONTOSO\dev1", @"CONTOSO\hr1" }, EmployeeNode.GetHiddenUsers(HiddenList).Split(',').OrderBy(a => a).ToArray());
        }

        [Fact]
        public void ManagePeopleTablesCarryTheHiddenFlagAndOneTitleColumn()
        {
            DataTable list = OrgChartUserInfoList.GetAllEmployeesForManagePeople(GeneralConstants.ChartUserInfoListName);
            DataTable profiles = OrgChartUserProfiles.GetAllEmployeesForManagePeople(Url);

            foreach (DataTable table in new[] { list, profiles })
            {
                Assert.Equal(5, table.Rows.Count);
                Assert.True(table.Columns.Contains(RemoteMethodConstants.HideUserPropertyName));
                // Job titles come only in JobTitle; neither table has a Title column.
                Assert.False(table.Columns.Contains("Title"));
                Assert.True(table.Columns.Contains("JobTitle"));
            }
        }
    }
}
