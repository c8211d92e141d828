/*
 * Shows one user's name as a tree row. When the name is clicked, the row highlights itself and
 * asks the owning tree view's org chart to bring that user into view. The tree view, user and
 * parent row are plain settable references, and DataBind must run after DataSource is set to
 * refresh the text.
 */
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows;

namespace SilverlightOrg
{
    public partial class SLTreeItemControl : UserControl
    {
        private SLTreeView treeview;
        public SLTreeView Treeview
        {
            get { return treeview; }
            set { treeview = value; }
        }
        private User dataSource;
        public User DataSource
        {
            get { return dataSource; }
            set { dataSource = value; }
        }
        private SLTreeItemControl parentTreeItem;
        public SLTreeItemControl ParentTreeItem
        {
            get { return parentTreeItem; }
            set { parentTreeItem = value;}
        }

        public SLTreeItemControl()
        {
            this.InitializeComponent();
        }
        
        public void DataBind()
        {
            // A null user clears the name rather than keeping the previous text.
            if (this.DataSource == null)
            {
                this.TextBlockUserName.Text = string.Empty;
                return;
            }
            this.TextBlockUserName.Text = this.DataSource.UserName;
        }

        private void TextBlockUserName_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {            
            // Resolves to this class's own Focus, which hides the inherited one and only paints
            // the background blue; it does not take keyboard focus.
            this.Focus();
            if (this.DataSource != null && this.Treeview != null && this.Treeview.OrgChart != null)
            {
                this.Treeview.OrgChart.MoveNodeToViewport(this.DataSource);
            }
        }

        public void Focus()
        {
            this.LayoutRoot.SetValue(StackPanel.BackgroundProperty, new SolidColorBrush(Colors.Blue));
        }

        public void UnFocus()
        {
            this.LayoutRoot.SetValue(StackPanel.BackgroundProperty, new SolidColorBrush(Colors.LightGray));
        }        
    }
}
