/*
 * Runs CCManageFields through PageRequest as a real page request: a subclass creates the page's
 * controls and wires its button handlers as the markup would, and the grid's template column gets
 * a checkbox per row. The test then chains postbacks, each built from the previous response: a
 * first render, Edit on one checked row, Add to save the form back over it, and Delete on the
 * other checked row, then reads the one list item left.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.UI;
using System.Web.UI.WebControls;
using BraleTo.SharePoint.CysaVik;
using BraleTo.SharePoint.CysaVik.Common;
using BraleTo.SharePoint.CysaVik.Pages;
using Microsoft.SharePoint;
using Webpart.Tests;
using Xunit;

namespace CysaVikUI.Tests
{
    /// <summary>CCManageFields run through ASP.NET, its controls made as its markup makes them.</summary>
    public class ManageFieldsTests
    {
        private const string Path = "_layouts/CysaVik/Pages/CCManageFields.aspx";

        /// <summary>
        /// The subclass is also the ITemplate for the grid's template column, so each row gets the
        /// checkbox the handlers look for.
        /// </summary>
        private class ManageFieldsPage : CCManageFields, ITemplate
        {
            protected override void FrameworkInitialize()
            {
                base.FrameworkInitialize();
                // Event validation is off because the posted values are composed by the test
                // rather than produced by the rendered controls.
                EnableEventValidation = false;
                PageRequest.MakeControls(this);
                rblDataSource.Items.Add("UserProfile");
                rblDataSource.Items.Add("SharePointList");
                gvManageFields.AutoGenerateColumns = false;
                // DataKeyNames ID gives each grid row its list item's ID key alongside its
                // checkbox.
                gvManageFields.DataKeyNames = new[] { "ID" };
                gvManageFields.Columns.Add(new TemplateField { ItemTemplate = this });
                btnAddRestrictedFields.Click += btnAddRestrictedFields_Click;
                btnEdit.Click += btnEdit_Click;
                btnDeleteFieldsTop.Click += btnDelete_Click;
            }

            public void InstantiateIn(Control container)
            {
                container.Controls.Add(new CheckBox { ID = "chkColumn" });
            }
        }

        /// <summary>Edit loads a checked row into the form, which saves back over it; Delete removes the other checked row.</summary>
        [Fact]
        public void EditsOneCheckedRowAndDeletesTheOther()
        {
            Farm.Load();
            SPWeb root = SPContext.Current.Site.RootWeb;
            Utilities.EnsureList(Constants.FieldManagementListName, "CysaVikFieldManagementList", root);
            FieldManager.AddFields("WorkEmail", root.Groups["Home Members"], UserDataSource.UserProfile);
            FieldManager.AddFields("Department", root.Groups["Home Members"], UserDataSource.SharePointList);
            Response page = PageRequest.Run(new ManageFieldsPage(), Path, "", null);
            // The rendered checkbox names are collected in row order; WorkEmail was added first,
            // so checks[0] is its row.
            string[] checks = Regex.Matches(page.Html, "name=\"([^\"]*chkColumn)\"").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();

            // Checking the first row and posting Edit loads WorkEmail into the display list, as
            // the next assertion checks.
            page = PageRequest.Run(new ManageFieldsPage(), Path, "", PageRequest.PostBack(page, checks[0], "on", "btnEdit", "Edit"));
            Assert.Matches("id=\"lstbxDisplayDestination\">\\s*<option value=\"WorkEmail\">", page.Html);
            // Add posts the group, data source and "~"-joined columns; after Edit this saves over
            // the WorkEmail row instead of adding one.
            page = PageRequest.Run(new ManageFieldsPage(), Path, "", PageRequest.PostBack(page, "ppRestrictedFields", "Home Members",
                "rblDataSource", "UserProfile", "hdnSelectedColumns", "WorkEmail~JobTitle", "btnAddRestrictedFields", "Add"));
            // Deleting the second row, the Department rule, must leave exactly the edited item.
            PageRequest.Run(new ManageFieldsPage(), Path, "", PageRequest.PostBack(page, checks[1], "on", "btnDeleteFieldsTop", "Delete"));

            SPListItemCollection items = root.Lists[Constants.FieldManagementListName].Items;
            Assert.Equal("WorkEmail~JobTitle", Convert.ToString(Assert.Single(items.Cast<SPListItem>())["RestrictedFields"]));
        }
    }
}
