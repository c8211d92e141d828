// Stand-in for SharePoint's Microsoft.SharePoint.WebControls.Menu, MenuTemplate,
// MenuItemTemplate, MenuSeparatorTemplate and the MenuAlignment enum: the menu renders its text
// as a link that shows or hides the list of its template's items (plain HTML and script).
namespace Microsoft.SharePoint.WebControls
{
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    public enum MenuAlignment
    {
        Left,
        Right,
        Center,
        Bottom
    }

    public partial class Menu : WebControl
    {
        public string Text { get; set; }

        public string TextCssClass { get; set; }

        public MenuAlignment MenuAlignment { get; set; }

        public MenuTemplate Template { get; set; }

        /// <summary>
        /// The item list is a plain div toggled by inline script, not SharePoint's core.js menu.
        /// Any alignment other than Right places it at the left.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            string listId = ClientID + "_items";
            writer.Write("<span class=\"ms-menu\" id=\"" + ClientID + "\" style=\"position:relative\">");
            writer.Write("<a href=\"#\" class=\"" + HttpUtility.HtmlAttributeEncode(TextCssClass) + "\" title=\"" + HttpUtility.HtmlAttributeEncode(ToolTip)
                + "\" onclick=\"var m=document.getElementById('" + listId + "');m.style.display=(m.style.display=='none'?'block':'none');return false;\">"
                + HttpUtility.HtmlEncode(Text) + " &#9660;</a>");
            writer.Write("<div id=\"" + listId + "\" style=\"display:none;position:absolute;" + (MenuAlignment == MenuAlignment.Right ? "right" : "left")
                + ":0;z-index:100;background:#F2F3F4;border:1px solid #A7B4CE;white-space:nowrap;text-align:left\">");
            if (Template != null)
            {
                Template.RenderControl(writer);
            }
            writer.Write("</div></span>");
        }
    }

    public partial class MenuTemplate : Control { }

    public partial class MenuItemTemplate : Control
    {
        public MenuItemTemplate() { }

        public MenuItemTemplate(string text, string imageUrl)
        {
            Text = text;
            ImageUrl = imageUrl;
        }

        public string Text { get; set; }

        public string ImageUrl { get; set; }

        public string Description { get; set; }

        public string ClientOnClickNavigateUrl { get; set; }

        public string ClientOnClickScript { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<div class=\"ms-MenuUIItem\" style=\"padding:2px 6px\"><a id=\"" + ID + "\" href=\""
                + HttpUtility.HtmlAttributeEncode(string.IsNullOrEmpty(ClientOnClickNavigateUrl) ? "#" : ClientOnClickNavigateUrl) + "\"");
            if (!string.IsNullOrEmpty(ClientOnClickScript))
            {
                writer.Write(" onclick=\"" + HttpUtility.HtmlAttributeEncode(ClientOnClickScript) + "\"");
            }
            writer.Write(">");
            if (!string.IsNullOrEmpty(ImageUrl))
            {
                writer.Write("<img src=\"" + HttpUtility.HtmlAttributeEncode(ImageUrl) + "\" width=\"16\" height=\"16\" alt=\"\" style=\"border:0\"/> ");
            }
            writer.Write(HttpUtility.HtmlEncode(Text) + "</a>");
            if (!string.IsNullOrEmpty(Description))
            {
                writer.Write("<div style=\"color:gray;font-size:smaller\">" + HttpUtility.HtmlEncode(Description) + "</div>");
            }
            writer.Write("</div>");
        }
    }

    public partial class MenuSeparatorTemplate : Control
    {
        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<hr style=\"margin:2px 0\"/>");
        }
    }
}
