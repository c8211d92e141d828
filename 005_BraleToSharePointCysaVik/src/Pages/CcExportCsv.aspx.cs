/*
 * Serves a SharePoint page where a user picks a tree depth and starts a CSV download from an
 * export handler. Query-string values identify the web part and view, and a negative view id
 * disables the submit button and depth list on load and stops submit. Submit builds a handler URL
 * from the current query string, the chosen depth and an encoded return URL, then registers a
 * startup script that navigates to it. Cancel redirects to a source URL that passes a host check,
 * otherwise to the web's URL. Errors show a localized message in a label and are logged.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Serialization;
using BraleTo.SharePoint.CysaVik.Common;
using System.Web;
using Microsoft.SharePoint.Utilities;


namespace BraleTo.SharePoint.CysaVik.Pages
{
    public class CcExportCsv : System.Web.UI.Page
    {
        protected Label lblExceptionHandlingText;
        protected Button btnTopSubmit;
        protected Button btnTopCancel;
        protected TextBox txtDiagramDepth;
        protected DropDownList ddlLevel;

        /// <summary>
        /// Computed when the page object is built, from the current web's URL mapped through the
        /// alternate URL for the request. It serves as the handler base, the redirect fallback and
        /// a second accepted host.
        /// </summary>
        private string contextUrl = SPUtility.AlternateServerUrlFromHttpRequestUrl(new Uri(SPContext.Current.Web.Url)).ToString();

        public string WpId
        {
            get
            {
                // A missing wpid and an empty one both come back as null.
                if (Page.Request.QueryString["wpid"] != null &&
                    !string.IsNullOrEmpty(Page.Request.QueryString["wpid"]))
                { return Page.Request.QueryString["wpid"]; }
                return null;
            }
        }
        private int ViewId
        {
            get
            {
                // Page_Load and submit treat a negative result as no valid view.
                return Utilities.ConvertStringToInt(Page.Request.QueryString["viewid"]);
            }
        }

        public string ViewName
        {
            get
            {
                return Utilities.Get1OrgChartViewListName(WpId);
            }
        }

        #region Private Members

        private int treeDepth;

        #endregion Private Members

        protected void Page_Load(object sender, EventArgs e)
        {
            lblExceptionHandlingText.Visible = false;
            // The list is filled only on the first request, so a selection posted back is kept
            // from view state.
            if (!IsPostBack)
            { FillDepthDDList(); }
            if (this.ViewId < 0) { this.DisableControls();}
        }
        private void DisableControls()
        {
            this.btnTopSubmit.Enabled = false;
            this.ddlLevel.Enabled = false;
        }
        /// <summary>
        /// Handles the Click event of the btnSubmit control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void btnSubmit_Click(object sender, EventArgs e)
        {
            if (this.ViewId < 0)
            { return; }
            try
            {
                string exportPageUrl = SPUtility.AlternateServerUrlFromHttpRequestUrl(Page.Request.Url).ToString();
                // Items are added as the strings 1 through Constants.TreeDepth, so the selected
                // text is the depth number itself.
                int treeDepth = Convert.ToInt32(this.ddlLevel.SelectedItem.Text);

                string Question = "?";
                // Picks the separator placed after the copied query string: "?" when there are no
                // parameters, "&" otherwise, and another "&" follows before TreeDepth.
                if (Request.QueryString.Count != 0)
                {
                    Question = "&";
                }
                string ScriptToRun;
                string returnUrl = HttpUtility.UrlEncode(exportPageUrl);
                if (HttpContext.Current.Request.QueryString["ViewType"] != null)
                {
                    ScriptToRun = "window.location = \"" + contextUrl + "/_layouts/CysaVik/Pages/ExportCsvViewsHandler.ashx?" + Request.QueryString.ToString() + Question + "&TreeDepth=" + treeDepth + "&ExportPageUrl=" + returnUrl + "\";";
                }
                else
                {
                    ScriptToRun = "window.location = \"" + contextUrl + "/_layouts/CysaVik/Pages/ExportCsvViewsHandler.ashx?" + Request.QueryString.ToString() + Question + "&TreeDepth=" + treeDepth + "&ExportPageUrl=" + returnUrl + "\";";
                }
                // The script runs when the postback response loads and points the browser at the
                // handler URL.
                Page.ClientScript.RegisterStartupScript(this.GetType(), "DownloadFile", ScriptToRun, true);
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
            { this.RedirectToCallingPage(); }
            catch (Exception ex)
            {
                this.HandleException(ex);
            }
        }

        #region Private Methods

        /// <summary>
        /// Fills the depth DD list.
        /// </summary>
        private void FillDepthDDList()
        {
            this.ddlLevel.Items.Clear();
            for (int index = 1; index <= Constants.TreeDepth; index++)
            {
                string text = index.ToString();
                this.ddlLevel.Items.Add(text);
            }
            // Selects the third item, depth 3. Constants.TreeDepth must be at least 3, or setting
            // the index throws.
            this.ddlLevel.SelectedIndex = 2;
        }

        /// <summary>
        /// Redirects to calling page.
        /// </summary>
        private void RedirectToCallingPage()
        {
            // SourceUrl is followed only when IsLocalUrl accepts it; anything else falls back to
            // contextUrl.
            if (Request.QueryString["SourceUrl"] != null && Request.QueryString["SourceUrl"] != string.Empty && IsLocalUrl(Request.QueryString["SourceUrl"]))
            { Response.Redirect(Request.QueryString["SourceUrl"]); }
            else
            { Response.Redirect(contextUrl); }
        }

        /// <summary>
        /// Determines whether the url points to this server.
        /// </summary>
        /// <param name="url">The url.</param>
        /// <returns></returns>
        private bool IsLocalUrl(string url)
        {
            Uri target;
            if (Uri.TryCreate(url, UriKind.Absolute, out target))
            {
                // An absolute URL must use http or https, and its host must match the request host
                // or the contextUrl host, ignoring case.
                return (target.Scheme == Uri.UriSchemeHttp || target.Scheme == Uri.UriSchemeHttps) &&
                    (string.Compare(target.Host, Request.Url.Host, true) == 0 ||
                     string.Compare(target.Host, new Uri(contextUrl).Host, true) == 0);
            }
            // A relative URL passes unless it starts with two slashes or backslashes in any mix,
            // such as "//host/x" or "\\host". Browsers read those as another host.
            return !(url.Length > 1 && (url[0] == '/' || url[0] == '\\') && (url[1] == '/' || url[1] == '\\'));
        }

        /// <summary>
        /// Validates the controls.
        /// </summary>
        /// <returns></returns>
        private bool ValidateControls()
        {
            // A blank depth box registers an alert with the localized empty-depth message and
            // returns false.
            if (string.IsNullOrEmpty(this.txtDiagramDepth.Text))
            {
                ClientScript.RegisterStartupScript(this.GetType(), "CheckForNumbers", "<script language=javascript>alert('" + Utilities.GetLocalizedString("ExportViewPage_DiagramDepthEmpty") + "');</script>");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Handles the exception.
        /// </summary>
        /// <param name="ex">The ex.</param>
        private void HandleException(Exception ex)
        {
            // The exception itself is only logged; the user sees a generic localized message.
            this.lblExceptionHandlingText.Visible = true;
            this.lblExceptionHandlingText.Text = Utilities.GetLocalizedString("Orgchart_UnknownError");
            Utilities.LogException(ex, this.GetType());
        }

        #endregion Private Methods
    }
}
