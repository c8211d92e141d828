/*
 * Builds the profile-backed department browse dialog. CustomQueryControl runs the search, a
 * TableResultControl shows the results and a CustomEntityEditor holds the picks.
 */
using BraleTo.SharePoint.CysaVik.Common;
using Microsoft.SharePoint.WebControls;
using System;
using System.Collections;

namespace BraleTo.SharePoint.CysaVik.Controls
{
    public class CustomPickerDialog : PickerDialog
    {
        public CustomPickerDialog()
            : base(new CustomQueryControl(), new TableResultControl(), new CustomEntityEditor())
        {
            try
            {
                // Reduces the result table to one full-width department column. Its name,
                // Constants.PropertyNameDepartment, has to match a column of the table the query
                // returns. A failure is traced, and the dialog keeps whatever columns were already
                // set.
                ArrayList colDisplay = ((TableResultControl)ResultControl).ColumnDisplayNames;
                colDisplay.Clear();
                colDisplay.Add(Utilities.GetLocalizedString("ListPropertyName_Department"));

                ArrayList colName = ((TableResultControl)ResultControl).ColumnNames;
                colName.Clear();
                colName.Add(Constants.PropertyNameDepartment);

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
