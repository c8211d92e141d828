namespace BraleTo.SharePoint.CysaVik.Pages
{
    /// <summary>
    /// This code-behind file is for CCManageField.aspx. This page contains the UI for adding new restricted fields.
    /// </summary>
    public class CCManageFields
    {
        protected System.Web.UI.WebControls.Label lblExceptionHandlingText;
        protected System.Web.UI.WebControls.RadioButtonList rblDataSource;
        protected Microsoft.SharePoint.WebControls.PeopleEditor ppRestrictedFields;
        protected System.Web.UI.WebControls.ListBox lstbxDisplaySource;
        protected System.Web.UI.WebControls.ListBox lstbxDisplayDestination;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hdnSelectedColumns;
        protected System.Web.UI.WebControls.Button btnAddRestrictedFields;
        protected System.Web.UI.WebControls.Button btnAddDisplayColumn;
        protected System.Web.UI.WebControls.Button btnRemoveRestrictedFields;
        protected Microsoft.SharePoint.WebControls.SPGridView gvManageFields;
        protected Microsoft.SharePoint.WebControls.SPDataSource spdManageFields;
        protected System.Web.UI.WebControls.Button btnEdit;
        protected System.Web.UI.WebControls.Button btnDeleteFieldsTop;
        protected System.Web.UI.WebControls.Button btnDeleteBottom;
        protected System.Web.UI.WebControls.Image imgSelectAll;
    }
}
