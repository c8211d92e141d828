using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI.WebControls;
using Microsoft.Office.Server.Search.Query;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System.Data;
using BraleTo.SharePoint.CysaVik.Common;

namespace BraleTo.SharePoint.CysaVik
{
    /// <summary>
    /// Base class for bottom up walk querying.
    /// </summary>
    public abstract class QueryExecutorBottomUp
    {
        protected ChartView _view;
        protected String _nodeCallbackScript;

        protected string _selectedNodeHiddenTextBoxId;
        protected string _selectedNodeId;
        protected String _baseUniqueLevelId;
        protected IQualifier _qualifier;

        #region QueryExecutor Members

        public abstract TreeNodeCollection Execute();

        #endregion

        public ChartView View
        {
            get { return _view; }
            set { _view = value; }
        }

        public string SelectedNodeHiddenTextBoxId
        {
            get { return _selectedNodeHiddenTextBoxId; }
            set { _selectedNodeHiddenTextBoxId = value; }
        }

        public String NodeCallbackScript
        {
            get { return _nodeCallbackScript; }
            set { _nodeCallbackScript = value; }
        }

        public string SelectedNodeId
        {
            get { return _selectedNodeId; }
        }

        public String BaseUniqueLevelId
        {
            get { return _baseUniqueLevelId;}
            set { _baseUniqueLevelId = value; }
        }

        /// <summary>
        /// Records a manager of the upward walk; a manager already walked means the chain from
        /// the selected person never reaches the root.
        /// </summary>
        protected static void CheckManagerNotWalked(List<string> walkedManagers, string manager, string selectedAccount, string rootAccount)
        {
            if (string.IsNullOrEmpty(manager))
            {
                return;
            }

            if (walkedManagers.Contains(manager, StringComparer.OrdinalIgnoreCase))
            {
                throw new SPException(string.Format("The manager chain of {0} does not reach {1}: it comes back to {2} (a reporting cycle or a manager without a profile).",
                    selectedAccount, rootAccount, manager));
            }

            walkedManagers.Add(manager);
        }
    }

    #region SqlQueryExecutor

    public class SqlQueryExecutorBottomUp : QueryExecutorBottomUp
    {
        private string _startingNode;
        
        private string sqlManagerQuery = "SELECT "  + Constants.PropertyNamePreferredName+","+Constants.PropertyNameOrgChartManager+" FROM portal..scope() WHERE  ( (\"SCOPE\" = 'People') ) and AccountName ='{0}' ORDER BY LastName";

        public SqlQueryExecutorBottomUp(ChartView view, string nodeCallbackScript, IQualifier qualifier)
        {
            View = view;
            _nodeCallbackScript = nodeCallbackScript;
            _qualifier = qualifier;
        }

        /// <summary>
        /// This method contains the main logic for branch querying. 
        /// </summary>
        /// <returns></returns>
        public override TreeNodeCollection Execute()
        {

            string sSelectedNode = _view.OrgChartTypeValue;
            string sRootNodeAccountName = _view.RootAccountName;
            #region Query Logic 
            sRootNodeAccountName = _view.RootAccountName;
            FullTextSqlQuery query = null;  
            string siteUrl = null;
            if (SPContext.Current != null)
                siteUrl = SPContext.Current.Site.Url;
            else
                return null;

            TreeNode rootNode = new TreeNode();
            TreeNodeCollection rootCol = new TreeNodeCollection();
                
            #region BottomUp
            #region Step 1 - Look up Manager of Selected Node
            _startingNode = sSelectedNode;

            ResultTableCollection resultsTableColtn = null;
            TreeNodeCollection childNodes = new TreeNodeCollection();

            using (var site = new SPSite(siteUrl))
            {
                using (query = new FullTextSqlQuery(site))
                {
                    // Quotes are doubled so an account name with an apostrophe stays one literal,
                    // for example O'Neil becomes O''Neil.
                    query.QueryText = string.Format(this.sqlManagerQuery, EscapeSqlLiteral(sSelectedNode));
                    query.KeywordInclusion = KeywordInclusion.AllKeywords;
                    query.EnableStemming = true;
                    query.TrimDuplicates = true;
                    query.ResultTypes = ResultType.RelevantResults;
                    query.RowLimit = Constants.FullTextQueryRowLimit;

                    resultsTableColtn = query.Execute();
                    if (resultsTableColtn != null)
                    {

                        string immediateManager = string.Empty;
                        string BranchDownManager = string.Empty;
                        string nextManager = string.Empty;

                        immediateManager = GetManager(resultsTableColtn);
                        int iterator = 0;
                        bool bIncludeThisChild = false;

                        if (!string.IsNullOrEmpty(sRootNodeAccountName))
                        {
                            // The walk ends at the root or at the chain's top (an empty manager);
                            // a manager met twice (a cycle, or a manager without a profile, which
                            // leaves the next manager unchanged) ends it with an error.
                            List<string> walkedManagers = new List<string>();
                            while (immediateManager != null)
                            {
                                CheckManagerNotWalked(walkedManagers, immediateManager, sSelectedNode, sRootNodeAccountName);

                                // An empty manager means the top of the chain was reached without
                                // meeting the configured root, so it is handled like reaching the
                                // root, as is the pass after the root's staff were loaded.
                                if (String.Compare(immediateManager, sRootNodeAccountName, true) == 0 || string.IsNullOrEmpty(immediateManager) || bIncludeThisChild)
                                {
                                    // Stop here only if the chosen person is the root, or at least
                                    // one level was already walked, or the chain ended. Otherwise
                                    // the root is the chosen person's direct manager, and its
                                    // staff must still be loaded once before stopping.
                                    if (String.Compare(sSelectedNode, sRootNodeAccountName, true) == 0 || iterator > 0 || String.IsNullOrEmpty(immediateManager))
                                    {
                                        query.QueryText = ComposeRootNodeQuery();
                                        query.KeywordInclusion = KeywordInclusion.AllKeywords;
                                        query.EnableStemming = true;
                                        query.TrimDuplicates = true;
                                        query.ResultTypes = ResultType.RelevantResults;
                                        resultsTableColtn = query.Execute();

                                        using (ResultTable relevantResults = resultsTableColtn[ResultType.RelevantResults])
                                        {
                                            while (relevantResults.Read())
                                            {
                                                // No data.
                                                if (relevantResults == null)
                                                    break;
                                                // Only the first row is used, since the root query
                                                // matches a single account.
                                                rootNode = ReadFields(relevantResults);
                                                rootCol.Add(rootNode);
                                                break;
                                            }
                                        }
                                        if (rootCol != null && rootCol.Count > 0)
                                        {
                                            // The branch built so far hangs under the root, so the
                                            // result is one tree: root, then managers down to the
                                            // chosen person.
                                            foreach (TreeNode childNode in childNodes)
                                            {
                                                rootNode.ChildNodes.Add(childNode);
                                            }
                                        }

                                        // With no branch below it, the root loads its staff lazily
                                        // when expanded.
                                        if (rootNode.ChildNodes.Count == 0)
                                            rootNode.PopulateOnDemand = true;

                                        break;
                                    }
                                    else
                                        bIncludeThisChild = true;
                                }
                                iterator++;

                                // Build the Child Node for rest of the Top and only once..
                                if (childNodes.Count == 0)
                                {
                                    query.QueryText = ComposeQuery(immediateManager, immediateManager);
                                    query.KeywordInclusion = KeywordInclusion.AllKeywords;
                                    query.EnableStemming = true;
                                    query.TrimDuplicates = true;
                                    query.ResultTypes = ResultType.RelevantResults;
                                    resultsTableColtn = query.Execute();
                                    // Stays the same manager when the manager has no profile, which the
                                    // walked-manager check then reports.
                                    nextManager = immediateManager;
                                    childNodes = GetChildNode(resultsTableColtn, immediateManager, ref nextManager, sSelectedNode);
                                    BranchDownManager = immediateManager;
                                    immediateManager = nextManager;

                                    //if flag is true then Execute Query for to build Parent Node For Current Child Node.
                                    if (bIncludeThisChild) continue;
                                }
                                else
                                    BranchDownManager = immediateManager;


                                //This will be executed only to Build Parent Node .Executes once for each Manager and looks for child node through BranchDownManger 
                                //So for selected Node this Query form the Top Manager to Selected  Node     
                                query.QueryText = ComposeQuery(nextManager, nextManager);
                                query.KeywordInclusion = KeywordInclusion.AllKeywords;
                                query.EnableStemming = true;
                                query.TrimDuplicates = true;
                                query.ResultTypes = ResultType.RelevantResults;
                                resultsTableColtn = query.Execute();
                                childNodes = GetParentNodeWithChildNode(resultsTableColtn, BranchDownManager, childNodes, ref immediateManager, ref nextManager);
                            }
                        }
                    }
                }
            }
            #endregion

            #endregion

            #endregion
            return rootCol;
        }

        /// <summary>
        /// This is method constructs the main and expanded node regardless of the query execution type.
        /// </summary>
        /// <param name="startingNode"></param>
        /// <returns></returns>
        public TreeNodeCollection ConstructExpandedNode(string startingNode)
        {
            string siteUrl = SPContext.Current.Site.Url;
            TreeNodeCollection nodeCol = new TreeNodeCollection();
            using (var site = new SPSite(siteUrl))
            {
                using (var query = new FullTextSqlQuery(site))
                {
                    query.QueryText = ComposeQuery(startingNode);
                    query.KeywordInclusion = KeywordInclusion.AllKeywords;
                    query.EnableStemming = true;
                    query.TrimDuplicates = true;
                    query.RowLimit = Constants.FullTextQueryRowLimit;
                    query.ResultTypes = ResultType.RelevantResults;

                    ResultTableCollection resultsTableColtn = query.Execute();

                    using (ResultTable relevantResults = resultsTableColtn[ResultType.RelevantResults])
                    {
                        if (relevantResults != null)
                        {
                            while (relevantResults.Read())
                            {
                                if (relevantResults.GetValue(0) != null && relevantResults.GetValue(1) != null)
                                {
                                    TreeNode node = new TreeNode();
                                    node.Text = relevantResults.GetValue(1).ToString(); //PreferredName
                                    node.Value = relevantResults.GetValue(0).ToString(); //AccountName
                                    node.PopulateOnDemand = true;

                                    nodeCol.Add(node);
                                }
                            }
                        }
                    }
                }
            }

            return nodeCol;



        }
         
        #region Private Members (BottomUp)

         
        /// <summary>
        /// This function retrieves the child nodes reporting to the Immediate Manager and the Next Manager above it.
        /// </summary>
        /// <param name="ColPeopleReporting"></param>
        /// <returns></returns>
        private TreeNodeCollection GetChildNode(ResultTableCollection ColPeopleReporting, string ImmediateManager, ref string NextManager, string startingNode)
        {

            TreeNodeCollection childNodeCol = new TreeNodeCollection();
            TreeNode currentNode = null;
            bool IsCurrentQueryDone = true;
           
            using (ResultTable relevantResults = ColPeopleReporting[ResultType.RelevantResults])
            {
                if (relevantResults != null)
                {
                    while (relevantResults.Read())
                    {
                        // Wrote the statement to Get Immediate From PeopleReporting Ultimatly that result is used to set the 
                        //Root Node for Bottom to Top Walk 
                         if ((relevantResults.GetValue(0) != null && String.Compare((relevantResults.GetValue(0)).ToString(), ImmediateManager, true) == 0))
                        {
                             // Get the Name of Next Manager to Execute Query for the Node Prior to the Current Node till Root Manager is reached 
                             // Check If Next Manager in the table is null 
                             // If Root Manager is reached at any point  of time query Next Manager will Go null.
                             //  Perform the Same Steps again till Root Manager is reached.
                             if (relevantResults.GetValue(8) != null)
                             {
                                 NextManager = (relevantResults.GetValue(8)).ToString();
                                 continue;
                             }
                             else
                             {
                                 // An empty next manager marks the top of the chain.
                                 NextManager = string.Empty;
                             }
                                                       
                           
                        }
                        currentNode = ReadFields(relevantResults);

                        if (currentNode != null)
                        {
                            currentNode.PopulateOnDemand = true;                         
                                if (String.Compare(currentNode.Value, this._startingNode, true) == 0)
                                {
                                    currentNode.Selected = true;
                                }
                                // The root account is left out of the staff list because it
                                // becomes the tree's top node.
                                if (String.Compare(currentNode.Value, this._view.RootAccountName, true) != 0)
                                {
                                    childNodeCol.Add(currentNode);
                                }
                            
                        }
                    }
                }
            }
            // Always true, so the staff list is always returned, even when empty.
            if ((IsCurrentQueryDone))
            {
              
                return childNodeCol;
            }

            else
                return null;


        }

        /// <summary>
        /// This function builds the the Manager with Child Nodes For both Top and BottomUp Walk.
        /// For checking for More Child Nodes it traces through Selected Node.
        /// </summary>
        /// <param name="ColPeopleManagers"></param>
        /// <param name="BranchDownManager"></param>
        /// <param name="ChildNodes"></param>
        /// <param name="ImmediateManager"></param>
        /// <param name="NextManager"></param>
        /// <returns></returns>
        private TreeNodeCollection GetParentNodeWithChildNode(ResultTableCollection ColPeopleManagers, string BranchDownManager, TreeNodeCollection ChildNodes, ref string ImmediateManager, ref string NextManager)
        {

            TreeNodeCollection parentNodeCol = new TreeNodeCollection();
            TreeNode parentNode = null;
            // Moves up one level: the old next manager is now the one whose row gives the manager
            // above.
            ImmediateManager = NextManager;
            using (ResultTable relevantResults = ColPeopleManagers[ResultType.RelevantResults])
            {

                if (relevantResults != null && relevantResults.RowCount > 0)
                {

                    while (relevantResults.Read())
                    {
                        string aName = string.Empty;
                        if (relevantResults.GetValue(0) != null)
                        {
                            aName = (relevantResults.GetValue(0)).ToString();
                        }
                        // The member on the chosen person's path takes the branch built so far as
                        // its children.
                        if (String.Compare(aName, BranchDownManager, true) == 0 && ChildNodes != null)
                        {
                            parentNode = ReadFields(relevantResults);
                            if (parentNode != null)
                            {
                                foreach (TreeNode childNode in ChildNodes)
                                {
                                    parentNode.ChildNodes.Add(childNode);
                                }
                                if (parentNode.ChildNodes.Count == 0)
                                    parentNode.PopulateOnDemand = true;

                                parentNodeCol.Add(parentNode);
                            }

                        }

                        //nullifies when for case we find the Manger of  Selected Node but no Child Node. So create Dummy Parent Node 
                        //for it But not populate Child Node as it will be populated when needed.
                        else if (String.Compare(aName, ImmediateManager, true) != 0)
                        {
                            parentNode = ReadFields(relevantResults);
                            if (parentNode != null)
                            {
                                parentNode.PopulateOnDemand = true;                                
                                parentNodeCol.Add(parentNode);
                            }
                        }


                        // Next Manager is not available in record then set Next Manager to empty 

                        if (String.Compare(aName, ImmediateManager, true) == 0)
                        {
                            // Column 8 holds the manager field, assuming the default select list
                            // order.
                            if (relevantResults.GetValue(8) != null)
                            {
                                NextManager = (relevantResults.GetValue(8)).ToString();
                            }
                            else
                            {
                                NextManager = string.Empty;
                            }
                        }
                    }

                }

            }

            return parentNodeCol;

        }


        /// <summary>
        /// This function retrieves the Manager of Selected Node
        /// </summary>
        /// <param name="colPeopleReporting"></param>
        /// <returns></returns>
        private static string GetManager(ResultTableCollection colPeopleReporting)
        {
            string managerName = string.Empty;
            using (ResultTable relevantResults = colPeopleReporting[ResultType.RelevantResults])
            {
                if (relevantResults != null)
                {

                    // The first row with a manager value wins; if none has one, the result is
                    // empty, and the caller takes that as the chain's end.
                    while (relevantResults.Read())
                    {
                        //Name of Immediate Manager
                        if (relevantResults.GetValue(1) != null)
                        {
                            managerName = (relevantResults.GetValue(1)).ToString();
                            break;
                        }
                    }
                }
            }
            return managerName;
        }

        #endregion
        
        #region Common Private Members (BoottomUp/TopDown)

        /// <summary>
        /// Query to populate Root Node
        /// </summary>
        /// <returns></returns>
        private string ComposeRootNodeQuery()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(ComposeSelectPredicate(null, Constants.DefaultSelectFieldsTreeView))
                .Append(" WHERE (\"SCOPE\" = 'People') AND ")
                .Append("AccountName")
                .Append("=")
                .Append("'")
                .Append(EscapeSqlLiteral(_view.RootAccountName))
                .Append("'");
            return sb.ToString();
        }

        /// <summary>
        /// Query to populate child node for Immediate manager or selected Node and Parent of the Same node
        /// </summary>
        /// <param name="managerToCompare"></param>
        /// <param name="AccountNameToCompare"></param>
        /// <returns></returns>
        private string ComposeQuery(string managerToCompare, string AccountNameToCompare)
        {

            StringBuilder sb = new StringBuilder();

            sb.Append(ComposeSelectPredicate(null, Constants.DefaultSelectFieldsTreeView))
                .Append(ComposeWherePredicate(managerToCompare, AccountNameToCompare))
                .Append(ComposeOrderBySqlPredicate("LastName", Constants.PropertyNameFirstName));

            return sb.ToString();

        }

        /// <summary>
        /// Query to populate the nodes reporting to the given manager
        /// </summary>
        /// <param name="AccountNameToCompare"></param>
        /// <returns></returns>
        private string ComposeQuery(string AccountNameToCompare)
        {

            StringBuilder sb = new StringBuilder();

            sb.Append(ComposeSelectPredicate(null, Constants.DefaultSelectFieldsTreeView))
                .Append(ComposeWherePredicate(AccountNameToCompare))
                .Append(ComposeOrderBySqlPredicate("LastName", Constants.PropertyNameFirstName));

            return sb.ToString();

        }

        /// <summary>
        /// Create a Select statement capturing attributes of a User.
        /// </summary>
        /// <param name="selectFields">Select Fields</param>
        /// <param name="defaultFields">Default Fields</param>
        /// <returns></returns>
        private string ComposeSelectPredicate(FieldCollection selectFields, FieldCollection defaultFields)
        {
            StringBuilder sb = new StringBuilder();

            bool selectFieldAdded = false;

            sb.Append("SELECT ");

            if (selectFields != null)
            {
                foreach (Field field in selectFields)
                {
                    if (!selectFieldAdded)
                    {
                        selectFieldAdded = true;
                        sb.Append(field.Name);
                    }
                    else
                    {
                        sb.Append(",").Append(field.Name);
                    }
                }
            }

            if (defaultFields != null)
            {
                foreach (Field defaultField in defaultFields)
                {
                    // A default field already in the explicit select list is skipped, so no column
                    // is selected twice.
                    if (selectFields == null || !selectFields.Contains(defaultField.Name))
                    {
                        if (!selectFieldAdded)
                        {
                            selectFieldAdded = true;
                            sb.Append(defaultField.Name);
                        }
                        else
                        {
                            sb.Append(",").Append(defaultField.Name);
                        }
                    }
                }
            }

            sb.Append(" FROM scope() ");

            return sb.ToString();
        }

        /// <summary>
        /// This function adds WHERE predicate to a query.
        /// This Function Returns Child Node and Next Manger
        /// </summary>
        /// <param name="managerToCompare"></param>
        /// <param name="accountNameToCompare"></param>
        /// <returns></returns>
        private string ComposeWherePredicate(String managerToCompare, String accountNameToCompare)
        {
            // Matches both the manager's staff and the manager's own row, so one query gives the
            // children and the next manager up.
            string commonSqlPredicate = " WHERE (\"SCOPE\" = 'People') AND ";
            StringBuilder sb = new StringBuilder();

            sb.Append(commonSqlPredicate)
                .Append(Constants.PropertyNameOrgChartManager)
                .Append("='")
                .Append(EscapeSqlLiteral(managerToCompare))
                .Append("'")
                .Append(" OR ")
                .Append("AccountName")
                .Append("=")
                .Append("'")
                .Append(EscapeSqlLiteral(accountNameToCompare))
                .Append("'");

            return sb.ToString();
        }

        /// <summary>
        /// This function adds WHERE predicate to a query.
        /// this Function returns Manger Node And Its respopective Parent
        /// </summary>
        /// <param name="accountNameToCompare"></param>
        /// <returns></returns>
        private string ComposeWherePredicate(String accountNameToCompare)
        {
            string commonSqlPredicate = " WHERE (\"SCOPE\" = 'People') AND ";
            StringBuilder sb = new StringBuilder();

            sb.Append(commonSqlPredicate)
                .Append(Constants.PropertyNameOrgChartManager)
                .Append("=")
                .Append("'")
                .Append(EscapeSqlLiteral(accountNameToCompare))
                .Append("'");

            return sb.ToString();
        }

        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        private TreeNode ReadFields(ResultTable resultsTable)
        {
            // Case-insensitive keys let the fixed "AccountName" lookups match whatever casing the
            // search returns.
            Dictionary<string, string> fieldValues = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

            TreeNode toReturn = new TreeNode();
            bool micsTagReplaced = false;

            //Formatted Text to  Display on Screen With Alignment.
            StringBuilder resultFormattedText = new StringBuilder();
            bool isInitial = true;

            for (int i = 0; i < resultsTable.FieldCount; i++)
            {
                string fieldName = resultsTable.GetName(i);
                string fieldValue = Utilities.ParseValueFromStringArrayObjectToString(resultsTable.GetValue(i), resultsTable.GetDataTypeName(i), ", ");
                Field field = Constants.DefaultSelectFieldsTreeView.GetFieldByName(fieldName);

                // Add throws on a repeated column name, so the select list must not repeat a
                // field.
                fieldValues.Add(fieldName, fieldValue);

                if (!string.IsNullOrEmpty(fieldValue) && field != null && field.Visible)
                {
                    //Adding a separator if required
                    if (!isInitial)
                    {
                        resultFormattedText.Append(", ");
                    }

                    if (_view.ShowOnlinePrsnTree && fieldName.Equals(Constants.PropertyNamePreferredName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        //icon should be added on this location but only after property name
                        resultFormattedText.Append("{{{{{{SpaceOnlinePresence}}}}}}");
                        micsTagReplaced = true;
                    }
                    else if (_view.ShowOnlinePrsnTree && !micsTagReplaced && fieldName.Equals(Constants.PropertyNameFirstName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        //no preferrred name, so icon after first name 
                        resultFormattedText.Append("{{{{{{SpaceOnlinePresence}}}}}}");
                        micsTagReplaced = true;
                    }

                    //adding real value
                    resultFormattedText.Append(HttpUtility.HtmlEncode(fieldValue));
                    isInitial = false;
                }
            }

            // Hidden people (the qualifier's rules) get no node, as in the list twin.
            ProfileNode profileNode = new ProfileNode();
            profileNode.AccountName = fieldValues["AccountName"];
            profileNode.Manager = fieldValues[Constants.PropertyNameOrgChartManager];
            foreach (KeyValuePair<string, string> value in fieldValues)
            {
                profileNode.FieldValues.Add(value.Key, value.Value);
            }
            if (_qualifier != null && !_qualifier.IsNodeQualified(profileNode))
            {
                return null;
            }

            // Account names are turned into a form usable in element ids, for example by replacing
            // special characters with "_". Two accounts that map to the same text would share an
            // id.
            string normalizedAccountName = Utilities.ReplaceSpecialCharacters(fieldValues["AccountName"], "_");
            //Build html tags for presence
            if (_view.ShowOnlinePrsnTree)
            {
                #region IMG tag

                StringBuilder sbPrsn = new StringBuilder();
                sbPrsn.Append("<SPAN id=\"tree_")
                    .Append(normalizedAccountName)
                    .Append("_imSpan\" style=\"width:16px; align:left; \">")
                    .Append("<img border=\"0\" height=12 width=12 src=\"/_layouts/images/imnhdr.gif\" sip=\"")
                    .Append(HttpUtility.HtmlAttributeEncode(fieldValues[Constants.PropertyNameWorkEmail]))
                    .Append("\" onload=\"IMNRC_Custom('")
                    .Append(HttpUtility.HtmlAttributeEncode(HttpUtility.JavaScriptStringEncode(fieldValues[Constants.PropertyNameWorkEmail])))
                    .Append("')\" name=\"imnmark\" ShowOfflinePawn=1 id=\"tree_")
                    .Append(normalizedAccountName)
                    .Append("_im,type=smtp\">")
                    .Append("</SPAN>");

                resultFormattedText.Replace("{{{{{{SpaceOnlinePresence}}}}}}", sbPrsn.ToString());

                #endregion
            }

            string nodeId = string.IsNullOrEmpty(_baseUniqueLevelId) ? String.Empty : _baseUniqueLevelId;
            // The base level id is added so the same person shown at several levels gets distinct
            // element ids.
            string uniqueNodeLevelId = "tree_" + normalizedAccountName + "_node_" + nodeId;

            string nodeCssClass = string.Empty;
            if (!string.IsNullOrEmpty(_view.OrgChartTypeValue) && _view.OrgChartTypeValue.Equals(fieldValues["AccountName"]))
            {
                nodeCssClass = "cc-oc-selectedTreeNode ms-HoverCellActive ms-SpLinkButtonActive";
                // Records the id of the chosen person's node so the caller can highlight or scroll
                // to it.
                _selectedNodeId = uniqueNodeLevelId;
            }
            else
            {
                nodeCssClass = String.Empty;
            }

            OperationParser opParser = new OperationParser(CallbackOperation.CreateDiagram, "1", fieldValues["AccountName"]);
            // Backslashes are doubled twice and quotes escaped because the operation text passes
            // through two JavaScript string levels before the HTML attribute encoding.
            string callbackScriptFormatted = _nodeCallbackScript.Replace("{{{{{{1}}}}}}", opParser.ToString().Replace("\\", "\\\\\\\\")).Replace("'", "\\'");

            toReturn.Text = "<div id=\"" + uniqueNodeLevelId + "\" class=\"" + nodeCssClass + "\" onclick=\"javascript:selectNode('" + uniqueNodeLevelId + "','" + _selectedNodeHiddenTextBoxId + "','" + HttpUtility.HtmlAttributeEncode(callbackScriptFormatted) + "');\">" + resultFormattedText + "</div>";
            toReturn.Value = fieldValues["AccountName"];
            toReturn.NavigateUrl = "javascript:void(0)";

            return toReturn;
        }

        /// <summary>
        /// This method provides helper for adding a sorting logic to a query.
        /// </summary>
        /// <param name="field1">Field by which you want to sort first.</param>
        /// <param name="field2">Field by which you want to sort second.</param>
        /// <returns></returns>
        protected string ComposeOrderBySqlPredicate(string field1, string field2)
        {

            // With no sort fields there is no ORDER BY, and null appended to a StringBuilder adds
            // nothing.
            if (string.IsNullOrEmpty(field1) && string.IsNullOrEmpty(field2))
            {
                return null;
            }

            StringBuilder sb = new StringBuilder();

            sb.Append(" ORDER BY ");
            if (!string.IsNullOrEmpty(field1))
            {
                sb.Append("\"").Append(field1).Append("\"");
            }
            if (!string.IsNullOrEmpty(field2))
            {
                if (!string.IsNullOrEmpty(field1))
                {
                    sb.Append(",");
                }
                sb.Append("\"").Append(field2).Append("\"");
            }

            return sb.ToString();
        }
        #endregion

    }

    #endregion
    /// <summary>
    /// Finds a single root node in a flat organization.
    /// </summary>
    /// <remarks>Global administrator should know what he/she does.</remarks>
    public class SingleRootNodeFinder : IRootNodeFinder
    {
        #region private data members

        private string _singleRootNode;
        
        #endregion

        #region public properties
        /// <summary>
        /// Gets/sets the account name of the root node.
        /// </summary>
        public string SingleRootNode
        {
            get { return _singleRootNode; }
            set { _singleRootNode = value; }
        }

        #endregion

        #region IRootNodeFinder Members
        /// <summary>
        /// Returns single root node that is set up globally by admin.
        /// </summary>
        /// <returns>List containing the root node.</returns>
        public IEnumerable<string> Find()
        {
            // Always a one-item list, even when the root account is null.
            return new List<string> { _singleRootNode };
        }
        #endregion
    }
}
