/*
 * Builds an ASP.NET people tree from SharePoint full-text search queries over the People scope.
 * ConstructTree climbs upward from a starting person. It finds that person's manager and turns the
 * manager's reports into leaf nodes. It then wraps the current level in a node for the next
 * manager up, placed among that manager's other reports. It stops when the chain reaches a fixed
 * top name or after two levels. The result is exposed through OrgChartNode, and
 * ConstructExpandedNode fills in a node's direct reports when it is expanded on demand.
 */
#region using Directives

using BraleTo.SharePoint.CysaVik.Common;

using System;
using System.Web.UI.WebControls;

using Microsoft.SharePoint;
using Microsoft.Office.Server.Search.Query;

#endregion

namespace BraleTo.SharePoint.CysaVik
{
    /// <summary>
    /// Constructs the Tree View for Direct view type
    /// </summary>
    internal class DirectTreeView
    {

        #region Public Properties

        /// <summary>
        /// Gets orgchart tree node
        /// </summary>
        public TreeNode OrgChartNode
        {
            get
            {
                // Stays null until ConstructTree meets the fixed top name at the start of a loop
                // pass, so callers must handle null when the view type is not Person or the chain
                // does not reach that name in time.
                return _orgChartNode;
            }

        }

        #endregion

        #region constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        internal DirectTreeView()
        { }


        /// <summary>
        /// Constructor passing Directview type as parameter 
        /// </summary>
        /// <param name="directViewType">direct view type</param>
        internal DirectTreeView(string startingNode, DirectView directViewType, UserDataSource dataSource)
        {
            // The starting name is both the value of the first query and the node later marked
            // Selected among its peers.
            _startingNode = startingNode;
            _directViewType = directViewType;
            _dataSource = dataSource;
        }

        #endregion Constructors

        #region Internal Methods

        /// <summary>
        /// Constructs the Tree View
        /// </summary>
        internal void ConstructTree()
        {
            // Needs a current SharePoint request context; the site URL is reopened as a new SPSite
            // so the using block can dispose it.
            string sharePointSiteUrl = SPContext.Current.Site.Url;
            string parentManager = string.Empty;
            string currentManager = string.Empty;
            string tempManager = string.Empty;
            ResultTableCollection tableCollectionObject = null;
            TreeNodeCollection treeNodeCollectionObject = new TreeNodeCollection();
            // Only the Person view type builds anything; for other types the method returns and
            // OrgChartNode keeps its previous value.
            if (_directViewType == DirectView.Person)
            {

                using (SPSite clientSite1 = new SPSite(sharePointSiteUrl))
                {
                    using (FullTextSqlQuery sqlQuery = new FullTextSqlQuery(clientSite1))
                    {
                        // Finds the starting person's own row; GetManager then takes the Manager
                        // column from the first row, or an empty string when nothing matches.
                        sqlQuery.QueryText = string.Format(sqlManagerQuery, EscapeQueryValue(_startingNode));
                        sqlQuery.KeywordInclusion = KeywordInclusion.AllKeywords;
                        sqlQuery.EnableStemming = true;
                        sqlQuery.TrimDuplicates = true;
                        // The row limit is set only here, on the query object that every later
                        // query in the loop reuses.
                        sqlQuery.RowLimit = Constants.FullTextQueryRowLimit;
                        sqlQuery.ResultTypes = ResultType.RelevantResults;

                        tableCollectionObject = sqlQuery.Execute();

                        if (tableCollectionObject != null)
                        {
                            currentManager = GetManager(tableCollectionObject);
                            int treeDepth = 0;
                            // Each pass climbs one level. Example: S reports to M1, M1 to M2, M2
                            // to M3. Pass 0 puts M1's reports (S selected) under an M1 node among
                            // M2's other reports. Pass 1 puts that set under an M2 node among M3's
                            // reports. If M1 or M2 equals the top name, the check at the start of
                            // that pass makes it the root instead.
                            while (treeDepth < 2)
                            {
                                // The comparison is case-insensitive and runs only at the start of
                                // a pass; on a match, the nodes gathered so far become children of
                                // the root and the loop ends.
                                if (string.Compare(currentManager, "jordan avery", true) == 0)
                                {
                                    _orgChartNode = new TreeNode();
                                    _orgChartNode.Text = "Jordan Avery";
                                    _orgChartNode.Value = "Jordan Avery";
                                    foreach (TreeNode node in treeNodeCollectionObject)
                                    {
                                        _orgChartNode.ChildNodes.Add(node);
                                    }
                                    // With no gathered children, for example when the starting
                                    // person's manager is the top name, the root fills in later
                                    // through populate-on-demand.
                                    if (_orgChartNode.ChildNodes.Count == 0)
                                    {
                                        _orgChartNode.PopulateOnDemand = true;
                                    }
                                    break;

                                }

                                // Only the first pass starts with no nodes. It fetches the
                                // manager's reports plus the manager's own row; GetChildNode turns
                                // the reports into leaves and puts the manager's manager into
                                // tempManager.
                                if (treeNodeCollectionObject.Count == 0)
                                {
                                    sqlQuery.QueryText = "SELECT PreferredName,Manager,Department,Title FROM portal..scope() WHERE  ( (\"SCOPE\" = 'People') ) and Manager ='" + EscapeQueryValue(currentManager) + "' or PreferredName='" + EscapeQueryValue(currentManager) + "'";
                                    sqlQuery.KeywordInclusion = KeywordInclusion.AllKeywords;
                                    sqlQuery.EnableStemming = true;
                                    sqlQuery.TrimDuplicates = true;
                                    sqlQuery.ResultTypes = ResultType.RelevantResults;

                                    tableCollectionObject = sqlQuery.Execute();
                                    treeNodeCollectionObject = GetChildNode(tableCollectionObject, currentManager, ref tempManager);
                                    // From here, parentManager names the node that will hold the
                                    // leaves and currentManager is the level above it.
                                    parentManager = currentManager;
                                    currentManager = tempManager;
                                }
                                else
                                {
                                    // On later passes, currentManager already holds the level set
                                    // by the previous GetParentNodeWithChildNode call, and that
                                    // level's node wraps the collection.
                                    parentManager = currentManager;
                                }

                                // Fetches the reports of the next manager up plus that manager's
                                // own row, which supplies the level after it.
                                sqlQuery.QueryText = "SELECT PreferredName,Manager,Department,Title FROM portal..scope() WHERE  ( (\"SCOPE\" = 'People') ) and Manager ='" + EscapeQueryValue(tempManager) + "' or PreferredName='" + EscapeQueryValue(tempManager) + "'";
                                sqlQuery.KeywordInclusion = KeywordInclusion.AllKeywords;
                                sqlQuery.EnableStemming = true;
                                sqlQuery.TrimDuplicates = true;
                                sqlQuery.ResultTypes = ResultType.RelevantResults;

                                tableCollectionObject = sqlQuery.Execute();

                                // Replaces the collection with the level above: the parentManager
                                // node carrying the previous collection, plus its peers.
                                // currentManager becomes the old tempManager, and tempManager
                                // becomes the manager above that.
                                treeNodeCollectionObject = GetParentNodeWithChildNode(tableCollectionObject, parentManager, treeNodeCollectionObject, ref currentManager, ref tempManager);
                                treeDepth++;
                            }

                        }

                    }
                }
            }
        }


        /// <summary>
        /// Returns one populate-on-demand node per direct report of the given name, used when a
        /// node is expanded; the collection is empty when nobody reports to that name.
        /// </summary>
        internal TreeNodeCollection ConstructExpandedNode(string preferredName)
        {
            string sharePointSiteUrl = SPContext.Current.Site.Url;

            TreeNodeCollection treeNodeCollectionObject = new TreeNodeCollection();
            using (SPSite clientSite = new SPSite(sharePointSiteUrl))
            {
                using (FullTextSqlQuery sqlQuery = new FullTextSqlQuery(clientSite))
                {
                    sqlQuery.QueryText = "SELECT AccountName, PreferredName,Manager,Department,Title FROM portal..scope() WHERE  ( (\"SCOPE\" = 'People') ) and Manager ='" + EscapeQueryValue(preferredName) + "'";
                    sqlQuery.KeywordInclusion = KeywordInclusion.AllKeywords;
                    sqlQuery.EnableStemming = true;
                    sqlQuery.TrimDuplicates = true;
                    sqlQuery.RowLimit = Constants.FullTextQueryRowLimit;
                    sqlQuery.ResultTypes = ResultType.RelevantResults;

                    ResultTableCollection tableCollectionObject = sqlQuery.Execute();

                    using (ResultTable table = tableCollectionObject[ResultType.RelevantResults])
                    {
                        if ((table != null) && (table.RowCount > 0))
                        {
                            while (table.Read())
                            {
                                // Column 0 is AccountName and column 1 is PreferredName; rows
                                // missing either are skipped, and the node's text and value both
                                // use the preferred name.
                                if (table.GetValue(0) != null && table.GetValue(1) != null)
                                {
                                    TreeNode firstNode = new TreeNode();
                                    firstNode.Text = table.GetValue(1).ToString();
                                    firstNode.Value = table.GetValue(1).ToString();
                                    firstNode.PopulateOnDemand = true;
                                    treeNodeCollectionObject.Add(firstNode);
                                }
                            }
                        }
                    }
                }
            }
            return treeNodeCollectionObject;
        }

        /// <summary>
        /// Gets the child nodes
        /// </summary>
        /// <param name="colPeopleReporting">table collection object of people reporting</param>
        /// <param name="ImmediateManager">immediate manager value</param>
        /// <param name="NextManager">next manager</param>
        /// <returns>tree node collection object</returns>
        private TreeNodeCollection GetChildNode(ResultTableCollection ColPeopleReporting, string ImmediateManager, ref string NextManager)
        {
            // Splits a manager query's rows. The row named ImmediateManager only writes that
            // person's manager into NextManager; every other row becomes a leaf. NextManager is
            // left unchanged when no row matches or the Manager column is null.
            TreeNodeCollection treeNodeCollectionObject = new TreeNodeCollection();
            TreeNode firstNode = null;
            using (ResultTable table = ColPeopleReporting[ResultType.RelevantResults])
            {
                if ((table != null) && (table.RowCount > 0))
                {
                    while (table.Read())
                    {
                        if (string.Compare(table.GetValue(0).ToString(), ImmediateManager, true) == 0)
                        {
                            if (table.GetValue(1) != null)
                            {
                                NextManager = table.GetValue(1).ToString();
                            }
                        }
                        else
                        {
                            firstNode = new TreeNode();
                            firstNode.Text = table.GetValue(0).ToString();
                            firstNode.Value = table.GetValue(0).ToString();
                            firstNode.PopulateOnDemand = true;
                            // The starting person is marked Selected so it stands out among the
                            // leaves.
                            if (string.Compare(firstNode.Text, this._startingNode, true) == 0)
                            {
                                firstNode.Selected = true;
                            }
                            treeNodeCollectionObject.Add(firstNode);
                        }
                    }
                }
            }

            return treeNodeCollectionObject;
        }

        /// <summary>
        /// Gets the parent nodes for subtree
        /// </summary>
        /// <param name="colPeopleManagers">look up object of managers</param>
        /// <param name="BranchDownManager">branch down manager value</param>
        /// <param name="ChildNodes">child nodes collection</param>
        /// <returns>tree node collection object</returns>
        private static TreeNodeCollection GetParentNodeWithChildNode(ResultTableCollection ColPeopleManagers, string BranchDownManager, TreeNodeCollection ChildNodes, ref string ImmediateManager, ref string NextManager)
        {
            // Builds one level of the upward chain from the rows of the queried manager's reports.
            TreeNodeCollection treeNodeCollectionObject = new TreeNodeCollection();
            TreeNode parentNode = null;

            // ImmediateManager moves up to the manager being queried; because both arguments are
            // by reference, the caller's currentManager and tempManager advance together.
            ImmediateManager = NextManager;
            using (ResultTable table = ColPeopleManagers[ResultType.RelevantResults])
            {
                if ((table != null) && (table.RowCount > 0))
                {
                    while (table.Read())
                    {
                        string currentManager = string.Empty;
                        if (table.GetValue(0) != null)  currentManager = table.GetValue(0).ToString();
                        // The row for the level below receives the collected child nodes, so the
                        // starting person's branch stays attached under its manager.
                        if (string.Compare(currentManager, BranchDownManager, true) == 0)
                        {
                            parentNode = new TreeNode();
                            parentNode.Text = currentManager;
                            parentNode.Value = currentManager;

                            foreach (TreeNode node in ChildNodes)
                            {
                                parentNode.ChildNodes.Add(node);
                            }
                            if (parentNode.ChildNodes.Count == 0)
                            {
                                parentNode.PopulateOnDemand = true;
                            }
                            treeNodeCollectionObject.Add(parentNode);
                        }
                        else if (string.Compare(currentManager, ImmediateManager, true) != 0)
                        {
                            // Other reports of the queried manager become collapsed siblings; the
                            // queried manager's own row is left out here because it becomes the
                            // parent at the next level.
                            parentNode = new TreeNode();
                            parentNode.Text = currentManager;
                            parentNode.Value = currentManager;

                            parentNode.PopulateOnDemand = true;
                            treeNodeCollectionObject.Add(parentNode);
                        }

                        // The queried manager's own row supplies that manager's manager, so the
                        // caller's tempManager points one level higher for the next query.
                        if (string.Compare(currentManager, ImmediateManager, true) == 0 && table.GetValue(1) != null)
                        {
                            NextManager = table.GetValue(1).ToString();
                        }

                    }
                }
            }
            return treeNodeCollectionObject;
        }
        /// <summary>
        /// Gets the manager 
        /// </summary>
        /// <param name="colPeopleReporting">colPeopleReporting collection object</param>
        /// <returns>manager string</returns>

        private static string GetManager(ResultTableCollection colPeopleReporting)
        {
            // Reads only the first row and returns its Manager column; the result is an empty
            // string when there are no rows or that column is null.
            string manager = string.Empty;
            using (ResultTable table = colPeopleReporting[ResultType.RelevantResults])
            {
                if ((table != null) && (table.RowCount > 0))
                {
                    while (table.Read())
                    {
                        if (table.GetValue(1) != null) manager = table.GetValue(1).ToString();
                        break;
                    }
                }
            }
            return manager;
        }

        /// <summary>
        /// Escapes a value placed inside a quoted query literal
        /// </summary>
        /// <param name="value">value to escape</param>
        /// <returns>escaped value</returns>
        private static string EscapeQueryValue(string value)
        {
            // Doubles single quotes, so a value like a'b becomes a''b and stays inside the quoted
            // literal; null passes through as null.
            return value == null ? null : value.Replace("'", "''");
        }

        #endregion Internal methods

        #region Private members

        /// <summary>
        /// Variable for top management node
        /// </summary>
        private TreeNode _orgChartNode = null;

        /// <summary>
        /// Variable for direct view type
        /// </summary>
        private DirectView _directViewType;

        /// <summary>
        /// variable from data source type
        /// </summary>
        private UserDataSource _dataSource;

        /// <summary>
        /// Preferred name of the starting person; empty when the default constructor is used.
        /// </summary>
        string _startingNode = string.Empty;


        /// <summary>
        /// GetManager reads index 1, so it relies on the column order PreferredName then Manager;
        /// {0} receives the escaped starting name.
        /// </summary>
        string sqlManagerQuery = "SELECT PreferredName,Manager FROM portal..scope() WHERE  ( (\"SCOPE\" = 'People') ) and PreferredName ='{0}' ORDER BY PreferredName";

        #endregion
    }
}
