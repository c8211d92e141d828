namespace BraleTo.SharePoint.CysaVik.Common
{
    using System.Collections.Generic;

    /// <summary>
    /// Names and limits shared across the product: profile property / managed property names,
    /// list column names, list names, default field sets and query limits. Where the CysaVik
    /// resources hold a value (list names, titles, limits), it is the same here.
    /// </summary>
    public static class Constants
    {
        #region Product

        public static string ProductName { get { return "CysaVik"; } }

        /// <summary>
        /// Token the licence manager files the product's licence under.
        /// </summary>
        public static string Token { get { return "CysaVik"; } }

        /// <summary>
        /// Web property bag key of the cached licence status.
        /// </summary>
        public static string PropertyBagLicenseInfoKey { get { return "CysaVikLicenseInfo"; } }

        public static string UnknownErrorMessage { get { return "An unknown error occurred. Please contact your administrator."; } }

        #endregion

        #region Lists

        public static string ChartUserInfoListName { get { return "CysaVikUserInfoList"; } }

        /// <summary>
        /// Suffix of the per-web-part view list "&lt;webPartId&gt;_CysaVikViewList".
        /// </summary>
        public static string ChartViewListName { get { return "CysaVikViewList"; } }

        public static string ManagePeopleListName { get { return "CysaVikManagePeopleList"; } }

        /// <summary>
        /// The manage-people list of version 4.2, migrated into <see cref="ManagePeopleListName"/>.
        /// </summary>
        public static string ManagePeopleListName_V_4_2 { get { return "CysaVik Manage People"; } }

        public static string FieldManagementListName { get { return "CysaVik Field Management"; } }

        /// <summary>
        /// Choice text of the colour-code list's DataSource column for the list data source.
        /// </summary>
        public static string DataSourceValue_SharePointList { get { return "SharePoint List"; } }

        /// <summary>
        /// Characters that separate the account names typed on the manage-people page.
        /// </summary>
        public static string ManagePeopleSeperator { get { return ";"; } }

        #endregion

        #region Property and column names

        public static string PropertyNamePreferredName { get { return "PreferredName"; } }
        public static string PropertyNameFirstName { get { return "FirstName"; } }
        public static string PropertyNameWorkEmail { get { return "WorkEmail"; } }
        public static string PropertyNameDepartment { get { return "Department"; } }
        public static string PropertyNameJobTitle { get { return "JobTitle"; } }
        public static string PropertyNameWorkPhone { get { return "WorkPhone"; } }
        public static string PropertyNameOffice { get { return "OfficeNumber"; } }
        public static string PropertyNamePictureUrl { get { return "PictureURL"; } }
        public static string PropertyNamePath { get { return "Path"; } }
        public static string PropertyNameSipAddress { get { return "SipAddress"; } }

        /// <summary>
        /// The manager column of the user information list.
        /// </summary>
        public static string PropertyNameManager { get { return "Manager"; } }

        /// <summary>
        /// The search managed property mapped to the profile's manager.
        /// </summary>
        public static string PropertyNameOrgChartManager { get { return "OrgChartManager"; } }

        /// <summary>
        /// The person (User) column of the user information list.
        /// </summary>
        public static string PropertyUserName { get { return "UserName"; } }

        public static string PropertyNameAccountNameTitle { get { return "Account Name"; } }
        public static string PropertyNamePreferredNameTitle { get { return "Name"; } }

        #endregion

        #region Limits and defaults

        /// <summary>
        /// Rows one people search returns.
        /// </summary>
        public static int FullTextQueryRowLimit { get { return 500; } }

        /// <summary>
        /// Page size of the searches that read the whole profile store.
        /// </summary>
        public static int ItemsPerQueryLimitInUserProfile { get { return 500; } }

        /// <summary>
        /// Deepest tree depth the pages offer.
        /// </summary>
        public static int TreeDepth { get { return 10; } }

        public static int ImageWidth { get { return 70; } }

        public static UserDataSource DefaultDataSource { get { return UserDataSource.UserProfile; } }

        /// <summary>
        /// Fields marked with "*" on the create-view page.
        /// </summary>
        public static List<string> CreateViewMandatoryMarkedFields
        {
            get { return new List<string> { PropertyNamePreferredName }; }
        }

        #endregion

        #region Default field sets

        /// <summary>
        /// Fields every diagram query (profiles) selects.
        /// </summary>
        public static FieldCollection DefaultSelectFields
        {
            get
            {
                return new FieldCollection
                {
                    new Field("AccountName", "Account Name", false, "string"),
                    new Field(PropertyNameOrgChartManager, "Manager", false, "string"),
                    new Field(PropertyNamePreferredName, "Name", true, "string"),
                    new Field(PropertyNameWorkEmail, "Work e-mail", false, "string"),
                    new Field(PropertyNamePictureUrl, "Picture", false, "string"),
                    new Field(PropertyNamePath, "Path", false, "string")
                };
            }
        }

        /// <summary>
        /// Fields every diagram query (list) selects.
        /// </summary>
        public static FieldCollection DefaultSelectFieldsListData
        {
            get
            {
                return new FieldCollection
                {
                    new Field("AccountName", "Account Name", false, "Text"),
                    new Field(PropertyNameManager, "Manager", false, "Text"),
                    new Field(PropertyNamePreferredName, "Name", true, "Text"),
                    new Field(PropertyNameWorkEmail, "Work e-mail", false, "Text"),
                    new Field(PropertyNamePictureUrl, "Picture", false, "Text"),
                    new Field(PropertyNamePath, "Path", false, "Text")
                };
            }
        }

        /// <summary>
        /// Fields of the tree view (profiles). The bottom-up search reads them by position:
        /// 0 = AccountName, 1 = PreferredName, 8 = OrgChartManager. Visible values make the node text.
        /// </summary>
        public static FieldCollection DefaultSelectFieldsTreeView
        {
            get
            {
                return new FieldCollection
                {
                    new Field("AccountName", "Account Name", false, "string"),
                    new Field(PropertyNamePreferredName, "Name", true, "string"),
                    new Field(PropertyNameFirstName, "First name", false, "string"),
                    new Field("LastName", "Last name", false, "string"),
                    new Field(PropertyNameJobTitle, "Title", true, "string"),
                    new Field(PropertyNameDepartment, "Department", false, "string"),
                    new Field(PropertyNameWorkEmail, "Work e-mail", false, "string"),
                    new Field(PropertyNamePictureUrl, "Picture", false, "string"),
                    new Field(PropertyNameOrgChartManager, "Manager", false, "string")
                };
            }
        }

        /// <summary>
        /// Fields of the tree view (list), in the same order with the list's manager column.
        /// </summary>
        public static FieldCollection DefaultSelectFieldsTreeViewListData
        {
            get
            {
                return new FieldCollection
                {
                    new Field("AccountName", "Account Name", false, "Text"),
                    new Field(PropertyNamePreferredName, "Name", true, "Text"),
                    new Field(PropertyNameFirstName, "First name", false, "Text"),
                    new Field("LastName", "Last name", false, "Text"),
                    new Field(PropertyNameJobTitle, "Title", true, "Text"),
                    new Field(PropertyNameDepartment, "Department", false, "Text"),
                    new Field(PropertyNameWorkEmail, "Work e-mail", false, "Text"),
                    new Field(PropertyNamePictureUrl, "Picture", false, "Text"),
                    new Field(PropertyNameManager, "Manager", false, "Text")
                };
            }
        }

        /// <summary>
        /// Fields of the people search grid (profiles); the grid's template reads the first four.
        /// </summary>
        public static FieldCollection DefaultSelectFieldListViewUP
        {
            get
            {
                return new FieldCollection
                {
                    new Field("AccountName", "Account Name", false, "string"),
                    new Field(PropertyNamePreferredName, "Name", true, "string"),
                    new Field(PropertyNameWorkEmail, "Work e-mail", false, "string"),
                    new Field(PropertyNamePictureUrl, "Picture", false, "string")
                };
            }
        }

        /// <summary>
        /// Columns of the field-management list.
        /// </summary>
        public static List<string> DefaultSelectFieldsManageFieldsList
        {
            get { return new List<string> { "ID", "Group", "RestrictedFields", "DataSource" }; }
        }

        #endregion
    }
}
