// Stand-in for SharePoint's data controls (Microsoft.SharePoint.WebControls.SPGridView, SPGridViewRow,
// SPGridViewPager, SPBoundField, SPTreeView, SPDataSource): the ASP.NET GridView, BoundField and
// TreeView under SharePoint's names; the grid creates SPGridViewRow rows and the pager renders
// page links that post back to its grid.
namespace Microsoft.SharePoint.WebControls
{
    using System;
    using System.Collections;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    public partial class SPGridView : GridView
    {
        /// <summary>
        /// A plain property in this stub with no filtering behind it, unlike SharePoint's
        /// SPGridView, where it turns on filter menus in the column headers.
        /// </summary>
        public bool AllowFiltering { get; set; }

        protected override GridViewRow CreateRow(int rowIndex, int dataSourceIndex, DataControlRowType rowType, DataControlRowState rowState)
        {
            return new SPGridViewRow(rowIndex, dataSourceIndex, rowType, rowState);
        }
    }

    public partial class SPGridViewRow : GridViewRow
    {
        public SPGridViewRow(int rowIndex, int dataItemIndex, DataControlRowType rowType, DataControlRowState rowState)
            : base(rowIndex, dataItemIndex, rowType, rowState)
        {
        }
    }

    public partial class SPGridViewPager : WebControl
    {
        /// <summary>The ID of the grid (a sibling control) this pager pages.</summary>
        public string GridViewId { get; set; }

        private GridView Grid
        {
            get { return NamingContainer == null ? null : NamingContainer.FindControl(GridViewId) as GridView; }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            GridView grid = Grid;
            if (grid == null || !grid.AllowPaging || grid.PageCount <= 1) return;
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "ms-bottompaging");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            for (int i = 0; i < grid.PageCount; i++)
            {
                if (i == grid.PageIndex)
                {
                    writer.Write((i + 1).ToString());
                }
                else
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Href,
                        Page.ClientScript.GetPostBackClientHyperlink(grid, "Page$" + (i + 1)));
                    writer.RenderBeginTag(HtmlTextWriterTag.A);
                    writer.Write((i + 1).ToString());
                    writer.RenderEndTag();
                }
                writer.Write(" ");
            }
            writer.RenderEndTag();
        }
    }

    public partial class SPBoundField : BoundField
    {
    }

    public partial class SPTreeView : TreeView
    {
    }

    public partial class SPDataSource : DataSourceControl
    {
        /// <summary>
        /// Every view in this stub selects no rows, whereas SharePoint's SPDataSource reads list
        /// items, lists or webs from the site.
        /// </summary>
        protected override DataSourceView GetView(string viewName)
        {
            return new EmptyView(this, viewName);
        }

        private sealed class EmptyView : DataSourceView
        {
            public EmptyView(IDataSource owner, string name) : base(owner, name) { }

            protected override IEnumerable ExecuteSelect(DataSourceSelectArguments arguments)
            {
                return new object[0];
            }
        }
    }
}
