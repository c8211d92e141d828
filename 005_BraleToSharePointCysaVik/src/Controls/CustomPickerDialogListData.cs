/*
 * Builds the list-backed department browse dialog from CustomQueryControlListData, a table result
 * control and a CustomEntityEditor. Both constructors set the same single department column. They
 * differ only in whether a list URL is handed to the query control.
 */
using BraleTo.SharePoint.CysaVik.Common;
using Microsoft.SharePoint.WebControls;
using System;
using System.Collections;

namespace BraleTo.SharePoint.CysaVik.Controls
{
    public class CustomPickerDialogListData : PickerDialog
    {
        public CustomPickerDialogListData()
            : base(new CustomQueryControlListData(), new TableResultControl(), new CustomEntityEditor())
        {
            try
            {
                // The column name "Department" matches the column that GetEntity in
                // CustomQueryControlListData reads from each result row. Errors are traced and the
                // dialog is still built.
                ArrayList colDisplay = ((TableResultControl)ResultControl).ColumnDisplayNames;
                colDisplay.Clear();
                colDisplay.Add(Utilities.GetLocalizedString("ListPropertyName_Department"));

                ArrayList colName = ((TableResultControl)ResultControl).ColumnNames;
                colName.Clear();
                colName.Add("Department");

                ArrayList colwidth = ((TableResultControl)ResultControl).ColumnWidths;
                colwidth.Clear();
                colwidth.Add("100%");
            }

            catch (Exception ex)
            {
                TraceProvider.RegisterTraceProvider();
                TraceProvider.WriteTrace(ex, GetType());
                TraceProvider.UnregisterTraceProvider();
            }
        }

        /// <summary>
        /// Passing ListUrl sets the static list URL in CustomQueryControlListData. From then on
        /// every query control of that type searches this list, including ones built with no
        /// arguments.
        /// </summary>
        public CustomPickerDialogListData(string ListUrl)
            : base(new CustomQueryControlListData(ListUrl), new TableResultControl(), new CustomEntityEditor())
        {
            try
            {
                ArrayList colDisplay = ((TableResultControl)ResultControl).ColumnDisplayNames;
                colDisplay.Clear();
                colDisplay.Add(Utilities.GetLocalizedString("ListPropertyName_Department"));

                ArrayList colName = ((TableResultControl)ResultControl).ColumnNames;
                colName.Clear();
                colName.Add("Department");

                ArrayList colwidth = ((TableResultControl)ResultControl).ColumnWidths;
                colwidth.Clear();
                colwidth.Add("100%");
            }
           
            catch (Exception ex)
            {
                TraceProvider.RegisterTraceProvider();
                TraceProvider.WriteTrace(ex, GetType());
                TraceProvider.UnregisterTraceProvider();
            }
        }


    }
}
