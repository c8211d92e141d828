/*
 * Builds an organization chart by loading user rows into a DataTable, removing or flagging hidden
 * users, choosing the root rows for the chart type, and wrapping each root row in an EmployeeNode
 * that builds its own subtree from a shared table. User rows come from either the user profile
 * service or a user information list, depending on the view's data source. The GetChart factories
 * can keep built charts in the ASP.NET runtime cache. Each cache key joins a prefix, the web part
 * id and the view id, and each entry has an absolute expiry. The constructors must fill
 * _dtblUserProfiles before BuildChartHierarchy runs, and GetRootNodes must run before any node is
 * created, because the department path sets tableDeptAllNodes, which the nodes then read. A
 * separate static method turns the stored license state into a ProductStatusInfo with an error
 * flag and a localized message.
 */
using System;
using System.Data;
using Microsoft.SharePoint;
using OrgChart_DAL.Enumeration;
using OrgChart_DAL.Constants;
using System.Collections.Generic;
using Microsoft.SharePoint.Administration;
using SyviTra;
using SyviTra.Common;
using Microsoft.Office.Server;
using Microsoft.Office.Server.UserProfiles;
using Microsoft.SharePoint.Utilities;
using System.IO;
using OrgChart_DAL;
using System.Web.Caching;
using System.Web;

namespace OrgChart_BOL
{
   /// <summary>
   /// GetChart stores instances of this class in HttpRuntime.Cache and returns the same object to
   /// later callers, so one instance can be shared across requests.
   /// </summary>
   [Serializable]  
   public class Chart
   {
       /// <summary>
       /// Null when no profile rows were loaded or GetRootNodes returned null; otherwise holds one
       /// node per root row, in the order of the root table.
       /// </summary>
       public EmployeeNode[] RootNodes
       {
           get { return _RootNodes; }
       }
       /// <summary>
       /// The copied and filtered user table behind the chart; null when the data source returned
       /// nothing.
       /// </summary>
       public System.Data.DataTable UserProfilesTable
       {
           get { return _dtblUserProfiles; }
       }
       public View ChartView
       {
           get { return _ChartView; }
           // The setter rebuilds RootNodes at once from the table that is already loaded, without
           // reloading data. A view with a different data source or department value is therefore
           // applied to rows fetched for the earlier view.
           set { _ChartView = value; BuildChartHierarchy(); }
       }
       public int NodeExpansionLimit
       {
           get { return _iNodeExpansionLimit; }
           // Defaults to 2 through the field initializer below; the setter only stores the value.
           set { _iNodeExpansionLimit = value ; }
       }

       /// <summary>
       /// The hidden-user list name passed to the constructor; it drives hidden-user removal or
       /// flagging.
       /// </summary>
       public string HiddenUserListName { get { return _strHiddenUserListName; } }
       private int _iNodeExpansionLimit = 2;

       /// <summary>
       /// Returns a cached chart or builds a new one. With caching off, every call builds a new
       /// chart. When only default views may be cached, non-default views are built fresh on every
       /// call. Otherwise, default views use the StrCacheDefaultView prefix and every other view
       /// uses StrCacheAllViews. For example, web part "wp1" and view id 3 give the key
       /// "&lt;prefix&gt;_wp1_3". Entries expire ConvertCacheUnitToHours(CacheTimeUnit) hours after
       /// insertion, and TimeSpan.Zero turns sliding expiry off.
       /// </summary>
       public static Chart GetChart(View ChartView, string strHiddenUserListName, string StrWpId, CacheConfiguration cacheConfig, string strContextSiteUrl)
       {
           Chart _Chart;
           try
           {
               if (cacheConfig.IsCachingRequired)
               {
                   if (cacheConfig.IsCacheOnlyDefaultView)
                   { 
                       #region ChartView<Default View>
                       if (ChartView.DefaultView)
                       {
                           if (System.Web.HttpRuntime.Cache[OrgChart_DAL.Constants.ChartCacheVariables.StrCacheDefaultView + "_" + StrWpId + "_" + ChartView.ViewId.ToString()] != null)
                           {
                               _Chart = (Chart)System.Web.HttpRuntime.Cache[OrgChart_DAL.Constants.ChartCacheVariables.StrCacheDefaultView + "_" + StrWpId + "_" + ChartView.ViewId.ToString()];
                               // The cached object is shared, and its ChartView setter can replace
                               // its view after caching. Its view id can then differ from the id
                               // in the key, so a mismatch causes a rebuild that overwrites the
                               // entry.
                               if (_Chart.ChartView.ViewId == ChartView.ViewId)
                               {
                                   Logger.Instance.LogComment(DateTime.Now.ToString() + ": IsCachingRequired && ChartView.DefaultView && Cache object is Present && _Chart.ChartView.ViewId == ChartView.ViewId.      View Name: " + ChartView.ViewName);
                                   return _Chart;
                               }
                               else
                               {
                                   Logger.Instance.LogComment(DateTime.Now.ToString() + ": IsCachingRequired && ChartView.DefaultView && Cache object is Present && _Chart.ChartView.ViewId != ChartView.ViewId.      View Name: " + ChartView.ViewName + "    Cache View Name: " + _Chart.ChartView.ViewName);
                                   _Chart = new Chart(ChartView, strHiddenUserListName, StrWpId, cacheConfig,strContextSiteUrl);
                                   // Cache.Insert replaces any entry already stored under the same
                                   // key, so the stale chart is dropped here.
                                   System.Web.HttpRuntime.Cache.Insert(OrgChart_DAL.Constants.ChartCacheVariables.StrCacheDefaultView + "_" + StrWpId + "_" + ChartView.ViewId.ToString(), _Chart, null, DateTime.Now.AddHours(OrgChart_DAL.Constants.ChartCacheVariables.ConvertCacheUnitToHours(cacheConfig.CacheTimeUnit)), TimeSpan.Zero);
                                   return _Chart;
                               }
                           }
                           else
                           {
                               // Cache miss for a default view: the chart is built and stored
                               // under the default-view key with the configured expiry.
                               Logger.Instance.LogComment(DateTime.Now.ToString() + ": IsCachingRequired && ChartView.DefaultView && Cache object is not Present.      View Name: " + ChartView.ViewName);
                               _Chart = new Chart(ChartView, strHiddenUserListName, StrWpId, cacheConfig, strContextSiteUrl);
                               System.Web.HttpRuntime.Cache.Insert(OrgChart_DAL.Constants.ChartCacheVariables.StrCacheDefaultView + "_" + StrWpId + "_" + ChartView.ViewId.ToString(), _Chart, null, DateTime.Now.AddHours(OrgChart_DAL.Constants.ChartCacheVariables.ConvertCacheUnitToHours(cacheConfig.CacheTimeUnit)), TimeSpan.Zero);
                               return _Chart;
                           }
                       }
                       #endregion
                       #region
                       else
                       {
                           // Under cache-only-default-view, non-default views are never stored, so
                           // each request for one pays the full data load.
                           Logger.Instance.LogComment(DateTime.Now.ToString() + ": IsCachingRequired && !ChartView.DefaultView.      View Name: " + ChartView.ViewName);
                           _Chart = new Chart(ChartView, strHiddenUserListName, StrWpId, cacheConfig, strContextSiteUrl);
                           return _Chart;
                       }
                       #endregion
                   }
                   else
                   {  
                       #region ChartViewAllView

                       #region ChartView<Default View> <Only Default Cache is Allowed>
                       // Even when every view may be cached, default views still use the
                       // default-view prefix, so they share entries with the
                       // cache-only-default-view mode.
                       if (ChartView.DefaultView)
                       {
                           if (System.Web.HttpRuntime.Cache[OrgChart_DAL.Constants.ChartCacheVariables.StrCacheDefaultView + "_" + StrWpId + "_" + ChartView.ViewId.ToString()] != null)
                           {
                               _Chart = (Chart)System.Web.HttpRuntime.Cache[OrgChart_DAL.Constants.ChartCacheVariables.StrCacheDefaultView + "_" + StrWpId + "_" + ChartView.ViewId.ToString()];
                               if (_Chart.ChartView.ViewId == ChartView.ViewId)
                               {
                                   Logger.Instance.LogComment(DateTime.Now.ToString() + ": IsCachingRequired && ChartViewAllView  && ChartView.DefaultView && Cache object is Present && _Chart.ChartView.ViewId == ChartView.ViewId.      View Name: " + ChartView.ViewName);
                                   return _Chart;
                               }
                               else
                               {
                                   Logger.Instance.LogComment(DateTime.Now.ToString() + ": IsCachingRequired && ChartViewAllView && ChartView.DefaultView && Cache object is Present && _Chart.ChartView.ViewId != ChartView.ViewId.      View Name: " + ChartView.ViewName + "    Cache View Name: " + _Chart.ChartView.ViewName);
                                   _Chart = new Chart(ChartView, strHiddenUserListName,StrWpId, cacheConfig, strContextSiteUrl);
                                   System.Web.HttpRuntime.Cache.Insert(OrgChart_DAL.Constants.ChartCacheVariables.StrCacheDefaultView + "_" + StrWpId + "_" + ChartView.ViewId.ToString(), _Chart, null, DateTime.Now.AddHours(OrgChart_DAL.Constants.ChartCacheVariables.ConvertCacheUnitToHours(cacheConfig.CacheTimeUnit)), TimeSpan.Zero);
                                   return _Chart;
                               }
                           }
                           else
                           {
                               Logger.Instance.LogComment(DateTime.Now.ToString() + ": IsCachingRequired && ChartViewAllView && ChartView.DefaultView && Cache object is not Present.      View Name: " + ChartView.ViewName);
                               _Chart = new Chart(ChartView, strHiddenUserListName, StrWpId, cacheConfig, strContextSiteUrl);
                               System.Web.HttpRuntime.Cache.Insert(OrgChart_DAL.Constants.ChartCacheVariables.StrCacheDefaultView + "_" + StrWpId + "_" + ChartView.ViewId.ToString(), _Chart, null, DateTime.Now.AddHours(OrgChart_DAL.Constants.ChartCacheVariables.ConvertCacheUnitToHours(cacheConfig.CacheTimeUnit)), TimeSpan.Zero);
                               return _Chart;
                           }
                       }
                       #endregion

                       #region ChartView<AllView>
                       else if (System.Web.HttpRuntime.Cache[OrgChart_DAL.Constants.ChartCacheVariables.StrCacheAllViews +"_"+ StrWpId + "_" + ChartView.ViewId.ToString()] != null)
                       {
                           // An all-views cache hit is returned without comparing the cached
                           // chart's view id against the requested one, unlike the default-view
                           // branch.
                           _Chart = (Chart)System.Web.HttpRuntime.Cache[OrgChart_DAL.Constants.ChartCacheVariables.StrCacheAllViews + "_" + StrWpId + "_" + ChartView.ViewId.ToString()];
                           Logger.Instance.LogComment(DateTime.Now.ToString() + ": IsCachingRequired && ChartView.AllView && Cache object is Present.      View Name: " + ChartView.ViewName + "      Cache View Name: " + _Chart.ChartView.ViewName);
                           return _Chart;
                       }
                       else
                       {
                           Logger.Instance.LogComment(DateTime.Now.ToString() + ": IsCachingRequired && ChartView.AllView && Cache object is NOT Present.      View Name: " + ChartView.ViewName);
                           _Chart = new Chart(ChartView, strHiddenUserListName, StrWpId, cacheConfig, strContextSiteUrl);
                           // All-views key: the same pattern as the default-view key but with the
                           // StrCacheAllViews prefix, so a default and a non-default view with the
                           // same id never collide.
                           string key = OrgChart_DAL.Constants.ChartCacheVariables.StrCacheAllViews + "_" + StrWpId + "_" + ChartView.ViewId.ToString();
                           System.Web.HttpRuntime.Cache.Insert(key, _Chart, null, DateTime.Now.AddHours(OrgChart_DAL.Constants.ChartCacheVariables.ConvertCacheUnitToHours(cacheConfig.CacheTimeUnit)), TimeSpan.Zero);
                           return _Chart;
                       }
                       #endregion
                       #endregion
                   }
               }     
               else
               {
                   // With caching off, every call queries the data source again.
                   Logger.Instance.LogComment(DateTime.Now.ToString() + ": !IsCachingRequired.      View Name: " + ChartView.ViewName);
                   _Chart = new Chart(ChartView, strHiddenUserListName, StrWpId, cacheConfig, strContextSiteUrl);
                   return _Chart;
               }

           }
           catch (Exception ex)
           {
               // The full exception text is logged, and the bare throw rethrows the exception with
               // its stack trace unchanged.
               Logger.Instance.LogComment(ex.ToString());
               throw;
           }

       }
       /// <summary>
       /// Builds a chart over all users with no view; charts from this overload are never placed in
       /// the cache.
       /// </summary>
       public static Chart GetChart(bool bShowAllUsers, string strHiddenUserListName, OrgChart_DAL.Enumeration.UserDataSource eUserDataSource, string StrWpId, CacheConfiguration cacheConfig, string strContextSiteUrl)
       {
           return new Chart(bShowAllUsers, strHiddenUserListName, eUserDataSource, StrWpId ,cacheConfig, strContextSiteUrl);
       }

       #region Private variables

       /// <summary>
       /// One entry per root row; filled by BuildChartHierarchy.
       /// </summary>
       private EmployeeNode[] _RootNodes;
       /// <summary>
       /// Stays null when the data source returns null, and BuildChartHierarchy then yields null
       /// RootNodes.
       /// </summary>
       private DataTable _dtblUserProfiles = null;
       /// <summary>
       /// Replaced by the ChartView setter; the first constructor sets a new default View here.
       /// </summary>
       private OrgChart_BOL.View _ChartView = null;
       private string _strHiddenUserListName;
       #endregion

       #region Constructors

       /// <summary>
       /// Loads every user row by passing the out-of-range OrgChartType value -1, which
       /// GetViewUserData matches in a case of its own, together with an empty name and no field
       /// list. When bShowAllUsers is true, hidden users stay in the table but
       /// UpdateHiddenUserColumn flags them from the hidden-user string. Otherwise
       /// RemoveHiddenUsers drops them.
       /// </summary>
       public Chart(bool bShowAllUsers, string strHiddenUserListName, OrgChart_DAL.Enumeration.UserDataSource eUserDataSource, string StrWpId, CacheConfiguration cacheConfig,string strContextSiteUrl)
       {
           _strHiddenUserListName = strHiddenUserListName;
           if (string.IsNullOrEmpty(strContextSiteUrl))
           {
              // An empty or null site URL falls back to the current SharePoint web, so this path
              // needs an SPContext, that is, a SharePoint request.
              strContextSiteUrl = SPContext.Current.Web.Url;
           }
           DataTable dtblUserProfiles = new DataTable();
           DataTable _dtblSearchResults = new DataTable();
           _ChartView = new View();

           _dtblSearchResults = GetViewUserData(eUserDataSource, unchecked((OrgChartType)(-1)), strContextSiteUrl, string.Empty, null);
           if (_dtblSearchResults != null)
           {
               // DataTable.Copy gives a separate table with the same schema and rows, so the
               // hidden-user changes below work on the copy and not on the table the data layer
               // returned.
               dtblUserProfiles = _dtblSearchResults.Copy();
           }
           else
           { dtblUserProfiles = null; }
           if (dtblUserProfiles != null)
           {
               if (bShowAllUsers)
               {
                   string strHiddenUserList = EmployeeNode.GetHiddenUsers(_strHiddenUserListName);
                   // The table is passed by ref, so the utility may assign a different table to
                   // the local variable before it is stored in the field.
                   OrgChart_BOL.Utils.UpdateHiddenUserColumn(ref dtblUserProfiles, strHiddenUserList);
                   _dtblUserProfiles = dtblUserProfiles;
               }
               else
               {
                   _dtblUserProfiles = OrgChart_BOL.Utils.RemoveHiddenUsers(dtblUserProfiles, _strHiddenUserListName);
               }

           }

           // Runs even when no data was loaded; GetRootNodes then returns null and RootNodes ends
           // up null.
           BuildChartHierarchy();
       }


       /// <summary>
       /// Builds a chart for a specific view. The view supplies the data source, the chart type,
       /// the type value (a department name or an account name) and the profile fields to load.
       /// Hidden users are always removed on this path, never just flagged.
       /// </summary>
       public Chart(View ChartView, string strHiddenUserListName,string StrWpId, CacheConfiguration cacheConfig, string strContextSiteUrl)
       {
           _strHiddenUserListName = strHiddenUserListName;
           if (string.IsNullOrEmpty(strContextSiteUrl))
           {
               strContextSiteUrl = SPContext.Current.Web.Url;
           }
           DataTable dtblUserProfiles = new DataTable();
           DataTable _dtblSearchResults = new DataTable();
           _ChartView = ChartView;


           // For a Department view the data layer is asked only for that department's users;
           // Employee and ManagerHierarchy views load every user.
           _dtblSearchResults = GetViewUserData(ChartView.DataSource, ChartView.OrgChartType, strContextSiteUrl, ChartView.OrgChartTypeValue, _ChartView.UserProfileItems);
           if (_dtblSearchResults != null)
           {
               dtblUserProfiles = _dtblSearchResults.Copy();
           }
           else
           { dtblUserProfiles = null; }
  
           if (dtblUserProfiles != null)
           {
               // Unlike the first constructor, this path has no show-all option, so hidden users
               // never appear in view-based charts.
               _dtblUserProfiles = OrgChart_BOL.Utils.RemoveHiddenUsers(dtblUserProfiles, _strHiddenUserListName);
           }

           BuildChartHierarchy();
       }
      

       #endregion

       /// <summary>
       /// Returns a one-column table named "Department" with one row per distinct non-empty
       /// department, sorted. ToTable with distinct set to true keeps the DataView sort. For
       /// example, rows Sales, "", null, Sales, HR give HR, Sales. Returns null when no user table
       /// was loaded.
       /// </summary>
       public DataTable GetDistinctDepartments()
       {
           if (_dtblUserProfiles != null)
           {
               System.Data.DataView dvwUserProfiles = new DataView(_dtblUserProfiles);
               dvwUserProfiles.Sort = OrgChart_DAL.Constants.ProfilePropertiesConstants.Department;
               // Isnull replaces a DBNull department with the text '<null>' so that the comparison
               // can exclude it; the second clause excludes empty strings.
               dvwUserProfiles.RowFilter = "NOT Isnull(" + OrgChart_DAL.Constants.ProfilePropertiesConstants.Department + ",'<null>') = '<null>' AND NOT " + OrgChart_DAL.Constants.ProfilePropertiesConstants.Department + " = ''";
               return dvwUserProfiles.ToTable("Department", true, OrgChart_DAL.Constants.ProfilePropertiesConstants.Department);
           }

           else return null;
       }

       #region Chart Tree Building Methods

       /// <summary>
       /// Rebuilds RootNodes from the current table and view. Each root row becomes an EmployeeNode
       /// at level 1, keyed by its UserProfile_GUID value, with the view's type value, tree depth
       /// and profile fields. GetRootNodes must run first because, for Department views, it fills
       /// tableDeptAllNodes, which the nodes receive instead of the full table.
       /// </summary>
       public void BuildChartHierarchy()
       {
           System.Data.DataTable dtblRootNodes = GetRootNodes();
           if (dtblRootNodes == null || (dtblRootNodes.Rows == null && dtblRootNodes.Rows.Count == 0))
           {
               // A null root table, from an empty profile table or a chart type that GetRootNodes
               // does not handle, leaves RootNodes null.
               _RootNodes = null;
               return;
           }
           if (_ChartView == null)
           {
               _ChartView = new View();
           }
           // The array is sized to the root row count, and iIndex fills it in root-table order.
           _RootNodes = new EmployeeNode[dtblRootNodes.Rows.Count];
           int iIndex = 0;
           bool bDeptView ;
           
           foreach (System.Data.DataRow dr in dtblRootNodes.Rows)
           {
               // Department views give each node only the department's rows, so subtrees stay
               // inside the department. Other views give the nodes the full profile table.
               bDeptView = (_ChartView != null && _ChartView.OrgChartType == OrgChart_DAL.Enumeration.OrgChartType.Department);
               if (bDeptView)
               {
                   _RootNodes[iIndex++] = new EmployeeNode(dr["UserProfile_GUID"].ToString(), 1, ref tableDeptAllNodes, bDeptView, _ChartView.OrgChartTypeValue , _ChartView.TreeDepth, _ChartView.UserProfileItems);
               }
               else
               {
                   _RootNodes[iIndex++] = new EmployeeNode(dr["UserProfile_GUID"].ToString(), 1, ref _dtblUserProfiles, bDeptView, _ChartView.OrgChartTypeValue, _ChartView.TreeDepth, _ChartView.UserProfileItems);
               }
           }
       }

       /// <summary>
       /// Selects rows whose Manager is DBNull or empty; the integer parameter only separates this
       /// overload from the parameterless one.
       /// </summary>
       private DataTable GetRootNodes(int i)
       {
           System.Data.DataView dvwUserProfiles = new DataView(_dtblUserProfiles);
           dvwUserProfiles.RowFilter = "Isnull(Manager,'<null>') = '<null>' OR Manager = ''";

           return dvwUserProfiles.ToTable();
       }

       /// <summary>
       /// Holds the rows of the current department; set by GetRootNodesForDepartment and null when
       /// the department has no members.
       /// </summary>
       DataTable tableDeptAllNodes;
       /// <summary>
       /// Builds a quoted, comma-separated list of every AccountName for a RowFilter IN clause.
       /// Each value passes through Utils.EncodeRowFilterValue first, with the flag passed in. For
       /// example, accounts a and b give 'a','b'. An empty table gives "".
       /// </summary>
       private string GetAllAccountnames(DataTable dttbProfiles, bool IsUsedInLikeStatement)
       {
           System.Text.StringBuilder stbAccntNames = new System.Text.StringBuilder();
           for (int i = 0; i < dttbProfiles.Rows.Count; i++)
           {
                   string valfiltered = Utils.EncodeRowFilterValue(dttbProfiles.Rows[i]["AccountName"].ToString(), IsUsedInLikeStatement);    
                   stbAccntNames.Append("'" + valfiltered + "',");
           }
           // Every appended item ends in a comma, so the last one is trimmed; with no rows the
           // builder stays empty and "" is returned.
           if (stbAccntNames.ToString().EndsWith(","))
           {
               return stbAccntNames.ToString().Substring(0, stbAccntNames.Length - 1);
           }
           return "";
       }
    
       /// <summary>
       /// Chooses root rows according to the view's chart type. ManagerHierarchy roots are rows
       /// with no manager, or with a manager whose account is not among the loaded rows. For
       /// example, A with no manager, B managed by A, and C managed by X, where X is absent or
       /// hidden, make A and C roots. Department roots come from GetRootNodesForDepartment. An
       /// Employee chart uses the single matching account. Any other type returns null.
       /// </summary>
       private DataTable GetRootNodes()
       {
           

           if (_dtblUserProfiles == null || _dtblUserProfiles.Rows == null || _dtblUserProfiles.Rows.Count == 0)
           {
               return null;
           }
           
           System.Data.DataView dvwUserProfiles = new DataView(_dtblUserProfiles);
           string strAccntNames = GetAllAccountnames(_dtblUserProfiles,false);

           switch (_ChartView.OrgChartType)
           {
               case OrgChartType.ManagerHierarchy:
                   {
                       string strFilter;
                       // With a non-empty account list, rows whose manager is outside the loaded
                       // set also count as roots. Without the list, the filter leaves out the IN
                       // clause.
                       if (strAccntNames != string.Empty)
                           strFilter = "Isnull(Manager,'<null>') = '<null>' OR Manager = '' OR Manager NOT IN (" + strAccntNames + " )";
                       else   strFilter = "Isnull(Manager,'<null>') = '<null>' OR Manager = ''";
                   
                       dvwUserProfiles.RowFilter = strFilter;
                       // Rows exist but none qualifies as a root only when every manager is itself
                       // a loaded row, for example A managed by B and B managed by A. That case
                       // raises ProfilesIOException.
                       if (dvwUserProfiles.ToTable() == null || dvwUserProfiles.ToTable().Rows == null || dvwUserProfiles.ToTable().Rows.Count == 0)
                       {
                           if (_dtblUserProfiles != null && _dtblUserProfiles.Rows != null && _dtblUserProfiles.Rows.Count > 0)
                           {
                               throw new ProfilesIOException();
                           }
                       }
                       return dvwUserProfiles.ToTable();
                   }
               case OrgChartType.Department:
                   {                          
                       // Unlike ManagerHierarchy, a department with no members or no roots always
                       // raises ProfilesIOException here, because the helper returns null in both
                       // cases.
                       DataTable dtRootNodes=GetRootNodesForDepartment(_ChartView.OrgChartTypeValue);
                       if (dtRootNodes  != null && dtRootNodes.Rows != null && dtRootNodes.Rows.Count > 0)
                           return dtRootNodes ;
                       else
                           throw new ProfilesIOException();
                   }
               case OrgChartType.Employee:
                   {  
                       // Exact match on the encoded account name. An account with no match gives a
                       // zero-row table, which BuildChartHierarchy turns into an empty RootNodes
                       // array.
                       dvwUserProfiles.RowFilter = "AccountName = '" + Utils.EncodeRowFilterValue(_ChartView.OrgChartTypeValue, false) + "'";
                       return dvwUserProfiles.ToTable();
                   }
                
               default:
                   return null;
           }
       }
       /// <summary>
       /// Filters the profile table to one department and stores the result in tableDeptAllNodes as
       /// a side effect. It then returns the department's root rows: members whose manager is empty
       /// or is not a member of the same department. For example, with S1 in Sales managed by M in
       /// HR, and S2 in Sales managed by S1, S1 is the root and S2 sits under it. Returns null when
       /// the department has no members or no roots.
       /// </summary>
       private DataTable GetRootNodesForDepartment(string strDeptName)
       {
           DataView dvwUserProfiles = new DataView(_dtblUserProfiles);
           string strRootNodes = "";

           //For getting all nodes of a department
           dvwUserProfiles.RowFilter = "Department = '" + Utils.EncodeRowFilterValue(strDeptName, false) + "'";
           // Each ToTable call builds a new table from the view, so this condition materialises
           // the filtered rows more than once.
           if (dvwUserProfiles != null && dvwUserProfiles.Table != null && dvwUserProfiles.ToTable().Rows != null && dvwUserProfiles.ToTable().Rows.Count > 0)
           {
               tableDeptAllNodes = dvwUserProfiles.ToTable();
               DataView dv = new DataView(tableDeptAllNodes);
           }                 
           else 
           {
               tableDeptAllNodes = null;
               return null;
           }
           
          foreach (DataRow dr in tableDeptAllNodes.Rows)
           {
               // The members' account names are quoted and encoded the same way as in
               // GetAllAccountnames, for the IN clause below.
               strRootNodes += "'" + Utils.EncodeRowFilterValue(dr["AccountName"].ToString(), false) + "',";
           }
          if (strRootNodes.EndsWith(","))
          {
              strRootNodes = strRootNodes.Substring(0, strRootNodes.Length - 1);
          }
          //For getting all root nodes of a department
          DataView dvwAllNodes = new DataView(tableDeptAllNodes);
          // The department has at least one member at this point, so the IN list is never empty
          // here.
          dvwAllNodes.RowFilter = "Isnull(Manager,'<null>') = '<null>' OR Manager = '' OR Manager NOT IN (" + strRootNodes + ")";
          if (dvwAllNodes.ToTable() != null && dvwAllNodes.ToTable().Rows != null && dvwAllNodes.ToTable().Rows.Count > 0)
          {
              return dvwAllNodes.ToTable(); 
          }
          else 
              return null;         
       }
       /// <summary>
       /// Walks down from the given rows and returns a comma-joined, unquoted list of the topmost
       /// rows in the department. A matching row adds its own account name, and its reports are not
       /// visited. A non-matching row is replaced by a recursive search of its direct reports,
       /// found by Manager equal to its account in the full table. For example, T in IT with
       /// reports X in Sales and Y in HR, where Z in Sales reports to Y, gives "X,Z".
       /// </summary>
       private string GetDeptRootNodesRecur(DataTable dtblEmp, string strDeptName)
       {
           string strRootNodes = "";
           //For every node
           if (dtblEmp == null || dtblEmp.Rows == null || dtblEmp.Rows.Count == 0)
               return "";
           foreach (DataRow dr in dtblEmp.Rows)
           {
               //If its department is same as the asstd department value, 
               //    add them to RootNodes
               if (dr["Department"].ToString() == strDeptName)
               {
                   if (strRootNodes == "")
                   {
                       strRootNodes = dr["AccountName"].ToString();
                   }
                   else
                   {
                       strRootNodes = strRootNodes + "," + dr["AccountName"].ToString();
                   }
               }
               //Else
               //   Cycle thru each one of his reportees and call GetDeptRootNodes function
               else
               {
                    DataView dvwUserProfiles = new DataView(_dtblUserProfiles);
                    dvwUserProfiles.RowFilter = "Manager = '" + Utils.EncodeRowFilterValue(dr["AccountName"].ToString(), false) + "'";
                    DataTable dtblReportees = dvwUserProfiles.ToTable();
                    string strReportees =GetDeptRootNodesRecur(dtblReportees, strDeptName);
                    // An empty result from a branch adds nothing, which keeps the list free of
                    // empty items between commas.
                    if (!string.IsNullOrEmpty(strReportees))
                   {
                       if (strRootNodes == "")
                       {
                           strRootNodes = strReportees;
                       }
                       else
                       {
                           strRootNodes = strRootNodes + "," + strReportees;
                       }
                   }
               }              
           }

           return strRootNodes;
       }
       #endregion
       
       #region UserInformation
        /// <summary>
        /// Loads raw user rows for the requested data source and chart type. The profile source is
        /// queried with the site URL and the field-name list, and its result goes through
        /// MapSearchResultTableColumns. The user-info-list source reads the list named by
        /// ChartUserInfoListName, without the URL or field list and without column mapping. A chart
        /// type with no case leaves the result null, and an unknown data source returns null.
        /// </summary>
        private System.Data.DataTable GetViewUserData(UserDataSource eUserDataSource, OrgChartType eChartType, string strContextSiteUrl, string strName, FieldCollection userProfileFields)
        {
            List<string> _lstOfUserProfileFields;
            if (userProfileFields != null)
            {
                // The field list stays null when no FieldCollection is given, as in the
                // constructor that takes no view.
                _lstOfUserProfileFields = userProfileFields.ToFieldNameList();
            }
            else
            {
                _lstOfUserProfileFields = null;
            }
            System.Data.DataTable _dtblSearchResults = null;
            switch (eUserDataSource)
            {
                case UserDataSource.UserProfile:
                    {
                        OrgChart_DAL.Employee employee = new OrgChart_DAL.Employee();
                        switch (eChartType)
                        {
                            // The -1 value passed by the constructor without a view selects the
                            // load of every employee.
                            case unchecked((OrgChart_DAL.Enumeration.OrgChartType)(-1)):
                                _dtblSearchResults = OrgChart_DAL.OrgChartUserProfiles.GetAllEmployees(strContextSiteUrl, _lstOfUserProfileFields);
                                if (_dtblSearchResults != null)
                                {
                                    OrgChart_BOL.Utils.MapSearchResultTableColumns(_dtblSearchResults);
                                }
                                break;
                            case OrgChart_DAL.Enumeration.OrgChartType.Department:
                                // strName carries the view's OrgChartTypeValue, so only that
                                // department's employees are fetched.
                                _dtblSearchResults = OrgChart_DAL.OrgChartUserProfiles.GetDepartmentEmployees(strContextSiteUrl, strName, _lstOfUserProfileFields);                                              
                                if (_dtblSearchResults != null)
                                {
                                    OrgChart_BOL.Utils.MapSearchResultTableColumns(_dtblSearchResults);
                                }
                                break;
                            // Both Employee and ManagerHierarchy charts need the whole population,
                            // because root selection and subtree building filter in memory.
                            case OrgChart_DAL.Enumeration.OrgChartType.Employee:
                            case OrgChart_DAL.Enumeration.OrgChartType.ManagerHierarchy:
                                 _dtblSearchResults = OrgChart_DAL.OrgChartUserProfiles.GetAllEmployees(strContextSiteUrl, _lstOfUserProfileFields);
                                if (_dtblSearchResults != null)
                                {
                                    OrgChart_BOL.Utils.MapSearchResultTableColumns(_dtblSearchResults);
                                }
                                break;
                        }
                        break;
                    }
                case UserDataSource.UserInfoList:
                    {
                        switch (eChartType)
                        {
                            case unchecked((OrgChart_DAL.Enumeration.OrgChartType)(-1)):
                                _dtblSearchResults = OrgChart_DAL.OrgChartUserInfoList.GetAllEmployees(OrgChart_DAL.Constants.GeneralConstants.ChartUserInfoListName);
                                break;
                            case OrgChart_DAL.Enumeration.OrgChartType.Department:
                                // The list-based department query takes the department name and
                                // the list name, but no site URL.
                                _dtblSearchResults = OrgChart_DAL.OrgChartUserInfoList.GetDepartmentEmployees(strName, OrgChart_DAL.Constants.GeneralConstants.ChartUserInfoListName);
                                break;
                            case OrgChart_DAL.Enumeration.OrgChartType.Employee:
                            case OrgChart_DAL.Enumeration.OrgChartType.ManagerHierarchy:
                                _dtblSearchResults = OrgChart_DAL.OrgChartUserInfoList.GetAllEmployees(OrgChart_DAL.Constants.GeneralConstants.ChartUserInfoListName);
                                break;
                        }

                        break;
                    }
                default:
                    return null;
            }

            return _dtblSearchResults;
        }
        #endregion

        #region License

        /// <summary>
        /// Returns null when the last check was less than a day ago and the license's last-updated
        /// time equals the value passed in. Otherwise it reads the license and maps its status and
        /// edition to an error flag and a localized message. In messages, "XX" is replaced by a day
        /// count. For example, a trial that expires in 10.5 days shows 10, because TimeSpan.Days
        /// truncates.
        /// </summary>
        public static ProductStatusInfo GetProductStatus(DateTime LastVerifiedTime, DateTime LicenseLastUpdatedTime)
        {
            ProductStatusInfo ReturnProductStatusInfo = null;
            DateTime dtLicenceLastUpdatedTime = SyviTra.LicenseCollection.GetLicenseLastUpdatedTime(GeneralConstants.ProductName, OrgChart_DAL.Constants.ViewIndexerConstants.Token);

            // For example, a last check made 25 hours ago forces a re-read even if the license
            // timestamp has not changed.
            if (DateTime.Now - LastVerifiedTime > TimeSpan.FromDays(1) || dtLicenceLastUpdatedTime != LicenseLastUpdatedTime)
            {
                ReturnProductStatusInfo = new ProductStatusInfo();

                // The freshly read last-updated time is returned so that it can be compared
                // against on the next call.
                ReturnProductStatusInfo.LicenseLastVerifiedTime = dtLicenceLastUpdatedTime;

                License l = null;
                try
                {
                    l = SyviTra.LicenseCollection.ReadLicenseFromHive(GeneralConstants.ProductName, OrgChart_DAL.Constants.ViewIndexerConstants.Token);
                }
                catch (FileNotFoundException ex)
                {
                    // A missing license file gets its own localized message; any other read
                    // failure below reports the raw exception message.
                    ReturnProductStatusInfo.Error = true;
                    ReturnProductStatusInfo.ErrorMessage = OrgChart_DAL.Localization.GetValue(OrgChart_DAL.LocalizationKeys.LicenceFileNotFound_Message);
                    ReturnProductStatusInfo.VerifiedTime = DateTime.Now;
                    Logger.Instance.LogComment(ex.ToString());                                        
                    return ReturnProductStatusInfo;
                }
                catch (Exception ex)
                {
                    ReturnProductStatusInfo.Error = true;
                    ReturnProductStatusInfo.ErrorMessage = ex.Message;
                    ReturnProductStatusInfo.VerifiedTime = DateTime.Now;
                    Logger.Instance.LogComment(ex.ToString());

                    return ReturnProductStatusInfo;
                }
                if (l != null)
                {
                    // This staleness test runs before the status switch, so even an Active license
                    // reports the error when its LastVerifiedTimestamp is more than a day old.
                    // Expired licenses skip the test.
                    if (l.Status != LicenseStatus.Expired)
                    {
                        if (((DateTime.Now - l.LastVerifiedTimestamp) > TimeSpan.FromDays(1)))
                        {
                            //timer service stopped/not runing for last 24 hours
                            ReturnProductStatusInfo.ErrorMessage = OrgChart_DAL.Localization.GetValue(OrgChart_DAL.LocalizationKeys.OrgChart_Error_TimerService_Stopped);
                            ReturnProductStatusInfo.Error = true;
                            ReturnProductStatusInfo.VerifiedTime = DateTime.Now;
                            return ReturnProductStatusInfo;
                        }
                    }
                    switch (l.Status)
                    {
                        case LicenseStatus.Active:
                            ReturnProductStatusInfo.Error = false;
                            switch (l.Edition)
                            {
                                case LicenseEdition.Full:                                    
                                    ReturnProductStatusInfo.ErrorMessage = "";
                                    ReturnProductStatusInfo.VerifiedTime = DateTime.Now;
                                    return ReturnProductStatusInfo;
                                 
                                case LicenseEdition.Trial:
                                    // A trial with no expiration date is treated as valid, with no
                                    // message.
                                    if (l.Expiration == null)
                                    {
                                        ReturnProductStatusInfo.ErrorMessage = "";
                                        ReturnProductStatusInfo.VerifiedTime = DateTime.Now;
                                        return ReturnProductStatusInfo;
                                    }
                                    TimeSpan? tsTrailDays = l.Expiration - System.DateTime.Now;
                                    // Days truncates toward zero. An expiration 12 hours in the
                                    // past gives 0 days, so the license counts as expired only
                                    // once it is a full day past the expiration.
                                    if (tsTrailDays.Value.Days<0)
                                    {
                                        ReturnProductStatusInfo.Error = true;
                                        ReturnProductStatusInfo.ErrorMessage = OrgChart_DAL.Localization.GetValue(OrgChart_DAL.LocalizationKeys.OrgChart_TrailExpired_Message);
                                        ReturnProductStatusInfo.VerifiedTime = DateTime.Now;
                                        return ReturnProductStatusInfo;
                                    }
                                    string strMessage = OrgChart_DAL.Localization.GetValue(OrgChart_DAL.LocalizationKeys.OrgChart_Trail_Message);
                                    ReturnProductStatusInfo.ErrorMessage = strMessage.Replace("XX",tsTrailDays.Value.Days.ToString());
                                    ReturnProductStatusInfo.VerifiedTime = DateTime.Now;
                                    return ReturnProductStatusInfo;
                            }
                            // Reached only when the edition is neither Full nor Trial; the
                            // corrupted-license result below then applies.
                            break;
                        case LicenseStatus.Expired:
                            ReturnProductStatusInfo.Error = true;
                            switch (l.Edition)
                            {
                                case LicenseEdition.Full:
                                    ReturnProductStatusInfo.ErrorMessage = OrgChart_DAL.Localization.GetValue(OrgChart_DAL.LocalizationKeys.OrgChart_FullExpired_Message);
                                    ReturnProductStatusInfo.VerifiedTime = DateTime.Now;
                                    return ReturnProductStatusInfo;
                                case LicenseEdition.Trial:
                                    ReturnProductStatusInfo.ErrorMessage = OrgChart_DAL.Localization.GetValue(OrgChart_DAL.LocalizationKeys.OrgChart_TrailExpired_Message);
                                    ReturnProductStatusInfo.VerifiedTime = DateTime.Now;
                                    return ReturnProductStatusInfo;
                            }
                            break;
                        case LicenseStatus.FarmConfigurationFalse:
                            ReturnProductStatusInfo.Error = true;
                            switch (l.Edition)
                            {
                                case LicenseEdition.Full:
                                    ReturnProductStatusInfo.ErrorMessage = OrgChart_DAL.Localization.GetValue(OrgChart_DAL.LocalizationKeys.OrgChart_Full_FarmConfiguraionChanged);
                                    ReturnProductStatusInfo.VerifiedTime = DateTime.Now;
                                    return ReturnProductStatusInfo;
                                case LicenseEdition.Trial:
                                    ReturnProductStatusInfo.ErrorMessage = OrgChart_DAL.Localization.GetValue(OrgChart_DAL.LocalizationKeys.OrgChart_Trail_FarmConfiguraionChanged);
                                    ReturnProductStatusInfo.VerifiedTime = DateTime.Now;
                                    return ReturnProductStatusInfo;
                            }
                            break;
                            
                        case LicenseStatus.FullNotActivated:

                            ReturnProductStatusInfo.Error = false;
                            switch (l.Edition)
                            {
                                case LicenseEdition.Full:
                                    // Days since the key upload are compared with TrialPeriod. For
                                    // example, with TrialPeriod 30 and an upload 12 days ago, 18
                                    // days remain; 30 or more days gives the expired message.
                                    // TrialPeriod must have a value, or .Value throws.
                                    TimeSpan? tsFullDays = System.DateTime.Now - l.KeyUploadedDate;
                                    if (tsFullDays.Value.Days >= l.TrialPeriod.Value)
                                    {
                                        ReturnProductStatusInfo.Error = true;
                                        ReturnProductStatusInfo.ErrorMessage = OrgChart_DAL.Localization.GetValue(OrgChart_DAL.LocalizationKeys.OrgChart_FullExpired_Message);
                                        ReturnProductStatusInfo.VerifiedTime = DateTime.Now;
                                        return ReturnProductStatusInfo;
                                    }
                                    else
                                    {
                                        int iFullActv = l.TrialPeriod.Value - tsFullDays.Value.Days;
                                        string strFullActv = OrgChart_DAL.Localization.GetValue(OrgChart_DAL.LocalizationKeys.Licence_Full_NotActivated);
                                        ReturnProductStatusInfo.ErrorMessage = strFullActv.Replace("XX", iFullActv.ToString());
                                        ReturnProductStatusInfo.VerifiedTime = DateTime.Now;
                                        return ReturnProductStatusInfo;
                                    }
                                case LicenseEdition.Trial:
                                    TimeSpan? tsTrailDays = System.DateTime.Now - l.KeyUploadedDate;
                                    if (tsTrailDays.Value.Days >= l.TrialPeriod.Value)
                                    {
                                        ReturnProductStatusInfo.Error = true;
                                        ReturnProductStatusInfo.ErrorMessage = OrgChart_DAL.Localization.GetValue(OrgChart_DAL.LocalizationKeys.OrgChart_TrailExpired_Message);
                                        ReturnProductStatusInfo.VerifiedTime = DateTime.Now;
                                        return ReturnProductStatusInfo;
                                    }
                                    int iTrialDays = l.TrialPeriod.Value - tsTrailDays.Value.Days;
                                    string strTrialDays = OrgChart_DAL.Localization.GetValue(OrgChart_DAL.LocalizationKeys.OrgChart_Trail_Message);
                                    ReturnProductStatusInfo.ErrorMessage = strTrialDays.Replace("XX", iTrialDays.ToString());
                                    ReturnProductStatusInfo.VerifiedTime = DateTime.Now;
                                    return ReturnProductStatusInfo;

                            }

                            break;
                        // Uses the same day arithmetic and messages as FullNotActivated, chosen by
                        // edition.
                        case LicenseStatus.TrialNotActivated:
                            ReturnProductStatusInfo.Error = false;
                            switch (l.Edition)
                            {
                                case LicenseEdition.Full:
                                    TimeSpan? tsFullDays = System.DateTime.Now - l.KeyUploadedDate;
                                    if (tsFullDays.Value.Days >= l.TrialPeriod.Value)
                                    {
                                        ReturnProductStatusInfo.Error = true;
                                        ReturnProductStatusInfo.ErrorMessage = OrgChart_DAL.Localization.GetValue(OrgChart_DAL.LocalizationKeys.OrgChart_FullExpired_Message);
                                        ReturnProductStatusInfo.VerifiedTime = DateTime.Now;
                                        return ReturnProductStatusInfo;
                                    }
                                    else
                                    {
                                        int iFullActv = l.TrialPeriod.Value - tsFullDays.Value.Days;
                                        string strFullActv = OrgChart_DAL.Localization.GetValue(OrgChart_DAL.LocalizationKeys.Licence_Full_NotActivated); 
                                        ReturnProductStatusInfo.ErrorMessage = strFullActv.Replace("XX", iFullActv.ToString());
                                        ReturnProductStatusInfo.VerifiedTime = DateTime.Now;
                                        return ReturnProductStatusInfo;
                                    }
                                case LicenseEdition.Trial:
                                    TimeSpan? tsTrailDays = System.DateTime.Now - l.KeyUploadedDate;
                                    if (tsTrailDays.Value.Days >= l.TrialPeriod.Value)
                                    {
                                        ReturnProductStatusInfo.Error = true;
                                        ReturnProductStatusInfo.ErrorMessage = OrgChart_DAL.Localization.GetValue(OrgChart_DAL.LocalizationKeys.OrgChart_TrailExpired_Message);
                                        ReturnProductStatusInfo.VerifiedTime = DateTime.Now;
                                        return ReturnProductStatusInfo;
                                    }
                                    int iTrialDays = l.TrialPeriod.Value - tsTrailDays.Value.Days;
                                    string strTrialDays = OrgChart_DAL.Localization.GetValue(OrgChart_DAL.LocalizationKeys.OrgChart_Trail_Message);
                                    ReturnProductStatusInfo.ErrorMessage = strTrialDays.Replace("XX", iTrialDays.ToString());
                                    ReturnProductStatusInfo.VerifiedTime = DateTime.Now;
                                    return ReturnProductStatusInfo;

                            }

                            break;
                        default:
                            ReturnProductStatusInfo.Error = true;
                            ReturnProductStatusInfo.ErrorMessage = OrgChart_DAL.Localization.GetValue(OrgChart_DAL.LocalizationKeys.OrgChart_Error_License_Corrupted );
                            ReturnProductStatusInfo.VerifiedTime = DateTime.Now;
                            break;
                    }
                    // Every status or edition combination that reaches this point without an
                    // earlier return ends as a corrupted-license error.
                    ReturnProductStatusInfo.Error = true;
                    ReturnProductStatusInfo.ErrorMessage = OrgChart_DAL.Localization.GetValue(OrgChart_DAL.LocalizationKeys.OrgChart_Error_License_Corrupted);
                    ReturnProductStatusInfo.VerifiedTime = DateTime.Now;
                }
                else
                {
                    // A null license from the reader is also reported as corrupted.
                    ReturnProductStatusInfo.Error = true;
                    ReturnProductStatusInfo.ErrorMessage = OrgChart_DAL.Localization.GetValue(OrgChart_DAL.LocalizationKeys.OrgChart_Error_License_Corrupted);
                    ReturnProductStatusInfo.VerifiedTime = DateTime.Now;
                    
                }
            }
            // Null here means no re-check was needed.
            return ReturnProductStatusInfo;
        }

        #endregion


    }
}
