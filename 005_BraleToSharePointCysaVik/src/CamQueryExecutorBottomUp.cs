/*
 * Builds a bottom-up org-chart tree for one account from a SharePoint user information list.
 * Starting at the chosen account, Execute climbs the manager chain. At each level it queries the
 * manager's row together with that manager's direct reports, then wraps the nodes gathered so far
 * as children of the node one level up. When it reaches the configured root account, that
 * account's node is returned as the only top entry; with no root configured the result is empty.
 * ReadFields turns every list item into a TreeNode whose text is clickable HTML, and
 * ConstructExpandedNode lists an account's direct reports as collapsed nodes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Web.UI.WebControls;
using BraleTo.SharePoint.CysaVik.Common;
using Microsoft.SharePoint;

namespace BraleTo.SharePoint.CysaVik
{
    /// <summary>
    /// Relies on View, _view, _nodeCallbackScript, _qualifier, _baseUniqueLevelId, _selectedNodeId
    /// and _selectedNodeHiddenTextBoxId from QueryExecutorBottomUp; ReadFields reads most of them
    /// while building each node.
    /// </summary>
    class CamQueryExecutorBottomUp : QueryExecutorBottomUp
    {
        #region Fields

        /// <summary>
        /// Account the chart is built for; Execute sets it before any node is read, and
        /// GetChildNode uses it to mark that account's node as selected.
        /// </summary>
        private String _startingNode;

        /// <summary>
        /// Single-equality CAML filter whose field name and text value are filled by String.Format;
        /// Execute uses it to fetch the starting account's own row by AccountName.
        /// </summary>
        private String camlManagerQuery = @"<Where>
                                     <Eq>
                                      <FieldRef Name='{0}' />
                                      <Value Type='Text'>{1}</Value>
                                     </Eq>
                                  </Where>";

        #endregion
        #region Constructors

        /// <summary>
        /// Only stores its arguments; every query runs later in Execute or ConstructExpandedNode.
        /// </summary>
        internal CamQueryExecutorBottomUp(ChartView view, String nodeCallbackScript, IQualifier qualifier)
        {
            View = view;
            _nodeCallbackScript = nodeCallbackScript;
            _qualifier = qualifier;
        }        

        #endregion

        #region Overriden Methods

        /// <summary>
        /// Climbs one management level per pass, except the first pass, which goes up two. For a
        /// chain A→B→C with C as root, pass one builds A and A's peers under B, and B's peers
        /// beside B under C. Pass two meets C as the root and returns C's node holding that level.
        /// </summary>
        public override TreeNodeCollection Execute()
        {
            // OrgChartTypeValue holds the account the chart is drawn for; the walk starts from its
            // manager.
            String ImmediateDirector = _view.OrgChartTypeValue;            
            String RootDirector = _view.RootAccountName;
            String url = null;
            TreeNode ChildNode = new TreeNode();
            TreeNodeCollection ExpandedData = new TreeNodeCollection();            

            if (SPContext.Current != null)
            {
                url = SPContext.Current.Site.Url;
            }
            else
            {
                url = "http://orgchart-dev.example:8830/sites/testsite";
            }
            _startingNode = ImmediateDirector;
            SPListItemCollection ColPeopleReporting = null;
            TreeNodeCollection NewChildNodes = new TreeNodeCollection();
            using (SPSite site = new SPSite(url))
            {
                // The list comes from UserInfoListUrl, not from the SPSite opened above.
                SPList userList = Common.Utilities.GetSPListFromUrl(_view.UserInfoListUrl);
                SPQuery query = new SPQuery();
                query.Query = String.Format(camlManagerQuery, "AccountName", ImmediateDirector);
                ColPeopleReporting = userList.GetItems(query);
                if (ColPeopleReporting != null)
                {
                    string _manager = string.Empty;
                    string NextManager = string.Empty;
                    string ManagerForCurrentIteration = string.Empty;
                    // GetManager gives an empty string when the account has no row or no manager,
                    // so the first check below then builds just the root node.
                    _manager = GetManager(ColPeopleReporting);  // Initialize with the Inital director value.
                    int level = 0;
                    bool dualManager = false;
                    if (!string.IsNullOrEmpty(_view.RootAccountName))
                    {
                        // A manager met twice (a cycle, or a manager without a row) ends the walk
                        // with an error.
                        List<string> walkedManagers = new List<string>();
                        // The code shown never sets _manager to null, so the loop leaves through
                        // the break below once it meets the root, an empty manager or dualManager.
                        while (_manager != null)
                        {
                            CheckManagerNotWalked(walkedManagers, _manager, ImmediateDirector, RootDirector);
                            // Ends the climb on the root account or an empty manager. dualManager
                            // forces the end on the pass after the root was met as the direct
                            // manager.
                            if ((string.Compare(_manager, RootDirector, true) == 0) || string.IsNullOrEmpty(_manager) || dualManager)
                            {
                                // When the starting account's direct manager is the root on the
                                // first pass (level 0), the root still needs its children
                                // gathered. dualManager marks that, and the pass continues to
                                // collect the starting account and its peers first.
                                if (string.Compare(ImmediateDirector, RootDirector, true) == 0 || level > 0 || string.IsNullOrEmpty(_manager) || dualManager)
                                {
                                    query = new SPQuery();
                                    // The root's own row is fetched by AccountName; only its first
                                    // item is used.
                                    query.Query = ComposeRootNodeQuery();
                                    query.ViewFields = ComposeSelectPredicate(null, Constants.DefaultSelectFieldsTreeViewListData);
                                    ColPeopleReporting = userList.GetItems(query);
                                    ChildNode = ReadFields(ColPeopleReporting[0]);
                                    ExpandedData.Add(ChildNode);
                                    if (ExpandedData != null && ExpandedData.Count > 0)
                                    {
                                        // The nodes of the level just below become the root's
                                        // children.
                                        foreach (TreeNode newChild in NewChildNodes)
                                        {
                                            ChildNode.ChildNodes.Add(newChild);
                                        }

                                    }
                                    // With nothing attached (for example, the starting account is
                                    // the root), the root node loads its reports on demand.
                                    if (ChildNode.ChildNodes.Count == 0)
                                    {
                                        ChildNode.PopulateOnDemand = true;
                                    }
                                    break;
                                }
                                else
                                {
                                    dualManager = true;
                                }
                           }
                               level++;
                               // NewChildNodes is empty only on the first pass, so this branch
                               // gathers the starting account's peer level.
                               if (NewChildNodes.Count == 0)
                               {
                                   query = new SPQuery();
                                   // Manager = X or AccountName = X returns X's own row plus
                                   // everyone reporting to X. GetChildNode reads X's manager from
                                   // X's row and turns the rest into nodes.
                                   query.Query = ComposeQuery(_manager, _manager);
                                   query.ViewFields = ComposeSelectPredicate(null, Constants.DefaultSelectFieldsTreeViewListData);
                                   ColPeopleReporting = userList.GetItems(query);
                                   // Stays the same manager when the manager has no row, which the
                                   // walked-manager check then reports.
                                   NextManager = _manager;
                                   NewChildNodes = GetChildNode(ColPeopleReporting, _manager, ref NextManager, ImmediateDirector);
                                   ManagerForCurrentIteration = _manager;
                                   // NextManager now holds the manager of the former _manager, one
                                   // level higher.
                                   _manager = NextManager; // now go twice up to find next up manager.
                                   if (dualManager)
                                   {
                                       // In the dualManager case _manager is the root, so going
                                       // back to the top builds the root node over the peers just
                                       // collected.
                                       continue;
                                   }
                               }
                               else
                               {
                                   // From the second pass on, the level below is already built,
                                   // and _manager is the account whose node must wrap it.
                                   ManagerForCurrentIteration = _manager;
                               }
                               query = new SPQuery();
                               // Loads NextManager's row and all of NextManager's reports, which
                               // include ManagerForCurrentIteration and that account's peers.
                               query.Query = ComposeQuery(NextManager, NextManager);
                               query.ViewFields = ComposeSelectPredicate(null, Constants.DefaultSelectFieldsTreeViewListData);
                               ColPeopleReporting = userList.GetItems(query);
                               // Returns the next level up and advances both refs: _manager
                               // becomes NextManager, and NextManager becomes that account's
                               // manager if its row was returned.
                               NewChildNodes = GetParentNodeWithChildNode(ColPeopleReporting, ManagerForCurrentIteration, NewChildNodes, ref _manager, ref NextManager);
                           }
                       }
                }
            }
            return ExpandedData;
        }

        /// <summary>
        /// Lists the direct reports of startingNode, sorted by LastName then the first-name field,
        /// as collapsed nodes. Items missing AccountName or the preferred name are skipped, as are
        /// those the qualifier rejects.
        /// </summary>
        public TreeNodeCollection ConstructExpandedNode(String startingNode)
        {
            string url = SPContext.Current.Site.Url;
            TreeNodeCollection ExpandedNode = new TreeNodeCollection();
            using (SPSite site = new SPSite(url))
            {
                SPList userList = Common.Utilities.GetSPListFromUrl(View.UserInfoListUrl);
                SPQuery query = new SPQuery();
                // The one-argument ComposeQuery filters only on the Manager field, so
                // startingNode's own row is not returned.
                query.Query = ComposeQuery(startingNode);
                SPListItemCollection ExpandedColPeople = userList.GetItems(query);
                if (ExpandedColPeople != null)
                {
                    foreach (SPListItem spItem in ExpandedColPeople)
                    {
                        if (spItem["AccountName"] != null && spItem[Constants.PropertyNamePreferredName] != null)
                        {
                            TreeNode ChildNode = ReadFields(spItem);
                            if (ChildNode != null)
                            {
                                ChildNode.PopulateOnDemand = true;
                                ExpandedNode.Add(ChildNode);
                            }
                        }
                    }
                }
            }

            return ExpandedNode;
        }

        /// <summary>
        /// Builds the bottom level of the climb from the rows of ImmediateManager and that
        /// account's reports. The manager's own row supplies NextManager through the ref and is
        /// normally left out of the result. The starting account is marked selected, and the root
        /// account is never added.
        /// </summary>
        private TreeNodeCollection GetChildNode(SPListItemCollection ColPeopleReporting, String ImmediateManager, ref String NextManager,
                                                String startingNode)
        {
            TreeNodeCollection childNodes = new TreeNodeCollection();
            TreeNode childNode = null;
            if (ColPeopleReporting != null)
            {
                foreach (SPListItem spItem in ColPeopleReporting)
                {
                    // The comparison ignores case, so account names that differ only in case count
                    // as the same person.
                    if (string.Compare(spItem["AccountName"].ToString(), ImmediateManager, true) == 0)
                    {
                        if (spItem[Constants.PropertyNameManager] != null)
                        {
                            NextManager = spItem[Constants.PropertyNameManager].ToString();
                            // The manager's row is skipped here. When its manager field is null,
                            // NextManager is set to empty and that row falls through to become a
                            // node as well.
                            continue;
                        }
                        else
                        {
                            NextManager = string.Empty;
                        }
                    }
                    childNode = ReadFields(spItem);
                    if (childNode != null)
                    {
                        childNode.PopulateOnDemand = true;
                        if (string.Compare(childNode.Value, _startingNode, true) == 0) // matches current node corresonding to which the chart has to be created.
                        {
                            childNode.Selected = true;
                        }
                        // Leaves the root account out, because Execute adds the root itself as the
                        // top node.
                        if (string.Compare(childNode.Value, _view.RootAccountName, true) != 0)
                        {
                            childNodes.Add(childNode);
                        }
                    }
                }
            }
            return childNodes;
        }      

        /// <summary>
        /// Returns null for a null item or one the qualifier rejects; otherwise returns a node
        /// whose Value is the account name and whose Text is an HTML div. The div joins the
        /// non-empty visible field values with ", ", each HTML-encoded, in
        /// DefaultSelectFieldsTreeViewListData order.
        /// </summary>
        private TreeNode ReadFields(SPListItem item)
        {
            if (item != null)
            {
                bool isOnlinePresenceRequired = false;
                // Marker placed in the text before the preferred name, or before the first name if
                // no marker is yet in place. Every occurrence is later swapped for the presence
                // icon markup.
                const string PLACEHOLDER_ONLINE_PRESENCE = "{{{{{{SpaceOnlinePresence}}}}}}";
                StringBuilder nodeText = new StringBuilder();
                TreeNode nextNode = new TreeNode();
                System.Collections.Specialized.NameValueCollection fieldValues = new System.Collections.Specialized.NameValueCollection();

                string value;
                bool firstIteration = true;

                // Hidden fields still go into fieldValues for the qualifier and the account name;
                // only visible ones reach the displayed text.
                foreach (Field field in Constants.DefaultSelectFieldsTreeViewListData)
                {
                    if (item.Fields.ContainsField(field.Name))
                    {
                        value = item[field.Name] != null ? item[field.Name].ToString() : null;
                        if (!string.IsNullOrEmpty(value))
                        {
                            fieldValues.Add(field.Name, value);
                            if (field.Visible)
                            {
                                if (!firstIteration)
                                {
                                    nodeText.Append(", ");
                                }

                                if (_view.ShowOnlinePrsnTree && field.Name.Equals(Constants.PropertyNamePreferredName, StringComparison.InvariantCultureIgnoreCase)
                                    && !string.IsNullOrEmpty(value))
                                {
                                    nodeText.Append(PLACEHOLDER_ONLINE_PRESENCE);
                                    isOnlinePresenceRequired = true;
                                }

                                else if (_view.ShowOnlinePrsnTree && !isOnlinePresenceRequired
                                        && field.Name.Equals(Constants.PropertyNameFirstName, StringComparison.InvariantCultureIgnoreCase)
                                        && !string.IsNullOrEmpty(value))
                                {
                                    nodeText.Append(PLACEHOLDER_ONLINE_PRESENCE);
                                    isOnlinePresenceRequired = true;
                                }
                                nodeText.Append(HttpUtility.HtmlEncode(value));

                                firstIteration = false;
                            }
                        }
                    }
                }

                // The qualifier sees all collected field values before any markup is built, so a
                // rejected item costs no further work.
                ProfileNode p = new ProfileNode();
                p.AccountName = fieldValues["AccountName"];
                p.Manager = fieldValues[Constants.PropertyNameManager];
                p.FieldValues = fieldValues;
                if (_qualifier != null)
                {
                    if (!_qualifier.IsNodeQualified(p))
                    {
                        return null;
                    }
                }

                // Special characters in the account name become "_" so it can be used inside
                // element ids.
                string nodeId = Utilities.ReplaceSpecialCharacters(fieldValues["AccountName"], "_");
                if (_view.ShowOnlinePrsnTree)
                {
                    string workEmail = fieldValues[Constants.PropertyNameWorkEmail];
                    // The e-mail is attribute-encoded for the sip and id attributes and also
                    // script-string-encoded for the onload call argument, since it appears in both
                    // contexts.
                    string workEmailAttribute = HttpUtility.HtmlAttributeEncode(workEmail);
                    string workEmailScript = HttpUtility.HtmlAttributeEncode(
                        Microsoft.SharePoint.Utilities.SPHttpUtility.EcmaScriptStringLiteralEncode(workEmail));
                    StringBuilder sb = new StringBuilder();
                    sb.Append("<SPAN id=\"tree_").Append(nodeId).Append("_imSpan\" style=\"width:16px; align:left; \">").Append(
                            @"<img border=""0"" height=12 width=12 src=""/_layouts/images/imnhdr.gif"" sip="""+workEmailAttribute+
                            @""" onload=""IMNRC_Custom('"
                                 + workEmailScript
                                 + @"')"" name=""imnmark"" ShowOfflinePawn=1 id=""tree_").Append(
                                 workEmailAttribute).Append(@"_im,type=smtp""></SPAN>");

                    nodeText = nodeText.Replace(PLACEHOLDER_ONLINE_PRESENCE, sb.ToString());
                }

                string unique_id = String.IsNullOrEmpty(_baseUniqueLevelId) ? string.Empty : _baseUniqueLevelId;
                string cssClassNameSelected;
                string treenodeid = "tree_" + nodeId + "_node_" + unique_id;
                // This comparison is case-sensitive, unlike the account checks elsewhere. The
                // matching node gets the selected CSS classes and its div id is kept in
                // _selectedNodeId.
                if (!string.IsNullOrEmpty(_view.OrgChartTypeValue) && _view.OrgChartTypeValue.Equals(fieldValues["AccountName"]))
                {
                    cssClassNameSelected = "cc-oc-selectedTreeNode ms-HoverCellActive ms-SpLinkButtonActive";
                    _selectedNodeId = treenodeid;
                }
                else
                {
                    cssClassNameSelected = "";
                }
                // The node's click callback carries a CreateDiagram operation for this account.
                OperationParser parser = new OperationParser(CallbackOperation.CreateDiagram, "1", fieldValues["AccountName"]);


                // The operation text replaces the placeholder in _nodeCallbackScript, with each
                // backslash turned into four. Then single quotes are escaped and the result is
                // attribute-encoded, because it ends up as a quoted argument inside the onclick
                // attribute.
                string nodeCallBackScript = HttpUtility.HtmlAttributeEncode(_nodeCallbackScript.Replace("{{{{{{1}}}}}}", parser.ToString().Replace("\\", @"\\\\")).Replace("'", @"\'"));
                nextNode.Text = @"<div id=""" + treenodeid + @""" class=""" + cssClassNameSelected + @""" onclick=""javascript:selectNode('" + treenodeid + "','" + _selectedNodeHiddenTextBoxId + "','" + nodeCallBackScript + @"');"">" + nodeText + "</div>";

                nextNode.Value = fieldValues["AccountName"];
                // The tree's own link does nothing; navigation is handled by the div's onclick
                // handler.
                nextNode.NavigateUrl = "javascript:void(0)";
                return nextNode;
            }
            return null;
        }

        /// <summary>
        /// Builds one level of the climb from the rows of ImmediateManager's new value and that
        /// account's reports. The BranchDownManager node wraps ChildNodes, and the other reports
        /// become collapsed siblings. The ImmediateManager row only moves NextManager up and is
        /// never returned as a node.
        /// </summary>
        private TreeNodeCollection GetParentNodeWithChildNode(SPListItemCollection ColPeopleManagers, String BranchDownManager, TreeNodeCollection ChildNodes,
                                                              ref String ImmediateManager, ref String NextManager)
        {
            TreeNodeCollection childNodes = new TreeNodeCollection();
            TreeNode childNode = null;
            // Moves the caller's _manager up one level before the rows are read.
            ImmediateManager = NextManager;
            if (ColPeopleManagers != null)
            {
                foreach (SPListItem spItem in ColPeopleManagers)
                {
                    string peopleAccountName = spItem["AccountName"].ToString();
                    if (string.Compare(peopleAccountName, BranchDownManager, true) == 0)  // manager has been found.
                    {
                        // Set up his all childern of Immediate manager.
                        childNode = ReadFields(spItem);
                        if (childNode != null)
                        {
                            foreach (TreeNode collectionItem in ChildNodes)
                            {
                                childNode.ChildNodes.Add(collectionItem);
                            }
                            // A branch node that received no children can still be expanded on
                            // demand.
                            if (childNode.ChildNodes.Count == 0)
                            {
                                childNode.PopulateOnDemand = true;
                            }
                            childNodes.Add(childNode);
                        }
                    }
                    else
                    {
                        if (string.Compare(peopleAccountName, ImmediateManager, true) != 0)
                        {
                            childNode = ReadFields(spItem);
                            if (childNode != null)
                            {
                                childNode.PopulateOnDemand = true;
                                childNodes.Add(childNode);
                            }
                        }
                    }                    
                    // If the ImmediateManager row is missing, NextManager keeps its value, so the
                    // next pass re-meets the same manager.
                    if (string.Compare(peopleAccountName, ImmediateManager, true) == 0)  // manager has been found.
                    {
                        if (spItem[Constants.PropertyNameManager] != null)
                        {
                            NextManager = spItem[Constants.PropertyNameManager].ToString();
                        }
                        else
                        {
                            NextManager = string.Empty;
                        }
                    }
                }
            }

            return childNodes;
        }

        /// <summary>
        /// Returns the manager field of the first row only, or an empty string when there are no
        /// rows or the field is null.
        /// </summary>
        private static string GetManager(SPListItemCollection colPeopleReporting)
        {
            string manager = String.Empty;
            if (colPeopleReporting != null &&
                colPeopleReporting.Count > 0 &&
                colPeopleReporting[0][Constants.PropertyNameManager] != null)
            {
                manager = colPeopleReporting[0][Constants.PropertyNameManager].ToString();
            }
            return manager;
        }
        #endregion

        #region Private Helper Method
        /// <summary>
        /// Returns only a Where clause matching rows managed by managerToCompare or whose
        /// AccountName is AccountNameToCompare.
        /// </summary>
        private String ComposeQuery(String managerToCompare, String AccountNameToCompare)
        {          

            String whereText = ComposeWherePredicate(managerToCompare, AccountNameToCompare);

            return whereText;
        }

        /// <summary>
        /// Concatenates field references, a Manager-only Where clause and an OrderBy into one query
        /// string; ConstructExpandedNode assigns the whole string to SPQuery.Query.
        /// </summary>
        private String ComposeQuery(String AccountNameToCompare)
        {
            StringBuilder query = new StringBuilder();
            query.Append(ComposeSelectPredicate(null, Constants.DefaultSelectFieldsTreeView)).Append(ComposeWherePredicate(AccountNameToCompare)).Append(
            ComposeOrderByCamlPredicate("LastName", Constants.PropertyNameFirstName));

            return query.ToString();
        }

        /// <summary>
        /// Emits one FieldRef per field, selectFields first then defaultFields; the result is an
        /// empty string when both are null or empty.
        /// </summary>
        private String ComposeSelectPredicate(FieldCollection selectFields, FieldCollection defaultFields)
        {
            StringBuilder sb = new StringBuilder();

            if (selectFields != null && selectFields.Count > 0)
            {
                foreach (Field field in selectFields)
                {
                    sb.Append(String.Format("<FieldRef Name='{0}'/>", field.Name));
                }
            }

            if (defaultFields != null && defaultFields.Count > 0)
            {
                foreach (Field field in defaultFields)
                {
                    sb.Append(String.Format("<FieldRef Name='{0}'/>", field.Name));
                }
            }

            return sb.ToString();
        }

        private String ComposeWherePredicate(String managerToCompare, String accountNameToCompare)
        {
            string where = @" <Where>
                                      <Or>
                                         <Eq>
                                           <FieldRef Name='{0}' />
                                           <Value Type='Text'>{1}</Value>
                                         </Eq>
                                         <Eq>
                                           <FieldRef Name='{2}' />
                                           <Value Type='Text'>{3}</Value>
                                         </Eq>
                                      </Or>
                                   </Where>";
            // Placeholders {0} and {2} are field names and {1} and {3} are values, so the clause
            // reads Manager = managerToCompare OR AccountName = accountNameToCompare.
            string whereText = String.Format(where, Constants.PropertyNameManager, managerToCompare, "AccountName", accountNameToCompare);
            return whereText;
        }
        private String ComposeWherePredicate(String accountNameToCompare)
        {
            string where = @" <Where>
                                        <Eq>
                                          <FieldRef Name='{0}' />
                                          <Value Type='Text'>{1}</Value>
                                        </Eq>
                                    </Where> ";
            // Despite the parameter name, the value is matched against the Manager field, so the
            // clause finds that account's direct reports.
            string whereText = String.Format(where, Constants.PropertyNameManager, accountNameToCompare);
            return whereText;
        }

        private String ComposeRootNodeQuery()
        {
            string where = @" <Where>
                                        <Eq>
                                          <FieldRef Name='{0}' />
                                          <Value Type='Text'>{1}</Value>
                                        </Eq>
                                    </Where> ";
            // Matches the configured root account by AccountName; Execute reads the first result
            // as the root node.
            string whereText = String.Format(where, "AccountName", _view.RootAccountName);
            return whereText;
        }


        /// <summary>
        /// Compose the string for order by cajq predicate.
        /// </summary>
        /// <param name="field1"></param>
        /// <param name="field2"></param>
        /// <returns></returns>
        protected String ComposeOrderByCamlPredicate(String field1, String field2)
        {
            // Both fields empty yields null rather than an empty OrderBy element; an empty field
            // is just left out. For example, ("LastName", "FirstName") gives an OrderBy element
            // holding two FieldRefs in that order.
            if (String.IsNullOrEmpty(field1) && String.IsNullOrEmpty(field2))
            {
                return null;
            }

            StringBuilder razor = new StringBuilder();
            razor.Append("<OrderBy>");

            if (!String.IsNullOrEmpty(field1))
            {
                razor.Append("<FieldRef Name=\"").Append(field1).Append("\" />");
            }

            if (!String.IsNullOrEmpty(field2))
            {
                razor.Append("<FieldRef Name=\"").Append(field2).Append("\" />");
            }

            razor.Append("</OrderBy>");

            return razor.ToString();
        }
        #endregion

    }
}
