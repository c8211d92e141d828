/*
 * Checks that view definitions are stored in a web part's view list, read back, exported to XML
 * and imported again, including older 4.0 files and refused files. CreateDepartmentView and
 * CreateListPersonView store views in wp1's list through ChartView.CreateView and return the new
 * id. Describe and DescribeAll read every view of a list back as one sorted line each, so that two
 * lists can be compared whole. Each test starts from a fresh farm copy, so views made in one test
 * never reach another.
 */
using System.Collections.Generic;
using System.Linq;
using BraleTo.SharePoint.CysaVik;
using BraleTo.SharePoint.CysaVik.ImportExport;
using Xunit;

namespace CysaVik.Tests
{
    /// <summary>View definitions (ChartView), their export (4.3.0.1) and import (4.3 and 4.0.x files).</summary>
    public class ViewTests
    {
        /// <summary>
        /// A view list is named after its web part id followed by _CysaVikViewList; DescribeAll
        /// relies on that id being three characters long.
        /// </summary>
        private const string List1 = "wp1_CysaVikViewList";
        private const string List2 = "wp2_CysaVikViewList";

        public ViewTests()
        {
            Farm.Load();
        }

        private static int CreateDepartmentView(string name, Audience audience)
        {
            // Stores a profile view of the IT department with the given audience. The depth 4 is
            // read back as DiagramDepth, the two fields are joined by ~, and the card width is in
            // points.
            return ChartView.CreateView(string.Empty, name, false, ChartType.Department, "IT", "CONTOSO\\cto", 4, true, true, false,
                audience, Alignment.Right, "PreferredName~JobTitle", "CONTOSO\\ceo", List1, true, 250, "Points", 70,
                UserDataSource.UserProfile, string.Empty, false, ApplicationLinkType.Custom, ViewType.Normal);
        }

        private static int CreateListPersonView(string name, ViewType type)
        {
            // Stores a list-based person view of hr1 over the farm's user information list. The
            // caller chooses the ViewType, so tests can make both Normal and Person views.
            return ChartView.CreateView(string.Empty, name, false, ChartType.Person, "CONTOSO\\hr1", null, 2, false, false, true,
                Audience.Private, Alignment.Left, "PreferredName~Department", "CONTOSO\\hr1", List1, false, 180, "Pixels", 50,
                UserDataSource.SharePointList, Farm.UserInfoListUrl, true, ApplicationLinkType.DataSource, type);
        }

        /// <summary>What a view shows, as one line (the id and list aside).</summary>
        private static string Describe(ChartView v)
        {
            // Joins every compared property with |, and joins the field names with ~ as CreateView
            // takes them. The id and list are left out because an imported view gets a new id in
            // another list.
            return string.Join("|", v.ViewName, v.AudienceType, v.DataSource, v.ChartType, v.OrgChartTypeValue, v.RootAccountName,
                v.TreeDepth, v.ImageAlignment, v.IsPCWidthFixed, v.PeopleCardWidth, v.PeopleCardWidthUnit, v.ImageWidth,
                v.ShowMySiteImage, v.ShowMySiteLink, v.ShowOnlinePrsnChart, v.ShowTree, v.ViewCreator, v.ApplicationLinkType,
                v.ViewType, v.UserInfoListUrl, string.Join("~", v.SelectFields.Select(f => f.Name)));
        }

        private static List<string> DescribeAll(string list)
        {
            // Takes the web part id from the list name, wp1 from wp1_CysaVikViewList. GetAllViews
            // keys views by id as strings, so each key is parsed, loaded from the list and
            // described, and the lines are sorted so list order does not matter.
            string wpId = list.Substring(0, 3);
            return ChartView.GetAllViews(wpId).Keys.Select(id => Describe(new ChartView(int.Parse(id), list))).OrderBy(d => d).ToList();
        }

        [Fact]
        public void ExportedViewsImportBackAsTheSameViews()
        {
            // The name with < and > checks that export and import carry characters XML must
            // escape. Importing into wp2 must give the same two views, and only two.
            CreateDepartmentView("IT <department>", Audience.Public);
            CreateListPersonView("HR person", ViewType.Normal);
            string xml = ViewExporterFactory.CreateViewExporter(Farm.WebPartId).Export();

            Assert.Contains("Version=\"4.3.0.1\"", xml);
            ViewImporterFactory.CreateViewImporter("wp2", xml).Import();

            Assert.Equal(DescribeAll(List1), DescribeAll(List2));
            Assert.Equal(2, DescribeAll(List2).Count);
        }

        [Fact]
        public void ViewReadBackHasWhatWasWritten()
        {
            int id = CreateDepartmentView("IT", Audience.Public);
            // Reading the view back by id gives the width unit parsed from "Points" and the fields
            // split at ~.
            ChartView view = new ChartView(id, List1);

            Assert.Equal(ChartType.Department, view.ChartType);
            Assert.Equal("IT", view.OrgChartTypeValue);
            Assert.Equal(4, view.DiagramDepth);
            Assert.Equal(WidthUnits.Points, view.PeopleCardWidthUnit);
            Assert.Equal(new[] { "PreferredName", "JobTitle" }, view.SelectFields.Select(f => f.Name));
        }

        /// <summary>Without the profile server (no MOSS key here) the default view and a deleted view's id give the temporary list view.</summary>
        [Fact]
        public void WithoutMossMissingViewsGiveTheTemporaryListView()
        {
            int id = CreateDepartmentView("IT", Audience.Public);
            // The view is deleted first, so its id no longer exists. The parameterless constructor
            // and the constructor with the deleted id then both come back without a stored view.
            ChartView.DeleteView(id, List1);

            foreach (ChartView view in new[] { new ChartView(), new ChartView(id, List1) })
            {
                Assert.False(view.IsViewExists);
                Assert.Equal(UserDataSource.SharePointList, view.DataSource);
                Assert.Equal(new[] { "PreferredName", "Department", "JobTitle" }, view.SelectFields.Select(f => f.Name));
            }
        }

        [Fact]
        public void OnlyNormalViewsOfTheChosenAudienceAreExported()
        {
            CreateDepartmentView("Public one", Audience.Public);
            // Only "Private one" matches: "Public one" has the other audience, and "Direct person"
            // is of ViewType.Person, which the export leaves out even though its audience matches.
            CreateListPersonView("Private one", ViewType.Normal);
            CreateListPersonView("Direct person", ViewType.Person);
            ViewExporter exporter = ViewExporterFactory.CreateViewExporter(Farm.WebPartId);
            exporter.AudienceType = Audience.Private;
            string xml = exporter.Export();

            Assert.Contains("<ViewName>Private one</ViewName>", xml);
            Assert.DoesNotContain("Public one", xml);
            Assert.DoesNotContain("Direct person", xml);
        }

        [Fact]
        public void VersionFourZeroFileImports()
        {
            string xml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ViewCollection ProductName=\"CysaVik\" Version=\"4.0.1.9\"><View>"
                + "<Audience>Public</Audience><ChartDataSource>UserProfile</ChartDataSource><ChartType>Person</ChartType>"
                + "<ChartTypeValue>CONTOSO\\ceo</ChartTypeValue><ImageAlignment>Left</ImageAlignment><IsDefaultView>True</IsDefaultView>"
                + "<IsPeopleCardCWidthFixed>True</IsPeopleCardCWidthFixed><PeopleCardImageWidth>60</PeopleCardImageWidth>"
                + "<PeopleCardWidth>220</PeopleCardWidth><PeopleCardWidthUnit>Pixels</PeopleCardWidthUnit><ShowMySiteImage>True</ShowMySiteImage>"
                + "<ShowMySiteLink>True</ShowMySiteLink><ShowOnlinePresence>False</ShowOnlinePresence><TreeDepth>3</TreeDepth>"
                + "<UserProfileItems>PreferredName~Department</UserProfileItems><ViewCreator>CONTOSO\\ceo</ViewCreator><ViewId>7</ViewId>"
                + "<ViewName>Old view</ViewName></View></ViewCollection>";

            ViewImporterFactory.CreateViewImporter(Farm.WebPartId, xml).Import();

            // After the import the list holds exactly one view, so Single finds its id. The file's
            // IsDefaultView of True is not kept.
            ChartView view = new ChartView(int.Parse(ChartView.GetAllViews(Farm.WebPartId).Single().Key), List1);
            Assert.Equal("Old view", view.ViewName);
            Assert.Equal(ChartType.Person, view.ChartType);
            Assert.Equal(UserDataSource.UserProfile, view.DataSource);
            Assert.False(view.IsDefaultView);
            Assert.Equal(new[] { "PreferredName", "Department" }, view.SelectFields.Select(f => f.Name));
        }

        [Fact]
        public void ImportingTheSameViewTwiceGivesItAFreeName()
        {
            CreateDepartmentView("Sales", Audience.Public);
            string xml = ViewExporterFactory.CreateViewExporter(Farm.WebPartId).Export();
            // Each import of a view whose name is taken gets the next free suffix: Sales exists,
            // the first import adds Sales_1, and the second adds Sales_2.
            ViewImporterFactory.CreateViewImporter(Farm.WebPartId, xml).Import();
            ViewImporterFactory.CreateViewImporter(Farm.WebPartId, xml).Import();

            Assert.Equal(new[] { "Sales", "Sales_1", "Sales_2" }, ChartView.GetAllViews(Farm.WebPartId).Values.OrderBy(n => n));
        }

        [Fact]
        public void DirectPersonViewsAreFoundByDataSourceAndPersonViewType()
        {
            CreateDepartmentView("Normal", Audience.Public);
            // AddDirectPersonViews adds Person-type views, which the constructor taking a data
            // source and a ViewType finds for each source. GetAllViews filtered to Normal still
            // lists only the one normal view.
            ChartView.AddDirectPersonViews(List1);

            ChartView profile = new ChartView(UserDataSource.UserProfile, ViewType.Person, List1);
            ChartView list = new ChartView(UserDataSource.SharePointList, ViewType.Person, List1);
            Assert.True(profile.IsViewExists);
            Assert.True(list.IsViewExists);
            Assert.Equal(UserDataSource.SharePointList, list.DataSource);
            Assert.Equal(new[] { "Normal" }, ChartView.GetAllViews(Farm.WebPartId, ViewType.Normal).Values);
        }

        [Fact]
        public void AccountAndEmailAreLookedUpInTheViewsDataSource()
        {
            ChartView profile = HierarchyTests.ProfileView(ChartType.Organization, "");
            ChartView list = HierarchyTests.ListView(ChartType.Organization, "");

            // The profile view finds the account from the email among profiles, and the list view
            // finds the email in the list given to it.
            Assert.Equal("CONTOSO\\dev1", profile.GetAccountNameFromEmail("dev1@contoso.test", null));
            Assert.Equal("hr1@contoso.test", list.GetEmailFromAccountName("CONTOSO\\hr1", Farm.UserInfoListUrl));
        }

        [Theory]
        [InlineData("<ViewCollection ProductName=\"Other\" Version=\"4.3.0.1\"><View><ViewName>x</ViewName></View></ViewCollection>")]
        [InlineData("<ViewCollection ProductName=\"CysaVik\" Version=\"4.0.1.8\"><View><ViewName>x</ViewName></View></ViewCollection>")]
        [InlineData("not xml")]
        public void FilesOfAnotherProductOrOlderVersionAreRefused(string xml)
        {
            Assert.Null(ViewImporterFactory.CreateViewImporter(Farm.WebPartId, xml));
        }
    }
}
