/*
 * Serves the views of one web part as a downloadable file. The query string supplies the web part
 * id and an audience, an exporter built for that id produces text, and the handler writes that
 * text as a UTF-8 attachment. On failure or empty output it instead writes a script that shows a
 * localized alert and sends the browser back to the export page, carrying the Source and wpid
 * parameters along.
 */
using System;
using System.Text;
using System.Web;

using Microsoft.SharePoint.Utilities;
using BraleTo.SharePoint.CysaVik.Common;
using BraleTo.SharePoint.CysaVik.ImportExport;
using Microsoft.SharePoint;

namespace BraleTo.SharePoint.CysaVik.Pages
{
    /// <summary>
    /// Handles exporting views down to the client as a file.
    /// </summary>
    public class ExportViewsHandler : IHttpHandler
    {
        /// <summary>
        /// Gives an empty string, never null, when the WpId query parameter is missing or empty.
        /// </summary>
        public string WpId
        {
            get
            {
                if (!String.IsNullOrEmpty(HttpContext.Current.Request.QueryString["WpId"]))
                {
                    return HttpContext.Current.Request.QueryString["WpId"];
                }

                return String.Empty;
            }
        }

        public string ViewListName
        {
            get
            {
                return Utilities.Get1OrgChartViewListName(WpId);
            }
        }

        public Audience ViewType
        {
            get
            {
                string queryParam = HttpContext.Current.Request.QueryString["ViewType"];
                Audience viewType = Audience.None;

                // An absent parameter, or a value that does not parse as an Audience member, falls
                // back to Audience.None instead of failing the request.
                if (!string.IsNullOrEmpty(queryParam))
                {
                    try
                    {
                        viewType = (Audience)Enum.Parse(typeof(Audience), queryParam);
                    }
                    catch
                    {
                        return Audience.None;
                    }
                }

                return viewType;
            }
        }        

        public string ExportPageUrl
        {
            get
            {
                if (!String.IsNullOrEmpty(HttpContext.Current.Request.QueryString["ExportPageUrl"]))
                {
                    return HttpContext.Current.Request.QueryString["ExportPageUrl"];
                }

                return String.Empty;
            }
        }

        #region IHttpHandler Members

        /// <summary>
        /// False, so the instance is not pooled across requests; the properties read
        /// HttpContext.Current on every access anyway.
        /// </summary>
        public bool IsReusable
        {
            get { return false; }
        }

        public void ProcessRequest(HttpContext context)
        {
            try
            {
                // The inner try keeps exporter failures, which have their own message, apart from
                // failures while writing the response, which the outer catch reports.
                string exportedContent = null;
                //request the formatted view data for export.
                try
                {
                    var exporter  = ViewExporterFactory.CreateViewExporter(WpId);
                    exporter.AudienceType = ViewType;
                    exportedContent = exporter.Export();
                }
                catch (Exception ex)
                {
                    HandleException(ex);
                    Alert(context, Utilities.GetLocalizedString("CysaVik", "ExportViews_Handler_Error_Exporting"));
                }                

                // A null or empty export is treated as having no views and shows a message instead
                // of sending an empty file.
                if (!string.IsNullOrEmpty(exportedContent))
                {
                    //write out the view data to the response output stream as an attachment.
                    //this prompts the client to download this file instead of attempting to display it
                    //in their current browser
                    byte[] data = Encoding.UTF8.GetBytes(exportedContent);

                    context.Response.Clear();
                    context.Response.ClearHeaders();
                    context.Response.ContentType = "text/plain";
                    context.Response.AddHeader("Content-Disposition", "attachment; filename=views.1vd");
                    // Content-Length uses the encoded byte count and not the string length, since
                    // a character like é takes two bytes in UTF-8.
                    context.Response.AddHeader("Content-Length", data.Length.ToString());
                    context.Response.OutputStream.Write(data, 0, data.Length);
                    context.Response.Flush();
                    // Ends the request without the ThreadAbortException of Response.End, which
                    // the catch below would take for a failure.
                    HttpContext.Current.ApplicationInstance.CompleteRequest();
                }
                else
                {
                    Alert(context, Utilities.GetLocalizedString("CysaVik", "ExportViews_Handler_NoViewsMessage")
                        );
                }
            }
            catch (Exception ex)
            {
                HandleException(ex);
                Alert(context, Utilities.GetLocalizedString("CysaVik", "ExportViews_Handler_Error_WritingFileToResponse"));
            }

        }

        private void Alert(HttpContext context, string message)
        {
            // Clears anything already buffered, including download headers, so the browser
            // receives only the alert script.
            context.Response.Clear();
            context.Response.ClearHeaders();
            // Converts the site URL to the alternate access URL for the zone of the current
            // request, so the redirect uses the address the user came in on.
            string exportViewPageUrl = SPUtility.AlternateServerUrlFromHttpRequestUrl(new Uri(SPContext.Current.Web.Url)
                            ).ToString() + "/_layouts/CysaVik/Pages/CCExportViews.aspx";
            if (HttpContext.Current.Request.QueryString["Source"] != null)            
                exportViewPageUrl += "?Source=" + HttpUtility.UrlEncode(HttpContext.Current.Request.QueryString["Source"].ToString());            
            // The wpid is joined with & when Source has already started a query string, giving
            // "...CCExportViews.aspx?Source=x&wpid=y", and with ? otherwise; both values are
            // URL-encoded.
            if (HttpContext.Current.Request.QueryString["wpid"] != null)
                exportViewPageUrl = exportViewPageUrl + (exportViewPageUrl.Contains("?") ? "&" : "?") + "wpid=" + HttpUtility.UrlEncode(HttpContext.Current.Request.QueryString["wpid"].ToString());

            // The message is encoded for the JavaScript string literal it goes into.
            context.Response.Write("<script type=\"text/javascript\" language=\"javascript\" > alert(\""
                + SPHttpUtility.EcmaScriptStringLiteralEncode(message) + "\"); window.location = \"" + exportViewPageUrl + "\";</script>");
            context.Response.Flush();
            HttpContext.Current.ApplicationInstance.CompleteRequest();
        }

        #endregion

        private static void HandleException(Exception ex)
        {
            // The trace provider is registered and unregistered around each single write, so every
            // logged exception pays that setup cost.
            TraceProvider.RegisterTraceProvider();
            TraceProvider.WriteTrace(ex, typeof(ExportViewsHandler));
            TraceProvider.UnregisterTraceProvider();
        }

    }
}
