/*
 * Keeps a hidden people list in the site collection's root web. It can create that list from a
 * named list template and check whether it exists. It can add account rows with their conditions,
 * add condition-only rows, delete rows by ID and read the list back through its default view. It
 * also looks up field display titles in a second list. Most methods open their own SPSite from the
 * current request's site URL and dispose it on exit. The add, delete and read methods find the
 * list by name through the Lists indexer, so the list must exist before they run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using SyviTra.Common;
using BraleTo.SharePoint.CysaVik.Common;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using System.Web;
using Microsoft.SharePoint.Administration;
using BraleTo.SharePoint.CysaVik.Expressions;

namespace BraleTo.SharePoint.CysaVik.Data
{
    internal class ManagePeopleData
    {
        /// <summary>
        /// Adds one row for each account name that has no stored row for this data source, and
        /// gives each row the expression at the same index as its name. listItemElements and
        /// expression are parallel lists, and both are changed in place, so the caller sees the
        /// skipped entries removed. Example: names [A, B, C] with expressions [e1, e2, e3], plus a
        /// stored row 'b' for the same source, leave [A, C] and [e1, e3], and rows 'a' and 'c' are
        /// added.
        /// </summary>
        internal static void AddListItems(string listName, List<string> listItemElements, List<string> expression, int dataSource)
        {           
                using (SPSite objSite = new SPSite(SPContext.Current.Site.Url))
                {
                    SPWeb objWeb = objSite.RootWeb;
                    SPList objList = objWeb.Lists[Constants.ManagePeopleListName];
                    // Lets the item updates below run without a form digest check. The flag is
                    // cleared again after the outer catch, so it is also reset after a failure
                    // that was logged.
                    objWeb.AllowUnsafeUpdates = true;
                    try
                    {
                        if (objList != null && listItemElements != null)
                        {
                            SPQuery query = new SPQuery();
                            // The query narrows the read to rows whose AccountDisplayName matches
                            // one of the names. The loop below still checks the name
                            // case-insensitively and also checks the data source.
                            query.Query = Utilities.GetQueryWithOrConditions(listItemElements, "AccountDisplayName");
                            SPListItemCollection collListItem = objList.GetItems(query); 
                            foreach (SPListItem objMpItem in collListItem)
                            {
                                // The account and its expression are removed together, so the
                                // remaining accounts keep their own expressions.
                                if (listItemElements.Contains(objMpItem["AccountDisplayName"].ToString(), StringComparer.InvariantCultureIgnoreCase) && string.Compare(objMpItem["DataSource"].ToString(), dataSource.ToString()) ==0)
                                {
                                    // Contains and FindIndex use the same case-insensitive
                                    // comparison, so the index is always found. Only the first
                                    // matching occurrence is removed, so a name passed twice with
                                    // one stored row is still added once.
                                    int index = listItemElements.FindIndex(a => a.Equals(objMpItem["AccountDisplayName"].ToString(), StringComparison.InvariantCultureIgnoreCase));
                                    listItemElements.RemoveAt(index);
                                    expression.RemoveAt(index);
                                }
                            }
                            // Each remaining name has its own try, so a failing Update is logged
                            // and the other names are still added. Account rows are written with
                            // HideOption 0, while the condition-only overload writes 1.
                            for (int i = 0; i < listItemElements.Count; i++)
                            {
                                try
                                {
                                    SPListItem objItem = objList.Items.Add();
                                    // The name is stored in lower case whatever case the caller
                                    // passed, so 'Ann' is stored as 'ann'.
                                    objItem["AccountDisplayName"] = listItemElements[i].ToLowerInvariant();
                                    objItem["DataSource"] = dataSource;
                                    objItem["HideOption"] = Convert.ToInt32(0);
                                    objItem["PolishCondition"] = expression[i];
                                    objItem.Update();
                                }
                                catch (Exception ex)
                                {
                                    Utilities.LogException(ex, typeof(ManagePeopleData));
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Utilities.LogException(ex, typeof(ManagePeopleData));
                    }
                    objWeb.AllowUnsafeUpdates = false;
                }         
        }

        /// <summary>
        /// Adds one condition-only row with HideOption 1 for the given data source. Nothing is
        /// added if a row with the same condition text (compared case-insensitively) and the same
        /// data source already exists. A null or empty condition adds nothing.
        /// </summary>
        internal static void AddListItems(string listName, string polishCondition, int dataSource)
        {
            using (SPSite objSite = new SPSite(SPContext.Current.Site.Url))
            {
                SPWeb objWeb = objSite.RootWeb;
                SPList objList = objWeb.Lists[Constants.ManagePeopleListName];
                if (objList != null && !string.IsNullOrEmpty(polishCondition))
                {
                    SPQuery query = new SPQuery();
                    // The one-element list feeds the OR-query helper and also works as a found
                    // flag. It is cleared when a matching row turns up, and the method then
                    // returns without adding.
                    List<string> listOfPolishCond = new List<string>();
                    listOfPolishCond.Add(polishCondition);
                    query.Query = Utilities.GetQueryWithOrConditions(listOfPolishCond, "PolishCondition");
                    SPListItemCollection collListItem = objList.GetItems(query);
                    foreach (SPListItem objMpItem in collListItem)
                    {
                        // A condition already stored for this data source is not stored again.
                        if (listOfPolishCond.Contains(objMpItem["PolishCondition"].ToString(), StringComparer.InvariantCultureIgnoreCase) && (objMpItem["DataSource"]).ToString().Equals(dataSource.ToString(), StringComparison.OrdinalIgnoreCase))
                        {
                            listOfPolishCond.Clear();
                        }
                    }
                    if (listOfPolishCond.Count == 0)
                    {
                        return;
                    }
                    SPListItem objItem = objList.Items.Add();
                    objItem["PolishCondition"] = polishCondition;
                    objItem["DataSource"] = dataSource;
                    objItem["HideOption"] = Convert.ToInt32(1);
                    objItem.Update();                       
                }
            }
        }

        /// <summary>
        /// Deletes each row whose ID is listed, and opens the site only when there is at least one
        /// ID, so listnameElements must not be null. A failure for one ID, such as an ID that no
        /// longer exists, is swallowed and the remaining IDs are still processed.
        /// </summary>
        internal static void DeleteListItems(string listName, List<int> listnameElements, int dataSource)
        {
            if (listnameElements.Count > 0)
            {
                using (SPSite objSite = new SPSite(SPContext.Current.Site.Url))
                {
                    SPWeb objWeb = objSite.RootWeb;
                    SPList objList = objWeb.Lists[Constants.ManagePeopleListName];
                    SPListItem objMpItem;
                    foreach (int id in listnameElements)
                    {
                        try
                        {
                            objMpItem = objList.GetItemById(id);
                            if (objMpItem != null)
                            {
                                objMpItem.Delete();
                            }
                        }
                        catch { }
                    };
                }
            }
        }

        /// <summary>
        /// Reads the rows selected by the list's default view, with the returned fields limited to
        /// AccountName. It uses the current context's root web instead of opening its own SPSite.
        /// </summary>
        internal static SPListItemCollection GetManagePeopleList()
        {
            //getting the current web
            SPWeb objWeb = SPContext.Current.Site.RootWeb;
            SPList objList = objWeb.Lists[Constants.ManagePeopleListName];
            SPListItemCollection objCollItem;
            SPView objView = objList.DefaultView;
            SPQuery query = new SPQuery(objView);
            query.ViewFields = string.Format("<FieldRef Name='{0}'/>", "AccountName");
            objCollItem = objList.GetItems(query);
            return objCollItem;
        }

        /// <summary>
        /// Creates the list from the template found by GetViewListTemplte, with an empty
        /// description, and sets it hidden. Returns true once created. When the template is missing
        /// it throws an exception with a localized message instead of returning false.
        /// </summary>
        internal static bool CreateList()
        {
            SPWeb objApplicationWeb = SPControl.GetContextWeb(HttpContext.Current);
            string strWebUrl = objApplicationWeb.Site.Url;
            using (SPSite site = new SPSite(strWebUrl))
            {
                using (SPWeb objWeb = site.OpenWeb())
                {
                    objWeb.AllowUnsafeUpdates = true;
                    SPListTemplate viewListTemplate = GetViewListTemplte(objWeb);
                    if (viewListTemplate != null)
                    {
                        Guid guid = objWeb.Lists.Add(Constants.ManagePeopleListName, "", viewListTemplate);
                        SPList list = objWeb.Lists[guid];
                        list.Hidden = true;
                        list.Update();
                        objWeb.Update();
                        objWeb.AllowUnsafeUpdates = false;
                       
                        return true;
                    }
                    else
                    {
                        throw new Exception((string)HttpContext.GetGlobalResourceObject("CcPeopleDirectoryResources", "WP_ViewListTemplate", CultureInfo.CurrentCulture));
                    }
                }
            }

        }

        /// <summary>
        /// Compares titles case-insensitively across the lists of the site's root web, where the
        /// list is read and written.
        /// </summary>
        internal static bool IsListExists()
        {
            SPWeb objApplicationWeb = SPControl.GetContextWeb(HttpContext.Current);
            string strWebUrl = objApplicationWeb.Site.Url;
            using (SPSite site = new SPSite(strWebUrl))
            {
                using (SPWeb objWeb = site.OpenWeb())
                {
                    foreach (SPList list in objWeb.Lists)
                    {
                        // Both titles are lower-cased with the invariant culture, so a list whose
                        // title differs only in case counts as found.
                        if (list.Title.ToLower(CultureInfo.InvariantCulture) == Constants.ManagePeopleListName.ToLower(CultureInfo.InvariantCulture))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the first template in the web whose name equals the given template name ignoring
        /// case. Returns null when web is null or no template matches.
        /// </summary>
        private static SPListTemplate GetViewListTemplte(SPWeb web)
        {
            if (web != null)
            {
                SPListTemplateCollection collectin = web.ListTemplates;
                foreach (SPListTemplate template in collectin)
                {
                    if (template.Name.ToLower(CultureInfo.InvariantCulture) == "CysaVikManagePeopleList".ToLower(CultureInfo.InvariantCulture))
                        return template;
                }
            }
            return null;
        }


        /// <summary>
        /// Maps each given field name to the title of that field in the chart user info list. A
        /// name whose lookup throws or finds nothing maps to itself. Example: for [Department, Xyz]
        /// where only Department exists, the result is {Department: its field title, Xyz: Xyz}. A
        /// name given twice makes Dictionary.Add throw.
        /// </summary>
        internal static Dictionary<string, string> GetPropertyDisplayNameLocalized(string[] profileProperties)
        {
            Dictionary<string, string> propertiesWithDisplayNames = new Dictionary<string, string>();
            SPSite site = SPControl.GetContextSite(HttpContext.Current);
            //To avoid FxCop 2.0 'avoiding call to method with a lot of overloads' error, uri is retrived to avoid call 
            // to multiple overloads that takes form different types of object and return url.
            string strWebUrl = site.Url;
            using (SPSite siteObj = new SPSite(strWebUrl))
            {
                SPWeb objWeb = siteObj.RootWeb;
                SPList objList = objWeb.Lists[Constants.ChartUserInfoListName];

                for (int i = 0; i < profileProperties.Length; i++)
                {
                    SPField field = null;
                    try
                    {
                        field = objList.Fields.GetField(profileProperties[i]);
                    }
                    catch
                    {
                        //ignore exception and add field with the same name as field name
                    }
                    if (field != null)
                    {
                        propertiesWithDisplayNames.Add(profileProperties[i], field.Title);
                    }
                    else
                    {
                        propertiesWithDisplayNames.Add(profileProperties[i], profileProperties[i]);
                    }
                }
            }
            return propertiesWithDisplayNames;

        }
    }
}
