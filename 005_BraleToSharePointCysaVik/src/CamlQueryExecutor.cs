using System;
using System.Text;
using System.Resources;
using System.Web;
using System.Web.UI.WebControls;
using System.Security.Principal;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;

namespace BraleTo.SharePoint.CysaVik
{
    /// <summary>
    /// Responsible for query execution via CAML against a SharePoint list data view.
    /// </summary>
    /// <seealso cref="BraleTo.SharePoint.CysaVik.QueryExecutor"/>
    public class CamlQueryExecutor<T> : QueryExecutor<T> where T : ICollection
    {
        #region Fields 

        FieldCollection _additionalSelectFields;

        #endregion

        #region Properties

        public FieldCollection AdditionalSelectFields
        {
            get { return _additionalSelectFields; }
            set { _additionalSelectFields = value; }
        }

        #endregion

		#region constructors

		public CamlQueryExecutor(ChartView view, IQualifier qualifier)
		{
			_managers = new List<string>();
			_levelsToSearch = view.TreeDepth;
			_view = view;
			_qualifier = qualifier;
		}

		public CamlQueryExecutor(ChartView view, IQualifier qualifier, FieldCollection additionalSelectFields)
		{
			_managers = new List<string>();
			_levelsToSearch = view.TreeDepth;
			_view = view;
			_qualifier = qualifier;
			_additionalSelectFields = additionalSelectFields;
		}

		public CamlQueryExecutor(ChartView view, string nodeCallbackScript, IQualifier qualifier)
		{
			_managers = new List<string>();
			_levelsToSearch = view.TreeDepth;
			_view = view;
			_nodeCallbackScript = nodeCallbackScript;
			_qualifier = qualifier;
		}

		public CamlQueryExecutor(ChartView view, string nodeCallbackScript, int levelsToSearch, IQualifier qualifier)
		{
			_managers = new List<string>();
			_levelsToSearch = levelsToSearch;
			_view = view;
			_qualifier = qualifier;
			_nodeCallbackScript = nodeCallbackScript;
		}

		#endregion constructors

        #region Methods

        /// <summary>
        /// Appends a new set of nodes to the organization chart or tree view.
        /// </summary>
        /// <param name="accountNamesToCompare">Account names of subordinates</param>
        /// <param name="subordinateNodes">Nodes that contain results to be merged with existing nodes.</param>
        /// <param name="subordinateAccountNames">List of the manager's 
        /// account names whose subordinates are being added.</param>
        /// <param name="parentNodes">Report fields of type <see cref="BraleTo.SharePoint.CysaVik.ProfileNode"/>
        /// or <see cref="System.Web.UI.WebControls.TreeNode"/> representing 
        /// the objects onto which new nodes are to be added.</param>
        /// <param name="fieldToCompare">Field to compare, e.g. &quot;Manager&quot;. 
        /// This argument only is used for Json queries.</param>
        /// <param name="appendToManager">True if results are to be appended 
        /// to the manager</param>
        /// <param name="level">Depth of node. 0 if for a direct report of the selected manager.</param>
        /// <param name="buildFromRootLevel">Pass true if the method is to build from the root node.</param>
        protected override void AppendResults(List<string> accountNamesToCompare, T subordinateNodes, 
            List<string> subordinateAccountNames, T parentNodes, string fieldToCompare, 
            bool appendToManager, int level, bool buildFromRootLevel)
        {
            // Batching cursor: each pass queries one slice of accountNamesToCompare, and
            // processedRecordIndex reports the last name that fit.
            int i = 0;
            int count = accountNamesToCompare.Count;
            int processedRecordIndex = 0;

            // Each pass runs one list query, so a long list of managers costs several round trips
            // instead of one oversized CAML string.
            while (i < count)
            {
                string camlQuery = null;
                string orderByFields = ComposeOrderByCamlPredicate("LastName",
                    Common.Constants.PropertyNameFirstName);
                // camlQuery is still null here, so the length reserved for the rest of the query
                // is just the OrderBy element.
                camlQuery += ComposeWhereCamlPredicate(accountNamesToCompare, fieldToCompare, i, 
                    (camlQuery == null ? orderByFields.Length : 
                    camlQuery.Length + orderByFields.Length), out processedRecordIndex);
                camlQuery += orderByFields;
                if (!string.IsNullOrEmpty(camlQuery))
                {
                    // The context site only supplies the URL. A separate SPSite is opened and
                    // disposed per batch so the context object is never disposed.
                    SPSite site = SPControl.GetContextSite(HttpContext.Current);
                    string siteUrl = site.Url;
                    using (SPSite currentSite = new SPSite(siteUrl))
                    {
                        SPWeb haloWeb = currentSite.RootWeb;

						SPList userInfoList = Common.Utilities.GetSPListFromUrl(_view.UserInfoListUrl);

                        SPQuery haloQuery = new SPQuery();
                        haloQuery.Query = camlQuery;

                        SPListItemCollection userListItems = userInfoList.GetItems(haloQuery);

                        // i == 0 tells ParseResults whether this is the first batch for this set
                        // of names.
                        ParseResults(parentNodes, subordinateNodes, userListItems, i == 0, count >= processedRecordIndex + 1,
                            subordinateAccountNames, appendToManager, level, buildFromRootLevel);
                    }
                }
                // Resume right after the last name that fit in the previous batch.
                i = processedRecordIndex + 1;
            }
        }

        /// <summary>
        /// Parse the list items returned from the query and append 
        /// to an existing profile nodes or tree view nodes collection.
        /// </summary>
        /// <param name="parentNodes">A tree view node or profile node 
        /// collection onto which nodes are to be added.</param>
        /// <param name="subordinateNodes">The node collection containing the results to be added.</param>
        /// <param name="listItems">SPListItemCollection containing the query results.</param>
        /// <param name="isFirstLoop">If this is the first time 
        /// this method has been called then set to true.</param>
        /// <param name="isLastLoop">If there are more records 
        /// from our query that haven't been processed then set 
        /// this value to false (highly unlikely).</param>
        /// <param name="subordinateAccountNames">List of the subordinate's 
        /// account names whose subordinates are being added.</param>
        /// <param name="appendToManager">True if results are to be appended 
        /// to the manager</param>
        /// <param name="level">Depth of node. 0 if for a direct report of the selected manager.</param>
        /// <param name="buildFromRootLevel">Pass true if the method 
        /// is to build from the root node.</param>
        protected void ParseResults(T parentNodes, T subordinateNodes, SPListItemCollection listItems,
            bool isFirstLoop, bool isLastLoop, List<string> subordinateAccountNames,
            bool appendToManager, int level, bool buildFromRootLevel)
        {
            // A null item collection is treated the same as an empty one: nothing is appended.
            int resultsCount = 0;

            if (listItems != null)
            {
                resultsCount = listItems.Count;
            }

            bool returnsResults = false;

            if (resultsCount > 0)
            {
                // T is resolved at run time. Only ProfileNodeCollection and TreeNodeCollection are
                // handled; any other collection type produces no nodes.
                if (typeof(T) == typeof(ProfileNodeCollection))
                {
                    // The cast goes through object because a generic T cannot be cast straight to
                    // a concrete collection type.
                    ProfileNodeCollection subordinateProfileNodes = (ProfileNodeCollection)((object)subordinateNodes);
                    ProfileNodeCollection parentProfileNodes = (ProfileNodeCollection)((object)parentNodes);
                    // Create a ProfileNode object for each SPListItem returned from the query.
                    foreach (SPListItem item in listItems)
                    {
                        ProfileNode profileNode = new ProfileNode();
                        returnsResults = true;
                        profileNode.Level = level;

                        // View fields are read first, so their values win over the default fields
                        // merged in below.
                        if (_view.SelectFields != null || _additionalSelectFields != null)
                        {
                            // Browse report through each field, adding
                            // the property and corresponding value to 
                            // our local name value collection.
                            FieldCollection selectFieldCollection = new FieldCollection();
                            if (_view.SelectFields != null)
                            {
                                selectFieldCollection.AddRange(_view.SelectFields);
                            }

                            // Additional fields are appended only when the view does not already
                            // select them, so no name is listed twice.
                            if (_additionalSelectFields != null && _additionalSelectFields.Count > 0)
                            {
                                foreach (Field item2 in _additionalSelectFields)
                                {
                                    if (!selectFieldCollection.Contains(item2.Name))
                                    {
                                        selectFieldCollection.Add(item2);
                                    }
                                }
                            }

                            foreach (Field selectField in selectFieldCollection)
                            {
                                string selectFieldName = selectField.Name;
                                if (item.Fields.ContainsField(selectFieldName) || (selectFieldName.Equals(Common.Constants.PropertyNamePath, StringComparison.InvariantCultureIgnoreCase) && item.Fields.ContainsField("PublicUrl")))
                                {
                                    string selectFieldValue;

                                    // The Path property has no list column of that name, so its
                                    // value is taken from the PublicUrl column.
                                    if (selectFieldName.Equals(Common.Constants.PropertyNamePath, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        selectFieldValue = item["PublicUrl"] == null ? null : item["PublicUrl"].ToString();
                                    }
                                    else
                                    {
                                        selectFieldValue = item[selectFieldName] == null ? null : item[selectFieldName].ToString();
                                    }
                                    if (selectFieldName.Equals(Common.Constants.PropertyNameManager, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        profileNode.Manager = selectFieldValue;
                                        // selectFieldCollection was built from the same fields
                                        // being looped over, so this check holds for every field
                                        // reached here.
                                        if (selectFieldCollection.Contains(selectFieldName))
                                        {
                                            profileNode.FieldValues.Add(selectFieldName, selectFieldValue);
                                        }
                                    }
                                    else if (selectFieldName.Equals("AccountName", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        profileNode.AccountName = selectFieldValue;
                                        if (selectFieldCollection.Contains(selectFieldName))
                                        {
                                            profileNode.FieldValues.Add(selectFieldName, selectFieldValue);
                                        }
                                    }
                                    else if (selectFieldName.Equals(Common.Constants.PropertyUserName, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        profileNode.UserName = selectFieldValue;
                                        if (selectFieldCollection.Contains(selectFieldName))
                                        {
                                            // Keeps only the text after the first '#', e.g.
                                            // "12;#Jane Doe" becomes "Jane Doe"; an empty user name
                                            // stays null. The unstripped value has already gone
                                            // into profileNode.UserName.
                                            if (selectFieldValue != null && selectFieldValue.Contains("#"))
                                            {
                                                int tempIndex = selectFieldValue.IndexOf('#') + 1;
                                                selectFieldValue = selectFieldValue.Substring(tempIndex, (selectFieldValue.Length - tempIndex));
                                            }
                                            profileNode.FieldValues.Add(selectFieldName, selectFieldValue);
                                        }
                                    }
                                    else
                                    {
                                        profileNode.FieldValues.Add(selectFieldName, selectFieldValue);
                                    }
                                }
                            }// end loop of _view.SelectFields
                        }


                        bool isNodeQualified = true;
                        // Because _view.SelectFields do not contain the Default Node selected fields, 
                        // but they are used in the Qualifier , 
                        // therefore  those Default Node selected fields will be used in the SPListItemCollection
                        foreach (Field tempSelectField in Common.Constants.DefaultSelectFieldsListData)
                        {
                            string tempSelectFieldName = tempSelectField.Name;
                            if (item.Fields.ContainsField(tempSelectFieldName) || (tempSelectFieldName.Equals(Common.Constants.PropertyNamePath, StringComparison.InvariantCultureIgnoreCase) && item.Fields.ContainsField("PublicUrl")))
                            {
                                string tempSelectFieldValue;
                                if (tempSelectFieldName.Equals(Common.Constants.PropertyNamePath, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    tempSelectFieldValue = item["PublicUrl"] == null ? "" : item["PublicUrl"].ToString();
                                }
                                else
                                {
                                    tempSelectFieldValue = item[tempSelectFieldName] == null ? "" : item[tempSelectFieldName].ToString();
                                }
                                if (tempSelectFieldName.Equals(Common.Constants.PropertyNameManager, StringComparison.InvariantCultureIgnoreCase) && String.IsNullOrEmpty(profileNode.Manager))
                                {
                                    profileNode.Manager = tempSelectFieldValue;
                                }
                                else if (tempSelectFieldName.Equals("AccountName", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    profileNode.AccountName = tempSelectFieldValue;
                                }
                                else if (!profileNode.FieldValues.AllKeys.Contains(tempSelectFieldName))
                                {
                                    profileNode.FieldValues.Add(tempSelectFieldName, tempSelectFieldValue);
                                }
                            }
                        }
                        // With no qualifier, every item is accepted.
                        if (_qualifier != null)
                        {
                            if (!_qualifier.IsNodeQualified(profileNode))
                            {
                                isNodeQualified = false;
                            }
                        }

                        if (returnsResults)
                        {
                            if (isNodeQualified)
                            {
                                // Qualified account names are collected so the caller can query
                                // the next level down.
                                subordinateAccountNames.Add(profileNode.AccountName);
                                subordinateProfileNodes.Add(profileNode);

                                // Each UniqueLevelId takes the child count before the Add as a
                                // zero-based sibling index. For example, the third node added gets
                                // "2".
                                if (buildFromRootLevel)
                                {
                                    profileNode.UniqueLevelId =
                                        Common.Utilities.GenerateUniqueNodeId(null, null, (parentNodes.Count).ToString());
                                    parentProfileNodes.Add(profileNode);
                                }
                                else
                                {
                                    if (appendToManager)
                                    {
                                        // Because profile nodes can have more than one siblings,
                                        // must look up the manager and store the profile node 
                                        // as a subordinate to the manager.
                                        ProfileNode parentNode = parentProfileNodes[profileNode.Manager];
                                        profileNode.UniqueLevelId =
                                            Common.Utilities.GenerateUniqueNodeId(_baseUniqueLevelId, parentNode.UniqueLevelId, (parentNode.Subordinates.Count).ToString());
                                        parentNode.Subordinates.Add(profileNode);
                                        profileNode.Parent = parentNode;
                                    }
                                    else
                                    {
                                        profileNode.UniqueLevelId =
                                            Common.Utilities.GenerateUniqueNodeId(null, _baseUniqueLevelId, parentNodes.Count.ToString());
                                        parentProfileNodes.Add(profileNode);
                                    }
                                }
                            }
                        }
                    } // End loop of listItems.
                }
                else if (typeof(T) == typeof(TreeNodeCollection))
                {
                    TreeNodeCollection subordinateTreeNodes = (TreeNodeCollection)((object)subordinateNodes);
                    TreeNodeCollection parentTreeNodes = (TreeNodeCollection)((object)parentNodes);

                    // Create a tree node for each SPListItem returned from the query.
                    foreach (SPListItem item in listItems)
                    {
                        // Ensures the presence placeholder is inserted at most once per node,
                        // before PreferredName if present, otherwise before FirstName.
                        bool haveOnlinePrsn = false;
                        // Always need store name value collection.
                        // This info is used for efficiently building node URLs and tooltips on 
                        // demand.
                        StringBuilder tempDisplayStr = new StringBuilder();
                        TreeNode treeNode = new TreeNode();
                        NameValueCollection tempFieldValues = new NameValueCollection();

                        bool isNodeQualified = true;

                        // Default tree fields come first, so they lead the node text. View fields
                        // and additional fields follow, without duplicate names.
                        FieldCollection tempSelFieldCollection = new FieldCollection(Common.Constants.DefaultSelectFieldsTreeViewListData);
                        if (_view.SelectFields != null && _view.SelectFields.Count > 0)
                        {
                            foreach (Field item2 in _view.SelectFields)
                            {
                                if (!Common.Constants.DefaultSelectFieldsTreeViewListData.Contains(item2.Name))
                                {
                                    tempSelFieldCollection.Add(item2);
                                }
                            }
                        }
                        if (_additionalSelectFields != null && _additionalSelectFields.Count > 0)
                        {
                            foreach (Field item2 in _additionalSelectFields)
                            {
                                if (!tempSelFieldCollection.Contains(item2.Name))
                                {
                                    tempSelFieldCollection.Add(item2);
                                }
                            }
                        }

                        bool first = true;

                        // Browse report through each field, adding
                        // the property and corresponding value to 
                        // our local name value collection.
                        foreach (Field selectField in tempSelFieldCollection)
                        {
                            if (item.Fields.ContainsField(selectField.Name))
                            {
                                string selectFieldValue = item[selectField.Name] == null ? null : item[selectField.Name].ToString();
                                tempFieldValues.Add(selectField.Name, selectFieldValue);

                                // Only default tree fields with a non-empty value mark the item as
                                // a result and contribute to the visible text; other fields are
                                // only stored for the qualifier and callbacks.
                                if (!string.IsNullOrEmpty(selectFieldValue) && Common.Constants.DefaultSelectFieldsTreeViewListData.Contains(selectField.Name))
                                {
                                    returnsResults = true;
                                    // Now compose the node text.
                                    if (selectField.Visible)
                                    {
                                        if (!first)
                                            tempDisplayStr.Append(", ");

                                        if (_view.ShowOnlinePrsnTree &&
                                            selectField.Name.Equals(Common.Constants.PropertyNamePreferredName, StringComparison.InvariantCultureIgnoreCase) &&
                                            !String.IsNullOrEmpty(selectFieldValue))
                                        {
                                            // This token is a placeholder. It is replaced with the
                                            // presence icon markup only after the node passes the
                                            // qualifier, and it is appended only when
                                            // ShowOnlinePrsnTree is set.
                                            tempDisplayStr.Append("{{{{{{SpaceOnlinePresence}}}}}}");
                                            haveOnlinePrsn = true;
                                        }
                                        else if (_view.ShowOnlinePrsnTree &&
                                            !haveOnlinePrsn &&
                                            selectField.Name.Equals(Common.Constants.PropertyNameFirstName, StringComparison.InvariantCultureIgnoreCase) &&
                                            !String.IsNullOrEmpty(selectFieldValue))
                                        {
                                            tempDisplayStr.Append("{{{{{{SpaceOnlinePresence}}}}}}");
                                            haveOnlinePrsn = true;
                                        }

                                        tempDisplayStr.Append(HttpUtility.HtmlEncode(selectFieldValue));
                                        first = false;
                                    }
                                }
                            }
                        }

                        // Create the profile node and test against the qualifier.
                        ProfileNode tempProfileNode = new ProfileNode();
                        tempProfileNode.AccountName = tempFieldValues["AccountName"];
                        tempProfileNode.Manager = tempFieldValues[Common.Constants.PropertyNameManager];
                        tempProfileNode.FieldValues = tempFieldValues;
                        if (_qualifier != null)
                        {
                            if (!_qualifier.IsNodeQualified(tempProfileNode))
                            {
                                isNodeQualified = false;
                            }
                        }

                        if (isNodeQualified)
                        {
                            // Add in online presence markup.
                            if (_view.ShowOnlinePrsnTree)
                            {
                                StringBuilder onlinePres = new StringBuilder();
                                string workEmail = tempFieldValues[Common.Constants.PropertyNameWorkEmail];
                                string workEmailAttr = HttpUtility.HtmlAttributeEncode(workEmail);
                                string workEmailScript = HttpUtility.HtmlAttributeEncode(SPHttpUtility.EcmaScriptStringLiteralEncode(workEmail));
                                // Each value is encoded for the context it lands in. The account
                                // name is reduced to a safe id part, and the email is encoded both
                                // as an HTML attribute and, for the onload call, as a JavaScript
                                // string literal.
                                onlinePres.Append("<SPAN id=\"tree_" + HttpUtility.HtmlAttributeEncode(Common.Utilities.ReplaceSpecialCharacters(tempFieldValues["AccountName"], "_")) + "_imSpan\" style=\"width:16px; align:left; \"><img border=\"0\" height=12 width=12 src=\"/_layouts/images/imnhdr.gif\" sip=\"").Append(workEmailAttr).Append("\" onload=\"IMNRC_Custom('").Append(workEmailScript).Append("')\" name=\"imnmark\" ShowOfflinePawn=1 id=\"tree_").Append(workEmailAttr).Append("_im,type=smtp\"></SPAN>");
                                tempDisplayStr.Replace("{{{{{{SpaceOnlinePresence}}}}}}", onlinePres.ToString());
                            }

                            // Compose the node ID (assigned to div) as a combination of the tree name and node ID.
                            string uniqueTreeShortId = string.IsNullOrEmpty(_baseUniqueLevelId) ? string.Empty : _baseUniqueLevelId;
                            // The id combines the account name and the tree's base id, so the same
                            // person can appear in several trees without id clashes.
                            string treeNodeId = "tree_" + Common.Utilities.ReplaceSpecialCharacters(tempFieldValues["AccountName"], "_") + "_node_" + uniqueTreeShortId;
                            string treeNodeIsSelected;

                            if (!string.IsNullOrEmpty(_selectedAccountName) && _selectedAccountName.Equals(tempFieldValues["AccountName"]))
                            {
                                treeNodeIsSelected = " class=\"cc-oc-selectedTreeNode ms-HoverCellActive ms-SpLinkButtonActive\" ";
                            }
                            else
                                treeNodeIsSelected = "";

                            // Generate node callback script for when onclick event fires.
                            // The node text is held between opening and closing DIV tags and node URL is set a stub to be populated in 
                            // javascript.
                            OperationParser callbackParser = new OperationParser(CallbackOperation.CreateDiagram, "1", tempFieldValues["AccountName"]);
                            // Each backslash in the callback argument becomes four, and
                            // apostrophes are escaped. The text is then nested inside the
                            // JavaScript string passed to selectNode within an HTML attribute.
                            string nodeCallbackScriptForNode = _nodeCallbackScript.Replace("{{{{{{1}}}}}}", callbackParser.ToString().Replace("\\", "\\\\\\\\")).Replace("'", "\\'");
                            treeNode.Text = "<div id=\""
                                    + HttpUtility.HtmlAttributeEncode(treeNodeId)
                                    + "\" "
                                    + treeNodeIsSelected
                                    + " onclick=\"javascript:selectNode('"
                                    + HttpUtility.HtmlAttributeEncode(treeNodeId) + "','"
                                    + _selectedNodeHiddenTextBoxId + "','"
                                    + HttpUtility.HtmlAttributeEncode(nodeCallbackScriptForNode)
                                    + "');\">" + tempDisplayStr + "</div>";

                            treeNode.Value = tempFieldValues["AccountName"];

                            // Nodes on the last loaded level are populated on demand.
                            if (level + 1 == View.TreeDepth || _levelsToSearch == 1)
                            {
                                treeNode.PopulateOnDemand = true;
                            }

                            // A no-op URL keeps the node clickable without navigating. The click
                            // is handled by the div's onclick.
                            treeNode.NavigateUrl = "javascript:void(0)";

                            // Stores the account name of the subordinate whose subordinates are just returned.
                            if (returnsResults)
                            {
                                subordinateAccountNames.Add(tempFieldValues["AccountName"]);
                                subordinateTreeNodes.Add(treeNode);

                                if (buildFromRootLevel)
                                {
                                    parentTreeNodes.Add(treeNode);
                                }
                                else
                                    // Tree nodes have to do a recursive find.
                                    foreach (TreeNode localTreeNode in parentNodes)
                                    {
                                        if (localTreeNode.Value.Equals(tempFieldValues[Common.Constants.PropertyNameManager], StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            localTreeNode.ChildNodes.Add(treeNode);
                                        }
                                    }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Composes a select query to be executed against
        /// a list. This method returns all fields assigned to 
        /// the view in the widget property page plus default
        /// select fields.
        /// </summary>
        /// <returns>Select query as a string.</returns>
        protected string ComposeSelectCamlQuery()
        {
            // Always query AccountName (might be system user)
            // and Manager. These are essential to get reording 
            // the hierarchy to work properly.
            StringBuilder tempCamlQuery = new StringBuilder();

            if (Common.Constants.DefaultSelectFields != null && Common.Constants.DefaultSelectFields.Count > 0)
            {
                foreach (Field field in Common.Constants.DefaultSelectFields)
                {
                    tempCamlQuery.Append(string.Format("<FieldRef Name='{0}'/>", field.Name));
                }
            }

            if (_view.SelectFields != null && _view.SelectFields.Count > 0)
            {
                foreach (Field field in _view.SelectFields)
                {
                    tempCamlQuery.Append(string.Format("<FieldRef Name='{0}'/>", field.Name));
                }
            }

            return tempCamlQuery.ToString();
        }
        /// <summary>
        /// Builds a Where clause matching fieldToCompare against names from start onward, stopping
        /// before the length would exceed _view.SearchQueryLimit. It returns null when there are no
        /// names.
        /// </summary>
        protected string ComposeWhereCamlPredicate(List<string> accountNamesToCompare,
        string fieldToCompare, int start, int baseQueryLen, out int processedRecordIndex)
        {
            StringBuilder tempCamlWorkQuery1 = new StringBuilder();
            StringBuilder tempCamlWorkQuery2 = new StringBuilder();
            // The first name is always taken, even alone over the limit.
            processedRecordIndex = start - 1;

            // Room is kept for two wrapper elements of up to 15 characters each on top of the base
            // query length.
            int tempCamlWorkQuery2Reserved = 15;
            int reservedCount = baseQueryLen + (2 * tempCamlWorkQuery2Reserved);

            if (_view != null)
            {
                ChartType orgChartType = _view.ChartType;
                // For a Department chart, the name conditions are ANDed with a department equality
                // test. "{0}" marks where string.Format later places them.
                if (orgChartType == ChartType.Department && !string.IsNullOrEmpty(_view.OrgChartTypeValue))
                {
                    tempCamlWorkQuery1.Append("<Where><And><Eq><FieldRef Name=\"")
                        .Append(Common.Constants.PropertyNameDepartment)
                        .Append("\" /><Value Type=\"Text\">")
                        .Append(System.Security.SecurityElement.Escape(_view.OrgChartTypeValue).Replace("{", "{{").Replace("}", "}}"))
                        .Append("</Value></Eq>").Append("{0}")
                        .Append("</And></Where>");
                }
            }

            int accountNamesToCompareCount = 0;
            StringBuilder tempCamlQuery1 = new StringBuilder();

            if (accountNamesToCompare != null && (accountNamesToCompareCount = accountNamesToCompare.Count) > 0)
            {
                for (int i = start; i < accountNamesToCompare.Count; i++)
                {
                    StringBuilder tempCamlQuery2 = new StringBuilder();
                    tempCamlQuery2.Append("<Eq><FieldRef Name='").Append(fieldToCompare).Append("' />")
                        .Append("<Value Type='Text'>").Append(System.Security.SecurityElement.Escape(accountNamesToCompare[i])).Append("</Value></Eq>");

                    // Each name after the first also counts the "<Or>" it adds. For example, with
                    // base length 60, the reserve is 90. With a limit of 400 and 100-character Eq
                    // elements, the running totals are 190, 294, then 398; the fourth name (502)
                    // stops the batch.
                    reservedCount = reservedCount + tempCamlQuery2.Length + (i == start ? 0 : 4);
                    if (reservedCount > _view.SearchQueryLimit && i > start)
                    {
                        processedRecordIndex = i - 1;
                        break;
                    }

                    if (i == start)
                        tempCamlQuery1.Append(tempCamlQuery2);
                    else
                    {
                        // CAML Or takes exactly two children, so each new name wraps the existing
                        // clause in a fresh Or, giving a left-nested chain.
                        tempCamlQuery1.Insert(0, "<Or>");
                        tempCamlQuery1.Append(tempCamlQuery2);
                        tempCamlQuery1.Append("</Or>");
                    }
                    processedRecordIndex = i;
                }

                // Without the department wrapper, the name conditions alone form the Where clause.
                if (tempCamlWorkQuery1.Length == 0)
                {
                    tempCamlQuery1.Insert(0, "<Where>");
                    tempCamlQuery1.Append("</Where>");
                    return tempCamlQuery1.ToString();
                }

                return string.Format(tempCamlWorkQuery1.ToString(), tempCamlQuery1.ToString());
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Composes a CAML OrderBy predicate from the field 
        /// or fields passed.
        /// </summary>
        /// <param name="field1">First field name from within OrderBy element</param>
        /// <param name="field2">Second field name from within OrderBy element</param>
        /// <returns>OrderBy CAML element string or NULL if no field names passed</returns>
        protected string ComposeOrderByCamlPredicate(string field1, string field2)
        {
            // Returns null when both names are empty. Otherwise either name may be omitted.
            if (string.IsNullOrEmpty(field1) && string.IsNullOrEmpty(field2))
            {
                return null;
            }

            StringBuilder tempCamlOrderByQuery = new StringBuilder();
            tempCamlOrderByQuery.Append("<OrderBy>");
            if (!String.IsNullOrEmpty(field1))
            {
                tempCamlOrderByQuery.Append("<FieldRef Name=\"").Append(field1).Append("\" />");
            }
            if (!String.IsNullOrEmpty(field2))
            {
                tempCamlOrderByQuery.Append("<FieldRef Name=\"").Append(field2).Append("\" />");
            }
            tempCamlOrderByQuery.Append("</OrderBy>");
            return tempCamlOrderByQuery.ToString();
        }

        #endregion
    }
}
