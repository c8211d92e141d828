/*
 * Keeps each web part's saved views as items in a view list reached through ListStore, and reads
 * them back with CAML queries assembled from small string fragments. Each write saves the web's
 * AllowUnsafeUpdates setting, turns it on, and restores the saved value in a finally block, so the
 * setting is put back even when the write throws. CreateView keeps at most one view marked as
 * default. Audience is stored as the enum's integer value, and a view with no audience counts as
 * public in the queries.
 */
namespace OrgChart_DAL
{
    using System;
    using System.Linq;
    using Microsoft.SharePoint;
    using OrgChart_DAL.Constants;
    using OrgChart_DAL.Enumeration;

    /// <summary>The view list of a web part: one item per saved view, its fields named by ViewIndexerConstants.</summary>
    public static class View
    {
        /// <summary>
        /// Looks the view up by its item ID and returns null when the ID matches no item.
        /// </summary>
        public static SPListItem GetViewInfo(int iViewId, string StrViewListName)
        {
            SPListItemCollection items = ListStore.Query(ListStore.ViewList(StrViewListName),
                "<Where><Eq><FieldRef Name='ID' /><Value Type='Counter'>" + iViewId + "</Value></Eq></Where>");
            return items.Count > 0 ? items[0] : null;
        }

        /// <summary>The address of the user information list's items page.</summary>
        public static string CustomUserListUrl()
        {
            // Called only to make sure the list can be reached; its result is not used.
            ListStore.UserInfoList(GeneralConstants.ChartUserInfoListName);
            return ListStore.RootWeb.Url + "/Lists/" + GeneralConstants.ChartUserInfoListName + "/AllItems.aspx";
        }

        /// <summary>
        /// Saves a view: a new item when strViewId is empty, else the item with that id. A view
        /// saved as the default takes that mark from the view that had it.
        /// </summary>
        public static SPListItem CreateView(string strViewId, string strViewName, bool bDefault, OrgChartType eOrgChartType,
            string strOrgChartTypeValue, int iTreeDepth, bool bShowOnlinePresence, bool bShowMySiteImage,
            AudienceType eAudienceType, PictureAllignment eImageAllignment, string strUserProfileItems, string strViewCreator,
            string StrViewListName, bool bPeopleCardOption, int iPeopleCardWidth, string strPeopleCardWidthUnit,
            int iPeopleCardImageWidth, UserDataSource eDataSource, bool bShowMySiteLink)
        {
            SPList list = ListStore.ViewList(StrViewListName);
            SPWeb web = list.ParentWeb;
            // Remembers the current setting so that the finally block restores it rather than
            // leaving unsafe updates switched on.
            bool unsafeUpdates = web.AllowUnsafeUpdates;
            web.AllowUnsafeUpdates = true;
            try
            {
                SPListItem viewItem;
                if (!string.IsNullOrEmpty(strViewId))
                {
                    // A strViewId that is not a number throws FormatException here.
                    viewItem = GetViewInfo(Convert.ToInt32(strViewId), StrViewListName);
                    if (viewItem == null)
                    {
                        // An id that matches no item is an error; the method does not create a new
                        // view in its place.
                        throw new ArgumentException("There is no view with the id " + strViewId + ".");
                    }
                }
                else
                {
                    // The new item is only stored when Update runs below, so its ID does not match
                    // any stored item, and every existing default is cleared in the loop that
                    // follows.
                    viewItem = list.Items.Add();
                }
                if (bDefault)
                {
                    foreach (SPListItem oldDefault in ListStore.Query(list, "<Where><Eq><FieldRef Name='DefaultView' /><Value Type='Boolean'>1</Value></Eq></Where>"))
                    {
                        // When an existing default view is saved again as the default, it is left
                        // alone, so it is not cleared and then set back.
                        if (oldDefault.ID != viewItem.ID)
                        {
                            oldDefault[ViewIndexerConstants.DefaultView] = false;
                            oldDefault.Update();
                        }
                    }
                }
                viewItem[ViewIndexerConstants.ViewName] = strViewName;
                // Saving a view with bDefault false only removes its own mark; no other view gains
                // it, so the list can end up with no default, and GetDefaultView then returns
                // null.
                viewItem[ViewIndexerConstants.DefaultView] = bDefault;
                // Enums are stored as their integer values; the CAML in AudienceIs compares
                // against these integers.
                viewItem[ViewIndexerConstants.OrgChartType] = (int)eOrgChartType;
                viewItem[ViewIndexerConstants.OrgChartTypeValue] = strOrgChartTypeValue;
                viewItem[ViewIndexerConstants.TreeDepth] = iTreeDepth;
                viewItem[ViewIndexerConstants.IsPCWidthFixed] = bPeopleCardOption;
                viewItem[ViewIndexerConstants.PeopleCardWidth] = iPeopleCardWidth;
                viewItem[ViewIndexerConstants.PeopleCardWidthUnit] = strPeopleCardWidthUnit;
                viewItem[ViewIndexerConstants.OnlinePresence] = bShowOnlinePresence;
                viewItem[ViewIndexerConstants.ShowMySiteImage] = bShowMySiteImage;
                viewItem[ViewIndexerConstants.PeopleCardImageWidth] = iPeopleCardImageWidth;
                viewItem[ViewIndexerConstants.Audience] = (int)eAudienceType;
                viewItem[ViewIndexerConstants.ImageAllgnment] = (int)eImageAllignment;
                viewItem[ViewIndexerConstants.OrgChartDataSource] = (int)eDataSource;
                viewItem[ViewIndexerConstants.UserProfileItems] = strUserProfileItems;
                viewItem[ViewIndexerConstants.ViewCreator] = strViewCreator;
                viewItem[ViewIndexerConstants.ShowMySiteLink] = bShowMySiteLink;
                // All of the fields above are written by this one Update.
                viewItem.Update();
                return viewItem;
            }
            finally
            {
                web.AllowUnsafeUpdates = unsafeUpdates;
            }
        }

        public static void DeleteView(string strViewId, string StrViewListName)
        {
            // An unknown id does nothing, while a non-numeric id throws FormatException.
            SPListItem item = GetViewInfo(Convert.ToInt32(strViewId), StrViewListName);
            if (item != null)
            {
                SPWeb web = item.Web;
                bool unsafeUpdates = web.AllowUnsafeUpdates;
                web.AllowUnsafeUpdates = true;
                try
                {
                    item.Delete();
                }
                finally
                {
                    web.AllowUnsafeUpdates = unsafeUpdates;
                }
            }
        }

        /// <summary>The view marked as default, or null.</summary>
        public static SPListItem GetDefaultView(string StrViewListName)
        {
            // If more than one item is marked as default, the first item the query returns wins.
            SPListItemCollection items = ListStore.Query(ListStore.ViewList(StrViewListName),
                "<Where><Eq><FieldRef Name='DefaultView' /><Value Type='Boolean'>1</Value></Eq></Where>");
            return items.Count > 0 ? items[0] : null;
        }

        public static int GetViewListItemCount(string StrViewListName)
        {
            // Counts every item, whatever its audience or creator.
            return ListStore.ViewList(StrViewListName).ItemCount;
        }

        /// <summary>The public views and the user's own private views, by name.</summary>
        public static SPListItemCollection GetAllViewsForMenu(string strUserId, string StrViewListName)
        {
            // Returns views with no audience, views with the Public audience, and Private views
            // whose ViewCreator is exactly strUserId, sorted by ViewName; views with any other
            // audience value are left out.
            return ListStore.Query(ListStore.ViewList(StrViewListName),
                "<Where><Or>" + PublicViews + "<And>" + AudienceIs(AudienceType.Private) + CreatorIs(strUserId) + "</And></Or></Where>"
                + "<OrderBy><FieldRef Name='ViewName' /></OrderBy>");
        }

        /// <summary>Whether the user already has a view of this name.</summary>
        public static bool CheckForDuplicateViewName(string StrViewName, string StrUserLoginName, string StrViewListName)
        {
            // The check is per creator, so two users can each have a view named "Team", but one
            // user cannot have two.
            SPListItemCollection items = ListStore.Query(ListStore.ViewList(StrViewListName),
                "<Where><And><Eq><FieldRef Name='ViewName' /><Value Type='Text'>" + ListStore.Escape(StrViewName) + "</Value></Eq>"
                + CreatorIs(StrUserLoginName) + "</And></Where>");
            return items.Count > 0;
        }

        /// <summary>No stored item: a view made from it takes the default settings.</summary>
        public static SPListItem GetListDummy()
        {
            // Always returns null, so callers must treat null as meaning the default settings.
            return null;
        }

        public static SPListItemCollection GetAllViews(string StrViewListName)
        {
            // Returns the whole list with no audience filter.
            return ListStore.ViewList(StrViewListName).Items;
        }

        public static SPListItemCollection GetAllViews(string StrViewListName, AudienceType eAudience)
        {
            // Public also matches views with no audience stored; every other audience is matched
            // exactly.
            string where = eAudience == AudienceType.Public ? PublicViews : AudienceIs(eAudience);
            return ListStore.Query(ListStore.ViewList(StrViewListName), "<Where>" + where + "</Where>");
        }

        /// <summary>
        /// Creates a list from a template of the site's list template gallery in the current web:
        /// the new list's id, "List Exists" when a list of that name is there, or an empty string
        /// when the template is missing or the list could not be made.
        /// </summary>
        public static string CreateList(string StrListName, string StrListDescription, string StrListTemplateName)
        {
            try
            {
                SPWeb web = ListStore.ContextWeb;
                // List titles are compared case-insensitively, so "People" finds an existing
                // "people" list.
                if (web.Lists.Cast<SPList>().Any(l => l.Title.ToLower() == StrListName.ToLower()))
                {
                    return "List Exists";
                }
                // Only the site's custom list templates are searched, matched by name ignoring
                // case; built-in templates are not found here.
                SPListTemplateCollection templates = web.Site.GetCustomListTemplates(web);
                SPListTemplate template = templates.Cast<SPListTemplate>().FirstOrDefault(t => string.Equals(t.Name, StrListTemplateName, StringComparison.OrdinalIgnoreCase));
                if (template == null)
                {
                    return string.Empty;
                }
                bool unsafeUpdates = web.AllowUnsafeUpdates;
                web.AllowUnsafeUpdates = true;
                try
                {
                    Guid listGuid = web.Lists.Add(StrListName, StrListDescription, template);
                    // The returned Guid is given back as a string in its default hyphenated form.
                    web.Lists[listGuid].Update();
                    return listGuid.ToString();
                }
                finally
                {
                    web.AllowUnsafeUpdates = unsafeUpdates;
                }
            }
            catch (Exception ex)
            {
                // Logger never throws, so every failure reaches the caller as the same empty
                // string that a missing template returns.
                Logger.Instance.LogError(ex);
                return string.Empty;
            }
        }

        // Audiences are matched by their stored number; a view with none counts as public.
        private static string PublicViews
        {
            // Matches views whose Audience field is empty as well as those set to Public.
            get { return "<Or><IsNull><FieldRef Name='Audience' /></IsNull>" + AudienceIs(AudienceType.Public) + "</Or>"; }
        }

        private static string AudienceIs(AudienceType audience)
        {
            // Example: an enum value whose integer is 1 gives "<Value Type='Integer'>1</Value>".
            return "<Eq><FieldRef Name='Audience' /><Value Type='Integer'>" + (int)audience + "</Value></Eq>";
        }

        private static string CreatorIs(string login)
        {
            // The login is escaped before it is placed in the CAML text, so characters like < or &
            // in it keep the query valid.
            return "<Eq><FieldRef Name='ViewCreator' /><Value Type='Text'>" + ListStore.Escape(login) + "</Value></Eq>";
        }
    }
}
