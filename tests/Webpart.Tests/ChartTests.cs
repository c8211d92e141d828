/*
 * Runs the chart part's steps without rendering the part. Each test saves views to the part's view
 * list and builds the default view's chart, which is round-tripped through serialization. The
 * chart's root nodes, people cards, +/- arguments and view switching are then checked against the
 * farm's hierarchy. The part object only supplies its names and cache settings.
 */
using System.Linq;
using System.Security.Principal;
using OrgChart_BOL;
using OrgChart_DAL;
using OrgChart_DAL.Constants;
using OrgChart_DAL.Enumeration;
using OrgChart_Webpart;
using Xunit;
using View = OrgChart_BOL.View;

namespace Webpart.Tests
{
    /// <summary>
    /// The chart the part builds once its licence check has passed (the check always refuses
    /// here): the calls of OrgChart.BuildContainerTable and of its +/- and view-menu handlers, made
    /// in the same order with the part's own names and settings.
    /// </summary>
    public class ChartTests : WebpartTest
    {
        /// <summary>
        /// Gives the view list name, web part id and cache configuration that a placed part would
        /// use.
        /// </summary>
        private readonly OrgChart part;

        public ChartTests()
        {
            // The ID is set so that names derived from it match those of a placed part.
            part = new OrgChart { ID = PartId };
        }

        private View SaveView(string name, OrgChartType type, string value, UserDataSource source, bool isDefault)
        {
            // Views are public and created by the current Windows account, so the menu for that
            // account lists every one of them.
            return View.CreateView(string.Empty, name, isDefault, type, value, 3, false, false, AudienceType.Public, PictureAllignment.Left,
                "PreferredName~Department", WindowsIdentity.GetCurrent().Name, part.ViewListName, false, 200, "px", 0, source, true);
        }

        /// <summary>The part's first build: the default view's chart, kept in the session as bytes.</summary>
        private Chart BuildDefaultChart()
        {
            // A part with no views has no default view to build from.
            Assert.True(View.GetViewListItemCount(part.ViewListName) > 0);
            View view = View.GetDefaultView(part.ViewListName);
            // The hidden-user list depends on the view's data source, as GeneralConstants picks
            // it.
            Chart chart = Chart.GetChart(view, GeneralConstants.Get1OrgChartHiddenUserListName(part.WebPartId, view.DataSource), part.WebPartId, part.objCacheConfiguration, Url);
            // The chart returned is the copy rebuilt from bytes, so everything asserted afterwards
            // has survived serialization.
            return (Chart)Serialization.DeSerialize(Serialization.Serialize(chart));
        }

        [Theory]
        [InlineData(UserDataSource.UserProfile)]
        [InlineData(UserDataSource.List)]
        public void BuildsTheDefaultViewsChartWithPeopleCards(UserDataSource source)
        {
            SaveView("Everyone", OrgChartType.ManagerHierarchy, "", source, true);

            Chart chart = BuildDefaultChart();

            // ceo is the single root and cto and hr1 its reports; they are sorted before
            // comparing, since child order is not part of the check.
            EmployeeNode root = Assert.Single(chart.RootNodes);
            Assert.Equal(@"CONTOSO\ceo", root.PropertyValues[ProfilePropertiesConstants.AccountName]);
            Assert.Equal(new[] { @"CONTOSO\cto", @"CONTOSO\hr1" }, root.Children.Select(c => c.PropertyValues[ProfilePropertiesConstants.AccountName]).OrderBy(a => a));
            // The card shows the view's fields, PreferredName and Department.
            string card = new PeopleCard(root, 1, chart.ChartView, part.ID).GetPeopleCardHtml(false);
            Assert.Contains("Carol Chief", card);
            Assert.Contains("Board", card);
        }

        [Fact]
        public void PlusButtonArgumentLeadsBackToTheNode()
        {
            SaveView("Everyone", OrgChartType.ManagerHierarchy, "", UserDataSource.List, true);
            Chart chart = BuildDefaultChart();
            // From the root the test goes down to cto, then to cto's one report in this farm.
            EmployeeNode cto = chart.RootNodes[0].Children.Single(c => c.PropertyValues[ProfilePropertiesConstants.AccountName] == @"CONTOSO\cto");
            EmployeeNode dev = Assert.Single(cto.Children);

            // the +/- button's CommandArgument, parsed as ibPlus_Click parses it
            AncestorTree tree = new AncestorTree(dev.Level + "," + dev.AncestorTree, null);

            // The argument is "level,ancestor tree"; dev sits at level 3 (root 1, cto 2), so
            // parsing gives level 3 and dev's guid.
            Assert.Equal(3, tree.LevelId);
            Assert.Equal(dev.UserGuid, tree.UserGuid);
            // Parent links climb to the root, and Child links from there walk back down through
            // cto to dev.
            AncestorTree top = tree.Parent.Parent;
            Assert.Equal(1, top.LevelId);
            Assert.Equal(chart.RootNodes[0].UserGuid, top.UserGuid);
            Assert.Equal(cto.UserGuid, top.Child.UserGuid);
            Assert.Equal(dev.UserGuid, top.Child.Child.UserGuid);
        }

        [Theory]
        [InlineData("x,abc")]
        [InlineData("2,,abc")]
        public void MalformedPlusButtonArgumentFindsNoNode(string argument)
        {
            // A level that is not a number ("x") or an empty segment ("2,,abc") gives level 0 and
            // an empty guid, which match no node.
            AncestorTree tree = new AncestorTree(argument, null);

            Assert.Equal(0, tree.LevelId);
            Assert.Equal("", tree.UserGuid);
        }

        [Fact]
        public void ViewMenuListsTheViewsAndSwitchingRebuildsTheRoots()
        {
            SaveView("Everyone", OrgChartType.ManagerHierarchy, "", UserDataSource.List, true);
            SaveView("IT", OrgChartType.Department, "IT", UserDataSource.List, false);
            Chart chart = BuildDefaultChart();

            // Both views are public, so the current account's menu holds both; they are sorted
            // since order is not checked.
            View[] menu = View.GetAllViewsForMenu(WindowsIdentity.GetCurrent().Name, part.ViewListName);
            Assert.Equal(new[] { "Everyone", "IT" }, menu.Select(v => v.ViewName).OrderBy(n => n));

            // View_Click posts the chosen id; a view of the same data source reuses the loaded people
            View it = new View(menu.Single(v => v.ViewName == "IT").ViewId, part.ViewListName);
            // A shared data source is the precondition for setting ChartView on the loaded chart
            // instead of building a new one.
            Assert.Equal(chart.ChartView.DataSource, it.DataSource);
            chart.ChartView = it;

            // The IT department view roots the chart at cto.
            EmployeeNode root = Assert.Single(chart.RootNodes);
            Assert.Equal(@"CONTOSO\cto", root.PropertyValues[ProfilePropertiesConstants.AccountName]);
        }
    }
}
