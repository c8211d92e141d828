/*
 * Builds an organization tree in memory from one shared DataTable of user profiles. Each node
 * finds its own row by GUID and copies its profile properties. It then finds its direct reports by
 * matching the Manager column against its own account name, and builds them recursively as child
 * nodes. Every child carries the chain of its ancestors' GUIDs, so a manager loop raises an
 * exception instead of recursing forever. Static helpers check SharePoint group and site-admin
 * membership and read or update the hidden-user list.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Data;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using System.Xml.Serialization;
using OrgChart_DAL;
using System.Web.Management;
using Microsoft.SharePoint.WebControls;

namespace OrgChart_BOL
{
    [Serializable]
    public class EmployeeNode
    {
        // employee fields.
        private string _strUserGuid = "";
        /// <summary>
        /// Filled from the AccountName column in FillNode, and used as the key that FillChildren
        /// matches against other rows' Manager column; it stays "" when no profile row matches this
        /// node's GUID.
        /// </summary>
        private string _strAccountName = "";
        private string _strMySiteURL = "";
        /// <summary>
        /// Set from the hide-user column of this node's row; any value that does not parse as a
        /// boolean leaves it false.
        /// </summary>
        private bool _bHideUser = false;

        /// <summary>
        /// Stays null when the node has no kept direct reports; FillChildren never stores an empty
        /// array here.
        /// </summary>
        EmployeeNode[] _Children = null;

        /// <summary>
        /// The default of true is overwritten in FillNode by comparing the node's level with the
        /// requested tree depth.
        /// </summary>
        private bool _bExpanded = true;
        private int _iLevel = 1;
        /// <summary>
        /// This node's GUID followed by its ancestors' GUIDs, nearest first, joined by commas; for
        /// a root R with child A and grandchild B, B holds "B,A,R".
        /// </summary>
        private string _strAncestorTree = "";
        private int _iNodeExpansionLimit = 2;  // so that the tree is not expanded too far 
        /// <summary>
        /// Maps profile field names to their string values for this employee; created empty by both
        /// constructors before FillNode runs.
        /// </summary>
        private Dictionary<string, string> _propertyValues;

        public string UserGuid
        {
            get { return _strUserGuid; }
        }

        public string MySiteURL
        {
            get { return _strMySiteURL; }
        }

        public bool HideUser
        {
            get { return _bHideUser; }
        }
        
        public EmployeeNode[] Children
        {
            get { return _Children; }
        }
        
        public bool Expanded
        {
            get { return _bExpanded; }
            set { _bExpanded = value; }
        }

        public int Level
        {
            get { return _iLevel; }
        }

        /// <summary>
        /// This is the string containing the GUIDs delimited by ','
        /// </summary>
        public string AncestorTree
        {
            get { return _strAncestorTree; }
        }
        
        public int NodeExpansionLimit
        {
            get { return _iNodeExpansionLimit; }
            set { _iNodeExpansionLimit = value; }
        }

        public Dictionary<string, string> PropertyValues
        {
            get
            {
                return _propertyValues;
            }
            set
            {
                _propertyValues = value;
            }
        }

        /// <summary>
        /// Employee Node
        /// </summary>
        /// <param name="strUserGuid"></param>
        /// <param name="iLevel"></param>
        /// <param name="dtblUserProfiles"></param>
        /// <param name="bSameDepartment"></param>
        /// <param name="strDeepartmentName"></param>
        /// <param name="iTreeDepth"></param>
        /// <param name="userProfileItems"></param>
        public EmployeeNode(string strUserGuid, int iLevel,
            ref DataTable dtblUserProfiles,
            bool bSameDepartment, string strDeepartmentName,
            int iTreeDepth, FieldCollection userProfileItems)
        {
            // Root constructor: its ancestor chain is only its own GUID, so no loop check is
            // needed, and the whole subtree below it is built before the constructor returns.
            _strUserGuid = strUserGuid;
            _iLevel = iLevel;
            _strAncestorTree = _strUserGuid;

            _propertyValues = new Dictionary<string, string>();

            FillNode(iLevel, ref dtblUserProfiles,
                bSameDepartment, strDeepartmentName,
                iTreeDepth, userProfileItems);
        }

        /// <summary>
        /// Employee Node
        /// </summary>
        /// <param name="strUserGuid"></param>
        /// <param name="iLevel"></param>
        /// <param name="strAncestorTree"></param>
        /// <param name="dtblUserProfiles"></param>
        /// <param name="bSameDepartment"></param>
        /// <param name="strDeepartmentName"></param>
        /// <param name="iTreeDepth"></param>
        /// <param name="userProfileItems"></param>
        private EmployeeNode(string strUserGuid, int iLevel, string strAncestorTree,
            ref DataTable dtblUserProfiles,
            bool bSameDepartment, string strDeepartmentName,
            int iTreeDepth, FieldCollection userProfileItems)
        {
            // If the ancestor tree is not null/empty, that must mean we're creating a child node.
            // Check for recursive reference.
            if (!string.IsNullOrEmpty(strAncestorTree))
            {
                // Commas are added at both ends so that only whole GUIDs match; without them a
                // GUID that is a substring of another one in the chain would be reported as a
                // loop.
                string tempTree = "," + strAncestorTree + ",";
                if (tempTree.Contains("," + strUserGuid + ","))
                {
                    // Raised when this GUID already appears among its ancestors, for example when
                    // A manages B and B is listed as A's manager; this stops endless recursion.
                    throw new RecursiveManagerReferenceException();
                }
            }

            _strUserGuid = strUserGuid;
            _iLevel = iLevel;
            // The new GUID is put in front, so the chain runs from this node up to the root.
            _strAncestorTree = _strUserGuid + "," + strAncestorTree;

            _propertyValues = new Dictionary<string, string>();

            FillNode(iLevel, ref dtblUserProfiles,
                bSameDepartment, strDeepartmentName,
                iTreeDepth, userProfileItems);
       }

        private void FillNode(int iLevel, ref DataTable dtblUserProfiles,
            bool bSameDepartment, string strDeepartmentName,
            int iTreeDepth, FieldCollection userProfileItems)
        {
            // Gets a table holding the rows whose GUID column matches this node; the method
            // returns null when the shared table is empty, and both null and zero rows skip all
            // filling below.
            DataTable dtblUser = GetUserProfile(_strUserGuid, ref dtblUserProfiles);
            // Nothing is filled when no row matches this GUID.
            if (!(dtblUser == null ||
                dtblUser.Rows == null || dtblUser.Rows.Count <= 0))
            {
                // Account Name is used later on, so store it in a global.
                _strAccountName = dtblUser.Rows[0]["AccountName"].ToString();

                // Fields from the caller's collection are copied first, and only when the profile
                // table has a column of that name.
                if (userProfileItems != null)
                {

                    foreach (Field field in userProfileItems)
                    {
                        if (dtblUser.Columns.Contains(field.Name))
                        {
                            // ToString turns a DBNull cell into an empty string, so missing values
                            // end up as "".
                            _propertyValues.Add(field.Name, dtblUser.Rows[0][field.Name].ToString());
                        }
                    }
                }

                // Each fixed property is added only if the field collection did not already add
                // it, because Dictionary.Add throws on a duplicate key.
                if (dtblUser.Columns.Contains(OrgChart_DAL.Constants.ProfilePropertiesConstants.PictureUrl)
                    && !_propertyValues.ContainsKey(OrgChart_DAL.Constants.ProfilePropertiesConstants.PictureUrl))
                {
                    _propertyValues.Add(OrgChart_DAL.Constants.ProfilePropertiesConstants.PictureUrl,
                        dtblUser.Rows[0][OrgChart_DAL.Constants.ProfilePropertiesConstants.PictureUrl].ToString());
                }

                if (dtblUser.Columns.Contains(OrgChart_DAL.Constants.ProfilePropertiesConstants.PreferredName)
                    && !_propertyValues.ContainsKey(OrgChart_DAL.Constants.ProfilePropertiesConstants.PreferredName))
                {
                    _propertyValues.Add(OrgChart_DAL.Constants.ProfilePropertiesConstants.PreferredName,
                        dtblUser.Rows[0][OrgChart_DAL.Constants.ProfilePropertiesConstants.PreferredName].ToString());
                }

                if (dtblUser.Columns.Contains(OrgChart_DAL.Constants.ProfilePropertiesConstants.AccountName)
                    && !_propertyValues.ContainsKey(OrgChart_DAL.Constants.ProfilePropertiesConstants.AccountName))
                {
                    _propertyValues.Add(OrgChart_DAL.Constants.ProfilePropertiesConstants.AccountName,
                        dtblUser.Rows[0][OrgChart_DAL.Constants.ProfilePropertiesConstants.AccountName].ToString());
                }

                if (dtblUser.Columns.Contains(OrgChart_DAL.Constants.ProfilePropertiesConstants.Department)
                    && !_propertyValues.ContainsKey(OrgChart_DAL.Constants.ProfilePropertiesConstants.Department))
                {
                    _propertyValues.Add(OrgChart_DAL.Constants.ProfilePropertiesConstants.Department,
                        dtblUser.Rows[0][OrgChart_DAL.Constants.ProfilePropertiesConstants.Department].ToString());
                }

                if (dtblUser.Columns.Contains(OrgChart_DAL.Constants.ProfilePropertiesConstants.FirstName)
                    && !_propertyValues.ContainsKey(OrgChart_DAL.Constants.ProfilePropertiesConstants.FirstName))
                {
                    _propertyValues.Add(OrgChart_DAL.Constants.ProfilePropertiesConstants.FirstName,
                        dtblUser.Rows[0][OrgChart_DAL.Constants.ProfilePropertiesConstants.FirstName].ToString());
                }

                if (dtblUser.Columns.Contains(OrgChart_DAL.Constants.ProfilePropertiesConstants.LastName)
                    && !_propertyValues.ContainsKey(OrgChart_DAL.Constants.ProfilePropertiesConstants.LastName))
                {
                    _propertyValues.Add(OrgChart_DAL.Constants.ProfilePropertiesConstants.LastName,
                        dtblUser.Rows[0][OrgChart_DAL.Constants.ProfilePropertiesConstants.LastName].ToString());
                }

                if (dtblUser.Columns.Contains(OrgChart_DAL.Constants.ProfilePropertiesConstants.UserName)
                    && !_propertyValues.ContainsKey(OrgChart_DAL.Constants.ProfilePropertiesConstants.UserName))
                {
                    _propertyValues.Add(OrgChart_DAL.Constants.ProfilePropertiesConstants.UserName,
                        dtblUser.Rows[0][OrgChart_DAL.Constants.ProfilePropertiesConstants.UserName].ToString());
                }

                if (dtblUser.Columns.Contains(OrgChart_DAL.Constants.ProfilePropertiesConstants.WorkEmail)
                    && !_propertyValues.ContainsKey(OrgChart_DAL.Constants.ProfilePropertiesConstants.WorkEmail))
                {
                    _propertyValues.Add(OrgChart_DAL.Constants.ProfilePropertiesConstants.WorkEmail,
                        dtblUser.Rows[0][OrgChart_DAL.Constants.ProfilePropertiesConstants.WorkEmail].ToString());
                }

                if (dtblUser.Columns.Contains(OrgChart_DAL.Constants.ProfilePropertiesConstants.Path)
                    && !_propertyValues.ContainsKey(OrgChart_DAL.Constants.ProfilePropertiesConstants.Path))
                {
                    _propertyValues.Add(OrgChart_DAL.Constants.ProfilePropertiesConstants.Path,
                        dtblUser.Rows[0][OrgChart_DAL.Constants.ProfilePropertiesConstants.Path].ToString());
                }

                // Adds "" for any required key still missing, so readers of PropertyValues can
                // index those keys without a lookup check.
                FillDefaultPropertyValues();

                // Boolean.TryParse accepts "True" or "true"; anything else, including an empty
                // cell, gives false.
                if (!Boolean.TryParse(dtblUser.Rows[0][OrgChart_DAL.Constants.RemoteMethodConstants.HideUserPropertyName].ToString(),
                        out _bHideUser))
                {
                    _bHideUser = false;
                }

                // With a tree depth of 2, nodes on levels 1 and 2 start expanded and level 3 and
                // deeper start collapsed; the children are still built either way.
                _bExpanded = (iLevel > iTreeDepth) ? false : true;

                // Recursion happens here: children are built one level deeper against the same
                // shared table, and the department settings are passed through unchanged.
                _Children = FillChildren(iLevel + 1, ref dtblUserProfiles,
                    bSameDepartment, strDeepartmentName,
                    iTreeDepth, userProfileItems);
            }
        }

        /// <summary>
        /// Set the default values if they are not already provided.
        /// </summary>
        private void FillDefaultPropertyValues()
        {
            // First and Last Name are required and are expected that they will be specified
            // either through the Import Profile file, or through Profile Properties on My Site.
            if (!_propertyValues.ContainsKey(OrgChart_DAL.Constants.ProfilePropertiesConstants.FirstName))
            {
                _propertyValues.Add(OrgChart_DAL.Constants.ProfilePropertiesConstants.FirstName, string.Empty);
            }

            if (!_propertyValues.ContainsKey(OrgChart_DAL.Constants.ProfilePropertiesConstants.LastName))
            {
                _propertyValues.Add(OrgChart_DAL.Constants.ProfilePropertiesConstants.LastName, string.Empty);
            }

            if (!_propertyValues.ContainsKey(OrgChart_DAL.Constants.ProfilePropertiesConstants.AccountName))
            {
                _propertyValues.Add(OrgChart_DAL.Constants.ProfilePropertiesConstants.AccountName, string.Empty);
            }

            if (!_propertyValues.ContainsKey(OrgChart_DAL.Constants.ProfilePropertiesConstants.PictureUrl))
            {
                _propertyValues.Add(OrgChart_DAL.Constants.ProfilePropertiesConstants.PictureUrl, string.Empty);
            }

            if (!_propertyValues.ContainsKey(OrgChart_DAL.Constants.ProfilePropertiesConstants.UserName))
            {
                _propertyValues.Add(OrgChart_DAL.Constants.ProfilePropertiesConstants.UserName, string.Empty);
            }

            // Can be empty, but mandatory as it is a part of name constructor
            if (!_propertyValues.ContainsKey(OrgChart_DAL.Constants.ProfilePropertiesConstants.WorkEmail))
            {
                _propertyValues.Add(OrgChart_DAL.Constants.ProfilePropertiesConstants.WorkEmail, string.Empty);
            }

            if (!_propertyValues.ContainsKey(OrgChart_DAL.Constants.ProfilePropertiesConstants.Path))
            {
                _propertyValues.Add(OrgChart_DAL.Constants.ProfilePropertiesConstants.Path, string.Empty);
            }
        }

        private EmployeeNode[] FillChildren(int iChildrenLevel, ref DataTable dtblUserProfiles,
            bool bSameDepartment, string strDeepartmentName,
            int iTreeDepth, FieldCollection userProfileItems)
        {
            Employee employee = new Employee();
            // Direct reports are the rows whose Manager value equals this node's account name, not
            // its GUID.
            DataTable dtblChildren = GetChildren(_strAccountName, ref dtblUserProfiles,
                bSameDepartment, strDeepartmentName);
            if ((dtblChildren != null) && (dtblChildren.Rows.Count > 0))
            {
                // Sized for every direct report; the array shrinks below when same-department
                // filtering drops one.
                EmployeeNode[] childrenEmployeeNodes = new EmployeeNode[dtblChildren.Rows.Count];
                int iEmployeeNodesIndex = 0;
                foreach (DataRow row in dtblChildren.Rows)
                {
                    string strUserGuid = row["UserProfile_GUID"].ToString();
                    // The child node, with its whole subtree, is built before the department test
                    // decides whether to keep it; a manager loop throws from inside this call.
                    EmployeeNode node = new EmployeeNode(strUserGuid, iChildrenLevel, _strAncestorTree,
                                                ref dtblUserProfiles,
                                                bSameDepartment, strDeepartmentName,
                                                iTreeDepth, userProfileItems);

                    // Department mode keeps a child that is in the department, or one that has
                    // someone in the department somewhere below it, so the chain from the top down
                    // to each matching employee stays connected.
                    if (bSameDepartment == true)
                    {
                        // We need to make sure that the same department chain
                        // goes from the top to bottom, so we have to do this.
                        if (row["Department"].ToString()
                            == strDeepartmentName)
                        {
                            // if this node is the same department, add it to the children array.
                            childrenEmployeeNodes[iEmployeeNodesIndex++] = node;
                        
                        }
                        else
                        {
                            // If this manager has descandants in this department
                            if (HasSameDepartmentChildren(row["AccountName"].ToString(),
                                   ref dtblUserProfiles, strDeepartmentName))
                            {
                                // Kept outside the department because it leads down to employees
                                // who are in it.
                                childrenEmployeeNodes[iEmployeeNodesIndex++] = node;
                            }
                            else
                            {
                                // Drops one slot for the rejected child; with three reports where
                                // the middle one is rejected, the first goes to index 0, the array
                                // shrinks to 2, and the third goes to index 1.
                                Array.Resize<EmployeeNode>(ref childrenEmployeeNodes,
                                    childrenEmployeeNodes.Length - 1);
                                if (childrenEmployeeNodes.Length == 0)
                                {
                                    // Only reached after every row was rejected, so a node with no
                                    // kept children gets null, matching the no-children case.
                                    childrenEmployeeNodes = null;
                                }
                            }
                        }
                    }
                    else
                    {
                        // This is not a same department tree, so add it.
                        childrenEmployeeNodes[iEmployeeNodesIndex++] = node;
                    }
                }

                return childrenEmployeeNodes;
            }

            return null; // If there is no children.
        }

        private DataTable GetChildren(string strParentAccountName, 
            ref DataTable dtblUserProfiles,
            bool bSameDepartment, string strDeepartmentName)
        {
            DataTable dtblTempUserProfiles = dtblUserProfiles;
            
            DataView dv = new DataView(dtblTempUserProfiles);

            // The account name passes through Utils.EncodeRowFilterValue before it is placed
            // inside quotes in the RowFilter expression.
            string filter = "Manager = '" + Utils.EncodeRowFilterValue(strParentAccountName, false) + "'";

            dv.RowFilter = filter;

            // ToTable copies the matching rows into a new table, so the shared table itself is
            // never filtered or changed.
            DataTable result = dv.ToTable();
            return result;
        }

        /// <summary>
        /// This is searching deep to see if this node has any
        /// children in this same department.
        /// </summary>
        /// <param name="strParentAccountName"></param>
        /// <param name="dtblUserProfiles"></param>
        /// <param name="strDepartmentName"></param>
        /// <returns></returns>
        private bool HasSameDepartmentChildren(string strParentAccountName, 
            ref DataTable dtblUserProfiles, string strDepartmentName)
        {
            DataTable dtblTempUserProfiles = dtblUserProfiles;

            DataView dv = new DataView(dtblTempUserProfiles);
            // First asks whether any direct report is both managed by this account and in the
            // department.
            string filter = "Manager = '" + Utils.EncodeRowFilterValue(strParentAccountName, false) + "' AND Department = '"
                + Utils.EncodeRowFilterValue(strDepartmentName, false) + "'";

            dv.RowFilter = filter;
            if (dv != null && dv.Count > 0)
            {
                return true;
            }
            else
            {
                // The same view is reused with only the manager condition, to walk every direct
                // report regardless of department.
                dv.RowFilter = "Manager = '" + Utils.EncodeRowFilterValue(strParentAccountName, false) + "'";

                // This means that there are no direct reports in this 
                // department, but we need to go deeper for this department one more level.
                foreach (DataRowView drowView in dv)
                {
                    // Recurses down each reporting chain until it finds a department match or runs
                    // out of reports, so a match several levels down still counts.
                    if (HasSameDepartmentChildren(drowView["AccountName"].ToString(),
                       ref dtblUserProfiles, strDepartmentName))
                    {
                        return true;
                    }
                }

                return false;
            }

        }


        /// <summary>
        /// Returns null for a missing or empty shared table; otherwise it returns a new table that
        /// may hold zero rows when the GUID is not found.
        /// </summary>
        private DataTable GetUserProfile(string strUserGuid, 
            ref DataTable dtblUserProfiles)
        {
            // If there are no user profiles in the user list, then we won't be able
            // to find the user's profile.
            if (dtblUserProfiles == null || dtblUserProfiles.Rows == null
                        || dtblUserProfiles.Rows.Count == 0)
            {
                return null;
            }

            DataTable dtblTempUserProfiles = dtblUserProfiles;
            DataView dv = new DataView(dtblTempUserProfiles);
            // Filters on the UserProfile_GUID column, so a caller's GUID string must match the
            // stored text exactly.
            dv.RowFilter = "UserProfile_GUID = '" + Utils.EncodeRowFilterValue(strUserGuid, false) + "'";
            DataTable result = dv.ToTable();
            return result;
        }

        /// <summary>
        /// Check if the specified user belongs to a specfied group.
        /// </summary>
        /// <param name="strUrl"></param>
        /// <param name="strAccountName"></param>
        /// <param name="strGroupName"></param>
        /// <returns></returns>
        public static bool IsCurrentUserInGroup(string strUrl, string strAccountName,
            string strGroupName)
        {
            // Validation check
            if (string.IsNullOrEmpty(strGroupName))
            {
                // An empty or null group name gives false without opening the site.
                return false;
            }
            else
            {
                // Access the site as an admin.
                bool bIsFound = false;

                Impersonation impersonator = new Impersonation();
                SPSecurity.CodeToRunElevated elevatedAction = null;

                try
                {
                    if (elevatedAction == null)
                    {
                        elevatedAction = delegate
                        {
                            // The site and web are opened inside the elevated delegate and
                            // disposed there by the using blocks.
                            using (SPSite site = new SPSite(strUrl))
                            {
                                using (SPWeb web = site.OpenWeb())
                                {
                                    // Looks the user up by account name among all users of the web
                                    // at the given URL.
                                    SPUser user = web.AllUsers[strAccountName];

                                    // If the user exists.
                                    if (user != null && user.Groups != null)
                                    {
                                        foreach (SPGroup group in user.Groups)
                                        {
                                            // Group names are compared case-insensitively by
                                            // lowering both sides.
                                            if (group.Name.ToLower() == strGroupName.ToLower())
                                            {
                                                bIsFound = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        };
                    }

                    // The delegate runs under SharePoint's elevated account, and it writes its
                    // result into the captured bIsFound variable.
                    SPSecurity.RunWithElevatedPrivileges(elevatedAction);
                }
                catch (Exception elevatedException)
                {
                    // Any failure is logged and swallowed, and the method returns whatever
                    // bIsFound held at that point, which is false unless a match was already
                    // found.
                    Logger.Instance.LogComment(elevatedException.ToString());
                }

                return bIsFound;
            }
        }

        /// <summary>
        /// Check if the current user is a part of an site administrator group.
        /// </summary>
        public static bool IsAdministrator
        {
            get
            {
                // no need to elevate as we need the access of the current user.
                SPWeb web = SPControl.GetContextWeb(HttpContext.Current);
                // Reads the context web of the current HTTP request without elevation, so the
                // answer reflects the rights of the signed-in user; it needs a live SharePoint
                // request context.
                return (web.UserIsWebAdmin);
            }
        }

        /// <summary>
        /// Get the comma saparated list of hidden users.
        /// </summary>
        /// <returns></returns>
        public static string GetHiddenUsers(string strHiddenUserListName)
        {
            // Returns an empty string when the list yields no items or returns null.
            SPListItemCollection splic = Employee.GetHiddenUserList(strHiddenUserListName);

            if (splic == null || splic.Count == 0)
            {
                return string.Empty;
            }
            else
            {
                string strHiddenUserGuids = string.Empty;
                foreach (SPListItem spli in splic)
                {
                    // start not delimiting, so we don't have to delete 
                    // only the last comma.
                    if (string.IsNullOrEmpty(strHiddenUserGuids))
                    {
                        // The first value is stored without a comma, and later values are prefixed
                        // with one; items "a" and "b" give "a,b".
                        strHiddenUserGuids = spli["AccountName"].ToString();
                    }
                    else
                    {
                        strHiddenUserGuids = strHiddenUserGuids + ","
                            + spli["AccountName"].ToString();
                    }
                }

                return strHiddenUserGuids;
            }
        }

        public static void UpdateHiddenUsers(string strHideUsers, string strUnhideUsers,
            string strHiddenUserListName)
        {
            // Hands the hide and unhide values and the list name straight to
            // Employee.UpdateHiddenUsers.
            Employee.UpdateHiddenUsers(strHideUsers, strUnhideUsers, strHiddenUserListName);
        }
    }
}
