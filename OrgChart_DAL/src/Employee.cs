/*
 * Reads and changes a web part's hidden-user list, the one whose items name the people left out of
 * the chart. ListStore creates the list and its AccountName field when they are missing. Account
 * names are matched without regard to case.
 */
namespace OrgChart_DAL
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.SharePoint;
    using OrgChart_DAL.Constants;

    /// <summary>The hidden-user list of a web part: one item (field AccountName) per person left out of the chart.</summary>
    public class Employee
    {
        /// <summary>
        /// Each call goes through ListStore, so the list is created first if it does not exist.
        /// </summary>
        public static SPListItemCollection GetHiddenUserList(string strHiddenUserListName)
        {
            return ListStore.HiddenUserList(strHiddenUserListName).Items;
        }

        /// <summary>
        /// Hides and unhides people. Each argument holds account names separated by commas, and by
        /// "|" between batches.
        /// </summary>
        public static void UpdateHiddenUsers(string strHideUsers, string strUnhideUsers, string strHiddenUserListName)
        {
            SPList list = ListStore.HiddenUserList(strHiddenUserListName);
            SPWeb web = list.ParentWeb;
            bool unsafeUpdates = web.AllowUnsafeUpdates;
            // Needed to write from a GET request; the finally block puts back the web's earlier
            // setting even when an update throws.
            web.AllowUnsafeUpdates = true;
            try
            {
                List<string> hidden = list.Items.Cast<SPListItem>().Select(i => Convert.ToString(i[ProfilePropertiesConstants.AccountName])).ToList();
                foreach (string account in Split(strHideUsers))
                {
                    if (!hidden.Contains(account, StringComparer.OrdinalIgnoreCase))
                    {
                        SPListItem item = list.Items.Add();
                        item[ProfilePropertiesConstants.AccountName] = account;
                        item.Update();
                        // Adding to the snapshot stops a name that repeats within strHideUsers
                        // from being added twice.
                        hidden.Add(account);
                    }
                }
                // The unhide pass runs after the adds, so an account named in both arguments ends
                // up unhidden.
                List<string> unhide = Split(strUnhideUsers).ToList();
                foreach (SPListItem item in list.Items)
                {
                    if (unhide.Contains(Convert.ToString(item[ProfilePropertiesConstants.AccountName]), StringComparer.OrdinalIgnoreCase))
                    {
                        item.Delete();
                    }
                }
            }
            finally
            {
                web.AllowUnsafeUpdates = unsafeUpdates;
            }
        }

        private static IEnumerable<string> Split(string accounts)
        {
            // Commas and "|" are handled alike, and blanks are dropped: " a, ,b|c " gives a, b, c;
            // null gives nothing.
            return (accounts ?? string.Empty).Split(new[] { ',', '|' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(a => a.Trim()).Where(a => a.Length > 0);
        }
    }
}
