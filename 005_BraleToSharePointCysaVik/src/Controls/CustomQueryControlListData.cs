/*
 * Provides the search control for the list-backed department dialog. It finds departments matching
 * the search text in a SharePoint list under the current site collection and maps each result row
 * to a resolved entity. The list URL lives in a static field that only the string constructor
 * sets. It is therefore shared by all instances, and the parameterless constructor searches
 * whichever list was set last.
 */
using BraleTo.SharePoint.CysaVik.Common;
using BraleTo.SharePoint.CysaVik.Data;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System;
using System.Data;

namespace BraleTo.SharePoint.CysaVik.Controls
{
    public class CustomQueryControlListData : SimpleQueryControl
    {
        /// <summary>
        /// Static, so every CustomQueryControlListData in the application domain reads and
        /// overwrites the same value.
        /// </summary>
        private static string _listUrl;
        
        public CustomQueryControlListData()
            : base()
        {
            Load += CustomQueryControlListData_Load;
        }

        public CustomQueryControlListData(string UserInfoListUrl)
            : base()
        {
            Load += CustomQueryControlListData_Load;
            _listUrl = UserInfoListUrl;
        }

        private void CustomQueryControlListData_Load(object sender, EventArgs e)
        {
            try
            {
                if (!Page.IsPostBack)
                {
                    this.EnsureChildControls();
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
        /// Queries with the stored list URL and returns every match on one page by setting PageSize
        /// to the row count. Errors are traced and 0 is returned.
        /// </summary>
        protected override int IssueQuery(string search, string groupName, int pageIndex, int pageSize)
        {
            try
            {
                DataTable dt = GetDepartments(search, _listUrl);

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

        /// <summary>
        /// Searches without a list URL. IssueQuery calls the two-argument overload instead.
        /// </summary>
        private DataTable GetDepartments(string search)
        {
            string strUrlToSearchOn = SPContext.Current.Site.Url;
            return ListOperations.GetMatchingDepartments(strUrlToSearchOn, search);
        }


        private DataTable GetDepartments(string search, string strListUrl)
        {
            string strUrlToSearchOn = SPContext.Current.Site.Url;
            return ListOperations.GetMatchingDepartments(strUrlToSearchOn, search, strListUrl);
        }

        /// <summary>
        /// Besides display text and key, the department is stored in EntityData under "Department",
        /// so it travels with the picked entity. A row missing that column gives null after the
        /// error is traced.
        /// </summary>
        public override PickerEntity GetEntity(DataRow dr)
        {
            try
            {
                PickerEntity entity = new PickerEntity();
                entity.DisplayText = dr["Department"].ToString();
                entity.Key = dr["Department"].ToString();
                entity.IsResolved = true;
                entity.EntityData.Add("Department", entity.Key);
               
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
