/*
 * Code-behind for a page that lets the user pick an export view type and then sends the browser to
 * the export handler. On load it makes sure the user info list exists on the root web, and that
 * the view list for the web part id in the query string exists, seeding its default views through
 * ChartView when the list is created. Submit builds a handler URL that keeps the current query
 * string, sets ViewType to the chosen radio value and adds the encoded page URL. Cancel returns to
 * a local Source URL or to the site. Errors show a localized message in a label and are logged.
 */
using System;
using System.Security.Principal;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using BraleTo.SharePoint.CysaVik.Common;

namespace BraleTo.SharePoint.CysaVik.Pages
{
    public class CCExportViews : System.Web.UI.Page
    {
        protected Microsoft.SharePoint.WebControls.EncodedLiteral Title;
        protected Microsoft.SharePoint.WebControls.CssLink CreateView_OwsCssLink;
        protected System.Web.UI.WebControls.Literal literal55;
        protected System.Web.UI.WebControls.Label lblExceptionHandlingText;
        protected System.Web.UI.WebControls.Literal Literal2;
        protected System.Web.UI.WebControls.Literal Literal3;
        protected System.Web.UI.WebControls.Literal Literal4;
        protected System.Web.UI.WebControls.Literal Literal5;
        protected System.Web.UI.WebControls.RadioButtonList rblViewTypes;
        protected System.Web.UI.WebControls.Button btnTopSubmit;
        protected System.Web.UI.WebControls.Button btnTopCancel;

        /// <summary>
        /// The WpId for the OrgChart page
        /// </summary>
        public string WpId
        {
            get
            {
                // The web part id comes only from the query string and is an empty string when
                // absent or empty.
                if (!string.IsNullOrEmpty(this.Page.Request.QueryString["WpId"]))
                {
                    return this.Page.Request.QueryString["WpId"];
                }
                return string.Empty;
            }
        }

        public string ViewListName
        {
            get
            {
                // The view list name is derived from the web part id, so different web parts on
                // the page get different view lists.
                return Utilities.Get1OrgChartViewListName(WpId);
            }
        }

        /// <summary>
        /// Handles the Load event of the Page control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void Page_Load(object sender, EventArgs e)
        {
                    Utilities.EnsureList(Constants.ChartUserInfoListName, Constants.ChartUserInfoListName, SPContext.Current.Site.RootWeb);
                    // The action passed here runs ChartView.AddDirectPersonViews for the same list
                    // name, so the default views are added to that list.
                    Utilities.EnsureList(ViewListName, "CysaVikViewList", new Action(() =>
                    {
                        ChartView.AddDirectPersonViews(ViewListName);
                    }));
            // The error label is hidden on every load and is shown again only when HandleException
            // runs during this request.
            lblExceptionHandlingText.Visible = false;
        }

        /// <summary>
        /// Handles the Click event of the btnSubmit control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void btnSubmit_Click(object sender, EventArgs e)
        {
            try
            {
                String currentPageUrl = SPUtility.AlternateServerUrlFromHttpRequestUrl(this.Page.Request.Url).ToString();
                string strQueryString = string.Empty;
                if (Request.QueryString.Count > 0)
                {
                    // When the page already has query parameters, a separator is needed before
                    // ViewType is appended.
                    strQueryString = "&";
                }
                string sURLScript;
                // The page URL is encoded so that its own "?" and "&" stay inside the single
                // ExportPageUrl parameter.
                string currentPageEnUrl = System.Web.HttpUtility.UrlEncode(currentPageUrl);
                if (System.Web.HttpContext.Current.Request.QueryString["ViewType"] != null)
                {
                    // The incoming ViewType is removed so the new selection replaces it rather
                    // than appearing twice. For example, "WpId=5&ViewType=A" with B selected
                    // becomes "WpId=5&ViewType=B&ExportPageUrl=…".
                    System.Collections.Specialized.NameValueCollection otherParams = System.Web.HttpUtility.ParseQueryString(Request.QueryString.ToString());
                    otherParams.Remove("ViewType");
                    sURLScript = "window.location = \"" + contextUrl + "/_layouts/CysaVik/Pages/ExportViewsHandler.ashx?" + otherParams.ToString() + (otherParams.Count > 0 ? "&" : string.Empty) + "ViewType=" + rblViewTypes.SelectedValue + "&ExportPageUrl=" + currentPageEnUrl + "\";";
                }
                else
                {
                    sURLScript = "window.location = \"" + contextUrl + "/_layouts/CysaVik/Pages/ExportViewsHandler.ashx?" + Request.QueryString.ToString() + strQueryString + "ViewType=" + rblViewTypes.SelectedValue + "&ExportPageUrl=" + currentPageEnUrl + "\";";
                }
                // Navigation happens in the browser through a startup script, so the handler's
                // download begins after the postback response has rendered.
                this.Page.ClientScript.RegisterStartupScript(this.GetType(), "DownloadFile", sURLScript, true);
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
            }
        }

        /// <summary>
        /// Handles the Click event of the btnCancel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void btnCancel_Click(object sender, EventArgs e)
        {
            try
            {
                RedirectToCallingPage();
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
            }
        }

        #region Private methods

        private Audience GetAudienceType()
        {
            string strRadioSelectBoxValue = rblViewTypes.SelectedValue;
            Audience audienceType = Audience.None;
            try
            {
                audienceType = (Audience)Enum.Parse(typeof(Audience), strRadioSelectBoxValue);
            }
            catch
            {
                return Audience.None;
            }
            return audienceType;
        }

        /// <summary>
        /// Redirects to calling page.
        /// </summary>
        private void RedirectToCallingPage()
        {
            // Source is followed only when it is non-empty and Utilities.IsLocalRedirectUrl
            // accepts it for the current site's host. Otherwise the user goes back to the site
            // URL.
            if (Request.QueryString["Source"] != null && Request.QueryString["Source"] != string.Empty && Utilities.IsLocalRedirectUrl(Request.QueryString["Source"], new Uri(contextUrl).Host))
            {
                Response.Redirect(Request.QueryString["Source"]);
            }
            else
            {
                Response.Redirect(contextUrl);
            }
        }

        //During general Exceptions, error messages will be displayed on the UI.
        private void HandleException(Exception ex)
        {
            lblExceptionHandlingText.Visible = true;
            // The user sees only a generic localized message; the details go to the log.
            lblExceptionHandlingText.Text = Utilities.GetLocalizedString("Orgchart_UnknownError");
            Utilities.LogException(ex, this.GetType());
        }
        /// <summary>
        /// Set once per page instance from the current web's URL, mapped through SharePoint's
        /// alternate access URL for the incoming request.
        /// </summary>
        private string contextUrl = Microsoft.SharePoint.Utilities.SPUtility.AlternateServerUrlFromHttpRequestUrl(new Uri(SPContext.Current.Web.Url)).ToString();
        #endregion
    }
}
