/*
 * Lets a user choose a view type and, on submit, sends the browser by startup script to
 * ExportViewsHandler with the page's own query string, the chosen ViewType and the page URL. The
 * handler reads those values back from the query string, asks an exporter built for the WpId to
 * export XML for the parsed audience type, and returns it as a file download. When exporting or
 * writing fails, it returns a script that shows a localized alert and sends the browser back to
 * ExportPageUrl. Cancel goes to the Source query value when Utils.IsLocalUrl accepts it, otherwise
 * to the current web's URL.
 */
using System;
using OrgChart_DAL.Constants;
using System.Web;
using OrgChart_BOL;
using Microsoft.SharePoint;
using OrgChart_BOL.ImportExport;
using OrgChart_DAL.Enumeration;
using System.Text;
using System.Data;
using System.Xml.Serialization;
using System.Web.UI;
using System.Xml.Schema;
using Microsoft.SharePoint.Administration;
using OrgChart_DAL;
using Logger = OrgChart_BOL.Logger;

namespace OrgChart_WebPages
{
    public partial class OrgChart_ExportViews : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Runs on every load, so a message from an earlier postback is hidden again unless a
            // handler below sets it.
            lblExceptionHandlingText.Visible = false;
        }

        /// <summary>
        /// Gives an empty string, never null, when the WpId query value is absent or empty.
        /// </summary>
        public string WpId
        {
            get
            {
                if (!string.IsNullOrEmpty(Page.Request.QueryString["WpId"]))
                {
                    return Page.Request.QueryString["WpId"];
                }
                return string.Empty;
            }
        }

        public string ViewListName
        {
            get
            {
                // Derived from WpId through Utils on every read, not cached.
                return Utils.Get1OrgChartViewListName(WpId);
            }
        }

        protected void btnSubmit_Click(object sender, EventArgs e)
        {
            try
            {
                // Joins the copied query string to ViewType, for example WpId=5 becomes
                // "...ashx?WpId=5&ViewType=...".
                string strAmpersand = "?";
                //if there is already a value for ?, then replace it with &
                if (Request.QueryString.Count > 0)
                {
                    strAmpersand = "&";
                }
                // ExportPageUrl is URL-encoded so that its own query string travels as a single
                // parameter value.
                string script = "window.location = \"" + SPContext.Current.Web.Url + "/_layouts/OrgChart Web Pages/"
                                                       + "ExportViewsHandler.ashx?" + Request.QueryString.ToString() + strAmpersand
                                                       + "ViewType=" + rblViewTypes.SelectedValue
                                                       + "&ExportPageUrl=" + HttpUtility.UrlEncode(this.Page.Request.Url.ToString())
                                                       + "\";";
                // Runs in the browser once the postback response loads, so the download starts as
                // a new request to the handler.
                Page.ClientScript.RegisterStartupScript(GetType(), "DownloadFile", script, true);
            }
            catch (Exception exception)
            {
                // The full exception goes to the log, while the user sees only its message.
                Logger.Instance.LogComment(exception.ToString());
                lblExceptionHandlingText.Visible = true;
                lblExceptionHandlingText.Text = exception.Message;
            }
        }

        protected void btnCancel_Click(object sender, EventArgs e)
        {
            try
            {
                RedirectToCallingPage();
            }
            catch (Exception exception)
            {
                Logger.Instance.LogComment(exception.ToString());
                lblExceptionHandlingText.Visible = true;
                lblExceptionHandlingText.Text = exception.Message;
            }
        }

        /// <summary>
        /// Uses (AudienceType)(-1) as the result for any selected value that Enum.Parse rejects,
        /// including an empty selection; a numeric string such as "3" parses to 3.
        /// </summary>
        private AudienceType GetAudienceType()
        {
            string selectedType = rblViewTypes.SelectedValue;
            AudienceType audience = (AudienceType)(-1);

            try
            {
                audience = (AudienceType)Enum.Parse(typeof(AudienceType), selectedType);
            }
            catch
            {
                return (AudienceType)(-1);
            }

            return audience;
        }

        private void RedirectToCallingPage()
        {
            // Source is used only when present, non-empty and accepted by Utils.IsLocalUrl against
            // the current web's URL.
            if ((Request.QueryString["Source"] != null) && (Request.QueryString["Source"] != string.Empty) && Utils.IsLocalUrl(Request.QueryString["Source"], SPContext.Current.Web.Url))
            {
                Response.Redirect(Request.QueryString["Source"]);
            }
            else
            {
                Response.Redirect(SPContext.Current.Web.Url);
            }
        }

    }

    /// <summary>
    /// Every property reads HttpContext.Current on each access, so values always reflect the
    /// current request's query string.
    /// </summary>
    public class ExportViewsHandler : IHttpHandler
    {
        public string WpId
        {
            get
            {
                if (!string.IsNullOrEmpty(HttpContext.Current.Request.QueryString["WpId"]))
                {
                    return HttpContext.Current.Request.QueryString["WpId"];
                }
                return string.Empty;
            }
        }

        public string ViewListName
        {
            get
            {
                return Utils.Get1OrgChartViewListName(WpId);
            }
        }

        public AudienceType ViewType
        {
            get
            {
                string selectedType = HttpContext.Current.Request.QueryString["ViewType"];
                AudienceType audience = (AudienceType)(-1);

                // A missing or empty ViewType yields (AudienceType)(-1) without calling
                // Enum.Parse, and an unparsable one yields the same value.
                if (!string.IsNullOrEmpty(selectedType))
                {
                    try
                    {
                        audience = (AudienceType)Enum.Parse(typeof(AudienceType), selectedType);
                    }
                    catch
                    {
                        return (AudienceType)(-1);
                    }
                }

                return audience;
            }
        }

        public string ExportPageUrl
        {
            get
            {
                if (!string.IsNullOrEmpty(HttpContext.Current.Request.QueryString["ExportPageUrl"]))
                {
                    return HttpContext.Current.Request.QueryString["ExportPageUrl"];
                }
                return string.Empty;
            }
        }

        #region Handler Methods
        public bool IsReusable
        {
            // Returning false makes ASP.NET create a new handler instance for each request.
            get { return false; }
        }

        public void ProcessRequest(HttpContext context)
        {
            try
            {
                //export views
                string xml = null;

                try
                {
                    // If the factory or export throws, the error is logged and Alert replaces the
                    // response; xml stays null, so no file is written.
                    ViewExporter exporter = ViewExporterFactory.CreateViewExporter(WpId);
                    exporter.AudienceType = ViewType;
                    xml = exporter.Export();
                }
                catch(Exception exp)
                {
                    Logger.Instance.LogComment(exp.ToString());
                    Alert(context, Utils.GetLocalizedString(LocalizationKeys.OrgchartEditableResource, "ExportViews_Handler_Error_Exporting"));
                }

                // Null or empty XML writes nothing here.
                if (!string.IsNullOrEmpty(xml))
                {
                    // Content-Length uses the byte count, not the character count: "é" is one
                    // character but two UTF-8 bytes.
                    byte[] fileBuffer = Encoding.UTF8.GetBytes(xml);

                    //let the user download the xml file
                    context.Response.Clear();
                    context.Response.ClearHeaders();
                    context.Response.ContentType = "text/plain";
                    // The attachment disposition makes the browser save the content as views.1vd
                    // rather than display it.
                    context.Response.AddHeader("Content-Disposition", "attachment; filename=views.1vd");
                    context.Response.AddHeader("Content-Length", fileBuffer.Length.ToString());
                    context.Response.OutputStream.Write(fileBuffer, 0, fileBuffer.Length);
                    context.Response.Flush();
                    // Ends the request without the ThreadAbortException of Response.End, which
                    // the catch below would take for a failure.
                    context.ApplicationInstance.CompleteRequest();
                }
            }
            catch (Exception exp)
            {
                Logger.Instance.LogComment(exp.ToString());
                Alert(context, Utils.GetLocalizedString(LocalizationKeys.OrgchartEditableResource, "ExportViews_Handler_Error_WritingFileToResponse"));
            }
        }

        private void Alert(HttpContext context, string message)
        {
            // Clearing buffered output and headers keeps any partial file or download header from
            // mixing with the alert script.
            context.Response.Clear();
            context.Response.ClearHeaders();
            // The message and the return URL both go through EncodeJavaScriptString, so neither
            // can end the string literal.
            context.Response.Write("<script type=\"text/javascript\" language=\"javascript\" > alert(\""
                + EncodeJavaScriptString(message)
                + "\"); window.location = \"" + EncodeJavaScriptString(GetReturnUrl(ExportPageUrl)) + "\";" + "</script>");
            context.Response.Flush();
            // Response.End stops the request right after the script is sent.
            context.Response.End();
        }

        private static string GetReturnUrl(string url)
        {
            Uri uri;
            // Only absolute http or https URLs are returned; "javascript:alert(1)" fails the
            // scheme check and "/sites/x" fails the absolute check, both giving an empty string.
            if (!string.IsNullOrEmpty(url)
                && Uri.TryCreate(url, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                return url;
            }
            return string.Empty;
        }

        private static string EncodeJavaScriptString(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }
            StringBuilder builder = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                // Letters, digits, space, period and comma pass through unchanged.
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == ' ' || c == '.' || c == ',')
                {
                    builder.Append(c);
                }
                else
                {
                    builder.Append("\\u").Append(((int)c).ToString("x4"));
                }
            }
            return builder.ToString();
        }
        #endregion
    }
}
