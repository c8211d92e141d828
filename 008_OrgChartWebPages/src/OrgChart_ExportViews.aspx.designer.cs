namespace OrgChart_WebPages
{
    public partial class OrgChart_ExportViews
    {
        protected global::Microsoft.SharePoint.WebControls.EncodedLiteral Title;
        protected global::Microsoft.SharePoint.WebControls.CssLink CreateView_OwsCssLink;
        protected global::System.Web.UI.WebControls.Literal literal55;
        protected global::System.Web.UI.WebControls.Label lblExceptionHandlingText;
        protected global::System.Web.UI.WebControls.Literal Literal2;
        protected global::System.Web.UI.WebControls.Literal Literal3;
        protected global::System.Web.UI.WebControls.Literal Literal4;
        protected global::System.Web.UI.WebControls.Literal Literal5;
        protected global::System.Web.UI.WebControls.RadioButtonList rblViewTypes;
        protected global::System.Web.UI.WebControls.Button btnTopSubmit;
        protected global::System.Web.UI.WebControls.Button btnTopCancel;
    }
}
