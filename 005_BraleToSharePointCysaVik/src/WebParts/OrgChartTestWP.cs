/*
 * Web part that builds a TreeView child control, creates a bottom-up query executor for a new
 * ChartView, and expands the tree down to its selected node; the populate handler does nothing,
 * and rendering writes only the tree.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using BraleTo.SharePoint.CysaVik.WebParts;


using System.Web.UI.WebControls;
using BraleTo.SharePoint.CysaVik.Data;
using BraleTo.SharePoint.CysaVik;
using BraleTo.SharePoint.CysaVik.Common;

namespace BraleTo.SharePoint.CysaVik.WebParts
{
    public class OrgChartTestWP : System.Web.UI.WebControls.WebParts.WebPart
    {
        TreeView testView;
        protected override void CreateChildControls()
        {
            testView = new TreeView();
            testView.TreeNodePopulate += new TreeNodeEventHandler(testView_TreeNodePopulate);
            this.Controls.Add(testView);

            TreeNode node = null;

            ChartView view = new ChartView();

            QueryExecutorBottomUp executor = QueryExecutorFactoryBottomUp.CreateQueryExecutor(view, "", null);
            executor.BaseUniqueLevelId = Utilities.ReplaceSpecialCharacters(this.ID, "_");
            if (node != null)
            {
                testView.Nodes.Add(node);
            }
            // Nodes down to depth 2 start expanded before the selected path is opened.
            testView.ExpandDepth = 2;
            // With no selected node the array is empty and the loop is skipped; for a ValuePath of
            // A/B/C it expands A, then A/B, and leaves C unexpanded, rebuilding each prefix with
            // PathSeparator.
            string[] selectedNodePathvalue = testView.SelectedNode != null ? testView.SelectedNode.ValuePath.Split('/') : new string[0];
            StringBuilder valuePath = new StringBuilder();
            for (int nodeIndex = 0; nodeIndex < selectedNodePathvalue.Length; nodeIndex++)
            {
                valuePath.Append(selectedNodePathvalue[nodeIndex]);
                if (nodeIndex != selectedNodePathvalue.Length - 1)
                {
                    TreeNode nodes = testView.FindNode(valuePath.ToString());
                    nodes.Expand();
                }
                valuePath.Append(testView.PathSeparator);
            }
        }
        void testView_TreeNodePopulate(object sender, TreeNodeEventArgs e)
        {
        }
        protected override void Render(HtmlTextWriter writer)
        {
            testView.RenderControl(writer);
        }
    }
}
