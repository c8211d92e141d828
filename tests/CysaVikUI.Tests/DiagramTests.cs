using System.Data;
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
            Farm.Request("default.aspx", query);
            CysaVik part = new CysaVik { ID = Farm.WebPartId };
            Farm.Page().Controls.Add(part);
            return part;
        }

        [Fact]
        public void DiagramCallbackDrawsTheViewsPeople()
        {
            CysaVik part = Part("viewid=1");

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

            part.RaiseCallbackEvent("1|1_2|CONTOSO\\cto|1|False");
            string html = part.GetCallbackResult();

            Assert.Contains("Dana Dev", html);
            Assert.DoesNotContain("Harry Human", html);
        }

        [Fact]
        public void SearchFindsPeopleByName()
        {
            Part("viewid=1");
            Utilities.EnsureList(Constants.ManagePeopleListName, "CysaVikManagePeopleList", SPContext.Current.Site.RootWeb);
            ChartView view = new ChartView(1, Utilities.Get1OrgChartViewListName(Farm.WebPartId));

            DataTable found = new SearchProcessorFactory().GenerateListView(view, "Dana", new DefaultQualifier(view.DataSource)).GetSearchData();

            Assert.Equal(1, found.Rows.Count);
            Assert.Equal("CONTOSO\\dev1", found.Rows[0]["AccountName"]);
        }
    }
}
