/*
 * Provides the search control for the profile-backed department dialog. It hides the column
 * chooser and fetches departments matching the search text from the user profile store of the
 * current site collection. It then turns each result row into a resolved picker entity.
 */
using System;
using System.Data;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using BraleTo.SharePoint.CysaVik.Common;
using BraleTo.SharePoint.CysaVik.Data;


namespace BraleTo.SharePoint.CysaVik.Controls
{
    public class CustomQueryControl : SimpleQueryControl
    {
        public CustomQueryControl()
            : base()
        {
            Load += CustomQueryControl_Load;
        }

        private void CustomQueryControl_Load(object sender, EventArgs e)
        {
            try
            {
                if (!Page.IsPostBack)
                {
                    this.EnsureChildControls();
                    // Only department names are searched, so the column selector is hidden. This
                    // happens only on the first request, after the child controls are created.
                    mColumnList.Visible = false;
                }
            }
            catch (Exception ex)
            {
                TraceProvider.RegisterTraceProvider();
                TraceProvider.WriteTrace(ex, GetType());
                TraceProvider.UnregisterTraceProvider();
            }
        }

        /// <summary>
        /// groupName, pageIndex and pageSize are ignored. PageSize is set to the row count so all
        /// matches fit on one page, and that count is returned. If the lookup throws, the error is
        /// traced, Results is left unchanged and 0 is returned.
        /// </summary>
        protected override int IssueQuery(string search, string groupName, int pageIndex, int pageSize)
        {
            try
            {
                DataTable dt = GetDepartments(search);

                base.PickerDialog.Results = dt;

                base.PickerDialog.ResultControl.PageSize = dt.Rows.Count;
                return dt.Rows.Count;
            }
            catch (Exception ex)
            {
                TraceProvider.RegisterTraceProvider();
                TraceProvider.WriteTrace(ex, GetType());
                TraceProvider.UnregisterTraceProvider();
                return 0;
            }
        }

        private DataTable GetDepartments(string search)
        {
            string strUrlToSearchOn = SPContext.Current.Site.Url;
            return UserProfileData.GetMatchingDepartments(strUrlToSearchOn, search);
        }

        /// <summary>
        /// The department value becomes both display text and key. A row without that column yields
        /// null after the error is traced.
        /// </summary>
        public override PickerEntity GetEntity(DataRow dr)
        {
            try
            {
                PickerEntity entity = new PickerEntity()
                {
                    DisplayText = dr["Department"].ToString(),
                    Key = dr["Department"].ToString(),
                    IsResolved = true,
                };

                return entity;
            }
            catch (Exception ex)
            {
                TraceProvider.RegisterTraceProvider();
                TraceProvider.WriteTrace(ex, GetType());
                TraceProvider.UnregisterTraceProvider();
                return null;
            }
        }
    }
}
