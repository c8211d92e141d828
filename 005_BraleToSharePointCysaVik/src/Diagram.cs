/*
 * Builds an org-chart tree of profile nodes for a chart view by configuring and running a query
 * executor. When a list of excluded account names is supplied, it then scans the returned nodes
 * for managers that are blank or cannot be found, and stores one combined HTML message in a
 * HierarchyError. Every constructor runs the same steps in order: store the view, create the
 * collection and error objects, configure and execute the query, store the exclusion list, then
 * run the check. The check reads the view's root account name, data source and user info list URL.
 * Callers read TreeCollection and HierarchyError once construction is done.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using BraleTo.SharePoint.CysaVik.Common;
using BraleTo.SharePoint.CysaVik.Data;

namespace BraleTo.SharePoint.CysaVik
{
    public class Diagram
    {
        private ChartView _view;
        private ProfileNodeCollection _treeCollection;
        private int _nodeCount;
        private string _accountName;
        private HierarchyError _hierarchyError;
        /// <summary>
        /// Holds the exclusion list passed to the constructor, which also acts as a switch: when it
        /// is null, CheckForFriendlyError is never run and HierarchyError keeps its default state.
        /// </summary>
        private List<string> _excludedNamesFriendlyMsg;
        
        /// <summary>
        /// Returns the Profile tree diagram
        /// </summary>
        public ProfileNodeCollection TreeCollection
        {
            get { return _treeCollection; }
        }

        /// <summary>
        /// Gets the chart view the diagram was built for.
        /// </summary>
        public ChartView View
        {
            get { return _view; }
        }

        /// <summary>
        /// Gets or sets the Node Count for the Org Chart tree collection
        /// </summary>
        public int NodeCount
        {
            // This value is not set by any constructor, so it holds whatever a caller last
            // assigned, or zero.
            get { return _nodeCount; }
            set { _nodeCount = value; }
        }

        /// <summary>
        /// This is never null after construction, and IsError is set only when
        /// CheckForFriendlyError builds a non-empty message.
        /// </summary>
        internal HierarchyError HierarchyError
        {
            get { return _hierarchyError; }
            set { _hierarchyError = value; }
        }

        internal List<string> ExcludedNamesFriendlyMsg
        {
            get { return _excludedNamesFriendlyMsg; }
            set { _excludedNamesFriendlyMsg = value; }
        }

        public Diagram(ChartView view, List<string> excludedAccountNames, IQualifier qualifier)
        {
            _view = view;
            _treeCollection = new ProfileNodeCollection();
            _hierarchyError = new HierarchyError();

            // The factory overload is chosen by the arguments given. Here there is no account name
            // and no extra fields, so the query starts from the view's own settings, and the depth
            // comes from the view's DiagramDepth.
            var queryObj = QueryExecutorFactory<ProfileNodeCollection>.CreateQueryExecutor(view, qualifier);
            queryObj.LevelsToSearch = _view.DiagramDepth;
            queryObj.IncludeRootNodes = true;
            _treeCollection = queryObj.Execute();
            _excludedNamesFriendlyMsg = excludedAccountNames;
            // An empty list still runs the check. In that case every non-root node without a
            // manager is reported, because no name is excluded.
            if (_excludedNamesFriendlyMsg != null)
            {
                CheckForFriendlyError();
            }
        }
        
        public Diagram(ChartView view, List<string> excludedAccountNames, IQualifier qualifier, FieldCollection additionalSelectFields)
        {
            _view = view;
            _treeCollection = new ProfileNodeCollection();
            _hierarchyError = new HierarchyError();

            var queryObj = QueryExecutorFactory<ProfileNodeCollection>.CreateQueryExecutor(view, qualifier, additionalSelectFields);
            queryObj.LevelsToSearch = _view.DiagramDepth;
            queryObj.IncludeRootNodes = true;
            _treeCollection = queryObj.Execute();
            _excludedNamesFriendlyMsg = excludedAccountNames;
            if (_excludedNamesFriendlyMsg != null)
            {
                CheckForFriendlyError();
            }
        }

        /// <summary>
        /// This is the same as the first constructor, except that the query is built for a given
        /// account name rather than from the view alone.
        /// </summary>
        public Diagram(ChartView view, string accountName, List<string> excludedAccountNames, IQualifier qualifier)
        {
            _view = view;
            _treeCollection = new ProfileNodeCollection();
            _hierarchyError = new HierarchyError();

            var queryObj = QueryExecutorFactory<ProfileNodeCollection>.CreateQueryExecutor(view, qualifier, accountName);
            queryObj.LevelsToSearch = _view.DiagramDepth;
            queryObj.IncludeRootNodes = true;
            _treeCollection = queryObj.Execute();
            _excludedNamesFriendlyMsg = excludedAccountNames;
            if (_excludedNamesFriendlyMsg != null)
            {
                CheckForFriendlyError();
            }
        }

        public Diagram(ChartView view, string accountName, List<string> excludedAccountNames, IQualifier qualifier, FieldCollection additionalSelectFields)
        {
            _view = view;
            _treeCollection = new ProfileNodeCollection();
            _hierarchyError = new HierarchyError();

            var queryObj = QueryExecutorFactory<ProfileNodeCollection>.CreateQueryExecutor(view, qualifier, accountName, additionalSelectFields);
            queryObj.LevelsToSearch = _view.DiagramDepth;
            queryObj.IncludeRootNodes = true;
            _treeCollection = queryObj.Execute();
            _excludedNamesFriendlyMsg = excludedAccountNames;
            if (_excludedNamesFriendlyMsg != null)
            {
                CheckForFriendlyError();
            }
        }

        /// <summary>
        /// Use this overload for a partial tree. The caller sets the base level id, the start
        /// level, the depth and whether root nodes are included, instead of using the view's
        /// DiagramDepth and always including root nodes.
        /// </summary>
        public Diagram(ChartView view, string accountName, string baseLevelUniqueId, int startLevel,
                       int levelsToSearch, bool includeRootNodes, List<string> excludedAccountNames, IQualifier qualifier)
        {
            _view = view;
            _treeCollection = new ProfileNodeCollection();
            _hierarchyError = new HierarchyError();

            var queryObj = QueryExecutorFactory<ProfileNodeCollection>.CreateQueryExecutor(view, qualifier, accountName);
            queryObj.BaseUniqueLevelId = baseLevelUniqueId;
            queryObj.StartLevel = startLevel;
            queryObj.LevelsToSearch = levelsToSearch;
            queryObj.IncludeRootNodes = includeRootNodes;
            _treeCollection = queryObj.Execute();
            _excludedNamesFriendlyMsg = excludedAccountNames;
            if (_excludedNamesFriendlyMsg != null)
            {
                CheckForFriendlyError();
            }
        }

        public Diagram(ChartView view, string accountName, string baseLevelUniqueId, int startLevel,
                       int levelsToSearch, bool includeRootNodes, List<string> excludedAccountNames, IQualifier qualifier, FieldCollection additionalSelectedFields)
        {
            _view = view;
            _treeCollection = new ProfileNodeCollection();
            _hierarchyError = new HierarchyError();

            var queryObj = QueryExecutorFactory<ProfileNodeCollection>.CreateQueryExecutor(view, qualifier, accountName, additionalSelectedFields);
            queryObj.BaseUniqueLevelId = baseLevelUniqueId;
            queryObj.StartLevel = startLevel;
            queryObj.LevelsToSearch = levelsToSearch;
            queryObj.IncludeRootNodes = includeRootNodes;
            _treeCollection = queryObj.Execute();
            _excludedNamesFriendlyMsg = excludedAccountNames;
            if (_excludedNamesFriendlyMsg != null)
            {
                CheckForFriendlyError();
            }
        }

        /// <summary>
        /// Sorts each node into one of three cases. A root node is reported only when its manager
        /// is set but cannot be found, and never for a blank manager. A non-root node with a
        /// manager is checked unless its account is excluded. A non-root node without a manager
        /// goes into the empty-manager list unless it is excluded. Both exclusion and root matching
        /// ignore case.
        /// </summary>
        private void CheckForFriendlyError()
        {
            string lblEmptyManager = null;
            string lblManagerError = null;
            string ppName = null;
            foreach (var node in _treeCollection)
            {
                // The preferred name is HTML-encoded because it is placed in a message that holds
                // markup such as a line break tag.
                ppName = HttpUtility.HtmlEncode(node.FieldValues[Constants.PropertyNamePreferredName]);

                if (node.AccountName.Equals(_view.RootAccountName, StringComparison.InvariantCultureIgnoreCase))
                {
                    if (!string.IsNullOrEmpty(node.Manager))
                    {
                        // The data source decides how a manager's existence is checked.
                        // UserProfile asks the profile store, and any other source looks the
                        // manager up in the list at the view's UserInfoListUrl.
                        if (_view.DataSource == UserDataSource.UserProfile)
                        {
                            if (!UserProfileData.IsProfileExists(node.Manager))
                            {
                                // The list starts as null, and adding a string to null yields that
                                // string. So for the names Ann and then Bob, the list grows to
                                // "Ann" and then to "Ann, Bob".
                                lblManagerError += string.IsNullOrEmpty(lblManagerError) ? ppName : ", " + ppName;
                            }
                        }
                        else
                        {
                            if (!ListOperations.IsProfileExists(node.Manager, _view.UserInfoListUrl))
                            {
                                lblManagerError += string.IsNullOrEmpty(lblManagerError) ? ppName : ", " + ppName;
                            }
                        }
                    }
                }
                else if (!string.IsNullOrEmpty(node.Manager))
                {
                    // This exclusion test runs before the existence lookup, so excluded accounts
                    // cause no profile or list call at all.
                    if (!_excludedNamesFriendlyMsg.Contains(node.AccountName, StringComparer.InvariantCultureIgnoreCase))
                    {
                        if (_view.DataSource == UserDataSource.UserProfile)
                        {
                            if (!UserProfileData.IsProfileExists(node.Manager))
                            {
                                lblManagerError += string.IsNullOrEmpty(lblManagerError) ? ppName : ", " + ppName;
                            }
                        }
                        else
                        {
                            if (!ListOperations.IsProfileExists(node.Manager, _view.UserInfoListUrl))
                            {
                                lblManagerError += string.IsNullOrEmpty(lblManagerError) ? ppName : ", " + ppName;
                            }
                        }
                    }
                }
                else if (!_excludedNamesFriendlyMsg.Contains(node.AccountName, StringComparer.InvariantCultureIgnoreCase))
                {
                    lblEmptyManager += string.IsNullOrEmpty(lblEmptyManager) ? ppName : ", " + ppName;
                }
            }
            // The two messages are joined in a fixed order: the manager-not-found part comes
            // first, then the empty-manager part. The line break tag goes in only when both exist.
            // For example, "X Ann Y<br />P Bob. Q", where X, Y, P and Q stand for the localized
            // strings.
            var errorMsg = new StringBuilder();
            if (!string.IsNullOrEmpty(lblManagerError))
            {
                var errMsg1 = Utilities.GetLocalizedString("FriendlyError_ManagerProfileEmpty1");
                var errMsg2 = Utilities.GetLocalizedString("FriendlyError_ManagerProfileEmpty2");
                errorMsg.Append(errMsg1).Append(lblManagerError);

                // The second localized string is optional. If it is empty, the message ends right
                // after the names. The manager-not-found part joins it with a space, and the
                // empty-manager part uses a period and a space.
                if (!string.IsNullOrEmpty(errMsg2))
                {
                    errorMsg.Append(" ").Append(errMsg2);
                }
            }
            if (!string.IsNullOrEmpty(lblEmptyManager))
            {
                if (!string.IsNullOrEmpty(lblManagerError))
                {
                    errorMsg.Append("<br />");
                }
                var errMsg1 = Utilities.GetLocalizedString("FriendlyError_ManagerNameEmpty1");
                var errMsg2 = Utilities.GetLocalizedString("FriendlyError_ManagerNameEmpty2");
                errorMsg.Append(errMsg1).Append(lblEmptyManager);

                if (!string.IsNullOrEmpty(errMsg2))
                {
                    errorMsg.Append(". ").Append(errMsg2);
                }
            }

            string error = errorMsg.ToString();
            // The error state changes only when a message was built. A tree with no problems
            // leaves HierarchyError as it was created by the constructor.
            if (!string.IsNullOrEmpty(error))
            {
                _hierarchyError.IsError = true;
                _hierarchyError.ErrorMessage = errorMsg.ToString();
            }
        }
    }
}
