/*
 * Provides a web part that copies an organization tree of user profiles into a SharePoint list.
 * The user enters a root account and a level count. On click, a chart view is built from them, a
 * diagram produces the profile tree, and the root and every descendant are written as new list
 * items while they are counted. Existing entries are not checked, so running it twice adds
 * duplicates. Success and failure are both reported through a startup alert script.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using BraleTo.SharePoint.CysaVik.Common;

namespace BraleTo.SharePoint.CysaVik.WebParts
{
    public class SynchProfiles : Microsoft.SharePoint.WebPartPages.WebPart
    {
		private System.Web.UI.WebControls.Button btnStart ;
        private System.Web.UI.WebControls.TextBox txtRootNode ;
        private System.Web.UI.WebControls.TextBox txtLevels;

        /// <summary>
        /// Controls are created here but drawn by hand in Render, so their layout comes only from
        /// the strings written there. The level box defaults to 3.
        /// </summary>
        protected override void CreateChildControls()
        {
            this.txtRootNode = new System.Web.UI.WebControls.TextBox();
            this.txtLevels = new System.Web.UI.WebControls.TextBox();
            this.txtLevels.Text = "3";
            this.btnStart = new System.Web.UI.WebControls.Button();
            this.btnStart.Text = "Start";
            // The handler is attached each time the controls are created, so the click is raised
            // on postback.
            this.btnStart.Click += new System.EventHandler(this.btnStart_Click);

            this.Controls.Add(txtRootNode);
            this.Controls.Add(txtLevels);
            this.Controls.Add(btnStart);

        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("This web part synchronizes the user profile properties to CysaVik User Information List" + 
                "<BR />Note: Make sure that the CysaVikUserInfoList is cleared before synchronizing. Otherwise, multiple entries could be added for an account.<BR /><BR />");
            writer.Write("Root Account Name: ");
            this.txtRootNode.RenderControl(writer);
            writer.Write("<BR />Number of levels: ");
            this.txtLevels.RenderControl(writer);
            writer.Write("<BR /><BR />");

            this.btnStart.RenderControl(writer);
        }

        protected void btnStart_Click(object sender, System.EventArgs e)
        {
            try
            {
                DateTime startTime = DateTime.Now;
                ChartView view = new ChartView(true);
                // The root text box value is used both as the chart type value and as the root
                // account name.
                view.OrgChartTypeValue = txtRootNode.Text;
                view.RootAccountName = txtRootNode.Text;
                view.DiagramDepth = Utilities.ConvertStringToInt(this.txtLevels.Text);
                // The one level count sets both the diagram depth and the tree depth.
                view.TreeDepth = Utilities.ConvertStringToInt(this.txtLevels.Text);

                Diagram ChartDiagram = new Diagram(view, null, new DefaultQualifier(view.DataSource));

                FieldCollection fieldCollection = FieldCollection.CreateFieldCollectionFromPropertyNameList(Constants.PropertyNamePreferredName + "," +
                        Constants.PropertyNameDepartment + "," + Constants.PropertyNameJobTitle, 
                    ",", "@#$Escape$#@", UserDataSource.UserProfile, view.UserInfoListUrl);

                // Each top-level node in this collection starts one recursive count-and-save pass.
                ProfileNodeCollection nodeCollection = ChartDiagram.TreeCollection;

                DateTime endTime = DateTime.Now;
                TimeSpan diff = endTime.Subtract(startTime);

                int count = 0;
                foreach (ProfileNode node in nodeCollection)
                {
                    // FindCount runs before the node's own item is added, so descendants are
                    // written before their parent. The count includes the node itself.
                    count += FindCount(node);
                    AddListItem(node);
                }
                // The count is joined into the script as a number, so 5 gives alert(5 + '
                // record(s) added successfully.').
                Page.ClientScript.RegisterStartupScript(GetType(), "Success", 
                    "alert(" + count + " + ' record(s) added successfully.');", true);
            }
            catch (Exception ex)
            {
                // The message is escaped for a single-quoted JavaScript string. Backslashes are
                // escaped first so the backslashes added for quotes and line breaks are not
                // doubled.
                Page.ClientScript.RegisterStartupScript(GetType(), "Success", "alert('Error occurred. \\n\\nDetails:\\n" + ex.Message.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n") + "');", true);
            }
        }

        private void AddListItem(ProfileNode node)
        {


            SPWeb site = SPContext.Current.Web;
            // Lets SharePoint accept item writes that its request validation would otherwise
            // refuse.
            site.AllowUnsafeUpdates = true;

            // The list is looked up by title on every call; the indexer throws if no list has that
            // title, and the click handler's catch reports it.
            SPList dataList = site.Lists[Constants.ChartUserInfoListName];
            SPListItem item = dataList.Items.Add();


            item["AccountName"] = node.AccountName;
            item[Constants.PropertyNameDepartment] = node.FieldValues[Constants.PropertyNameDepartment];
            item[Constants.PropertyNameFirstName] = node.FieldValues[Constants.PropertyNameFirstName];
            item[Constants.PropertyNameJobTitle] = node.FieldValues[Constants.PropertyNameJobTitle];
            // LastName and PublicUrl use literal column names, and PublicUrl takes the profile's
            // path value.
            item["LastName"] = node.FieldValues["LastName"];
            // The manager comes from the node's own property, not from its field values.
            item[Constants.PropertyNameManager] = node.Manager;
            item[Constants.PropertyNameOffice] = node.FieldValues[Constants.PropertyNameOffice];
            item["PublicUrl"] = node.FieldValues[Constants.PropertyNamePath];
            item[Constants.PropertyNamePictureUrl] = node.FieldValues[Constants.PropertyNamePictureUrl];
            item[Constants.PropertyNamePreferredName] = node.FieldValues[Constants.PropertyNamePreferredName];
            item[Constants.PropertyNameWorkEmail] = node.FieldValues[Constants.PropertyNameWorkEmail];
            item[Constants.PropertyNameWorkPhone] = node.FieldValues[Constants.PropertyNameWorkPhone];

            // Update on the item commits the new row, then the list itself is updated as well.
            item.Update(); dataList.Update();
        }

        /// <summary>
        /// Returns the size of the subtree rooted at node and adds a list item for every descendant
        /// but not for node itself. For example, a node with two reports that have none returns 3
        /// and adds two items.
        /// </summary>
        private int FindCount(ProfileNode node)
        {
            int count = 1;
            // A node without reports has no subordinate collection.
            if (node.Subordinates == null)
            {
                return count;
            }
            foreach (ProfileNode child in node.Subordinates)
            {
                count += FindCount(child);
                AddListItem(child);
            }
            return count;
        }
    }
}
