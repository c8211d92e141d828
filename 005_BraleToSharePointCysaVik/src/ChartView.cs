using System;
using System.Collections.Generic;
using BraleTo.SharePoint.CysaVik.Data;
using Microsoft.SharePoint;
using BraleTo.SharePoint.CysaVik.Common;
using System.Security.Principal;
using Microsoft.Office.Server;
using System.Data;
using System.Text;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using System.Web;

namespace BraleTo.SharePoint.CysaVik
{
    /// <summary>
    /// Holds one saved org chart view as read from the view list, or a set of built-in defaults
    /// when no list item is found. IsViewExists tells the caller which of the two it has.
    /// </summary>
    public class ChartView
    {
        #region private variables
        /// <summary>
        /// Set to -1 for default and temporary views so that they never match a real list item ID,
        /// which is always positive.
        /// </summary>
        private int _viewId;
        private string _viewName;
        private bool _isDefaultView;
        private ChartType _chartType;
        private string _orgChartTypeValue;
        private int _treeDepth;
        private int _diagramDepth;
        private bool _showDiagram = true;
        private bool _showOnlinePrsnChart;
        private bool _showOnlinePrsnTree;
        private bool _showOnlinePrsnList;
        private bool _showMySiteImage;
        private int _imageWidth;
        private Audience _audience;
        private Alignment _imageAlignment;
        private FieldCollection _selectFields;
        private string _viewCreator;
        private bool _isPCWidthFixed;
        private int _peopleCardWidth;
        private WidthUnits _peopleCardWidthUnit;
        private UserDataSource _dataSource;
        private FieldCollection _ignoreFields;
        /// <summary>
        /// Used when no QueryLength is passed to a constructor. Every constructor that takes a
        /// QueryLength replaces this value.
        /// </summary>
        private int _searchQueryLimit = 4050;
        private bool _showMySiteLink;
        private bool _showTree;
        private bool _useHODColumn;
        private string _treeViewRootNode;
        private bool _isViewExists;
        private string _targetGroup;
        private ApplicationLinkType _applicationLinkType;
        private ViewType _viewType;
        /// <summary>
        /// Records whether _isMossInstalled has been filled in. It lets IsMossInstalled and
        /// DefaultDataSource run the Utilities.IsMossInstalled check once per instance.
        /// </summary>
        private bool _isMossInstalledAssigned;
        private bool _isMossInstalled;
        private string _userInfoListUrl;
        #endregion

        #region public properties

        /// <summary>
        /// Gets the view id.
        /// </summary>
        /// <value>The view id.</value>
        public int ViewId
        {
            get { return _viewId; }
        }

        /// <summary>
        /// Gets the name of the view.
        /// </summary>
        /// <value>The name of the view.</value>
        public string ViewName
        {
            get { return _viewName; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is default view.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is default view; otherwise, <c>false</c>.
        /// </value>
        public bool IsDefaultView
        {
            get { return _isDefaultView; }
        }

        /// <summary>
        /// Gets or sets the type of the chart.
        /// </summary>
        /// <value>The type of the chart.</value>
        public ChartType ChartType
        {
            get { return _chartType; }
            set { _chartType = value; }
        }

        /// <summary>
        /// Gets or sets the org chart type value.
        /// </summary>
        /// <value>The org chart type value.</value>
        public string OrgChartTypeValue
        {
            get { return _orgChartTypeValue; }
            set { _orgChartTypeValue = value; }
        }

        /// <summary>
        /// Gets or sets the depth of the tree.
        /// </summary>
        /// <value>The depth of the tree.</value>
        public int TreeDepth
        {
            get { return _treeDepth; }
            set { _treeDepth = value; }
        }

        /// <summary>
        /// Gets or sets the depth of the diagram.
        /// </summary>
        /// <value>The depth of the diagram.</value>
        public int DiagramDepth
        {
            get { return _diagramDepth; }
            set { _diagramDepth = value; }
        }

        /// <summary>
        /// Gets a value indicating whether [show online prsn chart].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [show online prsn chart]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowOnlinePrsnChart
        {
            get { return _showOnlinePrsnChart; }
        }

        /// <summary>
        /// Gets a value indicating whether [show online prsn tree].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [show online prsn tree]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowOnlinePrsnTree
        {
            get { return _showOnlinePrsnTree; }
        }

        /// <summary>
        /// Gets a value indicating whether [show online prsn list].
        /// </summary>
        /// <value><c>true</c> if [show online prsn list]; otherwise, <c>false</c>.</value>
        public bool ShowOnlinePrsnList
        {
            get { return _showOnlinePrsnList; }
        }
        /// <summary>
        /// Gets a value indicating whether [show my site image].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [show my site image]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowMySiteImage
        {
            get { return _showMySiteImage; }
        }

        public Audience AudienceType
        {
            get { return _audience; }
        }

        /// <summary>
        /// Gets or sets the image alignment.
        /// </summary>
        /// <value>
        /// The image alignment.
        /// </value>
        public Alignment ImageAlignment
        {
            get { return _imageAlignment; }
            set { _imageAlignment = value; }
        }

        /// <summary>
        /// Gets or sets the select fields.
        /// </summary>
        /// <value>The select fields.</value>
        public FieldCollection SelectFields
        {
            get { return _selectFields; }
            set { _selectFields = value; }
        }

        /// <summary>
        /// Gets the view creator.
        /// </summary>
        /// <value>The view creator.</value>
        public string ViewCreator
        {
            get { return _viewCreator; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is PC width fixed.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is PC width fixed; otherwise, <c>false</c>.
        /// </value>
        public bool IsPCWidthFixed
        {
            get { return _isPCWidthFixed; }
        }

        /// <summary>
        /// Gets the width of the people card.
        /// </summary>
        /// <value>The width of the people card.</value>
        public int PeopleCardWidth
        {
            get { return _peopleCardWidth; }
        }

        /// <summary>
        /// Gets the width of the image.
        /// </summary>
        /// <value>The width of the image.</value>
        public int ImageWidth
        {
            get { return _imageWidth; }
        }

        /// <summary>
        /// Gets the width of the people card unit.
        /// </summary>
        /// <value>The width of the people card unit.</value>
        public WidthUnits PeopleCardWidthUnit
        {
            get { return _peopleCardWidthUnit; }
        }

        /// <summary>
        /// Gets or sets the data source.
        /// </summary>
        /// <value>The data source.</value>
        public UserDataSource DataSource
        {
            get { return _dataSource; }
            set { _dataSource = value; }
        }

        /// <summary>
        /// Gets or sets the url of the UserInfo list.
        /// </summary>
        /// <value>The url of the UserInfo list.</value>
        public string UserInfoListUrl
        {
            get { return _userInfoListUrl; }
            set { _userInfoListUrl = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [show my site link].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [show my site link]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowMySiteLink
        {
            get { return _showMySiteLink; }
            set { _showMySiteLink = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [show tree].
        /// </summary>
        /// <value><c>true</c> if [show tree]; otherwise, <c>false</c>.</value>
        public bool ShowTree
        {
            get { return _showTree; }
            set { _showTree = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [show diagram].
        /// </summary>
        /// <value><c>true</c> if [show diagram]; otherwise, <c>false</c>.</value>
        public bool ShowDiagram
        {
            get { return _showDiagram; }
            set { _showDiagram = value; }
        }

        public bool UseHODColumn
        {
            get { return _useHODColumn; }
            set { _useHODColumn = value; }
        }

        #region Tree View Properties

        /// <summary>
        /// Gets or sets the root account name.
        /// </summary>
        /// <value>The root account name.</value>
        public string RootAccountName
        {
            get { return _treeViewRootNode; }
            set { _treeViewRootNode = value; }
        }

        #endregion Tree View Properties
        /// <summary>
        /// Gets or sets a value indicating whether this instance is view exists.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is view exists; otherwise, <c>false</c>.
        /// </value>
        public bool IsViewExists
        {
            get { return _isViewExists; }
            set { _isViewExists = value; }
        }

        /// <summary>
        /// Gets or sets the target group.
        /// </summary>
        /// <value>The target group.</value>
        public string TargetGroup
        {
            get { return _targetGroup; }
            set { _targetGroup = value; }
        }

        /// <summary>
        /// Gets or sets the type of the application link.
        /// </summary>
        /// <value>The type of the application link.</value>
        public ApplicationLinkType ApplicationLinkType
        {
            get { return _applicationLinkType; }
            set { _applicationLinkType = value; }
        }

        /// <summary>
        /// Gets or sets the type of the view.
        /// </summary>
        /// <value>The type of the view.</value>
        public ViewType ViewType
        {
            get { return _viewType; }
            set { _viewType = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is moss installed.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is moss installed; otherwise, <c>false</c>.
        /// </value>
        public bool IsMossInstalled
        {
            // The first read caches Utilities.IsMossInstalled. Later reads return the cached
            // value, including any value set through the setter.
            get
            {
                if (!_isMossInstalledAssigned)
                {
                    _isMossInstalled = Utilities.IsMossInstalled;
                    _isMossInstalledAssigned = true;
                }
                return _isMossInstalled;
            }
            // The setter does not set _isMossInstalledAssigned. If a value is set before the first
            // read, the first read overwrites it with the detected value.
            set
            {
                _isMossInstalled = value;
            }
        }

        /// <summary>
        /// Gets the default data source.
        /// </summary>
        /// <value>The default data source.</value>
        private UserDataSource DefaultDataSource
        {
            // Picks the user profile store when it is detected and the user list otherwise. It
            // shares the same cached flag as IsMossInstalled.
            get
            {
                if (!_isMossInstalledAssigned)
                {
                    _isMossInstalled = Utilities.IsMossInstalled;
                    _isMossInstalledAssigned = true;
                }
                if (_isMossInstalled)
                    return UserDataSource.UserProfile;
                else
                    return UserDataSource.SharePointList;
            }
        }

        public int SearchQueryLimit
        {
            get { return _searchQueryLimit; }
            set { _searchQueryLimit = value; }
        }

        #endregion public properties

        #region public constructors
        /// <summary>
        /// Initializes a new instance of the ChartView class.
        /// </summary>
        /// <param name="dataSource">the user data source</param>
        /// <param name="viewType">type of the view</param>
        /// <param name="viewListName">name of the list that is storing the views for the web part</param>
        /// <param name="QueryLength">Length of the field in the sharepoint list storing the user information. This field is used in the people search queries generated. The person details retrieved on executing this query are scoped to user input in the web part. This length accounts for the maximum length of the user input allowed in the quick search box.</param>
        public ChartView(UserDataSource dataSource, ViewType viewType, string viewListName, int QueryLength)
        {
            // When no matching item is found, the fields stay at their type defaults: 0, null and
            // false, with _showDiagram true and _searchQueryLimit set. AssignDefaultOrgChartValues
            // is not applied here, unlike the view-id constructors.
            SPListItem listItem = ListOperations.GetViewInfo(dataSource, viewType, viewListName);
            _searchQueryLimit = QueryLength;
            if (listItem != null)
            {
                ParseListItem(listItem);
                _isViewExists = true;
            }
        }
        /// <summary>
        /// Initializes a new instance of the ChartView class.
        /// </summary>
        /// <param name="dataSource">the user data source</param>
        /// <param name="viewType">type of the view</param>
        /// <param name="viewListName">name of the list that is storing the views for the web part</param>
        public ChartView(UserDataSource dataSource, ViewType viewType, string viewListName)
        {
            // As with the overload above, a missing item leaves the fields unset and _isViewExists
            // false. Only _searchQueryLimit keeps its field initializer of 4050.
            SPListItem listItem = ListOperations.GetViewInfo(dataSource, viewType, viewListName);
            if (listItem != null)
            {
                ParseListItem(listItem);
                _isViewExists = true;
            }
        }
        /// <summary>
        /// Initializes a new instance of the ChartView class.
        /// </summary>
        /// <param name="viewId">the view identifier</param>
        /// <param name="viewListName">name of the list that is storing the views for the web part</param>
        /// <param name="QueryLength">Length of the field in the sharepoint list storing the user information. This field is used in the people search queries generated. The person details retrieved on executing this query are scoped to user input in the web part. This length accounts for the maximum length of the user input allowed in the quick search box.</param>
        public ChartView(int viewId, string viewListName, int QueryLength)
        {
            SPListItem listItem = ListOperations.GetViewInfo(viewId, viewListName);
            _searchQueryLimit = QueryLength;
            if (listItem != null)
            {
                ParseListItem(listItem);
                _isViewExists = true;
            }
            else
            {
                // When the view ID is not found, this falls back to the standard defaults. The
                // view id becomes -1 and the name becomes "Temporary View".
                AssignDefaultOrgChartValues();
                _isViewExists = false;
            }
        }
        /// <summary>
        /// Initializes a new instance of the ChartView class.
        /// </summary>
        /// <param name="viewId">the view identifier</param>
        /// <param name="viewListName">name of the list that is storing the views for the web part</param>
        public ChartView(int viewId, string viewListName)
        {
            SPListItem listItem = ListOperations.GetViewInfo(viewId, viewListName);
            if (listItem != null)
            {
                ParseListItem(listItem);
                _isViewExists = true;
            }
            else
            {
                AssignDefaultOrgChartValues();
                _isViewExists = false;
            }
        }
        /// <summary>
        /// Initializes a new instance of the ChartView class.
        /// </summary>
        /// <param name="listItem">the sharepoint listitem</param>
        /// <param name="QueryLength">Length of the field in the sharepoint list storing the user information. This field is used in the people search queries generated. The person details retrieved on executing this query are scoped to user input in the web part. This length accounts for the maximum length of the user input allowed in the quick search box.</param>
        internal ChartView(SPListItem listItem, int QueryLength)
        {
            _searchQueryLimit = QueryLength;
            // This empty collection is kept only if the item is null. ParseListItem replaces it,
            // or sets it to null when the UserProfileItems column is empty.
            _selectFields = new FieldCollection();
            if (listItem != null)
            {
                ParseListItem(listItem);
                _isViewExists = true;
            }
            else
            {
                _isViewExists = false;
            }
        }
        /// <summary>
        /// Initializes a new instance of the ChartView class.
        /// </summary>
        /// <param name="listItem">the sharepoint listitem</param>
        internal ChartView(SPListItem listItem)
        {
            _selectFields = new FieldCollection();
            if (listItem != null)
            {
                ParseListItem(listItem);
                _isViewExists = true;
            }
            else
            {
                _isViewExists = false;
            }
        }
        /// <summary>
        /// Initializes a new instance of the ChartView class.
        /// </summary>
        /// <param name="QueryLength">Length of the field in the sharepoint list storing the user information. This field is used in the people search queries generated. The person details retrieved on executing this query are scoped to user input in the web part. This length accounts for the maximum length of the user input allowed in the quick search box.</param>
        public ChartView(int QueryLength)
        {
            _searchQueryLimit = QueryLength;
            AssignDefaultOrgChartValues();
            _isViewExists = false;
        }
        /// <summary>
        /// Initializes a new instance of the ChartView class.
        /// </summary>
        public ChartView()
        {
            AssignDefaultOrgChartValues();
            _isViewExists = false;
        }
        /// <summary>
        /// Initializes a new instance of the ChartView class.
        /// </summary>
        /// <param name="strUserInfoListUrl">the url of the link to user info list</param>
        /// <param name="QueryLength">Length of the field in the sharepoint list storing the user information. This field is used in the people search queries generated. The person details retrieved on executing this query are scoped to user input in the web part. This length accounts for the maximum length of the user input allowed in the quick search box.</param>
        public ChartView(string strUserInfoListUrl, int QueryLength)
        {
            _searchQueryLimit = QueryLength;
            _userInfoListUrl = strUserInfoListUrl;
            AssignDefaultOrgChartValues();
            _isViewExists = false;
        }
        /// <summary>
        /// Initializes a new instance of the ChartView class.
        /// </summary>
        /// <param name="strUserInfoListUrl">the url of the link to user info list</param>
        public ChartView(string strUserInfoListUrl)
        {
            _userInfoListUrl = strUserInfoListUrl;
            AssignDefaultOrgChartValues();
            _isViewExists = false;
        }
        /// <summary>
        /// Initializes a new instance of the ChartView class.
        /// </summary>
        /// <param name="temp"></param>
        /// <param name="QueryLength">Length of the field in the sharepoint list storing the user information. This field is used in the people search queries generated. The person details retrieved on executing this query are scoped to user input in the web part. This length accounts for the maximum length of the user input allowed in the quick search box.</param>
        public ChartView(bool temp, int QueryLength)
        {
            _searchQueryLimit = QueryLength;
            // The bool overloads load a second default set that differs from the plain defaults.
            // It uses depth 10, presence off, left image alignment, a fixed sample account as root
            // and chart value, more profile fields and the user profile source.
            AssignDefaultOrgChartValues(temp);
            _isViewExists = false;
        }
        /// <summary>
        /// Initializes a new instance of the ChartView class.
        /// </summary>
        /// <param name="temp"></param>
        public ChartView(bool temp)
        {
            AssignDefaultOrgChartValues(temp);
            _isViewExists = false;
        }
        #endregion public constructors

        #region public static methods

        /// <summary>
        /// Deletes the view.
        /// </summary>
        /// <param name="viewId">The view id.</param>
        /// <param name="viewListName">Name of the view list.</param>
        public static void DeleteView(int viewId, string viewListName)
        {
            ListOperations.DeleteView(viewId, viewListName);
        }

        /// <summary>
        /// Creates the view.
        /// </summary>
        /// <param name="strViewId">The view id.</param>
        /// <param name="strViewName">Name of the view.</param>
        /// <param name="bDefault">if set to <c>true</c> [default].</param>
        /// <param name="eOrgChartType">Type of the org chart.</param>
        /// <param name="strOrgChartTypeValue">The org chart type value.</param>
        /// <param name="treeRootNode">The tree root node.</param>
        /// <param name="iTreeDepth">Depth of the tree.</param>
        /// <param name="bShowOnlinePrsnChart">if set to <c>true</c> [show online PRSN chart].</param>
        /// <param name="bShowTreeView">if set to <c>true</c> [show tree view].</param>
        /// <param name="bShowMySiteImage">if set to <c>true</c> [show my site image].</param>
        /// <param name="eAudienceType">Type of the audience.</param>
        /// <param name="eImageAllignment">The image alignment.</param>
        /// <param name="strUserProfileItems">The user profile items.</param>
        /// <param name="strViewCreator">The view creator.</param>
        /// <param name="StrViewListName">Name of the view list.</param>
        /// <param name="bPeopleCardOption">if set to <c>true</c> [people card option].</param>
        /// <param name="IPeopleCardWidth">Width of the people card.</param>
        /// <param name="strPeopleCardWidthUnit">The people card width unit.</param>
        /// <param name="PeopleCardImageWidth">Width of the people card image.</param>
        /// <param name="StrDataSource">The data source.</param>
        /// <param name="strUserInfoListUrl">The url of the list being linked to the web part.</param>
        /// <param name="bShowMySiteLink">if set to <c>true</c> [show my site link].</param>
        /// <param name="linkType">Type of the link.</param>
        /// <param name="viewType">Type of the view.</param>
        /// <returns></returns>
        public static int CreateView(string strViewId, string strViewName, bool bDefault, ChartType eOrgChartType, string strOrgChartTypeValue, string treeRootNode, int iTreeDepth, bool bShowOnlinePrsnChart, bool bShowTreeView, bool bShowMySiteImage, Audience eAudienceType, Alignment eImageAllignment, string strUserProfileItems, string strViewCreator, string StrViewListName, bool bPeopleCardOption, int IPeopleCardWidth, string strPeopleCardWidthUnit, int PeopleCardImageWidth, UserDataSource StrDataSource, string strUserInfoListUrl, bool bShowMySiteLink, ApplicationLinkType linkType, ViewType viewType)
        {
            // The data source is passed as its integer value. This is the same number
            // ParseListItem reads back from OrgChartDataSource.
            SPListItem viewItem = ListOperations.CreateView(strViewId, strViewName, bDefault, eOrgChartType, strOrgChartTypeValue, treeRootNode, iTreeDepth, bShowOnlinePrsnChart, bShowTreeView, bShowMySiteImage, eAudienceType, eImageAllignment, strUserProfileItems, strViewCreator, StrViewListName, bPeopleCardOption, IPeopleCardWidth, strPeopleCardWidthUnit, PeopleCardImageWidth, (int)StrDataSource, strUserInfoListUrl, bShowMySiteLink, linkType, viewType);
            // Returns -1 when the list operation gives back no item or an item without an ID.
            int iNewViewId = -1;
            if (viewItem != null && viewItem["ID"] != null)
            {
                iNewViewId = Utilities.ConvertStringToInt(viewItem["ID"].ToString());
            }
            return iNewViewId;
        }

        /// <summary>
        /// Gets the ignore fields.
        /// </summary>
        /// <param name="datasource">The datasource.</param>
        /// <param name="strUserInfoListUrl">The url of the UserInfo list</param>
        /// <returns></returns>
        public static FieldCollection GetIgnoreFields(UserDataSource datasource, string strUserInfoListUrl)
        {
            // The ignore list, its separator and its escape token all come from localized
            // resources. A culture can therefore change which fields are hidden.
            string fieldsToIgnore = Utilities.GetLocalizedString("CreateViewPage_IgnoreFieldList");
            string fieldsSep = Utilities.GetLocalizedString("CreateViewPage_IgnoreFieldSeparator");
            string escapeSep = Utilities.GetLocalizedString("CreateViewPage_IgnoreFieldEscape");
            FieldCollection ignoreFields = null;

            // Returns null, not an empty collection, when the resource list is empty. Callers must
            // check for null before using the result.
            if (!string.IsNullOrEmpty(fieldsToIgnore))
            {
                ignoreFields = FieldCollection.CreateFieldCollectionFromPropertyNameList(fieldsToIgnore, fieldsSep, escapeSep, datasource, strUserInfoListUrl);
            }

            return ignoreFields;
        }

        /// <summary>
        /// Gets the ignore fields in the case of no UserInfo list url.
        /// </summary>
        /// <param name="datasource">The datasource.</param>
        /// <returns></returns>
        public static FieldCollection GetIgnoreFields(UserDataSource datasource)
        {
            string fieldsToIgnore = Utilities.GetLocalizedString("CreateViewPage_IgnoreFieldList");
            string fieldsSep = Utilities.GetLocalizedString("CreateViewPage_IgnoreFieldSeparator");
            string escapeSep = Utilities.GetLocalizedString("CreateViewPage_IgnoreFieldEscape");
            FieldCollection ignoreFields = null;

            if (!string.IsNullOrEmpty(fieldsToIgnore))
            {
                ignoreFields = FieldCollection.CreateFieldCollectionFromPropertyNameList(fieldsToIgnore, fieldsSep, escapeSep, datasource);
            }
            return ignoreFields;
        }

        #endregion public static methods

        #region internal static methods

        /// <summary>
        /// Updates the selected fields.
        /// </summary>
        /// <param name="fields">The fields.</param>
        /// <param name="listName">Name of the list.</param>
        /// <param name="group">The group.</param>
        /// <param name="dataSource">The data source.</param>
        internal static void UpdateSelectedFields(string fields, string listName, string group, UserDataSource dataSource)
        {
            // Updates only the first item that matches both the target group and the data source.
            // Any further matches are left unchanged.
            SPWeb web = SPContext.Current.Web;

            SPList list = web.Lists[listName];
            if (list != null)
            {
                // The group is XML-escaped before it goes into the CAML. The data source is
                // written as its integer value to match the stored OrgChartDataSource text.
                string query = string.Format(@" <Where>
                                                      <And>
                                                         <Eq>
                                                            <FieldRef Name='{0}' />
                                                            <Value Type='User'>{1}</Value>
                                                         </Eq>
                                                         <Eq>
                                                            <FieldRef Name='{2}' />
                                                            <Value Type='Text'>{3}</Value>
                                                         </Eq>
                                                      </And>
                                                   </Where>", "TargetGroup", System.Security.SecurityElement.Escape(group), "OrgChartDataSource", (int)dataSource);
                SPQuery spQuery = new SPQuery();
                spQuery.Query = query;

                SPListItemCollection coll = list.GetItems(spQuery);

                if (coll != null && coll.Count > 0)
                {
                    SPListItem item = coll[0];
                    try
                    {
                        // Unsafe updates are switched on only around this single write. The
                        // finally block switches them off again even if Update throws.
                        item.Web.AllowUnsafeUpdates = true;
                        item["UserProfileItems"] = fields;
                        item.Update();
                    }
                    catch { throw; }
                    finally { item.Web.AllowUnsafeUpdates = false; }
                }
            }
        }

        /// <summary>
        /// Parses the list item.
        /// </summary>
        /// <param name="lstView">The LST view.</param>
        private void ParseListItem(SPListItem lstView)
        {
            // Non-positive IDs are stored as -1, the same marker the default views use.
            if (lstView.ID > 0)
            {
                _viewId = lstView.ID;
            }
            else
            {
                _viewId = -1;
            }
            
            {
                string viewName;
                if (lstView["ViewName"] != null)
                {
                    viewName = lstView["ViewName"].ToString();
                    // A stored "!~!" is turned back into "<". This is the form in which the view
                    // name is kept in the list. GetAllViews performs the same conversion.
                    if (viewName.IndexOf("!~!") != -1)
                        viewName = viewName.Replace("!~!", "<");
                    _viewName = viewName;
                }
                else
                {
                    _viewName = null;
                }
            }

            if (lstView["DefaultView"] != null)
            {
                _isDefaultView = Convert.ToBoolean(lstView["DefaultView"]);
            }
            else { _isDefaultView = false; }
            // The type value is read only when a chart type is present. Without a chart type, both
            // fields are cleared to None and null.
            if (lstView["OrgChartType"] != null)
            {
                _chartType = (ChartType)(Utilities.ConvertStringToInt(lstView["OrgChartType"].ToString()));
                if (lstView["OrgChartTypeValue"] != null)
                {
                    _orgChartTypeValue = lstView["OrgChartTypeValue"].ToString();
                }
                else { _orgChartTypeValue = null; }
            }
            else { _chartType = ChartType.None; _orgChartTypeValue = null; }
            // Unlike the other columns, a missing root node leaves _treeViewRootNode unchanged
            // instead of resetting it.
            if (lstView["TreeViewRootNode"] != null)
            {
                _treeViewRootNode = lstView["TreeViewRootNode"].ToString();
            }
            // A missing depth gives -1. The diagram depth always copies the tree depth, because it
            // has no column of its own.
            if (lstView["TreeDepth"] != null)
            {
                _treeDepth = Convert.ToInt32(lstView["TreeDepth"]);
            }
            else { _treeDepth = -1; }
            _diagramDepth = _treeDepth;

            if (lstView["IsPCWidthFixed"] != null)
            {
                _isPCWidthFixed = Convert.ToBoolean(lstView["IsPCWidthFixed"]);
            }
            else { _isPCWidthFixed = false; }

            // Width and unit are read only when the width is marked as fixed. Otherwise they are
            // forced to 200 pixels, whatever the columns hold.
            if (_isPCWidthFixed)
            {
                if (lstView["PeopleCardWidth"] != null)
                {
                    _peopleCardWidth = Convert.ToInt32(lstView["PeopleCardWidth"]);
                }
                else { _peopleCardWidth = 200; }

                if (lstView["PeopleCardWidthUnit"] != null)
                {
                    // Enum.Parse accepts either the member name or the number stored in the
                    // column. A value that matches neither throws and is not caught here.
                    _peopleCardWidthUnit = (WidthUnits)Enum.Parse(typeof(WidthUnits), lstView["PeopleCardWidthUnit"].ToString());
                }
                else { _peopleCardWidthUnit = WidthUnits.Pixels; }
            }
            else
            {
                _isPCWidthFixed = false;
                _peopleCardWidth = 200;
                _peopleCardWidthUnit = WidthUnits.Pixels;
            }
            

            // A missing value turns presence on. The tree and list presence flags always follow
            // the chart presence flag.
            if (lstView["OnlinePresence"] != null)
            {
                _showOnlinePrsnChart = Convert.ToBoolean(lstView["OnlinePresence"]);
            }
            else { _showOnlinePrsnChart = true; }

            _showOnlinePrsnTree = _showOnlinePrsnChart;
            _showOnlinePrsnList = _showOnlinePrsnChart;

            // As with the root node, a missing ShowTreeView leaves _showTree at its current value.
            if (lstView["ShowTreeView"] != null)
            {
                _showTree = Convert.ToBoolean(lstView["ShowTreeView"]);
            }

            if (lstView["ShowMySiteImage"] != null)
            {
                _showMySiteImage = Convert.ToBoolean(lstView["ShowMySiteImage"]);
                // The image width is read only when ShowMySiteImage is present. Convert.ToInt16
                // gives 0 for a null width and throws above 32767.
                _imageWidth = Convert.ToInt16(lstView["PeopleCardImageWidth"]);
            }
            else { _showMySiteImage = false; _imageWidth = 0; }

            if (lstView["Audience"] != null)
            {
                _audience = (Audience)Utilities.ConvertStringToInt(lstView["Audience"].ToString());
            }
            else
            {
                _audience = Audience.Public;
            }
            if (lstView["ImageAllgnment"] != null)
            {
                _imageAlignment = (Alignment)Utilities.ConvertStringToInt(lstView["ImageAllgnment"].ToString());
            }
            else { _imageAlignment = Alignment.Left; }
            if (lstView["OrgChartDataSource"] != null)
            {
                _dataSource = (UserDataSource)Utilities.ConvertStringToInt(lstView["OrgChartDataSource"].ToString());
            }
            else { _dataSource = Constants.DefaultDataSource; }

            // The UserInfo list URL must be resolved before UserProfileItems is parsed below,
            // because the field list is built against this list.
            if (lstView["UserInfoListUrl"] != null)
            {
                _userInfoListUrl = lstView["UserInfoListUrl"].ToString().Trim();
            }
            else
            {
                _userInfoListUrl = Utilities.TopLevelUserInfoListUrl;
            }

            try
            {
                // The stored field list uses "~" as its separator. A parse failure is logged and
                // swallowed, which leaves _selectFields as it was before.
                if (lstView["UserProfileItems"] != null)
                {
                    _selectFields = FieldCollection.CreateFieldCollectionFromPropertyNameList(lstView["UserProfileItems"].ToString(), "~", "!@#EscapeQM#@!", _dataSource, _userInfoListUrl);
                }
                else
                {
                    _selectFields = null;
                }
            }
            catch (Exception err)
            {
                Utilities.LogException(err, typeof(ChartView));
            }
            if (lstView["ViewCreator"] != null)
            {
                _viewCreator = lstView["ViewCreator"].ToString();
            }
            else { _viewCreator = null; }

            if (lstView["ShowMySiteLink"] != null)
            {
                // A missing column defaults the My Site link to shown.
                _showMySiteLink = Convert.ToBoolean(lstView["ShowMySiteLink"].ToString());
            }
            else
            {
                _showMySiteLink = true;
            }

            if (lstView["ApplicationLinkType"] != null)
            {
                _applicationLinkType = (ApplicationLinkType)Utilities.ConvertStringToInt(lstView["ApplicationLinkType"].ToString());
            }
            else
            {
                _applicationLinkType = ApplicationLinkType.DataSource;
            }

            // A stored value such as "5#Group Name" keeps only the text after the first "#", here
            // "Group Name". A value without "#" is kept whole, because IndexOf returns -1 and -1 +
            // 1 = 0. An empty value becomes null.
            string targetGroup = (lstView["TargetGroup"] == null) ? null : lstView["TargetGroup"].ToString();
            _targetGroup = (string.IsNullOrEmpty(targetGroup)) ? null : targetGroup.Substring(targetGroup.IndexOf("#") + 1);

            if (lstView["ViewType"] != null)
            {
                _viewType = (ViewType)Utilities.ConvertStringToInt(lstView["ViewType"].ToString());
            }
            else
            {
                _viewType = ViewType.Normal;
            }
        }
        #endregion internal static methods

        #region private methods
        /// <summary>
        /// Assigns the default org chart values.
        /// </summary>
        private void AssignDefaultOrgChartValues()
        {
            // These are the standard defaults. The data source and the default field list both
            // follow whether MOSS is detected.
            _viewId = -1;
            _viewName = "Temporary View";
            _isDefaultView = false;
            _chartType = ChartType.Organization;
            _orgChartTypeValue = "";
            _treeDepth = 3;
            _diagramDepth = 3;
            _showOnlinePrsnChart = true;
            _showOnlinePrsnTree = false;
            _showOnlinePrsnList = false;
            _showMySiteImage = true;
            _imageWidth = 60;
            _audience = Audience.Public;
            _imageAlignment = Alignment.Right;
            // Only the string constructors set the UserInfo list URL before calling this method;
            // without it the fields come from the default user information list.
            string fieldNames = Constants.PropertyNamePreferredName + "," + Constants.PropertyNameDepartment + "," + Constants.PropertyNameJobTitle;
            _selectFields = string.IsNullOrEmpty(_userInfoListUrl)
                ? FieldCollection.CreateFieldCollectionFromPropertyNameList(fieldNames, ",", "@#$Escape$#@", DefaultDataSource)
                : FieldCollection.CreateFieldCollectionFromPropertyNameList(fieldNames, ",", "@#$Escape$#@", DefaultDataSource, _userInfoListUrl);
            _viewCreator = "";
            _isPCWidthFixed = true;
            _peopleCardWidth = 200;
            _peopleCardWidthUnit = WidthUnits.Pixels;
            _dataSource = DefaultDataSource;
            _ignoreFields = new FieldCollection();
            _showMySiteLink = true;
            _showTree = true;
            _showDiagram = true;
            _useHODColumn = true;
            _treeViewRootNode = "";
        }

        /// <summary>
        /// Assigns the default org chart values.
        /// </summary>
        /// <param name="temp">if set to <c>true</c> [temp].</param>
        private void AssignDefaultOrgChartValues(bool temp)
        {
            // These are the alternate defaults, used by the bool constructors. They always target
            // the user profile source, whether or not MOSS is installed.
            _viewId = -1;
            _viewName = "Temporary View";
            _isDefaultView = false;
            _chartType = ChartType.Organization;
            _orgChartTypeValue = "EXAMPLEDOMAIN\\sample.user";
            _treeDepth = 10;
            _diagramDepth = 10;
            _showOnlinePrsnChart = false;
            _showOnlinePrsnList = false;
            _showOnlinePrsnTree = false;
            _showMySiteImage = true;
            _imageWidth = 60;
            _audience = Audience.Public;
            _imageAlignment = Alignment.Left;
            // The trailing "," leaves an empty final entry in the name list. The literal
            // "UserInfoListUrl" is passed as the list URL, not a field value.
            _selectFields = FieldCollection.CreateFieldCollectionFromPropertyNameList(Constants.PropertyNamePreferredName + "," + Constants.PropertyNameDepartment + "," + Constants.PropertyNameJobTitle + "," + Constants.PropertyNameWorkEmail + "," + Constants.PropertyNameWorkPhone + "," + Constants.PropertyNamePictureUrl + "," + Constants.PropertyNamePath + "," + Constants.PropertyNameOffice + ",LastName," + Constants.PropertyNameFirstName + ",", ",", "@#$Escape$#@", UserDataSource.UserProfile, "UserInfoListUrl");
            _viewCreator = "";
            _isPCWidthFixed = true;
            _peopleCardWidth = 200;
            _peopleCardWidthUnit = WidthUnits.Pixels;
            _dataSource = UserDataSource.UserProfile;
            _ignoreFields = new FieldCollection();
            _showMySiteLink = true;
            _showTree = true;
            _showDiagram = true;
            _useHODColumn = true;
            _treeViewRootNode = "EXAMPLEDOMAIN\\sample.user";
        }

        /// <summary>
        /// Gets the default view.
        /// </summary>
        /// <param name="wpid">the web part identifier</param>
        /// <returns>ChartView</returns>
        internal static ChartView GetDefaultView(string wpid)
        {
            SPListItem item = ListOperations.GetDefaultViewItem(Utilities.Get1OrgChartViewListName(wpid));
            // The internal constructor accepts a null item. If no default view exists, the result
            // has IsViewExists false and is otherwise unset.
            ChartView view = new ChartView(item);
            return view;
        }

        /// <summary>
        /// Gets the default view.
        /// </summary>
        /// <param name="wpid">The WPID.</param>
        /// <param name="QueryLength">Length of the query.</param>
        /// <returns></returns>
        internal static ChartView GetDefaultView(string wpid, int QueryLength)
        {
            SPListItem item = ListOperations.GetDefaultViewItem(Utilities.Get1OrgChartViewListName(wpid));
            ChartView view = new ChartView(item, QueryLength);
            return view;
        }

        /// <summary>
        /// Gets all views.
        /// </summary>
        /// <param name="wpId">The wp id.</param>
        /// <returns></returns>
        internal static Dictionary<string, string> GetAllViews(string wpId)
        {
            Dictionary<string, string> dictViews = new Dictionary<string, string>();
            SPListItemCollection items = GetAllViewCollection(wpId);

            if (items != null && items.Count > 0)
            {
                int iViewId;
                string strViewName;
                foreach (SPListItem item in items)
                {
                    iViewId = item.ID;
                    strViewName = null;
                    if (item["ViewName"] != null)
                    {
                        strViewName = item["ViewName"].ToString();
                        if (strViewName.IndexOf("!~!") != -1)
                            strViewName = strViewName.Replace("!~!", "<");
                    }
                    else { strViewName = null; }
                    // The dictionary is keyed by the item ID as text. Names with "!~!" are
                    // converted back to "<", and an item without a name maps to null.
                    dictViews.Add(iViewId.ToString(), strViewName);
                }
            }
            return dictViews;
        }

        /// <summary>
        /// The function returns all the views corresponding to the particular View Type
        /// </summary>
        /// <param name="wpId"></param>
        /// <param name="viewType"></param>
        /// <returns></returns>
        internal static Dictionary<string, string> GetAllViews(string wpId, ViewType viewType)
        {
            Dictionary<string, string> dictViews = new Dictionary<string, string>();
            SPListItemCollection items = GetViewCollectionForCurrentUser(wpId, viewType);

            if (items != null && items.Count > 0)
            {
                int iViewId;
                string strViewName;
                foreach (SPListItem item in items)
                {
                    iViewId = item.ID;
                    strViewName = null;
                    if (item["ViewName"] != null && item["ViewType"] != null)
                    {
                        // Items are checked again for the requested view type and must also have a
                        // name. Any item that lacks either one is skipped.
                        if (item["ViewType"].ToString().Equals(((int)viewType).ToString()))
                        {
                            strViewName = item["ViewName"].ToString();
                            if (strViewName.IndexOf("!~!") != -1)
                                strViewName = strViewName.Replace("!~!", "<");
                            dictViews.Add(iViewId.ToString(), strViewName);
                        }
                    }
                }
            }
            return dictViews;
        }

        /// <summary>
        /// Gets the view collection for the current user showing relevant views only
        /// </summary>
        /// <param name="wpId"></param>
        /// <param name="viewType"></param>
        /// <returns></returns>
        private static SPListItemCollection GetViewCollectionForCurrentUser(string wpId, ViewType viewType)
        {
            SPWeb web = SPContext.Current.Web;
            // This uses the Windows identity of the running process, not the SharePoint user.
            // Under impersonation the two are the same.
            string strLoggedInUser = WindowsIdentity.GetCurrent().Name;
            string query = GetQueryForViewsForCurrentUser(strLoggedInUser, wpId, viewType);
            // The query has no {0} placeholder, so the format call leaves it as it is. A literal
            // brace in the query would make the call throw.
            string sort = string.Format(System.Globalization.CultureInfo.InvariantCulture, query, "ViewName");
            try
            {
                // Any query failure is reported as null, the same value used for an empty result.
                return Utilities.GetCamlQueryResult(web, Utilities.Get1OrgChartViewListName(wpId), sort, false);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// This function gets the views which have the given target audience
        /// </summary>
        /// <param name="wpId"></param>
        /// <param name="audienceType"></param>
        /// <returns></returns>
        internal static SPListItemCollection GetAllViewCollection(string wpId, Audience audienceType)
        {
            string queryresult = GetQueryForAllViews(audienceType);
            string sort = string.Format(System.Globalization.CultureInfo.InvariantCulture, queryresult, "ViewName");
            SPWeb web = SPContext.Current.Web;
            try
            {
                return Utilities.GetCamlQueryResult(web, Utilities.Get1OrgChartViewListName(wpId), sort, false);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the specific SPlistitem collection
        /// </summary>
        /// <param name="wpId"></param>
        /// <param name="audienceType"></param>
        /// <param name="viewType"></param>
        /// <returns></returns>
        internal static SPListItemCollection GetAllViewCollection(string wpId, Audience audienceType, ViewType viewType)
        {
            string queryresult = GetQueryForAllViews(audienceType, viewType);
            string sort = string.Format(System.Globalization.CultureInfo.InvariantCulture, queryresult, "ViewName");
            SPWeb web = SPContext.Current.Web;
            try
            {
                return Utilities.GetCamlQueryResult(web, Utilities.Get1OrgChartViewListName(wpId), sort, false);
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// The function returns Sharepoint list for a particular View Type showing relevant Views only
        /// </summary>
        /// <param name="wpId"></param>
        /// <param name="viewType"></param>
        /// <returns></returns>
        internal static SPListItemCollection GetAllViewCollection(string wpId, ViewType viewType)
        {
            string queryresult = GetQueryForAllViews(viewType);
            SPWeb web = SPContext.Current.Web;
            try
            {
                // Unlike the sibling overloads, this one passes the query straight through without
                // the format step.
                return Utilities.GetCamlQueryResult(web, Utilities.Get1OrgChartViewListName(wpId), queryresult, false);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the query for getting the list of all the views specific to the particular static and dynamic property
        /// </summary>
        /// <param name="audience"></param>
        /// <param name="viewType"></param>
        /// <returns></returns>
        private static string GetQueryForAllViews(Audience audience, ViewType viewType)
        {
            StringBuilder query = new StringBuilder();
            query.Append("<OrderBy><FieldRef Name='ViewName'/></OrderBy>")
                .Append("<Where><And><Eq><FieldRef Name='Audience' /><Value Type='Number'>").Append((int)audience).Append("</Value></Eq><Eq><FieldRef Name='ViewType' /><Value Type='Number'>").Append((int)viewType).Append("</Value></Eq></And></Where>");
            return query.ToString();
        }

        /// <summary>
        /// Gets the query for all views.
        /// </summary>
        /// <param name="audience">The audience.</param>
        /// <returns></returns>
        private static string GetQueryForAllViews(Audience audience)
        {
            StringBuilder query = new StringBuilder();
            query.Append("<OrderBy><FieldRef Name='ViewName'/></OrderBy>");
            query.Append("<Where>");
            query.Append("<Eq><FieldRef Name='Audience' /><Value Type='Number'>");
            // Converting through Enum.Parse and the enum's name gives the same number as a direct
            // cast to int.
            query.Append(Convert.ToInt32(Enum.Parse(typeof(Audience), audience.ToString())));
            query.Append("</Value></Eq></Where>");
            return query.ToString();
        }

        /// <summary>
        /// Gets the query for all views with the specific view type
        /// </summary>
        /// <param name="viewType"></param>
        /// <returns></returns>
        private static string GetQueryForAllViews(ViewType viewType)
        {
            StringBuilder query = new StringBuilder();
            query.Append("<OrderBy><FieldRef Name='ViewName'/></OrderBy>");
            query.Append("<Where>");
            query.Append("<Eq><FieldRef Name='ViewType' /><Value Type='Number'>");
            query.Append((int)viewType);
            query.Append("</Value></Eq></Where>");
            return query.ToString();
        }

        /// <summary>
        /// Gets the query for underlying collection of views for the currnet user
        /// </summary>
        /// <param name="strLoggedInUser"></param>
        /// <param name="wpId"></param>
        /// <param name="viewType"></param>
        /// <returns></returns>
        private static string GetQueryForViewsForCurrentUser(string strLoggedInUser, string wpId, ViewType viewType)
        {
            StringBuilder query = new StringBuilder();
            query.Append("<OrderBy><FieldRef Name='ViewName'/></OrderBy>");
            query.Append("<Where>");
            query.Append("<And>");			//ANDStart1
            query.Append("<Eq>");
            query.Append("<FieldRef Name='ViewType' />");
            query.Append("<Value Type='Number'>" + Convert.ToInt32(Enum.Parse(typeof(ViewType), viewType.ToString())) + "</Value>");
            query.Append("</Eq>");
            // A view is returned if its Audience is 2, or if its Audience is 1 and the view was
            // created by this user. Both cases also require the requested view type. The direct
            // person views are added with Audience 2.
            query.Append("<Or>");		//OringStart
            query.Append("<Eq>");
            query.Append("<FieldRef Name='Audience' />");
            query.Append("<Value Type='Number'>2</Value>");
            query.Append("</Eq>");
            query.Append("<And>");		//ANDStart2
            query.Append("<Eq>");
            query.Append("<FieldRef Name='ViewCreator' />");
            // The user name is XML-escaped, because a domain account could contain characters that
            // would break the CAML.
            query.Append("<Value Type='Text'>" + System.Security.SecurityElement.Escape(strLoggedInUser) + "</Value>");
            query.Append("</Eq>");
            query.Append("<Eq>");
            query.Append("<FieldRef Name='Audience' />");
            query.Append("<Value Type='Number'>1</Value>");
            query.Append("</Eq>");
            query.Append("</And>");		//AndEnd2
            query.Append("</Or>");		//OringEnd
            query.Append("</And>");		//ANDEnd1
            query.Append("</Where>");
            return query.ToString();
        }

        /// <summary>
        /// Gets all view collection.
        /// </summary>
        /// <param name="wpId">The wp id.</param>
        /// <returns></returns>
        internal static SPListItemCollection GetAllViewCollection(string wpId)
        {
            // Double quotes are used in this query, unlike the single quotes in the others. Both
            // forms are valid CAML attribute quoting.
            string queryresult = "<OrderBy><FieldRef Name=\"{0}\" /></OrderBy>";
            string sort = string.Format(System.Globalization.CultureInfo.InvariantCulture, queryresult, "ViewName");
            SPWeb web = SPContext.Current.Web;
            try
            {
                return Utilities.GetCamlQueryResult(web, Utilities.Get1OrgChartViewListName(wpId), sort, false);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Checks for duplicate view name.
        /// </summary>
        /// <param name="StrViewName">Name of the STR view.</param>
        /// <param name="StrViewListName">Name of the STR view list.</param>
        /// <param name="viewId">The view id.</param>
        /// <returns></returns>
        internal static bool CheckForDuplicateViewName(string StrViewName, string StrViewListName, string viewId)
        {
            SPListItemCollection viewItem;
            SPQuery query;
            bool blnExisting = false;
            // A new SPSite is opened from the context web's URL and disposed by the using blocks.
            // Because of that, the context web itself is not disposed here.
            SPWeb webContext = SPControl.GetContextWeb(HttpContext.Current);
            string siteUrl = webContext.Url;
            using (SPSite site = new SPSite(siteUrl))
            {
                using (SPWeb web = site.OpenWeb())
                {
                    web.AllowUnsafeUpdates = true;
                    try
                    {

                        query = new SPQuery();
                        // Only the first item with the same name is compared. A match counts as a
                        // duplicate unless its ID equals the view id passed in, so renaming a view
                        // to its own name is allowed.
                        query.Query = string.Format(@"<Where><Eq><FieldRef Name='ViewName' /><Value Type='Text'>{0}</Value></Eq></Where>", System.Security.SecurityElement.Escape(StrViewName));
                        viewItem = web.Lists[StrViewListName].GetItems(query);

                        if (viewItem != null && viewItem.Count > 0 && ((SPListItem)viewItem[0])["ID"].ToString() != viewId)
                        {
                            blnExisting = true;
                        }
                        else
                        {
                            blnExisting = false;
                        }
                    }
                    catch { throw; }
                    finally { web.AllowUnsafeUpdates = false; }
                }
            }
            return blnExisting;
        }
        /// <summary>
        /// Adds the direct person views.
        /// </summary>
        /// <param name="listName">Name of the list.</param>
        internal static void AddDirectPersonViews(string listName)
        {
            // If SPContext.Current is null, web stays null and the finally block throws a
            // NullReferenceException. That exception replaces the original error.
            SPWeb web = null;
            try
            {
                web = SPContext.Current.Web;
                web.AllowUnsafeUpdates = true;
                SPList spListViews = web.Lists[listName];
                StringBuilder UserProfileItems = new StringBuilder();
                // The fields are joined with "~" because ParseListItem splits the stored list on
                // that character.
                UserProfileItems.Append(Constants.PropertyNamePreferredName).Append("~").Append(Constants.PropertyNameJobTitle).Append("~").Append(Constants.PropertyNameDepartment).Append("~").Append(Constants.PropertyNameOffice);
                // Adds two shared views for the direct person chart type, value 3. The first reads
                // from data source 0 and the second from data source 1. Both use Audience 2 and
                // the Person view type, which person-link mode reads.
                SPListItem itemDP = spListViews.Items.Add();
                itemDP["ViewName"] = Utilities.GetLocalizedString("ViewName_DirectPerson_Profile");
                itemDP["DefaultView"] = false;
                itemDP["OrgChartType"] = 3;
                itemDP["OrgChartTypeValue"] = null;
                itemDP["TreeDepth"] = 3;
                itemDP["IsPCWidthFixed"] = true;
                itemDP["PeopleCardWidth"] = "200";
                itemDP["PeopleCardWidthUnit"] = 1;
                itemDP["OrgChartDataSource"] = 0;
                itemDP["TreeViewRootNode"] = null;
                itemDP["OnlinePresence"] = false;
                itemDP["ShowTreeView"] = false;
                itemDP["ShowMySiteImage"] = true;
                itemDP["PeopleCardImageWidth"] = 60;
                itemDP["Audience"] = 2;
                itemDP["ImageAllgnment"] = 2;
                itemDP["UserProfileItems"] = UserProfileItems.ToString();
                itemDP["ViewCreator"] = null;
                itemDP["ShowMySiteLink"] = true;
                itemDP["TargetGroup"] = null;
                itemDP["ApplicationLinkType"] = 0;
                itemDP["ViewType"] = (int)ViewType.Person;
                itemDP.Update();

                SPListItem itemDPDS = spListViews.Items.Add();
                // This chained assignment also renames itemDP in memory. Since itemDP.Update() has
                // already run, the saved first view keeps its original name.
                itemDPDS["ViewName"] = itemDP["ViewName"] = Utilities.GetLocalizedString("ViewName_DirectPerson_List");
                itemDPDS["DefaultView"] = false;
                itemDPDS["OrgChartType"] = 3;
                itemDPDS["OrgChartTypeValue"] = null;
                itemDPDS["TreeDepth"] = 3;
                itemDPDS["IsPCWidthFixed"] = true;
                itemDPDS["PeopleCardWidth"] = "200";
                itemDPDS["PeopleCardWidthUnit"] = 1;
                itemDPDS["OrgChartDataSource"] = 1;
                itemDPDS["TreeViewRootNode"] = null;
                itemDPDS["OnlinePresence"] = false;
                itemDPDS["ShowTreeView"] = false;
                itemDPDS["ShowMySiteImage"] = true;
                itemDPDS["PeopleCardImageWidth"] = "60";
                itemDPDS["Audience"] = 2;
                itemDPDS["ImageAllgnment"] = 2;
                itemDPDS["UserProfileItems"] = UserProfileItems.ToString();
                itemDPDS["ViewCreator"] = null;
                itemDPDS["ShowMySiteLink"] = true;
                itemDPDS["TargetGroup"] = null;
                itemDPDS["ApplicationLinkType"] = 0;
                itemDPDS["ViewType"] = (int)ViewType.Person;
                itemDPDS.Update();
            }
            catch
            {
                throw;
            }
            finally
            {
                web.AllowUnsafeUpdates = false;
            }
        }
        /// <summary>
        /// Gets the account name from email.
        /// </summary>
        /// <param name="subOrdinateMailId">The sub ordinate mail id.</param>
        /// <param name="strUserInfoListUrl">The UserInfo list URL.</param>
        /// <returns></returns>
        internal string GetAccountNameFromEmail(string subOrdinateMailId, string strUserInfoListUrl)
        {
            string strAccName = null;
            // Returns null for a null or empty address without querying either source.
            if (!string.IsNullOrEmpty(subOrdinateMailId))
            {
                // Any source other than UserProfile is looked up in the list at
                // strUserInfoListUrl. The instance's _userInfoListUrl is not used here.
                if (_dataSource == UserDataSource.UserProfile)
                {
                    strAccName = GetAccountNameFromUserProfile(subOrdinateMailId);
                }
                else
                {
                    strAccName = GetAccountNameFromList(subOrdinateMailId, strUserInfoListUrl);
                }
            }
            return strAccName;
        }


        /// <summary>
        /// Gets the email from account.
        /// </summary>
        /// <param name="accountName">Name of the account.</param>
        /// <param name="strUserInfoListUrl">The UserInfo list URL.</param>
        /// <returns></returns>
        internal string GetEmailFromAccountName(string accountName, string strUserInfoListUrl)
        {
            string strMailId = null;
            if (!string.IsNullOrEmpty(accountName))
            {
                if (_dataSource == UserDataSource.UserProfile)
                {
                    strMailId = GetEmailFromUserProfile(accountName);
                }
                else
                {
                    strMailId = GetEmailNameFromList(accountName, strUserInfoListUrl);
                }
            }
            return strMailId;
        }

        /// <summary>
        /// Gets the account name from email provided.
        /// </summary>
        /// <param name="subOrdinateMailId">The sub ordinate mail id.</param>
        /// <returns></returns>
        private string GetAccountNameFromUserProfile(string subOrdinateMailId)
        {
            StringBuilder query = new StringBuilder();
            query.Append("SELECT ")
                .Append("AccountName")
                .Append(" FROM scope()")
                .Append(" WHERE (\"SCOPE\" = 'People') AND  ")
                .Append(Constants.PropertyNameWorkEmail)
                .Append("='")
                .Append(subOrdinateMailId.Replace("'", "''"))
                .Append("'");

            DataTable dtUsers = Utilities.GetSqlQueryResult(query.ToString());
            if (dtUsers != null && dtUsers.Rows != null && dtUsers.Rows.Count > 0)
            {
                // Only the first row is used. If several profiles share an address, the one
                // returned depends on the search order.
                return dtUsers.Rows[0][0].ToString();
            }
            return null;
        }

        /// <summary>
        /// Gets the account name from UserInfo list provided.
        /// </summary>
        /// <param name="subOrdinateMailId">The sub ordinate mail id.</param>
        /// <param name="strUserInfoListUrl">The UserInfo list URL.</param>
        /// <returns></returns>
        private string GetAccountNameFromList(string subOrdinateMailId, string strUserInfoListUrl)
        {
            string query = string.Format(@" <Where>
                                                      <Eq>
                                                         <FieldRef Name='{0}' />
                                                         <Value Type='Text'>{1}</Value>
                                                      </Eq>
                                                </Where>", Constants.PropertyNameWorkEmail, System.Security.SecurityElement.Escape(subOrdinateMailId));
            SPList spList = Utilities.GetSPListFromUrl(strUserInfoListUrl);
            // The list is queried from the root web of the current site collection. This assumes
            // that strUserInfoListUrl resolves within that site.
            SPListItemCollection coll = Utilities.GetCamlQueryResult(SPContext.Current.Site.RootWeb, spList, query, false);

            if (coll != null && coll.Count > 0 && coll[0] != null)
            {
                // The AccountName column must exist in the list. A null value in that column
                // throws here.
                return coll[0]["AccountName"].ToString();
            }
            return null;
        }

        /// <summary>
        /// Gets the email from user profile.
        /// </summary>
        /// <param name="accountName">Name of the account.</param>
        /// <returns></returns>
        private string GetEmailFromUserProfile(string accountName)
        {
            StringBuilder query = new StringBuilder();
            query.Append("SELECT ")
                .Append(Constants.PropertyNameWorkEmail)
                .Append(" FROM scope()")
                .Append(" WHERE (\"SCOPE\" = 'People') AND  ")
                .Append("AccountName")
                .Append("='")
                .Append(accountName.Replace("'", "''"))
                .Append("'");
                
            DataTable dtUsers = Utilities.GetSqlQueryResult(query.ToString());
            if (dtUsers != null && dtUsers.Rows != null && dtUsers.Rows.Count > 0)
            {
                return dtUsers.Rows[0][0].ToString();
            }
            return null;
        }

        /// <summary>
        /// Gets the email name from list.
        /// </summary>
        /// <param name="accountName">Name of the account.</param>
        /// <param name="strUserInfoListUrl">The UserInfo list URL.</param>
        /// <returns></returns>
        private string GetEmailNameFromList(string accountName, string strUserInfoListUrl)
        {
            string query = string.Format(@"<Where>
                                          <Eq>
                                             <FieldRef Name='{0}' />
                                             <Value Type='Text'>{1}</Value>
                                          </Eq>
                                       </Where>", "AccountName", System.Security.SecurityElement.Escape(accountName));
            SPList spList = Utilities.GetSPListFromUrl(strUserInfoListUrl);
            SPListItemCollection coll = Utilities.GetCamlQueryResult(SPContext.Current.Site.RootWeb, spList, query, false);

            if (coll != null && coll.Count > 0 && coll[0] != null)
            {
                // A matching item with an empty e-mail column throws here instead of returning
                // null.
                return coll[0][Constants.PropertyNameWorkEmail].ToString();
            }
            return null;
        }
        #endregion private methods
    }
}
