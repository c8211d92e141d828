/*
 * Saves, updates, lists and deletes views in the web part's view list, checking the default-view
 * and audience rules along the way.
 */
using System.Linq;
using OrgChart_BOL;
using OrgChart_DAL.Enumeration;
using Xunit;

namespace OrgChart.Tests
{
    public class ViewTests : FarmTest
    {
        [Fact]
        public void ViewsAreCreatedUpdatedAndDeleted()
        {
            View first = SaveView("First", OrgChartType.ManagerHierarchy, "", UserDataSource.List, true);
            View second = SaveView("Second", OrgChartType.Department, "IT", UserDataSource.List, true);

            // Saving Second as default took the default flag off First.
            Assert.False(new View(first.ViewId, ViewList).DefaultView);
            Assert.Equal("Second", View.GetDefaultView(ViewList).ViewName);

            // Passing First's id updates that item instead of adding one, so the id is kept and
            // the count stays at 2.
            View renamed = View.CreateView(first.ViewId.ToString(), "Renamed", false, OrgChartType.Employee, @"CONTOSO\cto", 2, true, false,
                AudienceType.Public, PictureAllignment.Right, "Department~JobTitle", @"CONTOSO\ceo", ViewList, true, 5, "CM", 0, UserDataSource.List, false);
            View read = new View(first.ViewId, ViewList);
            Assert.Equal(first.ViewId, renamed.ViewId);
            Assert.Equal("Renamed", read.ViewName);
            Assert.Equal(OrgChartType.Employee, read.OrgChartType);
            // The unit saved as "CM" reads back as WidthUnits.CM.
            Assert.Equal(WidthUnits.CM, read.PeopleCardWidthUnit);
            Assert.Equal(PictureAllignment.Right, read.ImageAllignment);
            // The fields string is split on ~ into field names, in order.
            Assert.Equal(new[] { "Department", "JobTitle" }, read.UserProfileItems.ToFieldNameList().ToArray());
            Assert.Equal(2, View.GetViewListItemCount(ViewList));

            View.DeleteView(second.ViewId.ToString(), ViewList);
            Assert.Equal(1, View.GetViewListItemCount(ViewList));
            // With the only default deleted, GetDefaultView returns a view with id -1 rather than
            // null.
            Assert.Equal(-1, View.GetDefaultView(ViewList).ViewId);
        }

        [Fact]
        public void MenuShowsPublicViewsAndTheUsersOwnPrivateViews()
        {
            SaveView("Public", OrgChartType.ManagerHierarchy, "", UserDataSource.List);
            SaveView("Mine", OrgChartType.ManagerHierarchy, "", UserDataSource.List, audience: AudienceType.Private, creator: @"CONTOSO\cto");
            SaveView("Theirs", OrgChartType.ManagerHierarchy, "", UserDataSource.List, audience: AudienceType.Private, creator: @"CONTOSO\hr1");

            // cto sees the public view and his own private one, but not hr1's private view.
            Assert.Equal(new[] { "Mine", "Public" }, View.GetAllViewsForMenu(@"CONTOSO\cto", ViewList).Select(v => v.ViewName).ToArray());
            // A private name counts as taken only for its creator, so ceo may reuse "Mine".
            Assert.True(View.CheckForDuplicateViewName("Mine", @"CONTOSO\cto", ViewList));
            Assert.False(View.CheckForDuplicateViewName("Mine", @"CONTOSO\ceo", ViewList));
        }
    }
}
