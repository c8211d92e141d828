/*
 * Stores and reads org-chart view settings as items in a SharePoint list, reads department names
 * from a user information list or from people search, and creates the supporting lists. Each view
 * is one list item found by its ID counter, and at most one item is meant to carry DefaultView =
 * true. CreateView demotes the current default before saving, and GetDefaultViewItem demotes any
 * extra defaults it finds. Most methods reopen the current web through a new SPSite built from its
 * URL, raise AllowUnsafeUpdates for the write, and clear it in a finally block. CAML strings come
 * from small private builders or inline templates. Department lookups end in a one-column
 * DataTable of distinct, non-empty names. Several methods read HttpContext.Current or
 * SPContext.Current, so they only work inside a SharePoint request.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using BraleTo.SharePoint.CysaVik.Common;
using BraleTo.SharePoint.CysaVik.Data;
using Microsoft.Office.Server;
using Microsoft.Office.Server.Search.Query;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;


namespace BraleTo.SharePoint.CysaVik.Data
{
    /// <summary>
    /// All members are static, and the only shared state is the CAML_GET_VIEW_WHERE template, so
    /// calls can be made in any order.
    /// </summary>
    internal class ListOperations
    {

        #region DELETE VIEW METHODS
        /// <summary>
        /// This method is used to delete a view.
        /// </summary>
        /// <param name="ViewId">ID of the view to be deleted.</param>
        /// <param name="StrViewListName">Internal name of the view list.</param>
        public static void DeleteView(int ViewId, string StrViewListName)
        {
            // The using blocks dispose only the SPSite and SPWeb built from this URL. The context
            // web itself is left open for the rest of the request.
            SPWeb spWebSite = SPControl.GetContextWeb(System.Web.HttpContext.Current);
            string WebURL = spWebSite.Url;
            using (SPSite spSiteforDelview = new SPSite(WebURL))
            {
                using (SPWeb webforDelview = spSiteforDelview.OpenWeb())
                {
                    try
                    {
                        // Deleting items needs AllowUnsafeUpdates on the web that owns the list.
                        // The finally block clears it again even if a delete throws.
                        webforDelview.AllowUnsafeUpdates = true;
                        SPQuery spPageDelQuery = new SPQuery();
                        // ID is the list's unique counter field, so this query matches at most one
                        // item.
                        spPageDelQuery.Query = GetQueryForViewItem(ViewId);
                        SPListItemCollection spPageDelColl = webforDelview.Lists[StrViewListName].GetItems(spPageDelQuery);
                        if (spPageDelColl != null)
                        {
                            // Each Delete(0) removes the first item from the collection and
                            // shrinks Count, so the loop empties the collection. When nothing
                            // matched, Count is 0 and nothing is deleted.
                            while (spPageDelColl.Count > 0)
                            {
                                spPageDelColl.Delete(0);
                             }
                        }

                    }
                    catch
                    {
                        throw;
                    }
                    finally
                    {
                        webforDelview.AllowUnsafeUpdates = false;
                    }
                }
            }
        }
        /// <summary>
        /// This method is used to get query condition for view item.
        /// </summary>
        /// <param name="Viewid">Identifies a view.</param>
        /// <returns>Retrun CAML query string.</returns>
        private static string GetQueryForViewItem(int Viewid)
        {
            // Builds an ID equality filter. For example, Viewid 7 gives <Where><Eq><FieldRef
            // Name='ID' /><Value Type='Counter'>7</Value></Eq></Where>. DeleteView, CreateView and
            // GetViewInfo all share it.
            StringBuilder sbQuery = new StringBuilder();
            sbQuery.Append("<Where><Eq><FieldRef Name='ID' />");
            sbQuery.Append("<Value Type='Counter'>");
            sbQuery.Append(Viewid.ToString());
            sbQuery.Append("</Value></Eq></Where>");
            return sbQuery.ToString();
        }
        #endregion

        #region METHODS RELATED TO CREATING/UPDATING VIEW LIST
        /// <summary>
        /// This method is used to create/update view.
        /// </summary>
        /// <param name="strViewId">Identifies a view.</param>
        /// <param name="strViewName">Specify view name.</param>
        /// <param name="bDefault">Sets the view as default or not.</param>
        /// <param name="eOrgChartType">OrgChart type; person or organization.</param>
        /// <param name="strOrgChartTypeValue">Account name of a person or department name.</param>
        /// <param name="treeViewRootNode">Account name of a person who is the root node in organization chart tree view.</param>
        /// <param name="iTreeDepth">Tree depth; number human managers in the employee reporting hierarchy.</param>
        /// <param name="bShowOnlinePrsnChart">Enables/disables show online presence chart.</param>
        /// <param name="bShowTreeView">Enables/disables show tree view chart.</param>
        /// <param name="bShowMySiteImage">Enables/disables show user profile image.</param>
        /// <param name="eAudienceType">Audience availablity; all users/only audiences.</param>
        /// <param name="eImageAllignment">User profile image alignment in the chart; left/right.</param>
        /// <param name="strUserProfileItems">Comma seperated list of profile properties to be displayed in the chart.</param>
        /// <param name="strViewCreator">The user who created or last modified the view.</param>
        /// <param name="StrViewListName">Internal name of the view list.</param>
        /// <param name="bPeopleCardOption">Enables/disables fixed width option.</param>
        /// <param name="iPeopleCardWidth">Width of the people card.</param>
        /// <param name="strPeopleCardWidthUnit">Width unit.</param>
        /// <param name="PCImageWidth">Profile image width.</param>
        /// <param name="strUserInfoListUrl">User Information List URL.</param>
        /// <returns>The SPListItem that was inserted into the view list. </returns>
        public static SPListItem CreateView(string strViewId, string strViewName, bool bDefault, ChartType eOrgChartType, string strOrgChartTypeValue, string treeViewRootNode, int iTreeDepth, bool bShowOnlinePrsnChart, bool bShowTreeView, bool bShowMySiteImage, Audience eAudienceType, Alignment eImageAllignment, string strUserProfileItems, string strViewCreator, string StrViewListName, bool bPeopleCardOption, int iPeopleCardWidth, string strPeopleCardWidthUnit, int PCImageWidth, int dataSource, string strUserInfoListUrl, bool bShowMySiteLink, ApplicationLinkType linkType, ViewType viewType)
        {
            // viewItem stays null when strViewId names an ID that is not in the list. In that case
            // nothing is written and the method returns null.
            SPListItem viewItem = null;
            try
            {
                // The flag is raised on both the context site and the context web. The finally
                // block at the end clears both through SPContext.Current, whether the method
                // succeeds or throws.
                SPSite spSiteGetCon = SPControl.GetContextSite(System.Web.HttpContext.Current);
                spSiteGetCon.AllowUnsafeUpdates = true;
                SPWeb spWebSite = SPControl.GetContextWeb(System.Web.HttpContext.Current);
                spWebSite.AllowUnsafeUpdates = true;
                string WebURL = spWebSite.Url;
                using (SPSite spSiteforCreateView = new SPSite(WebURL))
                {
                    using (SPWeb webforCreateView = spSiteforCreateView.OpenWeb())
                    {
                        try
                        {
                            webforCreateView.AllowUnsafeUpdates = true;
                            // Before this view is saved as the default, the existing default is
                            // demoted to false; inside this branch !bDefault is false. Only the
                            // first match is changed. Any further stray defaults are cleaned up
                            // later by GetDefaultViewItem.
                            if (bDefault == true)
                            {
                                SPQuery spQuery = new SPQuery();
                                spQuery.Query = GetQueryForDefaultView();
                                SPListItemCollection spViewGallItemColl = webforCreateView.Lists[StrViewListName].GetItems(spQuery);
                                if (spViewGallItemColl != null)
                                {
                                    if (spViewGallItemColl.Count > 0)
                                    {
                                        SPListItem spViewGallItem = spViewGallItemColl[0];
                                        spViewGallItem["DefaultView"] = !bDefault;
                                        spViewGallItem.Update();
                                    }
                                }
                            }
                            //If a view id is given, it's updating the existing view; otherwise a new view is created
                            if (!string.IsNullOrEmpty(strViewId))
                            {
                                SPQuery spViewQuery = new SPQuery();
                                // Convert.ToInt32 throws FormatException for a non-numeric id, and
                                // the exception reaches the caller through the rethrowing catch
                                // blocks.
                                spViewQuery.Query = GetQueryForViewItem(Convert.ToInt32(strViewId));
                                SPListItemCollection spViewColl = webforCreateView.Lists[StrViewListName].GetItems(spViewQuery);
                                viewItem = (spViewColl != null && spViewColl.Count > 0) ? spViewColl[0] : null;
                            }
                            else
                            {
                                // Items.Add only creates the item in memory. It is not stored
                                // until the Update call after all fields are set.
                                viewItem = webforCreateView.Lists[StrViewListName].Items.Add();
                            }
                            if (viewItem != null)
                            {
                                // The item's own Web also gets the flag, because Update runs
                                // against that web.
                                viewItem.Web.AllowUnsafeUpdates = true;
                                viewItem["ViewName"] = strViewName;
                                viewItem["DefaultView"] = bDefault;
                                // Enums are stored as their int values.
                                // GetViewInfo(UserDataSource, ViewType, ...) later filters on
                                // these same numbers, so the enum values must stay stable.
                                viewItem["OrgChartType"] = (int)eOrgChartType;
                                viewItem["OrgChartTypeValue"] = strOrgChartTypeValue;
                                viewItem["TreeDepth"] = iTreeDepth;
                                viewItem["IsPCWidthFixed"] = bPeopleCardOption;
                                // PeopleCardWidth is stored as a string, while
                                // PeopleCardImageWidth below is stored as an int, so readers must
                                // parse the two differently.
                                viewItem["PeopleCardWidth"] = Convert.ToString(iPeopleCardWidth);
                                viewItem["PeopleCardWidthUnit"] = strPeopleCardWidthUnit;
                                viewItem["OrgChartDataSource"] = dataSource;
                                //Handle empty UserInfoListUrl
                                //Check if user has provided the URL.
                                if (!string.IsNullOrEmpty(strUserInfoListUrl))
                                {
                                    try
                                    {
                                        // The given URL is kept only if it opens a site, that site
                                        // has the same ID as the current site collection, and its
                                        // web exists. A URL in another site collection, a missing
                                        // web, or any exception while opening it stores
                                        // Utilities.TopLevelUserInfoListUrl instead.
                                        using (SPSite TempSite = new SPSite(strUserInfoListUrl))
                                        {
                                            Guid sourceSite = SPContext.Current.Site.ID;
                                            Guid targetSite = TempSite.ID;
                                            //Check if user has provided URL of the list from another site collection
                                            if (sourceSite == targetSite)
                                            {
                                                using (SPWeb web = TempSite.OpenWeb())
                                                {
                                                    if (web.Exists)
                                                    {
                                                        viewItem["UserInfoListUrl"] = strUserInfoListUrl;
                                                    }
                                                    else
                                                    {
                                                        viewItem["UserInfoListUrl"] = Utilities.TopLevelUserInfoListUrl;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                viewItem["UserInfoListUrl"] = Utilities.TopLevelUserInfoListUrl;
                                            }
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        viewItem["UserInfoListUrl"] = Utilities.TopLevelUserInfoListUrl;
                                    }
                                }
                                // With no explicit root node, Person and Organization charts use
                                // strOrgChartTypeValue as the root, for example the chosen account
                                // name. Other chart types leave TreeViewRootNode untouched, so an
                                // updated view keeps its old value.
                                if (string.IsNullOrEmpty(treeViewRootNode))
                                {
                                    if ((eOrgChartType == ChartType.Person) ||
                                        (eOrgChartType == ChartType.Organization))
                                    {
                                        treeViewRootNode = strOrgChartTypeValue;
                                        viewItem["TreeViewRootNode"] = treeViewRootNode;
                                    }
                                }
                                else
                                {
                                    viewItem["TreeViewRootNode"] = treeViewRootNode;
                                }

                                viewItem["OnlinePresence"] = bShowOnlinePrsnChart;
                                viewItem["ShowTreeView"] = bShowTreeView;
                                viewItem["ShowMySiteImage"] = bShowMySiteImage;
                                viewItem["PeopleCardImageWidth"] = PCImageWidth;
                                viewItem["Audience"] = (int)eAudienceType;
                                viewItem["ImageAllgnment"] = (int)eImageAllignment;
                                viewItem["UserProfileItems"] = strUserProfileItems;
                                viewItem["ViewCreator"] = strViewCreator;
                                viewItem["ShowMySiteLink"] = bShowMySiteLink;
                                viewItem["ApplicationLinkType"] = (int)linkType;
                                viewItem["ViewType"] = (int)viewType;
                                // A single Update stores every field set above. If it fails, the
                                // exception travels up through both catch blocks unchanged.
                                viewItem.Update();
                            }
                        }
                        catch
                        {
                            throw;
                        }
                    }
                }
                return viewItem;

            }
            catch
            {
                throw;
            }
            finally
            {
                // Runs on both success and failure. It clears the flags raised on the context site
                // and web at the start, and only when they are still set.
                if (SPContext.Current.Site.AllowUnsafeUpdates)
                {
                    SPContext.Current.Site.AllowUnsafeUpdates = false;
                }
                if (SPContext.Current.Web.AllowUnsafeUpdates)
                {
                    SPContext.Current.Web.AllowUnsafeUpdates = false;
                }
            }
        }
        /// <summary>
        /// This method is used to get the view item that was created by default.
        /// </summary>
        /// <returns>Query conditions, utilized for getting the view which is default.</returns>
        private static string GetQueryForDefaultView()
        {
            // Produces a filter that matches items whose DefaultView is true. CreateView uses it
            // to find the default to demote.
            StringBuilder sbQuery = new StringBuilder();
            sbQuery.Append("<Where>");
            sbQuery.Append("<Eq><FieldRef Name='DefaultView' />");
            sbQuery.Append("<Value Type='Boolean'>");
            sbQuery.Append("1");
            sbQuery.Append("</Value></Eq></Where>");

            return sbQuery.ToString();
        }
        /// <summary>
        /// This method is used to get the value of a view.
        /// </summary>
        /// <param name="StrViewListName">SPList internal name.</param>
        /// <param name="ViewId">Specifies view.</param>
        /// <returns>The view associated with the given ViewId.</returns>
        public static SPListItem GetViewInfo(int ViewId, string StrViewListName)
        {
            SPListItemCollection ColViewItem = null;
            SPQuery qryViewItem;
            SPListItem spViewItem = null;

            // Same reopen pattern as DeleteView, but only reads. It returns the single item with
            // this ID, or null.
            SPWeb spWebSite = SPControl.GetContextWeb(System.Web.HttpContext.Current);
            string WebURL = spWebSite.Url;
            using (SPSite spSiteGetContextNParent = new SPSite(WebURL))
            {
                using (SPWeb webGetContextNParent = spSiteGetContextNParent.OpenWeb())
                {
                    try
                    {
                        webGetContextNParent.AllowUnsafeUpdates = true;
                        qryViewItem = new SPQuery();
                        qryViewItem.Query = GetQueryForViewItem(ViewId);
                        ColViewItem = webGetContextNParent.Lists[StrViewListName].GetItems(qryViewItem);
                        // The ID filter matches at most one item. An empty result returns null
                        // rather than throwing.
                        if (ColViewItem != null && ColViewItem.Count > 0)
                        {
                            spViewItem = ColViewItem[0];
                        }
                        else
                        {
                            spViewItem = null;
                        }
                    }
                    catch
                    {
                        throw;
                    }
                    finally
                    {
                        webGetContextNParent.AllowUnsafeUpdates = false;
                    }
                }
            }
            return spViewItem;
        }
        /// <summary>
        /// This method is used to get the view for a data source and view type.
        /// </summary>
        /// <param name="dataSource">The data source of the view.</param>
        /// <param name="viewType">The type of the view.</param>
        /// <param name="viewListName">SPList internal name.</param>
        /// <returns>The view matching the data source and view type.</returns>
        public static SPListItem GetViewInfo(UserDataSource dataSource, ViewType viewType, string viewListName)
        {
            // Both conditions must hold. For example, viewType 2 and dataSource 1 match only items
            // with ViewType = 2 and OrgChartDataSource = 1. These are the int values CreateView
            // stored. If several items match, the first returned by the query wins.
            string camlQuery = string.Format(@"  <Where>
                                          <And>
                                             <Eq>
                                                <FieldRef Name='{0}' />
                                                <Value Type='Number'>{1}</Value>
                                             </Eq>
                                             <Eq>
                                                <FieldRef Name='{2}' />
                                                <Value Type='Number'>{3}</Value>
                                             </Eq>
                                          </And>
                                       </Where>", "ViewType", (int)viewType, "OrgChartDataSource", (int)dataSource);
            SPListItemCollection colViewItem;
            SPQuery qryViewItem;
            SPListItem spViewItem = null;

            SPWeb spWebSite = SPControl.GetContextWeb(System.Web.HttpContext.Current);
            string WebURL = spWebSite.Url;
            using (SPSite spSiteGetView = new SPSite(WebURL))
            {
                using (SPWeb webGetView = spSiteGetView.OpenWeb())
                {
                    try
                    {
                        webGetView.AllowUnsafeUpdates = true;
                        qryViewItem = new SPQuery();
                        qryViewItem.Query = camlQuery;
                        colViewItem = webGetView.Lists[viewListName].GetItems(qryViewItem);
                        // When no view exists for this pair, the method returns null, and the
                        // caller must handle that.
                        if (colViewItem != null && colViewItem.Count > 0)
                        {
                            spViewItem = colViewItem[0];
                        }
                        else
                        {
                            spViewItem = null;
                        }
                    }
                    catch
                    {
                        throw;
                    }
                    finally
                    {
                        webGetView.AllowUnsafeUpdates = false;
                    }
                }
            }
            return spViewItem;
        }
        /// <summary>
        /// This method is used to get the default view item.
        /// </summary>
        /// <param name="viewListName">The view list name.</param>
        /// <returns>The default view item.</returns>
        internal static SPListItem GetDefaultViewItem(string viewListName)
        {
            // Unlike the other readers, this uses the context web directly, so it is not disposed
            // here.
            SPWeb web = SPContext.Current.Web;

            // Filling the template gives <Where><Eq><FieldRef Name="DefaultView" /><Value
            // Type="Boolean">1</Value></Eq></Where>.
            string strView = string.Format(CultureInfo.InvariantCulture,
                CAML_GET_VIEW_WHERE, "DefaultView", "Boolean", "1");

            SPListItemCollection colViewItem = null;
            try
            {
                // Any exception from the query is swallowed. colViewItem then stays null and the
                // method returns null, as if no default existed.
                colViewItem = Utilities.GetCamlQueryResult(web, viewListName,
                                                       strView, false);
            }
            catch
            {
            }
            if (colViewItem != null && colViewItem.Count > 0)
            {
                // With more than one default, the item at index 0 keeps the flag and is returned.
                // Every later item is set to false and saved. Which item is first depends on the
                // order in which Utilities.GetCamlQueryResult returns them.
                if (colViewItem.Count > 1)
                {
                    //Fix wrong default view items occurred caused by user's abnormal operations
                    try
                    {
                        // The flag is set on the web of the first item. All the items come from
                        // the same list query, so they share that web. The finally block clears it
                        // even if an Update fails.
                        colViewItem[0].Web.AllowUnsafeUpdates = true;
                        for (int i = 1; i < colViewItem.Count; i++)
                        {
                            colViewItem[i]["DefaultView"] = false;
                            colViewItem[i].Update();
                        }
                    }
                    catch
                    {
                        throw;
                    }
                    finally
                    {
                        colViewItem[0].Web.AllowUnsafeUpdates = false;
                    }
                    return colViewItem[0];
                }
                return colViewItem[0];
            }
            return null;
        }
        #endregion

        #region METHODS RELATED TO USERINFOLIST
        /// <summary>
        /// This function retrieves unique department names from the User Information List.
        /// </summary>
        /// <param name="StrUserInfoListName">The list name.</param>
        /// <returns></returns>
        public static DataTable GetDepartmentNamesFromList(string StrUserInfoListName)
        {
            SPListItemCollection collList;
            DataTable dtTemp = null;
            SPWeb spWebSite = null;
            // Uses the URL of the site collection, not the current web, so the query runs on the
            // root web.
            spWebSite = SPControl.GetContextWeb(System.Web.HttpContext.Current);
            string WebURL = spWebSite.Site.Url;
            using (SPSite spSiteGetContGetDepartm = new SPSite(WebURL))
            {
                // RootWeb belongs to the SPSite and is disposed with it, which is why it has no
                // using block of its own.
                SPWeb webGetContGetDepartm = spSiteGetContGetDepartm.RootWeb;
                try
                {
                    webGetContGetDepartm.AllowUnsafeUpdates = true;
                    SPQuery spQuery = new SPQuery();
                    // The query holds only an OrderBy and no Where clause, so every item in the
                    // list is read. ViewFields limits the returned columns to Department.
                    spQuery.Query = GetQueryForAllDepartNames();
                    spQuery.ViewFields = "<FieldRef Name='Department'/>";
                    collList = webGetContGetDepartm.Lists[StrUserInfoListName].GetItems(spQuery);
                    if (collList != null && collList.Count > 0)
                    {

                        DataView dv = new DataView(collList.GetDataTable());
                        dv.Sort = Constants.PropertyNameDepartment;
                        // Isnull turns a null Department into the marker '<null>', and the filter
                        // then drops it; empty strings are dropped too. A department whose text is
                        // literally '<null>' would also be removed. ToTable with distinct true
                        // keeps one row per value. For example, HR, null, '', HR, IT become HR and
                        // IT.
                        dv.RowFilter = ("NOT Isnull(" + Constants.PropertyNameDepartment + ",'<null>') = '<null>'" + " AND NOT " + Constants.PropertyNameDepartment + " = ''");
                        dtTemp = dv.ToTable("Department", true, new string[] { Constants.PropertyNameDepartment });
                    }

                }
                catch
                {
                    throw;
                }
                finally
                {
                    webGetContGetDepartm.AllowUnsafeUpdates = false;

                }
            }
            // The result is null when the list has no items. GetMatchingDepartments returns an
            // empty table in that case instead.
            return dtTemp;
        }


        /// <summary>
        /// This function retrieves all the custom properties from the User Information List.
        /// </summary>
        /// <param name="StrUserInfoListName">The SPList you would like to extract SPFields from</param>
        /// <returns></returns>
        public static SPFieldCollection GetAllProperties(string StrUserInfoListName)
        {
            SPFieldCollection Fieldcolletion = null;
            // Opens the web at the context site collection URL and returns the Fields of the named
            // list there. The list is looked up by the name passed in.
            string WebURL = SPControl.GetContextSite(System.Web.HttpContext.Current).Url;
            using (SPSite spSiteGetAllProp = new SPSite(WebURL))
            {
                using (SPWeb webGetAllProp = spSiteGetAllProp.OpenWeb())
                {
                    SPList spList = webGetAllProp.Lists[StrUserInfoListName];
                    Fieldcolletion = spList.Fields;
                }
            }
            return Fieldcolletion;
        }

        /// <summary>
        /// This function retrieves all the custom properties from the User Information List.
        /// </summary>
        /// <param name="UserInfoListName">The SPList which you would like to extract SPFields from</param>
        /// <returns></returns>
        public static SPFieldCollection GetAllProperties(SPList UserInfoListName)
        {
            SPFieldCollection Fieldcolletion = null;
            // Simply returns the Fields of the list passed in. A null list throws
            // NullReferenceException.
            Fieldcolletion = UserInfoListName.Fields;
            return Fieldcolletion;
        }

        /// <summary>
        /// This method is used to get query to get department names.
        /// </summary>
        /// <returns>Query used to get all department name in the User Information list.</returns>
        private static string GetQueryForAllDepartNames()
        {
            // Only sorts by Department; it has no filter, as described in
            // GetDepartmentNamesFromList.
            StringBuilder sbQuery = new StringBuilder();
            sbQuery.Append("<OrderBy><FieldRef Name='Department'/></OrderBy>");
            return sbQuery.ToString();
        }
        #endregion

        #region METHOD TO GET DEPARTMENT NAMES USING SEARCH SERVICE
        /// <summary>
        /// This funciton retrieves unique department names from the Search.
        /// </summary>
        /// <param name="strContextSiteUrl"></param>
        /// <returns></returns>
        public static DataTable GetAllDepartmentNames(string strContextSiteUrl)
        {
            DataTable resultTableForAllDepartments = new DataTable();

            using (SPSite site = new SPSite(strContextSiteUrl))
            {
                // The search context is taken from the site at the given URL, so the results
                // depend on the search service linked to that site.
                ServerContext context = ServerContext.GetContext(site);

                using (KeywordQuery keywordQuery = new KeywordQuery(context))
                {
                    //// The "people" scope is used to avoid getting other kind of search results than User Profile items
                    keywordQuery.ResultTypes = ResultType.RelevantResults;
                    keywordQuery.EnableStemming = true;
                    // TrimDuplicates removes duplicate result rows, not repeated department
                    // values. Many people share a department, so the DataView further down does
                    // the real de-duplication.
                    keywordQuery.TrimDuplicates = true;
                    keywordQuery.StartRow = 0;
                    // Only up to Constants.FullTextQueryRowLimit people rows are read. A
                    // department that appears only beyond that limit does not show up in the
                    // result.
                    keywordQuery.RowLimit = Constants.FullTextQueryRowLimit;
                    keywordQuery.QueryText = string.Format("scope:\"{0}\"", "people");
                    keywordQuery.SortList.Add("Rank", SortDirection.Ascending);
                    keywordQuery.SelectProperties.Add("Department");

                    ResultTableCollection resultTableCollection = keywordQuery.Execute();

                    ResultTable resultTable = resultTableCollection[ResultType.RelevantResults];
                    // Load reads the whole ResultTable into the DataTable. The table itself is
                    // never null here, so the real test below is the row count.
                    resultTableForAllDepartments.Load(resultTable, LoadOption.OverwriteChanges);
                    if (resultTableForAllDepartments != null && resultTableForAllDepartments.Rows != null
                        && resultTableForAllDepartments.Rows.Count > 0)
                    {
                        DataView dv = new DataView(resultTableForAllDepartments);
                        dv.Sort = Constants.PropertyNameDepartment;
                        dv.RowFilter = ("NOT Isnull(" + Constants.PropertyNameDepartment +
                            ",'<null>') = '<null>'" + " AND NOT " +
                            Constants.PropertyNameDepartment + " = ''");

                        // Uses the same null and empty filter and the same distinct projection as
                        // GetDepartmentNamesFromList. When there are no rows, the method returns
                        // null.
                        return dv.ToTable("Department", true, new string[] { Constants.PropertyNameDepartment });
                    }
                    else
                    {
                        return null;
                    }
                }
            }

        }
        #endregion

        internal static DataTable GetMatchingDepartments(string contextSiteUrl,
            string departmentName)
        {
            using (SPSite site = new SPSite(contextSiteUrl))
            {
                // Reads the list named Constants.ChartUserInfoListName on the root web of the site
                // collection at contextSiteUrl.
                SPList listUserInfo = site.RootWeb.Lists[
                    Constants.ChartUserInfoListName];
                SPView defaultView = listUserInfo.DefaultView;
                // The query starts from the list's default view. Its Where clause and ViewFields
                // are replaced below, but other settings of that view, such as its row limit,
                // still apply.
                SPQuery query = new SPQuery(defaultView);
                string camlQuery = @"<Where>
                                        <BeginsWith>
                                           <FieldRef Name='Department' />
                                           <Value Type='Text'>{0}</Value>
                                         </BeginsWith>
                                    </Where>";

                // SecurityElement.Escape encodes XML special characters, so a name like R&D
                // becomes R&amp;D and keeps the CAML well formed. BeginsWith makes Fin match both
                // Finance and Financial Services.
                query.Query = string.Format(camlQuery, System.Security.SecurityElement.Escape(departmentName));

                query.ViewFields = "<FieldRef Name='Department'/>";
                SPListItemCollection resultTable = listUserInfo.GetItems(query);

                if (resultTable != null && resultTable.Count > 0)
                {
                    // ParseDepartments returns a list here, possibly empty, because Count is above
                    // zero. Distinct with OrdinalIgnoreCase merges Sales and SALES and keeps the
                    // first spelling seen.
                    IEnumerable<string> distinctDepartments = ParseDepartments(resultTable);
                    distinctDepartments = distinctDepartments
                        .Select(p => p)
                         .Distinct(StringComparer.OrdinalIgnoreCase);
                    // populate the DataTable
                    DataTable finalDataTable = IEnumerableToDataTable(distinctDepartments);
                    return finalDataTable;
                }
                else
                {
                    // With no matches, the method returns an empty table that still has the
                    // Department column, so callers can bind it without a null check.
                    DataTable dataTable = new DataTable();
                    DataColumn column = new DataColumn("Department");
                    dataTable.Columns.Add(column);
                    return dataTable;
                }
            }
        }


        internal static DataTable GetMatchingDepartments(string contextSiteUrl,
            string departmentName, string userInfolistUrl)
        {
            // Same as the other overload, except the list comes from the given user information
            // list URL through Utilities.GetSPListFromUrl, not from the root web.
            SPList listUserInfo = Utilities.GetSPListFromUrl(userInfolistUrl);
            SPView defaultView = listUserInfo.DefaultView;
            SPQuery query = new SPQuery(defaultView);
            string camlQuery = @"<Where>
                                        <BeginsWith>
                                           <FieldRef Name='Department' />
                                           <Value Type='Text'>{0}</Value>
                                         </BeginsWith>
                                    </Where>";

            // The same escaping and BeginsWith prefix match as the other overload.
            query.Query = string.Format(camlQuery, System.Security.SecurityElement.Escape(departmentName));

            query.ViewFields = "<FieldRef Name='Department'/>";
            SPListItemCollection resultTable = listUserInfo.GetItems(query);

            if (resultTable != null && resultTable.Count > 0)
            {
                // Same de-duplication as the other overload: case-insensitive, keeping the first
                // spelling seen.
                IEnumerable<string> distinctDepartments = ParseDepartments(resultTable);
                distinctDepartments = distinctDepartments
                    .Select(p => p)
                     .Distinct(StringComparer.OrdinalIgnoreCase);
                // populate the DataTable
                DataTable finalDataTable = IEnumerableToDataTable(distinctDepartments);
                return finalDataTable;
            }
            else
            {
                // Returns an empty one-column table rather than null when nothing matches.
                DataTable dataTable = new DataTable();
                DataColumn column = new DataColumn("Department");
                dataTable.Columns.Add(column);
                return dataTable;
            }
        }

        /// <summary>
        /// This function converts a string enumerable to a DataTable 
        /// with a single column "Department"
        /// </summary>
        /// <param name="departments">The input string enumerable</param>
        /// <returns>A Data Table</returns>
        private static DataTable IEnumerableToDataTable(IEnumerable<string> departments)
        {
            // Each input string becomes one row in the single Department column, in enumeration
            // order. A null sequence would throw in the foreach loop.
            DataTable dt = new DataTable();
            DataColumn column = new DataColumn("Department");
            dt.Columns.Add(column);
            foreach (string department in departments)
            {
                DataRow row = dt.NewRow();
                row.BeginEdit();
                row["Department"] = department;
                row.EndEdit();

                dt.Rows.Add(row);
            }
            return dt;
        }

        /// <summary>
        /// This function takes a SPListItemCollection and uses LINQ to 
        /// return an Enumerable of string comprising of parsed Departments
        /// </summary>
        /// <param name="resultTable">The input SPListItemCollection that contains the result set</param>
        /// <returns>Enumerable of Departments</returns>
        private static IEnumerable<string> ParseDepartments(SPListItemCollection resultTable)
        {
            // The result is null for a null or empty collection. Otherwise it is a list of each
            // item's non-empty Department text in collection order, with duplicates still present.
            List<string> resultTableResult = null;

            if (resultTable != null)
            {
                int resultCount = resultTable.Count;

                if (resultCount > 0)
                {
                    resultTableResult = new List<string>();
                    foreach (SPListItem spListItem in resultTable)
                    {
                        // A missing value reads as null, and the IsNullOrEmpty test below then
                        // skips that item.
                        string queryResult = (spListItem[Constants.PropertyNameDepartment] == null) ?
                           null : (spListItem[Constants.PropertyNameDepartment]).ToString();

                        if (!string.IsNullOrEmpty(queryResult))
                        {
                            string departmentType = resultTable.List.Fields[
                                Constants.PropertyNameDepartment].Type.ToString();
                            Utilities.ParseValueFromStringArrayObjectToString(
                                queryResult, departmentType, ", ");
                            resultTableResult.Add(queryResult);
                        }
                    }
                }
            }
            return resultTableResult;
        }

        /// <summary>
        /// This function checks whether the given list exists on the 
        /// input web
        /// </summary>
        /// <param name="webUrl">The url of the input web</param>
        /// <param name="listName">The name of the list</param>
        /// <returns>True if list exists; false otherwise</returns>
        internal static bool IsListExists(string webUrl, string listName)
        {
            // Opens the web at webUrl and checks every list there.
            using (SPSite taxSite = new SPSite(webUrl))
            {
                using (SPWeb site = taxSite.OpenWeb())
                {
                    foreach (SPList item in site.Lists)
                    {
                        // Matches on the list Title, not its internal name. string.Equals here is
                        // ordinal and case-sensitive, so "Views" does not match "views".
                        if (item.Title.Equals(listName))
                        {
                            return true;
                        }
                    }
                    // no list exists with the given list name
                    return false;
                }
            }
        }

        /// <summary>
        /// This function creates a list with listName on the input
        /// web url
        /// </summary>
        /// <param name="webUrl">The input Web url</param>
        /// <param name="listName">The input list name</param>
        /// <param name="listTemplateName">The template name of the list</param>
        internal static bool CreateList(string webUrl,
            string listName, string listTemplateName)
        {
            // The list is created from the template whose internal name matches, ignoring case. If
            // no template matches, an Exception with a localized message is thrown and nothing is
            // created.
            using (SPSite site = new SPSite(webUrl))
            {
                using (SPWeb web = site.OpenWeb())
                {
                    try
                    {
                        web.AllowUnsafeUpdates = true;
                        SPListTemplate spListTemplate = GetListTemplte(web, listTemplateName);
                        if (spListTemplate != null)
                        {
                            // The description is normally the list name itself. Only the
                            // colour-codes template gets a localized description instead.
                            string listDescription = listName;
                            if (listTemplateName == "CysaVikColourCodes")
                            {
                                listDescription = Utilities.GetLocalizedString("ColourCoding_ListDescr");
                            }
                            // Lists.Add fails when a list with the same title already exists.
                            // Callers can check this first with IsListExists.
                            Guid id = web.Lists.Add(listName, listDescription, spListTemplate);
                            SPList spList = web.Lists[id];
                            // Every new list is hidden except the chart user information list and
                            // the colour-codes list. Those two stay visible in the site.
                            if (listName != Constants.ChartUserInfoListName && listName != "CysaVik Colour Codes")
                            {
                                spList.Hidden = true;
                            }
                            spList.Update();
                            web.Update();
                            return true;
                        }
                        else
                        {
                            throw (new Exception(Utilities.GetLocalizedString("CreateView_ListTemplateAbsent")));
                        }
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
            }
        }

        /// <summary>
        /// Like the first overload, but the description is always the list name and the list is
        /// always hidden. actionWhenCreate runs only after the list and web are saved.
        /// </summary>
        internal static bool CreateList(string webUrl, string listName,
            string listTemplateName, Action actionWhenCreate)
        {
            using (SPSite site = new SPSite(webUrl))
            {
                using (SPWeb web = site.OpenWeb())
                {
                    try
                    {
                        web.AllowUnsafeUpdates = true;
                        SPListTemplate spListTemplate = GetListTemplte(web, listTemplateName);
                        if (spListTemplate != null)
                        {
                            Guid id = web.Lists.Add(listName, listName, spListTemplate);
                            SPList spList = web.Lists[id];
                            spList.Hidden = true;
                            spList.Update();
                            web.Update();
                            // The callback runs while AllowUnsafeUpdates is still true on this
                            // web. If it throws, the list already exists, and the exception
                            // reaches the caller instead of true.
                            actionWhenCreate.Invoke();
                            return true;
                        }
                        else
                        {
                            throw (new Exception(Utilities.GetLocalizedString("CreateView_ListTemplateAbsent")));
                        }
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
            }
        }

        /// <summary>
        /// Scans the web's templates and returns the first one whose internal name matches, using
        /// invariant culture and ignoring case. A null web or no match returns null, which both
        /// CreateList overloads turn into an exception.
        /// </summary>
        private static SPListTemplate GetListTemplte(SPWeb web, string listTemplateName)
        {
            if (web != null)
            {
                SPListTemplateCollection spListTemplates = web.ListTemplates;
                foreach (SPListTemplate spListTemplate in spListTemplates)
                {
                    if (spListTemplate.InternalName.Equals(listTemplateName,
                        StringComparison.InvariantCultureIgnoreCase))
                    {
                        return spListTemplate;
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// Adds one item to the named list on the caller's web. It copies each dictionary key into
        /// the field of that name and saves everything with a single Update. AllowUnsafeUpdates is
        /// not touched here, so the caller must set it if the request needs it.
        /// </summary>
        internal static void AddRestrictedFieldsItem(Dictionary<string, object> itemFields, SPWeb web, string listName)
        {
           
            SPList spList = web.Lists[listName];
            SPListItem item = spList.Items.Add();

            foreach (string fieldName in itemFields.Keys)
            {
                item[fieldName] = itemFields[fieldName];
            }
            item.Update();
        }

        #region private fields
        /// <summary>
        /// Placeholders are field name, value type and value, in that order. GetDefaultViewItem
        /// fills them with DefaultView, Boolean and 1.
        /// </summary>
        private static string CAML_GET_VIEW_WHERE = @"<Where><Eq><FieldRef Name=""{0}"" /><Value Type=""{1}"">{2}</Value></Eq></Where>";

        #endregion

        /// <summary>
        /// Returns true when at least one item in the list at strUserInfoListUrl has an AccountName
        /// exactly equal to accountName. The account name is XML-escaped before it goes into the
        /// query.
        /// </summary>
        public static bool IsProfileExists(string accountName, string strUserInfoListUrl)
        {
            string query = string.Format(@"<Where>
                                              <Eq>
                                                 <FieldRef Name='{0}' />
                                                 <Value Type='Text'>{1}</Value>
                                              </Eq>
                                           </Where>", "AccountName", System.Security.SecurityElement.Escape(accountName));

            // Only the manager property is requested as a select field. The method checks only
            // whether any item exists and reads none of the field values.
            List<string> fieldNames = new List<string>();
            fieldNames.Add(Constants.PropertyNameManager);

            SPList userListName = Utilities.GetSPListFromUrl(strUserInfoListUrl);
            // The query runs against the root web of the current context site collection, with the
            // list resolved from the given URL.
            SPListItemCollection collectn =  Utilities.GetCamlQueryResultWithSelectFields(SPContext.Current.Site.RootWeb, userListName, fieldNames, query, false);
            if (collectn != null && collectn.Count > 0)
            {
                return true;
            }
            return false;
        }
    }
}
