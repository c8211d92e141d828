/*
 * Static helpers for the business layer: DataTable projection and row-filter escaping, string and
 * per-web-part name building, id generation, a same-host URL check, client alerts, a registry
 * check and resource lookup. The hidden-user methods work together. RemoveHiddenUsers reads a
 * comma-separated account list, flags those rows through UpdateHiddenUserColumn, then reattaches
 * each hidden user's reports to that user's manager before deleting the row. The flag column is
 * the one MapSearchResultTableColumns adds, so that call must come first.
 */
using System;
using System.Data;

using System.Globalization;

using System.Web;
using System.Web.Hosting;

using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint;
using OrgChart_DAL;
using OrgChart_DAL.Constants;

using System.Web.UI;

namespace OrgChart_BOL
{
    public class Utils
    {

        #region Static Methods

        /// <summary>
        /// Returns a new table holding only the named columns, with one row per distinct
        /// combination. Select sorts the rows on those columns, so equal combinations sit next to
        /// each other and comparing each row with the last kept row is enough. Example:
        /// (A,1),(B,2),(A,1) sorts to (A,1),(A,1),(B,2) and yields (A,1),(B,2).
        /// </summary>
        public static DataTable SelectDistinct(DataTable SourceTable, params string[] FieldNames)
        {

            if (FieldNames == null || FieldNames.Length == 0)
            {
                throw new ArgumentNullException("FieldNames");
            }

            // Every slot starts null, and FieldValuesAreEqual treats a null slot as unequal, so
            // the first ordered row is always kept.
            object[] lastValues = new object[FieldNames.Length];
            DataTable newTable = new DataTable();

            foreach (string fieldName in FieldNames)
            {
                newTable.Columns.Add(fieldName, SourceTable.Columns[fieldName].DataType);
            }

            DataRow[] orderedRows = SourceTable.Select("", string.Join(", ", FieldNames));

            foreach (DataRow row in orderedRows)
            {
                if (!FieldValuesAreEqual(lastValues, row, FieldNames))
                {
                    newTable.Rows.Add(CreateRowClone(row, newTable.NewRow(), FieldNames));
                    SetLastValues(lastValues, row, FieldNames);
                }
            }

            return newTable;
        }

        /// <summary>
        /// Empty parts are not joined. AppendString("a", ",", "") gives "a" and AppendString("",
        /// ",", "b") gives "b"; only two non-empty parts get the delimiter, as in "a,b".
        /// </summary>
        public static string AppendString(string strSource, string strDelimiter, string strAppend)
        {


            if (string.IsNullOrEmpty(strAppend)) return strSource;
            if (string.IsNullOrEmpty(strSource)) return strAppend;

            return strSource + strDelimiter + strAppend;
        }

        private static bool FieldValuesAreEqual(object[] lastValues, DataRow currentRow, string[] fieldNames)
        {
            bool areEqual = true;
            for (int i = 0; i < fieldNames.Length; i++)
            {
                // Values are compared with object.Equals on the stored objects, so DBNull in the
                // last kept row matches DBNull in the current one.
                if (lastValues[i] == null || !lastValues[i].Equals(currentRow[fieldNames[i]]))
                {
                    areEqual = false;
                    break;
                }
            }

            return areEqual;
        }

        private static DataRow CreateRowClone(DataRow SourceRow, DataRow NewRow, string[] FieldNames)
        {
            // Can't use the ItemArray property because we don't want to overwrite the PK value
            foreach (string f in FieldNames)
            {
                NewRow[f] = SourceRow[f];
            }

            return NewRow;
        }

        /// <summary>
        /// Stores the kept row's values so the next sorted row is compared against it.
        /// </summary>
        private static void SetLastValues(object[] LastValues, DataRow SourceRow, string[] FieldNames)
        {
            for (int i = 0; i < FieldNames.Length; i++)
            {
                LastValues[i] = SourceRow[FieldNames[i]];
            }
        }

        /// <summary>
        /// Prefixes the web part id and '_' to the shared list-name constant, and returns an empty
        /// string when no id is given. The hidden-user and session-name variants below follow the
        /// same pattern.
        /// </summary>
        public static string Get1OrgChartViewListName(string strWepPartID)
        {

            if (!string.IsNullOrEmpty(strWepPartID))
                return strWepPartID + "_" + OrgChart_DAL.Constants.GeneralConstants.ChartViewListName; //for Version 1->2 migration view support
            else return string.Empty;
        }

        public static string Get1OrgChartHiddenUserListName(string strWepPartID)
        {

            if (!string.IsNullOrEmpty(strWepPartID))
                return strWepPartID + "_" + OrgChart_DAL.Constants.GeneralConstants.ChartHiddenUserListName;//for Version 2.3 hidden user support
            else return string.Empty;
        }

        public static string Get1OrgChartHiddenUserListNameForSPList(string strWepPartID)
        {

            if (!string.IsNullOrEmpty(strWepPartID))
                return strWepPartID + "_" + OrgChart_DAL.Constants.GeneralConstants.ChartHiddenUserListNameForSplist;// for Vesion 2.3 split list hidden user support
            else return string.Empty;
        }

        /// <summary>
        /// Returns a unique identifier based on current time and a GUID.
        /// </summary>
        public static string GenerateUniqueId()
        {
            // The product of (byte + 1) over the GUID's 16 bytes is computed in a long and wraps
            // on overflow in the default unchecked context. The current ticks are subtracted, and
            // the result is formatted as lowercase hex. A negative difference prints as 16-digit
            // two's-complement hex; for example, -1 gives ffffffffffffffff.
            long i = 1;
            Guid guid = Guid.NewGuid();

            foreach (byte b in guid.ToByteArray())
            {
                i *= ((int)b + 1);
            }

            return string.Format("{0:x}", i - DateTime.Now.Ticks);
        }

        /// <summary>
        /// A relative URL, or an http(s) one on the site's host: where a Source parameter may send the user.
        /// </summary>
        public static bool IsLocalUrl(string strUrl, string strSiteUrl)
        {
            Uri uri;
            // Input that does not parse as a URL is not local.
            if (!Uri.TryCreate(strUrl, UriKind.RelativeOrAbsolute, out uri))
            {
                return false;
            }
            if (!uri.IsAbsoluteUri)
            {
                // A relative URL is accepted unless it begins with '//', '\' or '/\', because
                // browsers can read those as pointing at another host. For example, '/sites/hr' is
                // local but '//other.host/x' is not.
                return !(strUrl.StartsWith("//") || strUrl.StartsWith("\\") || strUrl.StartsWith("/\\"));
            }
            return (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                && string.Equals(uri.Host, new Uri(strSiteUrl).Host, StringComparison.OrdinalIgnoreCase);
        }

        public static void Alert(string strMsg, Page page, object objThis)
        {

            // The message is encoded as an ECMAScript string literal before it goes inside the
            // alert call. The block is registered under objThis's type and the key 'AlertMessage',
            // so a second alert with the same type on the same page is not added.
            page.ClientScript.RegisterClientScriptBlock(objThis.GetType(), "AlertMessage", "alert('" + Microsoft.SharePoint.Utilities.SPHttpUtility.EcmaScriptStringLiteralEncode(strMsg) + "');", true);
        }

        public static string Get1OrgChartSessionName(string strWepPartID)
        {

            if (!string.IsNullOrEmpty(strWepPartID))
                return strWepPartID + "_" + OrgChart_DAL.Constants.RemoteMethodConstants.ChartSessionObjectName;
            else return string.Empty;
        }

        public static bool IsMossInstalled
        {
            get
            {
                // Reads BuildVersion under this key with elevated privileges. The result is true
                // only when that value parses to a version whose major number is 12; a missing key
                // or value gives false.
                string keyName = @"SOFTWARE\Microsoft\Office Server\12.0";
                bool returnMessage = false;
                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(keyName);
                    if (key != null)
                    {
                        string buildString = key.GetValue("BuildVersion") as string;
                        if (buildString != null)
                        {
                            Version version = new Version(buildString);

                            if (version.Major == 12)
                            {
                                returnMessage = true;
                            }
                        }
                    }
                });
                return returnMessage;
            }
        }

        public static string GetLocalizedString(string classKey, string key)
        {

            String localizedString = null;
            // Looks up the global resource for the current culture and returns that string, or
            // null when none is found.
            localizedString = (String)HttpContext.GetGlobalResourceObject(classKey, key, System.Globalization.CultureInfo.CurrentCulture);
            if (localizedString != null)
            {
                return localizedString;
            }

            return null;
        }


        public static string EncodeRowFilterValue(string StrRowFilter, bool IsUsedInLikeStatement)
        {

            // The input is HTML-decoded first, so '&amp;' becomes '&' before escaping. Outside
            // LIKE, only single quotes are doubled. In LIKE patterns, '%', '*', '[' and ']' are
            // wrapped in brackets so they match literally; for example, "50%'s" becomes
            // "50[%]''s".
            StrRowFilter = HttpUtility.HtmlDecode(StrRowFilter);
            if (!IsUsedInLikeStatement) return StrRowFilter.Replace("'", "''");

            string RetVal = "";
            foreach (char c in StrRowFilter.ToCharArray())
            {
                switch (c)
                {
                    case '%':
                    case '[':
                    case ']':
                    case '*':
                        RetVal += "[" + c + "]"; break;
                    case '\'':
                        RetVal += "''"; break;
                    default:
                        RetVal += c; break;
                }
            }
            return RetVal;
        }

        public static DataTable RemoveHiddenUsers(DataTable dtblUserProfiles, string strHiddenUserListName)
        {
            // An empty table gives null rather than the table itself.
            if ((dtblUserProfiles.Rows == null) || (dtblUserProfiles.Rows.Count == 0))
            {
                return null;
            }

            // The hidden users come back as one comma-separated string of account names.
            string strHiddenUsers = EmployeeNode.GetHiddenUsers(strHiddenUserListName);

            if (!String.IsNullOrEmpty(strHiddenUsers))
            {
                // Flags the listed rows before any removal; this needs the column added by
                // MapSearchResultTableColumns.
                UpdateHiddenUserColumn(ref dtblUserProfiles, strHiddenUsers);

                string[] strHiddenUser = strHiddenUsers.Split(",".ToCharArray());
                if (strHiddenUser != null && strHiddenUser.Length > 0)
                {
                    foreach (string username in strHiddenUser)
                    {
                        DataView dview = new DataView(dtblUserProfiles);
                        dview.RowFilter = "AccountName = '" + EncodeRowFilterValue(username, false) + "'";

                        string preserveManager = "";

                        // Example: if hidden user C is managed by M and has reports R1 and R2,
                        // then R1 and R2 get Manager M and C's row is deleted. Accounts are
                        // matched on AccountName and Manager through row filters with escaped
                        // quotes.
                        if (dview != null && dview.Count > 0)
                        {
                            // preserve the Hidden user's manager info for his reportees
                            preserveManager = dview.ToTable().Rows[0]["Manager"].ToString();
                            // A self-managed hidden user leaves the reportees without a manager.
                            if (string.Compare(preserveManager.TrimEnd(), username.TrimEnd(), !dtblUserProfiles.CaseSensitive, dtblUserProfiles.Locale) == 0)
                            {
                                preserveManager = "";
                            }


                            // set Hidden user's manager info to all his reportees to preserve the relationship
                            DataView dManagerView = new DataView(dtblUserProfiles);
                            dManagerView.RowFilter = "Manager = '" + EncodeRowFilterValue(username, false) + "'";
                            // Each assignment moves the row out of the filter, so the live view
                            // shrinks and the loop ends.
                            while (dManagerView.Count > 0)
                            {
                                dManagerView[0]["Manager"] = preserveManager;
                            }
                            // Remove the hidden user
                            dview.Delete(0);
                            // Committing after each delete keeps the views built for the next name
                            // free of deleted rows.
                            dtblUserProfiles.AcceptChanges();
                        }
                    }

                }
            }
            return dtblUserProfiles;
        }

        public static void UpdateHiddenUserColumn(ref DataTable dtblUserProfiles, string strHiddenUsers)
        {
            if (!String.IsNullOrEmpty(strHiddenUsers))
            {
                strHiddenUsers = EncodeRowFilterValue(strHiddenUsers, false);
                // Builds an IN list after doubling quotes in names, so 'a,b' becomes 'a','b'.
                strHiddenUsers = "'" + strHiddenUsers.Replace(",", "','") + "'";
                DataView dview = new DataView(dtblUserProfiles);
                dview.RowFilter = "AccountName in (" + strHiddenUsers + ")";
                foreach (DataRowView drow in dview)
                {
                    // Rows are flagged with the string "true" because the column is typed String.
                    drow[RemoteMethodConstants.HideUserPropertyName] = "true";
                }
                dtblUserProfiles.AcceptChanges();
            }
        }

        public static void MapSearchResultTableColumns(DataTable dtblSearchResult)
        {
            // Adds the String column that UpdateHiddenUserColumn writes; adding it to a table that
            // already has the column fails.
            dtblSearchResult.Columns.Add(RemoteMethodConstants.HideUserPropertyName, typeof(String));
        }
        #endregion
    }
}
