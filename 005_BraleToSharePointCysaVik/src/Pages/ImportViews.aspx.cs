/*
 * Backs a page that imports view definitions from an uploaded XML file into the view list tied to
 * a web part. The web part is identified by the WpId query string value, which also determines the
 * view list name. On each load the page ensures both that list and the chart user info list exist.
 * Submitting reads the upload as UTF-8 text, passes it to the importer created for that web part
 * and redirects back to the calling page; cancel only redirects. Failures are traced and shown in
 * the exception label.
 */
namespace BraleTo.SharePoint.CysaVik.Pages
{
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Utilities;
    using Microsoft.SharePoint.WebControls;
    using System;
    using System.Data;
    using System.Text;
    using System.Web;
    using BraleTo.SharePoint.CysaVik.Common;
    using BraleTo.SharePoint.CysaVik.ImportExport;

    /// <summary>
    ///  Import views.
    /// </summary>
    public class CCImportViews : System.Web.UI.Page
    {
        #region controls

        protected EncodedLiteral Title;
        protected CssLink CreateView_OwsCssLink;
        protected System.Web.UI.WebControls.Literal literal55;
        protected System.Web.UI.WebControls.Label lblExceptionHandlingText;
        protected System.Web.UI.WebControls.Literal Literal2;
        protected System.Web.UI.WebControls.Literal Literal3;
        protected System.Web.UI.WebControls.Literal Literal4;
        protected System.Web.UI.WebControls.Literal Literal5;
        protected System.Web.UI.HtmlControls.HtmlInputFile fuViews;
        protected System.Web.UI.WebControls.RequiredFieldValidator rfvFile;
        protected System.Web.UI.WebControls.RegularExpressionValidator revFile;
        protected System.Web.UI.WebControls.Button btnTopSubmit;
        protected System.Web.UI.WebControls.Button btnTopCancel;

        #endregion controls

        #region private members

        /// <summary>
        /// Alternate-access URL of the current web, computed when the page object is created. It is
        /// the default redirect target and supplies the second host for the local-redirect check.
        /// </summary>
        private string contextUrl = SPUtility.AlternateServerUrlFromHttpRequestUrl(new Uri(SPContext.Current.Web.Url)).ToString();

        #endregion private members

        /// <summary>
        /// Returns an empty string when the query string has no WpId, so ViewListName and the
        /// importer always receive a non-null id.
        /// </summary>
        public string WpId
        {
            get
            {
                //avoid further exceptions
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
                return Utilities.Get1OrgChartViewListName(WpId);
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Runs on every load, postbacks included. The callback passed with the view list adds
            // the direct-person views.
            Utilities.EnsureList(Constants.ChartUserInfoListName, Constants.ChartUserInfoListName, SPContext.Current.Site.RootWeb);

            Utilities.EnsureList(ViewListName, "CysaVikViewList", () =>
                {
                    ChartView.AddDirectPersonViews(ViewListName);
                });

            // Hidden on every load, so the label shows only when a handler in the same request
            // makes it visible.
            lblExceptionHandlingText.Visible = false;
        }

        protected void btnSubmit_Click(object sender, EventArgs e)
        {
            try
            {
                string xml = GetUploadedXml();

                ViewImporter importer = ViewImporterFactory.CreateViewImporter(WpId, xml);
                importer.Import();
                RedirectToCallingPage();

            }
            catch (Exception ex)
            {
                // HandleException sets a generic message, and the next lines replace it with the
                // invalid-file message for any import failure.
                HandleException(ex);
                lblExceptionHandlingText.Visible = true;
                lblExceptionHandlingText.Text = Utilities.GetLocalizedString("ImportViews_Error_InvaliXmlFile");
            }
        }

        protected void btnCancel_Click(object sender, EventArgs e)
        {
            try
            {
                RedirectToCallingPage();
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        private string GetUploadedXml()
        {
            string xml = null;
            // Returns null when no file was posted; a zero-length upload gives an empty string.
            if (fuViews.PostedFile != null && fuViews.PostedFile.InputStream != null)
            {
                var postedFile = fuViews.PostedFile;
                var xmlBytes = new byte[postedFile.ContentLength];
                // Read until the array, sized from ContentLength, is full: one Read may return less.
                int read = 0, count;
                while (read < xmlBytes.Length && (count = postedFile.InputStream.Read(xmlBytes, read, xmlBytes.Length - read)) > 0)
                {
                    read += count;
                }
                // The bytes are decoded as UTF-8 whatever encoding the XML declaration names.
                xml = Encoding.UTF8.GetString(xmlBytes);
            }
            return xml;
        }


        private void RedirectToCallingPage()
        {
            // Source is followed only when it is non-empty and Utilities.IsLocalRedirectUrl
            // accepts it against the request host and the context web's host. Otherwise the page
            // returns to the context web.
            if (Request.QueryString["Source"] != null
               && Request.QueryString["Source"] != string.Empty
               && Utilities.IsLocalRedirectUrl(Request.QueryString["Source"], Request.Url.Host, new Uri(contextUrl).Host))
            {
                this.Response.Redirect(Request.QueryString["Source"]);
             }
            else
            {
                Response.Redirect(contextUrl);

            }
        }

        /// <summary>
        /// Shows a generic localized error and logs the exception through the trace provider,
        /// registering the provider only for this write.
        /// </summary>
        private void HandleException(Exception ex)
        {
            lblExceptionHandlingText.Visible = true;
            lblExceptionHandlingText.Text = Utilities.GetLocalizedString("Orgchart_UnknownError");
            BraleTo.SharePoint.CysaVik.Common.TraceProvider.RegisterTraceProvider();
            BraleTo.SharePoint.CysaVik.Common.TraceProvider.WriteTrace(ex, this.GetType());
            BraleTo.SharePoint.CysaVik.Common.TraceProvider.UnregisterTraceProvider();
        }
    }
}
