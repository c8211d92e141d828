namespace BraleTo.SharePoint.CysaVik
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web.UI.WebControls;
    using BraleTo.SharePoint.CysaVik.Common;

    /// <summary>
    /// Builds a hierarchy top-down: from the root accounts its finder gives, one level of
    /// subordinates per query (<see cref="AppendResults"/>) until the levels to search are used up.
    /// </summary>
    /// <typeparam name="T"><c>ProfileNodeCollection</c> or <c>TreeNodeCollection</c>.</typeparam>
    public abstract class QueryExecutor<T> where T : ICollection
    {
        protected List<string> _managers;
        protected int _levelsToSearch;
        protected ChartView _view;
        protected IQualifier _qualifier;
        protected string _nodeCallbackScript;
        protected string _baseUniqueLevelId;
        protected string _selectedAccountName;
        protected string _selectedNodeHiddenTextBoxId;
        protected string _selectQuery;
        protected int _selectLen;

        private int _startLevel;
        private bool _includeRootNodes;
        private IRootNodeFinder _rootNodeFinder;

        public ChartView View
        {
            get { return _view; }
        }

        public IRootNodeFinder RootNodeFinder
        {
            get { return _rootNodeFinder; }
            set { _rootNodeFinder = value; }
        }

        public string SelectedNodeHiddenTextBoxId
        {
            get { return _selectedNodeHiddenTextBoxId; }
            set { _selectedNodeHiddenTextBoxId = value; }
        }

        /// <summary>
        /// Levels to load, root level included when <see cref="IncludeRootNodes"/> is set.
        /// </summary>
        public int LevelsToSearch
        {
            get { return _levelsToSearch; }
            set { _levelsToSearch = value; }
        }

        /// <summary>
        /// True: the roots are loaded as the top level. False: the roots are expanded, their
        /// subordinates make the top level (expanding one node on demand).
        /// </summary>
        public bool IncludeRootNodes
        {
            get { return _includeRootNodes; }
            set { _includeRootNodes = value; }
        }

        public string BaseUniqueLevelId
        {
            get { return _baseUniqueLevelId; }
            set { _baseUniqueLevelId = value; }
        }

        public int StartLevel
        {
            get { return _startLevel; }
            set { _startLevel = value; }
        }

        /// <summary>
        /// The manager column the subordinates are found by: the list's column or the search
        /// managed property.
        /// </summary>
        protected virtual string ManagerFieldName
        {
            get
            {
                return _view != null && _view.DataSource == UserDataSource.SharePointList
                    ? Constants.PropertyNameManager
                    : Constants.PropertyNameOrgChartManager;
            }
        }

        /// <summary>
        /// Runs the queries and returns the hierarchy.
        /// </summary>
        public T Execute()
        {
            T result = NodeCollectionCreator<T>.CreateNodeCollection();
            IEnumerable<string> roots = _rootNodeFinder == null ? null : _rootNodeFinder.Find();
            List<string> names = roots == null ? new List<string>() : roots.ToList();
            int level = _startLevel;
            int remaining = _levelsToSearch < 1 ? 1 : _levelsToSearch;
            T parents = result;
            bool first = true;

            if (_includeRootNodes)
            {
                T subordinates = NodeCollectionCreator<T>.CreateNodeCollection();
                List<string> next = new List<string>();
                AppendResults(names, subordinates, next, result, "AccountName", false, level, true);
                parents = subordinates;
                names = next;
                level++;
                remaining--;
                first = false;
            }

            while (remaining > 0 && names.Count > 0)
            {
                T subordinates = NodeCollectionCreator<T>.CreateNodeCollection();
                List<string> next = new List<string>();
                if (first)
                {
                    // The expanded account's reports go straight into the result.
                    AppendResults(names, subordinates, next, result, ManagerFieldName, false, level,
                        typeof(T) == typeof(TreeNodeCollection));
                }
                else
                {
                    AppendResults(names, subordinates, next, parents, ManagerFieldName, true, level, false);
                }
                parents = subordinates;
                names = next;
                level++;
                remaining--;
                first = false;
            }

            return result;
        }

        /// <summary>
        /// Queries the people whose <paramref name="fieldToCompare"/> is one of
        /// <paramref name="accountNamesToCompare"/>, adds the qualified ones to
        /// <paramref name="subordinateNodes"/> and (at root level, under their manager, or flat)
        /// to <paramref name="parentNodes"/>, and their account names to
        /// <paramref name="subordinateAccountNames"/>.
        /// </summary>
        protected abstract void AppendResults(List<string> accountNamesToCompare, T subordinateNodes,
            List<string> subordinateAccountNames, T parentNodes, string fieldToCompare, bool appendToManager,
            int level, bool buildFromRootLevel);
    }
}
