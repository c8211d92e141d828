// Stand-in for SharePoint's Microsoft.SharePoint.WebControls.ToolBarMenuButton: a toolbar
// button holding one Menu (Controls[0]) whose template collects the menu items. It renders a
// plain HTML drop-down: the menu text, and a hidden list of the items that a click shows.
namespace Microsoft.SharePoint.WebControls
{
    using System.Web.UI;
    using System.Web.UI.WebControls;

    public partial class ToolBarMenuButton : WebControl, INamingContainer
    {
        private readonly Menu menuControl;

        public ToolBarMenuButton()
        {
            menuControl = new Menu();
            menuControl.Template = new MenuTemplate();
            Controls.Add(menuControl);
        }

        public Menu MenuControl { get { return menuControl; } }

        public string Text
        {
            get { return menuControl.Text; }
            set { menuControl.Text = value; }
        }

        public string TemplateName { get; set; }

        public bool AlignToParent { get; set; }

        public MenuAlignment MenuAlignment
        {
            get { return menuControl.MenuAlignment; }
            set { menuControl.MenuAlignment = value; }
        }

        public MenuItemTemplate AddMenuItem(string id, string displayName, string imageUrl, string description, string navigateUrl, string onClickScript)
        {
            MenuItemTemplate item = new MenuItemTemplate(displayName, imageUrl);
            item.ID = id;
            item.Description = description;
            item.ClientOnClickNavigateUrl = navigateUrl;
            item.ClientOnClickScript = onClickScript;
            menuControl.Template.Controls.Add(item);
            return item;
        }

        public void AddMenuItemSeparator()
        {
            menuControl.Template.Controls.Add(new MenuSeparatorTemplate());
        }

        protected override void Render(HtmlTextWriter writer)
        {
            menuControl.RenderControl(writer);
        }
    }

    public partial class ActionsMenu : ToolBarMenuButton { }

    public partial class SettingsMenu : ToolBarMenuButton { }

    public partial class MWSActionsMenu : ToolBarMenuButton { }

    public partial class NewMenu : ToolBarMenuButton { }

    public partial class UploadMenu : ToolBarMenuButton { }

    public partial class SiteActions : ToolBarMenuButton { }
}
