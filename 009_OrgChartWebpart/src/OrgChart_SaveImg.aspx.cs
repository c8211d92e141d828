using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Web.Configuration;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using OrgChart_DAL;
using PrintOperations = OrgChart_BOL.PrintOperations;

namespace OrgChart_Webpart
{
    /// <summary>
    /// Layouts page OrgChart_SaveImg.aspx, opened by the web part's save-as-image: converts the
    /// chart's saved HTML (FileName, under OrgChart Web Pages\OrgChartTempHTML) into the image
    /// ImgName with the HTML-to-image converter of the setting OrgChartImageConverter, and sends
    /// the image.
    /// </summary>
    public class OrgChart_SaveImg : System.Web.UI.Page
    {
        /// <summary>The converter run when the setting is missing (Debian package wkhtmltopdf).</summary>
        public const string DefaultImageConverter = "wkhtmltoimage";

        protected Label lblError;

        protected void Page_Load(object sender, EventArgs e)
        {
            Localization.FillResources();
            string fileName = Request.QueryString["FileName"];
            string imgName = Request.QueryString["ImgName"];
            // Only the names the web part writes: no folder may be named.
            if (fileName == null || imgName == null
                || !Regex.IsMatch(fileName, @"^Capture_[0-9A-Fa-f\-]+\.htm$") || !Regex.IsMatch(imgName, @"^OrgChart_[0-9A-Fa-f\-]+\.jpg$"))
            {
                lblError.Text = "The chart to save is not named.";
                return;
            }

            // where the web part saved the chart's HTML
            string folder = Path.Combine(PrintOperations.GetLayoutsPath(SPContext.Current.Site.WebApplication.Name), "OrgChart Web Pages", "OrgChartTempHTML");
            string converter = WebConfigurationManager.AppSettings["OrgChartImageConverter"];
            PrintOperations.ConvertToImage(string.IsNullOrEmpty(converter) ? DefaultImageConverter : converter, Path.Combine(folder, fileName), Path.Combine(folder, imgName));

            byte[] image = null;
            PrintOperations.GetImageBytes(Path.Combine(folder, imgName), ref image);
            if (image == null || image.Length == 0)
            {
                lblError.Text = "The chart could not be converted into an image.";
                return;
            }
            Response.Clear();
            Response.ContentType = "image/jpeg";
            Response.AddHeader("Content-Disposition", "attachment; filename=" + imgName);
            Response.BinaryWrite(image);
            Response.End();
        }
    }
}
