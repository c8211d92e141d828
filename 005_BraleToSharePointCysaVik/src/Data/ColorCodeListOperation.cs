/*
 * Fetches the color-code list items for one user data source. A CAML Where clause filters the
 * DataSource choice field, and Utilities runs that query against the named list. Any exception is
 * logged, and the caller then receives null.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.SharePoint;
using BraleTo.SharePoint.CysaVik.Common;

namespace BraleTo.SharePoint.CysaVik.Data
{
    class ColorCodeListOperation
    {
        internal static SPListItemCollection GetColorCodeItems(UserDataSource _dataSource, SPWeb site, string listName)
        {
            SPListItemCollection itemCollection = null;

            String query = GetQueryForGolorCodeItems(_dataSource);

            try
            {
                itemCollection = Utilities.GetCamlQueryResult(site, listName, query, true);
            }
            catch (Exception ex)
            {
                Utilities.LogException(ex, typeof(ColorCodeListOperation));
            }

            // This is null when the query threw, so callers must check it before iterating.
            return itemCollection;
        }

        private static string GetQueryForGolorCodeItems(UserDataSource _dataSource)
        {
            //1.Data source
            StringBuilder strQuery = new StringBuilder();
            strQuery.Append("<Where><Eq><FieldRef Name=\"DataSource\" /><Value Type=\"Choice\">");

            // The enum is cast to int: 0 becomes "User Profiles" and every other value becomes
            // "SharePoint List", so these texts must match the list's choice options exactly.
            strQuery.Append((int)_dataSource == 0 ? "User Profiles" : "SharePoint List");

            strQuery.Append("</Value></Eq></Where>");

            return strQuery.ToString();
        }
    }
}
