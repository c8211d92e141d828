/*
 * Builds a toolbar-style web part from SharePoint menu controls. CreateChildControls lays out a
 * table with a left and a right custom menu on one row, and a third menu spanning a second row. A
 * PreRender handler registered in the constructor appends the core script and style sheet links,
 * with paths based on the current UI culture. Rendering wraps the children in a try block, so an
 * exception shows as encoded text instead of failing the page. The factory methods each store the
 * control they build in a field before returning it, and later calls overwrite that field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.WebControls;
using System.Web.UI.HtmlControls;
using System.Xml.Serialization;
using Menu = Microsoft.SharePoint.WebControls.Menu;

namespace OrgChart_Webpart
{
    /// <summary>
    /// Property XML for this web part is serialized under this namespace.
    /// </summary>
    [XmlRoot(Namespace = "OrgChart_Webpart")]
    public class LoggerWP : WebPart
    {
          /// <summary>
          /// Holds the table built by BuildMenuItems or BuildMenuItems1; each call replaces it with
          /// a new table.
          /// </summary>
          Table _tblMenu;
          AspMenu LeftMenu;
          ScriptLink sl1;
          ScriptLink sl2;
          CssLink cl;
          /// <summary>
          /// Each Test field is set by its matching Create method. TestToolBarMenuButton is shared
          /// by CreateSiteActionsMenu, CreateMyCustomMenu and CreateMyCustomMenu1, so it holds
          /// whichever of them ran last.
          /// </summary>
          ActionsMenu TestActionMenu;
          SettingsMenu TestSettingsMenu;
          MWSActionsMenu TestMWSActionsMenu;
          NewMenu TestNewMenu;
          UploadMenu TestUploadMenu;
          Menu TestNativeMenu;
          /// <summary>
          /// MyCustomLeftMenu must already be built before CreateMyCustomRightMenu1 runs, because
          /// that method reads its Controls collection.
          /// </summary>
          MyCustomMenu MyCustomLeftMenu;
          MyCustomMenu MyCustomRightMenu;
          ToolBarMenuButton TestToolBarMenuButton;


        public LoggerWP()
        {
            // Child controls are ensured before PreRender fires, so the links added by this
            // handler land after the menu table in the control collection.
            this.PreRender += new EventHandler(LoggerWP_PreRender);
        }

        void LoggerWP_PreRender(object sender, EventArgs e)
        {
            sl1 = new ScriptLink();
            sl1.Language = "javascript";
            // The folder comes from the UI culture's LCID; for example, a culture with LCID 1033
            // gives "/_layouts/1033/".
            sl1.AppRelativeTemplateSourceDirectory = "/_layouts/" + System.Threading.Thread.CurrentThread.CurrentUICulture.LCID + "/";
            sl1.Name = "owsbrows.js";

            sl2 = new ScriptLink();
            sl2.AppRelativeTemplateSourceDirectory = "/_layouts/" + System.Threading.Thread.CurrentThread.CurrentUICulture.LCID + "/";
            sl2.Language = "javascript";
            sl2.Name = "ows.js";

            cl = new CssLink();
            // The style sheet link uses the same per-culture layouts folder as the two scripts.
            cl.DefaultUrl = "/_layouts/" + System.Threading.Thread.CurrentThread.CurrentUICulture.LCID + "//styles/ows.css";

            // A new part instance is built for each request, so these links are added once per
            // request.
            this.Controls.Add(sl1);
            this.Controls.Add(sl2);
            this.Controls.Add(cl);
        }


  



        protected override void CreateChildControls()
        {
            // Only the menu table is built here; the script and style links come later, in the
            // PreRender handler.
            BuildMenuItems();
        }    


        /// <summary>
        /// An exception's message is written into the page as encoded text, so a failing child does
        /// not stop the rest of the page.
        /// </summary>
        protected override void RenderWebPart(HtmlTextWriter output)
        {
            try
            {


                // Any exception from a child's rendering is caught below, so output already
                // written before the failure stays on the page.
                this.RenderChildren(output);
               




            }
            catch (Exception ex)
            {
                output.WriteLine(Microsoft.SharePoint.Utilities.SPEncode.HtmlEncode(ex.Message));
            }
        }

        /// <summary>
        /// Alternative layout: a single row with one right-aligned cell holding the left custom
        /// menu. The row and cell created first are replaced before anything is added to them.
        /// </summary>
        private void BuildMenuItems1()
        {
            _tblMenu = new Table();
            _tblMenu.Width = Unit.Point(1000);
            TableRow tr = new TableRow();

                TableCell tc = new TableCell();

            tr = new TableRow();
         tc = new TableCell();
            tc.HorizontalAlign = HorizontalAlign.Right;
            tc.Controls.Add(CreateMyCustomLeftMenu());
                tr.Cells.Add(tc);
           
            _tblMenu.Rows.Add(tr);


            this.Controls.Add(_tblMenu);
        }

        /// <summary>
        /// Lays out a 1000-point table. Its first row holds a 100-pixel left menu cell, a filler
        /// cell and a 100-pixel right menu cell; a second row holds a single cell that spans all
        /// three columns.
        /// </summary>
        private void BuildMenuItems()
        {
            _tblMenu = new Table();
            _tblMenu.CssClass = "ms-menutoolbar";
            _tblMenu.Width = Unit.Point(1000);
            TableRow tr = new TableRow();

                TableCell tc = new TableCell();
                // An int converts implicitly to a Unit in pixels, so this cell is 100px wide.
                tc.Width = 100;
                tc.HorizontalAlign = HorizontalAlign.Left;
                tc.Controls.Add(CreateMyCustomLeftMenu());
                tr.Cells.Add(tc);               
                _tblMenu.Rows.Add(tr);

                tc = new TableCell();
                // The non-breaking space keeps the middle cell rendered, so it takes up the width
                // left over and pushes the right menu toward the table's right edge.
                tc.Text = "&nbsp;";
                tr.Cells.Add(tc);
                _tblMenu.Rows.Add(tr);

                tc = new TableCell();
                tc.HorizontalAlign = HorizontalAlign.Right;
                tc.Width = 100;                
                tc.Controls.Add(CreateMyCustomRightMenu());
                tr.Cells.Add(tc);
                _tblMenu.Rows.Add(tr);
               


             tr = new TableRow();

             tc = new TableCell();
            // Spans 3 columns to match the three cells in the first row.
            tc.ColumnSpan = 3;
            tc.HorizontalAlign = HorizontalAlign.Left;
            tc.Controls.Add(CreateMyCustomMenu());           
            tr.Cells.Add(tc);
           
            _tblMenu.Rows.Add(tr);
            _tblMenu.Rows.Add(tr);
            this.Controls.Add(_tblMenu);
        }

        /// <summary>
        /// Builds a horizontal AspMenu with one top item and two children beneath it.
        /// </summary>
        private AspMenu CreateMenu()
        {
            MenuItem iA = new MenuItem("Geo1");
            MenuItem iB = new MenuItem("Sam1");
            MenuItem iC = new MenuItem("Alex1");

            LeftMenu = new AspMenu();
            LeftMenu.ID = "LeftMenu";
            LeftMenu.Attributes.Remove("hover");
           
            SetMenuSettings(ref LeftMenu);
            // Set after SetMenuSettings because that method resets DynamicHorizontalOffset to 0;
            // this order leaves the fly-outs 100 pixels to the side.
            LeftMenu.DynamicHorizontalOffset = 100;

            LeftMenu.Items.Add(iA);
            LeftMenu.Items[0].ChildItems.Add(iB);
            LeftMenu.Items[0].ChildItems.Add(iC);


            return LeftMenu; 

        }

        private AspMenu CreateRightMenu()
        {
            MenuItem iA = new MenuItem("Right Menu");
            MenuItem iB = new MenuItem("Sam");
            MenuItem iC = new MenuItem("Alex Morgan");

            AspMenu RightMenu = new AspMenu();
            RightMenu.ID = "RightMenu";
            // SetMenuSettings runs after these assignments and sets orientation, display levels
            // and offset again. The offset therefore ends at 0, not -200, and only the text-align
            // style stays as set here.
            RightMenu.Orientation = Orientation.Horizontal;
            RightMenu.StaticDisplayLevels = 1;
            RightMenu.MaximumDynamicDisplayLevels =2;
            RightMenu.DynamicHorizontalOffset = -200;
            RightMenu.Style.Add("text-align", "Right");
            SetMenuSettings(ref RightMenu);




            RightMenu.Items.Add(iA);
            RightMenu.Items[0].ChildItems.Add(iB);

            RightMenu.Items[0].ChildItems.Add(iC);


            return RightMenu; 

        }

        private ActionsMenu CreateActionMenu()
        {
            TestActionMenu = new ActionsMenu();
            TestActionMenu.ID = "TestActionMenu";
            TestActionMenu.Text="Settings";
            TestActionMenu.AlignToParent = true;
            TestActionMenu.MenuAlignment = MenuAlignment.Center;

            // The arguments are the item id, display text, image URL, description, navigate URL
            // and client click script. The description is built from the child count at the moment
            // of the call.
            TestActionMenu.AddMenuItem("Alex","Alex","", "Alex is a good boy." + TestActionMenu.Controls.Count, "", "");

            return TestActionMenu;

        }

        private SettingsMenu CreateSettingsMenu()
        {
            TestSettingsMenu = new SettingsMenu();
            TestSettingsMenu.ID = "TestSettingsMenu";
            TestSettingsMenu.Text = "Settings";
            TestSettingsMenu.AlignToParent = true;
            TestSettingsMenu.MenuAlignment = MenuAlignment.Center;

            // Indexing Controls[0] throws if the menu has no child control yet when this runs.
            TestSettingsMenu.AddMenuItem("Alex", "Alex", "", "Alex is a good boy." + TestSettingsMenu.Controls[0].ToString() + TestSettingsMenu.Controls.Count, "", "");

            return TestSettingsMenu;

        }

        private MWSActionsMenu CreateMWSActionsMenu()
        {
            TestMWSActionsMenu = new MWSActionsMenu();
            TestMWSActionsMenu.ID = "TestMWSActionsMenu";
            TestMWSActionsMenu.Text = "TestMWSActionsMenu";
            TestMWSActionsMenu.AlignToParent = true;
            TestMWSActionsMenu.MenuAlignment = MenuAlignment.Center;

            // The description is built from TestSettingsMenu, so CreateSettingsMenu must have run
            // first or this line throws a null reference.
            TestMWSActionsMenu.AddMenuItem("Alex", "Alex", "", "Alex is a good boy." + TestSettingsMenu.Controls[0].ToString() + TestSettingsMenu.Controls.Count, "", "");

            return TestMWSActionsMenu;

        }

        private ToolBarMenuButton CreateSiteActionsMenu()
        {
            // A SiteActions instance is stored in the shared ToolBarMenuButton field, replacing
            // whatever the other factories put there.
            TestToolBarMenuButton = new SiteActions();
            TestToolBarMenuButton.ID = "TestSiteActions";
            TestToolBarMenuButton.Text = "TestSiteActions";
            TestToolBarMenuButton.AlignToParent = true;
            TestToolBarMenuButton.MenuAlignment = MenuAlignment.Center;

            TestToolBarMenuButton.AddMenuItem("Create", "Create", "", "Create a View of Organisation chart" +TestToolBarMenuButton.Controls.Count, "", "");

            return TestToolBarMenuButton;

        }

        /// <summary>
        /// Builds the menu shown in the spanning second row of BuildMenuItems; its single item
        /// carries no navigate URL.
        /// </summary>
        private ToolBarMenuButton CreateMyCustomMenu()
        {
            TestToolBarMenuButton = new MyCustomMenu();
            TestToolBarMenuButton.ID = "TestSiteActions";
            TestToolBarMenuButton.Text = "TestSiteActions";
            TestToolBarMenuButton.AlignToParent = true;
            TestToolBarMenuButton.MenuAlignment = MenuAlignment.Center;

            TestToolBarMenuButton.AddMenuItem("Create", "Create", "", "Create a View of Organisation chart" + TestToolBarMenuButton.Controls.Count, "", "");

            return TestToolBarMenuButton;

        }
        private ToolBarMenuButton CreateMyCustomMenu1()
        {
            TestToolBarMenuButton = new MyCustomMenu();
            TestToolBarMenuButton.ID = "TestSiteActions";
            TestToolBarMenuButton.Text = "Settings";
            TestToolBarMenuButton.TemplateName = "TestSiteActions";
            TestToolBarMenuButton.AlignToParent = true;
            TestToolBarMenuButton.MenuAlignment = MenuAlignment.Left;
            // AddMenuItem returns the item template it created, so its properties can be read or
            // adjusted after it is added.
            MenuItemTemplate mTemp = TestToolBarMenuButton.AddMenuItem("ModifyView", "Modify View", "", "Alex is a good boy." + TestToolBarMenuButton.Controls[0].ToString() + TestToolBarMenuButton.Controls.Count, "", "");            
            String Val = mTemp.Text;

            return TestToolBarMenuButton;

        }
        /// <summary>
        /// Builds the left "Settings" menu with three items. The first two navigate to the
        /// create-view layouts page, and the third has an empty navigate URL.
        /// </summary>
        private MyCustomMenu CreateMyCustomLeftMenu()
        {
            MyCustomLeftMenu = new MyCustomMenu();
            MyCustomLeftMenu.ID = "SettingsMenu";
            MyCustomLeftMenu.Text = "Settings";
            MyCustomLeftMenu.AlignToParent = true;
            MyCustomLeftMenu.MenuAlignment = MenuAlignment.Left;

            MyCustomLeftMenu.AddMenuItem("LeftMenu1", "Create View", "/_layouts/images/MenuAddColumn.gif", "Alex is a good boy." + MyCustomLeftMenu.Controls[0].ToString() + MyCustomLeftMenu.Controls.Count, "/_layouts/OrgChart Web Pages/OrgChart_CreateView.aspx", "");
            MyCustomLeftMenu.AddMenuItem("LeftMenu2", "Modify this View", "/_layouts/images/MenuAddView.gif", "Alex is a good boy." + MyCustomLeftMenu.Controls[0].ToString() + MyCustomLeftMenu.Controls.Count, "/_layouts/OrgChart Web Pages/OrgChart_CreateView.aspx", "");
            MyCustomLeftMenu.AddMenuItem("LeftMenu3", "Manage People", "/_layouts/images/MenuListSettings.gif", "Alex is a good boy." + MyCustomLeftMenu.Controls[0].ToString() + MyCustomLeftMenu.Controls.Count, "", "");

            return MyCustomLeftMenu;

        }

        /// <summary>
        /// Builds the right "View" menu with the same three items as the left menu, using its own
        /// item ids and a template name.
        /// </summary>
        private MyCustomMenu CreateMyCustomRightMenu()
        {
            MyCustomRightMenu = new MyCustomMenu();
            MyCustomRightMenu.ID = "ViewMenu";
            MyCustomRightMenu.Text = "View";
            MyCustomRightMenu.AlignToParent = true;
            MyCustomRightMenu.MenuAlignment = MenuAlignment.Center;

            // The template name is set before any items are added.
            MyCustomRightMenu.TemplateName = "TestSiteActions";
            MyCustomRightMenu.AddMenuItem("RightMenu1", "Create View", "/_layouts/images/MenuAddColumn.gif", "Alex is a good boy." + MyCustomRightMenu.Controls[0].ToString() + MyCustomRightMenu.Controls.Count, "/_layouts/OrgChart Web Pages/OrgChart_CreateView.aspx", "");
            MyCustomRightMenu.AddMenuItem("RightMenu2", "Modify this View", "/_layouts/images/MenuAddView.gif", "Alex is a good boy." + MyCustomRightMenu.Controls[0].ToString() + MyCustomRightMenu.Controls.Count, "/_layouts/OrgChart Web Pages/OrgChart_CreateView.aspx", "");
            MyCustomRightMenu.AddMenuItem("RightMenu3", "Manage People", "/_layouts/images/MenuListSettings.gif", "Alex is a good boy." + MyCustomRightMenu.Controls[0].ToString() + MyCustomRightMenu.Controls.Count, "", "");

            return MyCustomRightMenu;

        }

        /// <summary>
        /// Variant of the right menu whose item descriptions read MyCustomLeftMenu, which therefore
        /// must be non-null when this is called.
        /// </summary>
        private MyCustomMenu CreateMyCustomRightMenu1()
        {
            MyCustomRightMenu = new MyCustomMenu();
            MyCustomRightMenu.ID = "ViewMenu";
            MyCustomRightMenu.Text = "View";
            MyCustomRightMenu.AlignToParent = true;
            MyCustomRightMenu.MenuAlignment = MenuAlignment.Center;

            MyCustomRightMenu.AddMenuItem("RightMenu1", "Create View", "/_layouts/images/MenuAddColumn.gif", "Alex is a good boy." + MyCustomLeftMenu.Controls[0].ToString() + MyCustomLeftMenu.Controls.Count, "/_layouts/OrgChart Web Pages/OrgChart_CreateView.aspx", "");
            MyCustomRightMenu.AddMenuItem("RightMenu2", "Modify this View", "/_layouts/images/MenuAddView.gif", "Alex is a good boy." + MyCustomLeftMenu.Controls[0].ToString() + MyCustomLeftMenu.Controls.Count, "/_layouts/OrgChart Web Pages/OrgChart_CreateView.aspx", "");
            MyCustomRightMenu.AddMenuItem("RightMenu3", "Manage People", "/_layouts/images/MenuListSettings.gif", "Alex is a good boy." + MyCustomLeftMenu.Controls[0].ToString() + MyCustomLeftMenu.Controls.Count, "", "");

            return MyCustomRightMenu;

        }

        private NewMenu CreateNewMenu()
        {
            TestNewMenu = new NewMenu();
            TestNewMenu.ID = "TestSiteActions";
            TestNewMenu.Text = "TestSiteActions";
            TestNewMenu.AlignToParent = true;
            TestNewMenu.MenuAlignment = MenuAlignment.Center;

            TestNewMenu.AddMenuItem("Alex", "Alex", "", "Alex is a good boy." + TestNewMenu.Controls[0].ToString() + TestNewMenu.Controls.Count, "", "");

            return TestNewMenu;

        }

        private UploadMenu CreateUploadMenu()
        {
            TestUploadMenu = new UploadMenu();
            TestUploadMenu.ID = "TestUploadMenu";
            TestUploadMenu.Text = "TestUploadMenu";
            TestUploadMenu.AlignToParent = true;
            TestUploadMenu.MenuAlignment = MenuAlignment.Center;

            TestUploadMenu.AddMenuItem("Alex", "Alex", "", "Alex is a good boy." + TestUploadMenu.Controls[0].ToString() + TestUploadMenu.Controls.Count, "", "");

            return TestUploadMenu;

        }

        private Menu CreateNativeMenu()
        {
            TestNativeMenu = new Menu();
            TestNativeMenu.ID = "TestNativeMenu";
            TestNativeMenu.Text = "TestNativeMenu";
            TestNativeMenu.MenuAlignment = MenuAlignment.Center;

            // An empty MenuTemplate is assigned, so the menu has no items to show.
            TestNativeMenu.Template = new MenuTemplate();

            return TestNativeMenu;

        }

        /// <summary>
        /// Applies the shared horizontal layout and the top-navigation CSS classes to an AspMenu.
        /// Callers that need a different offset must set it after this call, because this method
        /// sets DynamicHorizontalOffset to 0.
        /// </summary>
        private void SetMenuSettings(ref AspMenu _mnuSettings)
        {
            _mnuSettings.Orientation = Orientation.Horizontal;
            _mnuSettings.StaticDisplayLevels = 1;
            _mnuSettings.MaximumDynamicDisplayLevels = 2;
            _mnuSettings.DynamicHorizontalOffset = 0;
            _mnuSettings.StaticPopOutImageUrl = "/_layouts/images/menudark.gif";
            _mnuSettings.StaticPopOutImageTextFormatString = "";
            _mnuSettings.DynamicHoverStyle.BackColor = System.Drawing.Color.FromName("#CBE3F0");
            _mnuSettings.SkipLinkText = "";
            _mnuSettings.StaticSubMenuIndent = Unit.Pixel(0);           
            _mnuSettings.CssClass = "ms-topNavContainer";
            _mnuSettings.AccessKey = "t";

            // With view state off, the menu keeps no state between postbacks; it is rebuilt from
            // code in CreateChildControls on each request.
            _mnuSettings.EnableViewState = false;           
            _mnuSettings.StaticMenuStyle.CssClass = "";
            _mnuSettings.StaticMenuItemStyle.CssClass = "ms-topnav";
            _mnuSettings.StaticMenuItemStyle.ItemSpacing = Unit.Pixel(0);
            _mnuSettings.StaticSelectedStyle.CssClass = "ms-topnavselected";
            _mnuSettings.StaticHoverStyle.CssClass = "ms-topNavHover";
            _mnuSettings.DynamicMenuStyle.BackColor = System.Drawing.Color.FromName("#F2F3F4");
            _mnuSettings.DynamicMenuStyle.BorderColor = System.Drawing.Color.FromName("#A7B4CE");
            _mnuSettings.DynamicMenuStyle.BorderWidth = Unit.Pixel(1);
            _mnuSettings.DynamicMenuItemStyle.CssClass = "ms-topNavHover";
            _mnuSettings.DynamicHoverStyle.CssClass = "ms-topNavFlyOutsHover";
            _mnuSettings.DynamicSelectedStyle.CssClass = "ms-topNavFlyOutsSelected";
        }
    }

    /// <summary>
    /// Behaves like ToolBarMenuButton: the Visible override only forwards to the base property, so
    /// its value is stored and read exactly as in the base class.
    /// </summary>
    public class MyCustomMenu : ToolBarMenuButton
    {
        public override bool Visible
        {
            get
            {
                return base.Visible;
            }
            set
            {
                base.Visible = value;
            }
        }
          
    }
}
