using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using BraleTo.SharePoint.CysaVik.Common;
using Microsoft.SharePoint;

namespace BraleTo.SharePoint.CysaVik.Pages
{
    /// <summary>
    /// Code-behind for CcSaveAsImage.aspx, which the Actions menu opens with the chart's control id
    /// and css URL. The page's script posts the chart's HTML from the opening window back to the
    /// page; the page turns it into a PNG with the HTML-to-image converter (the converter setting,
    /// wkhtmltoimage by default) and sends the picture.
    /// </summary>
    public class CcSaveAsImage : Page
    {
        /// <summary>Name of the appSettings entry with the converter's path.</summary>
        public const string ConverterSetting = "OrgChartImageConverter";

        protected HtmlInputHidden hdnChartHtml;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack || string.IsNullOrEmpty(hdnChartHtml.Value))
            {
                return;
            }
            try
            {
                // The page's script posts the HTML URL-encoded, so request validation lets it through.
                byte[] image = ConvertToImage(Uri.UnescapeDataString(hdnChartHtml.Value), Request.QueryString["cssurl"], SPContext.Current.Site.Url);
                Response.Clear();
                Response.ContentType = "image/png";
                Response.AddHeader("Content-Disposition", "attachment; filename=OrgChart.png");
                Response.OutputStream.Write(image, 0, image.Length);
                Response.Flush();
                Context.ApplicationInstance.CompleteRequest();
            }
            catch (Exception ex)
            {
                Utilities.LogException(ex, GetType());
                Response.Write(HttpUtility.HtmlEncode(Utilities.GetLocalizedString("Orgchart_UnknownError")));
            }
        }

        /// <summary>
        /// Writes the chart into an HTML file (with the chart's style sheet, and the site as its base
        /// address, so the chart's /_layouts/... pictures load) and runs the converter on it; returns
        /// the PNG's bytes.
        /// </summary>
        public static byte[] ConvertToImage(string chartHtml, string cssUrl, string siteUrl)
        {
            string folder = Path.Combine(Path.GetTempPath(), "CysaVikImage" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                string htmlPath = Path.Combine(folder, "chart.html");
                string imagePath = Path.Combine(folder, "chart.png");
                StringBuilder html = new StringBuilder("<html><head><meta charset=\"utf-8\" />");
                if (!string.IsNullOrEmpty(siteUrl))
                {
                    html.Append("<base href=\"").Append(HttpUtility.HtmlAttributeEncode(siteUrl.TrimEnd('/') + "/")).Append("\" />");
                }
                if (!string.IsNullOrEmpty(cssUrl))
                {
                    html.Append("<link rel=\"stylesheet\" type=\"text/css\" href=\"").Append(HttpUtility.HtmlAttributeEncode(cssUrl)).Append("\" />");
                }
                html.Append("</head><body>").Append(chartHtml).Append("</body></html>");
                File.WriteAllText(htmlPath, html.ToString(), Encoding.UTF8);

                string converter = ConfigurationManager.AppSettings[ConverterSetting];
                ProcessStartInfo start = new ProcessStartInfo(string.IsNullOrEmpty(converter) ? "wkhtmltoimage" : converter,
                    "--quiet --format png \"" + htmlPath + "\" \"" + imagePath + "\"");
                start.UseShellExecute = false;
                start.CreateNoWindow = true;
                using (Process process = Process.Start(start))
                {
                    if (!process.WaitForExit(60000))
                    {
                        process.Kill();
                        throw new TimeoutException("The HTML-to-image converter did not finish.");
                    }
                }
                if (!File.Exists(imagePath))
                {
                    throw new IOException("The HTML-to-image converter wrote no image.");
                }
                return File.ReadAllBytes(imagePath);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
