/*
 * Builds an org chart page from host parameters: the constructor copies the parameters into an
 * OrgChartSettings, loads users from the ViewXml parameter, and hands the settings and panels to
 * the chart and tree view. After the first bind, a 10 ms DispatcherTimer renders one user per
 * tick: it populates that user's children, binds them to both views, then asks for the next node
 * to render. When the timer runs out of nodes it stops and zooms the chart to fit. Mouse handlers
 * let a divider resize the left and right grid columns, and search steps through matches using a
 * list of users it has already found.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Browser;
using System.Windows.Threading;
using System.Xml.Linq;
using System.Collections.Generic;

namespace SilverlightOrg
{
    /// <summary>
    /// Holds the display options parsed from the host parameters, which are passed to the chart as
    /// one object.
    /// </summary>
    public class OrgChartSettings
    {
        public string ViewName;
        public int TreeDepth;
        public double PeopleCardWidth;
        public double PhotoWidth;
        /// <summary>
        /// Built by splitting the DisplayNames parameter on ";#" with empty entries dropped, so
        /// "Name;#;#Title" gives ["Name", "Title"].
        /// </summary>
        public string[] DisplayNames;

        /// <summary>
        /// These flags stay false unless the matching parameter is exactly "1", or "right" in any
        /// case for alignment.
        /// </summary>
        public bool OnlinePresence = false;
        public bool PhotoAlignRight = false;
        public bool PhotoDisplay = false;
        public bool MySiteLink = false;
    }

    public partial class Page : UserControl
    {
        #region Private Variables
        /// <summary>
        /// These three ints are the out targets for int.TryParse, and their values are then copied
        /// into AppSettings.
        /// </summary>
        int TreeDepth = 0;
        int PeopleCardWidth = 0;
        int PhotoWidth = 0;
        DispatcherTimer OrgChartTimer = null;
        Users m_users;
        int CurrentUserIndex = 0;
        private bool DividerDragging = false;
        private Point DividerOffset = new Point();
        #endregion

        /// <summary>
        /// Passed to FindNode on each search and grown with each hit, so repeated searches can move
        /// on to later matches; a miss sets it back to null.
        /// </summary>
        private List<User> FoundUsers;

        OrgChartSettings AppSettings;
        #region Page Events
        public Page(IDictionary<string, string> parameters)
        {
            InitializeComponent();
            Application.Current.Host.Content.Resized += Content_Resized;
            this.MouseLeftButtonDown += Page_MouseLeftButtonDown;
            this.MouseLeftButtonUp += Page_MouseLeftButtonUp;
            this.MouseMove += Page_MouseMove;

            AppSettings = new OrgChartSettings();
            
            m_users = new Users();

            try
            {

                // Any exception in this block is swallowed, including a missing ViewXml key, so
                // LoadInitialData still runs and any settings not reached keep their defaults.
                if (parameters.Keys.Contains("ViewName"))
                {
                    AppSettings.ViewName = parameters["ViewName"];
                }                
                if (parameters.Keys.Contains("TreeDepth"))
                {
                    // On a failed parse TryParse writes 0, so "abc" sets a tree depth of 0.
                    int.TryParse(parameters["TreeDepth"], out TreeDepth);
                    AppSettings.TreeDepth = TreeDepth;
                }
                if (parameters.Keys.Contains("PeopleCardWidth"))
                {
                    int.TryParse(parameters["PeopleCardWidth"], out PeopleCardWidth);
                    AppSettings.PeopleCardWidth = PeopleCardWidth;
                }
                if (parameters.Keys.Contains("OnlinePresence") && parameters["OnlinePresence"] == "1")
                {
                    AppSettings.OnlinePresence = true;
                }

                if (parameters.Keys.Contains("PhotoWidth"))
                {
                    int.TryParse(parameters["PhotoWidth"], out PhotoWidth);
                    AppSettings.PhotoWidth = PhotoWidth;
                }

                if (parameters.Keys.Contains("PhotoAligment") && parameters["PhotoAligment"].ToLower() == "right")
                {
                    AppSettings.PhotoAlignRight = true;
                }

                if (parameters.Keys.Contains("PhotoDisplay") && parameters["PhotoDisplay"].ToLower() == "1")
                {
                    AppSettings.PhotoDisplay = true;
                }

                if (parameters.Keys.Contains("MySiteLink") && parameters["MySiteLink"].ToLower() == "1")
                {
                    AppSettings.MySiteLink = true;
                }

                if (parameters.Keys.Contains("DisplayNames") && !string.IsNullOrEmpty(parameters["DisplayNames"]))
                {
                    AppSettings.DisplayNames = parameters["DisplayNames"].Split(new string[] { ";#" }, StringSplitOptions.RemoveEmptyEntries);
                }

                // The "[[comma]]" marker in the view XML is turned back into a literal comma
                // before it is loaded.
                m_users.LoadData(parameters["ViewXml"].Replace("[[comma]]", ","));
            }
            catch
            {
            }
            m_users.LoadInitialData();

            if (m_users.UsersList != null)
            {
                OrgChart.TopPanel = LayoutRoot;
                OrgChart.DetailPanel = LeftGrid;
                OrgChart.Treeview = UsersTreeView;
                OrgChart.AppSettings = AppSettings;
                // Rendering starts at the first child of the first root. It is set only when
                // UsersList[0] has at least one child.
                if (m_users.UsersList.Count > 0 && m_users.UsersList[0].Children != null && m_users.UsersList[0].Children.Count > 0)
                    m_users.CurrentUser = m_users.UsersList[0].Children[0];
                
                UsersTreeView.OrgChart = OrgChart;
                UsersTreeView.DataSource = m_users.UsersList;
                UsersTreeView.DataBind();
                // Deferred through the dispatcher, so the full chart bind runs after the
                // constructor returns.
                Dispatcher.BeginInvoke(() => OrgChart.DataBind(m_users.UsersList));



                if (m_users.UsersList != null && m_users.UsersList.Count > 0 && m_users.UsersList[0].Children != null)
                {
                    if (m_users.UsersList[0].Children.Count > 0)
                    {
                        // CurrentUser was set above under this same child-count check, so it is
                        // not null here.
                        m_users.CurrentUser.Initialze();

                        OrgChartTimer = new DispatcherTimer()
                        {
                            Interval = TimeSpan.FromMilliseconds(10)
                        };

                        OrgChartTimer.Tick += OrgChartTimer_Tick;
                        OrgChartTimer.Start();

                    }
                }

                ZoomToFit.Click += ZoomToFit_Click;
                SearchOnChart.Click += SearchOnChart_Click;

            }
        }

        #endregion

        /// <summary>
        /// Only acts while a drag begun on the divider is active, and converts the pointer X into
        /// star widths for columns 0 and 2.
        /// </summary>
        private void Page_MouseMove(object sender, MouseEventArgs e)
        {
            if (!this.DividerDragging) return;

            Point MousePosition = e.GetPosition(this.LayoutRoot as UIElement);

            // Move Left Column
            var leftWidth = (MousePosition.X - this.Padding.Left) / this.Width;

            // A negative ratio has its sign flipped, because GridLength does not take negative
            // values; a ratio of 0 takes the else branch and gives 0 star.
            if (leftWidth > 0)
            {
                this.LayoutRoot.ColumnDefinitions[0].Width = new GridLength(leftWidth, GridUnitType.Star);
            }
            else
            {
                this.LayoutRoot.ColumnDefinitions[0].Width = new GridLength(-leftWidth, GridUnitType.Star);
            }

            // Move Right Column
            var rightWidth = (this.Width - MousePosition.X - this.Padding.Right) / this.Width;

            if (rightWidth > 0)
            {
                this.LayoutRoot.ColumnDefinitions[2].Width = new GridLength(rightWidth, GridUnitType.Star);
            }
            else
            {
                this.LayoutRoot.ColumnDefinitions[2].Width = new GridLength(-rightWidth, GridUnitType.Star);
            }

            UpdateMainCanvasScrollViewer();
            this.OrgChart.UpdateUserPresence();
        }

        /// <summary>
        /// Any left-button release on the page ends a divider drag, even one that started
        /// elsewhere.
        /// </summary>
        private void Page_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.DividerDragging = false;
            this.Cursor = Cursors.Arrow;
        }

        private void Page_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
           
        }

        private void SearchOnChart_Click(object sender, RoutedEventArgs e)
        {
            if (FoundUsers == null)
            {
                FoundUsers = new List<User>();
            }
            
            // FindNode searches from the first root; an empty UsersList makes this index throw.
            User FoundUser = m_users.UsersList[0].FindNode(TextBoxSearchText.Text.Trim(), FoundUsers);

            if (FoundUser != null && FoundUser.UserNode != null)
            {
                this.OrgChart.MoveNodeToViewport(FoundUser);
                this.UsersTreeView.Select(FoundUser);
                FoundUsers.Add(FoundUser);
            }
            else
            {
                FoundUsers = null;
            }
        }

        /// <summary>
        /// Each tick renders one node. It populates and initialises the current user, binds that
        /// user into the chart and tree, and then moves CurrentUser to the next node to render.
        /// </summary>
        private void OrgChartTimer_Tick(object sender, EventArgs e)
        {
            if (m_users != null || m_users.CurrentUser != null)
            {
                m_users.PopulateChildren(m_users.CurrentUser);
                m_users.CurrentUser.Initialze();

                OrgChart.DataBind(m_users.CurrentUser);
                OrgChart.DataSource = m_users.UsersList;

                UsersTreeView.DataBind(m_users.CurrentUser);
                UsersTreeView.DataSource = m_users.UsersList;
                m_users.CurrentUser = m_users.GetNextNodeToRender(m_users.CurrentUser);

                // A null next node means everything has been rendered, so the timer stops and the
                // chart recentres and zooms to fit.
                if (m_users.CurrentUser == null)
                {
                    OrgChartTimer.Stop();
                    OrgChart.SetZoomCenterPoint(true);
                    OrgChart.MoveMainCanvasSlider(true);
                }
            }
            else
            {
                OrgChartTimer.Stop();
            }
        }

        private void ZoomToFit_Click(object sender, RoutedEventArgs e)
        {
            OrgChart.MoveMainCanvasSlider(true);
        }

        /// <summary>
        /// Keeps the page the same size as the plugin's content area, and refits the chart's scroll
        /// viewer to that size; any error from the refit is ignored.
        /// </summary>
        private void Content_Resized(object sender, EventArgs e)
        {
            this.Width = Application.Current.Host.Content.ActualWidth;
            this.Height = Application.Current.Host.Content.ActualHeight;
            try
            {
                UpdateMainCanvasScrollViewer();
                OrgChart.UpdateUserPresence();
            }
            catch { }
        }

        private void UpdateMainCanvasScrollViewer()
        {
            
            // The width is updated only when the page is wider than 400 and the height only when
            // it is taller than 200. The width multiplies the right column's star value by the
            // page width: at Width 1000 and 0.69 star, that is 690 minus the divider width.
            if (this.Width - 300 > 100)
            {
                this.OrgChart.MainCanvasScrollViewer.Width = (this.Width * this.LayoutRoot.ColumnDefinitions[2].Width.Value) - Divider.Width;
            }
            if (this.Height - 100 > 100)
            {
                this.OrgChart.MainCanvasScrollViewer.Height = this.Height - this.Padding.Top - this.Padding.Bottom;
            }
        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The clicked text block's own text is the search key, and no found list is passed.
            User FoundUser = m_users.UsersList[0].FindNode(((TextBlock)sender).Text, null);
            if (FoundUser != null)
            {
                this.OrgChart.MoveNodeToViewport(FoundUser);
                this.UsersTreeView.Select(FoundUser);
            }
        }

        /// <summary>
        /// Starts a divider drag that Page_MouseMove follows until the button is released.
        /// </summary>
        private void Divider_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DividerDragging = true;
            this.Cursor = Cursors.SizeWE;
        }

        private void Divider_MouseEnter(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.SizeWE;
        }

        private void Divider_MouseLeave(object sender, MouseEventArgs e)
        {
            // While dragging, the resize cursor stays on even after the pointer leaves the
            // divider.
            if (!this.DividerDragging)
            {
                this.Cursor = Cursors.Arrow;
            }
        }
    }
}
