namespace OrgChart_WebPages
{
    public partial class OrgChart_ManagePeople
    {
        protected global::Microsoft.SharePoint.WebControls.EncodedLiteral Title;
        protected global::Microsoft.SharePoint.WebControls.CssLink CssLink1;
        protected global::System.Web.UI.WebControls.Literal literal55;
        protected global::System.Web.UI.WebControls.Literal literal2;
        protected global::System.Web.UI.WebControls.Button btnTopSubmit;
        protected global::System.Web.UI.WebControls.Button btnTopCancel;
        protected global::System.Web.UI.WebControls.Table MessageTable;
        protected global::System.Web.UI.WebControls.GridView gvPeople;
        protected global::System.Web.UI.WebControls.Button btnBottomSubmit;
        protected global::System.Web.UI.WebControls.Button btnBottomCancel;
    }
}
