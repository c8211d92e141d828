/*
 * Checks how the chart's hierarchy is built from the test farm's data: the Diagram top-down for
 * the whole organisation, from one person and from one expanded node, the tree view from a root
 * account and on demand, and the bottom-up tree from a person up to a root account. Each test
 * builds a ChartView with ProfileView or ListView, hands it to Diagram or to an executor factory,
 * and compares the result, often flattened by Shape into one string. Theories run one check over
 * both data sources, because the farm gives each source its own hidden person: dev2 among the
 * profiles, hr2 in the list.
 */
using System.Linq;
using System.Web.UI.WebControls;
using BraleTo.SharePoint.CysaVik;
using Xunit;

namespace CysaVik.Tests
{
    /// <summary>The hierarchy built top-down (Diagram, tree view) and bottom-up, from profiles and from a list.</summary>
    public class HierarchyTests
    {
        /// <summary>
        /// xUnit makes a new instance for every test, so each test starts from a freshly copied
        /// farm file and a new HTTP context; the tests run one after another because Farm.Load
        /// changes process-wide state.
        /// </summary>
        public HierarchyTests()
        {
            Farm.Load();
        }

        /// <summary>
        /// Builds a profile view. An empty RootAccountName leaves the root to be found, both depths
        /// of 3 bound how many levels are loaded, and a SearchQueryLimit of 2000 is far above the
        /// 10 that BatchesOfNamesOverTheQueryLimitStillEnd uses to force one name per query.
        /// </summary>
        internal static ChartView ProfileView(ChartType type, string value)
        {
            ChartView view = new ChartView(true);
            view.ChartType = type;
            view.OrgChartTypeValue = value;
            view.RootAccountName = "";
            view.TreeDepth = 3;
            view.DiagramDepth = 3;
            view.SearchQueryLimit = 2000;
            return view;
        }

        /// <summary>
        /// Has the same settings as ProfileView, but the view is made from the farm's user
        /// information list address and DataSource is set to SharePointList explicitly.
        /// </summary>
        internal static ChartView ListView(ChartType type, string value)
        {
            ChartView view = new ChartView(Farm.UserInfoListUrl);
            view.DataSource = UserDataSource.SharePointList;
            view.ChartType = type;
            view.OrgChartTypeValue = value;
            view.RootAccountName = "";
            view.TreeDepth = 3;
            view.DiagramDepth = 3;
            view.SearchQueryLimit = 2000;
            return view;
        }

        /// <summary>
        /// Flattens nodes into one string so a whole tree fits one assertion: each account without
        /// the CONTOSO\\ prefix, then its subordinates in parentheses when it has any, with
        /// siblings separated by spaces. For example, ceo with reports hr1 and cto, where cto has
        /// report dev1, gives "ceo(hr1 cto(dev1))"; an empty collection gives an empty string.
        /// </summary>
        private static string Shape(ProfileNodeCollection nodes)
        {
            return string.Join(" ", nodes.Select(n => n.AccountName.Replace("CONTOSO\\", "")
                + (n.Subordinates.Count > 0 ? "(" + Shape(n.Subordinates) + ")" : "")));
        }

        [Fact]
        public void OrganisationDiagramFromProfilesLeavesHiddenPeopleOut()
        {
            ChartView view = ProfileView(ChartType.Organization, "");
            // The second argument is null here;
            // DiagramNamesRootsWithoutAManagerOrWithoutTheManagersRow passes a list of account
            // names to exclude in that place. The third argument is the qualifier for the view's
            // data source.
            Diagram diagram = new Diagram(view, null, new DefaultQualifier(UserDataSource.UserProfile));

            // roots: no manager (ceo) or a manager without a profile (orphan); dev2 is hidden
            Assert.Equal("ceo(hr1(hr2) cto(dev1)) orphan", Shape(diagram.TreeCollection));
        }

        [Fact]
        public void OrganisationDiagramFromListLeavesHiddenPeopleOut()
        {
            ChartView view = ListView(ChartType.Organization, "");
            view.SelectFields = null;
            Diagram diagram = new Diagram(view, null, new DefaultQualifier(UserDataSource.SharePointList));

            // hr2 (a Recruiter) is hidden by the list's rule, even when the view selects no fields
            Assert.Equal("ceo(hr1 cto(dev2 dev1)) orphan", Shape(diagram.TreeCollection));
            // the people card link comes from the list's PublicUrl column
            Assert.Equal("http://127.0.0.1:8090/my/ceo", diagram.TreeCollection[0].FieldValues["Path"]);
        }

        [Theory]
        [InlineData(UserDataSource.UserProfile)]
        [InlineData(UserDataSource.SharePointList)]
        public void DiagramNamesRootsWithoutAManagerOrWithoutTheManagersRow(UserDataSource source)
        {
            ChartView view = source == UserDataSource.UserProfile ? ProfileView(ChartType.Organization, "") : ListView(ChartType.Organization, "");
            // With an empty exclusion list, both roots remain to be reported: ceo has no manager,
            // and orphan has a manager without a row. Excluding exactly those two accounts clears
            // the error. orphan is written in lower case, so the test also requires that the match
            // ignores case.
            Diagram diagram = new Diagram(view, new System.Collections.Generic.List<string>(), null);
            Diagram excluding = new Diagram(view, new System.Collections.Generic.List<string> { "contoso\\orphan", "CONTOSO\\ceo" }, null);

            Assert.True(diagram.HierarchyError.IsError);
            Assert.Contains("Olive Orphan", diagram.HierarchyError.ErrorMessage);
            Assert.Contains("Carol Chief", diagram.HierarchyError.ErrorMessage);
            Assert.False(excluding.HierarchyError.IsError);
        }

        [Fact]
        public void DiagramStopsAtItsDepth()
        {
            // Starting from ceo with a DiagramDepth of 2, only ceo and its direct reports are
            // loaded, and the third level (hr2, dev1) is left out.
            ChartView view = ProfileView(ChartType.Person, "CONTOSO\\ceo");
            view.DiagramDepth = 2;
            Diagram diagram = new Diagram(view, null, null);

            Assert.Equal("ceo(hr1 cto)", Shape(diagram.TreeCollection));
        }

        [Fact]
        public void ExpandingANodeLoadsItsReportsWithIdsUnderIt()
        {
            ChartView view = ListView(ChartType.Person, "CONTOSO\\ceo");
            // This constructor loads only the reports of the node being expanded, cto here. wp_0_1
            // is that node's level id, and every returned node's UniqueLevelId must start with it,
            // which ties each child's id to its parent's.
            Diagram diagram = new Diagram(view, "CONTOSO\\cto", "wp_0_1", 2, 1, false, null, null);

            Assert.Equal("dev2 dev1", Shape(diagram.TreeCollection));
            Assert.All(diagram.TreeCollection, n => Assert.StartsWith("wp_0_1", n.UniqueLevelId));
        }

        [Fact]
        public void TreeViewFromProfilesStartsAtTheRootAccount()
        {
            ChartView view = ProfileView(ChartType.Organization, "");
            view.RootAccountName = "CONTOSO\\ceo";
            // IncludeRootNodes set to true makes Execute return the root itself with its reports
            // as child nodes; the on-demand test below sets it to false and gets only the reports.
            QueryExecutor<TreeNodeCollection> executor = QueryExecutorFactory<TreeNodeCollection>.CreateQueryExecutor(view, "cb('{{{{{{1}}}}}}')", "hdn", null);
            executor.IncludeRootNodes = true;
            TreeNodeCollection nodes = executor.Execute();

            Assert.Single(nodes);
            Assert.Equal("CONTOSO\\ceo", nodes[0].Value);
            Assert.Equal(new[] { "CONTOSO\\hr1", "CONTOSO\\cto" }, nodes[0].ChildNodes.Cast<TreeNode>().Select(n => n.Value));
            Assert.Contains("Carol Chief", nodes[0].Text);
            // the last loaded level is filled on demand
            Assert.True(nodes[0].ChildNodes[1].ChildNodes[0].PopulateOnDemand);
        }

        [Theory]
        [InlineData(UserDataSource.UserProfile)]
        [InlineData(UserDataSource.SharePointList)]
        public void TreeNodeExpandedOnDemandGetsItsReports(UserDataSource source)
        {
            ChartView view = source == UserDataSource.UserProfile ? ProfileView(ChartType.Organization, "") : ListView(ChartType.Organization, "");
            // This overload starts from one account, cto, as for a node being expanded. Every
            // returned report is set to populate on demand, so expanding it asks for its own
            // reports in turn.
            QueryExecutor<TreeNodeCollection> executor = QueryExecutorFactory<TreeNodeCollection>.CreateQueryExecutor(view, "cb('{{{{{{1}}}}}}')", 1, "hdn", null, "CONTOSO\\cto");
            executor.IncludeRootNodes = false;
            TreeNodeCollection nodes = executor.Execute();

            Assert.Equal(new[] { "CONTOSO\\dev2", "CONTOSO\\dev1" }, nodes.Cast<TreeNode>().Select(n => n.Value));
            Assert.All(nodes.Cast<TreeNode>(), n => Assert.True(n.PopulateOnDemand));
            // The node text carries a selectNode script whose id is built from the account, with
            // the backslash turned into an underscore.
            Assert.Contains("selectNode('tree_CONTOSO_dev1_node_", nodes[1].Text);
        }

        [Fact]
        public void BottomUpTreeFromProfilesLeadsFromTheRootToThePerson()
        {
            ChartView view = ProfileView(ChartType.Person, "CONTOSO\\dev1");
            view.RootAccountName = "CONTOSO\\ceo";
            // The bottom-up executor goes from dev1 up through its managers until it reaches the
            // root account ceo, and returns that chain as a tree from ceo down.
            QueryExecutorBottomUp executor = QueryExecutorFactoryBottomUp.CreateQueryExecutor(view, "cb('{{{{{{1}}}}}}')", new DefaultQualifier(UserDataSource.UserProfile));
            TreeNodeCollection nodes = executor.Execute();

            Assert.Equal("CONTOSO\\ceo", nodes[0].Value);
            TreeNode cto = nodes[0].ChildNodes.Cast<TreeNode>().Single(n => n.Value == "CONTOSO\\cto");
            // the person's colleagues come along, hidden ones (dev2) do not
            Assert.Equal(new[] { "CONTOSO\\dev1" }, cto.ChildNodes.Cast<TreeNode>().Select(n => n.Value));
            // SelectedNodeId holds the id of dev1's node, in the same tree_..._node_ form that the
            // node scripts use.
            Assert.Contains("tree_CONTOSO_dev1_node_", executor.SelectedNodeId);
        }

        [Fact]
        public void BottomUpTreeFromListLeadsFromTheRootToThePerson()
        {
            ChartView view = ListView(ChartType.Person, "CONTOSO\\dev1");
            view.RootAccountName = "CONTOSO\\ceo";
            // This executor gets null where the profile version passes a DefaultQualifier. Both
            // dev2 and dev1 come along under cto, and they are compared sorted, so their order is
            // not part of the check.
            QueryExecutorBottomUp executor = QueryExecutorFactoryBottomUp.CreateQueryExecutor(view, "cb('{{{{{{1}}}}}}')", null);
            TreeNodeCollection nodes = executor.Execute();

            Assert.Equal("CONTOSO\\ceo", nodes[0].Value);
            TreeNode cto = nodes[0].ChildNodes.Cast<TreeNode>().Single(n => n.Value == "CONTOSO\\cto");
            Assert.Equal(new[] { "CONTOSO\\dev2", "CONTOSO\\dev1" }.OrderBy(a => a), cto.ChildNodes.Cast<TreeNode>().Select(n => n.Value).OrderBy(a => a));
        }

        [Theory]
        [InlineData(UserDataSource.UserProfile)]
        [InlineData(UserDataSource.SharePointList)]
        public void BottomUpTreeStopsAtARootThatIsThePersonsManager(UserDataSource source)
        {
            ChartView view = source == UserDataSource.UserProfile ? ProfileView(ChartType.Person, "CONTOSO\\dev1") : ListView(ChartType.Person, "CONTOSO\\dev1");
            // The root account is dev1's own manager, so the chain ends after one step and cto is
            // the top node, for both sources.
            view.RootAccountName = "CONTOSO\\cto";
            QueryExecutorBottomUp executor = QueryExecutorFactoryBottomUp.CreateQueryExecutor(view, "cb('{{{{{{1}}}}}}')", null);
            TreeNodeCollection nodes = executor.Execute();

            Assert.Equal("CONTOSO\\cto", nodes[0].Value);
            Assert.Contains("CONTOSO\\dev1", nodes[0].ChildNodes.Cast<TreeNode>().Select(n => n.Value));
        }

        [Theory]
        [InlineData(UserDataSource.UserProfile, "CONTOSO\\loop1", "CONTOSO\\loop")]
        [InlineData(UserDataSource.SharePointList, "CONTOSO\\loop1", "CONTOSO\\loop")]
        [InlineData(UserDataSource.UserProfile, "CONTOSO\\orphan", "CONTOSO\\ghost")]
        [InlineData(UserDataSource.SharePointList, "CONTOSO\\orphan", "CONTOSO\\ghost")]
        public void ManagerCycleOrManagerWithoutARowEndsWithAnError(UserDataSource source, string person, string named)
        {
            // There are two ways the walk up cannot reach ceo: loop1's managers form a cycle that
            // involves loop, and orphan's manager ghost has no row. Execute then throws an
            // SPException naming that account, for both sources.
            ChartView view = source == UserDataSource.UserProfile ? ProfileView(ChartType.Person, person) : ListView(ChartType.Person, person);
            view.RootAccountName = "CONTOSO\\ceo";
            QueryExecutorBottomUp executor = QueryExecutorFactoryBottomUp.CreateQueryExecutor(view, "cb('{{{{{{1}}}}}}')", null);

            Microsoft.SharePoint.SPException error = Assert.Throws<Microsoft.SharePoint.SPException>(() => executor.Execute());
            Assert.Contains(named, error.Message);
        }

        [Fact]
        public void BatchesOfNamesOverTheQueryLimitStillEnd()
        {
            // a limit shorter than one name: every query carries one name
            ChartView view = ProfileView(ChartType.Person, "CONTOSO\\ceo");
            view.SearchQueryLimit = 10;
            // The third argument is null, unlike the DefaultQualifier in
            // OrganisationDiagramFromProfilesLeavesHiddenPeopleOut, so dev2, which is hidden
            // there, appears under cto here. The test passes only if every name is still queried
            // and the batching comes to an end.
            Diagram diagram = new Diagram(view, null, null);

            Assert.Equal("ceo(hr1(hr2) cto(dev2 dev1))", Shape(diagram.TreeCollection));
        }
    }
}
