/*
 * Renders people cards for charts built from saved views, taking people from the list and from
 * profiles, and checks the width-unit helpers the cards use.
 */
using System.Linq;
using Microsoft.SharePoint;
using OrgChart_BOL;
using OrgChart_DAL.Enumeration;
using Xunit;

namespace OrgChart.Tests
{
    public class PeopleCardTests : FarmTest
    {
        [Fact]
        public void CardOfAPersonFromTheListShowsNameAndFields()
        {
            // The test expects the first root of the IT department chart to be Tom, the cto, who
            // manages the other IT people.
            View view = SaveView("IT", OrgChartType.Department, "IT", UserDataSource.List, fields: "PreferredName~Department~JobTitle");
            Chart chart = Chart.GetChart(view, "none", WebPartId, new CacheConfiguration(), Url);

            string html = new PeopleCard(chart.RootNodes[0], 1, view, WebPartId).GetPeopleCardHtml(true);

            Assert.Contains("Tom Tech", html);
            Assert.Contains("Job of Tom", html);
            Assert.Contains("IT", html);
        }

        [Fact]
        public void CardOfAPersonWithoutAPreferredNameShowsTheirFullName()
        {
            // SPContext.Current works through the HttpContext the farm set up; the edit goes
            // straight into the list before the chart reads it.
            SPListItem tom = SPContext.Current.Web.Lists["1OrgChartUserInfoList"].Items.Cast<SPListItem>().Single(i => (string)i["AccountName"] == @"CONTOSO\cto");
            tom["PreferredName"] = "";
            tom.Update();
            // With PreferredName blank, the card has to fall back to first and last name.
            View view = SaveView("IT", OrgChartType.Department, "IT", UserDataSource.List, fields: "PreferredName~FirstName~LastName");
            Chart chart = Chart.GetChart(view, "none", WebPartId, new CacheConfiguration(), Url);

            string html = new PeopleCard(chart.RootNodes[0], 1, view, WebPartId).GetPeopleCardHtml(true);

            Assert.Contains("Tom Tech", html);
        }

        [Fact]
        public void CardOfAProfileShowsFieldsThatNobodyHasFilledIn()
        {
            // An Employee view whose value is an account, read from profiles; no profile has
            // WorkPhone.
            View view = SaveView("Tom", OrgChartType.Employee, @"CONTOSO\cto", UserDataSource.UserProfile, fields: "JobTitle~WorkPhone");
            Chart chart = Chart.GetChart(view, "none", WebPartId, new CacheConfiguration(), Url);

            string html = new PeopleCard(chart.RootNodes[0], 1, view, WebPartId).GetPeopleCardHtml(false);

            // The empty WorkPhone must not stop the card from rendering the fields that have
            // values.
            Assert.Contains("Job of Tom", html);
        }

        [Fact]
        public void WidthUnitsConvertToTheirShortNames()
        {
            Assert.Equal("px", PeopleCard.GetShortWidthUnit(WidthUnits.Pixels).ToLowerInvariant());
            // CM's short name must be one that Unit parsing reads as centimetres.
            Assert.Equal(System.Web.UI.WebControls.UnitType.Cm, PeopleCard.MakeWidthUnit(5, PeopleCard.GetShortWidthUnit(WidthUnits.CM)).Type);
        }
    }
}
