/*
 * Checks the root finders for organisation and department charts, and the colour-code style
 * finders, over both data sources where the farm has both. Roots turns a finder's result into
 * sorted short account names so that one assertion compares a whole root set, and Make picks the
 * HierarchyTests view builder for a data source. The style tests build a Diagram with the field
 * collection the style finder asks for, so the node carries the fields its colour codes test.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using BraleTo.SharePoint.CysaVik;
using BraleTo.SharePoint.CysaVik.Style;
using Xunit;

namespace CysaVik.Tests
{
    /// <summary>Root finding (organisation, department range, single) and colour codes.</summary>
    public class RootAndStyleTests
    {
        /// <summary>
        /// Gives every test a fresh farm copy and HTTP context, as HierarchyTests does.
        /// </summary>
        public RootAndStyleTests()
        {
            Farm.Load();
        }

        private static string[] Roots(ChartView view)
        {
            // The generic argument names the collection the roots are for: ProfileNodeCollection
            // for diagrams here, and TreeNodeCollection in
            // TreeViewWithoutRootAccountScansTheOrganisation.
            IEnumerable<string> roots = RootNodeFinderFactory<ProfileNodeCollection>.CreateRootNodeFinder(view).Find();
            // A null result counts as no roots. Names lose the CONTOSO\\ prefix and are sorted, so
            // the finder's order does not matter.
            return roots == null ? new string[0] : roots.Select(r => r.Replace("CONTOSO\\", "")).OrderBy(r => r).ToArray();
        }

        [Theory]
        [InlineData(UserDataSource.UserProfile)]
        [InlineData(UserDataSource.SharePointList)]
        public void DepartmentRootsAreMembersManagedFromOutside(UserDataSource source)
        {
            // IT's root is cto, the member whose manager, ceo, sits outside IT.
            ChartView it = Make(source, ChartType.Department, "IT");
            ChartView sales = Make(source, ChartType.Department, "Sales");
            ChartView ops = Make(source, ChartType.Department, "Ops");

            Assert.Equal(new[] { "cto" }, Roots(it));
            // a manager without a row makes a root; a department managing itself in a circle has none
            Assert.Equal(new[] { "orphan" }, Roots(sales));
            Assert.Empty(Roots(ops));
        }

        [Fact]
        public void DepartmentDiagramKeepsToTheDepartment()
        {
            ChartView view = Make(UserDataSource.UserProfile, ChartType.Department, "HR");
            // The HR diagram starts at hr1 with hr2 under it, and holds neither hr1's manager ceo
            // nor anyone from another department.
            Diagram diagram = new Diagram(view, null, null);

            Assert.Equal(new[] { "CONTOSO\\hr1" }, diagram.TreeCollection.Select(n => n.AccountName));
            Assert.Equal(new[] { "CONTOSO\\hr2" }, diagram.TreeCollection[0].Subordinates.Select(n => n.AccountName));
        }

        [Theory]
        [InlineData(UserDataSource.UserProfile)]
        [InlineData(UserDataSource.SharePointList)]
        public void OrganisationRootsAreTopsAndPeopleWithoutAKnownManager(UserDataSource source)
        {
            // For both sources, the organisation roots are ceo, who has no manager, and orphan,
            // whose manager has no row.
            Assert.Equal(new[] { "ceo", "orphan" }, Roots(Make(source, ChartType.Organization, "")));
        }

        [Fact]
        public void TreeViewWithoutRootAccountScansTheOrganisation()
        {
            ChartView view = Make(UserDataSource.UserProfile, ChartType.Organization, "");
            // With an empty RootAccountName, the tree-view finder finds the same two roots as the
            // diagram finder.
            IEnumerable<string> roots = RootNodeFinderFactory<TreeNodeCollection>.CreateRootNodeFinder(view).Find();

            Assert.Equal(new[] { "CONTOSO\\ceo", "CONTOSO\\orphan" }, roots.OrderBy(r => r));
        }

        [Fact]
        public void ColourCodeOfTheHighestPriorityMatchColoursTheNode()
        {
            ChartView view = Make(UserDataSource.UserProfile, ChartType.Person, "CONTOSO\\cto");
            IStyleFinder finder = StyleFinderFactory.GetStyleFinder(UserDataSource.UserProfile);
            // The style finder's fields are passed to the Diagram so that cto's node carries them.
            // When several colour codes match, Find returns the styles of the one with the highest
            // priority.
            Diagram diagram = new Diagram(view, null, null, finder.GetFieldCollection());

            Dictionary<HtmlTextWriterStyle, string> styles = finder.Find(diagram.TreeCollection[0]);
            Assert.Equal("#000000", styles[HtmlTextWriterStyle.Color]);
            Assert.Equal("#00ff00", styles[HtmlTextWriterStyle.BackgroundColor]);
        }

        [Fact]
        public void ColourCodeOnAColumnOnlyTheViewsOwnListHasColoursTheNode()
        {
            ChartView view = new ChartView(Farm.SiteUrl + "/Lists/CustomStaff");
            view.DataSource = UserDataSource.SharePointList;
            view.ChartType = ChartType.Person;
            view.OrgChartTypeValue = "CONTOSO\\rep";
            IStyleFinder finder = StyleFinderFactory.GetStyleFinder(view.DataSource);
            // The style finder is given the view's own list address, so a colour code on a column
            // that only CustomStaff has can match rep's node.
            finder.Parameters["UserInfoListUrl"] = view.UserInfoListUrl;
            Diagram diagram = new Diagram(view, null, null, finder.GetFieldCollection());

            Assert.Equal("#123456", finder.Find(diagram.TreeCollection[0])[HtmlTextWriterStyle.Color]);
        }

        [Fact]
        public void ColourCodesApplyToTheirOwnDataSourceOnly()
        {
            // A bare node with only Department HR: the profile finder returns null, while the list
            // finder's code for HR sets the text colour, so the codes stay with their own data
            // source.
            ProfileNode hr = new ProfileNode();
            hr.FieldValues.Add("Department", "HR");

            Assert.Null(StyleFinderFactory.GetStyleFinder(UserDataSource.UserProfile).Find(hr));
            Assert.Equal("#ff0000", StyleFinderFactory.GetStyleFinder(UserDataSource.SharePointList).Find(hr)[HtmlTextWriterStyle.Color]);
        }

        private static ChartView Make(UserDataSource source, ChartType type, string value)
        {
            // Delegates to the HierarchyTests view builders so both test classes use the same
            // settings.
            return source == UserDataSource.UserProfile ? HierarchyTests.ProfileView(type, value) : HierarchyTests.ListView(type, value);
        }
    }
}
