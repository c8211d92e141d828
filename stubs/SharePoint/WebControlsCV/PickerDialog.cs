// Stand-in for SharePoint's picker dialog parts (Microsoft.SharePoint.WebControls.PickerDialog,
// PickerQueryControlBase, SimpleQueryControl, PickerResultControlBase, TableResultControl): the dialog
// joins a query control, a result control and the editor it picks for; a query fills Results, and
// the result control renders those rows as a table of the configured columns.
namespace Microsoft.SharePoint.WebControls
{
    using System;
    using System.Collections;
    using System.Data;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    public partial class PickerDialog : WebControl, INamingContainer
    {
        private readonly PickerQueryControlBase queryControl;
        private readonly PickerResultControlBase resultControl;
        private readonly EntityEditorWithPicker editorControl;

        public PickerDialog(PickerQueryControlBase query, PickerResultControlBase result, EntityEditorWithPicker editor)
        {
            queryControl = query;
            resultControl = result;
            editorControl = editor;
            query.PickerDialog = this;
            result.PickerDialog = this;
        }

        public PickerQueryControlBase QueryControl { get { return queryControl; } }
        public PickerResultControlBase ResultControl { get { return resultControl; } }
        public EntityEditorWithPicker EditorControl { get { return editorControl; } }
        public DataTable Results { get; set; }

        protected override void CreateChildControls()
        {
            Controls.Add(queryControl);
            Controls.Add(resultControl);
        }
    }

    public abstract partial class PickerQueryControlBase : CompositeControl
    {
        public PickerDialog PickerDialog { get; set; }

        /// <summary>
        /// Returns 0 in this stub, whereas SharePoint declares IssueQuery abstract, so each query
        /// control must supply it.
        /// </summary>
        protected virtual int IssueQuery(string search, string groupName, int pageIndex, int pageSize)
        {
            return 0;
        }

        /// <summary>
        /// Returns null in this stub, whereas SharePoint declares GetEntity abstract, so a derived
        /// query control must build the entity from the row.
        /// </summary>
        public virtual PickerEntity GetEntity(DataRow dr)
        {
            return null;
        }

        /// <summary>What the dialog's search button runs.</summary>
        public int ExecuteQuery(string search, string groupName, int pageIndex, int pageSize)
        {
            return IssueQuery(search, groupName, pageIndex, pageSize);
        }
    }

    public partial class SimpleQueryControl : PickerQueryControlBase
    {
        protected DropDownList mColumnList;
        protected TextBox mQueryTextBox;

        protected override void CreateChildControls()
        {
            mColumnList = new DropDownList { ID = "queryColumn" };
            mQueryTextBox = new TextBox { ID = "queryTextBox" };
            Controls.Add(mColumnList);
            Controls.Add(mQueryTextBox);
        }
    }

    public partial class PickerResultControlBase : WebControl
    {
        public PickerDialog PickerDialog { get; set; }
        public int PageSize { get; set; }
    }

    public partial class TableResultControl : PickerResultControlBase
    {
        private readonly ArrayList columnDisplayNames = new ArrayList();
        private readonly ArrayList columnNames = new ArrayList();
        private readonly ArrayList columnWidths = new ArrayList();

        public ArrayList ColumnDisplayNames { get { return columnDisplayNames; } }
        public ArrayList ColumnNames { get { return columnNames; } }
        public ArrayList ColumnWidths { get { return columnWidths; } }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.RenderBeginTag(HtmlTextWriterTag.Table);
            writer.RenderBeginTag(HtmlTextWriterTag.Tr);
            foreach (object name in columnDisplayNames)
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Th);
                writer.WriteEncodedText(Convert.ToString(name));
                writer.RenderEndTag();
            }
            writer.RenderEndTag();
            DataTable results = PickerDialog == null ? null : PickerDialog.Results;
            if (results != null)
            {
                foreach (DataRow row in results.Rows)
                {
                    writer.RenderBeginTag(HtmlTextWriterTag.Tr);
                    foreach (object name in columnNames)
                    {
                        writer.RenderBeginTag(HtmlTextWriterTag.Td);
                        string column = Convert.ToString(name);
                        writer.WriteEncodedText(results.Columns.Contains(column) ? Convert.ToString(row[column]) : "");
                        writer.RenderEndTag();
                    }
                    writer.RenderEndTag();
                }
            }
            writer.RenderEndTag();
        }
    }
}
