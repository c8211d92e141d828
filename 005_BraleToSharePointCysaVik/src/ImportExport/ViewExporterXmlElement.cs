namespace BraleTo.SharePoint.CysaVik.ImportExport
{
    /// <summary>
    /// XML node names when exporting Views.
    /// </summary>
    public static class ViewExporterXmlElement
    {       
        /// <summary>
        /// XML node defining the collection of views.
        /// </summary>
        public const string ViewCollection = "ViewCollection";

        /// <summary>
        /// XML node defining the product name when the view was exported.
        /// </summary>
        public const string AttributeProductName = "ProductName";

        /// <summary>
        /// XML node defining the product version when the view was exported.
        /// </summary>
        public const string AttributeVersion = "Version";

        /// <summary>
        /// XML node defining the separaotr used when the user profiles were exported.
        /// </summary>
        public const string AttributeSeparator = "Separator";

        /// <summary>
        /// XML node defining the string used to escape the separator character when the 
        /// user profiles were exported.  
        /// </summary>
        public const string AttributeEscapeToSeparator = "EscapeToSeparator";        

        /// <summary>
        /// XML node defining the start of the view.
        /// </summary>
        public const string View = "View";

        /// <summary>
        /// XML node defining an unknown value.
        /// </summary>
        public const string Unknown = "Unknown";

        /// <summary>
        /// XML node defining the view audience (whether or not other users can access the view).
        /// </summary>
        public const string Audience = "Audience";

        /// <summary>
        /// XML node defining the link between the PeopleCard component and an external source.
        /// </summary>
        public const string ApplicationLinkType = "ApplicationLinkType";

        /// <summary>
        /// XML node defining the data source for the data.
        /// </summary>
        public const string ChartDataSource = "ChartDataSource";

        /// <summary>
        /// XML node defining the chart type (Organization, Department or Person).
        /// </summary>
        public const string ChartType = "ChartType";

        /// <summary>
        /// XML node defining the resulting chart type.
        /// </summary>
        public const string ChartTypeValue = "ChartTypeValue";

        /// <summary>
        /// XML node defining the image alignment within the org chart.
        /// </summary>
        public const string ImageAlignment = "ImageAlignment";

        /// <summary>
        /// XML node defining whether the view is the first displayed (the "Default" view).
        /// </summary>
        public const string IsDefaultView = "IsDefaultView";

        /// <summary>
        /// XML node defining whether the PeopleCard component is a fixed width within the org chart.
        /// </summary>
        public const string IsPeopleCardCWidthFixed = "IsPeopleCardCWidthFixed";

        /// <summary>
        /// XML node defining the image width used within the PeopleCard component. 
        /// </summary>
        public const string PeopleCardImageWidth = "PeopleCardImageWidth";

        /// <summary>
        /// XML node defining the width of the PeopleCard component.
        /// </summary>
        public const string PeopleCardWidth = "PeopleCardWidth";

        /// <summary>
        /// XML node defining the width unit (0=none, 1=pixels, 2=centimeters, 3=inches, 4=millimeters, 5=points, 6=picas).
        /// </summary>
        public const string PeopleCardWidthUnit = "PeopleCardWidthUnit";

        /// <summary>
        /// XML node defining whether the OrgChart diagram is shown.
        /// </summary>
        public const string ShowDiagramView = "ShowDiagramView";

        /// <summary>
        /// XML node defining whether the MySite image adjacent to the account name is displayed.
        /// </summary>
        public const string ShowMySiteImage = "ShowMySiteImage";

        /// <summary>
        /// XML node defining whether the MySite image adjacent to the account name is hyperlinked to the user's MySite.
        /// </summary>
        public const string ShowMySiteLink = "ShowMySiteLink";

        /// <summary>
        /// XML node defining whether the presence button is shown. 
        /// </summary>
        public const string ShowOnlinePresence = "ShowOnlinePresence";

        /// <summary>
        /// XML node defining whether the tree view is shown.
        /// </summary>
        public const string ShowTreeView = "ShowTreeView";

        /// <summary>
        /// XML node defining the audience that will see the diagram.
        /// </summary>
        public const string TargetGroup = "TargetGroup";

        /// <summary>
        /// XML node defining the maximum tree depth (1, 2, 3, 4, 5)
        /// </summary>
        public const string TreeDepth = "TreeDepth";

        /// <summary>
        /// XML node defining the root node of the tree.
        /// </summary>
        public const string TreeViewRootNode = "TreeViewRootNode";

        /// <summary>
        /// XML node defining the profile fields shown.
        /// </summary>
        public const string UserProfileItems = "UserProfileItems";

        /// <summary>
        /// XML node defining who the creator of the view is.
        /// </summary>
        public const string ViewCreator = "ViewCreator";

        /// <summary>
        /// XML node defining the view ID.
        /// </summary>
        public const string ViewId = "ViewId";

        /// <summary>
        /// XML node defining the view name.
        /// </summary>
        public const string ViewName = "ViewName";

        /// <summary>
        /// XML node defining the type of view.
        /// </summary>
        public const string ViewType = "ViewType";

        /// <summary>
        /// XML node defining the list URL if a SharePoint list is defined as the data source.
        /// </summary>
        public const string UserInfoListUrl = "UserInfoListUrl";
    }
}
