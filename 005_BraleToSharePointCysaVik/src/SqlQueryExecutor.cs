namespace BraleTo.SharePoint.CysaVik
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Text;
    using System.Web;
    using System.Web.UI.WebControls;
    using BraleTo.SharePoint.CysaVik.Common;
    using Microsoft.Office.Server.Search.Query;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.WebControls;

    /// <summary>
    /// Defines the SqlQueryExecutor type.
    /// </summary>
    /// <typeparam name="T">
    /// The type parameter is either of type <c>ProfileNodeCollection</c> or <c>TreeNodeCollection</c>.
    /// </typeparam>
    public class SqlQueryExecutor<T> : QueryExecutor<T> where T : ICollection
    {
        /// <summary>
        /// Optional extra select fields; the setter rebuilds the cached select clause, so assign
        /// through the property rather than the field after construction.
        /// </summary>
        private FieldCollection _additionalSelectFields = null;

        /// <summary>
        /// Gets or sets the script that is assigned to the TreeNode's onclick event handler
        /// </summary>
        /// <value>The node callback script.</value>
        public string NodeCallbackScript
        {
            get { return _nodeCallbackScript; }
            set { _nodeCallbackScript = value; }
        }

        /// <summary>
        /// Gets or sets additional fields to be included in the select clause of the search query.
        /// The query is recomputed after this property is set.
        /// </summary>
        /// <value>The additional select fields.</value>
        public FieldCollection AdditionalSelectFields
        {
            get { return _additionalSelectFields; }
            set 
            { 
                _additionalSelectFields = value;
                // Rebuilt at once because _selectQuery and _selectLen are cached and would
                // otherwise still lack the new fields.
                this.AssignSelectQuery(_view);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SqlQueryExecutor&lt;T&gt;"/> class.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <param name="qualifier">The qualifier.</param>
        public SqlQueryExecutor(ChartView view, IQualifier qualifier)
        {
            _managers = new List<string>();
            _levelsToSearch = view.TreeDepth;
            _view = view;
            _qualifier = qualifier;

            // The select clause and its length are computed once here and reused for every batch
            // in AppendResults.
            AssignSelectQuery(view);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SqlQueryExecutor&lt;T&gt;"/> class.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <param name="qualifier">The qualifier.</param>
        /// <param name="additionalSelectFields">Additional select fields.</param>
        public SqlQueryExecutor(ChartView view, IQualifier qualifier, FieldCollection additionalSelectFields)
        {
            _managers = new List<string>();
            _levelsToSearch = view.TreeDepth;
            _view = view;
            _qualifier = qualifier;
            _additionalSelectFields = additionalSelectFields;

            AssignSelectQuery(view);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SqlQueryExecutor&lt;T&gt;"/> class.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <param name="nodeCallbackScript">The node callback script.</param>
        /// <param name="qualifier">The qualifier.</param>
        public SqlQueryExecutor(ChartView view, string nodeCallbackScript, IQualifier qualifier)
        {
            _managers = new List<string>();
            _levelsToSearch = view.TreeDepth;
            _view = view;
            _nodeCallbackScript = nodeCallbackScript;
            _qualifier = qualifier;

            AssignSelectQuery(view);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SqlQueryExecutor&lt;T&gt;"/> class.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <param name="nodeCallbackScript">The node callback script.</param>
        /// <param name="levelsToSearch">The levels to search.</param>
        /// <param name="qualifier">The qualifier.</param>
        public SqlQueryExecutor(ChartView view, string nodeCallbackScript, int levelsToSearch, IQualifier qualifier)
        {
            _managers = new List<string>();
            // Unlike the other constructors, the search depth comes from the caller rather than
            // view.TreeDepth; a value of 1 makes every tree node populate on demand.
            _levelsToSearch = levelsToSearch;
            _view = view;
            _nodeCallbackScript = nodeCallbackScript;
            _qualifier = qualifier;

            AssignSelectQuery(view);
        }

        /// <summary>
        /// Compose the select clause of the search query.
        /// </summary>
        /// <param name="selectFields">Select fields.</param>
        /// <param name="defaultFields">Default fields.</param>
        /// <returns>Text of the select clause.</returns>
        protected string ComposeSelectFromSqlQuery(FieldCollection selectFields, FieldCollection defaultFields)
        {
            StringBuilder sqlQuery = new StringBuilder();
            // Despite its name, this flag becomes true once the first field is written, so every
            // later field is prefixed with a comma.
            bool firstTime = false;

            sqlQuery.Append("SELECT ");

            if (selectFields != null)
            {
                foreach (Field field in selectFields)
                {
                    if (!firstTime)
                    {
                        firstTime = true;
                        sqlQuery.Append(field.Name);
                    }
                    else
                    {
                        sqlQuery.Append(",").Append(field.Name);
                    }
                }
            }

            if (defaultFields != null)
            {
                foreach (Field field in defaultFields)
                {
                    // A default field already named in selectFields is skipped so that no column
                    // appears twice in the select list.
                    if (selectFields != null && selectFields.Contains(field.Name))
                    {
                        continue;
                    }
                    if (!firstTime)
                    {
                        firstTime = true;
                        sqlQuery.Append(field.Name);
                    }
                    else
                    {
                        sqlQuery.Append(",").Append(field.Name);
                    }
                }
            }

            // Extra fields come last and are skipped when either earlier list already holds them,
            // so each name is selected once.
            if (_additionalSelectFields != null)
            {
                foreach (Field field in _additionalSelectFields)
                {
                    if (selectFields != null && selectFields.Contains(field.Name))
                    {
                        continue;
                    }
                    if (defaultFields != null && defaultFields.Contains(field.Name))
                    {
                        continue;
                    }
                    if (!firstTime)
                    {
                        firstTime = true;
                        sqlQuery.Append(field.Name);
                    }
                    else
                    {
                        sqlQuery.Append(",").Append(field.Name);
                    }
                }
            }

            sqlQuery.Append(" FROM scope() ");

            return sqlQuery.ToString();
        }

        /// <summary>
        /// Compose the where clause of the search query.
        /// </summary>
        /// <param name="accountNamesToCompare">The account names to compare.</param>
        /// <param name="fieldToCompare">The field to compare.</param>
        /// <param name="start">The start index.</param>
        /// <param name="baseQueryLen">The base query's length.</param>
        /// <param name="processedRecordIndex">Index of the record that was last processed.</param>
        /// <returns>The where clause.</returns>
        protected string ComposeWhereSqlPredicate(List<string> accountNamesToCompare, string fieldToCompare, int start, int baseQueryLen, out int processedRecordIndex)
        {
            StringBuilder sqlQuery = new StringBuilder();
            bool firstTime = false;
            // Every query is restricted to the People scope; the department filter and the account
            // list are ANDed onto it.
            StringBuilder sb = new StringBuilder(" WHERE (\"SCOPE\" = 'People')");

            #region Check For Search within Department

            if (_view != null)
            {
                ChartType viewType = _view.ChartType;
                if (viewType == ChartType.Department && !string.IsNullOrEmpty(_view.OrgChartTypeValue))
                {
                    // The department value is escaped by doubling single quotes, so a name such as
                    // O'Brien stays inside its literal.
                    sb.Append(" AND (").Append(Constants.PropertyNameDepartment).Append(" = '").Append(EscapeQueryLiteral(_view.OrgChartTypeValue)).Append("') ");
                }
            }
            #endregion

            sb.Append(" AND (");

            // Starts just before the first index; the first name is always taken, even alone
            // over the limit, so every batch moves on.
            processedRecordIndex = start - 1;
            // The running length counts the select, order-by and fixed WHERE text, so the limit
            // check applies to the whole query.
            int queryLength = baseQueryLen + sb.Length;
            sqlQuery.Append(sb);

            if (accountNamesToCompare != null && accountNamesToCompare.Count > 0)
            {
                int count = accountNamesToCompare.Count;

                for (int i = start; i < count; i++)
                {
                    StringBuilder temp = new StringBuilder();
                    string name = EscapeQueryLiteral(accountNamesToCompare[i]);

                    if (!firstTime)
                    {
                        temp.Append(fieldToCompare).Append(" = '").Append(name).Append("' ");
                        firstTime = true;
                    }
                    else
                    {
                        temp.Append(" OR ").Append(fieldToCompare).Append(" = '").Append(name).Append("' ");
                    }
                    queryLength += temp.Length;
                    // Once the next OR term would push the query past SearchQueryLimit, the name
                    // is left out (unless it is the batch's first) and the loop stops; the caller resumes from processedRecordIndex
                    // + 1.
                    if (queryLength > _view.SearchQueryLimit && i > start)
                    {
                        processedRecordIndex = i - 1;
                        break;
                    }
                    sqlQuery.Append(temp);
                    processedRecordIndex = i;
                }
            }
            else
            {
                // With no names to compare, the query looks for profiles whose org-chart manager
                // is empty.
                sqlQuery.Append(Constants.PropertyNameOrgChartManager).Append(" = ''");
            }

            sqlQuery.Append(")");

            return sqlQuery.ToString();
        }

        /// <summary>
        /// Compose the order by clause of the search query.
        /// </summary>
        /// <param name="field1">The first field.</param>
        /// <param name="field2">The second field.</param>
        /// <returns>The order by clause</returns>
        protected string ComposeOrderBySqlPredicate(string field1, string field2)
        {
            if (string.IsNullOrEmpty(field1) && string.IsNullOrEmpty(field2))
            {
                // Returns null when both fields are empty; AppendResults reads the length of the
                // result, so it always passes a field.
                return null;
            }
            StringBuilder sqlQuery = new StringBuilder();
            sqlQuery.Append(" ORDER BY ");
            if (!string.IsNullOrEmpty(field1))
            {
                sqlQuery.Append("\"").Append(field1).Append("\"");
            }

            if (!string.IsNullOrEmpty(field2))
            {
                if (!string.IsNullOrEmpty(field1))
                {
                    sqlQuery.Append(",");
                }
                sqlQuery.Append("\"").Append(field2).Append("\"");
            }

            return sqlQuery.ToString();
        }

        /// <summary>
        /// Appends the search results to the collection of <c>ProfileNode</c>s or the collection of <c>TreeNode</c>s
        /// </summary>
        /// <param name="accountNamesToCompare">The account names to compare.</param>
        /// <param name="subordinateNodes">The subordinate nodes.</param>
        /// <param name="subordinateAccountNames">The subordinate account names.</param>
        /// <param name="parentNodes">The parent nodes.</param>
        /// <param name="fieldToCompare">The field to compare.</param>
        /// <param name="appendToManager">if set to <c>true</c> [append to manager].</param>
        /// <param name="level">The level.</param>
        /// <param name="buildFromRootLevel">if set to <c>true</c> [build from root level].</param>
        protected override void AppendResults(List<string> accountNamesToCompare, T subordinateNodes,
            List<string> subordinateAccountNames, T parentNodes, string fieldToCompare, bool appendToManager,
            int level, bool buildFromRootLevel)
        {
            Common.Utilities.GetLocalizedString("LogFilePath");
            string sqlQuery = string.Empty;

            try
            {
                int processedRecordIndex = 0;
                int totalAccountNames = accountNamesToCompare.Count;
                int lastProcessedIndex = 0;

                // Account names are sent in batches sized by SearchQueryLimit, one search per
                // batch, until every name has been consumed.
                while (processedRecordIndex < totalAccountNames)
                {
                    sqlQuery = _selectQuery;

                    // Compose the order by section in advance since we need to know its length first
                    string orderByClause = ComposeOrderBySqlPredicate("LastName", Constants.PropertyNameFirstName);
                    // The order-by clause is built before the WHERE clause because its length
                    // counts toward the query limit.
                    int baseQueryLen = _selectLen + orderByClause.Length;
                    sqlQuery += ComposeWhereSqlPredicate(accountNamesToCompare, fieldToCompare, processedRecordIndex, baseQueryLen, out lastProcessedIndex);
                    sqlQuery += orderByClause;

                    if (!string.IsNullOrEmpty(sqlQuery))
                    {
                        // A new SPSite is opened from the current site's URL and disposed with the
                        // using block, leaving the context site open.
                        SPSite context = SPControl.GetContextSite(HttpContext.Current);
                        string spSiteUrl = context.Url;

                        using (SPSite site = new SPSite(spSiteUrl))
                        {
                            using (Query query = new FullTextSqlQuery(site))
                            {
                                query.QueryText = sqlQuery;
                                query.KeywordInclusion = KeywordInclusion.AllKeywords;
                                query.EnableStemming = true;
                                query.TrimDuplicates = true;
                                query.StartRow = 0;
                                // Each batch returns at most FullTextQueryRowLimit rows.
                                query.RowLimit = Constants.FullTextQueryRowLimit;
                                query.ResultTypes = ResultType.RelevantResults;

                                ResultTableCollection resultTables = null;

                                resultTables = query.Execute();

                                if (resultTables != null)
                                {
                                    using (ResultTable resultTable = resultTables[ResultType.RelevantResults])
                                    {
                                        // The first-loop flag is true only for the batch starting
                                        // at index 0.
                                        ParseResults(parentNodes, subordinateNodes, resultTable, (processedRecordIndex == 0), (totalAccountNames >= lastProcessedIndex + 1), subordinateAccountNames, appendToManager, level, buildFromRootLevel);
                                    }
                                }
                            }
                        }
                    }

                    // Each batch takes at least one name, so this always moves forward.
                    processedRecordIndex = lastProcessedIndex + 1;
                }
            }
            catch (Exception ex)
            {
                // The failing query text is appended to the message to help diagnose search syntax
                // errors; the original stack trace is lost.
                throw new SPException(ex.Message + " Query : " + sqlQuery);
            }
        }

        /// <summary>
        /// Parses the results.
        /// </summary>
        /// <param name="parentNodes">The parent nodes.</param>
        /// <param name="subordinateNodes">The subordinate nodes.</param>
        /// <param name="resultTable">The result table.</param>
        /// <param name="isFirstLoop">if set to <c>true</c> [is first loop].</param>
        /// <param name="isLastLoop">if set to <c>true</c> [is last loop].</param>
        /// <param name="subordinateAccountNames">The subordinate account names.</param>
        /// <param name="appendToManager">if set to <c>true</c> [append to manager].</param>
        /// <param name="level">The level.</param>
        /// <param name="buildFromRootLevel">if set to <c>true</c> [build from root level].</param>
        protected void ParseResults(T parentNodes, T subordinateNodes, ResultTable resultTable, bool isFirstLoop, bool isLastLoop, List<string> subordinateAccountNames, bool appendToManager, int level, bool buildFromRootLevel)
        {
            // TotalRows is read before the null check below, so a null resultTable fails here.
            int rowCount = resultTable.TotalRows;
            T nodesReference = subordinateNodes;
            bool hasSubordinates = false;

            if (resultTable != null && rowCount > 0)
            {
                if (typeof(T) == typeof(ProfileNodeCollection))
                {
                    ProfileNodeCollection subs = (ProfileNodeCollection)(object)nodesReference;
                    ProfileNodeCollection parents = (ProfileNodeCollection)(object)parentNodes;

                    while (resultTable.Read())
                    {
                        ProfileNode profileNode = new ProfileNode();

                        hasSubordinates = true;
                        profileNode.Level = level;
                        bool isNodeQualified = true;

                        for (int i = 0; i < resultTable.FieldCount; i++)
                        {
                            string fieldName = resultTable.GetName(i);
                            string fieldValue = Common.Utilities.ParseValueFromStringArrayObjectToString(resultTable.GetValue(i), resultTable.GetDataTypeName(i), ", ");

                            if (fieldName.Equals(Constants.PropertyNameOrgChartManager, StringComparison.OrdinalIgnoreCase))
                            {
                                profileNode.Manager = fieldValue;
                                // Manager and account name always fill the node's properties, but
                                // go into FieldValues only when the view or the extra fields asked
                                // for them.
                                if ((_view.SelectFields != null && _view.SelectFields.Contains(fieldName)) ||
                                    (_additionalSelectFields != null && _additionalSelectFields.Contains(fieldName)))
                                {
                                    profileNode.FieldValues.Add(fieldName, fieldValue);
                                }
                            }
                            else if (fieldName.Equals("AccountName", StringComparison.OrdinalIgnoreCase))
                            {
                                profileNode.AccountName = fieldValue;
                                if ((_view.SelectFields != null && _view.SelectFields.Contains(fieldName)) ||
                                    (_additionalSelectFields != null && _additionalSelectFields.Contains(fieldName)))
                                {
                                    profileNode.FieldValues.Add(fieldName, fieldValue);
                                }
                            }
                            else
                            {
                                try
                                {
                                    // Failures while adding a value are swallowed, so the
                                    // remaining fields of the row are still copied.
                                    profileNode.FieldValues.Add(fieldName, fieldValue);
                                }
                                catch
                                {
                                }
                            }
                        }

                        if (_qualifier != null && !_qualifier.IsNodeQualified(profileNode))
                        {
                            isNodeQualified = false;
                        }
                        
                        if (hasSubordinates)
                        {
                            if (isNodeQualified)
                            {
                                subordinateAccountNames.Add(profileNode.AccountName);

                                subs.Add(profileNode);
                                if (buildFromRootLevel)
                                {
                                    // At root level the node becomes a top-level entry; its id
                                    // comes from the current count of parent nodes.
                                    profileNode.UniqueLevelId = Common.Utilities.GenerateUniqueNodeId(null, null, parentNodes.Count.ToString());
                                    parents.Add(profileNode);
                                }
                                else if (appendToManager)
                                {
                                    // The parent is looked up by manager name; this assumes the
                                    // manager's node is already in parents.
                                    ProfileNode parent = parents[profileNode.Manager];
                                    // The child's id extends its parent's id with the child's
                                    // position, keeping ids unique along each branch.
                                    profileNode.UniqueLevelId = Common.Utilities.GenerateUniqueNodeId(_baseUniqueLevelId, parent.UniqueLevelId, parent.Subordinates.Count.ToString());
                                    parent.Subordinates.Add(profileNode);
                                    profileNode.Parent = parent;
                                }
                                else
                                {
                                    profileNode.UniqueLevelId = Common.Utilities.GenerateUniqueNodeId(null, _baseUniqueLevelId, parentNodes.Count.ToString());
                                    parents.Add(profileNode);
                                }
                            }
                        }
                    }
                }
                else if (typeof(T) == typeof(TreeNodeCollection))
                {
                    TreeNodeCollection subs = (TreeNodeCollection)(object)nodesReference;
                    TreeNodeCollection parents = (TreeNodeCollection)(object)parentNodes;
                    int row = 0;

                    while (resultTable.Read())
                    {
                        TreeNode node = new TreeNode();
                        NameValueCollection nameValCollection = new NameValueCollection();
                        hasSubordinates = true;

                        bool hasOnlinePresenceMarker = false;
                        StringBuilder nodeText = new StringBuilder();
                        bool isNodeQualified = true;
                        bool firstItemToAppend = true;

                        for (int i = 0; i < resultTable.FieldCount; i++)
                        {
                            string fieldName = resultTable.GetName(i);
                            string fieldValue = Common.Utilities.ParseValueFromStringArrayObjectToString(resultTable.GetValue(i), resultTable.GetDataTypeName(i), ", ");

                            Field field = Constants.DefaultSelectFieldsTreeView.GetFieldByName(fieldName);
                            nameValCollection.Add(fieldName, fieldValue);

                            // This is the default piece of node text which is also the name of the node.
                            if (!string.IsNullOrEmpty(fieldValue) && field != null && field.Visible)
                            {
                                if (!firstItemToAppend)
                                {
                                    nodeText.Append(", ");
                                }
                                // We need to create a special DIV to display the picture in the Auto-Callback scenario.
                                // To do so, we need to add a div to the TreeNode text directly, and it must contain a unique marker.                             
                                // Every kind of online presence image has a different marker.
                                if (_view.ShowOnlinePrsnTree && fieldName.Equals(Constants.PropertyNamePreferredName, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // The marker is replaced later with the presence icon SPAN;
                                    // the preferred name always gets it, and the first name only
                                    // when no marker has been placed yet.
                                    nodeText.Append("{{{{{{SpaceOnlinePresence}}}}}}");
                                    hasOnlinePresenceMarker = true;
                                }
                                else if (_view.ShowOnlinePrsnTree && !hasOnlinePresenceMarker && fieldName.Equals(Constants.PropertyNameFirstName, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    nodeText.Append("{{{{{{SpaceOnlinePresence}}}}}}");
                                    hasOnlinePresenceMarker = true;
                                }
                                // Field values are HTML encoded because the node text is rendered
                                // as markup.
                                nodeText.Append(HttpUtility.HtmlEncode(fieldValue));
                                firstItemToAppend = false;
                            }
                        }

                        ProfileNode profileNode = new ProfileNode();
                        profileNode.AccountName = nameValCollection["AccountName"];
                        profileNode.Manager = nameValCollection[Constants.PropertyNameOrgChartManager];
                        profileNode.FieldValues = nameValCollection;

                        if (_qualifier != null && !_qualifier.IsNodeQualified(profileNode))
                        {
                            isNodeQualified = false;
                        }

                        // The account name is reduced to characters that can be used in an HTML
                        // id, replacing special characters with underscores.
                        string unqAccountName = Common.Utilities.ReplaceSpecialCharacters(nameValCollection["AccountName"], "_");

                        if (_view.ShowOnlinePrsnTree)
                        {
                            StringBuilder sb = new StringBuilder();
                            sb.Append("<SPAN id=\"tree_").Append(unqAccountName).Append("_imSpan\" style=\"width:16px; align:left; \">")
                            .Append("<img border=\"0\" height=12 width=12 src=\"/_layouts/images/imnhdr.gif\" sip=\"")
                            .Append(HttpUtility.HtmlAttributeEncode(nameValCollection[Constants.PropertyNameWorkEmail]))
                            .Append("\" onload=\"IMNRC_Custom('")
                            .Append(HttpUtility.HtmlAttributeEncode(EscapeScriptLiteral(nameValCollection[Constants.PropertyNameWorkEmail])))
                            .Append("')\" name=\"imnmark\" ShowOfflinePawn=1 id=\"tree_")
                            .Append(unqAccountName)
                            .Append("_im,type=smtp\"></SPAN>");

                            // All marker occurrences are replaced; when presence is off the
                            // markers were never added.
                            nodeText.Replace("{{{{{{SpaceOnlinePresence}}}}}}", sb.ToString());
                        }

                        // Each TreeNode must have a unique HTML id. 
                        // To generate a unique HTML id, it must contain the name of the account but also
                        // part of the id of the ancestores.
                        // The structure of the id is : treenode id, account name, ancestor id
                        string baseId = string.IsNullOrEmpty(_baseUniqueLevelId) ? string.Empty : _baseUniqueLevelId;
                        string nodeId = ("tree_" + unqAccountName + "_node_" + baseId);

                        // Check if this node should be selected
                        string selectedNodeClassName = string.Empty;
                        if (!string.IsNullOrEmpty(_selectedAccountName) && _selectedAccountName.Equals(nameValCollection["AccountName"]))
                        {
                            selectedNodeClassName = " class=\"cc-oc-selectedTreeNode ms-HoverCellActive ms-SpLinkButtonActive\" ";
                        }
                        else
                        {
                            selectedNodeClassName = "";
                        }

                        OperationParser opPars = new OperationParser(CallbackOperation.CreateDiagram, "1", nameValCollection["AccountName"]);
                        // Backslashes are quadrupled and single quotes escaped because the script
                        // passes through a JavaScript string inside an HTML attribute.
                        string nodeCallbackScript = (_nodeCallbackScript.Replace("{{{{{{1}}}}}}", opPars.ToString().Replace("\\", "\\\\\\\\")).Replace("'", "\\'"));

                        node.Text = "<div id=\"" + nodeId + "\" " + selectedNodeClassName + " onclick=\"javascript:selectNode('" + nodeId + "','" + _selectedNodeHiddenTextBoxId + "','" + HttpUtility.HtmlAttributeEncode(nodeCallbackScript) + "');\">" + nodeText + "</div>";

                        node.Value = nameValCollection["AccountName"];

                        // Nodes at the last displayed level, or all nodes when searching one
                        // level, load their children later through a callback.
                        if ((level + 1) == _view.TreeDepth || _levelsToSearch == 1)
                        {
                            node.PopulateOnDemand = true;
                        }

                        node.NavigateUrl = "javascript:void(0)";

                        if (hasSubordinates)
                        {
                            if (isNodeQualified)
                            {
                                subordinateAccountNames.Add(nameValCollection["AccountName"]);
                                subs.Add(node);
                                if (buildFromRootLevel)
                                {
                                    parents.Add(node);
                                }
                                else
                                {
                                    // A child is attached to every parent whose value matches its
                                    // manager, ignoring case; with no match it stays only in subs.
                                    foreach (TreeNode parentNode in parentNodes)
                                    {
                                        if (parentNode.Value.Equals(nameValCollection[Constants.PropertyNameOrgChartManager], StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            parentNode.ChildNodes.Add(node);
                                        }
                                    }
                                }
                            }
                        }

                        row++;
                    }
                }
            }
        }

        /// <summary>
        /// Assigns the select query string.
        /// </summary>
        /// <param name="view">The view.</param>
        private void AssignSelectQuery(ChartView view)
        {
            // ProfileNode results use the view's fields plus the defaults; tree results use only
            // the fixed tree-view fields.
            if (typeof(T) == typeof(ProfileNodeCollection))
            {
                _selectQuery = ComposeSelectFromSqlQuery(view.SelectFields, Constants.DefaultSelectFields);
            }
            else if (typeof(T) == typeof(TreeNodeCollection))
            {
                _selectQuery = ComposeSelectFromSqlQuery(null, Constants.DefaultSelectFieldsTreeView);
            }

            // Cached so that each batch can budget its WHERE clause against SearchQueryLimit.
            _selectLen = _selectQuery.Length;
        }

        /// <summary>
        /// Escapes a value for use inside a quoted literal of the search query.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The escaped value.</returns>
        private static string EscapeQueryLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Escapes a value for use inside a single-quoted script string.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The escaped value.</returns>
        private static string EscapeScriptLiteral(string value)
        {
            return value == null ? null : value.Replace("\\", "\\\\").Replace("'", "\\'");
        }
    }
}
