/*
 * Tests that drive the CysaVik part, its chart views, data services, people and field rules,
 * profile synchronisation and department picker against the loaded farm, then check the HTML, XML,
 * CSV or list items each produces. Every test calls Farm.Load before it touches lists, services or
 * controls. Controls are added to Farm.Page() and built by forcing EnsureChildControls through
 * reflection, so they can be rendered or have private handlers invoked without a full page
 * lifecycle. Views are read and written in the list whose name is derived from Farm.WebPartId, the
 * same ID the services are queried with.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Web.UI;
using BraleTo.SharePoint.CysaVik;
using BraleTo.SharePoint.CysaVik.Common;
using BraleTo.SharePoint.CysaVik.Controls;
using BraleTo.SharePoint.CysaVik.Service;
using BraleTo.SharePoint.CysaVik.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Xunit;

namespace CysaVikUI.Tests
{
    /// <summary>The jobs of the CysaVik part, its pages and services, each through the calls they make.</summary>
    public class JobTests
    {
        /// <summary>
        /// Deriving the list name from Farm.WebPartId keeps the views created here in the list that
        /// GetInitialData reads when it is given the same part ID.
        /// </summary>
        private static string ViewList { get { return Utilities.Get1OrgChartViewListName(Farm.WebPartId); } }

        private static void EnsureChildControls(Control control)
        {
            // EnsureChildControls is protected on Control, so it is reached by reflection with
            // non-public instance binding; it runs CreateChildControls so rendering and private
            // fields see the built children.
            typeof(Control).GetMethod("EnsureChildControls", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, null);
        }

        private static string Rendered(Control control)
        {
            using (StringWriter writer = new StringWriter())
            {
                // RenderControl writes the control's whole HTML through an HtmlTextWriter into the
                // StringWriter, and that text is what the assertions search.
                control.RenderControl(new HtmlTextWriter(writer));
                return writer.ToString();
            }
        }

        [Fact]
        public void PartShowsOnlyItsLicenceMessage()
        {
            Farm.Load();
            // The request carries viewid=1, the view that the other tests also read by id 1.
            Farm.Request("default.aspx", "viewid=1");
            CysaVik part = new CysaVik { ID = Farm.WebPartId };
            Farm.Page().Controls.Add(part);
            // Children must exist before rendering, otherwise RenderControl would draw the part
            // without its frame or message row.
            EnsureChildControls(part);

            string html = Rendered(part);

            // the licence manager refuses: the part keeps its frame and message row, and draws no chart
            Assert.Contains("cc-oc-mainTable", html);
            Assert.DoesNotContain("_DiagramCell", html);
            Assert.DoesNotContain("ViewMenuLeftActions", html);
        }

        [Fact]
        public void ViewIsCreatedChangedAndDeleted()
        {
            Farm.Load();
            // A null first argument creates a new view and returns its id; the later call passes
            // that id back as a string to change the same view.
            int id = ChartView.CreateView(null, "IT", false, ChartType.Department, "IT", null, 3, false, true, false,
                Audience.Public, Alignment.None, "preferredname~jobtitle", "CONTOSO\\ceo", ViewList, false, 200,
                WidthUnits.Pixels.ToString(), 0, UserDataSource.UserProfile, null, false, ApplicationLinkType.DataSource, ViewType.Normal);
            // Only the name differs from the first call ("IT" to "IT department"), so the
            // assertion below shows the update replaced the stored name instead of adding a second
            // view.
            ChartView.CreateView(id.ToString(), "IT department", false, ChartType.Department, "IT", null, 3, false, true, false,
                Audience.Public, Alignment.None, "preferredname~jobtitle", "CONTOSO\\ceo", ViewList, false, 200,
                WidthUnits.Pixels.ToString(), 0, UserDataSource.UserProfile, null, false, ApplicationLinkType.DataSource, ViewType.Normal);

            Assert.Equal("IT department", new ChartView(id, ViewList).ViewName);
            // The changed view still serves data: its initial XML includes CONTOSO\dev1.
            Assert.Contains("CONTOSO\\dev1", new CysaVikData().GetInitialData(id, Farm.WebPartId));

            ChartView.DeleteView(id, ViewList);
            // After deletion a ChartView built for the same id reports IsViewExists false instead
            // of throwing.
            Assert.False(new ChartView(id, ViewList).IsViewExists);
        }

        [Fact]
        public void ServicesReturnTheUsersXml()
        {
            Farm.Load();

            string initial = new CysaVikData().GetInitialData(1, Farm.WebPartId);
            string all = new CysaVikUsers().GetAllData(1, Farm.WebPartId);
            // Child data for CONTOSO\cto holds dev1 but not hr1, so only the people under the
            // given account come back.
            string children = new CysaVikData().GetChildData(1, "CONTOSO\\cto", Farm.WebPartId);

            Assert.Contains("AccountName=\"CONTOSO\\hr1\"", initial);
            Assert.Contains("AccountName=\"CONTOSO\\dev1\"", all);
            Assert.Contains("AccountName=\"CONTOSO\\dev1\"", children);
            Assert.DoesNotContain("CONTOSO\\hr1", children);
        }

        [Fact]
        public void CsvExportListsTheViewsPeople()
        {
            Farm.Load();
            ChartView view = new ChartView(1, ViewList);

            // The Diagram is built with a null second argument and a DefaultQualifier over the
            // view's own data source, and its tree is written as CSV.
            string csv = new Diagram(view, null, new DefaultQualifier(view.DataSource)).TreeCollection.ToCsv(view, 3);

            // Splitting on Environment.NewLine with RemoveEmptyEntries drops a trailing blank
            // line, so lines[0] is the header.
            string[] lines = csv.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            Assert.StartsWith("AccountName,Manager", lines[0]);
            // Ordinal comparison matches the row as written: account, manager, then preferred
            // name.
            Assert.Contains(lines, l => l.StartsWith("CONTOSO\\dev1,CONTOSO\\cto,Dana Dev", StringComparison.Ordinal));
        }

        [Fact]
        public void HiddenPeopleLeaveTheChartAndComeBack()
        {
            Farm.Load();
            // The manage-people list must exist in the root web before a rule can be stored in it.
            Utilities.EnsureList(Constants.ManagePeopleListName, "CysaVikManagePeopleList", SPContext.Current.Site.RootWeb);

            // The rule is added in lower case, yet it hides CONTOSO\dev1 in the data below.
            PeopleManager.AddListItems(new List<string> { "contoso\\dev1" }, (int)UserDataSource.UserProfile);
            string hidden = new CysaVikData().GetInitialData(1, Farm.WebPartId);
            DataTable rules = PeopleManager.GetManagePeopleUserProfile(UserDataSource.UserProfile);
            // The first row's ID is taken as the rule just added; deleting it must bring the
            // person back into the initial data.
            PeopleManager.DeleteListItems(new List<int> { Convert.ToInt32(rules.Rows[0]["ID"]) }, (int)UserDataSource.UserProfile);

            Assert.DoesNotContain("CONTOSO\\dev1", hidden);
            Assert.Contains("CONTOSO\\dev1", new CysaVikData().GetInitialData(1, Farm.WebPartId));
        }

        [Fact]
        public void RestrictedFieldsAreStoredForTheGroup()
        {
            Farm.Load();
            SPWeb root = SPContext.Current.Site.RootWeb;
            Utilities.EnsureList(Constants.FieldManagementListName, "CysaVikFieldManagementList", root);

            // Field names are passed "~"-joined and stored for the Home Members group under the
            // user-profile source.
            FieldManager.AddFields("workemail~department", root.Groups["Home Members"], UserDataSource.UserProfile);

            // ReadFields returns them split and in the order given, looked up by group name and
            // the list's full URL built from the root web URL and its root folder.
            Assert.Equal(new List<string> { "workemail", "department" },
                FieldManager.ReadFields(UserDataSource.UserProfile, "Home Members", root.Url + "/" + root.Lists[Constants.FieldManagementListName].RootFolder.Url));
        }

        [Fact]
        public void SynchronisingCopiesTheProfilesIntoTheList()
        {
            Farm.Load();
            SynchProfiles part = new SynchProfiles { ID = "synch" };
            Farm.Page().Controls.Add(part);
            EnsureChildControls(part);
            ((System.Web.UI.WebControls.TextBox)typeof(SynchProfiles).GetField("txtRootNode", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(part)).Text = "CONTOSO\\ceo";

            // btnStart_Click is private, so it is invoked by reflection with the part as sender,
            // after the root node text box has been set to CONTOSO\ceo.
            typeof(SynchProfiles).GetMethod("btnStart_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(part, new object[] { part, EventArgs.Empty });

            // Synchronising writes one item per profile into the chart user-info list of the
            // current web, read back by preferred name.
            SPList list = SPContext.Current.Web.Lists[Constants.ChartUserInfoListName];
            List<string> names = new List<string>();
            foreach (SPListItem item in list.Items) names.Add(Convert.ToString(item[Constants.PropertyNamePreferredName]));
            Assert.Contains("Dana Dev", names);
            Assert.Contains("Harry Human", names);
        }

        [Fact]
        public void TypedDepartmentResolves()
        {
            Farm.Load();
            CustomEntityEditor picker = new CustomEntityEditor { DataSource = UserDataSource.UserProfile };

            // A typed department key that exists resolves; an unknown one neither resolves nor
            // offers alternatives.
            Assert.True(picker.ValidateEntity(new PickerEntity { Key = "IT" }).IsResolved);
            PickerEntity unknown = picker.ValidateEntity(new PickerEntity { Key = "Sales" });
            Assert.False(unknown.IsResolved);
            Assert.Empty(unknown.MultipleMatches);
        }
    }
}
