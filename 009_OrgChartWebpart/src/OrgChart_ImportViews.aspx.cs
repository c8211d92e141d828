/*
 * Uploads a view definition file, reads it as text and hands it to ViewImporterFactory, which
 * returns an importer for the web part WpId or null. When there is an importer, the page runs it
 * and goes back to the calling page. An empty upload, an unrecognised file or any exception keeps
 * the user on the page with a message in lblError.
 */
using System;
using System.IO;
using System.Text;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using OrgChart_BOL;
using OrgChart_BOL.ImportExport;
using OrgChart_DAL;
using Logger = OrgChart_BOL.Logger;

namespace OrgChart_Webpart
{
    /// <summary>
    /// Layouts page OrgChart_ImportViews.aspx: uploads a .1vd file (as the export page writes
    /// it) and creates its views in the web part's view list. The query string carries Source
    /// and WpId.
    /// </summary>
    public class OrgChart_ImportViews : OrgChartLayoutsPage
    {
        protected Label lblError;
        protected HtmlInputFile fuViews;
        protected Button btnSubmit;
        protected Button btnCancel;


        protected void Page_Load(object sender, EventArgs e)
        {
            Localization.FillResources();
            // A Label keeps its text in view state, so clearing it on every load stops an earlier
            // error from showing again after the next postback.
            lblError.Text = string.Empty;
        }

        protected void btnSubmit_Click(object sender, EventArgs e)
        {
            try
            {
                string xml = GetUploadedXml();
                // An empty or missing upload never reaches the factory; both cases end in the same
                // message as an unrecognised file.
                ViewImporter importer = string.IsNullOrEmpty(xml) ? null : ViewImporterFactory.CreateViewImporter(WpId, xml);
                if (importer == null)
                {
                    lblError.Text = "The file is not a view definition file of this product (version 4.0.1.9 or later).";
                    return;
                }
                importer.Import();
                RedirectToCallingPage();
            }
            catch (Exception ex)
            {
                Logger.Instance.LogComment(ex.ToString());
                // The message is HTML-encoded because a Label writes its text into the page
                // unescaped; the full exception goes only to the log.
                lblError.Text = Server.HtmlEncode(ex.Message);
            }
        }

        protected void btnCancel_Click(object sender, EventArgs e)
        {
            RedirectToCallingPage();
        }

        private string GetUploadedXml()
        {
            // A browser posts an empty file part when no file is chosen, so ContentLength 0 counts
            // as no upload.
            if (fuViews.PostedFile == null || fuViews.PostedFile.ContentLength == 0)
            {
                return null;
            }
            // This StreamReader constructor also honours a byte order mark, so a UTF-16 file with
            // a BOM is read correctly; without a BOM, the bytes are decoded as UTF-8.
            using (StreamReader reader = new StreamReader(fuViews.PostedFile.InputStream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
