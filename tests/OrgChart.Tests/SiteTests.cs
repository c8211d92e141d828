/*
 * Checks site rules that depend on the farm's users and groups, and the error logger.
 */
using System;
using System.IO;
using OrgChart_BOL;
using Xunit;

namespace OrgChart.Tests
{
    public class SiteTests : FarmTest
    {
        [Fact]
        public void GroupMembershipAndWebAdministration()
        {
            // Group names match without regard to case; the site admin ceo is not a member, nor is
            // an unknown account, and an empty group name matches nothing.
            Assert.True(EmployeeNode.IsCurrentUserInGroup(Url, @"CONTOSO\cto", "chart editors"));
            Assert.False(EmployeeNode.IsCurrentUserInGroup(Url, @"CONTOSO\ceo", "Chart Editors"));
            Assert.False(EmployeeNode.IsCurrentUserInGroup(Url, @"CONTOSO\nobody", "Chart Editors"));
            Assert.False(EmployeeNode.IsCurrentUserInGroup(Url, @"CONTOSO\cto", ""));

            Assert.True(EmployeeNode.IsAdministrator);
            // The administrator check follows the current-user variable; the next test's
            // constructor sets it back to ceo.
            Environment.SetEnvironmentVariable("SHAREPOINT_CURRENT_USER", @"CONTOSO\cto");
            Assert.False(EmployeeNode.IsAdministrator);
        }

        [Fact]
        public void ErrorsGoToTheLogAndTheirMessageBackToTheUser()
        {
            // The logger writes the exception to its log file and returns its message for display.
            string shown = Logger.Instance.LogError(new InvalidOperationException("list is locked"));

            Assert.Equal("list is locked", shown);
            Assert.Contains("list is locked", File.ReadAllText(OrgChart_DAL.Logger.LogFilePath));
        }
    }
}
