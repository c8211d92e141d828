/*
 * Shows a loading indicator for a web part that renders slowly. During CreateChildControls it
 * writes a centred "Operation in Progress..." overlay and its script straight to the response,
 * then flushes the response so the browser shows the overlay before the rest of the page arrives.
 * It also registers a script block that calls HideWait, which is emitted with the page itself, so
 * the overlay is hidden once the page has loaded. The request is then held for ten seconds before
 * rendering goes on.
 */
using System;
using System.Security.Principal;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Serialization;
using Microsoft.SharePoint.WebPartPages;
using System.Threading;

namespace OrgChart_Webpart
{
	/// <summary>
	/// Custom Web Part
	/// </summary>
    [ToolboxData("<{0}:LoadingTest runat=server></{0}:LoadingTest>"),
        XmlRoot(Namespace = "OrgChart_Webpart")]
    public class LoadingTest : Microsoft.SharePoint.WebPartPages.WebPart
    {

        #region Fields - Private

        private Button btnTest;

        #endregion
        #region Methods - Protected

        /// <summary>
        /// For Creating child controls
        /// </summary>
        protected override void CreateChildControls()
        {
            Page.RegisterClientScriptBlock("HideWait", "<script>HideWait();</script>");
            LoadDataDisplay();
            btnTest = new Button();
            btnTest.Text = "Test Button";
            Controls.Add(btnTest);
            // This blocks the request thread for 10,000 ms, which keeps the flushed overlay
            // visible for that long.
            Thread.Sleep(10000);
        }
        private void LoadDataDisplay()
        {

            // Everything here goes to the response before the page's own markup, so the overlay
            // and its functions exist by the time the registered HideWait call runs.
            Page.Response.Write("<div id='divTimePlease' style='position:absolute;'><table><tr><td><img src='_layouts/images/GEARS_AN.GIF'/></td><td style='width:5px; white-space:nowrap'></td><td style ='font-family :Verdana;font-weight:bold;'>Operation in Progress...</td></tr></table></div>");
            Page.Response.Write("<script>");
            Page.Response.Write("function StartShowWait()");
            Page.Response.Write("{");
            // This centres an assumed box of about 200 by 150; a body 1000 wide and 600 high gives
            // left 400 and top 225.
            Page.Response.Write("var winl = (document.body.clientWidth - 200) / 2;");
            Page.Response.Write("var wint = (document.body.clientHeight - 150) / 2;");
            Page.Response.Write("divTimePlease.style.top=wint;");
            Page.Response.Write("divTimePlease.style.left=winl;");
            Page.Response.Write("divTimePlease.style.visibility = 'visible';");
            Page.Response.Write("}");
            Page.Response.Write("function HideWait()");
            Page.Response.Write("{");
            Page.Response.Write("divTimePlease.style.visibility = 'hidden';");
            Page.Response.Write("}");
            Page.Response.Write("StartShowWait();");
            Page.Response.Write("</script>");
            // Flushing sends the partial response immediately, so the overlay appears while the
            // server is still working.
            Page.Response.Flush();
        }
        /// <summary>
        /// To render WebPart
        /// </summary>
        /// <param name="output"></param>
        protected override void RenderWebPart(HtmlTextWriter output)
        {
            // Only the child controls are rendered, which here means just the test button.
            RenderChildren(output);

        }

        #endregion
    }
}
