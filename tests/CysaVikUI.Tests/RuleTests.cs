using System;
using System.Collections.Generic;
using System.Data;
using BraleTo.SharePoint.CysaVik;
using BraleTo.SharePoint.CysaVik.Common;
using BraleTo.SharePoint.CysaVik.WebParts;
using Microsoft.SharePoint;
using Xunit;

namespace CysaVikUI.Tests
{
    public class RuleTests
    {
        /// <summary>The warning-users setting is split the same way on first render and on expand.</summary>
        [Fact]
        public void ExcludedNamesAreTrimmedAndEmptiesDropped()
        {
            List<string> names = Utilities.ExcludeNameArray("CONTOSO\\ceo, CONTOSO\\cto,");

            Assert.Equal(new[] { "CONTOSO\\ceo", "CONTOSO\\cto" }, names);
        }

        /// <summary>Without the IE version in the registry the save-as-image item is left out, not an error.</summary>
        [Fact]
        public void NoInternetExplorerKeyMeansNoImageMenu()
        {
            Farm.Load();
            Assert.False(RegistryOperations.IsRequiredIEVersion());
        }

        private static DataTable Rules()
        {
            return PeopleManager.GetManagePeopleUserProfile(UserDataSource.UserProfile);
        }

        /// <summary>An account already hidden is skipped without shifting the next account onto its rule.</summary>
        [Fact]
        public void EachHiddenAccountKeepsItsOwnRule()
        {
            Farm.Load();
            Utilities.EnsureList(Constants.ManagePeopleListName, "CysaVikManagePeopleList", SPContext.Current.Site.RootWeb);

            PeopleManager.AddListItems(new List<string> { "contoso\\dev1" }, (int)UserDataSource.UserProfile);
            PeopleManager.AddListItems(new List<string> { "contoso\\dev1", "contoso\\hr1" }, (int)UserDataSource.UserProfile);

            DataTable rules = Rules();
            Assert.Equal(2, rules.Rows.Count);
            foreach (DataRow row in rules.Rows)
            {
                Assert.EndsWith(Convert.ToString(row["AccountDisplayName"]), Convert.ToString(row["PolishCondition"]));
            }
        }

        /// <summary>A filter rule given twice is stored once, and it hides whom it matches.</summary>
        [Fact]
        public void FilterRuleIsStoredOnceAndHides()
        {
            Farm.Load();
            Utilities.EnsureList(Constants.ManagePeopleListName, "CysaVikManagePeopleList", SPContext.Current.Site.RootWeb);
            string rule = "&eq;&nbsp;&var;&String;department&nbsp;&String;HR";

            PeopleManager.AddListItems(rule, (int)UserDataSource.UserProfile);
            PeopleManager.AddListItems(rule, (int)UserDataSource.UserProfile);

            Assert.Equal(1, Rules().Rows.Count);
            Assert.DoesNotContain("CONTOSO\\hr1", new BraleTo.SharePoint.CysaVik.Service.CysaVikData().GetInitialData(1, Farm.WebPartId));
        }

        /// <summary>A name link (?email=) opens that person's chart in the direct-person view.</summary>
        [Fact]
        public void DirectPersonLinkDrawsThatPersonsChart()
        {
            Farm.Load();
            ChartView.AddDirectPersonViews(Utilities.Get1OrgChartViewListName(Farm.WebPartId));
            Farm.Request("default.aspx", "email=cto@contoso.test&Source=0");
            CysaVik part = new CysaVik { ID = Farm.WebPartId };
            Farm.Page().Controls.Add(part);

            part.RaiseCallbackEvent("0|1||0|False");
            string html = part.GetCallbackResult();

            Assert.Contains("Tom Tech", html);
            Assert.Contains("Dana Dev", html);
            Assert.DoesNotContain("Harry Human", html);
        }
    }
}
