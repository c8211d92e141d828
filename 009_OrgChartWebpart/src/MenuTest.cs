/*
 * Builds a button, a prefilled text box and a hidden field as child controls and renders them in
 * the order they were added; no handler is attached to the button.
 */
using System;
using Microsoft.SharePoint.WebPartPages;
using System.Web.UI;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Xml;
using System.Xml.Serialization;
namespace OrgChart_Webpart
{
    [System.Xml.Serialization.XmlRoot(Namespace="OrgChart_Webpart")]
    [ToolboxData("<{0}:MenuTest runat=server></{0}:MenuTest>")]
    public class MenuTest : WebPart
    {
        HiddenField hidden;
        protected override void CreateChildControls()
        {
            Button btn = new Button();
            btn.Text = "Button1";
            this.Controls.Add(btn);

            // The hidden field is created first but added after the text box, so it renders last.
            hidden = new HiddenField();
            TextBox txt = new TextBox();
            txt.Text = "melderel";
            this.Controls.Add(txt);
            this.Controls.Add(hidden);
        }
        protected override void OnPreRender(EventArgs e)
        {
            
        }
        protected override void RenderWebPart(HtmlTextWriter output)
        {
            this.RenderChildren(output);
        }
    }
}
