/*
 * Builds org charts through Chart.GetChart on farms set up by FarmTest, checking which accounts
 * end up as roots and as children. Each test saves a view of one chart type with its start value
 * and data source, either the user profiles or the list, then compares sorted account names.
 * ManagerLoopTests and SelfManagedTests pass their own rows, whose last field names each person's
 * manager as the expectations show. They check two people managing each other and a person
 * managing themself.
 */
using System.Linq;
using OrgChart_BOL;
using OrgChart_DAL;
using OrgChart_DAL.Constants;
using OrgChart_DAL.Enumeration;
using Xunit;
using View = OrgChart_BOL.View;

namespace OrgChart.Tests
{
    public class ChartTests : FarmTest
    {
        private static string[] Accounts(EmployeeNode[] nodes)
        {
            // Null children read as an empty array, and sorting makes the comparison independent
            // of the chart's order.
            return nodes == null ? new string[0] : nodes.Select(n => n.PropertyValues[ProfilePropertiesConstants.AccountName]).OrderBy(a => a).ToArray();
        }

        [Fact]
        public void ManagerChartFromProfilesLeavesOutHiddenPeople()
        {
            string hidden = GeneralConstants.Get1OrgChartHiddenUserListName(WebPartId, UserDataSource.UserProfile);
            // Hides dev1 in the profile-source hidden list, so cto's only remaining report is
            // dev2.
            EmployeeNode.UpdateHiddenUsers(@"CONTOSO\dev1", "", hidden);
            View view = SaveView("Everyone", OrgChartType.ManagerHierarchy, "", UserDataSource.UserProfile, true);

            Chart chart = Chart.GetChart(view, hidden, WebPartId, new CacheConfiguration(), Url);

            EmployeeNode ceo = Assert.Single(chart.RootNodes);
            Assert.Equal(@"CONTOSO\ceo", ceo.PropertyValues[ProfilePropertiesConstants.AccountName]);
            // Under the single root ceo stand cto and hr1, in sorted order.
            Assert.Equal(new[] { @"CONTOSO\cto", @"CONTOSO\hr1" }, Accounts(ceo.Children));
            EmployeeNode cto = ceo.Children.Single(c => c.PropertyValues[ProfilePropertiesConstants.AccountName] == @"CONTOSO\cto");
            Assert.Equal(new[] { @"CONTOSO\dev2" }, Accounts(cto.Children));
        }

        [Fact]
        public void DepartmentChartFromTheListStartsAtThePeopleWhoseManagerIsOutside()
        {
            // Department IT from the list: its roots are the IT people whose manager is outside
            // IT, here only cto.
            View view = SaveView("IT", OrgChartType.Department, "IT", UserDataSource.List);

            Chart chart = Chart.GetChart(view, GeneralConstants.Get1OrgChartHiddenUserListName(WebPartId, UserDataSource.List), WebPartId, new CacheConfiguration(), Url);

            EmployeeNode cto = Assert.Single(chart.RootNodes);
            Assert.Equal(@"CONTOSO\cto", cto.PropertyValues[ProfilePropertiesConstants.AccountName]);
            Assert.Equal(new[] { @"CONTOSO\dev1", @"CONTOSO\dev2" }, Accounts(cto.Children));
        }

        [Fact]
        public void PersonChartStartsAtThatPerson()
        {
            View view = SaveView("Tom", OrgChartType.Employee, @"CONTOSO\cto", UserDataSource.UserProfile);

            Chart chart = Chart.GetChart(view, "none", WebPartId, new CacheConfiguration(), Url);

            Assert.Equal(new[] { @"CONTOSO\cto" }, Accounts(chart.RootNodes));
            // With "none" as the hidden list name, both of cto's reports appear.
            Assert.Equal(2, chart.RootNodes[0].Children.Length);
        }

        [Fact]
        public void DepartmentWithNobodyGivesAnEmptyChart()
        {
            View view = SaveView("Sales", OrgChartType.Department, "Sales", UserDataSource.List);

            // A department nobody belongs to yields null RootNodes rather than an empty array.
            Assert.Null(Chart.GetChart(view, "none", WebPartId, new CacheConfiguration(), Url).RootNodes);
        }

        [Fact]
        public void CachedChartIsReusedUntilManagePeopleDropsIt()
        {
            View view = SaveView("Everyone", OrgChartType.ManagerHierarchy, "", UserDataSource.List, true);
            CacheConfiguration cache = new CacheConfiguration(true, false, CacheTimeUnit.Daily);

            Chart first = Chart.GetChart(view, "none", WebPartId, cache, Url);
            // Same reference: the second call returns the cached chart object.
            Assert.Same(first, Chart.GetChart(view, "none", WebPartId, cache, Url));

            // Dropping the entry for this view and web part makes the next call build a new chart.
            ChartCacheVariables.RemoveItemFromCache(view.ViewId, WebPartId);
            Assert.NotSame(first, Chart.GetChart(view, "none", WebPartId, cache, Url));
        }
    }

    public class ManagerLoopTests : FarmTest
    {
        public ManagerLoopTests() : base(new[]
        {
            new[] { @"CONTOSO\a", "Ann", "A", "IT", @"CONTOSO\b" },
            new[] { @"CONTOSO\b", "Bob", "B", "IT", @"CONTOSO\a" },
        })
        {
        }

        [Fact]
        public void ManagersReferringToEachOtherAreReported()
        {
            View person = SaveView("Ann", OrgChartType.Employee, @"CONTOSO\a", UserDataSource.UserProfile);
            View everyone = SaveView("All", OrgChartType.ManagerHierarchy, "", UserDataSource.UserProfile);

            // A person chart inside the loop throws RecursiveManagerReferenceException, while the
            // whole hierarchy reports the loop as ProfilesIOException.
            Assert.Throws<RecursiveManagerReferenceException>(() => Chart.GetChart(person, "none", WebPartId, new CacheConfiguration(), Url));
            Assert.Throws<ProfilesIOException>(() => Chart.GetChart(everyone, "none", WebPartId, new CacheConfiguration(), Url));
        }
    }

    public class SelfManagedTests : FarmTest
    {
        public SelfManagedTests() : base(new[]
        {
            new[] { @"CONTOSO\boss", "Bea", "Boss", "IT", @"CONTOSO\boss" },
            new[] { @"CONTOSO\dev", "Dan", "Dev", "IT", @"CONTOSO\boss" },
        })
        {
        }

        [Fact]
        public void HidingASelfManagedPersonPutsTheirReportsAtTheTop()
        {
            string hidden = GeneralConstants.Get1OrgChartHiddenUserListName(WebPartId, UserDataSource.UserProfile);
            // Hides the self-managed boss, so dev, whose manager is hidden, must become the only
            // root.
            EmployeeNode.UpdateHiddenUsers(@"CONTOSO\boss", "", hidden);
            View view = SaveView("Everyone", OrgChartType.ManagerHierarchy, "", UserDataSource.UserProfile, true);

            System.Web.HttpContext request = System.Web.HttpContext.Current;
            // GetChart runs on a task that first takes over the test's HttpContext.Current, so the
            // worker thread sees the context the test set up.
            System.Threading.Tasks.Task<Chart> chart = System.Threading.Tasks.Task.Run(() =>
            {
                System.Web.HttpContext.Current = request;
                return Chart.GetChart(view, hidden, WebPartId, new CacheConfiguration(), Url);
            });

            // A build that never finishes fails after 10 seconds instead of hanging the run.
            Assert.True(chart.Wait(10000), "the chart never finished");
            Assert.Equal(@"CONTOSO\dev", Assert.Single(chart.Result.RootNodes).PropertyValues[ProfilePropertiesConstants.AccountName]);
        }
    }
}
