/*
 * Answers a request with one chart view as a UTF-8 CSV attachment. It reads the web part id, view
 * id and depth from the query string, builds the view's diagram and writes its tree. When the view
 * is missing, the tree is empty, or loading throws, it writes a script instead; the script shows a
 * localized message and sends the browser back to the export page or the current web.
 */
using System;
using System.Text;
using System.Web;
using BraleTo.SharePoint.CysaVik.Common;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;

namespace BraleTo.SharePoint.CysaVik.Pages
{
    /// <summary>
    /// Sends the people of one view, down to the chosen depth, as a CSV file. The CcExportCsv page
    /// redirects here with wpid, viewid and TreeDepth.
    /// </summary>
    public class ExportCsvViewsHandler : IHttpHandler
    {
        public bool IsReusable
        {
            get { return false; }
        }

        public void ProcessRequest(HttpContext context)
        {
            string content = null;
            try
            {
                string wpId = context.Request.QueryString["wpid"] ?? String.Empty;
                int viewId = Utilities.ConvertStringToInt(context.Request.QueryString["viewid"]);
                int treeDepth = Utilities.ConvertStringToInt(context.Request.QueryString["TreeDepth"]);

                ChartView view = new ChartView(viewId, Utilities.Get1OrgChartViewListName(wpId));
                if (view.IsViewExists)
                {
                    // A depth of 0 or less keeps the depth stored with the view. For example,
                    // TreeDepth=3 sets DiagramDepth to 3, and both the diagram built next and
                    // ToCsv then get 3.
                    if (treeDepth > 0)
                    {
                        view.DiagramDepth = treeDepth;
                    }
                    Diagram diagram = new Diagram(view, null, new DefaultQualifier(view.DataSource));
                    if (diagram.TreeCollection != null && diagram.TreeCollection.Count > 0)
                    {
                        // content stays null when the view does not exist or the tree collection
                        // is null or empty. That case is reported below as an empty diagram, not
                        // as an export error.
                        content = diagram.TreeCollection.ToCsv(view, view.DiagramDepth);
                    }
                }
            }
            catch (Exception ex)
            {
                Utilities.LogException(ex, GetType());
                Alert(context, Utilities.GetLocalizedString("CysaVik", "ExportViews_Handler_Error_Exporting"));
                return;
            }

            if (string.IsNullOrEmpty(content))
            {
                Alert(context, Utilities.GetLocalizedString("CysaVik", "OrgChart_Msg_EmptyDiagram"));
                return;
            }

            // Content-Length is the byte count of the UTF-8 encoding, not the character count,
            // since non-ASCII names take more than one byte each.
            byte[] data = Encoding.UTF8.GetBytes(content);
            context.Response.Clear();
            context.Response.ContentType = "text/csv";
            context.Response.AddHeader("Content-Disposition", "attachment; filename=OrgChart.csv");
            context.Response.AddHeader("Content-Length", data.Length.ToString());
            context.Response.OutputStream.Write(data, 0, data.Length);
            context.Response.Flush();
            // CompleteRequest skips the rest of the pipeline without the thread abort that
            // Response.End raises.
            context.ApplicationInstance.CompleteRequest();
        }

        /// <summary>Shows the message and goes back to the export page.</summary>
        private static void Alert(HttpContext context, string message)
        {
            string back = context.Request.QueryString["ExportPageUrl"];
            if (string.IsNullOrEmpty(back))
            {
                back = SPContext.Current.Web.Url;
            }
            context.Response.Clear();
            context.Response.ContentType = "text/html";
            // Both the message and the return address are ECMAScript-encoded, so quotes or line
            // breaks in them stay inside the script's string literals.
            context.Response.Write("<script type=\"text/javascript\">alert(\"" + SPHttpUtility.EcmaScriptStringLiteralEncode(message)
                + "\"); window.location = \"" + SPHttpUtility.EcmaScriptStringLiteralEncode(back) + "\";</script>");
            context.ApplicationInstance.CompleteRequest();
        }
    }
}
