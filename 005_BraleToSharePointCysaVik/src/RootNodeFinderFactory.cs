/*
 * Picks the IRootNodeFinder a chart view uses to find the top of its chart. The choice depends on
 * three things: the collection type the caller will fill, the view's chart type and its data
 * source. The generic parameter is never used as data. It only selects one of two decision tables,
 * one for ProfileNodeCollection and one for TreeNodeCollection. Any other type falls back to a
 * single root taken from the view's RootAccountName. Each returned finder is given the view values
 * it needs, such as the department range value, the user info list URL and the search query limit.
 */
using System;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using System.Collections;
using BraleTo.SharePoint.CysaVik.Common;
using Microsoft.SharePoint;
using Microsoft.Office.Server;
using Microsoft.Office.Server.UserProfiles;
using Microsoft.Office.Server.Search.Administration;
using Microsoft.Office.Server.Search.Query;
using Microsoft.Office.Server.Search;
using System.Web;
using Microsoft.SharePoint.WebControls;

namespace BraleTo.SharePoint.CysaVik
{
    /// <summary>
    /// T is compared by exact type, so a subclass of either collection type skips both tables and
    /// takes the fallback at the end.
    /// </summary>
    static class RootNodeFinderFactory<T> where T : ICollection
    {
        /// <summary>
        /// Builds a new finder on each call, so nothing is cached or shared between callers.
        /// </summary>
        public static IRootNodeFinder CreateRootNodeFinder(ChartView view)
        {
            if (typeof(T).Equals(typeof(ProfileNodeCollection)))
            {
                switch (view.ChartType)
                {
                    case ChartType.Department:

                        // Department charts use the department property as the range field and
                        // OrgChartTypeValue as the value to match. Only the UserProfile source
                        // gets the SQL finder; every other source, SharePointList included, gets
                        // the CAML finder, which also needs the user info list URL.
                        switch (view.DataSource)
                        {
                            case UserDataSource.UserProfile:
                                return new SqlRangeRootNodeFinder
                                {
                                    RangeFieldName = CysaVik.Common.Constants.PropertyNameDepartment,
                                    RangeFieldValue = view.OrgChartTypeValue,
                                    SearchQueryLimit = view.SearchQueryLimit
                                };
                            default:
                                return new CamlRangeRootNodeFinder
                                {
                                    RangeFieldName = CysaVik.Common.Constants.PropertyNameDepartment,
                                    RangeFieldValue = view.OrgChartTypeValue,
                                    UserInfoListUrl = view.UserInfoListUrl,
                                    SearchQueryLimit = view.SearchQueryLimit
                                };
                        }

                    // Only this table handles Person, and here OrgChartTypeValue, not
                    // RootAccountName, becomes the single root. A Person chart built for
                    // TreeNodeCollection falls to that table's default and is rooted at
                    // RootAccountName instead.
                    case ChartType.Person:

                        return new SingleRootNodeFinder
                        {
                            SingleRootNode = view.OrgChartTypeValue
                        };

                    // In this table Organization ignores RootAccountName for the two known
                    // sources. The SQL finder is built with no settings, while the CAML finder
                    // gets the list URL and the query limit.
                    case ChartType.Organization:

                        switch (view.DataSource)
                        {
                            case UserDataSource.UserProfile:
                                return new SqlOrganisationRootNodeFinder();
                            case UserDataSource.SharePointList:
                                return new CamlOrganisationRootNodeFinder
                                {
                                    UserInfoListUrl = view.UserInfoListUrl,
                                    SearchQueryLimit = view.SearchQueryLimit
                                };
                            // Any other data source gets a single root taken from RootAccountName.
                            default:
                                return new SingleRootNodeFinder
                                {
                                    SingleRootNode = view.RootAccountName
                                };
                        }

                    default:
                        return new SingleRootNodeFinder
                        {
                            SingleRootNode = view.RootAccountName
                        };
                }
            }
            
            if (typeof(T).Equals(typeof(TreeNodeCollection)))
            {
                switch (view.ChartType)
                {
                    case ChartType.Department:

                        switch (view.DataSource)
                        {
                            case UserDataSource.UserProfile:
                                return new SqlRangeRootNodeFinder
                                {
                                    RangeFieldName = CysaVik.Common.Constants.PropertyNameDepartment,
                                    RangeFieldValue = view.OrgChartTypeValue,
                                    SearchQueryLimit = view.SearchQueryLimit
                                };
                            default:
                                return new CamlRangeRootNodeFinder
                                {
                                    RangeFieldName = CysaVik.Common.Constants.PropertyNameDepartment,
                                    RangeFieldValue = view.OrgChartTypeValue,
                                    UserInfoListUrl = view.UserInfoListUrl,
                                    SearchQueryLimit = view.SearchQueryLimit
                                };
                        }

                     // Unlike the profile table, a non-empty RootAccountName here wins over the
                     // data source. For example, SharePointList with an empty RootAccountName
                     // yields the CAML organisation finder, but with an account name set it yields
                     // a SingleRootNodeFinder rooted at that account.
                     case ChartType.Organization:

                        switch (view.DataSource)
                        {
                            case UserDataSource.UserProfile:
                                if (!string.IsNullOrEmpty(view.RootAccountName))
                                {
                                    return new SingleRootNodeFinder
                                    {
                                        SingleRootNode = view.RootAccountName
                                    };
                                }
                                else
                                {
                                    return new SqlOrganisationRootNodeFinder();
                                }
                            case UserDataSource.SharePointList:
                                if (!string.IsNullOrEmpty(view.RootAccountName))
                                {
                                    return new SingleRootNodeFinder
                                    {
                                        SingleRootNode = view.RootAccountName
                                    };
                                }
                                else
                                {
                                    return new CamlOrganisationRootNodeFinder
                                    {
                                        UserInfoListUrl = view.UserInfoListUrl,
                                        SearchQueryLimit = view.SearchQueryLimit
                                    };
                                }
                            default:
                                return new SingleRootNodeFinder
                                {
                                    SingleRootNode = view.RootAccountName
                                };
                        }

                   default:
                        return new SingleRootNodeFinder
                        {
                            SingleRootNode = view.RootAccountName
                        };
                }
            }

            // Reached when T is neither collection type; the view's chart type and data source are
            // then ignored.
            return new SingleRootNodeFinder
            {
                SingleRootNode = view.RootAccountName
            };
        }

        /// <summary>
        /// Skips the view entirely and roots the chart at the given account name, whatever T is.
        /// </summary>
        public static IRootNodeFinder CreateRootNodeFinder(string accountName)
        {
            return new SingleRootNodeFinder
            {
                SingleRootNode = accountName
            };
        }
    }
}
