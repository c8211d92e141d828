/*
 * Drives the CysaVik web part the way its page does. Part loads a fresh farm, makes a request with
 * the given query string current, and adds a part with id wp1 to a page over that request. Tests
 * then raise client callbacks and read the HTML they return, run a search over the view's data, or
 * call the part's non-public tree and menu builders through reflection.
 */
using System.Data;
using System.Linq;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.WebControls;
using BraleTo.SharePoint.CysaVik;
using BraleTo.SharePoint.CysaVik.Common;
using BraleTo.SharePoint.CysaVik.ListView;
using BraleTo.SharePoint.CysaVik.WebParts;
using Microsoft.SharePoint;
using Xunit;

namespace CysaVikUI.Tests
{
    /// <summary>The chart the web part draws by client callback once its licence check has passed.</summary>
    public class DiagramTests
    {
        private static CysaVik Part(string query)
        {
            Farm.Load();
            // The query names view 1, the view that SearchFindsPeopleByName also loads by id from
            // the part's view list.
            Farm.Request("default.aspx", query);
            CysaVik part = new CysaVik { ID = Farm.WebPartId };
            Farm.Page().Controls.Add(part);
            return part;
        }

        [Fact]
        public void DiagramCallbackDrawsTheViewsPeople()
        {
            CysaVik part = Part("viewid=1");

            // This callback argument draws the view's diagram, and the result must name ceo, cto
            // and hr1.
            part.RaiseCallbackEvent("0|1||0|False");
            string html = part.GetCallbackResult();

            Assert.Contains("Carol Chief", html);
            Assert.Contains("Tom Tech", html);
            Assert.Contains("Harry Human", html);
        }
    

        [Fact]
        public void ExpandingANodeDrawsItsReports()
        {
            CysaVik part = Part("viewid=1");

            // This argument names cto's account, and the result holds only cto's reports: Dana Dev
            // is there, but hr1's name is not.
            part.RaiseCallbackEvent("1|1_2|CONTOSO\\cto|1|False");
            string html = part.GetCallbackResult();

            Assert.Contains("Dana Dev", html);
            Assert.DoesNotContain("Harry Human", html);
        }

        [Fact]
        public void SearchFindsPeopleByName()
        {
            Part("viewid=1");
            // EnsureList makes sure the manage-people list exists on the site's root web before
            // the search runs.
            Utilities.EnsureList(Constants.ManagePeopleListName, "CysaVikManagePeopleList", SPContext.Current.Site.RootWeb);
            ChartView view = new ChartView(1, Utilities.Get1OrgChartViewListName(Farm.WebPartId));

            DataTable found = new SearchProcessorFactory().GenerateListView(view, "Dana", new DefaultQualifier(view.DataSource)).GetSearchData();

            Assert.Equal(1, found.Rows.Count);
            Assert.Equal("CONTOSO\\dev1", found.Rows[0]["AccountName"]);
        }
    

        /// <summary>The people tree fills a node's reports on demand.</summary>
        [Fact]
        public void TreeNodeIsFilledWithItsReports()
        {
            CysaVik part = Part("viewid=1");
            // Child controls are built first, through Control's protected EnsureChildControls, as
            // the page lifecycle would do before the private tree builder is called.
            typeof(Control).GetMethod("EnsureChildControls", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(part, null);

            TreeNodeCollection nodes = (TreeNodeCollection)typeof(CysaVik).GetMethod("ConstructSelectedNodeTree", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(part, new object[] { "CONTOSO\\ceo" });

            // The values are sorted, so only the set of ceo's reports is compared.
            Assert.Equal(new[] { "CONTOSO\\cto", "CONTOSO\\hr1" }, nodes.Cast<TreeNode>().Select(n => n.Value).OrderBy(v => v).ToArray());
        }
    

        /// <summary>The settings menu's links carry the page address encoded, so its own query stays its own.</summary>
        [Fact]
        public void SettingsMenuLinksCarryTheEncodedPageAddress()
        {
            CysaVik part = Part("viewid=1");
            Control menu = (Control)typeof(CysaVik).GetMethod("CreateLeftMenuSettings", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(part, new object[] { "tbl" });
            // The menu is added under the part, which sits on the page, before it is rendered; in
            // the rendered HTML the & between parameters appears as &amp;.
            part.Controls.Add(menu);

            System.IO.StringWriter html = new System.IO.StringWriter();
            menu.RenderControl(new HtmlTextWriter(html));

            Assert.Contains("CCExportViews.aspx?Source=http%3A%2F%2F127.0.0.1%3A8090%2Fdefault.aspx&amp;wpid=wp1", html.ToString());
            Assert.Contains("CCManagePeople.aspx?source=", html.ToString());
        }
    }
}
