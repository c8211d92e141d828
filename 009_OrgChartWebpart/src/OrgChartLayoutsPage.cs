using System;
using Microsoft.SharePoint;

namespace OrgChart_Webpart
{
    /// <summary>
    /// What the layouts pages the web part links to share: the web part id of the query string,
    /// and the way back to the page named by Source.
    /// </summary>
    public abstract class OrgChartLayoutsPage : System.Web.UI.Page
    {
        public string WpId
        {
            get { return string.IsNullOrEmpty(Request.QueryString["WpId"]) ? string.Empty : Request.QueryString["WpId"]; }
        }

        protected void RedirectToCallingPage()
        {
            if (!string.IsNullOrEmpty(Request.QueryString["Source"]) && Utils.IsLocalUrl(Request.QueryString["Source"], SPContext.Current.Web.Url))
            {
                Response.Redirect(Request.QueryString["Source"]);
            }
            else
            {
                Response.Redirect(SPContext.Current.Web.Url);
            }
        }
    }
}
