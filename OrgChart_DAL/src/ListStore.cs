/*
 * Finds the 1OrgChart lists by title and creates a missing list, then adds whatever fields are
 * missing. Afterwards, the code that reads or writes those fields finds them in place. The view
 * and hidden-user lists live in the current web. The user information list lives in the site
 * collection's root web. Each field table pairs a field name with its SPFieldType, and Ensure
 * reads the tables.
 */
namespace OrgChart_DAL
{
    using System;
    using System.Linq;
    using Microsoft.SharePoint;
    using OrgChart_DAL.Constants;

    /// <summary>
    /// Finds the 1OrgChart lists, creating a missing list and adding missing fields, so the lists
    /// always have the fields the code reads and writes.
    /// </summary>
    internal static class ListStore
    {
        /// <summary>
        /// Column 0 must be a string and column 1 an SPFieldType; Ensure casts both, so any other
        /// type throws when a list is ensured.
        /// </summary>
        internal static readonly object[,] ViewFields =
        {
            { ViewIndexerConstants.ViewName, SPFieldType.Text },
            { ViewIndexerConstants.DefaultView, SPFieldType.Boolean },
            { ViewIndexerConstants.OrgChartType, SPFieldType.Integer },
            { ViewIndexerConstants.OrgChartTypeValue, SPFieldType.Text },
            { ViewIndexerConstants.TreeDepth, SPFieldType.Integer },
            { ViewIndexerConstants.IsPCWidthFixed, SPFieldType.Boolean },
            { ViewIndexerConstants.PeopleCardWidth, SPFieldType.Integer },
            { ViewIndexerConstants.PeopleCardWidthUnit, SPFieldType.Text },
            { ViewIndexerConstants.OnlinePresence, SPFieldType.Boolean },
            { ViewIndexerConstants.ShowMySiteImage, SPFieldType.Boolean },
            { ViewIndexerConstants.PeopleCardImageWidth, SPFieldType.Integer },
            { ViewIndexerConstants.Audience, SPFieldType.Integer },
            { ViewIndexerConstants.ImageAllgnment, SPFieldType.Integer },
            { ViewIndexerConstants.OrgChartDataSource, SPFieldType.Integer },
            { ViewIndexerConstants.UserProfileItems, SPFieldType.Note },
            { ViewIndexerConstants.ViewCreator, SPFieldType.Text },
            { ViewIndexerConstants.ShowMySiteLink, SPFieldType.Boolean },
        };

        internal static readonly object[,] HiddenUserFields =
        {
            { ProfilePropertiesConstants.AccountName, SPFieldType.Text },
        };

        /// <summary>The people columns of the user information list (its Title holds the person's name).</summary>
        internal static readonly object[,] UserInfoFields =
        {
            { ProfilePropertiesConstants.AccountName, SPFieldType.Text },
            { ProfilePropertiesConstants.PreferredName, SPFieldType.Text },
            { ProfilePropertiesConstants.FirstName, SPFieldType.Text },
            { ProfilePropertiesConstants.LastName, SPFieldType.Text },
            { ProfilePropertiesConstants.UserName, SPFieldType.Text },
            { RemoteMethodConstants.SPListTitleColumnPropertyName, SPFieldType.Text },
            { ProfilePropertiesConstants.Department, SPFieldType.Text },
            { "Manager", SPFieldType.Text },
            { ProfilePropertiesConstants.WorkEmail, SPFieldType.Text },
            { "WorkPhone", SPFieldType.Text },
            { "MobilePhone", SPFieldType.Text },
            { "Office", SPFieldType.Text },
            { ProfilePropertiesConstants.PictureUrl, SPFieldType.Text },
            { RemoteMethodConstants.PublicUrlPropertyName, SPFieldType.Text },
        };

        /// <summary>The web of the current request.</summary>
        internal static SPWeb ContextWeb
        {
            // Needs a SharePoint request context; outside one, SPContext.Current is null.
            get { return SPContext.Current.Web; }
        }

        /// <summary>The top web of the current site collection, where the user information list is.</summary>
        internal static SPWeb RootWeb
        {
            get { return SPContext.Current.Site.RootWeb; }
        }

        internal static SPList ViewList(string listName)
        {
            // The view list's description is its own name.
            return Ensure(ContextWeb, listName, listName, ViewFields);
        }

        internal static SPList HiddenUserList(string listName)
        {
            // The description follows the name's suffix: "x_1OrgChartHiddenUserListForSpList" gets
            // the user-information-list text; "x_1OrgChartHiddenUserList" does not end with that
            // suffix and gets the other text.
            string description = listName.EndsWith(GeneralConstants.ChartHiddenUserListNameForSplist, StringComparison.OrdinalIgnoreCase)
                ? GeneralConstants.ChartHiddenUserListDescriptionForSpList : GeneralConstants.ChartHiddenUserListDescription;
            return Ensure(ContextWeb, listName, description, HiddenUserFields);
        }

        internal static SPList UserInfoList(string listName)
        {
            // Unlike the other two lists, this one is found or created in the root web, so every
            // web of the site collection shares it.
            return Ensure(RootWeb, listName, listName, UserInfoFields);
        }

        internal static SPList Ensure(SPWeb web, string listName, string description, object[,] fields)
        {
            if (string.IsNullOrEmpty(listName))
            {
                throw new ArgumentException("A list name is needed.", "listName");
            }
            bool unsafeUpdates = web.AllowUnsafeUpdates;
            web.AllowUnsafeUpdates = true;
            try
            {
                // Titles match without regard to case, so "1orgchartviewlist" finds the same list
                // as "1OrgChartViewList".
                SPList list = web.Lists.Cast<SPList>().FirstOrDefault(l => string.Equals(l.Title, listName, StringComparison.OrdinalIgnoreCase));
                if (list == null)
                {
                    list = web.Lists[web.Lists.Add(listName, description, SPListTemplateType.GenericList)];
                    // This comparison is case-sensitive, and only a list created here under
                    // exactly ChartUserInfoListName stays visible; an existing list's Hidden flag
                    // is left alone.
                    list.Hidden = listName != GeneralConstants.ChartUserInfoListName;
                    list.Update();
                }
                for (int i = 0; i < fields.GetLength(0); i++)
                {
                    // A field is added only by name; when a field with that name already exists,
                    // its type is not checked or changed.
                    if (!list.Fields.ContainsField((string)fields[i, 0]))
                    {
                        // The third argument false adds the field as not required, so items saved
                        // without it still validate.
                        list.Fields.Add((string)fields[i, 0], (SPFieldType)fields[i, 1], false);
                    }
                }
                return list;
            }
            finally
            {
                web.AllowUnsafeUpdates = unsafeUpdates;
            }
        }

        /// <summary>The items a CAML query selects.</summary>
        internal static SPListItemCollection Query(SPList list, string caml)
        {
            SPQuery query = new SPQuery();
            query.Query = caml;
            // The CAML is used as given, so values placed into it should go through Escape first.
            return list.GetItems(query);
        }

        internal static string Escape(string value)
        {
            // Escapes &, <, >, " and ' as XML entities so a value can sit inside CAML; null
            // becomes an empty string.
            return System.Security.SecurityElement.Escape(value ?? string.Empty);
        }
    }
}
