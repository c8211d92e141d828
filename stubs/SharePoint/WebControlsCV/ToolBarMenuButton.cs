// Stand-in for SharePoint's toolbar menus (Microsoft.SharePoint.WebControls.ToolBarMenuButton,
// MenuItemTemplate, MenuAlignment): a menu title that opens a plain list of item links (image, text,
// navigate URL or client script) and separators.
namespace Microsoft.SharePoint.WebControls
{
    using System;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    public enum MenuAlignment { Left, Right, Center, Bottom }

    public partial class MenuItemTemplate : WebControl
    {
        public string Text { get; set; }
        public string Description { get; set; }
        public string ImageUrl { get; set; }
        public string ClientOnClickNavigateUrl { get; set; }
        public string ClientOnClickScript { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "ms-MenuUIItem");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.AddAttribute(HtmlTextWriterAttribute.Href, String.IsNullOrEmpty(ClientOnClickNavigateUrl) ? "javascript:void(0)" : ClientOnClickNavigateUrl);
            if (!String.IsNullOrEmpty(ClientOnClickScript)) writer.AddAttribute(HtmlTextWriterAttribute.Onclick, ClientOnClickScript);
            if (!String.IsNullOrEmpty(Description)) writer.AddAttribute(HtmlTextWriterAttribute.Title, Description);
            writer.RenderBeginTag(HtmlTextWriterTag.A);
            if (!String.IsNullOrEmpty(ImageUrl))
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Src, ImageUrl);
                writer.AddAttribute(HtmlTextWriterAttribute.Alt, "");
                writer.RenderBeginTag(HtmlTextWriterTag.Img);
                writer.RenderEndTag();
            }
            writer.WriteEncodedText(Text ?? "");
            writer.RenderEndTag();
            writer.RenderEndTag();
        }
    }

    public partial class ToolBarMenuButton : WebControl, INamingContainer
    {
        private readonly MenuTitle menuControl = new MenuTitle();
        private readonly Panel items = new Panel();

        public ToolBarMenuButton()
        {
            MenuAlignment = MenuAlignment.Left;
        }

        public bool AlignToParent { get; set; }
        public MenuAlignment MenuAlignment { get; set; }

        /// <summary>The menu's title (SharePoint's Menu control).</summary>
        public MenuTitle MenuControl { get { return menuControl; } }

        public MenuItemTemplate AddMenuItem(string id, string displayText, string imageUrl, string description, string navigateUrl, string onClickScript)
        {
            EnsureChildControls();
            MenuItemTemplate item = new MenuItemTemplate
            {
                ID = id, Text = displayText, ImageUrl = imageUrl, Description = description,
                ClientOnClickNavigateUrl = navigateUrl, ClientOnClickScript = onClickScript
            };
            items.Controls.Add(item);
            return item;
        }

        public void AddMenuItemSeparator()
        {
            EnsureChildControls();
            items.Controls.Add(new LiteralControl("<hr class=\"ms-MenuUISeparator\" />"));
        }

        protected override void CreateChildControls()
        {
            if (!Controls.Contains(menuControl)) Controls.Add(menuControl);
            if (!Controls.Contains(items))
            {
                items.ID = "items";
                Controls.Add(items);
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            EnsureChildControls();
            string itemsId = items.ClientID;
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "ms-menutoolbar");
            writer.RenderBeginTag(HtmlTextWriterTag.Span);
            writer.AddAttribute(HtmlTextWriterAttribute.Href, "javascript:void(0)");
            writer.AddAttribute(HtmlTextWriterAttribute.Onclick,
                "var m=document.getElementById('" + itemsId + "');m.style.display=m.style.display=='none'?'block':'none';return false;");
            menuControl.RenderTitle(writer);
            items.Style[HtmlTextWriterStyle.Display] = "none";
            items.Style[HtmlTextWriterStyle.Position] = "absolute";
            items.CssClass = "ms-MenuUI";
            items.RenderControl(writer);
            writer.RenderEndTag();
        }

        /// <summary>The title link of the menu.</summary>
        public partial class MenuTitle : WebControl
        {
            public string Text { get; set; }
            public string TextCssClass { get; set; }

            internal void RenderTitle(HtmlTextWriter writer)
            {
                if (!String.IsNullOrEmpty(ID)) writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
                if (!String.IsNullOrEmpty(ToolTip)) writer.AddAttribute(HtmlTextWriterAttribute.Title, ToolTip);
                if (!String.IsNullOrEmpty(TextCssClass)) writer.AddAttribute(HtmlTextWriterAttribute.Class, TextCssClass);
                writer.RenderBeginTag(HtmlTextWriterTag.A);
                writer.WriteEncodedText(Text ?? "");
                writer.RenderEndTag();
            }

            protected override void Render(HtmlTextWriter writer) { }
        }
    }
}
