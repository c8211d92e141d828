namespace OrgChart_DAL.Constants
{
    using System;
    using System.Web;
    using OrgChart_DAL.Enumeration;

    public static class GeneralConstants
    {
        // The list names and template names the feature (002) installs with.
        public const string ChartViewListName = "1OrgChartViewList";
        public const string ChartHiddenUserListName = "1OrgChartHiddenUserList";
        public const string ChartHiddenUserListNameForSplist = "1OrgChartHiddenUserListForSpList";
        public const string ChartUserInfoListName = "1OrgChartUserInfoList";
        public const string ChartViewListTemplateName = "1OrgChartViewListTemplate";
        public const string ChartHiddenUserListTemplateName = "1OrgChartHiddenUserListTemplate";
        public const string ChartHiddenUserListDescription = "This list contains the information about hidden users in 1OrgChart.";
        public const string ChartHiddenUserListDescriptionForSpList = "This list contains the information of the users from user information list which are hidden in 1OrgChart";
        public const string ProductName = "1OrgChart";

        /// <summary>The style sheet link of a saved chart page, and the file under the layouts folder it is pointed at.</summary>
        public const string strCorecssReplace = "/_layouts/1033/styles/core.css";
        public const string strCoreCssFilePath = "\\1033\\styles\\core.css";

        public const string StrInformationImageurl = "/_layouts/images/info16by16.gif";

        /// <summary>The user profiles where the profile server is installed, else the user information list.</summary>
        public static UserDataSource DefaultDataSource
        {
            get { return RegistryOperations.IsMossInstalled() ? UserDataSource.UserProfile : UserDataSource.List; }
        }

        /// <summary>The hidden-user list of a web part for a data source (the same rule the Manage People page uses).</summary>
        public static string Get1OrgChartHiddenUserListName(string strWebPartId, UserDataSource dataSource)
        {
            if (string.IsNullOrEmpty(strWebPartId))
            {
                return string.Empty;
            }
            if (dataSource == UserDataSource.UserProfile)
            {
                return strWebPartId + "_" + ChartHiddenUserListName;
            }
            return strWebPartId + "_" + ChartHiddenUserListNameForSplist;
        }
    }

    public static class RemoteMethodConstants
    {
        public const string ChartSessionObjectName = "1OrgChartSession";

        /// <summary>The employee table column that flags a hidden user ("true"/"false").</summary>
        public const string HideUserPropertyName = "HideUser";

        /// <summary>A character a view name cannot be stored with, and what stands for it in the list.</summary>
        public const string InvaildChar = "<";
        public const string ReplacingChar = "!~!";

        public const string PublicUrlPropertyName = "PublicUrl";

        /// <summary>The job title column of the user information list.</summary>
        public const string SPListTitleColumnPropertyName = "JobTitle";
    }

    /// <summary>Column names of the employee tables (the names of the people search properties).</summary>
    public static class ProfilePropertiesConstants
    {
        public const string AccountName = "AccountName";
        public const string Department = "Department";
        public const string FirstName = "FirstName";
        public const string LastName = "LastName";
        public const string Path = "Path";
        public const string PictureUrl = "PictureURL";
        public const string PreferredName = "PreferredName";
        public const string UserName = "UserName";
        public const string WorkEmail = "WorkEmail";

        /// <summary>Not a column: the people card's key for the presence icon.</summary>
        public const string OnlinePresence = "OnlinePresence";
    }

    /// <summary>Field names of the view list.</summary>
    public static class ViewIndexerConstants
    {
        public const string ViewName = "ViewName";
        public const string DefaultView = "DefaultView";
        public const string OrgChartType = "OrgChartType";
        public const string OrgChartTypeValue = "OrgChartTypeValue";
        public const string TreeDepth = "TreeDepth";
        public const string IsPCWidthFixed = "IsPCWidthFixed";
        public const string PeopleCardWidth = "PeopleCardWidth";
        public const string PeopleCardWidthUnit = "PeopleCardWidthUnit";
        public const string OnlinePresence = "OnlinePresence";
        public const string ShowMySiteImage = "ShowMySiteImage";
        public const string PeopleCardImageWidth = "PeopleCardImageWidth";
        public const string Audience = "Audience";
        public const string ImageAllgnment = "ImageAllgnment";
        public const string OrgChartDataSource = "OrgChartDataSource";
        public const string UserProfileItems = "UserProfileItems";
        public const string ViewCreator = "ViewCreator";
        public const string ShowMySiteLink = "ShowMySiteLink";

        /// <summary>The product's token with the licence manager.</summary>
        public const string Token = "1OrgChartToken";
    }

    public static class ChartCacheVariables
    {
        // Cache keys are "<prefix>_<web part id>_<view id>".
        public const string StrCacheDefaultView = "1OrgChartDefaultViewCache";
        public const string StrCacheAllViews = "1OrgChartAllViewsCache";

        public static double ConvertCacheUnitToHours(CacheTimeUnit unit)
        {
            switch (unit)
            {
                case CacheTimeUnit.Daily: return 24;
                case CacheTimeUnit.Weekly: return 24 * 7;
                case CacheTimeUnit.Monthly: return 24 * 30;
                default: return 1;
            }
        }

        /// <summary>Removes a view's cached chart, whichever of the two keys it was cached under.</summary>
        public static void RemoveItemFromCache(int iViewId, string strWebPartId)
        {
            HttpRuntime.Cache.Remove(StrCacheDefaultView + "_" + strWebPartId + "_" + iViewId.ToString());
            HttpRuntime.Cache.Remove(StrCacheAllViews + "_" + strWebPartId + "_" + iViewId.ToString());
        }
    }
}
