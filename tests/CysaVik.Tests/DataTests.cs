using System;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using BraleTo.SharePoint.CysaVik;
using BraleTo.SharePoint.CysaVik.ListView;
using Microsoft.SharePoint;
using Xunit;

namespace CysaVik.Tests
{
    /// <summary>Diagram data as XML and CSV, people search, field management and the qualifier's rules.</summary>
    public class DataTests
    {
        /// <summary>
        /// xUnit creates a new instance for every test, so the farm data is reloaded before each
        /// one and no test sees another's edits to lists, records or rules.
        /// </summary>
        public DataTests()
        {
            Farm.Load();
        }

        [Fact]
        public void DiagramXmlListsEveryPersonOnceWithTheirManager()
        {
            ChartView view = HierarchyTests.ListView(ChartType.Person, "CONTOSO\\cto");
            view.SelectFields.Add(new Field("Manager", "Manager", true, "Text"));
            // a user name column left empty
            SPContext.Current.Web.Lists["CysaVikUserInfoList"].Fields.Add("UserName", SPFieldType.Text, false);
            // The assertions below look only at AccountName and Manager, so this checks that an
            // empty selected column does not break the XML export.
            view.SelectFields.Add(new Field("UserName", "User name", true, "Text"));
            Diagram diagram = new Diagram(view, null, null);

            XElement users = XElement.Parse(diagram.TreeCollection.ToXmlString());
            // Each person appears exactly once, in this order, with cto as the chart's root.
            Assert.Equal(new[] { "CONTOSO\\cto", "CONTOSO\\dev2", "CONTOSO\\dev1" }, users.Elements("user").Select(u => (string)u.Attribute("AccountName")));
            Assert.Equal("CONTOSO\\cto", (string)users.Elements("user").Last().Attribute("Manager"));
        }

        [Fact]
        public void DiagramCsvRowsMatchTheHeader()
        {
            ChartView view = HierarchyTests.ProfileView(ChartType.Person, "CONTOSO\\hr1");
            view.SelectFields.Clear();
            // With SelectFields cleared, the header holds only AccountName and Manager, and
            // lines[2] is the second data row.
            string csv = new Diagram(view, null, null).TreeCollection.ToCsv(view, 2);

            string[] lines = csv.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal("AccountName,Manager", lines[0]);
            Assert.Equal("CONTOSO\\hr2,CONTOSO\\hr1", lines[2]);

            SPListItem hr1 = SPContext.Current.Web.Lists["CysaVikUserInfoList"].GetItemById(5);
            // A worked case for CSV quoting: the title holds quotes and a newline, so the expected
            // cell is wrapped in quotes, with each inner quote doubled and the newline kept inside
            // the cell.
            hr1["JobTitle"] = "HR \"People\"\nManager";
            hr1.Update();
            view = HierarchyTests.ListView(ChartType.Person, "CONTOSO\\ceo");
            view.SelectFields.Clear();
            view.SelectFields.Add(new Field("JobTitle", "Title", true, "Text"));
            Assert.Contains("CONTOSO\\hr1,CONTOSO\\ceo,\"HR \"\"People\"\"\nManager\"" + Environment.NewLine, new Diagram(view, null, null).TreeCollection.ToCsv(view, 2));
        }

        [Fact]
        public void PeopleSearchFindsQualifiedPeopleInProfilesAndList()
        {
            // Profiles are searched for dev and the list for HR, each through a DefaultQualifier
            // of its own data source.
            DataTable profiles = new SearchProcessorFactory().GenerateListView(HierarchyTests.ProfileView(ChartType.Organization, ""), "dev", new DefaultQualifier(UserDataSource.UserProfile)).GetSearchData();
            DataTable list = new SearchProcessorFactory().GenerateListView(HierarchyTests.ListView(ChartType.Organization, ""), "HR", new DefaultQualifier(UserDataSource.SharePointList)).GetSearchData();

            // dev2 is hidden in profiles, hr2 (a Recruiter) in the list
            Assert.Equal(new[] { "CONTOSO\\dev1" }, profiles.Rows.Cast<DataRow>().Select(r => (string)r["AccountName"]));
            Assert.Equal(new[] { "CONTOSO\\hr1" }, list.Rows.Cast<DataRow>().Select(r => (string)r["AccountName"]));
            // Besides AccountName, the list search result carries a PictureURL column.
            Assert.Contains("PictureURL", list.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
        }

        [Fact]
        public void RestrictedFieldsAreReadBackForTheirGroupAndSource()
        {
            SPGroup members = SPContext.Current.Web.Groups["Home Members"];
            // The fields are given as one string with ~ between the names, and ReadFields gives
            // them back in that order.
            FieldManager.AddFields("WorkPhone~Office", members, UserDataSource.UserProfile);
            DefaultQualifier qualifier = new DefaultQualifier(UserDataSource.UserProfile);

            Assert.Equal(new[] { "WorkPhone", "Office" }, FieldManager.ReadFields(UserDataSource.UserProfile, "Home Members", Farm.UserInfoListUrl));
            // Records are kept per data source, so the same group has none for the list.
            Assert.Empty(FieldManager.ReadFields(UserDataSource.SharePointList, "Home Members", Farm.UserInfoListUrl));
            // The lower-case workphone still counts as restricted, so field names match without
            // regard to case.
            Assert.True(qualifier.IsFieldRestricted("Home Members", new Field("workphone", "Work phone", true, "string")));
            Assert.False(qualifier.IsFieldRestricted("Home Members", new Field("Department", "Department", true, "string")));
        }

        [Fact]
        public void RestrictedFieldsAreUpdatedAndDeletedByItem()
        {
            SPGroup members = SPContext.Current.Web.Groups["Home Members"];
            FieldManager.AddFields("WorkPhone", members, UserDataSource.UserProfile);
            FieldManager.AddFields("Office", members, UserDataSource.SharePointList);
            DataTable items = FieldManager.ReadFields(Farm.UserInfoListUrl);
            Assert.True(FieldManager.CheckRestrictedItemExists("Home Members", UserDataSource.UserProfile, Farm.UserInfoListUrl));
            // first is the profile record and second the list record, in the order the rows come
            // back.
            string first = items.Rows[0]["ID"].ToString(), second = items.Rows[1]["ID"].ToString();

            // The first record's fields become WorkPhone and Department, and deleting the second
            // leaves the list source with no record while the profile record stays.
            FieldManager.UpdateFields(int.Parse(first), "WorkPhone~Department", members, UserDataSource.UserProfile, Farm.UserInfoListUrl);
            FieldManager.DeleteFields(new System.Collections.Generic.List<string> { second });

            Assert.Equal(new[] { "WorkPhone", "Department" }, FieldManager.ReadFields(UserDataSource.UserProfile, "Home Members", Farm.UserInfoListUrl));
            Assert.Empty(FieldManager.ReadFields(UserDataSource.SharePointList, "Home Members", Farm.UserInfoListUrl));
            Assert.True(FieldManager.CheckRestrictedItemExists("Home Members", UserDataSource.UserProfile, Farm.UserInfoListUrl));
        }

        [Fact]
        public void RulesThatCannotConvertAValueHideNobody()
        {
            SPList rules = SPContext.Current.Site.RootWeb.Lists["CysaVikManagePeopleList"];
            // Both rules compare against a Number, but the node's Department is IT and the second
            // rule gives the word three, so neither value can be converted.
            foreach (string polish in new[] { "&gt;&nbsp;&var;&Number;department&nbsp;&Number;3", "&gt;&nbsp;&var;&Number;level&nbsp;&Number;three" })
            {
                SPListItem rule = rules.Items.Add();
                rule["PolishCondition"] = polish;
                rule["HideOption"] = 1;
                rule["DataSource"] = 0;
                rule.Update();
            }
            ProfileNode node = new ProfileNode();
            node.FieldValues.Add("Department", "IT");
            node.FieldValues.Add("AccountName", "CONTOSO\\dev1");

            // A rule that cannot convert its value hides nobody, so the node stays qualified.
            Assert.True(new DefaultQualifier(UserDataSource.UserProfile).IsNodeQualified(node));
        }
    }
}
